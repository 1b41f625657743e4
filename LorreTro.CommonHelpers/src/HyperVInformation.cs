/*
 * Wraps a Hyper-V host name and optional credentials, builds WMI scopes for that host's cimv2,
 * virtualization v2 and cluster namespaces, and runs queries against them. CanConnect first probes
 * the host with a TCP connect and records the outcome in IsAccessible. GetVMList runs that probe,
 * opens the virtualization scope and rebuilds a per-VM map of LAN endpoint MAC addresses. It then
 * builds a VMInformation for each Msvm_ComputerSystem row that has a non-null
 * OnTimeInMilliseconds. The map is written and read under one static lock, and the host's BIOS
 * UUID is queried once and then cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Security;
using System.Globalization;
using System.Management;

using LorreTro.CommonHelpers.CommonData;
using LorreTro.VirtualFirewall.Diagnostic;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using System.Linq;

namespace LorreTro.CommonHelpers
{
    public class HyperVInformation
    {
        /// <summary>
        /// Static, so every HyperVInformation instance shares this one lock, and a refresh on one
        /// host blocks endpoint reads on any other.
        /// </summary>
        private static object syncLanEndpoints = new object();

        /// <summary>
        /// Login and Password are passed into new connection options each time a scope is built;
        /// both stay null when only a name is given.
        /// </summary>
        protected string Login;
        protected SecureString Password;

        public HyperVInformation(string name)
        {
            Name = name;
        }

        public HyperVInformation(string name, string login, SecureString password)
            : this(name)
        {
            Login = login;
            Password = password;
        }

        /// <summary>
        /// Dereferences connectionSettings directly, so a null argument throws before any field is
        /// set.
        /// </summary>
        public HyperVInformation(HostConnectionSettings connectionSettings)
            : this(connectionSettings.HostName, connectionSettings.UserName, connectionSettings.PasswordSecure)
        {
        }

        public string Name { get; protected set; }

        /// <summary>
        /// Each read builds a new scope with fresh connection options; nothing is cached.
        /// </summary>
        public ManagementScope CIMScope
        {
            get
            {
                return GetScope("root\\cimv2");
            }
        }

        public ManagementScope GetVirtualizationV2Scope()
        {
            return GetScope("root\\virtualization\\v2");
        }

        public ManagementScope GetVirtualizationV2Scope(TimeSpan Timeout)
        {
            return GetScope("root\\virtualization\\v2", Timeout);
        }

        public ManagementScope GetClusterScope()
        {
            return GetScope("root\\mscluster");
        }

        public ManagementScope GetClusterScope(TimeSpan Timeout)
        {
            return GetScope("root\\mscluster", Timeout);
        }


        private ManagementScope GetScope(string namespaceName)
        {
            return WMIHelper.GetScope(Name, namespaceName, WMIHelper.CreateConnectionOptions(Login, Password));
        }

        /// <summary>
        /// Same as the overload above, except the timeout is passed into the connection options.
        /// </summary>
        private ManagementScope GetScope(string namespaceName, TimeSpan Timeout)
        {
            return WMIHelper.GetScope(Name, namespaceName, WMIHelper.CreateConnectionOptions(Login, Password, Timeout));
        }

        public bool IsAccessible { get; private set; }

        private Guid computerId;

        /// <summary>
        /// CheckConnectTimeout is in milliseconds, as the log divides it by 1000 (5000 is logged as
        /// "5 sec"). Port 135 is the RPC endpoint mapper that DCOM-based WMI connects through.
        /// </summary>
        public bool CanConnect(Int32 CheckConnectTimeout)
        {
            try
            {
                TimeOutSocket.CheckConnect(Name, 135, CheckConnectTimeout);
                IsAccessible = true;
            }
            catch (Exception ex)
            {
                // ThreadAbortException is not rethrown here, but the runtime raises it again when
                // the catch block ends. Exception types other than the ones checked are not
                // logged, but they still mark the host inaccessible.
                if (ex is ThreadAbortException)
                {
                }
                else if (ex is TimeoutException)
                {
                    Logger.Write(string.Format("Can't connect to machine: {0} (Timeout expired {1} sec)", Name, CheckConnectTimeout / 1000), "Diagnostic", TraceEventType.Verbose);
                }
                else if (ex is System.Net.Sockets.SocketException)
                {
                    Logger.Write(string.Format("Can't connect to machine: {0} {1}", Name, ex.Message), "Diagnostic", TraceEventType.Verbose);
                }

                IsAccessible = false;
            }

            return IsAccessible;
        }


        /// <summary>
        /// Guid.Empty marks "not yet known", so every read before a successful lookup queries the
        /// host through the CIM scope.
        /// </summary>
        public Guid ComputerId
        {
            get
            {
                if (computerId == Guid.Empty)
                {
                    return GetComputerId(null);
                }
                else
                {
                    return computerId;
                }
            }
        }

        /// <summary>
        /// Gets ComputerId (BIOS GUID) of Hyper-V Host
        /// </summary>
        /// <returns>BIOS GUID</returns>
        public Guid GetComputerId(ManagementScope scope)
        {
            if (computerId != Guid.Empty)
            {
                // The property returns the cached field here because it is non-empty, so this does
                // not recurse.
                return ComputerId;
            }
            // If the CIM scope cannot be built, the failure is handled or logged and scope stays
            // null. The method then returns Guid.Empty, and a later call tries again.
            if (scope == null)
            {
                try
                {
                    scope = CIMScope;
                }
                catch (Exception ex)
                {
                    if (ex is ThreadAbortException)
                    {
                        throw;
                    }

                    if (!WMIHelper.HandleGetScopeExceptionAsVerbose(ex, string.Format(CultureInfo.InvariantCulture, "GetComputerId can't connect to: {0}", Name)))
                    {
                        ExceptionPolicy.HandleException(ex);
                    }
                }
            }

            if (scope != null)
            {
                ObjectQuery oq = new ObjectQuery("SELECT UUID FROM Win32_ComputerSystemProduct");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, oq))
                {
                    using (ManagementObjectCollection result = searcher.Get())
                    {
                        foreach (ManagementObject mo in result)
                        {
                            // Only the first row is used. new Guid throws if the UUID is null or
                            // not in GUID form, and nothing in this method catches that.
                            computerId = new Guid(mo.GetPropertyValue("UUID") as string);
                            break;
                        }
                    }
                }
            }
            
            return computerId;
        }

        private Dictionary<Guid, List<LanEndpointInfo>> VMLanEndpoints;

        /// <summary>
        /// Returns null both when no VM list has been loaded yet and when vmId has no recorded
        /// endpoints.
        /// </summary>
        public List<LanEndpointInfo> GetVMLanEndpoints(Guid vmId)
        {
            lock (syncLanEndpoints)
            {
                if (VMLanEndpoints != null)
                {
                    return VMLanEndpoints.Where(vml => vml.Key == vmId)
                        .Select(l => l.Value).FirstOrDefault();
                }
            }
            return null;
        }

        /// <summary>
        /// timeout is in milliseconds and goes to CanConnect. If the host is unreachable, scope
        /// stays null and an empty list is returned. On a query error the exception is handled, and
        /// whatever VMs were added so far are returned.
        /// </summary>
        public List<VMInformation> GetVMList(int timeout)
        {
            ManagementScope scope = null;
            List<VMInformation> vmList =new List<VMInformation>();
            try
            {
                if (CanConnect(timeout))
                {
                    scope = GetVirtualizationV2Scope();
                }
                if (scope != null)
                {
                    lock (syncLanEndpoints)
                    {
                        ObjectQuery oq = new ObjectQuery("SELECT * FROM Msvm_ComputerSystem WHERE OnTimeInMilliseconds != NULL");
                        // The whole map is rebuilt and replaced on every call, before any
                        // VMInformation is built. This happens inside the lock, so readers never
                        // see a half-built map.
                        VMLanEndpoints = GetMACAddresses(scope);
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, oq))
                        using (ManagementObjectCollection result = searcher.Get())
                        {
                            foreach (ManagementObject mo in result)
                            {
                                // Disposes each row's ManagementObject once its VMInformation has
                                // been built from it.
                                using (ManagementObject processor = mo)
                                {
                                    VMInformation vm = new VMInformation(mo, this);
                                    vmList.Add(vm);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    throw;
                }
                if (!WMIHelper.HandleGetScopeException(ex, string.Format(CultureInfo.InvariantCulture, "GetVMList can't connect to: {0}", Name)))
                {
                    ExceptionPolicy.HandleException(ex);
                }
            }
            return vmList;
        }

        private Dictionary<Guid, List<LanEndpointInfo>> GetMACAddresses(ManagementScope scope)
        {
            // This local shadows the field of the same name. It is returned to GetVMList, which
            // assigns it to the field.
            Dictionary<Guid, List<LanEndpointInfo>> VMLanEndpoints = new Dictionary<Guid, List<LanEndpointInfo>>();

            // If the query fails partway, the exception goes to ExceptionPolicy and the endpoints
            // collected so far are still returned.
            try
            {
                ObjectQuery oq = new ObjectQuery("SELECT SystemName, MACAddress FROM Msvm_LANEndpoint");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, oq))
                using (ManagementObjectCollection result = searcher.Get())
                {
                    foreach (ManagementObject mo in result)
                    {
                        using (ManagementObject mo2 = mo)
                        {
                            string SystemName = mo["SystemName"] as string;
                            Guid VMID = Guid.Empty;

                            // Endpoints whose SystemName does not parse as a GUID are skipped. An
                            // example is an endpoint that belongs to the host rather than to a VM.
                            if (Guid.TryParse(SystemName, out VMID))
                            {
                                string mac = mo["MACAddress"] as string;

                                if (!string.IsNullOrEmpty(mac))
                                {
                                    // check if the MAC Address consist all zeroes
                                    bool IsZero = true;
                                    // Any character other than '0' ends the scan. "000000000000"
                                    // is skipped, while "00155D010203" is kept at its third
                                    // character, and a separator such as '-' also counts as
                                    // non-zero.
                                    for (int i = 0; i < mac.Length; ++i)
                                    {
                                        if (mac[i] != '0')
                                        {
                                            IsZero = false;
                                            break;
                                        }
                                    }
                                    if (!IsZero)
                                    {
                                        // A VM with several adapters gets one entry per non-zero
                                        // MAC, in the order WMI returns them.
                                        if (!VMLanEndpoints.ContainsKey(VMID))
                                        {
                                            VMLanEndpoints.Add(VMID, new List<LanEndpointInfo>());
                                        }
                                        VMLanEndpoints[VMID].Add(new LanEndpointInfo(mac));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }
            return VMLanEndpoints;
        }

        /// <summary>
        /// Holds the MAC string exactly as WMI returned it; it is set only in the constructor.
        /// </summary>
        public class LanEndpointInfo
        {
            public LanEndpointInfo(string MACAddress)
            {
                this.MACAddress = MACAddress;
            }

            public string MACAddress { get; private set; }
        }


    }
}
