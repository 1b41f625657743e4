using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Threading.Tasks;

namespace LorreTro.PSAdapter
{
    /// <summary>
    /// Owns the PowerShell connection, which is released on Dispose. A finalized instance leaves
    /// the connector to its own cleanup.
    /// </summary>
    public class FailoverCluster: IDisposable
    {
        private readonly PowerShellConnector _psConnector;
        private bool _disposed;

        public FailoverCluster(string computerName, string username, System.Security.SecureString password)
        {
            // The FailoverClusters module name is passed to the connector because Get-Cluster
            // comes from that module.
            _psConnector = new PowerShellConnector(computerName, username, password, new[] {"FailoverClusters"});
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // The connector is only disposed on the Dispose path. From the finalizer it may
            // already have been collected.
            if (disposing) _psConnector.Dispose();

            _disposed = true;
        }

        ~FailoverCluster()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets cluster(s) that are members of the domain.
        /// Requires only one argument to connect to the server. Uses Kerberos authentication.
        /// </summary>
        /// <param name="domain">The name of the domain that the physical computers must be members of.</param>
        /// <param name="statusDelegate">Delegate for returning operation status.</param>
        /// <param name="ct">CancellationToken for cancelling the operation.</param>
        /// <returns>Cluster(s) in the domain.</returns>
        /// <exception cref="InvalidOperationException">Cannot create PowerShell pipeline.</exception>
        /// <exception cref="OperationCanceledException">The task was canceled.</exception>
        public async Task<PSObject> GetClusterByDomain(string domain, Action<string> statusDelegate,
            CancellationToken ct = default(CancellationToken))
        {
            statusDelegate("Creating PowerShell pipeline...");

            // The pipeline is built on a pool thread so the caller is not blocked. The using block
            // disposes it once the output is read.
            using (var getClusterPipeline =
                await Task.Run(
                    () =>
                    {
                        var pipeline = _psConnector.Runspace.CreatePipeline();
                        var command = new Command("Get-Cluster");
                        command.Parameters.Add("Domain", domain);
                        pipeline.Commands.Add(command);
                        return pipeline;
                    },
                    ct).ConfigureAwait(false))
            {
                // Task.Run only honours the token before its delegate starts, so cancellation is
                // checked again here.
                ct.ThrowIfCancellationRequested();

                statusDelegate(string.Format("Finding cluster(s) for the domain '{0}'...", domain));

                var failoverClusterPipeline = await getClusterPipeline.InvokeTaskAsync(ct).ConfigureAwait(false);
                const string errorMessage = "Failed to get cluster(s) for the domain '{0}' on '{1}'";

                // Errors are checked before reading output, so a failed query raises here.
                PowerShellConnector.ThrowExceptionIfError(failoverClusterPipeline,
                    string.Format(errorMessage, domain, _psConnector.GetComputerName()));
                // Only the first output item is returned.
                var obj = failoverClusterPipeline.Output.Read();
                var clusterResult = obj as PSObject;

                return clusterResult;
            }
        }

        public PSObject GetClusterByName(string name)
        {
            return null;
        }

        public void AddClusterNode(string cluster, string nodeName)
        {
        }
    }
}
