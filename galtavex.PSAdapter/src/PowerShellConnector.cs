/*
 * Wraps one PowerShell object and the runspace it runs in, so callers can run scripts and Hyper-V
 * and network cmdlets either in a local runspace or over WinRM on another host. The runspace opens
 * lazily: the Runspace property, InvokeScriptAsync and InvokeAsync all go through
 * CheckOpenRunspace, which reopens it when it is not open, and every open imports the configured
 * modules and snap-in. The Hyper-V and adapter helpers go through BuildPSCommand, which clears the
 * shared command list and builds an Invoke-Command script with optional ComputerName, Credential
 * and Authentication parameters, then run it with InvokeAsync. Each call clears the commands the
 * previous call built, so calls on one instance run one after another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Management.Automation.Host;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.WMI;
using JetBrains.Annotations;
using log4net;
using Extensions = LorreTro.Helpers.Extensions;
using System.Management.Automation.Remoting;

namespace LorreTro.PSAdapter
{
    /// <summary>
    /// Holds connection settings fixed at construction, plus a PowerShell object that lives as long
    /// as the connector; Dispose releases both it and the current runspace.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class PowerShellConnector : IDisposable, ICloneable
    {
        private readonly string _hostName;
        private readonly string _userName;
        private readonly SecureString _securePassword;
        private readonly string _snapInName;
        private readonly string[] _importModules;
        private readonly PowerShell _ps;
        /// <summary>
        /// Replaced whenever CheckOpenRunspace finds it closed or broken, so callers should read
        /// Runspace each time instead of keeping the object.
        /// </summary>
        private Runspace _runspace;
        private readonly bool _useLocal;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
        /// <summary>
        /// Both timeouts apply only to WSMan runspaces and are read when the runspace is created,
        /// so changes after the first open take effect only on a reopen.
        /// </summary>
        public TimeSpan OpenTimeout { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan OperationTimeout { get; set; } = TimeSpan.FromMinutes(30);
        /// <summary>
        /// Plain delegate fields raised from the stream DataAdded handlers, with the connector as
        /// sender; null means the record is dropped.
        /// </summary>
        public EventHandler<ProgressRecord> ProgressEventHandler;
        public EventHandler<VerboseRecord> VerboseEventHandler;
        public EventHandler<WarningRecord> WarningEventHandler;
        public EventHandler<ErrorRecord> ErrorEventHandler;
        /// <summary>
        /// Reading this property may open or reopen the connection, and it can throw on connection
        /// failure.
        /// </summary>
        public Runspace Runspace => CheckOpenRunspace();
        public bool UseSsl { get; set; }
        /// <summary>
        /// Local runspaces have no ConnectionInfo; reading Runspace here also opens the runspace if
        /// needed.
        /// </summary>
        public bool RunspaceIsLocal => Runspace.ConnectionInfo == null;

        /// <summary>
        /// Returns the current runspace only if it is Opened or Opening; any other state, such as
        /// Closed, Broken or BeforeOpen, leads to a fresh runspace.
        /// </summary>
        private Runspace CheckOpenRunspace()
        {
            if ((_runspace != null)
                && ((_runspace.RunspaceStateInfo.State == RunspaceState.Opened)
                    || (_runspace.RunspaceStateInfo.State == RunspaceState.Opening)))
                return _runspace;

            if (_runspace != null)
            {
                // The old runspace is disposed before OpenRunspace overwrites the field.
                _runspace.Dispose();
                _runspace = null;
            }

            OpenRunspace();

            return _runspace;
        }

        /// <summary>
        /// Read in CreateRunspace, so it must be set before the first open; null gives a runspace
        /// with the default host.
        /// </summary>
        public PSHost PsHost { get; set; }

        /// <summary>
        /// A local runspace is built only when useLocal is set and no host name is given; any
        /// non-empty host name leads to a WSMan runspace even with useLocal true. The new runspace
        /// is assigned to _ps, so scripts and the connector share it.
        /// </summary>
        private Runspace CreateRunspace()
        {
            if (_useLocal && string.IsNullOrEmpty(_hostName))
            {
                _ps.Runspace = PsHost == null
                    ? RunspaceFactory.CreateRunspace()
                    : RunspaceFactory.CreateRunspace(PsHost);
            }
            else
            {
                // Without a user name no PSCredential is built and null goes to the connection
                // info.
                PSCredential credentials = !string.IsNullOrEmpty(_userName)
                    ? new PSCredential(_userName, _securePassword)
                    : null;

                // The port is WinRM's HTTPS listener 5986 with UseSsl, else its HTTP listener 5985.
                // The timeouts are cast to int milliseconds, so the default 30 minutes becomes
                // 1,800,000.
                var connectInfo = new WSManConnectionInfo(UseSsl, _hostName, UseSsl ? 5986 : 5985, "/wsman",
                    "http://schemas.microsoft.com/powershell/Microsoft.PowerShell?serializationLevel=Full", credentials)
                {
                    AuthenticationMechanism = AuthenticationMechanism,
                    MaximumConnectionRedirectionCount = 5,
                    OpenTimeout = (int) OpenTimeout.TotalMilliseconds,
                    OperationTimeout = (int) OperationTimeout.TotalMilliseconds
                };

                // Remote runspaces also get PsHost, which may be null here.
                _ps.Runspace = RunspaceFactory.CreateRunspace(PsHost, connectInfo);
            }

            // Each DataAdded handler reads the new record from the sending collection by its index
            // and forwards it to the matching public handler.
            _ps.Streams.Progress.DataAdded += (sender, e) =>
            {
                var r = GetRecord<ProgressRecord>(sender, e.Index);
                ProgressEventHandler?.Invoke(this, r);
            };

            _ps.Streams.Verbose.DataAdded += (sender, e) =>
            {
                var r = GetRecord<VerboseRecord>(sender, e.Index);
                VerboseEventHandler?.Invoke(this, r);
            };

            _ps.Streams.Warning.DataAdded += (sender, e) =>
            {
                var r = GetRecord<WarningRecord>(sender, e.Index);
                WarningEventHandler?.Invoke(this, r);
            };

            // Handlers run for every error that is added; the run's errors reach the caller as a
            // PowerShellException from InvokeTaskAsync.
            _ps.Streams.Error.DataAdded += (sender, e) =>
            {
                var r = GetRecord<ErrorRecord>(sender, e.Index);
                ErrorEventHandler?.Invoke(this, r);
            };

            // Returned unopened; OpenRunspace opens it.
            return _ps.Runspace;
        }

        /// <summary>
        /// The sender of a stream DataAdded event is the stream's PSDataCollection, so the cast
        /// matches the stream the handler was attached to.
        /// </summary>
        private static T GetRecord<T>(object collection, int index)
        {
            return ((PSDataCollection<T>) collection)[index];
        }

        /// <summary>
        /// Opens the runspace first, so a broken connection is replaced before the script runs.
        /// </summary>
        public Task<PSDataCollection<PSObject>> InvokeScriptAsync(string script, CancellationToken ct = default(CancellationToken))
        {
            CheckOpenRunspace();

            // The commands of an earlier run are cleared, so the script runs alone; a caller's
            // AddCommand after this run pipes the script into its command.
            _ps.Commands.Clear();
            _ps.AddScript(script);
            return _ps.InvokeTaskAsync(ct);
        }

        /// <summary>
        /// Reads the field directly, so it never opens a connection; it returns null before the
        /// first open and for local runspaces, whose ConnectionInfo is null.
        /// </summary>
        public string GetComputerName()
        {
            return _runspace?.ConnectionInfo?.ComputerName;
        }

        /// <summary>
        /// A Failed pipeline state is reported first, with its Reason in the message; otherwise any
        /// record in the error stream turns into a PowerShellException wrapping the result of
        /// GetException, and a run with no errors returns quietly.
        /// </summary>
        public static void ThrowExceptionIfError(Pipeline pipeline, string errorMessage)
        {
            if ((pipeline.PipelineStateInfo != null) && (pipeline.PipelineStateInfo.State == PipelineState.Failed))
            {
                throw new PowerShellException($"{errorMessage}. Error: {pipeline.PipelineStateInfo.Reason}");
            }

            if (pipeline.Error.Count == 0)
                return;

            Exception exception = pipeline.GetException();
            throw new PowerShellException(errorMessage, exception);
        }

        /// <summary>
        /// Creates and opens the runspace, retries once after one WinRM transport failure, then
        /// loads modules and the snap-in on the open runspace.
        /// </summary>
        private void OpenRunspace(bool correctTrustedHosts = true)
        {
            _runspace = CreateRunspace();
            try
            {
                _runspace.Open();
            }
            catch (PSRemotingTransportException e)
                when (correctTrustedHosts && (!string.IsNullOrEmpty(_hostName) && (e.HResult == -2146233087) && (e.ErrorCode == -2144108101)))
            {
                // The fix-up script runs in a separate local connector, since the remote one
                // cannot connect yet.
                using (var connector = new PowerShellConnector())
                {
                    // The host name becomes a single-quoted PowerShell literal with quotes
                    // doubled, so a name like a'b becomes 'a''b', and the resource script follows
                    // on the next line and can read $hostname.
                    var script = $"$hostname = '{_hostName.Replace("'", "''")}'{Environment.NewLine}{Resources.SetWsManScript}";
#pragma warning disable 618
                    connector.InvokeScriptAsync(script).WaitFinished();
#pragma warning restore 618
                }

                // The failed runspace is replaced and opened again with no further retry; a second
                // failure propagates.
                _runspace.Dispose();
                _runspace = CreateRunspace();
                _runspace.Open();
            }

            // Modules load before the snap-in, and both run on every reopen, so a replaced
            // runspace has the same state.
            if (_importModules != null)
            {
                foreach (string importModule in _importModules)
                    ImportModule(importModule);
            }

            if (!string.IsNullOrEmpty(_snapInName))
                AddSnapIn(_snapInName);
        }

        /// <summary>
        /// Called from OpenRunspace after _runspace is already Opened, so the Runspace getter
        /// returns it instead of opening again.
        /// </summary>
        public void ImportModule(string moduleName)
        {
            using (var pipeLine = Runspace.CreatePipeline())
            {
                // The true flag makes the text run as a script, so the module name is pasted in as
                // script text with no quoting.
                var command = new Command("Import-Module " + moduleName, true);
                pipeLine.Commands.Add(command);
                pipeLine.Invoke();
                ThrowExceptionIfError(pipeLine, $"Cannot load Windows PowerShell module: '{moduleName}'");
            }
        }

        /// <summary>
        /// The first run defines the helper function; the command list still holds that script, so
        /// the added command runs in the same pipeline after it is defined again.
        /// </summary>
        public async Task CheckImportModule(string moduleName)
        {
            await InvokeScriptAsync(Resources.CheckImportModuleFunctionScript).ConfigureAwait(false);

            _ps.Commands.AddCommand("CheckImportModule")
                .AddParameter("ModuleName", moduleName);
            await _ps.InvokeTaskAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The same command list that InvokeAsync runs and that BuildPSCommand and
        /// InvokeScriptAsync clear.
        /// </summary>
        public PSCommand Commands => _ps.Commands;

        /// <summary>
        /// Runs whatever Commands currently holds without clearing it, so it pairs with
        /// BuildPSCommand or commands a caller added.
        /// </summary>
        public Task<PSDataCollection<PSObject>> InvokeAsync(CancellationToken ct = default(CancellationToken))
        {
            CheckOpenRunspace();
            return _ps.InvokeTaskAsync(ct);
        }

        /// <summary>
        /// Same pattern as ImportModule, with the snap-in name pasted into the script text.
        /// </summary>
        public void AddSnapIn(string snapInName)
        {
            using (var pipeLine = Runspace.CreatePipeline())
            {
                var command = new Command("Add-PSSnapIn " + snapInName, true);
                pipeLine.Commands.Add(command);
                pipeLine.Invoke();
                ThrowExceptionIfError(pipeLine, $"Cannot load Windows PowerShell snap-in: '{snapInName}'");
            }
        }

        /// <summary>
        /// For ["Name", "SwitchName"] it returns "$Name, $SwitchName" for a param list and "-Name
        /// $Name -SwitchName $SwitchName" for a call; an empty array gives two empty strings.
        /// </summary>
        private static Tuple<string, string> BuildScriptVarAndSyntax(string[] parameters)
        {
            var scriptVars = new StringBuilder();
            var syntaxWithVariables = new StringBuilder();

            for (int i = 0; i < parameters.Length; i++)
            {
                if (scriptVars.Length > 0) scriptVars.Append(", ");
                if (syntaxWithVariables.Length > 0) syntaxWithVariables.Append(" ");
                scriptVars.AppendFormat(CultureInfo.InvariantCulture, "${0}", parameters[i]);
                syntaxWithVariables.Append($"-{parameters[i]} ${parameters[i]}");
            }

            return new Tuple<string, string>(scriptVars.ToString(), syntaxWithVariables.ToString());
        }


        /// <summary>
        /// Builds one script whose param block lists every parameter name, then binds the values by
        /// name, so values never enter the script text.
        /// </summary>
        private void BuildPSCommand([CanBeNull] Credential credential, string psScript, Dictionary<string, object> parameters = null,
            AuthenticationMechanism authenticationMechanism = AuthenticationMechanism.Default)
        {
            Commands.Clear();

            string[] inputParams = parameters?.Keys.ToArray() ?? new string[0];
            var credParameters = GetCredentialParameters(credential, authenticationMechanism);
            // Credential parameters come first; a caller key that repeats one of them, such as
            // ComputerName, makes ToDictionary throw ArgumentException.
            var allParameters = parameters  == null
                                    ? credParameters
                                    : credParameters.Concat(parameters).ToDictionary(x=>x.Key, x=>x.Value);

            var credScriptVarAndSyntax = BuildScriptVarAndSyntax(credParameters.Keys.ToArray());
            var allScriptVarAndSyntax = BuildScriptVarAndSyntax(allParameters.Keys.ToArray());
            var inputScriptVarAndSyntax = inputParams.Length > 0
                ? BuildScriptVarAndSyntax(inputParams)
                : new Tuple<string, string>(string.Empty, string.Empty);

            // For a credential with a computer name and login this gives "param($ComputerName,
            // $Credential) ".
            string sCommand = allScriptVarAndSyntax.Item1.Length > 0
                ? string.Format(CultureInfo.InvariantCulture, "param({0}) ", allScriptVarAndSyntax.Item1)
                : string.Empty;

            // A {0} in psScript is filled with the caller parameters' call syntax; such a script
            // must double every other brace or string.Format throws FormatException.
            sCommand += psScript.Contains("{0}")
                ? string.Format(CultureInfo.InvariantCulture, psScript, inputScriptVarAndSyntax.Item2)
                : psScript;

            // The credential switches go last, so they bind to the outer command, such as
            // Invoke-Command, and not to the inner cmdlet.
            sCommand += credScriptVarAndSyntax.Item2.Length > 0
                ? " " + credScriptVarAndSyntax.Item2
                : string.Empty;

            var script = Commands.AddScript(sCommand);

            // Each key is bound to the matching $name in the param block.
            foreach (var key in allParameters.Keys)
                script.AddParameter($"{key}", allParameters[key]);
        }

        /// <summary>
        /// Only a non-empty login yields a PSCredential; a null credential or empty login gives
        /// null, and Credential is then left off.
        /// </summary>
        private static PSCredential GetPsCredential([CanBeNull] Credential credential)
        {
            return !string.IsNullOrEmpty(credential?.Login)
                ? new PSCredential(credential.Login, credential.SecurePassword)
                : null;
        }

        /// <summary>
        /// With no caller parameters, the text goes verbatim into the script block, and only
        /// credential parameters reach the param block.
        /// </summary>
        internal Task<PSDataCollection<PSObject>> InvokeTextScriptBlockAsync([CanBeNull] Credential credential, string textScriptBlock, CancellationToken ct = default(CancellationToken), AuthenticationMechanism authenticationMechanism = AuthenticationMechanism.Default)
        {
#pragma warning disable USE123 // Use scriptblock instead of string.            
            BuildPSCommand(credential, $"Invoke-Command -ScriptBlock {{ {textScriptBlock} }}", authenticationMechanism: authenticationMechanism);
            //https://technet.microsoft.com/en-us/library/hh849719.aspx?f=255&MSPPError=-2147217396
#pragma warning restore USE123
            return InvokeAsync(ct);
        }

        /// <summary>
        /// Each caller parameter enters the remote block through param and -ArgumentList.
        /// </summary>
        internal Task<PSDataCollection<PSObject>> InvokeTextScriptBlockAsync([CanBeNull] Credential credential, string script, Dictionary<string, object> parameters, CancellationToken ct = default(CancellationToken), AuthenticationMechanism authenticationMechanism = AuthenticationMechanism.Default)
        {
            var inputParams = string.Join(", ", parameters.Keys.Select((string p) => "$" + p));
#pragma warning disable USE123 // Use scriptblock instead of string.
            // For "Add-VMNetworkAdapter -ManagementOS" with Name and SwitchName this yields
            // "Invoke-Command -ScriptBlock {{ param($Name, $SwitchName) Add-VMNetworkAdapter
            // -ManagementOS {0} }} -ArgumentList $Name, $SwitchName"; a script that already has
            // {0} is used as is, without brace escaping.
            string command = $"Invoke-Command -ScriptBlock {{{{ {(parameters.Count > 0 ? string.Format(CultureInfo.InvariantCulture, "param({0})", inputParams) : string.Empty)} "
                             + $"{(script.Contains("{0}") ? string.Format(CultureInfo.InvariantCulture, "{0}", script) : string.Format(CultureInfo.InvariantCulture, "{0} {{0}}", script.Replace("{", "{{").Replace("}", "}}")))} }}}}"
                             + $" -ArgumentList {inputParams}";
            // BuildPSCommand fills {0} with "-Name $Name -SwitchName $SwitchName" and prefixes a
            // param block listing credential parameters first, then Name and SwitchName.
            BuildPSCommand(credential, command, parameters, authenticationMechanism);
            //https://technet.microsoft.com/en-us/library/hh849719.aspx?f=255&MSPPError=-2147217396
#pragma warning restore USE123
            return InvokeAsync(ct);
        }

        /// <summary>
        /// Adds ComputerName, Credential and Authentication in that order, each only when present;
        /// an empty result makes Invoke-Command run in this connector's own runspace.
        /// </summary>
        private static Dictionary<string, object> GetCredentialParameters([CanBeNull] Credential credential, AuthenticationMechanism authenticationMechanism = AuthenticationMechanism.Default)
        {
            var parameters = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(credential?.AccessObject))
            {
                parameters.Add("ComputerName", (credential).AccessObject);
                Log.Debug($"Added parameter ComputerName: '{credential.AccessObject}'");
            }

            var psCredential = GetPsCredential(credential);
            if (psCredential != null)
            {
                parameters.Add("Credential", psCredential);
                // Only the user name is logged, never the password.
                Log.Debug($"Added parameter Credential (user name: '{psCredential.UserName}')");
            }

            if (authenticationMechanism != AuthenticationMechanism.Default)
            {
                parameters.Add("Authentication", authenticationMechanism);
                Log.Debug($"Added parameter Authentication: '{authenticationMechanism}')");
            }

            return parameters;
        }

        /// <summary>
        /// New-CimSession gets ComputerName and Credential from the scope's credential directly,
        /// with no Invoke-Command wrapper; the result is the first returned object, or null when
        /// none came back.
        /// </summary>
        public async Task<PSObject> CreateCimSessionFromScope([CanBeNull] System.Management.ManagementScope scope, CancellationToken ct = default(CancellationToken))
        {
            BuildPSCommand(scope.GetCredential(), "New-CimSession");

            var res = await InvokeAsync(ct).ConfigureAwait(false);

            return res.FirstOrDefault();
        }

        /// <summary>
        /// Addresses that are empty or fail to parse are skipped, and IPAddress value equality
        /// keeps only the first copy of each.
        /// </summary>
        public async Task<IPAddress[]> GetNetIpAddresses([CanBeNull] Credential credential = null, CancellationToken ct = default(CancellationToken))
        {
            var ips = new List<IPAddress>();
            var res = await InvokeTextScriptBlockAsync(credential, "Get-NetIPConfiguration | Get-NetAdapter | Where Status -eq Up | Get-NetIPAddress", ct).ConfigureAwait(false);
            foreach (var psObj in res)
            {
                string address = (string) psObj.Properties["IPAddress"].Value;
                if (!string.IsNullOrEmpty(address) && IPAddress.TryParse(address, out IPAddress ipAddress)
                    && !ips.Contains(ipAddress))
                    ips.Add(ipAddress);
            }

            return ips.ToArray();
        }

        /// <summary>
        /// One SwitchInformation per returned object, in pipeline order.
        /// </summary>
        public async Task<List<SwitchInformation>> GetVmSwitchesAsync([CanBeNull] Credential credential = null, CancellationToken ct = default(CancellationToken))
        {
            var res = await InvokeTextScriptBlockAsync(credential, "Get-VMSwitch", ct).ConfigureAwait(false);
            IEnumerable<PSObject> objects = res;
            return objects.Select(psObj => new SwitchInformation(psObj)).ToList();
        }

        public async Task<NetAdapterInfo[]> GetNetAdapters([NotNull] Credential credential, CancellationToken ct = default(CancellationToken))
        {
            var res = await InvokeTextScriptBlockAsync(credential, "Get-NetAdapter",ct).ConfigureAwait(false);
            IEnumerable<PSObject> objects = res;
            return objects.Select(psObj => new NetAdapterInfo(psObj)).ToArray();
        }

        /// <summary>
        /// The resource script is inserted verbatim in the script block with no caller parameters.
        /// </summary>
        public async Task<VmNetAdapterInfo[]> GetVmManagementNetworkConnection([NotNull] Credential credential, CancellationToken ct = default(CancellationToken))
        {
            var res = await InvokeTextScriptBlockAsync(credential, Resources.GetManagementNetworkConnections, ct).ConfigureAwait(false);
            IEnumerable<PSObject> objects = res;
            return objects.Select(psObj => new VmNetAdapterInfo(psObj)).ToArray();
        }

        public async Task CreateVmManagementNetworkConnection([NotNull] Credential credential, string managementNetworkConnection, string switchName, CancellationToken ct = default(CancellationToken))
        {
            var allParameters = new Dictionary<string, object>
            {
                {"Name", managementNetworkConnection},
                {"SwitchName", switchName}
            };

            await InvokeTextScriptBlockAsync(credential, "Add-VMNetworkAdapter -ManagementOS", allParameters, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Values of zero or less leave their parameter out, so the cmdlet is not asked to change
        /// that setting.
        /// </summary>
        public async Task SetVmManagementNetworkConnection([NotNull] Credential credential, string managementNetworkConnection, int minimumBandwidthWeight = 0, int maximumBandwidth = 0, CancellationToken ct = default(CancellationToken))
        {
            var allParameters = new Dictionary<string, object>();
            allParameters.Clear();
            allParameters["Name"] = managementNetworkConnection;
            if (minimumBandwidthWeight > 0)
                allParameters["MinimumBandwidthWeight"] = minimumBandwidthWeight;

            if (maximumBandwidth > 0)
                allParameters["MaximumBandwidth"] = maximumBandwidth;

            await InvokeTextScriptBlockAsync(credential, "Set-VMNetworkAdapter -ManagementOS", allParameters, ct).ConfigureAwait(false);
        }

        public async Task RemoveVmManagementNetworkConnection([NotNull] Credential credential, string managementNetworkConnection, CancellationToken ct = default(CancellationToken))
        {
            var allParameters = new Dictionary<string, object>
            {
                {"Name", managementNetworkConnection}
            };

            // The {0} is filled with "-Name $Name" by BuildPSCommand.
            await InvokeTextScriptBlockAsync(credential, "Remove-VMNetworkAdapter -ManagementOS {0}", allParameters, ct).ConfigureAwait(false);
        }

        public async Task<NetAdapterInfo[]> GetMsHyperVNetworkAdaptersAsync([CanBeNull] Credential credential = null, CancellationToken ct = default(CancellationToken))
        {
            var allNetAdapters = await GetNetAdapters(credential, ct).ConfigureAwait(false);
                    // The match is an ordinal, case-sensitive comparison with the whole
                    // description string.
                    return allNetAdapters.Where((NetAdapterInfo a) => a.InterfaceDescription == "Microsoft Hyper-V Network Adapter")
                                .ToArray();
        }

        public async Task<string> GetNetworkAdapterNameByDeviceIdAsync([NotNull] Credential credential, System.Guid deviceId, CancellationToken ct = default(CancellationToken))
        {
            var allNetAdapters = await GetNetAdapters(credential, ct).ConfigureAwait(false);
            // Every adapter's DeviceId must parse as a Guid or the constructor throws; null is
            // returned when none match.
            return allNetAdapters.Where((NetAdapterInfo a) => new Guid(a.DeviceId) == deviceId)
                    .Select((NetAdapterInfo a) => a.Name).FirstOrDefault();
        }
        /// <summary>
        /// Name and SwitchType are added only when not null, and extra parameters are merged after
        /// them; a repeated key throws ArgumentException.
        /// </summary>
        public async Task<Tuple<string, string>> CreateVmSwitchAsync([CanBeNull] Credential credential, string switchName, string switchType, Dictionary<string, object> parameters = null, CancellationToken ct = default(CancellationToken))
        {
            Dictionary<string, object> allParameters = new Dictionary<string, object>();
            if (switchName != null)
                allParameters.Add("Name", switchName);

            if (switchType != null)
                allParameters.Add("SwitchType", switchType);

            if (parameters != null) allParameters = allParameters.Concat(parameters).ToDictionary(x => x.Key, x => x.Value);

            var res = await InvokeTextScriptBlockAsync(credential, "New-VmSwitch", allParameters, ct).ConfigureAwait(false);

            // Only the first result is used, and its Id and Name are returned as strings.
            foreach (var psObj in res)
            {
                var switchId = new Tuple<string, string>(psObj.Properties["Id"].Value.ToString(), psObj.Properties["Name"].Value.ToString());
                return switchId;
            }

            throw new InvalidOperationException("No switch results retrieved");
        }

        public async Task RemoveVmSwitchAsync([CanBeNull] Credential credential, string id, CancellationToken ct = default(CancellationToken))
        {
            var allParameters = new Dictionary<string, object>
            {
                {"Id", id}
            };

            // Becomes "Get-VMSwitch -Id $Id | Remove-VMSwitch -Force" inside the script block.
            await InvokeTextScriptBlockAsync(credential, "Get-VMSwitch {0} | Remove-VMSwitch -Force", allParameters, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// With useLocal true and no host name, the first use opens a local runspace.
        /// </summary>
        public PowerShellConnector()
            : this(AuthenticationMechanism.Default, true)
        {
        }

        public PowerShellConnector(bool useLocal)
            : this(AuthenticationMechanism.Default, useLocal)
        {
        }

        /// <summary>
        /// A null credential passes null host, user and password, so this gives a local runspace
        /// when useLocal is true.
        /// </summary>
        public PowerShellConnector([CanBeNull] Credential credential, bool useLocal = true)
            : this(credential?.AccessObject, credential?.Login, credential?.SecurePassword, useLocal)
        {
        }

        /// <summary>
        /// The default useLocal of false sends CreateRunspace to the WSMan branch even though no
        /// host name is set.
        /// </summary>
        public PowerShellConnector(AuthenticationMechanism authenticationMechanism = AuthenticationMechanism.Default, bool useLocal = false)
            : this(null, null, null, authenticationMechanism, null, null, useLocal)
        {
        }

        public PowerShellConnector(string hostName, string userName, SecureString securePassword)
            : this(hostName, userName, securePassword, AuthenticationMechanism.Default)
        {
        }

        public PowerShellConnector(string hostName, string userName, SecureString securePassword, bool useLocal)
            : this(hostName, userName, securePassword, AuthenticationMechanism.Default, null, null, useLocal)
        {
        }

        public PowerShellConnector(string hostName, string userName, SecureString securePassword, AuthenticationMechanism authenticationMechanism)
            : this(hostName, userName, securePassword, authenticationMechanism, null)
        {
        }

        /// <summary>
        /// Unlike the nullable overload, this reads the credential's members directly, so
        /// credential must not be null.
        /// </summary>
        public PowerShellConnector([NotNull] Credential credential, AuthenticationMechanism authenticationMechanism, bool useLocal)
            : this(credential.AccessObject, credential.Login, credential.SecurePassword, authenticationMechanism, null, null, useLocal)
        {
        }

        public PowerShellConnector(string hostName, string userName, SecureString securePassword, string[] importModules)
            : this(hostName, userName, securePassword, AuthenticationMechanism.Default, null, importModules) { }

        /// <summary>
        /// Only stores settings and creates the PowerShell object; no connection is made until the
        /// runspace is first used.
        /// </summary>
        public PowerShellConnector(string hostName, string userName, SecureString securePassword,
            AuthenticationMechanism authenticationMechanism, string snapInName = null, string[] importModules = null,
            bool useLocal = false)
        {
            _ps = PowerShell.Create();

            _hostName = hostName;
            _userName = userName;
            _securePassword = securePassword;

            _snapInName = snapInName;
            _importModules = importModules;
            AuthenticationMechanism = authenticationMechanism;

            _useLocal = useLocal;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            // The runspace is disposed before the PowerShell object that was assigned it.
            _runspace?.Dispose();
            _ps.Dispose();
        }

        public object Clone()
        {
            // The copy gets its own PowerShell object and opens its own runspace on first use;
            // PsHost, UseSsl, the timeouts and the event handlers are not copied.
            return new PowerShellConnector(_hostName, _userName, _securePassword, AuthenticationMechanism, _snapInName, _importModules, _useLocal);
        }
    }
}
