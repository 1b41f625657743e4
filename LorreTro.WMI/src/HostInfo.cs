using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using LorreTro.WMI.Exceptions;

namespace LorreTro.WMI
{
    /// <summary>
    /// Win32_ComputerSystem.DomainRole.
    /// </summary>
    public enum DomainRole : ushort
    {
        StandaloneWorkstation = 0,
        MemberWorkstation = 1,
        StandaloneServer = 2,
        MemberServer = 3,
        BackupDomainController = 4,
        PrimaryDomainController = 5
    }

    /// <summary>
    /// Hardware and system facts of a host, read from its root\cimv2 namespace when made. BIOS,
    /// base board and the virtual machines are read when first asked for.
    /// </summary>
    public class HostInfo
    {
        private readonly Lazy<(bool? HasVirtualization, int? VmCount)> _virtualization;

        public HostInfo(ManagementScope scope)
        {
            Scope = scope.GetScope(WmiConnectionType.CimV2);
            OperatingSystem = new WmiOperatingSystem(Scope);

            using (var computerSystem = Scope.GetFirstWmiObject("Win32_ComputerSystem"))
            {
                Name = computerSystem.TryGetPropertyValue<string>("DNSHostName");
                Domain = computerSystem.TryGetPropertyValue<string>("Domain");
                DomainRole = (DomainRole)computerSystem.TryGetPropertyValue<ushort>("DomainRole");
                PartOfDomain = computerSystem.TryGetPropertyValue<bool>("PartOfDomain");
                Manufacturer = computerSystem.TryGetPropertyValue<string>("Manufacturer");
                Model = computerSystem.TryGetPropertyValue<string>("Model");
                SystemType = computerSystem.TryGetPropertyValue<string>("SystemType");
                NumberOfProcessors = computerSystem.TryGetPropertyValue<uint>("NumberOfProcessors");
                NumberOfLogicalProcessors = computerSystem.TryGetPropertyValue<uint>("NumberOfLogicalProcessors");
                TotalPhysicalMemory = computerSystem.TryGetPropertyValue<ulong>("TotalPhysicalMemory");
                // Windows before 2012 has no HypervisorPresent, which then stays unknown.
                HypervisorPresent = computerSystem.ContainProperty("HypervisorPresent")
                    ? computerSystem.TryGetPropertyValue<bool>("HypervisorPresent")
                    : (bool?)null;
            }

            FqdnName = PartOfDomain && !string.IsNullOrEmpty(Domain) ? $"{Name}.{Domain}" : Name;
            HostUid = WmiHelper.GetHostUuid(Scope);

            using (var processors = Scope.GetWmiObjects("Win32_Processor"))
            {
                NumberOfCores = (uint)processors.Cast<ManagementObject>().Sum(p => p.TryGetPropertyValue<uint>("NumberOfCores"));
            }

            _virtualization = new Lazy<(bool? HasVirtualization, int? VmCount)>(ReadVirtualization);
        }

        /// <summary>
        /// The root\cimv2 scope of the host.
        /// </summary>
        public ManagementScope Scope { get; }

        public WmiOperatingSystem OperatingSystem { get; }

        /// <summary>
        /// The DNS host name.
        /// </summary>
        public string Name { get; }

        public string FqdnName { get; }

        /// <summary>
        /// The SMBIOS UUID of the host.
        /// </summary>
        public string HostUid { get; }

        public string Domain { get; }

        public DomainRole DomainRole { get; }

        public bool PartOfDomain { get; }

        public string Manufacturer { get; }

        public string Model { get; }

        public string SystemType { get; }

        /// <summary>
        /// Physical processors (sockets).
        /// </summary>
        public uint NumberOfProcessors { get; }

        public uint NumberOfCores { get; }

        public uint NumberOfLogicalProcessors { get; }

        public ulong TotalPhysicalMemory { get; }

        public bool? HypervisorPresent { get; }

        /// <summary>
        /// Whether the host is itself a Hyper-V virtual machine.
        /// </summary>
        public bool IsVM => string.Equals(Model, "Virtual Machine", StringComparison.OrdinalIgnoreCase);

        /// <exception cref="InvalidOperationException">The host reports no BIOS.</exception>
        public string BiosVersion
        {
            get
            {
                using (var bios = Scope.GetWmiObjects("Win32_BIOS"))
                {
                    return bios.Cast<ManagementObject>().First().TryGetPropertyValue<string>("SMBIOSBIOSVersion");
                }
            }
        }

        /// <exception cref="InvalidOperationException">The host reports no base board.</exception>
        public BaseBoardInfo BaseBoard
        {
            get
            {
                using (var boards = Scope.GetWmiObjects("Win32_BaseBoard"))
                {
                    return new BaseBoardInfo(boards.Cast<ManagementObject>().First());
                }
            }
        }

        /// <summary>
        /// Whether the host has a Hyper-V namespace; null when that could not be told.
        /// </summary>
        public bool? HasVirtualization => _virtualization.Value.HasVirtualization;

        /// <summary>
        /// The virtual machines on the host; null without Hyper-V.
        /// </summary>
        public int? VmCount => _virtualization.Value.VmCount;

        private (bool? HasVirtualization, int? VmCount) ReadVirtualization()
        {
            try
            {
                var virtScope = Scope.GetScope(WmiConnectionType.RootVirtualDefault);
                using (var vms = virtScope.GetWmiObjects("Msvm_ComputerSystem", "Caption = 'Virtual Machine'"))
                {
                    return (true, vms.Count);
                }
            }
            catch (WmiManagementException)
            {
                return (false, null);
            }
            catch (Exception)
            {
                return (null, null);
            }
        }

        /// <summary>
        /// The fully qualified name of the cluster the host is a node of; null when it is none.
        /// </summary>
        public static string GetClusterName(ManagementScope scope)
        {
            try
            {
                using (var cluster = scope.GetScope(WmiConnectionType.Cluster).GetFirstOrDefaultWmiObject("MSCluster_Cluster"))
                {
                    if (null == cluster)
                        return null;
                    var fqdn = cluster.ContainProperty("Fqdn") ? cluster.TryGetPropertyValue<string>("Fqdn") : null;
                    return string.IsNullOrEmpty(fqdn) ? cluster.TryGetPropertyValue<string>("Name") : fqdn;
                }
            }
            catch (WmiManagementException)
            {
                return null;
            }
        }

        /// <summary>
        /// The addresses of the cluster's IP Address resources; null when the host is no node.
        /// </summary>
        public static IList<IPAddress> GetClusterAddresses(ManagementScope scope)
        {
            try
            {
                var clusterScope = scope.GetScope(WmiConnectionType.Cluster);
                using (var resources = clusterScope.GetWmiObjects("MSCluster_Resource", "Type = 'IP Address'"))
                {
                    var result = new List<IPAddress>();
                    foreach (ManagementObject resource in resources)
                    {
                        using (resource)
                        {
                            var properties = resource.TryGetPropertyValue<ManagementBaseObject>("PrivateProperties");
                            if (IPAddress.TryParse(properties?.TryGetPropertyValue<string>("Address"), out var address))
                                result.Add(address);
                        }
                    }
                    return result;
                }
            }
            catch (WmiManagementException)
            {
                return null;
            }
        }

        /// <summary>
        /// The fully qualified names of the cluster's nodes; null when the host is no node.
        /// </summary>
        public static IList<string> GetClusterNodes(ManagementScope scope)
        {
            var clusterName = GetClusterName(scope);
            if (null == clusterName)
                return null;

            var dot = clusterName.IndexOf('.');
            var domain = dot < 0 ? null : clusterName.Substring(dot + 1);
            using (var nodes = scope.GetScope(WmiConnectionType.Cluster).GetWmiObjects("MSCluster_Node"))
            {
                return nodes.Cast<ManagementObject>()
                            .Select(n => n.TryGetPropertyValue<string>("Name"))
                            .Select(n => domain == null || n.Contains('.') ? n : $"{n}.{domain}")
                            .ToList();
            }
        }

        public class BaseBoardInfo
        {
            internal BaseBoardInfo(ManagementBaseObject board)
            {
                Manufacturer = board.TryGetPropertyValue<string>("Manufacturer");
                Product = board.TryGetPropertyValue<string>("Product");
                SerialNumber = board.TryGetPropertyValue<string>("SerialNumber");
                Version = board.TryGetPropertyValue<string>("Version");
            }

            public string Manufacturer { get; }

            public string Product { get; }

            public string SerialNumber { get; }

            public string Version { get; }
        }
    }
}
