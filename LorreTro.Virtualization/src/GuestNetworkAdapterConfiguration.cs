/*
 * Copies a guest network adapter's WMI configuration into editable properties. GetText reopens the
 * same WMI object by its path, overwrites six properties with the edited values and returns the
 * object serialized as CIM text. The object itself is never saved through this class.
 */
using System;
using System.Management;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    public class GuestNetworkAdapterConfiguration
    {
        public string ManagementObjectPath { get; }

        public string InstanceId { get; }
        public Guid VmId { get; }
        public ProtocolType ProtocolIFType { get; set; }
        public bool DHCPEnabled { get; set; }
        public string[] IPAddresses { get; set; }
        public string[] Subnets { get; set; }
        public string[] DefaultGateways { get; set; }
        public string[] DNSServers { get; set; }

        public GuestNetworkAdapterConfiguration(ManagementObject networkConfiguration)
        {
            ManagementObjectPath = networkConfiguration.Path.Path;

            InstanceId = networkConfiguration.TryGetPropertyValue<string>("InstanceID");
            // VmId is taken from the part of InstanceID that follows the "Microsoft:GuestNetwork\"
            // prefix and is WmiConstants.GuidStringLength characters long. Substring throws if
            // InstanceID is shorter than that, and new Guid throws if the slice is not a GUID.
            VmId =
                new Guid(InstanceId.Substring("Microsoft:GuestNetwork\\".Length,
                    WmiConstants.GuidStringLength));

            ProtocolIFType = (ProtocolType) networkConfiguration.TryGetPropertyValue<ushort>("ProtocolIFType");
            DHCPEnabled = networkConfiguration.TryGetPropertyValue<bool>("DHCPEnabled");
            IPAddresses = networkConfiguration.TryGetPropertyValue<string[]>("IPAddresses");
            Subnets = networkConfiguration.TryGetPropertyValue<string[]>("Subnets");
            DefaultGateways = networkConfiguration.TryGetPropertyValue<string[]>("DefaultGateways");
            DNSServers = networkConfiguration.TryGetPropertyValue<string[]>("DNSServers");
        }

        /// <summary>
        /// DHCPEnabled is left as it was. The address lists become empty arrays rather than null.
        /// </summary>
        public void Clear()
        {
            ProtocolIFType = ProtocolType.Unknown;
            IPAddresses = new string[0];
            Subnets = new string[0];
            DefaultGateways = new string[0];
            DNSServers = new string[0];
        }

        public string GetText(ManagementScope scope)
        {
            // The object is loaded fresh from the host, so any property not set below keeps its
            // current value on the host.
            using (var result = scope.CreateManagementObject(ManagementObjectPath))
            {
                // Cast back to ushort so the value matches the type read in the constructor.
                result["ProtocolIFType"] = (ushort) ProtocolIFType;
                result["DHCPEnabled"] = DHCPEnabled;
                result["IPAddresses"] = IPAddresses;
                result["Subnets"] = Subnets;
                result["DefaultGateways"] = DefaultGateways;
                result["DNSServers"] = DNSServers;
                return result.GetCimText();
            }
        }
    }
}
