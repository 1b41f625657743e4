/*
 * Wraps the Hyper-V WMI provider so callers can find virtual machines by GUID, start, stop or shut
 * them down, read state and summary data, list disk paths, manage snapshots and move DVD media
 * between drives. Most public entry points take a VM id and resolve it through GetVm to a fresh
 * Msvm_ComputerSystem object, which they dispose when done, so no WMI state is kept between calls.
 * Nearly every operation branches on WMI.IsVirtualizationV2NamespaceObject. The v2 schema uses
 * different service classes, method names, parameter names and property names (such as
 * HostResource against Connection) than the older schema. Service methods are called through
 * ManagementServiceBase.InvokeMethod, and success is judged from the returned WMI return code.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System;
using System.Threading;

namespace LorreTro.VirtualFirewall.CommonHelper
{
    /// <summary>
    /// Has no fields. The instance methods only group the per-VM operations, and the static helpers
    /// can be called without an instance.
    /// </summary>
    public class LocalHyperVManager
    {
        /// <summary>
        /// WMI class names used in queries and association walks. A typo here shows up only at run
        /// time, as an empty result or a ManagementException.
        /// </summary>
        public const string VirtualSystemManagementServiceClassName = "Msvm_VirtualSystemManagementService";
        public const string VirtualSystemSettingDataClassName = "Msvm_VirtualSystemSettingData";
        private const string VirtualSystemSnapshotServiceClassName = "Msvm_VirtualSystemSnapshotService";
        private const string StorageAllocationSettingDataClassName = "Msvm_StorageAllocationSettingData";
        private const string ResourceAllocationSettingDataClassName = "Msvm_ResourceAllocationSettingData";
        private const string VirtualSystemSettingDataComponentClassName = "Msvm_VirtualSystemSettingDataComponent";
        private const string AllocationCapabilitiesClassName = "Msvm_AllocationCapabilities";
        private const string SettingsDefineCapabilitiesClassName = "Msvm_SettingsDefineCapabilities";
        private const string ResourcePoolClassName = "Msvm_ResourcePool";
        /// <summary>
        /// Shared by the setting-data lookups. ReturnImmediately lets enumeration start before the
        /// provider has gathered every result, so results are read as the collection is iterated.
        /// </summary>
        private static readonly EnumerationOptions Options = new EnumerationOptions { ReturnImmediately = true };

        /// <summary>
        /// True when any entry of the status array equals the given state; an empty array gives
        /// false.
        /// </summary>
        private static bool VmStatusInState(System.Collections.Generic.IEnumerable<ushort> vmOperationalStatus, OperationalStatus state)
        {
            return vmOperationalStatus.Any(opStatus => opStatus == (ushort)state);
        }

        /// <summary>
        /// Requires both EnabledState equal to Running and an Ok entry in OperationalStatus, so a
        /// running VM whose status list lacks Ok counts as not running. The direct casts throw if
        /// either property is null.
        /// </summary>
        public static bool VmIsRunning(ManagementObject moVm)
        {
            return (ushort)moVm["EnabledState"] == (ushort)EnabledState.Running
                   && VmStatusInState((ushort[])moVm["OperationalStatus"], OperationalStatus.Ok);
        }

        /// <summary>
        /// Mirror of VmIsRunning for the Disabled state, with the same Ok requirement and the same
        /// cast behaviour on null properties.
        /// </summary>
        public static bool VmIsDisabled(ManagementObject moVm)
        {
            return (ushort)moVm["EnabledState"] == (ushort)EnabledState.Disabled
                   && VmStatusInState((ushort[])moVm["OperationalStatus"], OperationalStatus.Ok);
        }

        /// <summary>
        /// Reads the heartbeat summary item as text and parses it: "2" becomes Ok, while null (no
        /// data, or a failure swallowed in GetSummaryInformation) or non-numeric text becomes
        /// Unknown. A number not listed in HeartbeatCodes is still cast and gives an unnamed enum
        /// value.
        /// </summary>
        public static HeartbeatCodes GetVmHeartbeat(ManagementObject vm)
        {
            var heartbeatStr = GetSummaryInformation(vm, SummaryInformationRequest.Heartbeat);
            int heartbeatCode;
            return int.TryParse(heartbeatStr, out heartbeatCode) ? (HeartbeatCodes)heartbeatCode : HeartbeatCodes.Unknown;
        }

        /// <summary>
        /// The values are sent to GetSummaryInformation as the requested item codes. Each member
        /// name is also passed through Enum.GetName and used as the property name read from the
        /// returned summary object, so renaming a member breaks the lookup of its value.
        /// </summary>
        public enum SummaryInformationRequest
        {
            NumberofProcessors = 4,
            ProcessorLoad = 101,
            MemoryUsage = 103,
            Heartbeat = 104
        }

        /// <summary>
        /// Target of a plain int cast in GetVmHeartbeat. Unknown also serves as the result when no
        /// parseable value is available.
        /// </summary>
        public enum HeartbeatCodes
        {
            Unknown = 0,
            Ok = 2,
            Error = 6,
            NoContact = 12,
            LostCommunication = 13
        }

        /// <summary>
        /// Follows the Msvm_SettingsDefineState association from the VM (ManagedElement role) to
        /// its setting data (SettingData role). The result can hold snapshot setting data as well
        /// as the current configuration, and the caller disposes the collection.
        /// </summary>
        public static ManagementObjectCollection GetVirtualSystemSettingDataCollection(ManagementObject vm, EnumerationOptions options = null)
        {
            return vm.GetRelated(VirtualSystemSettingDataClassName, "Msvm_SettingsDefineState",
                null, null, "SettingData", "ManagedElement", false, options);
        }

        /// <summary>
        /// Returns the first instance of the given class in the virtualization scope, or null when
        /// the class has no instances. GetManagementService does the same lookup but throws
        /// instead.
        /// </summary>
        public static ManagementObject GetServiceObject(string className)
        {
            var scope = WMI.GetVirtualizationScope();
            using (var msvmService = new ManagementClass(scope, new ManagementPath(className), null))
            {
                foreach (ManagementObject managementObject in msvmService.GetInstances())
                {
                    return managementObject;
                }
            }

            return null;
        }

        public static ManagementObject GetVirtualSystemManagementService()
        {
            return GetServiceObject(VirtualSystemManagementServiceClassName);
        }

        /// <summary>
        /// Unlike GetServiceObject, the scope comes from the caller (usually the VM's own scope).
        /// An empty instance list throws InvalidOperationException from First rather than giving
        /// null.
        /// </summary>
        public static ManagementObject GetVirtualMachineSnapshotService(ManagementScope scope)
        {
            using (var msvmService = new ManagementClass(VirtualSystemSnapshotServiceClassName))
            {
                msvmService.Scope = scope;
                var firstObjectFromCollection = GetFirstObjectFromCollection(msvmService.GetInstances());
                return firstObjectFromCollection;
            }
        }

        private static ManagementObject GetFirstObjectFromCollection(ManagementObjectCollection collection)
        {
            return collection.Cast<ManagementObject>().First();
        }

        /// <summary>
        /// Any v2 VirtualSystemType other than the four listed strings gives false. Objects outside
        /// the v2 namespace are judged by comparing SettingType with
        /// SettingType.VirtualSystemSnapshot. A missing property value throws rather than giving
        /// false.
        /// </summary>
        private static bool IsSnapshot(ManagementObject mo)
        {
            // Uses VirtualSystemType to check if snapshot for Msvm_VirtualSystemSettingData:
            if (WMI.IsVirtualizationV2NamespaceObject(mo))
            {
                var snapshotTypesV2 = new[]
                {
                    "Microsoft:Hyper-V:Snapshot:Realized",
                    "Microsoft:Hyper-V:Snapshot:Missing",
                    "Microsoft:Hyper-V:Snapshot:Planned",
                    "Microsoft:Hyper-V:Snapshot:Recovery"
                };

                string vmType = mo.Properties["VirtualSystemType"].Value.ToString();
                return vmType == snapshotTypesV2[0]
                    || vmType == snapshotTypesV2[1]
                    || vmType == snapshotTypesV2[2]
                    || vmType == snapshotTypesV2[3];
            }

            return (SettingType)mo.Properties["SettingType"].Value == SettingType.VirtualSystemSnapshot;
        }

        /// <summary>
        /// Returns the first setting data that is not a snapshot, taken as the VM's current
        /// configuration, or null when every entry is a snapshot. When ignoreManagementExceptions
        /// is true, a ManagementException from the query or enumeration also gives null; other
        /// exceptions propagate.
        /// </summary>
        public static ManagementObject GetVirtualSystemSettingData(ManagementObject vm, bool ignoreManagementExceptions = false)
        {
            try
            {
                using (var managementObjs = GetVirtualSystemSettingDataCollection(vm, Options))
                {
                    return managementObjs.OfType<ManagementObject>().FirstOrDefault(mo => !IsSnapshot(mo));
                }
            }
            catch (ManagementException)
            {
                if (ignoreManagementExceptions)
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Returns true without calling WMI when EnabledState already matches. That check compares
        /// EnabledState with a RequestedState value by number, so it depends on both enums sharing
        /// codes for the states used. A Started return code counts as success, so the change may
        /// still be under way when this returns.
        /// </summary>
        private static bool RequestStateChange(ManagementObject vm, RequestedState state)
        {
            if ((ushort)vm["EnabledState"] == (ushort)state)
            {
                return true;
            }

            using (ManagementBaseObject inParams = vm.GetMethodParameters("RequestStateChange"))
            {
                // The ushort enum value is widened to int before being stored in the method
                // parameter.
                inParams["RequestedState"] = (int)(ushort)state;

                // Any return code other than Completed or Started gives false.
                var result = ManagementServiceBase.InvokeMethod(vm, "RequestStateChange", inParams);
                var returnCode = result.WmiReturnCode;
                return (uint)returnCode == (uint)WmiReturnCode.Completed || returnCode == WmiReturnCode.Started;
            }
        }

        /// <summary>
        /// Works through the VM's related Msvm_ShutdownComponent and returns false when no such
        /// component is related. Force is set, and Started counts as success just as in
        /// RequestStateChange.
        /// </summary>
        private static bool ShutdownVm(ManagementObject vm, string reason)
        {
            using (var managementObject = vm.GetRelated("Msvm_ShutdownComponent").OfType<ManagementObject>().FirstOrDefault())
            {
                if (managementObject == null)
                {
                    return false;
                }

                using (var inParams = managementObject.GetMethodParameters("InitiateShutdown"))
                {
                    inParams["Force"] = true;
                    inParams["Reason"] = reason;

                    var result = ManagementServiceBase.InvokeMethod(managementObject, "InitiateShutdown", inParams);
                    return (uint)result.WmiReturnCode == (uint)WmiReturnCode.Completed || result.WmiReturnCode == WmiReturnCode.Started;
                }
            }
        }

        /// <summary>
        /// A null scope falls back to WMI.GetVirtualizationScope. Each match is returned as a pair
        /// of the GUID parsed from Name and the ElementName text.
        /// </summary>
        public static IList<Tuple<Guid, string>> GetAllVm(ManagementScope scope)
        {
            if (scope == null)
            {
                scope = WMI.GetVirtualizationScope();
            }

            var result = new List<Tuple<Guid, string>>();
            // Keeps only instances with OnTimeInMilliseconds set; GetVm uses the same filter.
            ObjectQuery query = new ObjectQuery("SELECT Name, ElementName FROM Msvm_ComputerSystem WHERE OnTimeInMilliseconds != NULL");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            {
                using (ManagementObjectCollection coll = searcher.Get())
                {
                    foreach (var vmObj in coll)
                    {
                        var vmId = vmObj["Name"] as string;
                        var vmName = vmObj["ElementName"] as string;
                        if (vmId == null)
                        {
                            // A missing Name aborts the whole listing rather than skipping that
                            // entry.
                            throw new InvalidCastException("Can't cast VM Name to string");
                        }

                        // A Name that is not GUID text throws FormatException here, which also
                        // aborts the listing.
                        var trustedId = new Guid(vmId);
                        result.Add(new Tuple<Guid, string>(trustedId, vmName));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike GetVirtualSystemSettingData, takes the first related setting data without
        /// excluding snapshots. Throws instead of returning null when there is none.
        /// </summary>
        public static ManagementObject GetVirtualSystemSetting(ManagementObject vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException("vm");
            }

            using (var coll = GetVirtualSystemSettingDataCollection(vm))
            {
                foreach (ManagementObject obj in coll)
                {
                    return obj;
                }

                var vmId = vm["Name"] as string;
                if (vmId == null)
                {
                    throw new InvalidCastException("Can't cast VM Name to string");
                }

                var trustedId = new Guid(vmId);
                var vmName = vm["ElementName"] as string;
                // The message gives the VM as "name [guid]" together with the server of the VM's
                // scope.
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Can not get {0} instance for VM: {1} on server: {2}",
                    VirtualSystemSettingDataClassName, string.Format("{0} [{1}]", vmName, trustedId), vm.Scope.Path.Server));
            }
        }

        /// <summary>
        /// Returns a dictionary keyed by the int value of each request, holding the value text or
        /// null. A null or empty request array gives an empty dictionary before any VM setting
        /// lookup. An InvalidOperationException raised inside is only traced, so callers cannot
        /// tell a failure from missing data. Such exceptions come from missing setting data, null
        /// out parameters or a non-Completed return value. Other exception types propagate.
        /// </summary>
        public static Dictionary<int, string> GetSummaryInformation(ManagementObject vm, SummaryInformationRequest[] requestedInformation)
        {
            var result = new Dictionary<int, string>();

            using (var systemVirtMgmntService = GetVirtualSystemManagementService())
            {
                try
                {
                    if (requestedInformation == null || requestedInformation.Length == 0)
                    {
                        return result;
                    }

                    using (ManagementObject virtualSystemSetting = GetVirtualSystemSetting(vm))
                    using (ManagementBaseObject inParams = systemVirtMgmntService.GetMethodParameters("GetSummaryInformation"))
                    {
                        // The method takes an array of setting-data paths. A single path is sent,
                        // so one summary object is expected back.
                        var vmsIds = new string[1] { virtualSystemSetting.Path.Path };
                        inParams["SettingData"] = vmsIds;
                        inParams["RequestedInformation"] = requestedInformation;

                        using (var outParams = systemVirtMgmntService.InvokeMethod("GetSummaryInformation", inParams, null))
                        {

                            if (outParams == null)
                            {
                                throw new InvalidOperationException("GetSummaryInformation out parameters is null");
                            }

                            if ((uint)outParams["ReturnValue"] == (uint)WmiReturnCode.Completed)
                            {
                                var summaryInformations = (ManagementBaseObject[])outParams["SummaryInformation"];
                                foreach (var summaryInformation in summaryInformations)
                                {
                                    using (summaryInformation)
                                    {
                                        // Each requested item is read from each returned summary
                                        // object. A repeated request value, or a second summary
                                        // object, would call Dictionary.Add with an existing key
                                        // and throw ArgumentException, which the catch below does
                                        // not handle.
                                        foreach (var info in requestedInformation)
                                        {
                                            // Example: Heartbeat (104) is read from the summary
                                            // property named "Heartbeat".
                                            var infoName = Enum.GetName(typeof(SummaryInformationRequest), info);
                                            var infoValue = summaryInformation[infoName];
                                            result.Add((int)info, infoValue != null ? infoValue.ToString() : null);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                throw new InvalidOperationException(string.Format("Failed to retrieve virtual system summary information. Return value: {0}",
                                                                                  (uint)outParams["ReturnValue"]));
                            }
                        }
                    }
                }
                catch (InvalidOperationException e)
                {
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "GetSummaryInformation failed: {0}", e.Message));
                }
            }
            return result;
        }

        /// <summary>
        /// Single-item form: null when the item is absent or the call failed.
        /// </summary>
        public static string GetSummaryInformation(ManagementObject vm, SummaryInformationRequest info)
        {
            var result = GetSummaryInformation(vm, new[] { info });
            return !result.ContainsKey((int)info) ? null : result[(int)info];
        }

        /// <summary>
        /// The GUID is written into the WQL text in its default lowercase hyphenated form. Throws
        /// InvalidOperationException when no VM matches, so callers get either an object or an
        /// exception. The caller owns and disposes the returned object.
        /// </summary>
        public static ManagementObject GetVm(Guid id)
        {
            var query = new ObjectQuery(string.Format("SELECT * FROM Msvm_ComputerSystem WHERE OnTimeInMilliseconds != NULL AND Name = '{0}'", id));
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(WMI.GetVirtualizationScope(), query))
            {
                using (ManagementObjectCollection coll = searcher.Get())
                {
                    foreach (ManagementObject obj in coll)
                    {
                        return obj;
                    }

                    throw new InvalidOperationException(string.Format("Can't find VM with id: '{0}'", id));
                }
            }
        }

        /// <summary>
        /// Resolves the VM and disposes it after the request. The GetVm exception for an unknown id
        /// propagates.
        /// </summary>
        private static bool TryChangeStateVm(Guid id, RequestedState state)
        {
            using (var vm = GetVm(id))
            {
                return RequestStateChange(vm, state);
            }
        }

        /// <summary>
        /// Requests the Enabled state. It also returns true when the VM is already in that state.
        /// </summary>
        public bool StartVM(Guid id)
        {
            return TryChangeStateVm(id, RequestedState.Enabled);
        }

        /// <summary>
        /// Goes through the shutdown component rather than RequestStateChange, with Force set. The
        /// fixed text is sent as the Reason parameter.
        /// </summary>
        public bool ShutdownVM(Guid id)
        {
            using (var vm = GetVm(id))
            {
                return ShutdownVm(vm, "RebootManager of galtavex Cloud Security AV Service called shutdown vm!");
            }
        }

        /// <summary>
        /// Requests the Disabled state through RequestStateChange, unlike ShutdownVM, which uses
        /// the shutdown component.
        /// </summary>
        public bool StopVM(Guid id)
        {
            return TryChangeStateVm(id, RequestedState.Disabled);
        }

        /// <summary>
        /// GetVm throws for an unknown id, and that exception reaches the caller.
        /// </summary>
        public EnabledState GetVmEnabledState(Guid id)
        {
            using (var vm = GetVm(id))
            {
                if (vm == null)
                {
                    return EnabledState.Unknown;
                }
                return (EnabledState)vm["EnabledState"];
            }
        }

        /// <summary>
        /// Converts each raw status code to OperationalStatus, keeping the order. Any failure,
        /// including an unknown VM id, gives an empty array, which WaitForMergingDisks treats as
        /// not merging.
        /// </summary>
        public OperationalStatus[] GetVMOperationalState(Guid vmId)
        {
            try
            {
                using (var vm = GetVm(vmId))
                {
                    var state = (ushort[])vm["OperationalStatus"];
                    var result = new OperationalStatus[state.Length];
                    for (int i = 0; i < state.Length; i++)
                    {
                        result[i] = (OperationalStatus)state[i];
                    }
                    return result;
                }
            }
            catch (Exception)
            {
                return new OperationalStatus[0];
            }
        }

        /// <summary>
        /// Reads disk paths from the VM's current (non-snapshot) configuration. The property is
        /// chosen by host version through WMI.IsLocalHostAtLeastWin2012 (HostResource or
        /// Connection), and only the first entry of each array is taken. Each setting object is
        /// disposed after it is read.
        /// </summary>
        public IList<string> GetVirtualDisksPath(Guid id)
        {
            var paths = new List<string>();
            using (var vm = GetVm(id))
            using (var vmSettings = GetVirtualSystemSettingData(vm))
            {
                var vhdSettings = GetVhdSettingsFromVirtualMachineSettings(vmSettings);
                if (vhdSettings != null)
                {
                    foreach (var setting in vhdSettings)
                    {
                        using (setting)
                        {
                            paths.Add(((string[])setting[WMI.IsLocalHostAtLeastWin2012() ? "HostResource" : "Connection"])[0]);
                        }
                    }
                }
            }
            return paths;
        }

        /// <summary>
        /// Keeps only virtual hard disk settings. In the v2 schema that is resource type 31 with
        /// subtype "Microsoft:Hyper-V:Virtual Hard Disk"; otherwise it is type 21 with "Microsoft
        /// Virtual Hard Disk". The subtype is compared case-insensitively. The caller must dispose
        /// the matching objects.
        /// </summary>
        private static IEnumerable<ManagementObject> GetVhdSettingsFromVirtualMachineSettings(ManagementObject virtualMachineSettings)
        {
            var result = new List<ManagementObject>();

            bool isV2Namespace = WMI.IsVirtualizationV2NamespaceObject(virtualMachineSettings);

            using (var collection = virtualMachineSettings.GetRelated(isV2Namespace
                                                                          ? StorageAllocationSettingDataClassName
                                                                          : ResourceAllocationSettingDataClassName,
                                                                      VirtualSystemSettingDataComponentClassName))
            {
                foreach (ManagementObject related in collection)
                {
                    if ((ushort)related["ResourceType"] == (isV2Namespace ? 31 : 21) &&
                        String.Compare(related["ResourceSubType"].ToString(), isV2Namespace ? "Microsoft:Hyper-V:Virtual Hard Disk" : "Microsoft Virtual Hard Disk", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        result.Add(related);
                        continue;
                    }

                    // Related objects that do not match are released at once, since they are not
                    // returned.
                    related.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Delegates to an ImageManagementService created and disposed for this call only. The
        /// drive letter and read-only flags are passed through unchanged.
        /// </summary>
        public void AttachVirtualHardDisk(string path, bool assignDriveLetter = true, bool readOnly = false)
        {
            using (ImageManagementService imageManagementService = new ImageManagementService())
            {
                imageManagementService.AttachVirtualHardDisk(path, assignDriveLetter, readOnly);
            }
        }

        /// <summary>
        /// Same pattern as AttachVirtualHardDisk, with a short-lived ImageManagementService.
        /// </summary>
        public void DetachVirtualHardDisk(string path)
        {
            using (ImageManagementService imageManagementService = new ImageManagementService())
            {
                imageManagementService.DetachVirtualHardDisk(path);
            }
        }

        /// <summary>
        /// Returns the first instance matching the query; an empty result throws
        /// InvalidOperationException from First. The returned object stays usable after the
        /// collection is disposed.
        /// </summary>
        public static ManagementObject GetFirstWmiObject(string classname, string where = null)
        {
            using (var collection = GetWmiObjects(classname, where))
            {
                return collection.OfType<ManagementObject>().First();
            }
        }

        /// <summary>
        /// The where text is appended verbatim: ("Msvm_ResourcePool", "Primordial = True") gives
        /// "SELECT * FROM Msvm_ResourcePool WHERE Primordial = True". With a null where,
        /// string.Format ignores the unused argument. The searcher is disposed, but the returned
        /// collection belongs to the caller.
        /// </summary>
        public static ManagementObjectCollection GetWmiObjects(string classname, string where = null)
        {
            var query = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0}" + (@where != null ? " WHERE {1}" : string.Empty), classname, where);
            using (var searcher = new ManagementObjectSearcher(WMI.GetVirtualizationScope(), new ObjectQuery(query)))
            {
                return searcher.Get();
            }
        }

        /// <summary>
        /// Follows every association to Msvm_VirtualSystemSettingData, so snapshots are included;
        /// GetSnapshotById depends on that.
        /// </summary>
        private static ManagementObjectCollection GetVirtualSystemSettings(ManagementObject vm)
        {
            return vm.GetRelated(VirtualSystemSettingDataClassName);
        }

        /// <summary>
        /// Lists every setting data whose VirtualSystemIdentifier (newer hosts) or SystemName
        /// matches the VM GUID. The result includes entries with IsSnapshot false as well as
        /// snapshots. Each WMI object is disposed once its node is built.
        /// </summary>
        public IList<SnapshotNode> GetSnapshots(Guid vmId)
        {
            // The GUID text is upper-cased before it goes into the filter; the property name
            // depends on WMI.IsLocalHostAtLeastWin2012.
            var snapshots = GetWmiObjects(VirtualSystemSettingDataClassName,
                string.Format("{0}='{1}'", WMI.IsLocalHostAtLeastWin2012() ? "VirtualSystemIdentifier" : "SystemName", vmId.ToString().ToUpper()));

            var result = new List<SnapshotNode>();
            foreach (ManagementObject snapshot in snapshots)
            {
                using (snapshot)
                {
                    result.Add(GetSnapshotNode(snapshot));
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a plain node from one setting data, keeping CreationTime as the raw WMI string.
        /// </summary>
        private static SnapshotNode GetSnapshotNode(ManagementObject snapshotObject)
        {
            var snapshotNode = new SnapshotNode
                               {
                                   IsSnapshot = IsSnapshot(snapshotObject),
                                   Id = GetSnapshotId(snapshotObject),
                                   Name = (string)snapshotObject["ElementName"],
                                   CreationTime = (string)snapshotObject["CreationTime"]
                               };

            // When Parent holds a WMI path, that object is bound in the same scope only to read
            // its id, then disposed.
            var parent = (string)snapshotObject["Parent"];
            if (!String.IsNullOrEmpty(parent))
            {
                using (var volumeResourcePath = new ManagementObject(snapshotObject.Scope, new ManagementPath(parent), null))
                {
                    snapshotNode.ParentId = GetSnapshotId(volumeResourcePath);
                }
            }

            return snapshotNode;
        }

        /// <summary>
        /// Under the older schema the id comes from InstanceID through
        /// Snapshot.GetMicrosoftInstanceId. Under v2, ConfigurationID is parsed directly and must
        /// be GUID text, or Guid.Parse throws.
        /// </summary>
        private static Guid GetSnapshotId(ManagementObject snapshot)
        {
            if (!WMI.IsVirtualizationV2NamespaceObject(snapshot))
            {
                return Snapshot.GetMicrosoftInstanceId(snapshot["InstanceID"].ToString());
            }

            return Guid.Parse(snapshot["ConfigurationID"].ToString());
        }

        /// <summary>
        /// Matches an entry that IsSnapshot accepts and whose InstanceID equals the string that
        /// Snapshot.GetMicrosoftInstanceId builds from snapshotId. That is the Guid-to-string form
        /// of the helper used in GetSnapshotId. Throws HyperVException when nothing matches. The
        /// found object is wrapped in a Snapshot, which the caller disposes.
        /// </summary>
        internal static Snapshot GetSnapshotById(Guid snapshotId, ManagementObject vm)
        {
            using (var settings = GetVirtualSystemSettings(vm))
            {
                var snapshotInfo = settings.OfType<ManagementObject>().FirstOrDefault(mo => IsSnapshot(mo) && (string)mo.Properties["InstanceID"].Value == Snapshot.GetMicrosoftInstanceId(snapshotId));
                if (snapshotInfo == null)
                {
                    throw new HyperVException(string.Format("The provided snapshot with id '{0}' can't be found.", snapshotId));
                }

                return new Snapshot(snapshotInfo);
            }
        }

        /// <summary>
        /// Polls every 10 seconds while the status array has exactly two entries and the second is
        /// MergingDisks; any other shape ends the wait. It always sleeps before the first poll. The
        /// counter starts at 60 and drops after each sleep, and at 0 the loop breaks before
        /// polling. That allows at most 59 polls and about 600 seconds of sleep.
        /// </summary>
        public void WaitForMergingDisks(Guid vmId)
        {
            int waitMergingTimes = 60;
            bool isWaitingForMerging = false;
            OperationalStatus[] operationalStatus;
            do
            {
                Thread.Sleep(10 * 1000);
                waitMergingTimes--;
                if (waitMergingTimes == 0)
                {
                    break;
                }

                operationalStatus = GetVMOperationalState(vmId);
                // The start message is logged once, on the first poll that sees merging.
                if (!isWaitingForMerging && operationalStatus.Length == 2 && operationalStatus[1] == OperationalStatus.MergingDisks)
                {
                    Logger.WriteInfoFormat("VmId {0}: Wait for merging virtual disks ..", vmId);
                    isWaitingForMerging = true;
                }
            } while (operationalStatus.Length == 2 && operationalStatus[1] == OperationalStatus.MergingDisks);

            if (isWaitingForMerging)
            {
                // A counter above 0 means the loop ended because merging stopped; 0 means the time
                // limit was reached.
                Logger.WriteInfoFormat("VmId {0}: {1}", vmId, waitMergingTimes > 0 ? "Merging succesfully finished" : "Merging was not finished");
            }
        }

        /// <summary>
        /// Resolves both objects and removes only that snapshot, not its subtree.
        /// </summary>
        public void RemoveVirtualSystemSnapshot(Guid vmId, Guid snapshotId)
        {
            Logger.WriteDebugFormat("RemoveVirtualSystemSnapshot VM: '{0}' SnapshotId: '{1}'", vmId, snapshotId);

            using (var vm = GetVm(vmId))
            using (var snapshot = GetSnapshotById(snapshotId, vm))
            {
                RemoveVirtualSystemSnapshot(vm, snapshot);
            }
        }

        /// <summary>
        /// Under v2 the snapshot goes to the snapshot service through DestroySnapshot or
        /// DestroySnapshotTree. The older schema calls the RemoveVirtualSystemSnapshot methods on
        /// the management service. The return code is not examined here.
        /// </summary>
        private static void RemoveVirtualSystemSnapshot(ManagementObject vm, Snapshot targetSnapshot, bool removeSnapshotTree = false)
        {
            bool isV2Namespace = WMI.IsVirtualizationV2NamespaceObject(vm);

            if (isV2Namespace)
            {
                var methodName = removeSnapshotTree ? "DestroySnapshotTree" : "DestroySnapshot";
                using (var snapshotService = GetVirtualMachineSnapshotService(vm.Scope))
                using (var inParams = snapshotService.GetMethodParameters(methodName))
                {
                    // The two v2 methods name the snapshot parameter differently, so the key
                    // follows the chosen method.
                    inParams[removeSnapshotTree ? "SnapshotSettingData" : "AffectedSnapshot"] = targetSnapshot.GetManagementObject();
                    ManagementServiceBase.InvokeMethod(snapshotService, methodName, inParams);
                }
            }
            else
            {
                var methodName = removeSnapshotTree ? "RemoveVirtualSystemSnapshotTree" : "RemoveVirtualSystemSnapshot";
                using (var systemManagementService = GetVirtualSystemManagementService())
                using (var inParams = systemManagementService.GetMethodParameters(methodName))
                {
                    inParams["SnapshotSettingData"] = targetSnapshot.GetManagementObject();

                    ManagementServiceBase.InvokeMethod(systemManagementService, methodName, inParams);
                }
            }
        }

        /// <summary>
        /// Returns the id of the created snapshot. Only a Completed return code is accepted; any
        /// other code, including Started, throws.
        /// </summary>
        public Guid CreateVirtualSystemSnapshot(Guid vmId)
        {
            using (var vm = GetVm(vmId))
            {
                bool isV2Namespace = WMI.IsVirtualizationV2NamespaceObject(vm);
                string methodName = isV2Namespace ? "CreateSnapshot" : "CreateVirtualSystemSnapshot";
                using (ManagementObject service = isV2Namespace ? GetVirtualMachineSnapshotService(vm.Scope) : GetVirtualSystemManagementService())
                {
                    if (service != null)
                    {
                        using (var inParams = service.GetMethodParameters(methodName))
                        {
                            if (isV2Namespace)
                            {
                                inParams["AffectedSystem"] = vm;
                                // v2 passes an empty SnapshotSettings string together with
                                // SnapshotType 2.
                                inParams["SnapshotSettings"] = "";
                                inParams["SnapshotType"] = 2;
                            }
                            else
                            {
                                inParams["SourceSystem"] = vm;
                            }

                            InvokeResult result = ManagementServiceBase.InvokeMethod(service, methodName, inParams);

                            if ((uint)result.WmiReturnCode == (uint)WmiReturnCode.Completed)
                            {
                                if (isV2Namespace)
                                {
                                    // v2 does not read the new snapshot from the out parameters.
                                    // It lists the VM's setting data again and takes the entry
                                    // with the greatest CreationTime string. CIM datetime text
                                    // starts with the year, month, day and time fields, so string
                                    // order follows time when the offsets are equal.
                                    var newSnapshot = GetSnapshots(vmId).OrderByDescending(s => s.CreationTime).First();
                                    return newSnapshot.Id;
                                }

                                // Under the older schema, the out parameter named Job is bound as
                                // an object, and its first related setting data supplies the
                                // InstanceId that is converted to the GUID.
                                using (var managementObject = new ManagementObject(vm.Scope, new ManagementPath(result.OutParameters["Job"].Value.ToString()), null))
                                using (var coll = GetVirtualSystemSettings(managementObject))
                                using (var mo = coll.OfType<ManagementObject>().First())
                                {
                                    return Snapshot.GetMicrosoftInstanceId(mo["InstanceId"].ToString());
                                }
                            }

                            throw new Exception(string.Format("Snapshot creation failed. WMI return code: {0}", result.WmiReturnCode));
                        }
                    }
                }

                // Reached when the chosen service is null, which GetVirtualSystemManagementService
                // can return.
                throw new InvalidOperationException("Snapshot service not found");
            }
        }

        /// <summary>
        /// The name changes only on the local object held by the Snapshot wrapper. It takes effect
        /// when ModifyVirtualSystem sends the whole settings object back.
        /// </summary>
        public void RenameSnapshot(Guid vmId, Guid snapshotId, string newName)
        {
            using (var vm = GetVm(vmId))
            using (var targetSnapshot = GetSnapshotById(snapshotId, vm))
            {
                var managementObject = targetSnapshot.GetManagementObject();
                managementObject["ElementName"] = newName;
                ModifyVirtualSystem(vm, managementObject);
            }
        }

        /// <summary>
        /// The settings are sent as embedded CIM-DTD 2.0 text. v2 identifies the target from the
        /// settings alone, while the older schema also needs the ComputerSystem. The result is not
        /// examined here.
        /// </summary>
        public void ModifyVirtualSystem(ManagementObject vm, ManagementObject settings)
        {
            bool isV2Namespace = WMI.IsVirtualizationV2NamespaceObject(vm);
            var methodName = isV2Namespace ? "ModifySystemSettings" : "ModifyVirtualSystem";

            using (var vmms = GetVirtualSystemManagementService())
            using (var inParams = vmms.GetMethodParameters(methodName))
            {
                if (!isV2Namespace)
                {
                    inParams["ComputerSystem"] = vm;
                }

                inParams[isV2Namespace ? "SystemSettings" : "SystemSettingData"] = settings.GetText(TextFormat.CimDtd20);

                ManagementServiceBase.InvokeMethod(vmms, methodName, inParams);
            }
        }

        /// <summary>
        /// Finds the snapshot by InstanceID through GetFirstWmiObject, which throws when none
        /// matches. Paths come from HostResource or Connection, chosen per object. Settings whose
        /// array is null or empty are skipped, and the first entry of each array is used.
        /// </summary>
        public List<string> GetSnapshotDrivesPaths(Guid vmId, Guid snapshotId)
        {
            using (var targetSnapshotObject = GetSnapshotObject(snapshotId))
            {
                var vhdSettings = GetVhdSettingsFromVirtualMachineSettings(targetSnapshotObject).ToList();
                var paths = vhdSettings
                            .Select(mo => (string[])mo.Properties[GetConnectionProperty(WMI.IsVirtualizationV2NamespaceObject(mo))].Value)
                            .Where(connections => connections != null && connections.Length > 0)
                            .Select(connections => connections[0]).ToList();

                // Disposal comes after the ToList above, which has already read every path.
                // Disposing first would break the lazy Select.
                vhdSettings.ForEach(d => d.Dispose());

                return paths;
            }
        }

        /// <summary>
        /// v2 keeps disk and media paths in HostResource, the older schema in Connection.
        /// </summary>
        private static string GetConnectionProperty(bool isV2Namespace)
        {
            if (!isV2Namespace)
            {
                return "Connection";
            }

            return "HostResource";
        }

        private static ManagementObject GetSnapshotObject(Guid snapshotId)
        {
            return GetFirstWmiObject(VirtualSystemSettingDataClassName, string.Format("InstanceID='{0}'", Snapshot.GetMicrosoftInstanceId(snapshotId)));
        }

        /// <summary>
        /// Tries IDE controllers first and SCSI only when that attempt gives false. An exception in
        /// an attempt also counts as false.
        /// </summary>
        public static bool ConnectDvdDisk(Guid vmId, DvdDriveInfo dvdDriveInfo)
        {
            return ConnectDvdDisk(vmId, dvdDriveInfo, ControllerType.IDE) || ConnectDvdDisk(vmId, dvdDriveInfo, ControllerType.SCSI);
        }

        /// <summary>
        /// With ControllerAddress below 0, the first controller holding a drive is used. Its first
        /// drive is emptied, and a default DVD resource pointing at that drive and carrying the
        /// connection path is added. Otherwise, or when no controller has a drive, the controller
        /// with the given address (or the first one) is tried the same way. Returns false on any
        /// exception or when no drive is found.
        /// </summary>
        private static bool ConnectDvdDisk(Guid vmId, DvdDriveInfo dvdDriveInfo, ControllerType controllerType)
        {
            try
            {
                using (var vm = GetVm(vmId))
                using (var virtualSystemSettingData = GetVirtualSystemSettingData(vm))
                using (var vmResources = new VirtualSystemManagementResources(virtualSystemSettingData, ResourceAllocationSettingDataClassName))
                {
                    var isV2Namespace = WMI.IsVirtualizationV2NamespaceObject(vm);
                    var controllers = GetControllers(vmResources, controllerType, dvdDriveInfo.ControllerAddress);

                    if (dvdDriveInfo.ControllerAddress < 0)
                    {
                        foreach (var controller in controllers)
                        {
                            using (controller)
                            {
                                var dvdDrives = GetDvdDrives(controller, vmResources, dvdDriveInfo.DriveAddress);
                                if (!dvdDrives.Any())
                                {
                                    continue;
                                }

                                foreach (var dvdDrive in dvdDrives)
                                {
                                    using (dvdDrive)
                                    {
                                        // The drive's current media is removed first so that the
                                        // new media replaces it. A drive with no media simply has
                                        // nothing to remove.
                                        EjectDvd(vm, vmResources, dvdDrive);

                                        var dvd = GetDefaultDvd(isV2Namespace);
                                        using (dvd)
                                        {
                                            // The new media's Parent is the drive object, and the
                                            // connection array holds the single requested path.
                                            dvd["Parent"] = dvdDrive;
                                            dvd[GetConnectionProperty(isV2Namespace)] = new[] { dvdDriveInfo.Connection };

                                            // Success means AddVirtualSystemResources saw
                                            // Completed and returned the new resource paths. The
                                            // return exits after the first drive.
                                            return AddVirtualSystemResources(vm, new[] { dvd.GetText(TextFormat.WmiDtd20) }) != null;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // GetControllers has already filtered by address when it is 0 or more, so both
                    // branches pick the first remaining controller.
                    var controllerWithAddress = dvdDriveInfo.ControllerAddress >= 0
                                                    ? controllers.FirstOrDefault(mo => Convert.ToInt32(mo["Address"]) == dvdDriveInfo.ControllerAddress)
                                                    : controllers.FirstOrDefault();

                    if (controllerWithAddress == null)
                    {
                        return false;
                    }

                    using (controllerWithAddress)
                    {
                        var dvdDrives = GetDvdDrives(controllerWithAddress, vmResources, dvdDriveInfo.DriveAddress);
                        foreach (var dvdDrive in dvdDrives)
                        {
                            using (dvdDrive)
                            {
                                EjectDvd(vm, vmResources, dvdDrive);

                                var dvd = GetDefaultDvd(isV2Namespace);
                                using (dvd)
                                {
                                    dvd["Parent"] = dvdDrive;
                                    dvd[GetConnectionProperty(isV2Namespace)] = new[] { dvdDriveInfo.Connection };

                                    return AddVirtualSystemResources(vm, new[] { dvd.GetText(TextFormat.WmiDtd20) }) != null;
                                }
                            }
                        }
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// IDE maps to IDEController, and every other type maps to ParallelSCSIHBA. Address is
        /// converted with Convert.ToInt32, which throws on non-numeric text. A negative address
        /// keeps all controllers.
        /// </summary>
        public static IList<ManagementObject> GetControllers(VirtualSystemManagementResources vmResources, ControllerType controllerType, int controllerAddress = -1)
        {
            var controllers = vmResources.GetResources(controllerType == ControllerType.IDE ? ResourceType.IDEController : ResourceType.ParallelSCSIHBA).ToList();

            if (controllerAddress >= 0)
            {
                return controllers.Where(mo => Convert.ToInt32(mo["Address"]) == controllerAddress).ToList();
            }

            return controllers;
        }

        /// <summary>
        /// Tries IDE, then SCSI, and stops at the first success. Unlike ConnectDvdDisk, exceptions
        /// are not caught here.
        /// </summary>
        public static bool EjectDvd(Guid vmId, DvdDriveInfo dvdDriveInfo)
        {
            return EjectDvd(vmId, dvdDriveInfo, ControllerType.IDE) || EjectDvd(vmId, dvdDriveInfo, ControllerType.SCSI);
        }

        /// <summary>
        /// Gives false when a specific controller address matches nothing. Controllers with no
        /// drive at a specific drive address are skipped. Returns true at the first drive whose
        /// media is removed under the connection rule of the overload below.
        /// </summary>
        private static bool EjectDvd(Guid vmId, DvdDriveInfo dvdDriveInfo, ControllerType controllerType)
        {
            using (var vm = GetVm(vmId))
            using (var virtualSystemSettingData = GetVirtualSystemSettingData(vm))
            using (var vmResources = new VirtualSystemManagementResources(virtualSystemSettingData, ResourceAllocationSettingDataClassName))
            {
                var controllers = GetControllers(vmResources, controllerType, dvdDriveInfo.ControllerAddress);
                if (dvdDriveInfo.ControllerAddress >= 0
                    && !controllers.Any())
                {
                    return false;
                }

                foreach (var controller in controllers)
                {
                    using (controller)
                    {
                        var dvdDrives = GetDvdDrives(controller, vmResources, dvdDriveInfo.DriveAddress);
                        if (dvdDriveInfo.DriveAddress >= 0
                            && !dvdDrives.Any())
                        {
                            continue;
                        }

                        foreach (var dvdDrive in dvdDrives)
                        {
                            using (dvdDrive)
                            {
                                if (EjectDvd(vm, vmResources, dvdDrive, dvdDriveInfo.Connection))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// v2 reads the default settings of the primordial CD/DVD disk resource pool. The older
        /// schema takes the Default-suffixed allocation settings for StorageExtent with the virtual
        /// CD/DVD subtype. Either way the caller gets a fresh template to fill and dispose.
        /// </summary>
        internal static ManagementObject GetDefaultDvd(bool isV2Namespace)
        {
            if (isV2Namespace)
            {
                var storageResourcePool = GetFirstWmiObject(ResourcePoolClassName,
                    string.Format("ResourceSubType = '{0}' and Primordial = True",
                    "Microsoft:Hyper-V:Virtual CD/DVD Disk"));

                return GetDefaultObjectFromResourcePool(storageResourcePool);
            }

            return GetDefaultResource(ResourceType.StorageExtent, "Microsoft Virtual CD/DVD Disk", ResourceAllocationSettingDataClassName);
        }

        /// <summary>
        /// Walks from the pool through Msvm_ElementCapabilities to its first capabilities object,
        /// then through its Msvm_SettingsDefineCapabilities links. It takes the first link whose
        /// ValueRole is 0 and binds the object named by that link's PartComponent. Throws when the
        /// pool has no capabilities or no link has ValueRole 0.
        /// </summary>
        internal static ManagementObject GetDefaultObjectFromResourcePool(ManagementObject resourcePool)
        {
            ManagementObject defaultVmSetting = null;
            using (var caps = resourcePool.GetRelated(AllocationCapabilitiesClassName, "Msvm_ElementCapabilities"))
            using (var capability = caps.OfType<ManagementObject>().First())
            {
                foreach (ManagementObject definedTypes in capability.GetRelationships(SettingsDefineCapabilitiesClassName))
                {
                    if ((ushort)definedTypes["ValueRole"] != 0)
                    {
                        // Skipped links are disposed here, since only the chosen one is kept.
                        definedTypes.Dispose();
                        continue;
                    }

                    defaultVmSetting = definedTypes;
                    break;
                }
            }

            if (defaultVmSetting == null)
            {
                throw new ManagementException("Unable to find the default settings!");
            }

            var resourcePoolSettingPath = (string)defaultVmSetting["PartComponent"];
            defaultVmSetting.Dispose();

            var objectResourcePool = new ManagementObject(resourcePool.Scope, new ManagementPath(resourcePoolSettingPath), null) { Scope = resourcePool.Scope };
            // Get loads the properties now, so a bad path fails here rather than at first use.
            objectResourcePool.Get();

            return objectResourcePool;
        }

        /// <summary>
        /// Finds the capabilities object for the type and subtype and walks to its settings in the
        /// PartComponent role. Returns a clone of the first setting whose InstanceID ends with
        /// "Default". The clone is needed because the enumerated object is disposed by its using
        /// block. Throws when no capabilities object or no default setting is found.
        /// </summary>
        internal static ManagementObject GetDefaultResource(ResourceType resourceType, string resourceSubType, string resourseClassName = "Msvm_ResourceAllocationSettingData")
        {
            using (var caps = GetFirstWmiObject(AllocationCapabilitiesClassName,
                                                string.Format(CultureInfo.InvariantCulture, "ResourceType = {0}  and ResourceSubType = '{1}'",
                                                              (ushort)resourceType, resourceSubType)))
            {
                using (var settings = caps.GetRelated(resourseClassName,
                    SettingsDefineCapabilitiesClassName,
                    null,
                    null,
                    "PartComponent",
                    "GroupComponent",
                    false,
                    Options))
                {
                    foreach (ManagementObject setting in settings.OfType<ManagementObject>())
                    {
                        using (setting)
                        {
                            if (setting["InstanceID"] != null && setting["InstanceID"].ToString().EndsWith("Default"))
                            {
                                var result = setting.Clone() as ManagementObject;
                                return result;
                            }
                        }
                    }
                }
            }

            throw new InvalidOperationException("Default resource is not found");
        }

        /// <summary>
        /// IDE-only form of GetControllers, with the same address filter.
        /// </summary>
        private static IList<ManagementObject> GetIdeControllers(VirtualSystemManagementResources vmResources, int ideControllerAddress = -1)
        {
            var controllers = vmResources.GetResources(ResourceType.IDEController).ToList();
            if (ideControllerAddress >= 0)
            {
                return controllers.Where(mo => Convert.ToInt32(mo["Address"]) == ideControllerAddress).ToList();
            }
            return controllers;
        }

        /// <summary>
        /// A negative address returns every DVD drive on the controller. Otherwise only the first
        /// drive whose AddressOnParent (v2) or Address equals the given address is returned. With
        /// drives at 0 and 1, address 1 gives the drive at 1, while address 2 gives an empty list
        /// because the null from FirstOrDefault is filtered out.
        /// </summary>
        private static IList<ManagementObject> GetDvdDrives(ManagementObject controller, VirtualSystemManagementResources vmResources, int dvdDriveAddress = -1)
        {
            var dvDrives = vmResources.GetResources(ResourceType.DVDdrive, controller).ToList();
            var result = (dvdDriveAddress < 0 ? vmResources.GetResources(ResourceType.DVDdrive, controller) : new[] { dvDrives.FirstOrDefault(mo => Convert.ToInt32(mo[WMI.IsVirtualizationV2NamespaceObject(mo) ? "AddressOnParent" : "Address"]) == dvdDriveAddress) })
                             .Where(dvd => null != dvd).ToList();
            return result;
        }

        /// <summary>
        /// GetStorageResource supplies the media inserted in the drive; a drive without media gives
        /// false.
        /// </summary>
        private static bool EjectDvd(ManagementObject vm, VirtualSystemManagementResources vmResources, ManagementObject dvd, string dvdConnection = null)
        {
            using (var virtualDisk = vmResources.GetStorageResource(dvd))
            {
                if (virtualDisk == null)
                {
                    return false;
                }

                // Without a requested connection, any media is removed. With one, media is removed
                // only on a case-insensitive path match. True is returned only when media was
                // removed.
                if (string.IsNullOrEmpty(dvdConnection) ||
                    String.Compare(GetConnection(virtualDisk), dvdConnection, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The media resource is removed by its WMI path. The result of the removal is
                    // not checked, so true means a removal was requested.
                    RemoveVirtualSystemResources(vm, new[] { virtualDisk.Path.Path });
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the first path in the media's connection property, or null for null media or a
        /// missing or empty array.
        /// </summary>
        private static string GetConnection(ManagementObject virtualDisk)
        {
            if (virtualDisk == null)
            {
                return null;
            }

            var isV2Namespace = WMI.IsVirtualizationV2NamespaceObject(virtualDisk);

            var connections = virtualDisk[GetConnectionProperty(isV2Namespace)] as string[];
            if (connections == null || !connections.Any())
            {
                return null;
            }

            return connections[0];
        }

        /// <summary>
        /// Reports every DVD drive on IDE and SCSI controllers and skips null controllers and
        /// drives. An address becomes -1 when its property is missing (or empty, for the
        /// controller). Connection stays null when the drive has no media.
        /// </summary>
        public IList<DvdDriveInfo> GetVmDvdDrives(Guid vmId)
        {
            var result = new List<DvdDriveInfo>();

            using (var vm = GetVm(vmId))
            using (var virtualSystemSettingData = GetVirtualSystemSettingData(vm))
            using (var vmResources = new VirtualSystemManagementResources(virtualSystemSettingData, ResourceAllocationSettingDataClassName))
            {
                var isV2Namespace = WMI.IsVirtualizationV2NamespaceObject(virtualSystemSettingData);
                // IDE controllers come first, so IDE drives are listed before SCSI ones.
                var controllers = GetIdeControllers(vmResources).Concat(GetControllers(vmResources, ControllerType.SCSI));
                foreach (var controller in controllers)
                {
                    if (controller == null)
                    {
                        continue;
                    }

                    var dvdDrives = vmResources.GetResources(ResourceType.DVDdrive, controller).ToList();
                    foreach (var dvdDrive in dvdDrives)
                    {
                        if (dvdDrive == null)
                        {
                            continue;
                        }

                        var addressFromSettings = controller["Address"];
                        var addressFromSettingsOnParent = dvdDrive[isV2Namespace ? "AddressOnParent" : "Address"];

                        var info = new DvdDriveInfo
                                   {
                                       ControllerAddress = !string.IsNullOrEmpty(addressFromSettings?.ToString()) ? Convert.ToInt32(addressFromSettings.ToString()) : -1,
                                       DriveAddress = addressFromSettingsOnParent != null ? Convert.ToInt32(addressFromSettingsOnParent.ToString()) : -1
                                   };

                        using (var virtualDisk = vmResources.GetStorageResource(dvdDrive))
                        {
                            if (virtualDisk != null)
                            {
                                info.Connection = GetConnection(virtualDisk);
                            }
                        }

                        result.Add(info);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same lookup as GetServiceObject, but throws InvalidOperationException instead of
        /// returning null.
        /// </summary>
        public static ManagementObject GetManagementService(string className)
        {
            var scope = WMI.GetVirtualizationScope();
            using (var msvmService = new ManagementClass(scope, new ManagementPath(className), null))
            {
                foreach (ManagementObject managementObject in msvmService.GetInstances())
                {
                    return managementObject;
                }
            }

            throw new InvalidOperationException(string.Format("Managment service: '{0}' not found", className));
        }

        /// <summary>
        /// Adds embedded resource texts to the VM. v2 targets the current non-snapshot
        /// configuration by path, while the older schema targets the VM itself. Returns the new
        /// resource paths on a Completed code and null on any other code. The parameters are built
        /// from one service instance and the call goes to a second instance of the same class.
        /// </summary>
        public static string[] AddVirtualSystemResources(ManagementObject vm, string[] resources)
        {
            bool isV2Namespace = WMI.IsVirtualizationV2NamespaceObject(vm);
            var methodName = isV2Namespace ? "AddResourceSettings" : "AddVirtualSystemResources";

            using (var systemManagementService = GetManagementService(VirtualSystemManagementServiceClassName))
            using (ManagementBaseObject inParams = systemManagementService.GetMethodParameters(methodName))
            using (var virtualSystemSetting = isV2Namespace ? GetVirtualSystemSettingData(vm) : null)
            {
                if (isV2Namespace)
                {
                    inParams["AffectedConfiguration"] = virtualSystemSetting.Path.Path;
                }
                else
                {
                    inParams["TargetSystem"] = vm;
                }

                inParams[isV2Namespace ? "ResourceSettings" : "ResourceSettingData"] = resources;

                using (var systemVirtMgmntService = GetVirtualSystemManagementService())
                {
                    var result = ManagementServiceBase.InvokeMethod(systemVirtMgmntService, methodName, inParams);

                    if ((uint)result.WmiReturnCode == (uint)WmiReturnCode.Completed)
                    {
                        return (string[])result.OutParameters[isV2Namespace ? "ResultingResourceSettings" : "NewResources"].Value;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The resources are WMI paths of existing settings. v2 needs only the paths, while the
        /// older schema also names the VM. Only Completed gives true, so a Started job reports
        /// false.
        /// </summary>
        public static bool RemoveVirtualSystemResources(ManagementObject vm, string[] resources)
        {
            bool isV2Namespace = WMI.IsVirtualizationV2NamespaceObject(vm);
            var methodName = isV2Namespace ? "RemoveResourceSettings" : "RemoveVirtualSystemResources";

            using (var systemManagementService = GetManagementService(VirtualSystemManagementServiceClassName))
            using (ManagementBaseObject inParams = systemManagementService.GetMethodParameters(methodName))
            {
                if (!isV2Namespace)
                {
                    inParams["TargetSystem"] = vm;
                }

                inParams[isV2Namespace ? "ResourceSettings" : "ResourceSettingData"] = resources;

                using (var systemVirtMgmntService = GetVirtualSystemManagementService())
                {
                    var result = ManagementServiceBase.InvokeMethod(systemVirtMgmntService, methodName, inParams);

                    return result.WmiReturnCode == WmiReturnCode.Completed;
                }
            }
        }
    }
}
