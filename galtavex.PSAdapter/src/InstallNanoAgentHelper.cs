using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.WMI;

namespace LorreTro.PSAdapter
{
    /// <summary>
    /// Installs the agent's app package on a host (a Nano Server) through PowerShell on that host.
    /// Created by reflection from LorreTro.WMI RemoteInstall.InstallAppx with (credential, false).
    /// </summary>
    public class InstallNanoAgentHelper : IDisposable
    {
        private readonly PowerShellConnector _connector;

        public InstallNanoAgentHelper(Credential credential, bool useLocal)
        {
            _connector = new PowerShellConnector(credential, useLocal);
        }

        /// <summary>
        /// appxPath is the package's path as the host sees it. The connector's runspace is already
        /// on the host, so the script block runs there without a second connection.
        /// </summary>
        public Task InstallAgent(string appxPath, CancellationToken ct)
        {
            return _connector.InvokeTextScriptBlockAsync(null, "Add-AppxPackage", new Dictionary<string, object> { { "Path", appxPath } }, ct);
        }

        public void Dispose()
        {
            _connector.Dispose();
        }
    }
}
