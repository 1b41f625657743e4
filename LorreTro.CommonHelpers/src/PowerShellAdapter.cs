/*
 * Runs the firewall's PowerShell cmdlets on a local or remote host and hands their output back to
 * the caller. Every public method takes the shared runspace from the Runspace property, which
 * opens one on first use and again whenever the cached one is no longer Opened or Opening; opening
 * also loads the snap-in that provides the cmdlets. Each call then builds a single command with
 * named parameters in a fresh pipeline, invokes it and, in most methods, reports success as an
 * empty error stream. Dispose closes and drops the runspace and the host settings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System;
using System.Net;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.CommonHelpers.CommonData;


namespace LorreTro.CommonHelpers
{
    public class PowerShellAdapter : IDisposable
	{
		/// <summary>
		/// Read only by OpenRunspace, for the host name, user name and secure password.
		/// </summary>
		private HostConnectionSettings _HostSettings;
        /// <summary>
        /// Shared by all calls. It is null until first use and again after Dispose.
        /// </summary>
        private Runspace _runspace = null;

        /// <summary>
        /// Opens the runspace lazily, so constructing the adapter costs nothing until a cmdlet is
        /// first run.
        /// </summary>
        private Runspace Runspace
        {
            get
            {
                if (_runspace == null)
                {
                    _runspace = OpenRunspace();
                }

                // Any state other than Opened or Opening, such as Closed or Broken, causes a new
                // runspace to be opened in place of the cached one.
                if (_runspace.RunspaceStateInfo.State != RunspaceState.Opened && _runspace.RunspaceStateInfo.State != RunspaceState.Opening)
                {
                    _runspace = OpenRunspace();
                }

                return _runspace;
            }
        }


        /// <summary>
        /// Creates and opens a runspace, then loads the snap-in. It returns the runspace only if
        /// the snap-in loaded without writing errors.
        /// </summary>
        private Runspace OpenRunspace()
        {
            Runspace runspace = null;

            // A runspace is local when the host name is empty or matches, ignoring case, the name
            // DNS returns for "localhost". If DNS returns "hv01.corp.local", then
            // "HV01.CORP.LOCAL" is treated as local, but "HV01" alone goes remote.
            if (String.IsNullOrEmpty(_HostSettings.HostName) || String.Compare(_HostSettings.HostName, Dns.GetHostEntry("localhost").HostName, true) == 0)
            {
                runspace = RunspaceFactory.CreateRunspace();
            }
            else
            {
                Uri uri = new Uri(@"http://" + _HostSettings.HostName + @":5985/wsman");
                WSManConnectionInfo ci;

                // With a user name, the stored credentials are sent along with the standard
                // Microsoft.PowerShell shell URI. Without one, WSManConnectionInfo falls back to
                // the current process identity.
                if (!String.IsNullOrEmpty(_HostSettings.UserName))
                {
                    PSCredential credential = new PSCredential(_HostSettings.UserName, _HostSettings.PasswordSecure);
                    ci = new WSManConnectionInfo(uri, "http://schemas.microsoft.com/powershell/Microsoft.PowerShell", credential);
                }
                else
                {
                    ci = new WSManConnectionInfo(uri);
                }

                runspace = RunspaceFactory.CreateRunspace(ci);
            }

            // The runspace must be open before the snap-in can load, and the cmdlets every other
            // method calls exist only after that load.
            runspace.Open();

            using (Pipeline pipeline = runspace.CreatePipeline())
            {
                // Passing true treats the text as a script, so the snap-in name is parsed as an
                // argument instead of being part of a command name.
                Command script = new Command("Add-PSSnapIn vFirewall", true);
                pipeline.Commands.Add(script);
                pipeline.Invoke();

                // Error items can arrive wrapped in a PSObject or as a bare ErrorRecord. Both
                // forms are unwrapped so that each inner exception reaches
                // ExceptionPolicy.HandleException before the general exception is thrown.
                if (pipeline.Error.Count > 0)
                {
                    while (!pipeline.Error.EndOfPipeline)
                    {
                        // cycle through and handle each exception...
                        var value = pipeline.Error.Read();

                        if (value != null && value is PSObject)
                        {
                            PSObject pso = value as PSObject;
                            ErrorRecord er = pso.BaseObject as ErrorRecord;

                            if (er != null)
                            {
                                ExceptionPolicy.HandleException(er.Exception);
                            }
                        }
                        else if (value != null && value is ErrorRecord)
                        {
                            ErrorRecord er = value as ErrorRecord;
                            ExceptionPolicy.HandleException(er.Exception);
                        }
                    }

                    // Because this throws, the Runspace getter never assigns the new runspace, and
                    // the next call starts the whole open sequence again.
                    throw new Exception(string.Format("Cannot load {0} PowerShell snap-in for host {1}.", AssemblyProperties.AssemblyProduct, _HostSettings.HostName));
                }
            }

            return runspace;
        }
        
        /// <summary>
        /// The constructor only stores the settings; no connection is made here.
        /// </summary>
        public PowerShellAdapter(HostConnectionSettings hostSettings)
        {
            _HostSettings = hostSettings;
        }

        /// <summary>
        /// vmID is converted with ToString, so a Guid arrives as its hyphenated text. ret is filled
        /// even when errors were written, and the method returns true only when the error stream is
        /// empty.
        /// </summary>
        public bool GetRulesVM(object vmID, out Collection<PSObject> ret)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command getRulesCmd = new Command("Get-Rules");
                getRulesCmd.Parameters.Add("VMId", vmID.ToString());
                pipeline.Commands.Add(getRulesCmd);
                ret = pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }

        /// <summary>
        /// Runs the same cmdlet as GetRulesVM but filters by rule Id instead of by VM.
        /// </summary>
        public bool GetRule(object ID, out Collection<PSObject> ret)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command getRulesCmd = new Command("Get-Rules");
                getRulesCmd.Parameters.Add("Id", ID.ToString());
                pipeline.Commands.Add(getRulesCmd);
                ret = pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }

        /// <summary>
        /// Every argument is added as a named parameter without any check. RemoteIPs maps to
        /// IPAddresses and RemoteMACs maps to MACAddresses, and the same mapping holds in the other
        /// rule methods below.
        /// </summary>
        public bool AddIPRule(object vmID, object ruleId, string Name, string Description, string Action, string Protocol, string Type, string LocalPorts, string RemotePorts, string RemoteIPs, List<Guid> RemoteVMs, string RemoteMACs, bool applyNow)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Add-Ip-Rule");
                setTimeCmd.Parameters.Add("VMId", vmID);
                setTimeCmd.Parameters.Add("RuleId", ruleId);
                setTimeCmd.Parameters.Add("Name", Name);
                setTimeCmd.Parameters.Add("Action", Action);
                setTimeCmd.Parameters.Add("Protocol", Protocol);
                setTimeCmd.Parameters.Add("Description", Description);
                setTimeCmd.Parameters.Add("Type", Type);
                setTimeCmd.Parameters.Add("LocalPorts", LocalPorts);
                setTimeCmd.Parameters.Add("RemotePorts", RemotePorts);
                setTimeCmd.Parameters.Add("IPAddresses", RemoteIPs);
                setTimeCmd.Parameters.Add("RemoteVMs", RemoteVMs);
                setTimeCmd.Parameters.Add("MACAddresses", RemoteMACs);
                setTimeCmd.Parameters.Add("ApplyNow", applyNow);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }

        /// <summary>
        /// Updates an existing rule with Set-Rule by Id. The ARP, broadcast and order methods use
        /// the same cmdlet and differ only in which fields they send.
        /// </summary>
        public bool UpdateIPRule(object ruleID, string Name, string Description, string Action, string Protocol, string Type, string LocalPorts, string RemotePorts, string RemoteIPs, List<Guid> RemoteVMs, string RemoteMACs, bool applyNow)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Set-Rule");
                setTimeCmd.Parameters.Add("Id", ruleID);
                setTimeCmd.Parameters.Add("Name", Name);
                setTimeCmd.Parameters.Add("Action", Action);
                setTimeCmd.Parameters.Add("Protocol", Protocol);
                setTimeCmd.Parameters.Add("Description", Description);
                setTimeCmd.Parameters.Add("Type", Type);
                setTimeCmd.Parameters.Add("LocalPorts", LocalPorts);
                setTimeCmd.Parameters.Add("RemotePorts", RemotePorts);
                setTimeCmd.Parameters.Add("IPAddresses", RemoteIPs);
                setTimeCmd.Parameters.Add("RemoteVMs", RemoteVMs);
                setTimeCmd.Parameters.Add("MACAddresses", RemoteMACs);
                setTimeCmd.Parameters.Add("ApplyNow", applyNow);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }

        
        /// <summary>
        /// Unlike the IP rule, this sends no protocol or ports.
        /// </summary>
        public bool AddARPRule(object vmID, object ruleId, string Name, string Description, string Action, string type, string RemoteIPs, List<Guid> RemoteVMs, string RemoteMACs, bool applyNow)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Add-ARP-Rule");
                setTimeCmd.Parameters.Add("VMId", vmID);
                setTimeCmd.Parameters.Add("RuleId", ruleId);
                setTimeCmd.Parameters.Add("Name", Name);
                setTimeCmd.Parameters.Add("Action", Action);
                setTimeCmd.Parameters.Add("Description", Description);
                setTimeCmd.Parameters.Add("Type", type);
                setTimeCmd.Parameters.Add("IPAddresses", RemoteIPs);
                setTimeCmd.Parameters.Add("RemoteVMs", RemoteVMs);
                setTimeCmd.Parameters.Add("MACAddresses", RemoteMACs);
                setTimeCmd.Parameters.Add("ApplyNow", applyNow);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }

        public bool UpdateARPRule(object ruleID, string Name, string Description, string Action, string Type, string RemoteIPs, List<Guid> RemoteVMs, string RemoteMACs, bool applyNow)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Set-Rule");
                setTimeCmd.Parameters.Add("Id", ruleID);
                setTimeCmd.Parameters.Add("Name", Name);
                setTimeCmd.Parameters.Add("Action", Action);
                setTimeCmd.Parameters.Add("Description", Description);
                setTimeCmd.Parameters.Add("Type", Type);
                setTimeCmd.Parameters.Add("IPAddresses", RemoteIPs);
                setTimeCmd.Parameters.Add("RemoteVMs", RemoteVMs);
                setTimeCmd.Parameters.Add("MACAddresses", RemoteMACs);
                setTimeCmd.Parameters.Add("ApplyNow", applyNow);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }
        
        /// <summary>
        /// Protocol is always sent as "UDP", whatever the caller passes.
        /// </summary>
        public bool AddBroadcastRule(object vmID, object ruleId, string name, string description, string action, string type, string RemoteIPs, List<Guid> RemoteVMs, string RemoteMacs, bool apply)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Add-BroadcastIP-Rule");
                setTimeCmd.Parameters.Add("VMId", vmID);
                setTimeCmd.Parameters.Add("RuleId", ruleId);
                setTimeCmd.Parameters.Add("Name", name);
                setTimeCmd.Parameters.Add("Action", action);
                setTimeCmd.Parameters.Add("Protocol", "UDP");
                setTimeCmd.Parameters.Add("Description", description);
                setTimeCmd.Parameters.Add("Type", type);
                setTimeCmd.Parameters.Add("IPAddresses", RemoteIPs);
                setTimeCmd.Parameters.Add("RemoteVMs", RemoteVMs);
                setTimeCmd.Parameters.Add("MACAddresses", RemoteMacs);
                setTimeCmd.Parameters.Add("ApplyNow", apply);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }

        /// <summary>
        /// As in AddBroadcastRule, Protocol is fixed to "UDP".
        /// </summary>
        public bool UpdateBroadcastRule(object ruleID, string Name, string Description, string Action, string Type, string RemoteIPs, List<Guid> RemoteVMs, string RemoteMACs, bool applyNow)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Set-Rule");
                setTimeCmd.Parameters.Add("Id", ruleID);
                setTimeCmd.Parameters.Add("Name", Name);
                setTimeCmd.Parameters.Add("Action", Action);
                setTimeCmd.Parameters.Add("Protocol", "UDP");
                setTimeCmd.Parameters.Add("Description", Description);
                setTimeCmd.Parameters.Add("Type", Type);
                setTimeCmd.Parameters.Add("IPAddresses", RemoteIPs);
                setTimeCmd.Parameters.Add("RemoteVMs", RemoteVMs);
                setTimeCmd.Parameters.Add("MACAddresses", RemoteMACs);
                setTimeCmd.Parameters.Add("ApplyNow", applyNow);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }

        /// <summary>
        /// Returns true only when Remove-Rule writes nothing to the error stream.
        /// </summary>
        public bool RemoveRule(Guid ruleID, bool applyNow)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Remove-Rule");
                setTimeCmd.Parameters.Add("Id", ruleID);
                setTimeCmd.Parameters.Add("ApplyNow", applyNow);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }

        /// <summary>
        /// Returns the value only when the cmdlet outputs exactly one object whose base object is a
        /// string. Zero objects, several objects or a non-string value all give null, and the error
        /// stream is not checked.
        /// </summary>
        public string GetConfigParameter(string Name)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Get-ConfigParameter");
                setTimeCmd.Parameters.Add("Name", Name);
                pipeline.Commands.Add(setTimeCmd);
                Collection<PSObject> res = pipeline.Invoke();
                return (res != null && res.Count == 1) ? res[0].BaseObject as string : null;
            }
        }

        /// <summary>
        /// The error stream is not inspected here, so only an exception thrown by Invoke reaches
        /// the caller.
        /// </summary>
        public void SetConfigParameter(string Name, string Value, bool applyNow)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Set-ConfigParameter");
                setTimeCmd.Parameters.Add("Name", Name);
                setTimeCmd.Parameters.Add("Value", Value);
                setTimeCmd.Parameters.Add("ApplyNow", applyNow);
                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
            }
        }
        
        public Collection<PSObject> GetStates()
        {
            // Passing the command as text to CreatePipeline parses it as a script instead of
            // building a Command object.
            using (Pipeline ps = Runspace.CreatePipeline("Get-States"))
            {
                return ps.Invoke();
            }
        }

        public Collection<PSObject> GetStates(Guid id)
        {
            // The Guid's default ToString has no spaces, so it fits as one unquoted argument, for
            // example "Get-States -VMId 3f2504e0-4f89-11d3-9a0c-0305e82c3301".
            using (Pipeline ps = Runspace.CreatePipeline(string.Format("Get-States -VMId {0}", id.ToString())))
            {
                return ps.Invoke();
            }
        }

      
        
        public Collection<PSObject> GetMonitoring()
        {
            using (Pipeline ps = Runspace.CreatePipeline(@"Get-VMMonitoring"))
			{
                return ps.Invoke();
            }
        }

        /// <summary>
        /// Wraps the single id in a one-element array so the cmdlet receives the same VMIds shape
        /// as the list overload sends.
        /// </summary>
        public bool SetMonitoring(object VMId, bool enable)
        {
            var VMIds = new object[] { VMId };

            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Set-VMMonitoring");
                setTimeCmd.Parameters.Add("VMIds", VMIds);
                setTimeCmd.Parameters.Add("Enable", enable);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }

        public bool SetMonitoring(List<Guid> VMIds, bool enable)
        {
            // VMIds must not be null; an empty list sends an empty array.
            var ids = VMIds.ToArray();
            
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Set-VMMonitoring");
                setTimeCmd.Parameters.Add("VMIds", ids);
                setTimeCmd.Parameters.Add("Enable", enable);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }


        public Collection<PSObject> GetAVCheckState()
        {
            using (Pipeline ps = Runspace.CreatePipeline("Get-AVCheckState"))
            {
                return ps.Invoke();
            }
        }

        /// <summary>
        /// Returns true only when Set-AVCheckState writes nothing to the error stream.
        /// </summary>
        public bool SetAVCheckState(object VMId, bool Enable)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Set-AVCheckState");
                setTimeCmd.Parameters.Add("VMId", VMId);
                setTimeCmd.Parameters.Add("Enable", Enable);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }


        /// <summary>
        /// The id goes through ToString before binding, as in GetRulesVM; ret holds any output even
        /// when the method returns false.
        /// </summary>
        public bool GetLogRecords(object vmid, out Collection<PSObject> ret)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command getLogCmd = new Command("Get-LogRecords");
                getLogCmd.Parameters.Add("VMId", vmid.ToString());
                pipeline.Commands.Add(getLogCmd);
                ret = pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }

        /// <summary>
        /// Here VMId is passed as the object itself rather than as its string form.
        /// </summary>
        public bool GetVMSettings(object VMId, out Collection<PSObject> ret)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Get-VMSettings");
                setTimeCmd.Parameters.Add("VMId", VMId);
                pipeline.Commands.Add(setTimeCmd);

                ret = pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }

        /// <summary>
        /// Sets three log values in a single Set-VMSettings call: the log level, the retention in
        /// days and the record count.
        /// </summary>
        public bool SetLogSettings(object VMId, int Level, int RetentionDays, int RecordsCount)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Set-VMSettings");
                setTimeCmd.Parameters.Add("VMId", VMId);
                setTimeCmd.Parameters.Add("LogLevel", Level);
                setTimeCmd.Parameters.Add("LogRetentionDays", RetentionDays);
                setTimeCmd.Parameters.Add("LogRecordsCount", RecordsCount);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
                return pipeline.Error.Count == 0;
            }
        }



        /// <summary>
        /// Each output object's base object is taken as a string and handed to Schedule.Unpack, in
        /// output order. Empty output gives an empty list, and the error stream is not checked.
        /// </summary>
        public List<Schedule> GetSchedules()
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command comd = new Command("Get-SchedulesXml");
                pipeline.Commands.Add(comd);
                Collection<PSObject> res = pipeline.Invoke();

                List<Schedule> scheduleList = new List<Schedule>();

                foreach (PSObject psObject in res)
                {
                    scheduleList.Add(Schedule.Unpack(psObject.BaseObject as string));
                }

                return scheduleList;
            }
        }

        public void RemoveSchedule(Guid scheduleId)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command remoteCommand = new Command("Remove-Schedules");
                remoteCommand.Parameters.Add("Id", scheduleId);
                pipeline.Commands.Add(remoteCommand);
                pipeline.Invoke();
            }
        }

        public void SetSchedule(Schedule schedule)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command remoteCommand = new Command("Set-Schedule");
                // The schedule travels as the single string returned by Pack.
                remoteCommand.Parameters.Add("XmlSchedule", schedule.Pack());
                pipeline.Commands.Add(remoteCommand);
                pipeline.Invoke();
            }
        }

        public void SetMonitoredHosts(List<string> monitoredHosts)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command remoteCommand = new Command("Set-MonitoredHosts");
                // An empty list leaves MonitoredHosts out entirely, so the cmdlet runs without
                // that parameter. A null list throws when Count is read.
                if (monitoredHosts.Count > 0)
                {
                    remoteCommand.Parameters.Add("MonitoredHosts", monitoredHosts); 
                }
                pipeline.Commands.Add(remoteCommand);
                pipeline.Invoke();
            }
        }

        /// <summary>
        /// host picks the target parameter: HVId when true, VMId when false. Success requires an
        /// empty error stream and exactly one output object.
        /// </summary>
        public bool PushAVCommand(Guid objId, bool host, string Extension, string removeSnapshot, string Command, int Timeout, out Collection<PSObject> ret)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                // The order of items is part of the call: extension, removeSnapshot, the host flag
                // as "True" or "False", and a fixed "False". This array is sent only when
                // Extension is non-empty.
                var Settings = new string[] { Extension, removeSnapshot, host.ToString(), false.ToString()  };
                System.Management.Automation.Runspaces.Command setTimeCmd = new System.Management.Automation.Runspaces.Command("Push-AVCommand");
                setTimeCmd.Parameters.Add(host ? "HVId" : "VMId", objId);

                if (!String.IsNullOrEmpty(Extension))
                {
                    setTimeCmd.Parameters.Add("Settings", Settings);
                }
                
                setTimeCmd.Parameters.Add("Command", Command);
                setTimeCmd.Parameters.Add("Timeout", Timeout);

                pipeline.Commands.Add(setTimeCmd);
                ret = pipeline.Invoke();
                return pipeline.Error.Count == 0 && ret.Count == 1;
            }
        }

        /// <summary>
        /// Moves a rule by sending only its Id and the new Priority through Set-Rule. No success
        /// value is returned.
        /// </summary>
        public void ChangeOrder(object vmid, object ruleId, int orderNumber, bool applyNow)
        {
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command setTimeCmd = new Command("Set-Rule");
                setTimeCmd.Parameters.Add("Id", ruleId);
                setTimeCmd.Parameters.Add("Priority", orderNumber);
                setTimeCmd.Parameters.Add("ApplyNow", applyNow);

                pipeline.Commands.Add(setTimeCmd);
                pipeline.Invoke();
            }
        }

       
        
        /// <summary>
        /// Close runs before Dispose, and nulling the field makes a second Dispose skip this block.
        /// </summary>
        public void Dispose()
        {
            if (_runspace != null)
            {
                _runspace.Close();
                _runspace.Dispose();
                _runspace = null;
            }

            _HostSettings = null;
        }
	}
}
