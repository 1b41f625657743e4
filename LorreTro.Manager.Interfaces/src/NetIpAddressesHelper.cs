using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.WMI;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// The IP addresses of a host (Windows Server 2012 or newer) from the MSFT_NetIPAddress class
    /// of its root\StandardCimv2 namespace. Loopback and IPv6 link-local addresses are left out:
    /// nothing outside the host can reach them.
    /// </summary>
    public static class NetIpAddressesHelper
    {
        private const string StandardCimv2Namespace = @"root\StandardCimv2";

        /// <summary>
        /// The addresses of the host of <paramref name="scope"/>, reached with that scope's server
        /// and options.
        /// </summary>
        public static Task<IEnumerable<IPAddress>> GetIpAddressesAsync(ManagementScope scope, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                var server = scope.Path.Server;
                var netScope = new ManagementScope($@"\\{(string.IsNullOrEmpty(server) ? "." : server)}\{StandardCimv2Namespace}", scope.Options);
                netScope.Connect();

                var result = new List<IPAddress>();
                using (var addresses = netScope.GetWmiObjects("MSFT_NetIPAddress"))
                {
                    foreach (var address in addresses.Cast<ManagementObject>())
                    {
                        using (address)
                        {
                            ct.ThrowIfCancellationRequested();
                            if (IPAddress.TryParse(address.TryGetPropertyValue<string>("IPAddress") ?? string.Empty, out var ip) &&
                                !IPAddress.IsLoopback(ip) && !ip.IsIPv6LinkLocal)
                                result.Add(ip);
                        }
                    }
                }

                return (IEnumerable<IPAddress>)result;
            }, ct);
        }
    }
}
