/*
 * Starts a process through a PowerShell script invoked with a stored credential and returns the
 * script's first result as an integer. Each StartProcess call opens and disposes its own
 * PowerShellConnector. Each call also applies OperationTimeout and passes the file path and
 * argument string to the script as named parameters.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.WMI;

namespace LorreTro.PSAdapter
{
    public class StartProcessHelper
    {
        private readonly Credential _credential;
        private readonly AuthenticationMechanism _authenticationMechanism;

        /// <summary>
        /// Public callers always get CredSSP authentication, because the constructor that takes
        /// another mechanism is private.
        /// </summary>
        public StartProcessHelper(Credential credential) : this(credential, AuthenticationMechanism.Credssp)
        {
        }
        public TimeSpan OperationTimeout { get; set; } = TimeSpan.FromHours(3);
        private StartProcessHelper(Credential credential, AuthenticationMechanism authenticationMechanism)
        {
            _credential = credential;
            _authenticationMechanism = authenticationMechanism;
        }

        public async Task<int> StartProcess(string filePath, string arguments, CancellationToken ct = default)
        {
            using (var psCon = new PowerShellConnector())
            {
                psCon.OperationTimeout = OperationTimeout;
                var allParameters = new Dictionary<string, object>
                {
                    {"FilePath", filePath},
                    {"ArgumentList", arguments}
                };

                PSDataCollection<PSObject> res =
                    await psCon.InvokeTextScriptBlockAsync(_credential, Resources.StartProcessAndWait, allParameters, ct, _authenticationMechanism)
                        .ConfigureAwait(false);

                // A first result that is not a boxed int yields 0, while an empty result
                // collection throws instead.
                return res[0].BaseObject as int? ?? 0;
            }
        }
    }
}
