/*
 * Probes one machine over WMI and records what it finds: reachability, host name, operating
 * system, host UUID and whether it is a standalone host, a cluster or a cluster node. A caller
 * builds a DiscoveryResult from an access name (a host name or IP string) and a credential, then
 * calls Check, which fills the internal-set properties and lets connection or WMI failures
 * propagate. Check reuses the lighter static CheckHostNameAndAccess to confirm that a discovered
 * name can itself be reached. ToString and ByName give results a display identity and sort order
 * based on HostName, falling back to AccessName.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Net;
using LorreTro.WMI.Cluster;
using LorreTro.WMI.Exceptions;
using log4net;
using Extensions = LorreTro.Helpers.Extensions;

namespace LorreTro.WMI.Discovery {
    public class DiscoveryResult {
        private LicenseInfo _licenseInfo;

        /// <summary>
        /// Port 135 is the RPC endpoint mapper that DCOM-based WMI connects through; the socket
        /// check waits up to 15000 ms on it before any WMI call is made.
        /// </summary>
        private const int Port = 135;
        private const int ConnectTimeout = 15000;

        public DiscoveryResult(string accessName, Credential credential, string operatingSystem = null, bool isClusterObject = false) {
            AccessName = accessName;
            OperatingSystem = operatingSystem;
            // Starts as Host unless told otherwise; Check may promote it to Cluster or ClusterNode.
            ObjectType = isClusterObject ? DiscoveryObjectType.Cluster : DiscoveryObjectType.Host;
            Credential = credential;
            ClusterNodes = new List<string>();
        }

        /// <summary>
        /// Comparison for sorting: nulls sort first, two nulls are equal, and other results compare
        /// their display names ignoring case, so "HOST1" and "host1" tie.
        /// </summary>
        public static int ByName(DiscoveryResult r1, DiscoveryResult r2) {
            if (r1 == null) {
                return r2 == null ? 0 : -1;
            }
            return r2 == null ? 1 : String.Compare(r1.ToString(), r2.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public string AccessName { get; internal set; }
        public string HostName { get; internal set; }
        public string OperatingSystem { get; internal set; }
        public Guid HostUid { get; internal set; }

        public bool Connected { get; internal set; }

        public HostInfo HostInfo { get; internal set; }
        /// <summary>
        /// Built from HostInfo on first read and cached from then on.
        /// </summary>
        public LicenseInfo LicenseInfo => _licenseInfo ?? (_licenseInfo = new LicenseInfo(HostInfo));

        public bool IsCluster => ObjectType == DiscoveryObjectType.Cluster;
        public DiscoveryObjectType ObjectType { get; internal set; }
        public Credential Credential { get; }
        public List<string> ClusterNodes { get; }

        public override string ToString() {
            return HostName ?? AccessName;
        }

        /// <summary>
        /// Returns the FQDN that WMI reports for hostName, or null when the port check, the scope
        /// or the query fails; such failures are logged only at debug level.
        /// </summary>
        public static string CheckHostNameAndAccess(string hostName, Credential credential) {
            try {
                LorreTro.Helpers.TimeOutSocket.CheckConnect(hostName, Port, ConnectTimeout, false);
                var scope = WmiHelper.GetScope(hostName, WmiConnectionType.CimV2, credential.GetConnectionOptions());

                //Simple check
                var simpleHostInfo = new HostInfo(scope);
                return simpleHostInfo.FqdnName;
            } catch (Exception ex) {
                var innerMsg = ex.InnerException?.Message ?? string.Empty;
                Log.Debug(nameof(CheckHostNameAndAccess) +
                          $"Can't connect to '{hostName}'. Error: {ex.Message} InnerException: {innerMsg}");
            }
            return null;
        }

        /// <summary>
        /// Properties are filled step by step, so an exception partway through leaves the ones set
        /// so far in place.
        /// </summary>
        public void Check() {
            LorreTro.Helpers.TimeOutSocket.CheckConnect(AccessName, Port, ConnectTimeout, false);
            ManagementScope scope = WmiHelper.GetScope(AccessName, WmiConnectionType.CimV2, Credential.GetConnectionOptions());
            HostInfo = new HostInfo(scope);

            var hostVersion = SystemHelpers.GetVersion(null);
            string hostClusterName = null;
            // A cluster object counts as connected only once a non-empty cluster name comes back,
            // and that name becomes its HostName.
            if (IsCluster) {
                hostClusterName = HostInfo.GetClusterName(scope);
                if (!String.IsNullOrEmpty(hostClusterName)) {
                    HostName = hostClusterName;
                    Connected = true;
                }
            } else {
                OperatingSystem = SystemHelpers.GetCaption(scope);
                HostName = HostInfo.FqdnName;
                HostUid = new Guid(WmiHelper.GetHostUuid(scope));
                Connected = true;

                if (LorreTro.Helpers.Extensions.IsAtLeastWin2008R2(hostVersion)) {
                    hostClusterName = HostInfo.GetClusterName(scope);
                    if (!String.IsNullOrEmpty(hostClusterName)) {
                        
                        // A machine whose own FQDN equals the cluster name is answering as the
                        // cluster itself.
                        if (String.Compare(HostInfo.FqdnName, hostClusterName, StringComparison.OrdinalIgnoreCase) == 0)
                            ObjectType = DiscoveryObjectType.Cluster;

                        var addresses = HostInfo.GetClusterAddresses(scope);
                        try {
                            // Parse throws for a host-name AccessName, and the empty catch then
                            // leaves the object type unchanged.
                            var ip = IPAddress.Parse(AccessName);
                            // Probed IP is among the cluster addresses, so it was reached
                            // through the cluster and is reported as the cluster.
                            if (addresses != null && addresses.Contains(ip)) {
                                ObjectType = DiscoveryObjectType.Cluster;
                                HostName = hostClusterName;
                            }
                        } catch {
                        }
                    }
                }
            }

            // Clusters collect their node names; a host whose FQDN appears in the node list
            // becomes a ClusterNode, e.g. node1 listed among the nodes of cluster clu.
            if (!String.IsNullOrEmpty(hostClusterName)) {
                var nodes = HostInfo.GetClusterNodes(scope);
                if (nodes != null) {
                    if (IsCluster)
                        ClusterNodes.AddRange(nodes);
                    else if (nodes.Contains(HostInfo.FqdnName, StringComparer.OrdinalIgnoreCase))
                        ObjectType = DiscoveryObjectType.ClusterNode;
                }
            }

            // Take name for non-domain computers in case access by IP address
            if (HostInfo.Domain != System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName) {
                // Because && binds tighter than ||, HostName is cleared when the name cannot be
                // reached, or when a non-cluster name resolves to a different FQDN; ToString then
                // falls back to AccessName.
                if (!String.IsNullOrEmpty(HostName)) {
                    var chkHost = CheckHostNameAndAccess(HostName, Credential);
                    if (String.IsNullOrEmpty(chkHost) || HostName != chkHost && !IsCluster) {
                         HostName = null;
                    }
                }
            }

            // For clusters the operating system text is replaced by the cluster version, read
            // through a cluster WMI scope.
            if (IsCluster) {
                OperatingSystem = Cluster.ClusterHelper.GetClusterVersion(Extensions.GetScope(scope, WmiConnectionType.Cluster)).AsString();
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
