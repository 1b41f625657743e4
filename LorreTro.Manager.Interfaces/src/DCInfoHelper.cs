/*
 * Picks the local or the remote datacenter-info provider, and cuts datacenter or host collections
 * down to the number of hosts the licence allows. Create returns the remote proxy when
 * ProductInfo.IsManagerPlus() is true, and a local DCInfo otherwise. Both LicenseLimiting
 * overloads use the same limit: the free version allows one host, and any other licence allows
 * TotalHostAllowed, where int.MaxValue means no limit. When hosts are cut, they report it through
 * the out exception instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorreTro.License.Tools;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager.Interfaces
{
    public static class DCInfoHelper
    {
        /// <summary>
        /// removeClusterNodes is passed only to the local DCInfo; the proxy ignores it.
        /// </summary>
        public static IDCInfo Create(bool removeClusterNodes = false)
        {
            return ProductInfo.IsManagerPlus() ?
                new DCInfoProxy() : (IDCInfo) new DCInfo(removeClusterNodes);
        }

        /// <summary>
        /// Trims the datacenters in place and returns the same collection. The count runs across
        /// all datacenters in order and covers only dc.Hosts, not the hosts inside clusters. With a
        /// limit of 3 and datacenters A and B holding 2 hosts each, A keeps 2, B keeps 1, and
        /// loadException is set. Every datacenter after the limit is reached ends up with no hosts.
        /// </summary>
        public static ICollection<Datacenter> LicenseLimiting(
            this ICollection<Datacenter> dcs, ProductInfo.LicenseStatusHelper licHelper, out Exception loadException)
        {
            loadException = null;
            bool reachMaxHostsLimit = false;
            if (licHelper != null && (licHelper.IsFreeVersion || ProductInfo.LicenseStatusHelper.TotalHostAllowed != int.MaxValue))
            {
                int totalHostAllowed = licHelper.IsFreeVersion ? 1 : ProductInfo.LicenseStatusHelper.TotalHostAllowed;
                int hostsCount = 0;
                foreach (var dc in dcs)
                {
                    // The free version also drops all clusters, so only unclustered hosts remain
                    // under each datacenter.
                    if (licHelper.IsFreeVersion)
                        dc.Clusters.Clear();

                    var hostsToLeave = new List<Host>();
                    foreach (var host in dc.Hosts)
                    {
                        if (reachMaxHostsLimit)
                            break;

                        // The pre-increment makes the first excess host push the count to limit +
                        // 1, so exactly totalHostAllowed hosts are kept.
                        if (++hostsCount > totalHostAllowed)
                        {
                            reachMaxHostsLimit = true;
                            break;
                        }

                        hostsToLeave.Add(host);
                    }
                    // The datacenter's own host collection is rebuilt, so callers holding the
                    // datacenters see the trimmed list.
                    dc.Hosts.Clear();
                    foreach (var host in hostsToLeave)
                        dc.Hosts.Add(host);
                }

                if (reachMaxHostsLimit)
                    loadException = HostLimitException(totalHostAllowed);
            }
            return dcs;
        }

        /// <summary>
        /// Returns a new list and leaves the input unchanged. In the free version, clustered hosts
        /// are filtered out first, and their removal alone never sets loadException, because the
        /// check compares against the filtered list. With 3 hosts, one of them clustered, the free
        /// version keeps 1 of the 2 unclustered hosts and sets the exception.
        /// </summary>
        public static ICollection<Host> LicenseLimiting(
            this ICollection<Host> hosts, ProductInfo.LicenseStatusHelper licHelper, out Exception loadException)
        {
            loadException = null;
            List<Host> hostsResult = new List<Host>();
            if (licHelper != null && (licHelper.IsFreeVersion || ProductInfo.LicenseStatusHelper.TotalHostAllowed != int.MaxValue))
            {
                int totalHostAllowed = licHelper.IsFreeVersion ? 1 : ProductInfo.LicenseStatusHelper.TotalHostAllowed;
                int hostsCount = 0;
                var allowedHosts = hosts.Where(h => !licHelper.IsFreeVersion || !h.ClusterId.HasValue).ToList();
                // TakeWhile stops at the first host whose incremented counter exceeds the limit;
                // the counter is local to this call.
                hostsResult.AddRange(allowedHosts.TakeWhile(h => ++hostsCount <= totalHostAllowed));
                if (hostsResult.Count < allowedHosts.Count)
                    loadException = HostLimitException(totalHostAllowed);
            }
            else
                hostsResult.AddRange(hosts);
            return hostsResult;
        }

        /// <summary>
        /// The load error that tells the hosts past the licence's allowance were left out; its
        /// inner exception is the licence error.
        /// </summary>
        private static Exception HostLimitException(int totalHostAllowed)
        {
            var message = $"The licence allows {totalHostAllowed} host(s); the hosts above that number are not loaded.";
            return new InvalidOperationException(message, new HostLimitExceededLicenseException(message));
        }
    }
}
