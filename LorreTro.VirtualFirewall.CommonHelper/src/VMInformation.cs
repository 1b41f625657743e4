/*
 * Wraps one Hyper-V virtual machine, read through the WMI virtualization v2 namespace, and holds a
 * cached copy of its Id, name, host and status values. An instance is built from a WMI VM object,
 * either directly or through GetVMInformation. RequeryStatuses and UpdateFrom refresh the cached
 * status, and Running, Stopped, IsPausing and IsInOperation read only that cache. The address
 * properties and every operation query WMI again. Each operation uses the given scope or, when
 * that is null, the one from HVInfo. It finds the VM by Id with WMIHelper.GetVM and invokes a WMI
 * method, treating a return of 0 as done and 4096 as a job to wait on with WMIHelper.JobCompleted.
 * Most failures are logged and turned into false, null or an empty list rather than thrown.
 */
using LorreTro.VirtualFirewall.CommonDataTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using LorreTro.CommonHelpers;
using LorreTro.Virtualization;

namespace LorreTro.VirtualFirewall.CommonHelper
{
    /// <summary>
    /// The status properties read only the cached EnabledState and OperationalStatus. They keep the
    /// values from construction until RequeryStatuses or UpdateFrom replaces them.
    /// </summary>
    public class VMInformation : ICloneable
    {
        /// <summary>
        /// The same numeric codes serve three uses in this class: comparing EnabledState, searching
        /// the OperationalStatus array, and supplying the RequestedState that SetVMState passes to
        /// RequestStateChange.
        /// </summary>
        private enum OperationalStatuses
        {
            Enabled = 2,
            /// <summary>
            /// A member without an initializer takes the previous value plus one. So Disabled is 3,
            /// InService is 11, and Suspended through Pausing run from 32769 to 32776.
            /// </summary>
            Disabled,
            Stopped = 10,
            InService,
            Paused = 32768,
            Suspended,
            Starting,
            Snapshotting,
            Migrating,
            Saving,
            Stopping,
            Deleted,
            Pausing,
            /// <summary>
            /// Quiesce and Offline have explicit values, so their place after the 32768 block does
            /// not affect their numbers.
            /// </summary>
            Quiesce = 9,
            Offline = 6
        }

        /// <summary>
        /// Reads four WMI properties straight off mboVM with no checks. A missing or malformed Name
        /// makes the Guid constructor throw, and an EnabledState that is not a boxed ushort makes
        /// the unboxing cast throw, which is why GetVMInformation builds instances inside a try.
        /// </summary>
        public VMInformation(ManagementBaseObject mboVM, HyperVInformation hvInfo)
        {
            // The WMI Name property carries the VM's GUID as text, while ElementName is the
            // display name that appears in the log lines.
            this.Id = new Guid(mboVM["Name"] as string);
            this.Name = mboVM["ElementName"] as string;
            this.EnabledState = (ushort)(mboVM["EnabledState"]);
            // The as-cast leaves OperationalStatus null when the property is not a ushort array.
            this.OperationalStatus = mboVM["OperationalStatus"] as ushort[];
            this.HVInfo = hvInfo;
        }

        /// <summary>
        /// Refreshing properties
        /// </summary>
        public void RequeryStatuses()
        {
            try
            {
                // Fetches a fresh WMI object for this Id from HVInfo's v2 scope and replaces only
                // the two status values; Name and HVInfo stay as they were.
                using (var vm = WMIHelper.GetVM(this.HVInfo.GetVirtualizationV2Scope(), this.Id))
                {
                    this.EnabledState = (ushort)vm["EnabledState"];
                    this.OperationalStatus = vm["OperationalStatus"] as ushort[];
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while reaching the host, is logged and swallowed, so
                // the previous status values remain in place.
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Id is the key that ties instances to a VM: UpdateFrom copies only from an instance with
        /// the same Id, and every WMI operation looks the VM up again by it.
        /// </summary>
        public Guid Id { get; protected set; }
        public string Name { get; protected set; }
        /// <summary>
        /// HVInfo supplies the default ManagementScope for every method given a null scope, and the
        /// host name used in log messages.
        /// </summary>
        public HyperVInformation HVInfo { get; protected set; }

        public string InfoText
        {
            get
            {
                return string.Format("VM: {0} (Id: {1}) on {2}", Name, Id, HVInfo.Name);
            }
        }

        /// <summary>
        /// Each read asks HVInfo for the VM's LAN endpoints again. Null comes back only when there
        /// is no host information.
        /// </summary>
        public List<HyperVInformation.LanEndpointInfo> LanEndpointInformation
        {
            get
            {
                if (HVInfo == null)
                    return null;

                return HVInfo.GetVMLanEndpoints(this.Id);
            }
        }

        /// <summary>
        /// Each read runs a live WMI query through GetVMSystemInfo. That call returns null unless
        /// the VM is Running and its guest exchange data is ready, in which case this property
        /// gives an empty collection, never null.
        /// </summary>
        public Collection<IPAddress> IPAddresses
        {
            get
            {
                Dictionary<string, string> kvpItems = GetVMSystemInfo(scope: null);
                Collection<IPAddress> ipAddress = new Collection<IPAddress>();

                if (kvpItems != null)
                {
                    string ipAddressesStr = string.Empty;
                    IPAddress ipAddr;

                    if (kvpItems.TryGetValue("NetworkAddressIPv4", out ipAddressesStr) && !string.IsNullOrEmpty(ipAddressesStr))
                    {
                        foreach (var ipStr in ipAddressesStr.Split(';'))
                        {
                            if (IPAddress.TryParse(ipStr, out ipAddr))
                            {
                                ipAddress.Add(ipAddr);
                            }
                        }
                    }

                    // IPv6 entries are appended after all IPv4 entries, so the collection keeps
                    // that order.
                    if (kvpItems.TryGetValue("NetworkAddressIPv6", out ipAddressesStr) && !string.IsNullOrEmpty(ipAddressesStr))
                    {
                        foreach (var ipStr in ipAddressesStr.Split(';'))
                        {
                            if (IPAddress.TryParse(ipStr, out ipAddr))
                            {
                                ipAddress.Add(ipAddr);
                            }
                        }
                    }
                }

                return ipAddress;
            }
        }

        /// <summary>
        /// Joins the IPAddresses result with Environment.NewLine. Checking the accumulated string
        /// puts a separator only between entries, and no addresses gives an empty string.
        /// </summary>
        public string IPAddressesString
        {
            get
            {
                string ipAddressesStr = string.Empty;

                // Reading IPAddresses runs the WMI query, so it is read once into a local and then
                // iterated.
                Collection<IPAddress> ipAddresses = this.IPAddresses;

                if (ipAddresses != null)
                {
                    foreach (var ipAddres in ipAddresses)
                    {
                        if (!string.IsNullOrEmpty(ipAddressesStr))
                            ipAddressesStr += Environment.NewLine;
                        
                        ipAddressesStr += ipAddres.ToString();
                    }
                }

                return ipAddressesStr;
            }
        }

        /// <summary>
        /// Builds MAC values from the endpoint strings reported by HVInfo and silently skips any
        /// that MACAddress.TryParse rejects. The list is empty, not null, when there is no host or
        /// no endpoint.
        /// </summary>
        public List<MACAddress> MACAddresses
        {
            get
            {
                List<MACAddress> macs = new List<MACAddress>();

                // LanEndpointInformation is read twice here, once for the check and once for the
                // loop, and each read calls HVInfo.GetVMLanEndpoints.
                if (this.LanEndpointInformation != null)
                {
                    MACAddress macAddress;
                    foreach (HyperVInformation.LanEndpointInfo endpointInfo in this.LanEndpointInformation)
                    {
                        if (MACAddress.TryParse(endpointInfo.MACAddress, out macAddress))
                        {
                            macs.Add(macAddress);
                        }
                    }
                }

                return macs;
            }
        }

        /// <summary>
        /// Uses the same joining scheme as IPAddressesString but with "; " as the separator. For
        /// example, two MACs A and B give "A; B", in endpoint order.
        /// </summary>
        public string MACAddressesString
        {
            get
            {
                string macAddressesStr = string.Empty;

                List<MACAddress> macAddresses = this.MACAddresses;

                if (macAddresses != null && macAddresses.Count > 0)
                {
                    foreach (MACAddress macAddress in macAddresses)
                    {
                        if (!string.IsNullOrEmpty(macAddressesStr))
                            macAddressesStr += "; ";

                        macAddressesStr += macAddress.ToString();
                    }
                }

                return macAddressesStr;
            }
        }

        /// <summary>
        /// Running needs both conditions: EnabledState equal to 2 and a 2 somewhere in
        /// OperationalStatus. EnabledState 2 with OperationalStatus {2} counts as running, while
        /// EnabledState 2 with {32776} does not.
        /// </summary>
        public bool Running
        {
            get
            {
                return (this.EnabledState == (ushort)OperationalStatuses.Enabled) && VMStatusInState(this.OperationalStatus, OperationalStatuses.Enabled);
            }
        }

        /// <summary>
        /// Both status values can be set only inside this class: by the constructor,
        /// RequeryStatuses and UpdateFrom.
        /// </summary>
        public ushort EnabledState { get; private set; }
        public ushort[] OperationalStatus { get; private set; }

        /// <summary>
        /// Checks only OperationalStatus for the value 10 and ignores EnabledState, so Stopped and
        /// Running can both be false at the same time, for example with {32776}.
        /// </summary>
        public bool Stopped
        {
            get
            {
                return VMStatusInState(this.OperationalStatus, OperationalStatuses.Stopped);
            }
        }

        /// <summary>
        /// Looks for 32776, the value Pausing gets from the enum's implicit numbering.
        /// </summary>
        public bool IsPausing
        {
            get
            {
                return VMStatusInState(this.OperationalStatus, OperationalStatuses.Pausing);
            }
        }

        /// <summary>
        /// Only the exact single-element array {2} counts as not in operation. {2} gives false,
        /// while {2, 32776}, {10} or an empty array give true.
        /// </summary>
        public bool IsInOperation
        {
            get { return OperationalStatus.Length != 1 || !(OperationalStatus[0] == 2); }
        }
        /// <summary>
        /// Searches the whole array linearly for the enum's numeric value; an empty array gives
        /// false.
        /// </summary>
        private bool VMStatusInState(ushort[] vmOperationalStatus, OperationalStatuses State)
        {
            foreach (ushort status in vmOperationalStatus)
            {
                if (status == (ushort)State)
                    return true;
            }

            return false;
        }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the OperationalStatus array
        /// and the HVInfo object with the original. Assigning a new array, as RequeryStatuses does,
        /// changes only the instance it runs on.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion

        /// <summary>
        /// Copies the name, host and both status values from another instance of the same VM. When
        /// the Ids differ, the call does nothing and reports nothing, and afterwards both instances
        /// share the status array by reference.
        /// </summary>
        public void UpdateFrom(VMInformation vmInfo)
        {
            if (this.Id == vmInfo.Id)
            {
                this.HVInfo = vmInfo.HVInfo;
                this.Name = vmInfo.Name;
                this.EnabledState = vmInfo.EnabledState;
                this.OperationalStatus = vmInfo.OperationalStatus;
            }
        }

        #region WMI:
        /// <summary>
        /// Returns the guest's intrinsic key/value exchange items and null in every other case: not
        /// Running by the cached state, no scope, KvpItemsClass not ready, or a logged failure. A
        /// non-null scope argument overrides HVInfo's scope.
        /// </summary>
        private Dictionary<string, string> GetVMSystemInfo(ManagementScope scope)
        {
            // Running is judged from the cached status values, so a VM that started after the last
            // refresh still yields null here.
            if (this.Running)
            {
                try
                {
                    ManagementScope ms = null;

                    try
                    {
                        ms = scope ?? HVInfo.GetVirtualizationV2Scope();
                    }
                    catch (Exception ex)
                    {
                        // A thread abort is rethrown before any logging so that it is not handled
                        // as a connection problem.
                        if (ex is System.Threading.ThreadAbortException)
                            throw;

                        // When WMIHelper does not accept the error as a warning, it is rethrown to
                        // the outer catch, which logs it and falls through to return null.
                        if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex, 
                            string.Format(CultureInfo.InvariantCulture, "GetVMSystemInfo can't connect to: {0}", HVInfo.Name)))
                        {
                            throw;
                        }
                    }

                    // ms is null here only when getting the scope failed and was handled as a
                    // warning. In that case no query is made.
                    if (ms != null)
                    {
                        try
                        {
                            using (ManagementObject vm = WMIHelper.GetVM(ms, this.Id))
                            using (var kvpItems = new KvpItemsClass(ms, vm))
                            {
                                // When the exchange data is not ready, the using blocks close and
                                // the method falls through to return null.
                                if (kvpItems.IsReady)
                                {
                                    return kvpItems.LastGuestIntrinsicExchangeItems;
                                }
                            }
                        }
                        catch (InvalidOperationException ex)
                        {
                            // An InvalidOperationException from the VM lookup or the exchange
                            // query is written only as a warning, and the method returns null.
                            Logger.WriteWarning(string.Format(CultureInfo.InvariantCulture, "GetVMSystemInfo failed: {0}", ex.Message));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex is System.Threading.ThreadAbortException)
                        throw;

                    Logger.LogException(ex);
                }
            }
            return null;
        }

        #region Snapshot:

        /// <summary>
        /// Asks the host's Msvm_VirtualSystemSnapshotService to create a snapshot of this VM. The
        /// result turns true only on the job path once WMIHelper.JobCompleted reports completion.
        /// Lookup and connection failures are logged and give false instead of throwing; thread
        /// aborts are the exception and are rethrown.
        /// </summary>
        public bool CreateSnapshot()
        {
            bool result = false;

            Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "Create snapshot for VM: {0}", Name));

            try
            {
                // Scope failures are caught by the outer handler, which lets WMIHelper choose
                // between a warning and an exception log. An InvalidOperationException from the
                // inner block is logged by the inner handler instead.
                ManagementScope ms = HVInfo.GetVirtualizationV2Scope();

                try
                {
                    using (ManagementObject vm = WMIHelper.GetVM(ms, Id))
                    using (ManagementObject snapshotService = WMIHelper.GetServiceObject(vm.Scope, "Msvm_VirtualSystemSnapshotService"))
                    using (ManagementBaseObject parameters = snapshotService.GetMethodParameters("CreateSnapshot"))
                    {
                        // AffectedSystem is the VM's WMI object path. SnapshotSettings goes to the
                        // service as an empty string and SnapshotType as 2.
                        parameters["AffectedSystem"] = vm.Path.Path;
                        parameters["SnapshotSettings"] = "";
                        parameters["SnapshotType"] = 2;
                        using (ManagementBaseObject outParams = snapshotService.InvokeMethod("CreateSnapshot", parameters, null))
                        {
                            // ReturnValue 4096 means the service handed back a job, so the outcome
                            // is decided by waiting on it in the VM's scope. Any value other than
                            // 4096 or 0 is logged as a failure together with its code.
                            if ((uint)outParams["ReturnValue"] == 4096)
                            {
                                if (WMIHelper.JobCompleted(outParams, vm.Scope))
                                {
                                    result = true;
                                    Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "Successfully created snapshot for VM: {0}", Name));
                                }
                                else
                                {
                                    Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "Failed to create snapshot for VM: {0}", Name));
                                    result = false;
                                }
                            }
                            else if ((uint)outParams["ReturnValue"] == 0)
                            {
                                Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "Successfully created snapshot for VM: {0}", Name));
                            }
                            else
                            {
                                Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "Failed to create snapshot for VM: {0}. Error: {1}.", Name, outParams["ReturnValue"]));
                            }
                        }
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Logger.LogException(string.Format(CultureInfo.InvariantCulture, "Create VM snapshot failed: {0}", ex.Message), ex);
                }
            }
            catch (Exception ex)
            {
                if (ex is System.Threading.ThreadAbortException)
                    throw;

                if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex, 
                    string.Format(CultureInfo.InvariantCulture, "Create VM snapshot: can't connect to: {0}", HVInfo.Name)))
                {
                    Logger.LogException(string.Format(CultureInfo.InvariantCulture, "Create VM snapshot: can't connect to: {0}", HVInfo.Name), ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Destroys the given snapshot through the snapshot service in the snapshot object's own
        /// scope. There is no try block, so WMI exceptions reach the caller, and the outcome is
        /// only logged, never returned.
        /// </summary>
        public void RemoveVirtualSystemSnapshot(ManagementObject snapshotSettings)
        {
            using (ManagementObject snapshotService = WMIHelper.GetServiceObject(snapshotSettings.Scope, "Msvm_VirtualSystemSnapshotService"))
            using (ManagementBaseObject parameters = snapshotService.GetMethodParameters("DestroySnapshot"))
            {
                parameters["AffectedSnapshot"] = snapshotSettings.Path.Path;
                using (ManagementBaseObject outParams = snapshotService.InvokeMethod("DestroySnapshot", parameters, null))
                {
                    // Follows the same result scheme as the other operations: 4096 waits on the
                    // job, 0 is immediate success, and anything else is logged with its code.
                    if ((uint)outParams["ReturnValue"] == 4096)
                    {
                        if (WMIHelper.JobCompleted(outParams, snapshotSettings.Scope))
                        {
                            Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "Successfully removed snapshot: {0}.", snapshotSettings["ElementName"]));
                        }
                        else
                        {
                            Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "Failed to remove snapshot: {0}. Error: {1}.", snapshotSettings["ElementName"], outParams["ReturnValue"]));
                        }
                    }
                    else if ((uint)outParams["ReturnValue"] == 0)
                    {
                        Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "Successfully removed snapshot: {0}.", snapshotSettings["ElementName"]));
                    }
                    else
                    {
                        Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "Failed to remove snapshot: {0}. Error: {1}.", snapshotSettings["ElementName"], outParams["ReturnValue"]));
                    }
                }
            }
        }

        /// <summary>
        /// The steps run in a fixed order: the VM is put into the Offline state, the snapshot is
        /// applied, and then the VM is started again. If SuspendMachine fails, nothing is applied
        /// and false is returned.
        /// </summary>
        public bool ApplyVirtualSystemSnapshot(ManagementObject snapshotSettings)
        {
            bool result = false;

            // The VM is looked up in the snapshot's scope, and here it is used only for its
            // ElementName in the log lines.
            using (ManagementObject vm = WMIHelper.GetVM(snapshotSettings.Scope, Id))
            {
                // SuspendMachine and StartMachine get a null scope, so they reach the VM through
                // HVInfo's scope rather than the snapshot's.
                if (SuspendMachine(null))
                {
                    using (ManagementObject snapshotService = WMIHelper.GetServiceObject(snapshotSettings.Scope, "Msvm_VirtualSystemSnapshotService"))
                    using (ManagementBaseObject parameters = snapshotService.GetMethodParameters("ApplySnapshot"))
                    {
                        parameters["Snapshot"] = snapshotSettings.Path.Path;
                        using (ManagementBaseObject outParams = snapshotService.InvokeMethod("ApplySnapshot", parameters, null))
                        {
                            if ((uint)outParams["ReturnValue"] == 4096)
                            {
                                if (WMIHelper.JobCompleted(outParams, snapshotSettings.Scope))
                                {
                                    Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "Snapshot applyed successfully for VM: {0}.", vm["ElementName"]));
                                    result = true;
                                }
                                else
                                {
                                    Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "Failed to apply snapshot for VM: {0}. Error: {1}.", vm["ElementName"], outParams["ReturnValue"]));
                                }
                            }
                            else if ((uint)outParams["ReturnValue"] == 0)
                            {
                                Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "Snapshot applyed successfully for VM: {0}.", vm["ElementName"]));
                                result = true;
                            }
                            else
                            {
                                Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "Failed to apply snapshot for VM: {0}. Error: {1}.", vm["ElementName"], outParams["ReturnValue"]));
                            }
                        }

                        // StartMachine runs whatever the apply outcome was, and its own result
                        // does not change the value returned.
                        StartMachine(null);
                    }
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Sends RequestStateChange with the enum's numeric value as the requested state and a null
        /// timeout. It returns true when the call finishes at once (0) or its job completes (4096).
        /// Failures are logged rather than thrown, but exceptions from the WMI calls themselves
        /// propagate to the caller.
        /// </summary>
        private static bool SetVMState(ManagementObject vmMO, OperationalStatuses status)
        {
            bool result = false;

            using (ManagementBaseObject inParams = vmMO.GetMethodParameters("RequestStateChange"))
            {
                inParams["RequestedState"] = (ushort)status;
                inParams["TimeoutPeriod"] = null;
                using (ManagementBaseObject changeOutParams = vmMO.InvokeMethod("RequestStateChange", inParams, null))
                {
                    if ((uint)changeOutParams["ReturnValue"] == 4096)
                    {
                        if (WMIHelper.JobCompleted(changeOutParams, vmMO.Scope))
                        {
                            Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "SetVMState({1}) successful: {0}", vmMO["ElementName"], status));
                            result = true;
                        }
                        else
                        {
                            Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "SetVMState({2}) failed: {0}. Error: {1}.", vmMO["ElementName"], changeOutParams["ReturnValue"], status));
                        }
                    }
                    else if ((uint)changeOutParams["ReturnValue"] == 0)
                    {
                        Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "SetVMState({1}) successful: {0}", vmMO["ElementName"], status));
                        result = true;
                    }
                    else
                    {
                        Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "SetVMState({2}) failed: {0}. Error: {1}.", vmMO["ElementName"], changeOutParams["ReturnValue"], status));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves the scope, looks the VM up by Id and delegates to the static overload. An
        /// InvalidOperationException from the lookup is logged as an error, and scope failures go
        /// through WMIHelper's warning check; both end in false.
        /// </summary>
        private bool SetVMState(ManagementScope scope, OperationalStatuses status)
        {
            Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "SetVMState({1}): {0}", Name, status));

            try
            {
                ManagementScope ms = scope ?? this.HVInfo.GetVirtualizationV2Scope();

                try
                {
                    using (ManagementObject vm = WMIHelper.GetVM(ms, this.Id))
                    {
                        return SetVMState(vm, status);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "SetVMState({1}) failed: {0}", ex.Message, status));
                }
            }
            catch (Exception ex)
            {
                if (ex is System.Threading.ThreadAbortException)
                    throw;

                if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex, 
                    string.Format(CultureInfo.InvariantCulture, "SetVMState({1}): can't connect to: {0}", HVInfo.Name, status)))
                {
                    Logger.LogException(string.Format(CultureInfo.InvariantCulture, "SetVMState({1}): can't connect to: {0}", HVInfo.Name, status), ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Requests Quiesce (9), and the boolean from SetVMState is discarded.
        /// </summary>
        public void Pause(ManagementScope scope)
        {
            this.SetVMState(scope, OperationalStatuses.Quiesce);
        }

        /// <summary>
        /// Requests Disabled (3) through RequestStateChange on the VM. ShutdownMachine instead goes
        /// through the guest's shutdown component.
        /// </summary>
        public bool PowerOff(ManagementScope scope)
        {
            return this.SetVMState(scope, OperationalStatuses.Disabled);
        }

        /// <summary>
        /// Asks the VM's Msvm_ShutdownComponent to shut the guest down, with Force set and the
        /// given reason. It returns true on immediate success or on a completed job; failures are
        /// logged where shown and give false.
        /// </summary>
        public bool ShutdownMachine(ManagementScope scope, string reason)
        {
            bool result = false;

            try
            {
                ManagementScope ms = scope ?? this.HVInfo.GetVirtualizationV2Scope();

                try
                {
                    using (ManagementObject vm = WMIHelper.GetVM(ms, this.Id))
                    using (ManagementObject managementService = WMIHelper.GetServiceObject(vm.Scope, "Msvm_VirtualSystemManagementService"))
                    using (ManagementObject targetVM = vm.GetRelated("Msvm_ShutdownComponent").OfType<ManagementObject>().FirstOrDefault())
                    {
                        // This throws a plain Exception, which the InvalidOperationException
                        // handler does not catch. The outer catch handles it with the connection
                        // message.
                        if (targetVM == null)
                            throw new Exception("The shutdown component can't be found.");

                        using (ManagementBaseObject inParams = targetVM.GetMethodParameters("InitiateShutdown"))
                        {
                            inParams["Force"] = true;
                            inParams["Reason"] = reason;
                            using (ManagementBaseObject outParams = targetVM.InvokeMethod("InitiateShutdown", inParams, null))
                            {
                                if ((uint)outParams["ReturnValue"] == 4096)
                                {
                                    if (WMIHelper.JobCompleted(outParams, vm.Scope))
                                    {
                                        result = true;
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                }
                                else if ((uint)outParams["ReturnValue"] == 0)
                                {
                                    result = true;
                                }
                                else
                                {
                                    Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "Failed to shutdown VM: {0}. Error: {1}.", Name, outParams["ReturnValue"]));
                                }
                            }
                        }
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Logger.WriteWarning(string.Format(CultureInfo.InvariantCulture, "Shutdown VM failed: {0}", ex.Message));
                }
            }
            catch (Exception ex)
            {
                if (ex is System.Threading.ThreadAbortException)
                    throw;

                if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex,
                    string.Format(CultureInfo.InvariantCulture, "Shutdown VM: can't connect to: {0}", HVInfo.Name)))
                {
                    Logger.LogException(string.Format(CultureInfo.InvariantCulture, "Shutdown VM: can't connect to: {0}", HVInfo.Name), ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Requests state 6 (Offline), the saved state in the v2 namespace. ApplyVirtualSystemSnapshot
        /// depends on this returning true before it touches the machine.
        /// </summary>
        public bool SuspendMachine(ManagementScope scope)
        {
            return this.SetVMState(scope, OperationalStatuses.Offline);
        }

        /// <summary>
        /// Requests Enabled (2), the same value Running checks for. ApplyVirtualSystemSnapshot
        /// calls it with a null scope to resume the VM after applying.
        /// </summary>
        public bool StartMachine(ManagementScope scope)
        {
            return this.SetVMState(scope, OperationalStatuses.Enabled);
        }

        /// <summary>
        /// Collects the storage allocation settings linked to a settings object whose ResourceType
        /// is 31 and whose ResourceSubType matches the virtual hard disk subtype, ignoring case.
        /// The caller owns the kept objects, and non-matching ones are disposed in the loop. When
        /// nothing matches, the method returns null rather than an empty list.
        /// </summary>
        private static List<ManagementObject> GetVhdSettingsFromVirtualMachineSettings(ManagementObject virtualMachineSettings)
        {
            List<ManagementObject> vhdSettings = new List<ManagementObject>();

            using (ManagementObjectCollection settings = virtualMachineSettings.GetRelated("Msvm_StorageAllocationSettingData", "Msvm_VirtualSystemSettingDataComponent", null, null, null, null, false, null))
            {
                foreach (ManagementObject setting in settings)
                {
                    if ((ushort)setting["ResourceType"] == 31 &&
                        String.Compare(setting["ResourceSubType"].ToString(), "Microsoft:Hyper-V:Virtual Hard Disk", true) == 0)
                    {
                        vhdSettings.Add(setting);
                    }
                    else
                    {
                        setting.Dispose();
                    }
                }
            }

            if (vhdSettings.Count == 0)
                return null;

            return vhdSettings;
        }

        #region Snapshot:

        /// <summary>
        /// Reads the most recent snapshot, changes its ElementName on the local object, and sends
        /// the whole object as CIM DTD 2.0 text to ModifySystemSettings. Any exception, including
        /// the one caused by a null snapshot, is logged and yields false.
        /// </summary>
        public bool RenameLastVirtualSystemSnapshot(ManagementScope scope, string name)
        {
            bool result = false;

            try
            {
                ManagementScope ms = scope ?? this.HVInfo.GetVirtualizationV2Scope();

                using (ManagementObject managementService = WMIHelper.GetServiceObject(ms, "Msvm_VirtualSystemManagementService"))
                using (ManagementObject ss = GetLastVirtualSystemSnapshot(ms))
                {
                    // This assignment changes only the in-memory object; the rename reaches the
                    // host only through the ModifySystemSettings call below.
                    ss["ElementName"] = name;

                    using (ManagementBaseObject inParams = managementService.GetMethodParameters("ModifySystemSettings"))
                    {
                        inParams["SystemSettings"] = ss.GetText(TextFormat.CimDtd20);

                        using (ManagementBaseObject outParams = managementService.InvokeMethod("ModifySystemSettings", inParams, null))
                        {
                            if ((uint)outParams["ReturnValue"] == 4096)
                            {
                                // The job is waited on in ms, the scope the service and the
                                // snapshot were both taken from.
                                if (WMIHelper.JobCompleted(outParams, ms))
                                {
                                    result = true;
                                    Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "Snapshot successfully renamed for VM: {0}", Name));
                                }
                                else
                                {
                                    Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "Failed to rename snapshot for VM: {0}", Name));
                                    result = false;
                                }
                            }
                            else if ((uint)outParams["ReturnValue"] == 0)
                            {
                                result = true;
                                Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "Snapshot successfully renamed for VM: {0}", Name));
                            }
                            else
                            {
                                Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "Failed to rename snapshot for VM: {0}. Error: {1}.", Name, outParams["ReturnValue"]));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format(CultureInfo.InvariantCulture, "Failed to rename snapshot for VM: {0}.", Name), ex);
            }

            return result;
        }

        /// <summary>
        /// Follows Msvm_MostCurrentSnapshotInBranch from the VM, with the VM as Dependent and the
        /// settings as Antecedent. It returns null when there is no such object or a failure was
        /// logged. The caller owns the returned object, as the using block in
        /// RenameLastVirtualSystemSnapshot shows.
        /// </summary>
        public ManagementObject GetLastVirtualSystemSnapshot(ManagementScope scope)
        {
            ManagementObject vmSS = null;

            Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "Getting last snapshot for VM: {0}", Name));

            try
            {
                ManagementScope ms = scope ?? this.HVInfo.GetVirtualizationV2Scope();

                try
                {
                    using (ManagementObject vm = WMIHelper.GetVM(ms, Id))
                    using (ManagementObjectCollection sses = vm.GetRelated("Msvm_VirtualSystemsettingData", "Msvm_MostCurrentSnapshotInBranch", null, null, "Dependent", "Antecedent", false, null))
                    {
                        // Each pass overwrites vmSS, so with several results only the last one
                        // enumerated is returned.
                        foreach (ManagementObject ss in sses)
                        {
                            vmSS = ss;
                        }
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Logger.WriteWarning(string.Format(CultureInfo.InvariantCulture, "Getting last VM snapshot failed: {0}", ex.Message));
                }
            }
            catch (Exception ex)
            {
                if (ex is System.Threading.ThreadAbortException)
                    throw;

                if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex, 
                    string.Format(CultureInfo.InvariantCulture, "Getting last VM snapshot: can't connect to: {0}", HVInfo.Name)))
                {
                    Logger.LogException(ex);
                }
            }

            return vmSS;
        }
        #endregion

        /// <summary>
        /// Reads EnabledState live from WMI without updating the cached EnabledState property. On
        /// any failure it logs and returns 0, which matches none of the OperationalStatuses values.
        /// </summary>
        public ushort GetState()
        {
            try
            {
                using (ManagementObject vm = WMIHelper.GetVM(this.HVInfo.GetVirtualizationV2Scope(), this.Id))
                    return (ushort)vm["EnabledState"];
            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format(CultureInfo.InvariantCulture, "Failed to get state for VM {0}", Name), ex);
            }

            return 0;
        }

        /// <summary>
        /// Fetches the VM by Id on the host's v2 scope and builds an instance from it. Any failure,
        /// from the connection to a bad Name property, is logged and gives null.
        /// </summary>
        public static VMInformation GetVMInformation(Guid VMId, HyperVInformation hvInfo)
        {
            VMInformation vmInfo = null;

            try
            {
                using (ManagementObject vm = WMIHelper.GetVM(hvInfo.GetVirtualizationV2Scope(), VMId))
                    vmInfo = new VMInformation(vm, hvInfo);
            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format(CultureInfo.InvariantCulture, "Failed to get information for VM {0} from host {1}", VMId, hvInfo.Name), ex);
            }

            return vmInfo;
        }

        /// <summary>
        /// Takes the first settings object linked by Msvm_SettingsDefineState. When there is none,
        /// GetFirstObjectFromCollection throws ArgumentException, which reaches the caller.
        /// </summary>
        public static ManagementObject GetVirtualMachineSettings(ManagementObject virtualMachine)
        {
            using (ManagementObjectCollection virtualMachineSettings = virtualMachine.GetRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState", null, null, null, null, false, null))
            {
                ManagementObject result = GetFirstObjectFromCollection(virtualMachineSettings);
                return result;
            }
        }

        /// <summary>
        /// Returns the first element the collection yields, and throws ArgumentException naming the
        /// parameter when Count is 0.
        /// </summary>
        public static ManagementObject GetFirstObjectFromCollection(ManagementObjectCollection collection)
        {
            if (collection.Count == 0)
            {
                throw new ArgumentException("The collection contains no objects", "collection");
            }

            foreach (ManagementObject item in collection)
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// Passes snapshotMO straight to the virtual hard disk lookup as a settings object and
        /// returns the first HostResource entry of each disk, in query order. Any failure is logged
        /// and an empty list is returned, and a snapshot with no matching disks ends with an empty
        /// list as well.
        /// </summary>
        public List<string> GetSnapshotDrivesPaths(ManagementObject snapshotMO)
        {
            try
            {
                List<string> result = new List<string>();
                List<ManagementObject> settings = GetVhdSettingsFromVirtualMachineSettings(snapshotMO);
                
                foreach (ManagementObject setting in settings)
                {
                    // HostResource is read as a string array, and only its first element is kept
                    // for each disk.
                    string[] resource = (string[])setting["HostResource"];
                    result.Add(resource[0]);
                }                

                return result;
            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format(CultureInfo.InvariantCulture, "Failed to get snapshot drives path for VM {0}", Name), ex);
            }
            return new List<string>();
        }

        /// <summary>
        /// Walks from the VM to its defining settings to the virtual hard disk settings and returns
        /// the first HostResource entry of each disk. The concrete result is a List, and any
        /// failure gives a logged empty list.
        /// </summary>
        public IEnumerable<string> GetVirtualDisksPath(ManagementScope scope)
        {
            try
            {
                ManagementScope ms = scope ?? this.HVInfo.GetVirtualizationV2Scope();
                List<string> result = new List<string>();
                var virtualMachine = WMIHelper.GetVM(ms, this.Id);
                var machineSettings = GetVirtualMachineSettings(virtualMachine);
                var settings = GetVhdSettingsFromVirtualMachineSettings(machineSettings);

                foreach (ManagementObject setting in settings)
                {
                    string[] resource = (string[])setting["HostResource"];
                    result.Add(resource[0]);
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format(CultureInfo.InvariantCulture, "Failed to get virtual disks path for VM {0}", Name), ex);
            }

            return new List<string>();
        }

        #endregion // WMI
    }
}
