using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// The IP configuration a replicated VM's adapter takes on failover
    /// (Msvm_FailoverNetworkAdapterSettingData): an IPv4 address with its subnet mask, an IPv6
    /// address with its prefix length, gateways and DNS servers of each family.
    /// </summary>
    public class FailoverTcpIpSettings : ICloneable
    {
        public FailoverTcpIpSettings()
        {
            DnsServers4 = new List<IPAddress>();
            DnsServers6 = new List<IPAddress>();
        }

        /// <summary>
        /// IPAddresses and Subnets are parallel lists: an IPv4 address goes with a mask, an IPv6
        /// address with a prefix length.
        /// </summary>
        public FailoverTcpIpSettings(ManagementBaseObject failover) : this()
        {
            Protocol = (ProtocolIfType)failover.TryGetPropertyValue<ushort>("ProtocolIFType");
            var addresses = failover.TryGetPropertyValue<string[]>("IPAddresses") ?? new string[0];
            var subnets = failover.TryGetPropertyValue<string[]>("Subnets") ?? new string[0];
            for (var i = 0; i < addresses.Length; i++)
            {
                if (!IPAddress.TryParse(addresses[i], out var address)) continue;
                var subnet = i < subnets.Length ? subnets[i] : null;
                if (address.AddressFamily == AddressFamily.InterNetwork && Ip4 == null)
                {
                    Ip4 = address;
                    Subnet4 = IPAddress.TryParse(subnet, out var mask) ? mask : null;
                }
                else if (address.AddressFamily == AddressFamily.InterNetworkV6 && Ip6 == null)
                {
                    Ip6 = address;
                    Subnet6 = byte.TryParse(subnet, NumberStyles.Integer, CultureInfo.InvariantCulture, out var prefix) ? prefix : (byte)0;
                }
            }

            var gateways = Parse(failover.TryGetPropertyValue<string[]>("DefaultGateways"));
            DefaultGateway4 = gateways.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            DefaultGateway6 = gateways.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6);
            var dnsServers = Parse(failover.TryGetPropertyValue<string[]>("DNSServers"));
            DnsServers4 = dnsServers.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToList();
            DnsServers6 = dnsServers.Where(a => a.AddressFamily == AddressFamily.InterNetworkV6).ToList();
        }

        public ProtocolIfType Protocol { get; set; }

        public IPAddress Ip4 { get; set; }

        public IPAddress Subnet4 { get; set; }

        public IPAddress DefaultGateway4 { get; set; }

        public List<IPAddress> DnsServers4 { get; set; }

        public IPAddress Ip6 { get; set; }

        /// <summary>
        /// Prefix length of the IPv6 address.
        /// </summary>
        public byte Subnet6 { get; set; }

        public IPAddress DefaultGateway6 { get; set; }

        public List<IPAddress> DnsServers6 { get; set; }

        private static List<IPAddress> Parse(IEnumerable<string> addresses)
        {
            return (addresses ?? new string[0]).Select(a => IPAddress.TryParse(a, out var address) ? address : null).Where(a => a != null).ToList();
        }

        public object Clone()
        {
            var clone = (FailoverTcpIpSettings)MemberwiseClone();
            clone.DnsServers4 = DnsServers4?.ToList();
            clone.DnsServers6 = DnsServers6?.ToList();
            return clone;
        }

        public override bool Equals(object obj)
        {
            return obj is FailoverTcpIpSettings other &&
                   Protocol == other.Protocol &&
                   Equals(Ip4, other.Ip4) && Equals(Subnet4, other.Subnet4) && Equals(DefaultGateway4, other.DefaultGateway4) &&
                   Equals(Ip6, other.Ip6) && Subnet6 == other.Subnet6 && Equals(DefaultGateway6, other.DefaultGateway6) &&
                   (DnsServers4 ?? new List<IPAddress>()).SequenceEqual(other.DnsServers4 ?? new List<IPAddress>()) &&
                   (DnsServers6 ?? new List<IPAddress>()).SequenceEqual(other.DnsServers6 ?? new List<IPAddress>());
        }

        public override int GetHashCode()
        {
            return Protocol.GetHashCode() ^ (Ip4?.GetHashCode() ?? 0) ^ (Ip6?.GetHashCode() ?? 0);
        }
    }
}
