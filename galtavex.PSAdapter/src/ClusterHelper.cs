/*
 * Drives failover-cluster PowerShell cmdlets through a single PowerShellConnector. Each method
 * builds command text with single-quoted arguments, runs it through the connector, and reduces the
 * output to a string, an array of tuples or a PSObject. Most cluster calls first make the
 * connector import the FailoverClusters module and block until that finishes, then invoke the
 * script asynchronously. NewCluster first runs an install check for each node on cloned connectors
 * and then composes its New-Cluster options. Disposing the helper disposes the shared connector.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.PSAdapter.PsHost;
using LorreTro.WMI;

#endregion

namespace LorreTro.PSAdapter
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class ClusterHelper : IDisposable
    {
        /// <summary>
        /// Owned by this helper and disposed in Dispose. Every call goes through it except the
        /// per-node install checks in NewCluster, which use clones.
        /// </summary>
        private readonly PowerShellConnector _psConnector;

        /// <summary>
        /// With the defaults, the connector is local and uses default authentication.
        /// </summary>
        public ClusterHelper(AuthenticationMechanism authenticationMechanism = AuthenticationMechanism.Default,
            bool useLocal = true)
        {
            _psConnector = new PowerShellConnector(authenticationMechanism, useLocal);
        }

        public ClusterHelper(Credential credential)
        {
            // Passes true as the connector's second argument, just as the first constructor does
            // by default.
            _psConnector = new PowerShellConnector(credential, true);
        }

        public void SetOurHostWithWriteRedirector(EventHandler<WriteHostEventArgs> writeHandler)
        {
            // Replaces the connector's host so that Write-Host output from later invocations
            // reaches writeHandler. The cast assumes MyPsHost's UI is a MyHostUserInterface and
            // would throw otherwise.
            var myHost = new MyPsHost(null);
            ((MyHostUserInterface) myHost.UI).WriteHandler += writeHandler;
            _psConnector.PsHost = myHost;
        }

        public Task OpenFileAsync(string filePath)
        {
            // The path is quoted so that spaces or quotes in it stay one argument to
            // Start-Process.
            return _psConnector.InvokeScriptAsync($"Start-Process {QuotePs(filePath)}");
        }

        public IReadOnlyList<PSObject> GetClusterNodes()
        {
            CheckImportFailoverClustersModule();

            // GetResult blocks the calling thread until the invocation completes.
            PSDataCollection<PSObject> invokeResults = _psConnector.InvokeScriptAsync("Get-ClusterNode").GetResult();
            return invokeResults.ToList();
        }

        public Task<Tuple<string, string, string>[]> TestClusterListTests(string[] nodes,
            CancellationToken ct = new CancellationToken())
        {
            // -List makes Test-Cluster return the available test descriptions instead of running
            // the tests.
            var options = new StringBuilder(" -List");

            // For nodes {"n1","n2"} the options become " -List -Node 'n1', 'n2'". A null or empty
            // array leaves only " -List".
            if (nodes != null && nodes.Any())
                options.AppendFormat(" -Node {0}", string.Join(", ", nodes.Select(QuotePs)));

            return CallTestClusterListTests(options.ToString(), ct);
        }

        public Task<Tuple<string, string, string>[]> TestClusterListTests(string clusterName,
            CancellationToken ct = new CancellationToken())
        {
            var options = new StringBuilder(" -List");

            if (!string.IsNullOrEmpty(clusterName))
                options.AppendFormat(" -Cluster {0}", QuotePs(clusterName));

            return CallTestClusterListTests(options.ToString(), ct);
        }

        private async Task<Tuple<string, string, string>[]> CallTestClusterListTests(string options,
            CancellationToken ct = new CancellationToken())
        {
            PSDataCollection<PSObject> invokeResults = await CallTestCluster(options, ct).ConfigureAwait(false);

            // Each result must carry Category, DisplayName and Description properties. Empty
            // output yields null rather than an empty array, so callers must check for null.
            return invokeResults.Any()
                ? invokeResults.Select(r => new Tuple<string, string, string>((string) r.Properties["Category"].Value,
                    (string) r.Properties["DisplayName"].Value,
                    (string) r.Properties["Description"].Value)).ToArray()
                : null;
        }

        public EventHandler<ProgressRecord> ProgressEventHandler
        {
            // Write-only. It forwards the handler to the connector, which applies it to later
            // invocations.
            set { _psConnector.ProgressEventHandler = value; }
        }

        public async Task<string> TestCluster(string[] nodes, string includeTests = null, string ignoreTests = null,
            string reportName = null, CancellationToken ct = new CancellationToken())
        {
            var options = new StringBuilder();

            if (nodes != null && nodes.Any())
                options.AppendFormat(" -Node {0}", string.Join(", ", nodes.Select(QuotePs)));

            AddTestClusterParameters(options, includeTests, ignoreTests, reportName);

            PSDataCollection<PSObject> invokeResults = await CallTestCluster(options.ToString(), ct).ConfigureAwait(false);

            // Only the first output object is turned into a string and any others are dropped.
            // Empty output, or a null first object, gives null.
            return invokeResults.Any() && invokeResults[0] != null ? invokeResults[0].ToString() : null;
        }

        public async Task<string> TestCluster(string clusterName, string includeTests = null, string ignoreTests = null,
            string reportName = null, CancellationToken ct = new CancellationToken())
        {
            // Unlike the list overload, -Cluster is always added. A null or empty name becomes ''
            // through QuotePs.
            var options = new StringBuilder($" -Cluster {QuotePs(clusterName)}");

            AddTestClusterParameters(options, includeTests, ignoreTests, reportName);

            PSDataCollection<PSObject> invokeResults = await CallTestCluster(options.ToString(), ct).ConfigureAwait(false);

            return invokeResults.Any() && invokeResults[0] != null ? invokeResults[0].ToString() : null;
        }

        /// <summary>
        /// Each parameter is added only when non-empty, appended after the target options in the
        /// order Include, Ignore, ReportName.
        /// </summary>
        private static void AddTestClusterParameters(StringBuilder options, string includeTests = null, string ignoreTests = null,
            string reportName = null)
        {
            if (!string.IsNullOrEmpty(includeTests))
                options.AppendFormat(" -Include {0}", QuotePsList(includeTests));

            if (!string.IsNullOrEmpty(ignoreTests))
                options.AppendFormat(" -Ignore {0}", QuotePsList(ignoreTests));

            if (!string.IsNullOrEmpty(reportName))
                options.AppendFormat(" -ReportName {0}", QuotePs(reportName));
        }

        private static string QuotePs(string value)
        {
            // PowerShell ends a single-quoted literal at an apostrophe or at any of the
            // typographic single quotes U+2018 to U+201B, and escapes each one by doubling it. For
            // example, O'Brien becomes 'O''Brien'. Null becomes ''.
            var escaped = (value ?? string.Empty).Replace("'", "''").Replace("\u2018", "\u2018\u2018")
                .Replace("\u2019", "\u2019\u2019").Replace("\u201A", "\u201A\u201A").Replace("\u201B", "\u201B\u201B");
            return "'" + escaped + "'";
        }

        private static string QuotePsList(string values)
        {
            // Splits on every comma, including commas inside quotes, then trims and drops empty
            // items. It strips one pair of matching outer quotes before requoting. For example,
            // "Storage, 'Network',,\"Disk\"" becomes "'Storage', 'Network', 'Disk'".
            return string.Join(", ", values.Split(',').Select(v => v.Trim()).Where(v => v.Length > 0)
                .Select(v => QuotePs(v.Length > 1 && (v[0] == '\'' || v[0] == '"') && v[v.Length - 1] == v[0]
                    ? v.Substring(1, v.Length - 2)
                    : v)));
        }

        /// <summary>
        ///     Add-HyperVReplicaBroker
        ///     [-ClusterName] <string>
        ///     [[-BrokerName] <string>]
        ///     [[-BrokerIPAddress] <string>]
        ///     [-Credential <PSCredential>]
        ///     [-AsJob]
        ///     [<CommonParameters>]
        /// </summary>
        public async Task AddHyperVReplicaBroker(string clusterName, string brokerName, string brokerIpAddress, CancellationToken ct)
        {
            // The resource script runs first and must finish before the command of the same name
            // is queued and invoked below.
            await _psConnector.InvokeScriptAsync(Resources.AddHyperVReplicaBrokerScript, ct).ConfigureAwait(false);

            // Parameters are added to the connector's command list, and the InvokeAsync call that
            // follows runs them.
            _psConnector.Commands.AddCommand("AddHyperVReplicaBroker").AddParameter("clusterName", clusterName)
                        .AddParameter("brokerName", brokerName).AddParameter("brokerIpAddress", brokerIpAddress);
            await _psConnector.InvokeAsync(ct).ConfigureAwait(false);
        }

        private void CheckImportFailoverClustersModule()
        {
            // WaitFinished blocks the caller, even inside the async methods that call this.
            _psConnector.CheckImportModule("FailoverClusters").WaitFinished();
        }

        private Task<PSDataCollection<PSObject>> CallTestCluster(string options = null, CancellationToken ct = new CancellationToken())
        {
            CheckImportFailoverClustersModule();

            // Options begin with a space, so the result reads "Test-Cluster -Cluster 'x'". Null
            // options run a bare Test-Cluster.
            return _psConnector.InvokeScriptAsync($"Test-Cluster{options ?? string.Empty}", ct);
        }


        /// <summary>
        /// Works on the connector passed in, not on _psConnector. No cancellation token reaches
        /// these invocations.
        /// </summary>
        private static async Task CheckInstallFailoverClustering(PowerShellConnector psCon, string computerName)
        {
            await psCon.InvokeScriptAsync(Resources.CheckInstallFailoverClusteringFunctionScript).ConfigureAwait(false);
            psCon.Commands.AddCommand("CheckInstallFailoverClustering").AddParameter("ComputerName", computerName);
            await psCon.InvokeAsync().ConfigureAwait(false);
        }

        public async Task<string> NewCluster(string clusterName, string[] nodes = null, string ignoreNetworks = null,
            bool noStorage = false, string staticAddresses = null, CancellationToken ct = new CancellationToken())
        {
            if (nodes != null && nodes.Any())
                await nodes.ForEachAsync(async node =>
                {
                    // Each node's check uses its own clone, disposed when that check ends, so the
                    // shared connector's command list is left untouched.
                    using (var psCon = (PowerShellConnector) _psConnector.Clone())
                    {
                        await CheckInstallFailoverClustering(psCon, node).ConfigureAwait(false);
                    }
                }).ConfigureAwait(false);

            // Cancellation is checked only after every node's install check has finished. Those
            // checks cannot be cancelled through ct.
            ct.ThrowIfCancellationRequested();

            var options = new StringBuilder($" -Name {QuotePs(clusterName)}");

            if (nodes != null && nodes.Any())
                options.AppendFormat(" -Node {0}", string.Join(", ", nodes.Select(QuotePs)));

            if (!string.IsNullOrEmpty(ignoreNetworks))
                options.AppendFormat(" -IgnoreNetwork {0}", QuotePsList(ignoreNetworks));

            if (noStorage)
                options.AppendFormat(" -NoStorage");

            if (!string.IsNullOrEmpty(staticAddresses))
                options.AppendFormat(" -StaticAddress {0}", QuotePsList(staticAddresses));


            PSDataCollection<PSObject> invokeResults = await CallNewCluster(options.ToString(), ct).ConfigureAwait(false);

            // Same first-object rule as TestCluster: empty output gives null.
            return invokeResults.Any() && invokeResults[0] != null ? invokeResults[0].ToString() : null;
        }

        private Task<PSDataCollection<PSObject>> CallNewCluster(string options = null, CancellationToken ct = new CancellationToken())
        {
            CheckImportFailoverClustersModule();

            return _psConnector.InvokeScriptAsync($"New-Cluster{options ?? string.Empty}", ct);
        }

        public async Task<PSObject> GetClusterByDomain(string domain, Action<string> statusDelegate, CancellationToken ct = new CancellationToken())
        {
            // The status callback fires before the module import, and it must not be null.
            statusDelegate($"Finding cluster(s) for the domain '{domain}'...");

            try
            {
                CheckImportFailoverClustersModule();
                PSDataCollection<PSObject> invokeResults =
                    await _psConnector.InvokeScriptAsync($"Get-Cluster -domain {QuotePs(domain)}", ct).ConfigureAwait(false);
                // First throws InvalidOperationException when nothing is returned, and the
                // PowerShellException handler below does not catch that.
                return invokeResults.First();
            }
            catch (PowerShellException ex)
            {
                // Rewraps with the domain and the connector's computer name, keeping the original
                // exception as the inner one.
                throw new PowerShellException(
                    $"Failed to get cluster(s) for the domain '{domain}' on '{_psConnector.GetComputerName()}'", ex);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            // Both constructors assign the connector, so this check only guards against failures
            // during construction.
            if (_psConnector != null)
                _psConnector.Dispose();
        }
    }
}
