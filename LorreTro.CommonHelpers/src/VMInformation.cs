/*
 * Wraps one Hyper-V virtual machine as seen through WMI objects in the host's virtualization v2
 * scope. It caches the machine's id, name, enabled state and operational-status array, and offers
 * queries and control actions on top of them. Status properties read only the cached values, which
 * are set by the constructor, RequeryStatuses or UpdateFrom, so callers must refresh them to see
 * changes. The cached Running check gates guest data reads: GetVMSystemInfo (which feeds
 * IPAddresses) and GetVMHeartbeat return null unless the machine was running when last read. State
 * changes and snapshot create, apply, remove and rename each invoke a WMI method and treat return
 * value 0 as done, 4096 as a job judged by CommonHelper.JobCompleted, and any other value as
 * failure.
 */
using System;
using System.Management;
using System.Net;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using System.Globalization;
using System.IO;
using System.Threading;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.Virtualization;
using System.Linq;

namespace LorreTro.CommonHelpers
{
    /// <summary>
    /// Each instance holds state copied from WMI at one moment rather than a live view. Clone gives
    /// a shallow copy, so the copy shares the HVInfo instance and the OperationalStatus array until
    /// either side assigns new values.
    /// </summary>
    public class VMInformation : ICloneable
    {
        /// <summary>
        /// These values do two jobs. VMStatusInState compares them against entries of
        /// OperationalStatus, and SetVMState casts them to ushort as the RequestedState for
        /// RequestStateChange. Changing a value therefore changes both the status tests and the
        /// state that is requested.
        /// </summary>
        private enum OperationalStatuses
        {
            Enabled = 2,
            Disabled = 3,
            Stopped = 10,
            InService = 11,
            Paused = 32768,
            Suspended = 32769,
            Starting = 32770,
            Snapshotting = 32771,
            Migrating = 32772,
            Saving = 32773,
            Stopping = 32774,
            Deleted = 32775,
            Pausing = 32776,
            Quiesce = 9,
            Offline = 6,
        }

        public enum HeartbeatCodes
        {
            Unknown = 0,
            OK = 2,
            Error = 6,
            NoContact = 12,
            LostCommunication = 13,
        }

        /// <summary>
        /// The WMI Name property must be a GUID string. new Guid throws on null or bad format, and
        /// the unboxing cast of EnabledState throws if that property is missing or not a ushort.
        /// </summary>
        public VMInformation(ManagementBaseObject mboVM, HyperVInformation hvInfo)
        {
            Id = new Guid(mboVM["Name"] as string);
            Name = mboVM["ElementName"] as string;
            EnabledState = (ushort)mboVM["EnabledState"];
            // The as-cast yields null instead of throwing when the property is absent or has
            // another type.
            OperationalStatus = mboVM["OperationalStatus"] as ushort[];
            HVInfo = hvInfo;            
        }

        /// <summary>
        /// Re-reads only EnabledState and OperationalStatus; Name and HVInfo keep their values. The
        /// VM object is disposed by the using block before the method returns.
        /// </summary>
        public void RequeryStatuses()
        {
            try
            {
                using (var mboVM = CommonHelper.GetVM(HVInfo.GetVirtualizationV2Scope(), Id))
                {
                    EnabledState = (ushort)mboVM["EnabledState"];
                    OperationalStatus = mboVM["OperationalStatus"] as ushort[];
                }
            }
            catch (Exception ex)
            {
                // On any failure ExceptionPolicy handles the exception and the previously cached
                // statuses stay as they were.
                ExceptionPolicy.HandleException(ex);
            }
        }

        /// <summary>
        /// Set only by the constructor. UpdateFrom compares this value to decide whether to copy
        /// another instance's data.
        /// </summary>
        public Guid Id { get; private set; }
        public string Name { get; private set; }

        public string Extensions { get; set; }

        /// <summary>
        /// Supplies the default WMI scope whenever a method is given a null scope, and the host
        /// name used in log messages. UpdateFrom can replace it.
        /// </summary>
        public HyperVInformation HVInfo { get; protected set; }

        public bool RemoveSnapshot { get; set; }

        /// <summary>
        /// The Guid is formatted in its default hyphenated form; for example, name "web01" on host
        /// "hv1" gives "VM: web01 (Id: &lt;guid&gt;) on hv1".
        /// </summary>
        public string InfoText
        {
            get
            {
                return string.Format("VM: {0} (Id: {1}) on {2}", Name, Id, HVInfo.Name);
            }
        }

        /// <summary>
        /// Not cached: every read asks HVInfo for the endpoints again, and the result is null when
        /// HVInfo is null.
        /// </summary>
        public List<HyperVInformation.LanEndpointInfo> LanEndpointInformation
        {
            get
            {
                if (HVInfo == null)
                {
                    return null;
                }

                return HVInfo.GetVMLanEndpoints(Id);
            }
        }
        /// <summary>
        /// Cached value; Running requires it to equal 2.
        /// </summary>
        public ushort EnabledState { get; private set; }
        /// <summary>
        /// Can hold several status codes at once, which is why the checks below scan the whole
        /// array instead of reading one element.
        /// </summary>
        public ushort[] OperationalStatus { get; private set; }

        /// <summary>
        /// Every read performs a fresh key-value exchange query through GetVMSystemInfo. The result
        /// is null when the machine is not running or the query yields nothing. An empty collection
        /// means exchange data arrived but no address parsed. IPv4 addresses come first, then IPv6,
        /// each in the order they appear in its string.
        /// </summary>
        public Collection<IPAddress> IPAddresses
        {
            get
            {
                // A null scope makes GetVMSystemInfo fall back to HVInfo's virtualization v2
                // scope.
                Dictionary<string, string> vmSystemInfo = GetVMSystemInfo(null);
                if (vmSystemInfo != null)
                {
                    Collection<IPAddress> ipAddresses = new Collection<IPAddress>();
                    IPAddress address;

                    string ipv4Addresses;
                    if (vmSystemInfo.TryGetValue("NetworkAddressIPv4", out ipv4Addresses))
                    {
                        if (!string.IsNullOrEmpty(ipv4Addresses))
                        {
                            foreach (string strAddress in ipv4Addresses.Split(';'))
                            {
                                if (IPAddress.TryParse(strAddress, out address))
                                {
                                    ipAddresses.Add(address);
                                }
                            }
                        }
                    }

                    string ipv6Addresses;
                    if (vmSystemInfo.TryGetValue("NetworkAddressIPv6", out ipv6Addresses))
                    {
                        if (!string.IsNullOrEmpty(ipv6Addresses))
                        {
                            foreach (string strAddress in ipv6Addresses.Split(';'))
                            {
                                if (IPAddress.TryParse(strAddress, out address))
                                {
                                    ipAddresses.Add(address);
                                }
                            }
                        }
                    }

                    // Returned even when empty, which separates "no addresses reported" from the
                    // null "no data" case.
                    return ipAddresses;
                }

                return null;
            }
        }

        public string IPAddressesString
        {
            get
            {
                string strIPAddresses = string.Empty;

                Collection<IPAddress> ipAddresses = IPAddresses;
                if (ipAddresses != null)
                {
                    foreach (IPAddress ipAddress in ipAddresses)
                    {
                        // The separator is written before every address except the first, so the
                        // result has no trailing newline.
                        if (!string.IsNullOrEmpty(strIPAddresses))
                        {
                            strIPAddresses += Environment.NewLine;
                        }

                        strIPAddresses += ipAddress.ToString();
                    }
                }

                return strIPAddresses;
            }
        }

        /// <summary>
        /// Joins parsed MAC addresses with "; ". Endpoints whose MAC string fails
        /// MACAddress.TryParse are omitted, and each entry is rendered by MACAddress.ToString
        /// rather than copied as received.
        /// </summary>
        public string MACAddressesString
        {
            get
            {
                string strMACAddresses = string.Empty;

                // LanEndpointInformation is a computed property, so the null check and the loop
                // each query HVInfo separately.
                if (LanEndpointInformation != null)
                {
                    MACAddress mac;
                    foreach (HyperVInformation.LanEndpointInfo lanInfo in LanEndpointInformation)
                    {
                        if (MACAddress.TryParse(lanInfo.MACAddress, out mac))
                        {
                            if (!string.IsNullOrEmpty(strMACAddresses))
                            {
                                strMACAddresses += "; ";
                            }

                            strMACAddresses += mac.ToString();
                        }
                    }
                }

                return strMACAddresses;
            }
        }

        /// <summary>
        /// Requires both conditions. EnabledState 2 with status [2] gives true, while EnabledState
        /// 2 with status [32768] (Paused) gives false.
        /// </summary>
        public bool Running
        {
            get { return (EnabledState == 2 && VMStatusInState(OperationalStatus, OperationalStatuses.Enabled)); }
        }

        /// <summary>
        /// Tests only the operational status code 10 and ignores EnabledState.
        /// </summary>
        public bool Stopped
        {
            get { return VMStatusInState(OperationalStatus, OperationalStatuses.Stopped); }
        }

        /// <summary>
        /// True when any entry of the status array is 32776.
        /// </summary>
        public bool IsPausing
        {
            get
            {
                return VMStatusInState(OperationalStatus, OperationalStatuses.Pausing);
            }
        }

        /// <summary>
        /// True unless the status array is exactly [2]. For example, [2] gives false, [2, 32771]
        /// gives true because the length is 2, and [32768] gives true. OperationalStatus must be
        /// non-null, because Length is read directly.
        /// </summary>
        public bool IsInOperation
        {
            get
            {
                return (OperationalStatus.Length != 1 || OperationalStatus[0] != 2);
            }
        }

        /// <summary>
        /// Scans linearly and returns at the first match. An empty array gives false; each ushort
        /// is widened to int before being compared with the enum value.
        /// </summary>
        private bool VMStatusInState(ushort[] vmOperationalStatus, OperationalStatuses State)
        {
            foreach (ushort val in vmOperationalStatus)
            {
                if (val == (int)State)
                {
                    return true;
                }
            }
            return false;
        }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies references. RequeryStatuses and UpdateFrom assign new arrays
        /// rather than changing elements, so refreshing the clone leaves the original's cached
        /// status untouched.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Does nothing when the ids differ. It copies HVInfo, Name and both status members, but
        /// not Extensions or RemoveSnapshot, and afterwards the status array is shared with vmInfo.
        /// </summary>
        public void UpdateFrom(VMInformation vmInfo)
        {
            if (Id == vmInfo.Id)
            {
                HVInfo = vmInfo.HVInfo;
                Name = vmInfo.Name;
                EnabledState = vmInfo.EnabledState;
                OperationalStatus = vmInfo.OperationalStatus;
            }
        }

        #endregion

        /// <summary>
        /// Returns the guest intrinsic exchange items as a dictionary, or null when the machine is
        /// not running, the scope cannot be obtained, the helper is not ready, or an error is
        /// handled.
        /// </summary>
        private Dictionary<string, string> GetVMSystemInfo(ManagementScope scope)
        {
            // Uses the cached state, so a machine that started after the last refresh still
            // returns null here.
            if (Running)
            {
                try
                {
                    ManagementScope virtualizationScope = null;
                    try
                    {
                        // Prefers the caller's scope. Only a null scope makes it ask HVInfo for a
                        // connection, which can fail.
                        virtualizationScope = scope != null ? scope : HVInfo.GetVirtualizationV2Scope();
                    }
                    catch (Exception ex)
                    {
                        // Thread aborts pass through unchanged instead of being treated as
                        // connection problems.
                        if (ex is ThreadAbortException)
                        {
                            throw;
                        }

                        // When the helper reports the exception as a handled warning,
                        // virtualizationScope stays null and the method returns null. Otherwise
                        // the exception is rethrown into the outer catch and goes to
                        // ExceptionPolicy.
                        if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex, string.Format(CultureInfo.InvariantCulture, "GetVMSystemInfo can't connect to: {0}", HVInfo.Name)))
                        {
                            throw;
                        }
                    }

                    if (virtualizationScope != null)
                    {
                        try
                        {
                            // The dictionary is read before the using blocks dispose the VM object
                            // and the key-value helper.
                            using (var mboVM =
                               CommonHelper.GetVM(virtualizationScope, Id))
                            using (var kvpHelper = new KvpItemsClass(virtualizationScope, mboVM))
                            {
                                // When the helper is not ready, execution falls through to the
                                // final null return.
                                if (kvpHelper.IsReady)
                                {
                                    return kvpHelper.LastGuestIntrinsicExchangeItems;
                                }
                            }
                        }
                        catch (InvalidOperationException ex)
                        {
                            // InvalidOperationException from the VM lookup or the key-value helper
                            // is logged as a warning only, and null is returned.
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "GetVMSystemInfo failed: {0}", ex.Message), "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex is ThreadAbortException)
                    {
                        throw;
                    }

                    ExceptionPolicy.HandleException(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the heartbeat text from CommonHelper, or null when the cached state is not
        /// running or any handled exception occurs.
        /// </summary>
        public string GetVMHeartbeat(ManagementScope scope)
        {
            if (Running)
            {
                try
                {
                    // Obtaining the default scope sits inside the same try, so a connection
                    // failure reaches the general catch below.
                    return CommonHelper.GetVMHeartbeat(scope != null ? scope : HVInfo.GetVirtualizationV2Scope(), Id);
                }
                catch (InvalidOperationException ex)
                {
                    // InvalidOperationException ends as a warning log line and a null result.
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "GetVMHeartbeat failed: {0}", ex.Message), "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                }
                catch (Exception ex)
                {
                    if (ex is ThreadAbortException)
                    {
                        throw;
                    }

                    // Exceptions that the WMI helper does not accept as connection warnings go on
                    // to ExceptionPolicy; either way the method returns null.
                    if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex, string.Format(CultureInfo.InvariantCulture, "GetVMHeartbeat: can't connect to: {0}", HVInfo.Name)))
                    {
                        ExceptionPolicy.HandleException(ex);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the stored settings through PSHelper and returns string.Empty when reading fails.
        /// </summary>
        public string GetSavedVMSettings()
        {
            // Stays empty if PSHelper throws before assigning.
            string settings = string.Empty;

            try
            {
                using (var psHelper = new PSHelper(null))
                {
                    settings = psHelper.GetVMSavedSettings(this);
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    throw;
                }

                // The failure is written as a warning and then also passed to ExceptionPolicy.
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "GetSavedVMSettings failed for machine \"{0}\": {1}. Virtual machine settings and rules will not be restored.",
                    Name,
                    ex.Message),
                    "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                ExceptionPolicy.HandleException(ex);
            }

            return settings;
        }

        /// <summary>
        /// Stores the settings string through PSHelper for this machine. Failures are logged and
        /// handled, and nothing is returned to the caller.
        /// </summary>
        public void SaveVMSettings(string settings, ManagementScope scope)
        {
            try
            {
                using (var psHelper = new PSHelper(null))
                {
                    psHelper.SaveVMSettings(this, settings);
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    throw;
                }

                Logger.Write(string.Format(CultureInfo.InvariantCulture, "SaveVMSettings failed for machine \"{0}\": {1}. Virtual machine settings and rules will not be saved for migration.",
                    Name,
                    ex.Message),
                    "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                ExceptionPolicy.HandleException(ex);
            }
        }


        /// <summary>
        /// Removes the stored settings through PSHelper. Failures are logged as warnings, passed to
        /// ExceptionPolicy, and not reported to the caller.
        /// </summary>
        public void RemoveVMSettings(ManagementScope scope)
        {
            try
            {
                using (var psHelper = new PSHelper(null))
                {
                    psHelper.RemoveVMSettings(this);
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    throw;
                }

                Logger.Write(string.Format(CultureInfo.InvariantCulture, "RemoveVMSettings failed for machine \"{0}\": {1}.",
                    Name,
                    ex.Message),
                    "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                ExceptionPolicy.HandleException(ex);
            }
        }
        /// <summary>
        /// Creates a snapshot of the machine through Msvm_VirtualSystemSnapshotService and returns
        /// true only when the call returns 0, or returns 4096 and the job completes.
        /// </summary>
        public bool CreateSnapshot()
        {
            bool created = false;
            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Create snapshot for VM: {0}", Name), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
            try
            {
                ManagementScope scope = HVInfo.GetVirtualizationV2Scope();
                try
                {
                    using (var vm = CommonHelper.GetVM(scope, Id))
                    {
                        var snapshotService = CommonHelper.GetServiceObject(vm.Scope, "Msvm_VirtualSystemSnapshotService");
                        var creationParams = snapshotService.GetMethodParameters("CreateSnapshot");
                        // Identifies the machine by its WMI object path.
                        creationParams["AffectedSystem"] = vm.Path.Path;
                        // An empty SnapshotSettings string supplies no custom settings for the
                        // snapshot.
                        creationParams["SnapshotSettings"] = string.Empty;
                        creationParams["SnapshotType"] = 2;
                        var mboOutput = snapshotService.InvokeMethod("CreateSnapshot", creationParams, null);
                        // A 4096 result is passed with the output object to
                        // CommonHelper.JobCompleted, and success depends on what it returns.
                        if ((UInt32)mboOutput["ReturnValue"] == 4096u)
                        {
                            if (CommonHelper.JobCompleted(mboOutput, vm.Scope))
                            {
                                created = true;
                                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Successfully created snapshot for VM: {0}", Name), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                            }
                            else
                            {
                                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to create snapshot for VM: {0}", Name), "Diagnostic", System.Diagnostics.TraceEventType.Error);
                                created = false;
                            }
                        }
                        else if ((UInt32)mboOutput["ReturnValue"] == 0u)
                        {
                            // Return value 0 means the snapshot was created without a job.
                            created = true;
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Successfully created snapshot for VM: {0}", Name), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                        }
                        else
                        {
                            // Any other return value is logged with its number and leaves created
                            // false.
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to create snapshot for VM: {0}. Error: {1}.", Name, mboOutput["ReturnValue"]), "Diagnostic", System.Diagnostics.TraceEventType.Error);
                        }
                        creationParams.Dispose();
                        mboOutput.Dispose();
                        snapshotService.Dispose();
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Create VM snapshot failed: {0}", ex.Message), "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    throw;
                }

                if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex, string.Format(CultureInfo.InvariantCulture, "Create VM snapshot: can't connect to: {0}", HVInfo.Name)))
                {
                    ExceptionPolicy.HandleException(ex);
                }
            }

            return created;
        }

        /// <summary>
        /// Destroys the given snapshot through the snapshot service found in the snapshot's own
        /// scope. It has no catch, so WMI exceptions reach the caller, and the outcome is only
        /// logged.
        /// </summary>
        public void RemoveVirtualSystemSnapshot(ManagementObject snapshotSettings)
        {
            // Uses the snapshot object's scope, not HVInfo, so the host is whichever one the
            // snapshot was read from.
            var snapshotService =
                CommonHelper.GetServiceObject(snapshotSettings.Scope, "Msvm_VirtualSystemSnapshotService");
            var destroyParams = snapshotService.GetMethodParameters("DestroySnapshot");
            destroyParams["AffectedSnapshot"] = snapshotSettings.Path.Path;

            var mboOutput = snapshotService.InvokeMethod("DestroySnapshot", destroyParams, null);
            // Follows the same convention as creation: 4096 depends on JobCompleted, 0 is
            // immediate success, and any other value is logged as an error.
            if ((UInt32)mboOutput["ReturnValue"] == 4096u)
            {
                if (CommonHelper.JobCompleted(mboOutput, snapshotSettings.Scope))
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Successfully removed snapshot: {0}.", snapshotSettings["ElementName"]), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                }
                else
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to remove snapshot: {0}. Error: {1}.", snapshotSettings["ElementName"], mboOutput["ReturnValue"]), "Diagnostic", System.Diagnostics.TraceEventType.Error);
                }
            }
            else if ((UInt32)mboOutput["ReturnValue"] == 0u)
            {
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Successfully removed snapshot: {0}.", snapshotSettings["ElementName"]), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
            }
            else
            {
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to remove snapshot: {0}. Error: {1}.", snapshotSettings["ElementName"], mboOutput["ReturnValue"]), "Diagnostic", System.Diagnostics.TraceEventType.Error);
            }
            destroyParams.Dispose();
            mboOutput.Dispose();
            snapshotService.Dispose();
        }

        /// <summary>
        /// Suspends the machine, applies the snapshot, then asks the machine to start again, and
        /// returns true only if the apply step succeeded. It has no catch, so exceptions from the
        /// VM lookup or the snapshot service reach the caller.
        /// </summary>
        public bool ApplyVirtualSystemSnapshot(ManagementObject snapshotSettings)
        {
            bool applied = false;

            // The VM object is read from the snapshot's scope and used here only for its
            // ElementName in log messages.
            using (var vm = CommonHelper.GetVM(snapshotSettings.Scope, Id))
            {
                // Suspension uses the default scope from HVInfo. If it fails, nothing is applied,
                // the machine is not restarted, and false is returned.
                if (SuspendMachine(null))
                {
                    var snapshotService =
                  CommonHelper.GetServiceObject(snapshotSettings.Scope, "Msvm_VirtualSystemSnapshotService");
                    var applyParams = snapshotService.GetMethodParameters("ApplySnapshot");
                    applyParams["Snapshot"] = snapshotSettings.Path.Path;

                    var mboOutput = snapshotService.InvokeMethod("ApplySnapshot", applyParams, null);
                    if ((UInt32)mboOutput["ReturnValue"] == 4096u)
                    {
                        if (CommonHelper.JobCompleted(mboOutput, snapshotSettings.Scope))
                        {
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Snapshot applyed successfully for VM: {0}.", vm["ElementName"]), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                            applied = true;
                        }
                        else
                        {
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to apply snapshot for VM: {0}. Error: {1}.", vm["ElementName"], mboOutput["ReturnValue"]), "Diagnostic", System.Diagnostics.TraceEventType.Error);
                        }
                    }
                    else if ((UInt32)mboOutput["ReturnValue"] == 0u)
                    {
                        Logger.Write(string.Format(CultureInfo.InvariantCulture, "Snapshot applyed successfully for VM: {0}.", vm["ElementName"]), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                        applied = true;
                    }
                    else
                    {
                        Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to apply snapshot for VM: {0}. Error: {1}.", vm["ElementName"], mboOutput["ReturnValue"]), "Diagnostic", System.Diagnostics.TraceEventType.Error);
                    }
                    mboOutput.Dispose();

                    // Runs whether the apply succeeded or failed, so a suspended machine is always
                    // asked to start again. Its result is not checked.
                    StartMachine(null);
                    applyParams.Dispose();
                    snapshotService.Dispose();
                }
            }
            return applied;
        }

        /// <summary>
        /// Calls RequestStateChange on the given VM object and returns true on return value 0, or
        /// on 4096 when JobCompleted confirms the job. The log text says "suspended" for every
        /// requested state, including starts and power-offs.
        /// </summary>
        private static bool SetVMState(ManagementObject vmMO, OperationalStatuses status)
        {
            bool suspended = false;

            ManagementBaseObject requestStateChangeParams = vmMO.GetMethodParameters("RequestStateChange");
            // The enum value is sent as is; for example, StartMachine sends 2 and SuspendMachine
            // sends 6.
            requestStateChangeParams["RequestedState"] = (ushort)status;
            // A null TimeoutPeriod sends no timeout with the request.
            requestStateChangeParams["TimeoutPeriod"] = null;

            ManagementBaseObject mboOutput = vmMO.InvokeMethod("RequestStateChange", requestStateChangeParams, null);
            // 4096 means the result depends on CommonHelper.JobCompleted for this output and
            // scope.
            if ((UInt32)mboOutput["ReturnValue"] == 4096u)
            {
                if (CommonHelper.JobCompleted(mboOutput, vmMO.Scope))
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "VM successfully suspended: {0}.", vmMO["ElementName"]), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                    suspended = true;
                }
                else
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to suspend VM: {0}. Error: {1}.", vmMO["ElementName"], mboOutput["ReturnValue"]), "Diagnostic", System.Diagnostics.TraceEventType.Error);
                }
            }
            else if ((UInt32)mboOutput["ReturnValue"] == 0u)
            {
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "VM successfully suspended: {0}.", vmMO["ElementName"]), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                suspended = true;
            }
            else
            {
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to suspend VM: {0}. Error: {1}.", vmMO["ElementName"], mboOutput["ReturnValue"]), "Diagnostic", System.Diagnostics.TraceEventType.Error);
            }
            mboOutput.Dispose();
            requestStateChangeParams.Dispose();
            return suspended;
        }

        /// <summary>
        /// Resolves the scope, loads the VM by Id and delegates to the static overload. It returns
        /// false after any handled failure, and its log lines say "Pause VM" whatever state is
        /// requested.
        /// </summary>
        private bool SetVMState(ManagementScope scope, OperationalStatuses status)
        {
            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Pause VM: {0}", Name), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
            try
            {
                // A null scope falls back to HVInfo's virtualization v2 scope.
                ManagementScope virtualizationScope = scope == null ? HVInfo.GetVirtualizationV2Scope() : scope;
                try
                {
                    using (var vm = CommonHelper.GetVM(virtualizationScope, Id))
                    {
                        // The VM object is disposed after the static overload returns.
                        return SetVMState(vm, status);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Pause VM failed: {0}", ex.Message), "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    throw;
                }

                if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex, string.Format(CultureInfo.InvariantCulture, "Pause VM: can't connect to: {0}", HVInfo.Name)))
                {
                    ExceptionPolicy.HandleException(ex);
                }
            }

            return false;
        }

        public void Pause(ManagementScope scope)
        {
            // The result of the state change is discarded, so callers cannot tell whether pausing
            // succeeded.
            // The version 2 namespace requests a pause with state 9 (Quiesce).
            SetVMState(scope, OperationalStatuses.Quiesce);
        }

        /// <summary>
        /// Requests state 3 (Disabled) through RequestStateChange and returns the same success flag
        /// as the other state requests.
        /// </summary>
        public bool PowerOff(ManagementScope scope)
        {
            return SetVMState(scope, OperationalStatuses.Disabled);
        }

        /// <summary>
        /// Asks the guest to shut down through its Msvm_ShutdownComponent and returns true when
        /// InitiateShutdown returns 0, or returns 4096 and the job completes. All failures give
        /// false.
        /// </summary>
        public bool ShutdownMachine(ManagementScope scope, string reason)
        {
            bool shutdown = false;

            try
            {
                ManagementScope virtualizationScope = scope == null ? HVInfo.GetVirtualizationV2Scope() : scope;

                try
                {
                    using (ManagementObject vmMO = CommonHelper.GetVM(virtualizationScope, Id))
                    {
                        ManagementObject vmManagementService = CommonHelper.GetServiceObject(vmMO.Scope, "Msvm_VirtualSystemManagementService");

                        // The related components are filtered to ManagementObject instances, and
                        // only the first one found is used.
                        var mosOutputImp = vmMO.GetRelated("Msvm_ShutdownComponent").OfType<ManagementObject>();

                        using (ManagementObject mosOutputImpl = mosOutputImp.FirstOrDefault())
                        {
                            if (mosOutputImpl == null)
                            {
                                // This plain Exception is not caught by the
                                // InvalidOperationException handler. It lands in the outer catch,
                                // goes through the WMI helper check and ExceptionPolicy, and the
                                // method returns false.
                                throw new Exception("The shutdown component can't be found.");
                            }

                            using (ManagementBaseObject inParams = mosOutputImpl.GetMethodParameters("InitiateShutdown"))
                            {
                                // Force is set to true on every call; callers can change only the
                                // reason text.
                                inParams["Force"] = true;

                                //  Shutdown reason.
                                inParams["Reason"] = reason;

                                ManagementBaseObject mboOutput = mosOutputImpl.InvokeMethod("InitiateShutdown", inParams, null);
                                // A job that does not complete gives false without a log line,
                                // unlike the unexpected-return-value branch below.
                                if ((UInt32)mboOutput["ReturnValue"] == 4096u)
                                {
                                    if (CommonHelper.JobCompleted(mboOutput, vmMO.Scope))
                                    {
                                        shutdown = true;
                                    }
                                    else
                                    {
                                        shutdown = false;
                                    }
                                }
                                else if ((UInt32)mboOutput["ReturnValue"] == 0u)
                                {
                                    shutdown = true;
                                }
                                else
                                {
                                    // Unexpected return values are logged with their number.
                                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to shutdown VM: {0}. Error: {1}.", Name, mboOutput["ReturnValue"]), "Diagnostic", System.Diagnostics.TraceEventType.Error);
                                }
                                mboOutput.Dispose();
                            }
                        }
                        vmManagementService.Dispose();
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Shutdown VM failed: {0}", ex.Message), "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    throw;
                }

                if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex, string.Format(CultureInfo.InvariantCulture, "Shutdown VM: can't connect to: {0}", HVInfo.Name)))
                {
                    ExceptionPolicy.HandleException(ex);
                }
            }

            return shutdown;
        }

        /// <summary>
        /// Requests state 6 (Offline) through SetVMState and returns its success flag.
        /// </summary>
        public bool SuspendMachine(ManagementScope scope)
        {
            // State 6 (Offline) is the saved state request in the version 2 namespace.
            // ApplyVirtualSystemSnapshot relies on this succeeding before it applies a snapshot.
            return SetVMState(scope, OperationalStatuses.Offline);
        }

        /// <summary>
        /// Requests state 2 (Enabled), the same value that Running tests for.
        /// </summary>
        public bool StartMachine(ManagementScope scope)
        {
            return SetVMState(scope, OperationalStatuses.Enabled);
        }

        /// <summary>
        /// Collects the storage allocation settings linked to a settings object whose ResourceType
        /// is 31 and whose subtype matches the virtual hard disk string, ignoring case. Returns
        /// null instead of an empty list when there are none. In that case the foreach loops in
        /// GetSnapshotDrivesPaths and GetVirtualDisksPath throw into their catch blocks, and they
        /// return an empty list after ExceptionPolicy handles the exception.
        /// </summary>
        private static List<ManagementObject> GetVhdSettingsFromVirtualMachineSettings(ManagementObject virtualMachineSettings)
        {
            List<ManagementObject> vhdSettings = new List<ManagementObject>();

            // The disposed collection does not dispose the kept objects; ownership of each kept
            // ManagementObject passes to the returned list.
            using (var resourceAllocationSettings = virtualMachineSettings.GetRelated("Msvm_StorageAllocationSettingData",
                "Msvm_VirtualSystemSettingDataComponent", null, null, null, null, false, null))
            {
                foreach (ManagementObject rasd in resourceAllocationSettings)
                {
                    // Only add virtual hard disks:
                    if (((UInt16)rasd["ResourceType"] == (int)31) &&
                        ((string.Compare(rasd["ResourceSubType"].ToString(), "Microsoft:Hyper-V:Virtual Hard Disk", true) == 0)))
                    {
                        vhdSettings.Add(rasd);
                    }
                    else
                    {
                        // Objects that are not kept are disposed right away.
                        rasd.Dispose();
                    }
                }
            }

            // An empty result becomes null here.
            if (vhdSettings.Count == 0)
            {
                return null;
            }

            return vhdSettings;
        }

        /// <summary>
        /// Renames the newest snapshot by changing ElementName on a local copy and submitting it
        /// through ModifySystemSettings. Returns false if there is no snapshot, the call fails, or
        /// its job does not complete.
        /// </summary>
        public bool RenameLastVirtualSystemSnapshot(ManagementScope scope, string name)
        {
            bool renamed = false;

            try
            {
                ManagementScope virtualizationScope = scope == null ? HVInfo.GetVirtualizationV2Scope() : scope;

                using (var vmManagementService = CommonHelper.GetServiceObject(virtualizationScope, "Msvm_VirtualSystemManagementService"))
                using (ManagementObject lastSnapshot = GetLastVirtualSystemSnapshot(virtualizationScope))
                {
                    // Assigning to the local object does not write back to the host; only the
                    // ModifySystemSettings call below does. If no snapshot exists, lastSnapshot is
                    // null and this throws into the catch, giving false.
                    lastSnapshot["ElementName"] = name;

                    using (var modifyParams = vmManagementService.GetMethodParameters("ModifySystemSettings"))
                    {
                        // The edited object is passed as its CIM DTD 2.0 text, the
                        // embedded-instance form that ModifySystemSettings takes.
                        modifyParams["SystemSettings"] = lastSnapshot.GetText(TextFormat.CimDtd20);

                        // Uses the same return convention: 4096 depends on JobCompleted, 0 is
                        // done, and anything else is logged as a failure.
                        var mboOutput = vmManagementService.InvokeMethod("ModifySystemSettings", modifyParams, null);
                        if ((UInt32)mboOutput["ReturnValue"] == 4096u)
                        {
                            if (CommonHelper.JobCompleted(mboOutput, virtualizationScope))
                            {
                                renamed = true;
                                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Snapshot successfully renamed for VM: {0}", Name), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                            }
                            else
                            {
                                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to rename snapshot for VM: {0}", Name), "Diagnostic", System.Diagnostics.TraceEventType.Error);
                                renamed = false;
                            }
                        }
                        else if ((UInt32)mboOutput["ReturnValue"] == 0u)
                        {
                            renamed = true;
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Snapshot successfully renamed for VM: {0}", Name), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                        }
                        else
                        {
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Failed to rename snapshot for VM: {0}. Error: {1}.", Name, mboOutput["ReturnValue"]), "Diagnostic", System.Diagnostics.TraceEventType.Error);
                        }
                        mboOutput.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }

            return renamed;
        }

        /// <summary>
        /// Returns the settings object linked to the VM through Msvm_MostCurrentSnapshotInBranch,
        /// or null when there is none or a handled error occurs. The caller owns and disposes the
        /// returned object.
        /// </summary>
        public ManagementObject GetLastVirtualSystemSnapshot(ManagementScope scope)
        {
            ManagementObject retVal = null;
            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Getting last snapshot for VM: {0}", Name), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
            try
            {
                ManagementScope virtualizationScope = scope == null ? HVInfo.GetVirtualizationV2Scope() : scope;
                try
                {
                    using (ManagementObject computerSystem = CommonHelper.GetVM(virtualizationScope, Id))
                    {
                        // The roles select the snapshot settings on the Dependent side of the
                        // association, with the VM as Antecedent.
                        ManagementObjectCollection snapshots = computerSystem.GetRelated("Msvm_VirtualSystemsettingData",
                            "Msvm_MostCurrentSnapshotInBranch", null, null,
                            "Dependent", "Antecedent", false, null);

                        // The loop keeps overwriting retVal, so when several objects come back the
                        // last one enumerated is returned.
                        foreach (ManagementObject snapshot in snapshots)
                        {
                            retVal = snapshot;
                        }
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Getting last VM snapshot failed: {0}", ex.Message), "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    throw;
                }

                if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex, string.Format(CultureInfo.InvariantCulture, "Getting last VM snapshot: can't connect to: {0}", HVInfo.Name)))
                {
                    ExceptionPolicy.HandleException(ex);
                }
            }

            // Still null when no snapshot was found or an exception was handled above.
            return retVal;
        }

        /// <summary>
        /// Queries EnabledState live without updating the cached EnabledState property. It returns
        /// 0 after a handled failure.
        /// </summary>
        public UInt16 GetState()
        {
            try
            {
                ManagementObject mboVM = CommonHelper.GetVM(HVInfo.GetVirtualizationV2Scope(), Id);
                // The unboxing cast throws if EnabledState is missing, and that exception also
                // leads to the 0 result.
                return (UInt16)mboVM["EnabledState"];
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }

            return 0;
        }

        /// <summary>
        /// Builds an instance from a fresh WMI lookup. It returns null when the lookup or the
        /// constructor throws, after ExceptionPolicy has handled the exception.
        /// </summary>
        public static VMInformation GetVMInformation(Guid VMId, HyperVInformation hvInfo)
        {
            VMInformation vmInfo = null;

            try
            {
                ManagementObject mboVM = CommonHelper.GetVM(hvInfo.GetVirtualizationV2Scope(), VMId);
                vmInfo = new VMInformation(mboVM, hvInfo);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }

            return vmInfo;
        }

        /// <summary>
        /// Returns the first settings object linked to the VM through Msvm_SettingsDefineState. It
        /// throws ArgumentException when there is none, and the caller owns the returned object.
        /// </summary>
        public static ManagementObject GetVirtualMachineSettings(ManagementObject virtualMachine)
        {
            using (var settingsDefineState = virtualMachine.GetRelated("Msvm_VirtualSystemSettingData",
                "Msvm_SettingsDefineState", null, null,
                null, null, false, null))
            {
                // The object is taken before the using block disposes the collection.
                return GetFirstObjectFromCollection(settingsDefineState);
            }
        }

        /// <summary>
        /// Returns the first object enumerated from the collection, or throws ArgumentException
        /// when the collection reports a count of zero.
        /// </summary>
        public static ManagementObject GetFirstObjectFromCollection(ManagementObjectCollection collection)
        {
            // The empty case throws rather than returning null, so callers never get null for an
            // empty collection.
            if (collection.Count == 0)
            {
                throw new ArgumentException("The collection contains no objects", "collection");
            }

            foreach (ManagementObject managementObject in collection)
            {
                return managementObject;
            }

            return null;
        }

        /// <summary>
        /// Expects a snapshot settings object and returns the first HostResource path of each
        /// virtual hard disk it contains, in enumeration order. Any failure, including a snapshot
        /// with no disks, gives an empty list.
        /// </summary>
        public List<string> GetSnapshotDrivesPaths(ManagementObject snapshotMO)
        {
            try
            {
                List<string> lstSnapshotDrivesPaths = new List<string>();
                var vhdSettings = GetVhdSettingsFromVirtualMachineSettings(snapshotMO);

                foreach (ManagementObject mo in vhdSettings)
                {
                    // Only element 0 of HostResource is kept for each disk.
                    string[] arrVhds = (string[])mo["HostResource"];
                    lstSnapshotDrivesPaths.Add(arrVhds[0]);
                }

                return lstSnapshotDrivesPaths;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }

            return new List<string>();
        }

        /// <summary>
        /// Follows VM, then its settings, then its virtual hard disk settings, and returns the
        /// first HostResource path of each disk. Any failure, including a machine with no virtual
        /// hard disks, gives an empty list.
        /// </summary>
        public IEnumerable<string> GetVirtualDisksPath(ManagementScope scope)
        {
            try
            {
                ManagementScope virtualizationScope = scope == null ? HVInfo.GetVirtualizationV2Scope() : scope;
                List<string> lstVirtualDisksPaths = new List<string>();
                // A null scope falls back to HVInfo's virtualization v2 scope, just as in the
                // other instance methods.
                var vm = CommonHelper.GetVM(virtualizationScope, Id);
                var vmSettings = VMInformation.GetVirtualMachineSettings(vm);
                var vhdSettings = GetVhdSettingsFromVirtualMachineSettings(vmSettings);
                foreach (ManagementObject mo in vhdSettings)
                {
                    string[] arrVhds = (string[])mo["HostResource"];
                    lstVirtualDisksPaths.Add(arrVhds[0]);
                }
                return lstVirtualDisksPaths;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }

            return new List<string>();
        }
    }
}
