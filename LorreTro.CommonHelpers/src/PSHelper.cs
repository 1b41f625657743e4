/*
 * Runs Hyper-V virtual switch extension port-feature cmdlets through one PowerShell runspace to
 * read, replace or delete a VM's saved settings. The runspace is local, or is opened over
 * WS-Management on a named host. The Runspace property opens the runspace on first use and reopens
 * it whenever the cached one is neither Opened nor Opening. Each public method builds a separate
 * pipeline per command from that runspace. Opening also loads a snap-in, and a failed load throws
 * instead of returning the runspace. The settings text lives in the Settings property of the WMI
 * object held in each feature's SettingData.
 */
using System;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Management;

namespace LorreTro.CommonHelpers
{
    internal class PSHelper : IDisposable
    {
        /// <summary>
        /// Target host name; null or empty selects a local runspace instead of a remote connection.
        /// </summary>
        private string _host;

        public PSHelper(string host)
        {
            _host = host;
        }

        /// <summary>
        /// Cached runspace, created on first use of Runspace and replaced when it leaves the Opened
        /// and Opening states.
        /// </summary>
        private Runspace _runspace;

        #region Properties
        private Runspace Runspace
        {
            get
            {
                if (_runspace == null)
                {
                    _runspace = OpenRunspace();
                }
                // A closed, broken or failed runspace is not reused; a fresh one is opened and
                // cached in its place.
                if (_runspace.RunspaceStateInfo.State != RunspaceState.Opened && _runspace.RunspaceStateInfo.State != RunspaceState.Opening)
                {
                    _runspace = OpenRunspace();
                }
                return _runspace;
            }
        } 
        #endregion

        private Runspace OpenRunspace()
        {
            Runspace res = null;
            if (string.IsNullOrEmpty(_host))
            {
                res = RunspaceFactory.CreateRunspace();
            }
            else
            {
                String hypervHostUri = "http://" + _host + ":5985/wsman";
                var connectionUri = new Uri(hypervHostUri);
                var connectionInfo = new WSManConnectionInfo(connectionUri);
                res = RunspaceFactory.CreateRunspace(connectionInfo);
            }
            // The runspace must be open before a pipeline can be created on it, including the
            // snap-in pipeline below.
            res.Open();

            using (Pipeline pipeline = res.CreatePipeline())
            {
                // The second argument marks the text as a script, so the whole string runs as a
                // command line rather than being taken as a cmdlet name.
                Command commandToInvoke = new Command("Add-PSSnapIn vFirewall", true);
                pipeline.Commands.Add(commandToInvoke);

                pipeline.Invoke();
                // Non-terminating failures of the snap-in load go to the error stream rather than
                // throwing, so the stream is checked after Invoke.
                if (pipeline.Error.Count > 0)
                {
                    // Rethrows the exception of the first ErrorRecord found; items that are not
                    // ErrorRecords are skipped, and if none is found the generic exception below
                    // is thrown.
                    while (!pipeline.Error.EndOfPipeline)
                    {
                        PSObject psObj = pipeline.Error.Read() as PSObject;
                        if (psObj != null)
                        {
                            ErrorRecord errRec = psObj.BaseObject as ErrorRecord;
                            if (errRec != null)
                            {
                                throw errRec.Exception;
                            }
                        }
                    }
                    throw new Exception(string.Format("Cannot load Windows PowerShell snap-in for {0}.", AssemblyProperties.AssemblyProduct));
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the Settings text of the VM's feature with the settings class id, or an empty
        /// string when the query returns zero or several features.
        /// </summary>
        public string GetVMSavedSettings(VMInformation vmInfo)
        {
            string savedSettings = string.Empty;
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command commandToInvoke = new Command("Get-VmSwitchExtensionPortFeature");
                pipeline.Commands.Add(commandToInvoke);
                commandToInvoke.Parameters.Add("FeatureId", Constant.VMSettingsWMIClassId);
                commandToInvoke.Parameters.Add("VmName", vmInfo.Name);
                Collection<PSObject> returns = pipeline.Invoke();
                if (returns.Count == 1)
                {
                    // SettingData holds a WMI object whose Settings property carries the stored
                    // text.
                    savedSettings = ((ManagementObject)returns[0].Properties["SettingData"].Value)["Settings"].ToString();
                }
            }
            return savedSettings;
        }

        /// <summary>
        /// Replaces the VM's settings in three steps: remove every feature with the settings class
        /// id, fetch the system-wide template for that id, then fill in its Settings and add it to
        /// the VM. Removal comes first, so if the template query does not return exactly one
        /// object, the VM is left with no settings feature.
        /// </summary>
        public void SaveVMSettings(VMInformation vmInfo, string settings)
        {
            Collection<PSObject> returns = null;
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command commandToInvoke = new Command("Get-VmSwitchExtensionPortFeature");
                pipeline.Commands.Add(commandToInvoke);
                commandToInvoke.Parameters.Add("FeatureId", Constant.VMSettingsWMIClassId);
                commandToInvoke.Parameters.Add("VmName", vmInfo.Name);
                returns = pipeline.Invoke();
            }
            if (returns != null && returns.Count > 0)
            {
                foreach (PSObject savedSettingsObject in returns)
                {
                    using (Pipeline deleteSettingsPipeline = Runspace.CreatePipeline())
                    {
                        Command deletePipelineCommand = new Command("Remove-VmSwitchExtensionPortFeature");
                        deleteSettingsPipeline.Commands.Clear();
                        deleteSettingsPipeline.Commands.Add(deletePipelineCommand);
                        // The feature object returned by the query is passed back unchanged, so
                        // the cmdlet removes that exact instance.
                        deletePipelineCommand.Parameters.Add("VMSwitchExtensionFeature", savedSettingsObject);
                        deletePipelineCommand.Parameters.Add("VmName", vmInfo.Name);
                        deleteSettingsPipeline.Invoke();
                    }
                }
            }
            PSObject settingsObject = null;
            using (Pipeline getSettingsPipeline = Runspace.CreatePipeline())
            {
                // Queries the system-level feature rather than the VM's, giving a template object
                // to populate and attach.
                Command getCommand = new Command("Get-VMSystemSwitchExtensionPortFeature");
                getSettingsPipeline.Commands.Add(getCommand);
                getCommand.Parameters.Add("FeatureId", Constant.VMSettingsWMIClassId);
                returns = getSettingsPipeline.Invoke();
                if (returns.Count == 1)
                {
                    settingsObject = returns[0];
                }
            }
            if (settingsObject != null)
            {
                // Settings is written into the template's WMI object before it is handed to
                // Add-VMSwitchExtensionPortFeature, which attaches it to the named VM.
                using (Pipeline setSettingspipeline = Runspace.CreatePipeline())
                {
                    ((ManagementObject)settingsObject.Properties["SettingData"].Value)["Settings"] = settings;
                    Command setCommand = new Command("Add-VMSwitchExtensionPortFeature");
                    setSettingspipeline.Commands.Clear();
                    setSettingspipeline.Commands.Add(setCommand);
                    setCommand.Parameters.Add("VMSwitchExtensionFeature", settingsObject);
                    setCommand.Parameters.Add("VmName", vmInfo.Name);
                    setSettingspipeline.Invoke();
                }
            }
        }

        /// <summary>
        /// Deletes every feature with the settings class id from the VM and does nothing when none
        /// exist; these are the same steps as the first half of SaveVMSettings.
        /// </summary>
        public void RemoveVMSettings(VMInformation vmInfo)
        {
            Collection<PSObject> returns = null;
            using (Pipeline pipeline = Runspace.CreatePipeline())
            {
                Command commandToInvoke = new Command("Get-VmSwitchExtensionPortFeature");
                pipeline.Commands.Add(commandToInvoke);
                commandToInvoke.Parameters.Add("FeatureId", Constant.VMSettingsWMIClassId);
                commandToInvoke.Parameters.Add("VmName", vmInfo.Name);
                returns = pipeline.Invoke();
            }
            if (returns != null && returns.Count > 0)
            {
                foreach (PSObject savedSettingsObject in returns)
                {
                    using (Pipeline deleteSettingsPipeline = Runspace.CreatePipeline())
                    {
                        Command deletePipelineCommand = new Command("Remove-VmSwitchExtensionPortFeature");
                        deleteSettingsPipeline.Commands.Clear();
                        deleteSettingsPipeline.Commands.Add(deletePipelineCommand);
                        deletePipelineCommand.Parameters.Add("VMSwitchExtensionFeature", savedSettingsObject);
                        deletePipelineCommand.Parameters.Add("VmName", vmInfo.Name);
                        deleteSettingsPipeline.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Only the runspace cached now is closed; runspaces replaced earlier by the Runspace
        /// property are not kept here.
        /// </summary>
        public void Dispose()
        {
            if (_runspace != null)
            {
                _runspace.Close();
                _runspace.Dispose();
            }
        }
    }
}
