using System;
using LorreTro.Helpers;

namespace LorreTro.FailoverClustering.ClusterHelpers
{
    /// <summary>
    /// Runs the calls made while it lives as the account the cluster (or its datacenter) is
    /// managed with, as the native cluster API needs; with no account set it changes nothing.
    /// Where the logon service is missing (not Windows) the calls run as the current identity.
    /// </summary>
    internal sealed class ClusterImpersonator : IDisposable
    {
        private readonly Impersonator _impersonator;

        public ClusterImpersonator(Manager.Interfaces.Cluster cluster)
        {
            var loginPass = cluster.GetLoginPass();
            _impersonator = new Impersonator(loginPass.Key, loginPass.Value, LogonHelper.LogonType.NewCredentials);
        }

        /// <summary>
        /// The account the calls run as.
        /// </summary>
        public string Account => _impersonator.Account;

        public void Dispose()
        {
            _impersonator.Dispose();
        }
    }
}
