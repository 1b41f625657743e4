using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;
using LorreTro.WMI.Exceptions;
using log4net;
using Job = LorreTro.WMI.Job;
using System.Globalization;
using System.IO;
using System.Net.Sockets;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Each instance works against the one service object resolved from the scope at construction.
    /// Instance methods branch on IsV2 for method and parameter names, while several static helpers
    /// work directly on the VM, switch port or service object passed to them and need no instance.
    /// </summary>
    public class VirtualSystemManagementService : ManagementServiceBase
    {
        /// <summary>
        /// Name of the property on the KVP exchange settings whose string array
        /// GetHostOnlyItemsAsync hands to KvpItemsClass.KvpXmlParse.
        /// </summary>
        private const string HostOnlyItemsPropertyName = "HostOnlyItems";
        /// <summary>
        /// Key looked up in the parsed host-only items by IsClustered; its value must parse with
        /// Boolean.Parse.
        /// </summary>
        private const string VirtualMachineIsClusteredPropertyName = "VirtualMachineIsClustered";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Used only by ExportVmAsync and by the final V1 import call; the V2 import steps are not
        /// given this timeout.
        /// </summary>
        private static readonly System.TimeSpan ImportExportTimeout = TimeSpan.FromHours(2);
        /// <summary>
        /// Returned by GetVmVersion when a settings object lacks a Version property or holds an
        /// empty value. It also makes such definitions count in GetSupportedVmVersions, because its
        /// major part is above zero.
        /// </summary>
        private static readonly System.Version DefaultVersion = new System.Version("3.0");

        /// <summary>
        /// Null until GetSupportedVmVersions first runs; from then on it holds that list for the
        /// life of the instance, including when the list is empty.
        /// </summary>
        private IReadOnlyList<Tuple<string, System.Version>> _supportedVmVersions;

        /// <summary>
        /// The service object is looked up once here. Every call that uses
        /// ManagementServiceInstance afterwards invokes on that same object, so a new instance is
        /// needed to pick up a different scope.
        /// </summary>
        public VirtualSystemManagementService(ManagementScope scope) : base(VirtCommonHelper.GetServiceObject(scope, "Msvm_VirtualSystemManagementService"))
        {
        }

        /// <summary>
        /// Rejects a null or empty path with ArgumentException. Any other string goes to
        /// CreateManagementObject unchecked, and the caller owns and disposes the result.
        /// </summary>
        private ManagementObject GetVm(string moPath)
        {
            if(string.IsNullOrEmpty(moPath)) throw new ArgumentException("Management object path of VM is invalid");
            return CreateManagementObject(moPath);
        }

        /// <summary>
        /// Returns null when the service gives back no summary array, and an empty list when the
        /// array is empty. The WMI objects are disposed even if building a summary throws.
        /// </summary>
        public async Task<IList<VmSummaryInformation>> GetVmSummaryInformationAsync(string[] vmSettings, uint[] requested, CancellationToken ct = new CancellationToken(), System.TimeSpan timeout = default(System.TimeSpan))
        {
            // The settings paths and requested-information codes are passed through unchanged;
            // what each code asks for is left to the host.
            using(var inParams = ManagementServiceInstance.RetryGetMethodParameters("GetSummaryInformation"))
            {
                inParams["SettingData"] = vmSettings;
                inParams["RequestedInformation"] = requested;
                // The timeout and cancellation token are forwarded as given; the call's own return
                // code is not examined, only whether out parameters came back.
                var result = await InvokeMethodAsync("GetSummaryInformation", inParams, timeout, ct: ct).ConfigureAwait(false);

                // The null-conditional chain turns a missing result or missing out-parameters into
                // null. A present value must be a ManagementBaseObject array for the cast to
                // succeed.
                var summaryInformation = (ManagementBaseObject[])result?.OutParameters?["SummaryInformation"].Value;
                if(summaryInformation != null)
                {
                    var vmSummaryInformation = new List<VmSummaryInformation>();
                    try
                    {
                        // Summaries are wrapped in the order the host returned them. The finally
                        // disposes the source objects right after this loop, so whatever
                        // VmSummaryInformation needs has to be read in its constructor.
                        foreach(var sumInfo in summaryInformation) vmSummaryInformation.Add(new VmSummaryInformation(sumInfo));
                    }
                    finally
                    {
                        summaryInformation.DisposeMembers();
                    }
                    return vmSummaryInformation;
                }
                Log.Debug($"Invalid summary information retrieved from '{Scope.GetScopeInfo()}'");
                return null;
            }
        }

        /// <summary>
        /// Each property calls the helper on every read; none of the values is stored in this
        /// class. Default, Minimum and Maximum choose which memory definition's VirtualQuantity
        /// comes back.
        /// </summary>
        public ulong SuggestedMaximumRamSetting => VirtCommonHelper.GetRasdDefinitionVirtualQuantity(Scope, "Msvm_MemorySettingData", VirtCommonHelper.MemoryGuid, DefinitionSetting.Default);
        public ulong MinimumRamSetting => VirtCommonHelper.GetRasdDefinitionVirtualQuantity(Scope, "Msvm_MemorySettingData", VirtCommonHelper.MemoryGuid, DefinitionSetting.Minimum);
        public ulong MaximumRamSetting => VirtCommonHelper.GetRasdDefinitionVirtualQuantity(Scope, "Msvm_MemorySettingData", VirtCommonHelper.MemoryGuid, DefinitionSetting.Maximum);

        /// <summary>
        /// The same three reads for processors, using the processor settings class and id.
        /// </summary>
        public ulong SuggestedMaximumProcessorSetting => VirtCommonHelper.GetRasdDefinitionVirtualQuantity(Scope, "Msvm_ProcessorSettingData", VirtCommonHelper.ProcesorGuid, DefinitionSetting.Default);
        public ulong MinimumProcessorSetting => VirtCommonHelper.GetRasdDefinitionVirtualQuantity(Scope, "Msvm_ProcessorSettingData", VirtCommonHelper.ProcesorGuid, DefinitionSetting.Minimum);
        public ulong MaximumProcessorSetting => VirtCommonHelper.GetRasdDefinitionVirtualQuantity(Scope, "Msvm_ProcessorSettingData", VirtCommonHelper.ProcesorGuid, DefinitionSetting.Maximum);

        /// <summary>
        /// The VM is found by id in this scope. Every setting returned by GetVmAndSnapshotSettings
        /// becomes a node, and IsSnapshot marks which ones are checkpoints of the subtype chosen
        /// below.
        /// </summary>
        public IList<SnapshotNode> GetSnapshots(Guid vmId)
        {
            using(var vmAndSetings = VirtCommonHelper.GetVmById(Scope, vmId, "Msvm_ComputerSystem"))
            using(var snapshotSettings = VirtCommonHelper.GetVmAndSnapshotSettings(vmAndSetings))
            {
                // Checkpoints of a planned VM carry the planned subtype, so the subtype must match
                // the VM's state or no setting would count as a checkpoint.
                string snapshotType = VirtCommonHelper.VmIsPlanned(vmAndSetings) ? 
                                            "Microsoft:Hyper-V:Snapshot:Planned" : 
                                            "Microsoft:Hyper-V:Snapshot:Realized";
                // ToList runs inside the using blocks, so each GetSnapshotNode call reads its
                // setting before the collection and the VM object are disposed.
                return snapshotSettings.Select(s => GetSnapshotNode(s, snapshotType)).ToList();
            }
        }

        /// <summary>
        /// V1 stores Notes as one string, and V2 as a string array of which only the first element
        /// is returned. An absent property gives null, and so does an empty V2 array, through
        /// FirstOrDefault.
        /// </summary>
        public static string GetNotes(ManagementBaseObject managementObject, bool isV2)
        {
            if(!managementObject.ContainProperty("Notes")) return null;
            if(!isV2) return managementObject.TryGetPropertyValue<string>("Notes");
            var result = managementObject.TryGetPropertyValue<string[]>("Notes");
            return result?.FirstOrDefault();
        }

        /// <summary>
        /// Sets the notes of a VM's (or checkpoint's) settings as GetNotes reads them: one string
        /// in v1, an array of one in v2.
        /// </summary>
        public static void SetNotes(ManagementBaseObject managementObject, string notes, bool isV2)
        {
            // In V2, null notes become an array holding one empty string. In V1, null is written
            // as is. The change stays on the object until the caller writes it back.
            managementObject["Notes"] = isV2 ? (object)new[] { notes ?? string.Empty } : notes;
        }

        /// <summary>
        /// Builds one node from a settings object. The parent id needs a second WMI object, opened
        /// from the Parent path and disposed as soon as its id is read.
        /// </summary>
        private SnapshotNode GetSnapshotNode(ManagementObject snapshotObject, string snapshotType)
        {
            var node = new SnapshotNode
            {
                IsSnapshot = VirtCommonHelper.IsSnapshot(snapshotObject, snapshotType),
                Id = GetSnapshotId(snapshotObject),
                Name = (string) snapshotObject["ElementName"],
                CreationTime = (string) snapshotObject["CreationTime"],
                Notes = GetNotes(snapshotObject, snapshotObject.IsVirtualizationV2NamespaceObject()),
                SnapshotType = VirtCommonHelper.GetSnapshotType(snapshotObject)
            };

            // A root checkpoint has no parent path, and its ParentId is left at the default.
            var parent = (string) snapshotObject["Parent"];
            if (!string.IsNullOrEmpty(parent))
            {
                using(var parentSnap = CreateManagementObject(parent))
                {
                    node.ParentId = GetSnapshotId(parentSnap);
                }
            }

            return node;
        }

        /// <summary>
        /// Converts the Microsoft-form InstanceID to a Guid through the helper. GetSnapshotById
        /// goes the other way, turning a Guid back into that string form to compare with
        /// InstanceID.
        /// </summary>
        internal static Guid GetSnapshotId(ManagementBaseObject snapshot) => VirtCommonHelper.GetMicrosoftInstanceId(snapshot.TryGetPropertyValue<string>("InstanceID"));

        /// <summary>
        /// Creates a checkpoint and returns its id, taken from the settings object related to the
        /// finished job. Any return code other than Completed throws.
        /// </summary>
        public async Task<Guid> CreateVirtualSystemSnapshotAsync(string vmPath)
        {
            // V2 creates the checkpoint through the separate snapshot service on the same scope,
            // and V1 through this service with the VM object as SourceSystem. Both end up with an
            // InvokeResult that is checked below.
            InvokeResult result;
            if(IsV2)
            {
                using(var snapshotService = new VirtualSystemSnapshotService(Scope))
                {
                    // The last argument is passed unchanged as the snapshot type to the snapshot
                    // service.
                    result = await snapshotService.CreateVirtualSystemSnapshotAsync(vmPath, "", 2).ConfigureAwait(false);
                }
            }
            else
            {
                using(var vm = GetVm(vmPath))
                using(var inParams = ManagementServiceInstance.RetryGetMethodParameters("CreateVirtualSystemSnapshot"))
                {
                    inParams["SourceSystem"] = vm;
                    result = await InvokeMethodAsync("CreateVirtualSystemSnapshot", inParams).ConfigureAwait(false);
                }
            }
            if(result.WmiReturnCode != WmiReturnCode.Completed) throw new Exception($"Checkpoint creation failed. WMI return code: {result.WmiReturnCode}");
            // The new checkpoint's id is not returned directly. The job path from the out
            // parameters is opened, and the settings object associated with that job supplies the
            // InstanceID that is converted to the returned Guid.
            using(var moJob = CreateManagementObject(result.OutParameters["Job"].Value.ToString()))
            using(var settingData = moJob.RetryGetFirstRelated("Msvm_VirtualSystemSettingData"))
            {
                return VirtCommonHelper.GetMicrosoftInstanceId(settingData.TryGetPropertyValue<string>("InstanceID"));
            }
        }

        /// <summary>
        /// The task is returned from inside the using blocks, so the VM and snapshot objects are
        /// disposed while the call may still be running; the method call is started before that.
        /// </summary>
        public Task<bool> ApplyVirtualSystemSnapshotAsync(string vmPath, Guid snapshotId)
        {
            using(var vm = GetVm(vmPath))
            using(var snapshot =  GetSnapshotById(snapshotId, vm))
            {
                // Both branches first find the checkpoint among the VM's settings, so an unknown
                // id throws InvalidOperationException before any method is invoked.
                if(IsV2)
                {
                    using(var snapshotService = new VirtualSystemSnapshotService(vm.Scope))
                    {
                        return snapshotService.ApplyVirtualSystemSnapshotAsync(snapshot.GetManagementObjectPath());
                    }
                }
                else
                {
                    using(var inParams = ManagementServiceInstance.RetryGetMethodParameters("ApplyVirtualSystemSnapshot"))
                    {
                        inParams["ComputerSystem"] = vm;
                        inParams["SnapshotSettingData"] = snapshot.GetManagementObjectPath();
                        // On V1 the bool result comes from InvokeMethodAsyncCheckResult; on V2 it
                        // comes from the snapshot service.
                        return InvokeMethodAsyncCheckResult("ApplyVirtualSystemSnapshot", inParams);
                    }
                }
            }
        }

        /// <summary>
        /// Like apply, the checkpoint is looked up first and an unknown id throws. The V1 branch
        /// returns the InvokeMethodAsync task itself, so its return code is not examined in this
        /// method.
        /// </summary>
        public Task RemoveVirtualSystemSnapshotAsync(string vmPath, Guid snapshotId, bool removeSnapshotTree = false)
        {
            using(var vm = GetVm(vmPath))
            using(var snapshot = GetSnapshotById(snapshotId, vm))
            {
                // V2 passes the tree flag through to the snapshot service, while V1 turns it into
                // a choice between two method names on this service.
                if(IsV2)
                {
                    using(var snapshotService = new VirtualSystemSnapshotService(vm.Scope))
                    {
                        return snapshotService.RemoveVirtualSystemSnapshotAsync(snapshot.GetManagementObjectPath(), removeSnapshotTree);
                    }
                }
                else
                {
                    var methodName = removeSnapshotTree ? "RemoveVirtualSystemSnapshotTree" : "RemoveVirtualSystemSnapshot";
                    using(var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
                    {
                        inParams["SnapshotSettingData"] = snapshot.GetManagementObjectPath();
                        return InvokeMethodAsync(methodName, inParams);
                    }
                }
            }
        }

        /// <summary>
        /// Matches by the Microsoft-form instance id of the checkpoint, within checkpoints of the
        /// VM's own subtype only. Throws when there is no match.
        /// </summary>
        public static Snapshot GetSnapshotById(Guid snapshotId, ManagementObject vm)
        {
            string subType = VirtCommonHelper.VmIsPlanned(vm) ? 
                                "Microsoft:Hyper-V:Snapshot:Planned" : 
                                "Microsoft:Hyper-V:Snapshot:Realized";
            using(var vmAndSetings = VirtCommonHelper.GetVmAndSnapshotSettings(vm))
            {
                foreach(var snapshotSettingData in vmAndSetings)
                {
                    // Example: for snapshotId G, a setting matches only when it is a checkpoint of
                    // the VM's subtype and its InstanceID equals GetMicrosoftInstanceId(G) under
                    // ordinal string comparison. A setting of the wrong subtype is skipped even
                    // when its id matches.
                    if(VirtCommonHelper.IsSnapshot(snapshotSettingData, subType) &&
                       snapshotSettingData.TryGetPropertyValue<string>("InstanceID") == VirtCommonHelper.GetMicrosoftInstanceId(snapshotId))
                       return new Snapshot(snapshotSettingData);
                }
            }

            // Reached only after every setting was checked without a match. The VM is written into
            // the message through its ToString.
            throw new InvalidOperationException($"The provided checkpoint with id '{snapshotId}' can't be found for VM: '{vm}'.");
        }

        /// <summary>
        /// Unlike the node list from GetSnapshots(Guid), this keeps only checkpoints of the VM's
        /// subtype and wraps each one as a Snapshot.
        /// </summary>
        public static IEnumerable<Snapshot> GetSnapshots(ManagementObject vm)
        {
            string subType = VirtCommonHelper.VmIsPlanned(vm) ? "Microsoft:Hyper-V:Snapshot:Planned" : "Microsoft:Hyper-V:Snapshot:Realized";
            using(var vmAndSetings = VirtCommonHelper.GetVmAndSnapshotSettings(vm))
            {
                // ToList runs the query before the settings collection is disposed at the end of
                // the using block.
                return vmAndSetings.Where(s => VirtCommonHelper.IsSnapshot(s, subType)).Select(s => new Snapshot(s)).ToList();
            }
        }

        /// <summary>
        /// Adds the adapter first and then its port allocation, because the allocation needs the
        /// new adapter's path as its Parent.
        /// </summary>
        public async Task<string> AddSyntheticFcAdapterAsync(string vmSettings, string sanName)
        {
            // The world wide names are generated before the template is fetched, so a failure to
            // generate them adds nothing to the VM.
            var worldWideNames = await GenerateWorldWideNamesAsync().ConfigureAwait(false);
            // The template comes from the resource pool for the Fibre Channel port subtype. The
            // flag that other callers fill from IsV2 is passed as true here, so the V2 subtype
            // name is used whatever the namespace.
            using(var adapterToAdd = GetDefaultObjectFromResourcePool(VirtCommonHelper.GetResourceSubType("Synthetic FibreChannel Port", true)))
            {
                adapterToAdd["ElementName"] = "Fibre Channel Adapter";
                adapterToAdd["VirtualPortWWPN"] = worldWideNames.Item1.PortName;
                adapterToAdd["VirtualPortWWNN"] = worldWideNames.Item1.NodeName;
                adapterToAdd["SecondaryWWPN"] = worldWideNames.Item2.PortName;
                adapterToAdd["SecondaryWWNN"] = worldWideNames.Item2.NodeName;

                var result = await AddVirtualSystemResourcesAsync(vmSettings, new[] {adapterToAdd.GetWmiText()}).ConfigureAwait(false);
                // Assumes the add succeeded: a null result from a failed add makes this line
                // throw.
                var fcAdapterPath = result.First();

                // The port allocation template is fetched for the SAN pool, and PoolID is also set
                // on it explicitly before it is linked to the new adapter and added in a second
                // call.
                using(var connectionSettingsToAdd = VirtualSwitchManagementService.GetDefaultFcPortAllocationSettingData(Scope, sanName))
                {
                    connectionSettingsToAdd["PoolID"] = sanName;
                    connectionSettingsToAdd["Parent"] = fcAdapterPath;
                    await AddVirtualSystemResourcesAsync(vmSettings, new[] {connectionSettingsToAdd.GetWmiText()}).ConfigureAwait(false);
                }

                return fcAdapterPath;
            }
        }
        /// <summary>
        /// Asks the host for two world wide port names and returns them in the order received: the
        /// first is used for the primary pair and the second for the secondary pair.
        /// </summary>
        private async Task<Tuple<string, string>> GenerateWwpnAsync()
        {
            using(var inParams = ManagementServiceInstance.RetryGetMethodParameters("GenerateWwpn"))
            {
                // Exactly two port names are requested, one for each of the primary and secondary
                // WWN pairs.
                inParams["NumberOfWwpns"] = 2;
                var result = await InvokeMethodAsync("GenerateWwpn", inParams).ConfigureAwait(false);
                var outParams = result.OutParameters;
                // The indexing expects at least two names in the out parameter; a shorter array
                // throws IndexOutOfRangeException, and a missing value makes the cast or indexing
                // fail.
                var wwpns =(string[])outParams["GeneratedWwpn"].Value;
                return new Tuple<string, string>(wwpns[0], wwpns[1]);
            }
        }

        private async Task<Tuple<WorldWideName, WorldWideName>> GenerateWorldWideNamesAsync()
        {
            // The host's management service settings stay open while the port names are generated,
            // and are disposed once both names are built.
            using(var vmmsSettings = VirtCommonHelper.GetVirtualMachineManagementServiceSettings(Scope))
            {
                // Both WWN pairs share the host's current node name and differ only in the port
                // name.
                var nodeName = vmmsSettings["CurrentWWNNAddress"].ToString();
                var portNames = await GenerateWwpnAsync().ConfigureAwait(false);

                return new Tuple<WorldWideName, WorldWideName>(
                    new WorldWideName(portNames.Item1, nodeName),
                    new WorldWideName(portNames.Item2, nodeName));
            }
        }

        /// <summary>
        /// Writes all four world wide name values onto the adapter. A null newSanName leaves the
        /// SAN connection as it is and sends only the adapter. The null VM path is written to the
        /// call only on V1.
        /// </summary>
        public async Task ModifySyntheticFcAdapterAsync(string fcAdapterPath, WorldWideName wwn1, WorldWideName wwn2, string newSanName)
        {
            using(var fcAdapter = CreateManagementObject(fcAdapterPath))
            {
                fcAdapter["VirtualPortWWPN"] = wwn1.PortName;
                fcAdapter["VirtualPortWWNN"] = wwn1.NodeName;
                fcAdapter["SecondaryWWPN"] = wwn2.PortName;
                fcAdapter["SecondaryWWNN"] = wwn2.NodeName;

                string fcPortAllocation = null;
                if(newSanName != null)
                {
                    // The first port allocation related to the adapter is taken. Its text is
                    // captured before the object is disposed, so only that text reaches the modify
                    // call.
                    using(var fcPort = fcAdapter.RetryGetFirstRelated("Msvm_FcPortAllocationSettingData"))
                    {
                        fcPort["PoolID"] = newSanName;
                        fcPortAllocation = fcPort.GetWmiText();
                    }
                }
                // The port allocation goes in the same modify call as the adapter only when a new
                // SAN name is given.
                await ModifyVirtualSystemResourcesAsync(null, fcPortAllocation == null ? new[] {fcAdapter.GetWmiText()} : new[] {fcAdapter.GetWmiText(), fcPortAllocation}).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The adapter is removed by its own WMI path. The null VM path is sent only on V1, and the
        /// bool result of the removal is not used by this method.
        /// </summary>
        public async Task RemoveFcAdapterAsync(string fcAdapterPath)
        {
            using(var fcAdapter = CreateManagementObject(fcAdapterPath))
            {
                if(fcAdapter == null) return;
                await RemoveVirtualSystemResourcesAsync(null, new[] {fcAdapter.Path.Path}).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Changes the caller's settings object in place and then writes it back.
        /// Cast&lt;ushort&gt; unboxes each boot order element, so those elements must have ushort
        /// as their underlying type.
        /// </summary>
        public Task<InvokeResult> ModifyBootOrderAsync(ManagementObject vm, ManagementObject vmSettings, VmBootOrder bootOrder)
        {
            // A non-empty BIOS order is used; otherwise the UEFI boot entries are written by path.
            // Secure boot is written only when a value is set.
            if(bootOrder.Order != null && bootOrder.Order.Length > 0)
                vmSettings["BootOrder"] = bootOrder.Order.Cast<ushort>().ToArray();
            else
                vmSettings["BootSourceOrder"] = bootOrder.UefiOrder.Select(p => p.BootItemPath).ToArray();
            // SecureBoot is nullable; without a value the stored secure-boot setting is left as it
            // is.
            if(bootOrder.SecureBoot.HasValue)
                vmSettings["SecureBootEnabled"] = bootOrder.SecureBoot;
            // NumLock is written on every call, whichever boot order branch was taken.
            vmSettings["BIOSNumLock"] = bootOrder.BiosNumLock;
            // Goes through the object overload, which serializes the settings as CIM text and
            // throws InvokeMethodException when the host refuses.
            return ModifyVirtualSystemAsync(vm, vmSettings);
        }

        /// <summary>
        /// The VM object's ToString serves as its path, and the settings are serialized with
        /// GetCimText; the string overload does the work.
        /// </summary>
        public Task<InvokeResult> ModifyVirtualSystemAsync(ManagementObject vm, ManagementObject settings)
        {
            return ModifyVirtualSystemAsync(vm.ToString(), settings.GetCimText());
        }

        /// <exception cref="InvokeMethodException">The host refuses the change.</exception>
        public async Task<InvokeResult> ModifyVirtualSystemAsync(string vmPath, string settings)
        {
            // V2 passes only the settings, which name their own system. V1 also needs the computer
            // system path.
            var methodName = IsV2 ? "ModifySystemSettings" : "ModifyVirtualSystem";
            using(var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                if(!IsV2) inParams["ComputerSystem"] = vmPath;
                inParams[IsV2 ? "SystemSettings" : "SystemSettingData"] = settings;
                return ThrowIfRefused(methodName, await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// A code other than Completed, which the host answers at once for a change it refuses
        /// (a parameter that names nothing, a state that forbids it), as the exception callers
        /// take for a failed Hyper-V operation; a job that fails throws while it is awaited.
        /// </summary>
        private InvokeResult ThrowIfRefused(string methodName, InvokeResult result)
        {
            if (result.WmiReturnCode != WmiReturnCode.Completed)
                throw new InvokeMethodException(methodName, Scope, result.WmiReturnCode);
            return result;
        }

        /// <summary>
        /// Returns whether the export completed rather than throwing on another code. The export
        /// settings are the VM's first related export settings object, passed on unchanged.
        /// </summary>
        public async Task<bool> ExportVmAsync(ManagementObject vm, string exportDirectory, Func<string, int, Task> progressReport = null, CancellationToken ct = new CancellationToken())
        {
            var methodName = IsV2 ? "ExportSystemDefinition" : "ExportVirtualSystemEx";

            var vmId = vm.TryGetPropertyValue<string>("Name");
            var vmName = vm.TryGetPropertyValue<string>("ElementName");

            using(var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                inParams["ComputerSystem"] = vm;
                inParams["ExportDirectory"] = exportDirectory;
                // The export settings are serialized to text inside their own using block, so only
                // the text remains once the object is disposed.
                using(var exportSettingData = vm.RetryGetFirstRelated("Msvm_VirtualSystemExportSettingData"))
                {
                    inParams["ExportSettingData"] = exportSettingData.GetWmiText();
                }

                // Name and id are read up front only for these two log lines.
                Log.DebugFormat("Export started for {0} (Id: {1}) on {2}", vmName, vmId, vm.GetServer());
                // An export can run up to two hours before it times out.
                var result = await InvokeMethodAsync(methodName, inParams, ImportExportTimeout,
                    progressReport == null ? null : new Progress<int>(state => progressReport("Exporting VM...", state)), ct).ConfigureAwait(false);

                var ret = result.WmiReturnCode;
                Log.DebugFormat("Export completed for {0} (Id: {1}) on {2} with code {3}", vmName, vmId, vm.GetServer(), ret);
                return ret == WmiReturnCode.Completed;
            }
        }

        /// <summary>
        /// Imports a VM from an export folder and returns its new id, or Guid.Empty when a WMI step
        /// does not complete. Cancellation and other failures are thrown as exceptions.
        /// </summary>
        public async Task<Guid> ImportVmAsync(string importDirectory, string systemDefinitionFilePath, 
            string newVhdData, string newVmDataRoot, string newName = null, 
            Func<string, int, Task> progressReport = null, CancellationToken ct = new CancellationToken(), 
            Func<ManagementObject, Task> actionWithImportedVm = null, bool rootPath = true)
        {
            var methodName = IsV2 ? "ImportSystemDefinition" : "ImportVirtualSystemEx";
            // This CimV2 scope is used for the file system work on the host: checking and creating
            // folders, finding free folder names and checking file paths.
            var cimv2Scope = Scope.GetScope(WmiConnectionType.CimV2);
            using(var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                // The V2 path goes through a planned system: import the definition, fix the names
                // and paths, copy the disks, validate, then realize. The V1 path hands one
                // import-setting object to the service.
                if(IsV2)
                {
                    inParams["SystemDefinitionFile"] = systemDefinitionFilePath;
                    // Example: for import directory D, the snapshot folder passed is D combined
                    // with "Snapshots" by PathRootCombine, which takes the child name first and
                    // the root second.
                    var snapshotFolder = PathHelpers.PathRootCombine("Snapshots", importDirectory, false);
                    inParams["SnapshotFolder"] = snapshotFolder;
                    // A new system identifier is asked for, so an import next to the source VM
                    // does not clash with the source VM's id.
                    inParams["GenerateNewSystemIdentifier"] = true;

                    var result = await InvokeMethodAsync(methodName, inParams,
                    progressReport == null ? null : new Progress<int>(async state => { await progressReport("Importing system definition...", state); }), ct).ConfigureAwait(false);

                    var importedDefinition = result;
                    if(importedDefinition.WmiReturnCode != WmiReturnCode.Completed)
                    {
                        Log.ErrorFormat("{0} returns {1}", methodName, importedDefinition.WmiReturnCode);
                        return Guid.Empty;
                    }
                    // The out parameter holds the planned system's path. The planned VM and its
                    // defining settings are opened from it and stay open until the V2 import
                    // returns or throws.
                    var importedPath = (string)importedDefinition.OutParameters["ImportedSystem"].Value;
                    using(var plannedSystem = CreateManagementObject(importedPath))
                    using(var plannedSystemSettingData = plannedSystem.RetryGetFirstRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState"))
                    {
                        // Any exception inside this try, cancellation included, is followed by a
                        // destroy of the planned VM and then rethrown.
                        try
                        {
                            // A blank new name keeps the name stored in the imported definition.
                            newName = string.IsNullOrWhiteSpace(newName) ? plannedSystemSettingData.TryGetPropertyValue<string>("ElementName") : newName;
                            plannedSystemSettingData["ElementName"] = newName;
                            // CreationTime is reset to the local time of the import instead of
                            // keeping the source VM's time.
                            plannedSystemSettingData["CreationTime"] = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);

                            // With rootPath set, the VM gets its own subfolder named after it
                            // under the given root. Configuration, checkpoint and swap data all
                            // share that folder.
                            if(rootPath) newVmDataRoot = PathHelpers.PathRootCombine(newName, newVmDataRoot, false);
                            // Example: with rootPath set, name "Web" and root R, configuration,
                            // checkpoint and swap data all point at R combined with "Web".
                            plannedSystemSettingData["ConfigurationDataRoot"] = newVmDataRoot;
                            plannedSystemSettingData["SnapshotDataRoot"] = newVmDataRoot;
                            plannedSystemSettingData["SwapFileDataRoot"] = newVmDataRoot;

                            // Without an explicit disk root, disks go into "Virtual Hard Disks"
                            // under the VM folder. With one, they go into a subfolder named after
                            // the VM under that root.
                            if(rootPath) newVhdData = newVhdData == null ? PathHelpers.PathRootCombine("Virtual Hard Disks", newVmDataRoot, false) : PathHelpers.PathRootCombine(newName, newVhdData, false);
                            // The folder is created only when it is missing. A failed creation
                            // throws, and the outer catch then removes the planned VM.
                            if(!cimv2Scope.CheckDirectoryPath(newVmDataRoot) && !cimv2Scope.CreateFolder(newVmDataRoot))
                                throw new InvalidOperationException($"The creation of folder '{newVmDataRoot}' failed on host '{Scope.GetServer()}'");
                            Log.DebugFormat("Import started for {0} on {1}", newName, plannedSystem.GetServer());
                            string plannedVmId;
                            // The settings must be written back before the disks are prepared,
                            // because the disk preparation reads the planned VM's settings again
                            // from WMI.
                            await ModifyVirtualSystemAsync(null, plannedSystemSettingData.GetWmiText()).ConfigureAwait(false);
                            // The identifier is read from the in-memory settings object, which
                            // holds the value the import produced with GenerateNewSystemIdentifier
                            // set.
                            plannedVmId = (string) plannedSystemSettingData["VirtualSystemIdentifier"];
                            // Disks are copied and the planned VM's drives are re-pointed before
                            // the caller's hook runs and before validation.
                            await PrepareDisksForImportedVm(importDirectory, newVhdData, ct, progressReport, plannedSystem)
                                .ConfigureAwait(false);
                            // The hook receives the planned VM's settings object after its disks
                            // are in place and before the planned system is validated.
                            if(actionWithImportedVm != null)
                            {
                                await actionWithImportedVm(plannedSystemSettingData).ConfigureAwait(false);
                            }

                            methodName = "ValidatePlannedSystem";
                            using(var validateInParams = ManagementServiceInstance.GetMethodParameters(methodName))
                            {
                                validateInParams["PlannedSystem"] = plannedSystem;
                                result = await InvokeMethodAsync(methodName, validateInParams, progress: 
                                        progressReport == null ? null : new Progress<int>(state => progressReport("Validating system...", state)), ct: ct)
                                    .ConfigureAwait(false);

                                // A validation call that does not complete removes the planned VM
                                // and reports failure with Guid.Empty.
                                if(result.WmiReturnCode != WmiReturnCode.Completed)
                                {
                                    Log.DebugFormat("The validation of the planned virtual machine {0} on {1} failed", newName, plannedSystem.GetServer());
                                    await DestroyVirtualSystemAsync(plannedSystem.Path.Path).ConfigureAwait(false);
                                    return Guid.Empty;
                                }
                                //job error processing
                                using(var errorJob = new Job(CreateManagementObject((string)result.OutParameters["Job"].Value)))
                                {
                                    var ex = new HyperVException(errorJob);
                                    foreach(var err in ex.Errors)
                                    {
                                        Log.DebugFormat("Validate error: {0}", err.Message);
                                        // MessageId goes through Convert.ToInt32, so a value that
                                        // does not convert to an integer throws here and ends the
                                        // import through the outer catch.
                                        if(Convert.ToInt32(err.MessageId) == 24004 && !plannedSystem.VmIsDisabled())
                                        {
                                            // This blocks on the async state change inside an
                                            // async method, so realizing waits until the VM is
                                            // off.
                                            RequestStateChangeAsync(plannedSystem, EnabledState.Disabled, ct).WaitFinished();
                                            Log.DebugFormat("Deleted saved state for virtual machine '{0}'", newName);
                                        }
                                    }
                                }
                            }
                            // Realize has its own try only to log the Hyper-V error list before
                            // rethrowing; the outer catch then destroys the planned VM.
                            try
                            {
                                methodName = "RealizePlannedSystem";
                                using(var realizeInParams = ManagementServiceInstance.GetMethodParameters(methodName))
                                {
                                    realizeInParams["PlannedSystem"] = plannedSystem;

                                    result = await InvokeMethodAsync(methodName, realizeInParams,
                                                    progress: progressReport == null ? null : new Progress<int>(state => progressReport("Realizing planned system...", state)), ct: ct)
                                                        .ConfigureAwait(false);
                                    Log.DebugFormat("Import completed for {0} ({1}) on {2} with code {3}", newName, plannedVmId, plannedSystem.GetServer(), result);

                                    // On Completed the identifier is parsed with Guid.Parse, so it
                                    // must be in a Guid format. Any other code returns Guid.Empty
                                    // without an exception, so the outer catch does not run.
                                    return result.WmiReturnCode == WmiReturnCode.Completed ? Guid.Parse(plannedVmId) : Guid.Empty;
                                }
                            }
                            catch(HyperVException ex)
                            {
                                Log.DebugFormat("Error occured during realizing the planned virtual machine '{0}' on '{1}'. Error: {2}", newName, plannedSystem.GetServer(), ex.Message);
                                foreach(var err in ex.Errors)
                                    Log.DebugFormat("Import error: {0}", err.Message);
                                throw;
                            }
                        }
                        catch
                        {
                            Log.DebugFormat("Error occured during realizing the planned virtual machine '{0}' on '{1}'. The planned virtual machine will be removed", 
                                plannedSystemSettingData.TryGetPropertyValue<string>("ElementName"), plannedSystem.GetServer());
                            DestroyVirtualSystemAsync(plannedSystem.Path.Path).WaitFinished();
                            throw;
                        }
                    }                    
                }
                // Reached only on V1, since every V2 path above either returns or throws.
                inParams["ImportDirectory"] = importDirectory;
                // V1 first asks the service for import settings that describe the export folder,
                // edits them here, and passes them to the import method as text.
                using(var getImportSettingDataInParams = ManagementServiceInstance.RetryGetMethodParameters("GetVirtualSystemImportSettingData"))
                {
                    getImportSettingDataInParams["ImportDirectory"] = importDirectory;
                            
                    var result = await InvokeMethodAsync("GetVirtualSystemImportSettingData", getImportSettingDataInParams, progress:
                        progressReport == null ? null : new Progress<int>(state => progressReport("Getting import setting data...", state)), ct: ct).ConfigureAwait(false);
                    var importedSystem = result;
                    if(importedSystem.WmiReturnCode != WmiReturnCode.Completed)
                        return Guid.Empty;

                    using(var importSettingData = (ManagementBaseObject)importedSystem.OutParameters["ImportSettingData"].Value)
                    {
                        // The V1 import settings carry the VM name in Name rather than in
                        // ElementName.
                        newName = string.IsNullOrWhiteSpace(newName) ? (string)importSettingData["Name"] : newName;
                        importSettingData["Name"] = newName;

                        if(rootPath)
                        {
                            // Unlike the V2 path, V1 picks a free folder name, so an existing
                            // folder with the VM's name is not reused.
                            newVmDataRoot = cimv2Scope.FindFreeFolderName(PathHelpers.PathRootCombine(newName, newVmDataRoot, false));
                        }
                        if(!cimv2Scope.CheckDirectoryPath(newVmDataRoot) && !cimv2Scope.CreateFolder(newVmDataRoot))
                            throw new InvalidOperationException($"The creation of folder '{newVmDataRoot}' failed on host '{Scope.GetServer()}'");
                        // Example: with no disk root, disks go to "Virtual Hard Disks" inside the
                        // VM folder just chosen; with root V, they go to a free folder under V
                        // named after the VM.
                        if(rootPath)
                            newVhdData = newVhdData == null
                                ? PathHelpers.PathRootCombine("Virtual Hard Disks", newVmDataRoot, false)
                                : cimv2Scope.FindFreeFolderName(PathHelpers.PathRootCombine(newName, newVhdData, false));
                        Log.DebugFormat("Import started for {0} on {1}", newName, cimv2Scope.GetServer());

                        var currentResources = importSettingData["CurrentResourcePaths"] as string[];
                        var sourceResources = importSettingData["SourceResourcePaths"] as string[];
                        // The two arrays are treated as parallel by index, and the target array is
                        // sized from the current array. A source list longer than the current list
                        // would go past the end of the target array.
                        if(currentResources != null && sourceResources != null)
                        {
                            var targetResources = new string[currentResources.Length];
                            for (int i=0; i < sourceResources.Length; i++)
                            {
                                // A non-empty source path means the file gets copied into the new
                                // disk root under its own file name. An empty source that still
                                // exists on the host at its current path is used in place as its
                                // own source.
                                if (!string.IsNullOrEmpty(sourceResources[i])) //This resource should be copied
                                    targetResources[i] = PathHelpers.PathRootCombine(System.IO.Path.GetFileName(sourceResources[i]), newVhdData, false);
                                else if (cimv2Scope.CheckFilePath(currentResources[i])) //Move the disk on the host
                                    sourceResources[i] = currentResources[i];
                            }

                            // An index with neither a source nor an existing current file keeps an
                            // empty source and a null target. The edited source array replaces the
                            // original one.
                            importSettingData["SourceResourcePaths"] = sourceResources;
                            importSettingData["TargetResourcePaths"] = targetResources;
                        }

                        // Checkpoint data and VM data both go to the one VM folder, as on the V2
                        // path.
                        importSettingData["TargetSnapshotDataRoot"] = newVmDataRoot;
                        importSettingData["TargetVmDataRoot"] = newVmDataRoot;
                        inParams["ImportSettingData"] = importSettingData.GetWmiText();

                        result = await InvokeMethodAsync(methodName, inParams, ImportExportTimeout, 
                                progressReport == null ? null : new Progress<int>(state => progressReport("Importing virtual machine...", state)), ct).ConfigureAwait(false);

                        var importResult = result;
                        Log.DebugFormat("Import completed for {0} on {1} with code {2}", newName, cimv2Scope.GetServer(), importResult);

                        if(importResult.WmiReturnCode != WmiReturnCode.Completed)
                            return Guid.Empty;

                        // On V1 the affected element is read as the new VM's settings, and its
                        // SystemName holds the VM id.
                        using(var vmSettings = CreateManagementObject(importResult.AffectedElement))
                        {
                            var newVmId = (string)vmSettings["SystemName"];
                            if(actionWithImportedVm != null)
                            {
                                await actionWithImportedVm(vmSettings).ConfigureAwait(false);
                            }
                            // Unlike V2, the caller's hook runs after the VM is fully imported and
                            // receives the resulting settings object; the returned id is parsed
                            // from SystemName with Guid.Parse.
                            return Guid.Parse(newVmId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies every disk referenced by the planned VM and by its checkpoint settings into the
        /// new disk root, and re-points each drive to its copy.
        /// </summary>
        private async Task PrepareDisksForImportedVm(string importDirectory, string newVhdDataRoot, CancellationToken ct, 
            Func<string, int, Task> progressReport, ManagementObject plannedSystem, bool folderCreated = false)
        {
            // The planned VM's path string is passed to each modify call; it is written to the
            // call only on V1.
            var vmPath = plannedSystem.ToString();
            using(var ims = new ImageManagementService(Scope))
            {
                // childParentLog maps a copied child's lower-cased source path to its parent path,
                // and pathChangeLog maps each lower-cased source path to its copy. Both span all
                // settings objects, so a disk shared by the VM and a checkpoint is copied once.
                var childParentLog = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var pathChangeLog = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    using(var settings = VirtCommonHelper.GetVmAndSnapshotSettings(plannedSystem))
                    {
                        int i = 0;
                        // The number of settings objects scales the progress that each callback
                        // reports for its own settings number.
                        var count = settings.Count;
                        foreach(var settingData in settings)
                        {
                            // The loop index is captured in a local so each progress callback
                            // keeps its own settings number and does not see the value the loop
                            // has moved on to.
                            var currentSettingsNum = ++i;
                            // The folder flag is passed back and forth, so once a call creates the
                            // disk folder, later calls skip the folder check.
                            folderCreated = await ImportVhdAsync(ims, importDirectory, newVhdDataRoot, settingData, childParentLog, pathChangeLog, folderCreated, vmPath, ct,
                                async (s, p) =>
                                {
                                    var progress = Utils.CalcCurrentProgress(p, currentSettingsNum, count);
                                    if(progressReport != null)
                                    {
                                        await progressReport(s, progress).ConfigureAwait(false);
                                    }
                                }).ConfigureAwait(false);
                        }
                    }
                }
                catch
                {
                    // On any failure every copy recorded so far is deleted one by one. A failed
                    // delete is swallowed so the rest still run, and the original exception is
                    // then rethrown.
                    foreach(var copiedFile in pathChangeLog.Values)
                    {
                        try
                        {
                            ims.Scope.DeleteFile(copiedFile);
                        }
                        catch
                        {
                            //an exception surpression should be performed
                        }
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Copies one disk from the export's Virtual Hard Disks folder, records the copy, then
        /// follows the disk's parent recursively and points the copied child at the copied parent.
        /// </summary>
        private static async Task CopyDisk(string originalDiskName, string destinationPath, 
            ImageManagementService ims, string importDirectory, string newVhdDataRoot,
            IDictionary<string, string> childParentLog, IDictionary<string, string> pathChangeLog, CancellationToken ct)
        {
            // Example: disk name "a.vhdx" with import directory D gives D combined with "Virtual
            // Hard Disks" and then with "a.vhdx".
            var sourcePath = PathHelpers.PathRootCombine(originalDiskName, PathHelpers.PathRootCombine("Virtual Hard Disks", importDirectory, false), false);
            // A source already in the copy log is skipped; this is what stops the recursion
            // through parent disks from copying a shared parent more than once.
            if(pathChangeLog.ContainsKey(sourcePath.ToLower()))
            {
                Log.DebugFormat("Already copied disk '{0}', ignored", sourcePath);
                return;
            }
            // A null destination means this is a parent disk reached by recursion, so it gets a
            // free file name under the new disk root instead of a name picked by the caller.
            destinationPath = destinationPath ?? ims.Scope.FindFreeFileName(PathHelpers.PathRootCombine(originalDiskName, newVhdDataRoot, false));
            // The log is keyed by the lower-cased source path, so a disk referenced twice, or
            // reached again as another disk's parent, is copied only once.
            var operation = $"Copy disk from '{sourcePath}' to '{destinationPath}'";
            try
            {
                Log.DebugFormat("{0} started", operation);
                ims.Scope.CopyFile(sourcePath, destinationPath);
                // The copy is logged straight after the file copy and before the parent lookup, so
                // the cleanup in PrepareDisksForImportedVm can delete this copy even if a later
                // step throws.
                pathChangeLog.Add(sourcePath.ToLower(), destinationPath);
                Log.DebugFormat("{0} completed", operation);
                // The disk information is read from the source file in the export folder, not from
                // the copy, so the parent path is the one recorded in the exported disk.
                var diskSettingData = await ims.GetVirtualHardDiskInfoAsync(sourcePath).ConfigureAwait(false);
                var parentPath = diskSettingData.ParentPath;
                if (!string.IsNullOrEmpty(parentPath)) Log.DebugFormat("Parent path for '{0}' is '{1}'", sourcePath, parentPath);
                // not V2 the parent path must be inside the import directory
                if(!string.IsNullOrEmpty(parentPath) && 
                   (!parentPath.Contains('\\') || parentPath.StartsWith(importDirectory, StringComparison.OrdinalIgnoreCase)))
                {
                    // The parent is recorded against the child before the recursive copy so that
                    // the re-point step below can find it. Add cannot meet a duplicate key here,
                    // because a source already in pathChangeLog returns at the top.
                    childParentLog.Add(sourcePath.ToLower(), parentPath);
                    // Copy parent file if it has not been copied yet
                    if(ims.Scope.CheckFilePath(parentPath) && !pathChangeLog.ContainsKey(parentPath.ToLower()))
                    {
                        // Only the parent's file name is passed on, so the recursion rebuilds the
                        // copy source under the export's Virtual Hard Disks folder. The null
                        // destination lets it choose a free name under the new disk root.
                        await CopyDisk(Path.GetFileName(parentPath), null, 
                            ims, importDirectory, newVhdDataRoot, childParentLog, pathChangeLog, ct).ConfigureAwait(false);
                    }
                    string newParent;
                    // Example: for child c with parent p, once the recursion has copied p from the
                    // same path the parent path names, pathChangeLog holds both, and c's copy is
                    // set to use p's copy as its parent.
                    if(childParentLog.TryGetValue(sourcePath.ToLower(), out newParent) && !string.IsNullOrEmpty(newParent))
                    {
                        // The child is re-pointed only when the parent was actually copied; if the
                        // parent file was missing on the host, the child keeps its old parent
                        // path.
                        if(pathChangeLog.ContainsKey(newParent.ToLower()))
                        {
                            var childPath = pathChangeLog[sourcePath.ToLower()];
                            var newParentPath = pathChangeLog[newParent.ToLower()];
                            Log.DebugFormat("Set parent for disk '{0}' to '{1}'", childPath, newParentPath);
                            await ims.SetParentVirtualHardDiskAsync(childPath, newParentPath).ConfigureAwait(false);
                        }
                    }
                }
            }
            catch(FileNotFoundException ex)
            {
                // A missing file is logged with its message only, and other failures with the full
                // exception. Both rethrow, so PrepareDisksForImportedVm deletes the copies made so
                // far.
                Log.Error($"{operation} error: {ex.Message}");
                throw;
            }
            catch(Exception ex)
            {
                Log.Error(operation, ex);
                throw;
            }
        }

        /// <summary>
        /// Handles one settings object: it makes sure the disk folder exists, copies each disk not
        /// yet copied through CopyDisk, points every drive at its copy, and writes the drives back
        /// in one call. It returns the updated folder flag.
        /// </summary>
        private async Task<bool> ImportVhdAsync(ImageManagementService ims, string importDirectory, string newVhdDataRoot, 
            ManagementObject plannedVirtualSystemSettingData,
            IDictionary<string, string> childParentLog, IDictionary<string, string> pathChangeLog, bool folderCreated, string vmPath,
            CancellationToken ct, Func<string, int, Task> progressReport = null)
        {
            // The disk settings collection stays open until the modify call has taken every
            // drive's text, and is disposed afterwards.
            using(var storageData = VirtCommonHelper.GetVhdSettingsCollectionFromVirtualMachineSettings(plannedVirtualSystemSettingData))
            {
                var storageToModify = new List<string>();
                // The disk folder is created at most once per import. The flag is passed back to
                // the caller so that later settings objects skip the check.
                if(!folderCreated && storageData.Any())
                {
                    if(!ims.Scope.CheckDirectoryPath(newVhdDataRoot))
                    {
                        if(!ims.Scope.CreateFolder(newVhdDataRoot))
                            throw new InvalidOperationException($"The creation of folder '{newVhdDataRoot}' failed on host '{Scope.GetServer()}'");
                        folderCreated = true;
                    }
                }

                var currentDiskNum = 0;
                // This counts distinct file names, ignoring case, so the final progress step for
                // each disk is scaled against the number of real copies rather than against every
                // reference.
                var countUniqueFileNames = storageData.Select(s => Path.GetFileName(s.GetConnection())).Where(p => !string.IsNullOrEmpty(p))
                                                .Select(p => p.ToLower()).Distinct().Count();
                foreach(var storage in storageData)
                {
                    var originalDiskName = Path.GetFileName(storage.GetConnection());
                    var sourcePath = PathHelpers.PathRootCombine(originalDiskName, PathHelpers.PathRootCombine("Virtual Hard Disks", importDirectory, false), false);
                    // The key is lower-cased for the check, but the lookup uses the unchanged
                    // path. The dictionary ignores case, so both find the same entry.
                    var destinationPath = pathChangeLog.ContainsKey(sourcePath.ToLower()) ? pathChangeLog[sourcePath] : null;
                    // A disk already copied, for example when the VM and a checkpoint share it, is
                    // only re-pointed to the existing copy and is not counted toward progress.
                    if(!string.IsNullOrEmpty(destinationPath))
                    {
                        Log.DebugFormat("Already copied disk '{0}', ignored", sourcePath);
                        storage.SetConnection(destinationPath);
                        storageToModify.Add(storage.GetWmiText());
                        continue;
                    }
                    currentDiskNum++;
                    // The destination is chosen here, under the new root and from the original
                    // file name, and handed to CopyDisk; parent disks reached by CopyDisk choose
                    // their own names.
                    destinationPath = ims.Scope.FindFreeFileName(PathHelpers.PathRootCombine(originalDiskName, newVhdDataRoot, false));
                    if(progressReport != null)
                    {
                        // The start message is scaled against every disk reference, and the finish
                        // message below against distinct file names. Example: with three
                        // references to two distinct files, disk 1 starts against 3 and finishes
                        // against 2.
                        await progressReport($"Copying disk '{originalDiskName}' to '{Path.GetDirectoryName(destinationPath)}' ...",
                                    Utils.CalcCurrentProgress(0, currentDiskNum, storageData.Count)).ConfigureAwait(false);
                    }
                    await CopyDisk(originalDiskName, destinationPath, ims, importDirectory, newVhdDataRoot, childParentLog, pathChangeLog, ct).ConfigureAwait(false);
                    storage.SetConnection(destinationPath);
                    storageToModify.Add(storage.GetWmiText());
                    if(progressReport != null)
                    {
                        await progressReport($"Imported disk '{originalDiskName}' to '{Path.GetDirectoryName(destinationPath)}'", 
                            Utils.CalcCurrentProgress(100, currentDiskNum, countUniqueFileNames)).ConfigureAwait(false);
                    }
                }
                // All changed disk connections of this settings object go out in one modify call;
                // an empty array is still sent when there are no disks.
                await ModifyVirtualSystemResourcesAsync(vmPath, storageToModify.ToArray()).ConfigureAwait(false);
                return folderCreated;
            }
        }

        /// <summary>
        /// Returns true at once when the VM is already in the requested state. Other failures are
        /// logged and give false instead of an exception.
        /// </summary>
        public static async Task<bool> RequestStateChangeAsync(ManagementObject vm, EnabledState state, CancellationToken ct = new CancellationToken(), System.TimeSpan timeout = default(System.TimeSpan))
        {
            var currentState = vm.TryGetPropertyValue<ushort>("EnabledState");
            if (currentState == (ushort)state) return true;
            using (var inParams = vm.RetryGetMethodParameters("RequestStateChange"))
            {
                // The enum value is sent as a ushort, the same type that was compared with
                // EnabledState above.
                inParams["RequestedState"] = (ushort) state;
                // This static InvokeMethodAsync overload targets the VM object itself rather than
                // the management service.
                var result = await InvokeMethodAsync(vm, "RequestStateChange", inParams, timeout, ct: ct).ConfigureAwait(false);
                if (result.WmiReturnCode == WmiReturnCode.Completed) return true;
                Log.ErrorFormat("Request state change for VM '{0}' (Id: '{1}') on '{2}' failed with code {3}. Requested state: {4}",
                    vm.RetryGetPropertyValue("ElementName"), vm.RetryGetPropertyValue("Name"), vm.GetServer(), result.WmiReturnCode, state);
                return false;
            }
        }

        /// <summary>
        /// Throws when the VM has no shutdown component or the component is not enabled, which is
        /// usually the case when the guest services are not running. Otherwise the shutdown is
        /// forced.
        /// </summary>
        public static async Task<bool> ShutdownVmAsync(ManagementObject vm, string reason, CancellationToken ct = new CancellationToken(), System.TimeSpan timeout = default(System.TimeSpan))
        {
            using (var shutdownComponent = vm.RetryGetFirstOrDefaultRelated("Msvm_ShutdownComponent"))
            {
                if (shutdownComponent == null) throw new VirtualizationComponentException(VirtualizationComponentException.ComponentError.NotFound);

                var state = (EnabledState) shutdownComponent.TryGetPropertyValue<ushort>("EnabledState");
                if(state != EnabledState.Enabled) throw new VirtualizationComponentException(VirtualizationComponentException.ComponentError.NotEnabled);
                // The reason is passed unchanged; a null or empty reason only changes the wording
                // of the failure log.
                using (var inParams = shutdownComponent.RetryGetMethodParameters("InitiateShutdown"))
                {
                    inParams["Force"] = true;
                    inParams["Reason"] = reason;
                    var result = await InvokeMethodAsync(shutdownComponent, "InitiateShutdown", inParams, timeout, ct: ct).ConfigureAwait(false);
                    if(result.WmiReturnCode == WmiReturnCode.Completed) return true;
                    Log.ErrorFormat("Shutdown {0}VM '{1}' (Id: '{2}') on '{3}' failed with code {4}.", string.IsNullOrEmpty(reason) ? string.Empty : $"reason: '{reason}' ",
                        vm.RetryGetPropertyValue("ElementName"), vm.RetryGetPropertyValue("Name"), vm.GetServer(), result.WmiReturnCode);
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the VM's realized settings and asks for the thumbnail by their path. The task is
        /// returned from inside the using block, after the path has already been passed as an
        /// argument.
        /// </summary>
        public Task<byte[]> GetVirtualSystemThumbnailImageAsync(ManagementObject vm, uint widthPixels, uint heightPixels)
        {
            using (var vmSettings = VirtCommonHelper.GetVirtualSystemSettingData(vm, "Microsoft:Hyper-V:System:Realized"))
            {
                return GetVirtualSystemThumbnailImageAsync(vmSettings.Path.Path, widthPixels, heightPixels);
            }
        }

        /// <summary>
        /// Returns null for any code other than Completed. On success the image bytes come straight
        /// from the ImageData out parameter; width and height are passed as given.
        /// </summary>
        public async Task<byte[]> GetVirtualSystemThumbnailImageAsync(string vmSettingsPath, uint widthPixels, uint heightPixels)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("GetVirtualSystemThumbnailImage"))
            {
                inParams["TargetSystem"] = vmSettingsPath;
                inParams["WidthPixels"] = widthPixels;
                inParams["HeightPixels"] = heightPixels;
                var result = await InvokeMethodAsync("GetVirtualSystemThumbnailImage", inParams).ConfigureAwait(false);
                if (result.WmiReturnCode == WmiReturnCode.Completed)
                    return (byte[])result.OutParameters["ImageData"].Value;
                return null;
            }
        }

        /// <exception cref="InvokeMethodException">The host refuses, e.g. for a VM that runs.</exception>
        public async Task DestroyVirtualSystemAsync(string vmPath)
        {
            // V2 names the parameter AffectedSystem and V1 names it ComputerSystem; in both cases
            // the path goes in as a string.
            var methodName = IsV2 ? "DestroySystem" : "DestroyVirtualSystem";
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                inParams[IsV2 ? "AffectedSystem" : "ComputerSystem"] = vmPath;
                ThrowIfRefused(methodName, await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// The settings are built and serialized before the define call starts, so disposing the
        /// template when this method returns does not affect the call.
        /// </summary>
        public Task<ManagementObject> DefineVirtualSystemAsync(VirtualSystemSettings settings)
        {
            using (var virtualSystemSettingData = GetDefaultVirtualSystemSettingData(settings))
            {
                return VirtCommonHelper.DefineSystemAsync(ManagementServiceInstance, virtualSystemSettingData.GetCimText());
            }
        }

        private ManagementObject CreateDefaultSystemSettingData(VirtualSystemSettings settings)
        {
            // V1 starts from an empty global settings class. V2 with no version starts from an
            // empty settings class; with a version it clones the host's definition for that
            // version.
            if(!IsV2) return Scope.CreateClassInstance("Msvm_VirtualSystemGlobalSettingData");
            if(settings.Version == null) return Scope.CreateClassInstance("Msvm_VirtualSystemSettingData");
            // The clone is returned, giving the caller an object of its own, while the queried
            // definition is disposed here.
            using(var versionMo = GetManagementObjectByInstanceId("Msvm_VirtualSystemSettingData", settings.Version.GetMicrosoftDefinitionVirtualSystem()))
            {
                return (ManagementObject)versionMo.Clone();
            }
        }

        private ManagementObject GetDefaultVirtualSystemSettingData(VirtualSystemSettings settings)
        {
            var virtualSystemSettingData = CreateDefaultSystemSettingData(settings);
            // A null template throws before any property is written.
            if(virtualSystemSettingData == null) throw new InvalidOperationException("Can't create default virtual machine system settings");
            virtualSystemSettingData["ElementName"] = settings.DisplayName;
            virtualSystemSettingData["CreationTime"] = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);
            // The generation is written only when the settings class has VirtualSystemSubType;
            // otherwise no generation is recorded.
            if(virtualSystemSettingData.ContainProperty("VirtualSystemSubType"))
                virtualSystemSettingData["VirtualSystemSubType"] = VirtCommonHelper.GetSubTypeName(settings.Generation);
            // The same folder goes to ConfigurationDataRoot on V2 and to ExternalDataRoot on V1.
            virtualSystemSettingData[IsV2 ? "ConfigurationDataRoot" : "ExternalDataRoot"] = settings.Path;

            return virtualSystemSettingData;
        }

        /// <summary>
        /// The size is read from the Size out parameter, which must be present and hold a ulong for
        /// the cast to succeed.
        /// </summary>
        public async Task<ulong> GetSizeOfSystemFilesAsync(string vmSettings)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("GetSizeOfSystemFiles"))
            {
                inParams["Vssd"] = vmSettings;
                var result = await InvokeMethodAsync("GetSizeOfSystemFiles", inParams).ConfigureAwait(false);
                return (ulong)result.OutParameters["Size"].Value;
            }
        }

        /// <summary>
        /// Each configuration is serialized against this scope in array order. The bool reports
        /// whether the call completed.
        /// </summary>
        public async Task<bool> SetGuestNetworkAdapterConfigurationAsync(ManagementObject virtualMachine, GuestNetworkAdapterConfiguration[] networkConfigurations)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("SetGuestNetworkAdapterConfiguration"))
            {
                inParams["ComputerSystem"] = virtualMachine;
                var textNetworkConfigurations = new string[networkConfigurations.Length];
                var i = 0;
                foreach (var configuration in networkConfigurations)
                {
                    textNetworkConfigurations[i++] = configuration.GetText(Scope);
                }
                inParams["NetworkConfiguration"] = textNetworkConfigurations;
                var result = await InvokeMethodAsync("SetGuestNetworkAdapterConfiguration", inParams).ConfigureAwait(false);
                return result.WmiReturnCode == WmiReturnCode.Completed;
            }
        }

        /// <summary>
        /// Null settings, or settings without the subtype property, count as generation 1;
        /// otherwise the subtype name is mapped to a generation.
        /// </summary>
        public static VirtualSystemSubType GetGeneration(ManagementBaseObject setting)
        {
            return setting != null && setting.ContainProperty("VirtualSystemSubType") ? setting.TryGetPropertyValue<string>("VirtualSystemSubType").GetGenerationFromSubTypeName() : VirtualSystemSubType.Generation1;
        }

        /// <summary>
        /// A missing or empty Version is reported as 3.0.
        /// </summary>
        public static System.Version GetVmVersion(ManagementBaseObject setting)
        {
            if (setting != null && setting.ContainProperty("Version"))
            {
                var value = setting.TryGetPropertyValue<string>("Version");
                // System.Version parses the value: "9.0" gives major 9 and minor 0, while a
                // malformed string throws.
                if (!string.IsNullOrEmpty(value)) return new System.Version(value);
            }
            return DefaultVersion;
        }

        /// <summary>
        /// Compares against the highest version the host supports. A host that lists no versions
        /// makes Max throw.
        /// </summary>
        public bool IsVmUpgradable(System.Version vmVersion)
        {
            // Example: with supported versions 5.0 and 9.0, a VM at 8.0 is upgradable and one at
            // 9.0 is not.
            return vmVersion < GetSupportedVmVersions().Select(vmVer => vmVer.Item2).Max();
        }

        /// <summary>
        /// Synchronous wrapper that waits on GetHostOnlyItemsAsync with no cancellation token.
        /// </summary>
        public static Dictionary<string, string> GetHostOnlyItems(ManagementObject settings)
        {
            return GetHostOnlyItemsAsync(settings).GetResult();
        }

        /// <summary>
        /// Returns null when the settings have no related KVP exchange settings; otherwise the
        /// host-only item strings are parsed into a dictionary by KvpItemsClass.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetHostOnlyItemsAsync(ManagementObject settings, CancellationToken ct = new CancellationToken())
        {
            using (var kvp = await settings.RetryGetFirstOrDefaultRelatedAsync("Msvm_KvpExchangeComponentSettingData", ct).ConfigureAwait(false))
            {
                if(kvp != null)
                    return KvpItemsClass.KvpXmlParse((string[])kvp[HostOnlyItemsPropertyName]);
            }
            return null;
        }

        public static async Task<bool> IsClusteredAsync(ManagementObject settings, CancellationToken ct = new CancellationToken())
        {
            var hostOnlyItems = await GetHostOnlyItemsAsync(settings, ct).ConfigureAwait(false);
            return IsClustered(hostOnlyItems);
        }

        /// <summary>
        /// Null items or a missing key give false. A present value goes through Boolean.Parse,
        /// which accepts "True" or "False" in any letter case and throws FormatException for
        /// anything else.
        /// </summary>
        public static bool IsClustered(Dictionary<string, string> hostOnlyItems)
        {
            if(hostOnlyItems != null && hostOnlyItems.ContainsKey(VirtualMachineIsClusteredPropertyName))
                return Boolean.Parse(hostOnlyItems[VirtualMachineIsClusteredPropertyName]);
            return false;
        }

        public Task<bool> ConnectDvdDiskAsync(string vmPath, DvdDriveInfo dvdDriveInfo)
        {
            using (var vm = GetVm(vmPath))
            {
                using (var vmSettings = VirtCommonHelper.GetVirtualSystemSettingData(vm, "Microsoft:Hyper-V:System:Realized"))
                {
                    using (var resources = VirtualSystemManagementResources.GetGeneralResources(vmSettings))
                    {
                        // The caller's drive info is kept when its controller type is known.
                        // Otherwise a copy with the guessed type, the same addresses and the same
                        // connection is used.
                        var dvdInfo = dvdDriveInfo;
                        // An unknown controller type is guessed from the generation: SCSI for
                        // generation 2 and IDE otherwise, keeping the given addresses.
                        if (dvdDriveInfo.ControllerType == ControllerType.Unknown)
                        {
                            dvdInfo = new DvdDriveInfo(GetGeneration(vmSettings) == VirtualSystemSubType.Generation2 ? ControllerType.SCSI : ControllerType.IDE,
                                dvdDriveInfo.ControllerAddress, dvdDriveInfo.DriveAddress);
                            dvdInfo.SetConnection(dvdDriveInfo.Connection);
                        }
                        // On V2 the disk is added to the settings object, and on V1 to the VM
                        // itself.
                        var path = IsV2 ? vmSettings.Path.Path : vm.Path.Path;
                        // The task is returned while the resources, settings and VM objects are
                        // disposed at the end of these using blocks.
                        return ConnectDvdDiskAsync(path, resources, dvdInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Tries each matching controller in turn and stops at the first one whose drive takes the
        /// disk. No controller at all throws, while controllers without a matching drive just give
        /// false.
        /// </summary>
        public async Task<bool> ConnectDvdDiskAsync(string vmSettingsPath, VirtualSystemManagementResources resources, DvdDriveInfo dvdDriveInfo)
        {
            var controllers = GetControllers(resources, dvdDriveInfo.ControllerType, dvdDriveInfo.ControllerAddress);
            if(!controllers.Any()) throw new InvalidOperationException($"{dvdDriveInfo.ControllerType} Controller not found");
            foreach(var controller in controllers)
            {
                // Each controller's object is opened on a clone of the scope.
                if(await ConnectDvdDiskAsync(vmSettingsPath, resources, controller.GetManagementObject(Scope.Clone()), dvdDriveInfo).ConfigureAwait(false)) return true;
            }
            return false;
        }

        /// <summary>
        /// Only the first matching drive is used: its disk is ejected and the new one is inserted.
        /// Returns false when no drive matches.
        /// </summary>
        public async Task<bool> ConnectDvdDiskAsync(string vmSettingsPath, VirtualSystemManagementResources resources, ManagementObject controller, DvdDriveInfo dvdDriveInfo)
        {
            var dvds = GetDvdDrives(controller, resources, dvdDriveInfo.DriveAddress);
            foreach (var dvd in dvds)
            {
                using(dvd)
                {
                    // No connection is passed to the eject, so whatever disk is loaded is removed
                    // first, and an empty drive is skipped without error; the eject's result is
                    // not used.
                    await EjectDvdAsync(vmSettingsPath, resources, dvd).ConfigureAwait(false);
                    using(var virtualDisk = GetDefaultDvd())
                    {
                        // The new disk's Parent is the drive object, which ties the inserted disk
                        // to this drive.
                        virtualDisk["Parent"] = dvd;
                        virtualDisk.SetConnection(dvdDriveInfo.Connection);
                        var result = await AddVirtualSystemResourcesAsync(vmSettingsPath, new[] { virtualDisk.GetWmiText() }).ConfigureAwait(false);
                        // Success means the add returned at least one resource path; a failed add
                        // gives null, and so false.
                        return result != null && result.Any();
                    }
                }
            }
            return false;
        }

        public async Task<bool> EjectDvdAsync(string vmPath, DvdDriveInfo dvdDriveInfo)
        {
            using (var vm = GetVm(vmPath))
            {
                using (var vmSettings = VirtCommonHelper.GetVirtualSystemSettingData(vm, "Microsoft:Hyper-V:System:Realized"))
                {
                    using (var resources = VirtualSystemManagementResources.GetGeneralResources(vmSettings))
                    {
                        var controllers = GetControllers(resources, dvdDriveInfo.ControllerType, dvdDriveInfo.ControllerAddress);
                        // A negative address means "any". Not finding a controller or drive is an
                        // error only when a specific address was asked for.
                        if(dvdDriveInfo.ControllerAddress >= 0 && !controllers.Any())
                            throw new InvalidOperationException($"{dvdDriveInfo.ControllerType} Controller not found");
                        foreach(var controller in controllers)
                        {
                            var dvds = GetDvdDrives(controller.GetManagementObject(Scope.Clone()), resources, dvdDriveInfo.DriveAddress);
                            if(dvdDriveInfo.DriveAddress >= 0 && !dvds.Any())
                                throw new InvalidOperationException("DVD drive not found");
                            foreach(var dvd in dvds)
                            {
                                using(dvd)
                                {
                                    // The VM path is passed on, and
                                    // RemoveVirtualSystemResourcesAsync writes it only on V1. The
                                    // first drive whose disk matches the connection, or any loaded
                                    // drive when no connection is given, ends the search with
                                    // true.
                                    if (await EjectDvdAsync(vm.Path.Path, resources, dvd, dvdDriveInfo.Connection).ConfigureAwait(false)) return true;
                                }
                            }
                        }
                    }
                }
            }
            // False means no drive held a matching disk, or there was nothing to search when
            // negative addresses were given.
            return false;
        }

        /// <summary>
        /// Collects the controllers of each requested type in the order the types are given; a type
        /// listed twice gives its controllers twice.
        /// </summary>
        public static List<Controller> GetControllers(VirtualSystemManagementResources vmResources, params ControllerType[] controllerTypes)
        {
            var controllers = new List<Controller>();
            foreach(var controllerType in controllerTypes)
            {
                var resourceType = controllerType.GetResourceType();
                var controllerObjects = vmResources.GetResources(resourceType, null).ToArray();
                for(int i = 0; i < controllerObjects.Length; i++)
                {
                    var co = controllerObjects[i];
                    // IDE controllers report their own address. Other controllers are numbered by
                    // their position in the resource list.
                    var coAddress = controllerType == ControllerType.IDE ? co.GetControllerAddress() : i;
                    // Example: two SCSI controllers get addresses 0 and 1 from their positions in
                    // the list, whatever they report themselves.
                    controllers.Add(new Controller(co, coAddress));
                }
            }
            return controllers;
        }

        /// <summary>
        /// A negative address returns every controller of the type; otherwise only those whose
        /// address equals it, which may be none.
        /// </summary>
        public static List<Controller> GetControllers(VirtualSystemManagementResources vmResources, ControllerType controllerType, int controllerAddress)
        {
            var controllers = GetControllers(vmResources, controllerType);
            return controllerAddress < 0 ? controllers : controllers.Where(c => c.Address == controllerAddress).ToList();
        }

        private static AutoCollection<ManagementObject, List<ManagementObject>> GetDvdDrives(ManagementObject controller, VirtualSystemManagementResources vmResources, int dvdDriveAddress = -1)
        {
            var isV2Namespace = controller.IsVirtualizationV2NamespaceObject();
            // With an address, only the first drive whose address property converts to that number
            // is kept. When none matches, a single null is left, and the filter below drops it.
            var dvdDrives = vmResources.GetResources(ResourceType.DVDDrive, controller).ToList();
            IEnumerable<ManagementObject> dvdObjects;
            if (dvdDriveAddress >= 0)
            {
                // The address property name is chosen from the controller's namespace, and the
                // value is converted with the invariant culture.
                dvdObjects = new[] {dvdDrives.FirstOrDefault(mo => Convert.ToInt32(mo[VirtCommonHelper.GetAddressProperty(isV2Namespace)],
                    CultureInfo.InvariantCulture) == dvdDriveAddress)};
            }
            else
            {
                // Without an address, the drives are fetched again from the resources instead of
                // reusing the list above.
                dvdObjects = vmResources.GetResources(ResourceType.DVDDrive, controller);
            }
            var dvdObject = dvdObjects.Where(dvd => dvd != null).ToList();
            // The drives are cloned so that the caller's using blocks dispose its own copies
            // rather than objects held by the resource set.
            return new AutoCollection<ManagementObject, List<ManagementObject>>(dvdObject.Select(o => (ManagementObject)o.Clone()).ToList());
        }

        private async Task<bool> EjectDvdAsync(string vmPath, VirtualSystemManagementResources vmResources, ManagementObject dvd, string dvdConnection = null)
        {
            using (var virtualDisk = vmResources.GetStorageResource(dvd))
            {
                // An empty drive ejects nothing and gives false, so callers move on to the next
                // drive.
                if (virtualDisk == null) return false; //dvd has empty drive
                // With no connection given, any disk is ejected. Otherwise only a disk whose path
                // matches, ignoring case, is removed; true is returned only when one was removed.
                if(string.IsNullOrEmpty(dvdConnection) || string.Compare(virtualDisk.GetConnection(), dvdConnection, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // True means a matching disk was found and its removal was requested; the
                    // removal's own bool is not examined.
                    await RemoveVirtualSystemResourcesAsync(vmPath, new[] {virtualDisk.Path.Path}).ConfigureAwait(false);
                    return true;
                }
                return false;
            }
        }

        public IList<DvdDriveInfo> GetVmDvdDrives(string vmPath)
        {
            using (var vm = GetVm(vmPath))
            {
                using (var vmSettings = VirtCommonHelper.GetVirtualSystemSettingData(vm, "Microsoft:Hyper-V:System:Realized"))
                {
                    return GetVmDvdDrives(vmSettings);
                }
            }
        }

        public IList<DvdDriveInfo> GetVmDvdDrives(ManagementObject vmSettings)
        {
            using(var resources = VirtualSystemManagementResources.GetGeneralResources(vmSettings))
            {
                var dvdInfos = new List<DvdDriveInfo>();
                // Only IDE and SCSI controllers are searched, IDE first, so the list is ordered by
                // controller type and then by controller.
                var controllers = GetControllers(resources, ControllerType.IDE, ControllerType.SCSI);
                foreach(var controller in controllers)
                {
                    var dvds = resources.GetResources(ResourceType.DVDDrive, controller.GetManagementObject(Scope.Clone())).ToList();
                    foreach(var dvd in dvds)
                    {
                        if(dvd == null) continue;
                        // The drive address is read with the property name for this service's
                        // namespace and converted with the invariant culture.
                        var driveAddress = Convert.ToInt32(dvd.TryGetPropertyValue<string>(VirtCommonHelper.GetAddressProperty(IsV2)), CultureInfo.InvariantCulture);
                        var dd = new DvdDriveInfo(controller.ControllerType, controller.Address, driveAddress);
                        using (var virtualDisk = resources.GetStorageResource(dvd))
                        {
                            // A drive with no disk keeps no connection but is still listed.
                            if(virtualDisk != null)
                                dd.SetConnection(virtualDisk.GetConnection());
                        }
                         // Example: an empty DVD drive at SCSI controller 0, drive address 1, is
                         // listed with those addresses and no connection.
                         dvdInfos.Add(dd);
                    }
                }

                return dvdInfos;
            }            
        }

        /// <summary>
        /// Each call builds a new template. GetResourceSubType maps the base subtype name to its
        /// form in this namespace.
        /// </summary>
        public ManagementObject GetDefaultSyntheticEthernet() => GetDefaultResource(ResourceType.EthernetAdapter, VirtCommonHelper.GetResourceSubType("Synthetic Ethernet Port", IsV2), "Msvm_SyntheticEthernetPortSettingData");
        public ManagementObject GetDefaultEmulatedEthernet() => GetDefaultResource(ResourceType.EthernetAdapter, VirtCommonHelper.GetResourceSubType("Emulated Ethernet Port", IsV2), "Msvm_EmulatedEthernetPortSettingData");
        public ManagementObject GetDefaultScsiController() => GetDefaultResource(ResourceType.ParallelSCSIHBA, VirtCommonHelper.GetResourceSubType("Synthetic SCSI Controller", IsV2));
        /// <summary>
        /// isPhysical picks the physical disk drive subtype instead of the synthetic one; the
        /// resource type itself depends on the namespace.
        /// </summary>
        public ManagementObject GetDefaultSyntheticDisk(bool isPhysical = false) => GetDefaultResource(VirtualSystemManagementResources.GetDiskResourceType(IsV2), 
                                                                                                        VirtCommonHelper.GetResourceSubType(isPhysical ? "Physical Disk Drive" : "Synthetic Disk Drive", IsV2));

        /// <summary>
        /// Used for V2 templates and for the Fibre Channel adapter; the resource pool service
        /// supplies the default object for the given subtype.
        /// </summary>
        private ManagementObject GetDefaultObjectFromResourcePool(string resourceSubType)
        {
            return ResourcePoolConfigurationService.GetDefaultObjectFromResourcePool(Scope, resourceSubType, null);
        }

        public ManagementObject GetDefaultVfd() => GetDefaultResourceBySubType(ResourceType.StorageExtent, "Virtual Floppy Disk");
        public ManagementObject GetDefaultVhd() => GetDefaultResourceBySubType(ResourceType.StorageExtent, "Virtual Hard Disk");
        public ManagementObject GetDefaultDvd() => GetDefaultResourceBySubType(ResourceType.StorageExtent, "Virtual CD/DVD Disk");

        /// <summary>
        /// V2 templates come from the resource pool, V1 ones from the default resource of the given
        /// type; on V2 the resource type argument is not used.
        /// </summary>
        private ManagementObject GetDefaultResourceBySubType(ResourceType resourceType, string baseResourceSubType)
        {
            var resourceSubType = VirtCommonHelper.GetResourceSubType(baseResourceSubType, IsV2);
            return IsV2 ? GetDefaultObjectFromResourcePool(resourceSubType) : GetDefaultResource(resourceType, resourceSubType);
        }

        public ManagementObject GetDefaultDvdDrive(bool synthtetic = true) => GetDefaultResourceBySubType(ResourceType.DVDDrive, synthtetic ? "Synthetic DVD Drive" : "Physical DVD Drive");
        /// <summary>
        /// The class name defaults to the general resource allocation class; the Ethernet templates
        /// pass their own class.
        /// </summary>
        internal ManagementObject GetDefaultResource(ResourceType resourceType, string resourceSubType, string resourseClassName = "Msvm_ResourceAllocationSettingData")
        {
            return VirtualSystemManagementResources.GetDefaultResource(Scope, resourceType, resourceSubType, resourseClassName);
        }

        /// <exception cref="InvokeMethodException">The host refuses the change.</exception>
        public async Task ModifyVirtualSystemResourcesAsync(string vmPath, params string[] resources)
        {
            // The resource settings go in as an array under the namespace's property name. V1 also
            // sends the VM path, and V2 does not.
            var methodName = IsV2 ? "ModifyResourceSettings" : "ModifyVirtualSystemResources";
            using(var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                if(!IsV2) inParams["ComputerSystem"] = vmPath;
                inParams[VirtCommonHelper.GetResourceSettingsProperty(IsV2)] = resources;
                ThrowIfRefused(methodName, await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Returns the resulting resource paths, or null for any code other than Completed; callers
        /// that call First or index the result assume a non-null array.
        /// </summary>
        public async Task<string[]> AddVirtualSystemResourcesAsync(string vmSettingsPath, params string[] resources)
        {
            var methodName = IsV2 ? "AddResourceSettings" : "AddVirtualSystemResources";
            using(var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                inParams[IsV2 ? "AffectedConfiguration" : "TargetSystem"] = vmSettingsPath;
                inParams[VirtCommonHelper.GetResourceSettingsProperty(IsV2)] = resources;
                var result = await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false);
                // The out parameter is named ResultingResourceSettings on V2 and NewResources on
                // V1.
                return result.WmiReturnCode == WmiReturnCode.Completed ? (string[])result.OutParameters[IsV2 ? "ResultingResourceSettings" : "NewResources"].Value : null;
            }
        }

        /// <summary>
        /// Reports completion as a bool instead of throwing. V2 sends only the resource paths, so
        /// vmPath matters only on V1.
        /// </summary>
        public async Task<bool> RemoveVirtualSystemResourcesAsync(string vmPath, string[] resources)
        {
            var methodName = IsV2 ? "RemoveResourceSettings" : "RemoveVirtualSystemResources";
            using(var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                if(!IsV2) inParams["TargetSystem"] = vmPath;
                inParams[VirtCommonHelper.GetResourceSettingsProperty(IsV2)] = resources;
                var result = await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false);
                return result.WmiReturnCode == WmiReturnCode.Completed;
            }
        }

        /// <summary>
        /// The service settings object is serialized with GetWmiText, and the bool reports whether
        /// the call completed.
        /// </summary>
        public async Task<bool> ModifyServiceSettingsAsync(ManagementObject mo)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("ModifyServiceSettings"))
            {
                inParams["SettingData"] = mo.GetWmiText();
                var result = await InvokeMethodAsync("ModifyServiceSettings", inParams).ConfigureAwait(false);
                return result.WmiReturnCode == WmiReturnCode.Completed;
            }
        }

        /// <summary>
        /// Adds a new adapter to the VM and then connects it to the switch found by id; the switch
        /// port is named after the VM's display name.
        /// </summary>
        public async Task ConnectVmToSwitchAsync(ManagementObject virtualMachine, NetworkSwitchId switchId)
        {
            using (var switchManagementService = new VirtualSwitchManagementService(Scope))
            using (var ethernetSwitch = switchManagementService.GetSwitch(switchId))
            {
                // V2 works with the VM's settings path and V1 with the VM path; the VM path is
                // also passed separately for the later modify calls.
                var vmSettingsPath = IsV2 ? virtualMachine.GetVirtualSystemSettingDataPath() : virtualMachine.ToString();
                var adapterPath = await AddAdapterAsync(switchManagementService, virtualMachine.ToString(),
                    vmSettingsPath, new NetworkAdapterSetting(false, false)).ConfigureAwait(false);
                // On V2 an existing port allocation for the adapter is re-pointed and enabled,
                // otherwise a new one is created. With vmIsDisabled false, V1 connects the port to
                // the adapter's LAN endpoint live instead of changing the adapter's connection.
                await ConnectAdapterToSwitchAsync(switchManagementService, vmSettingsPath, adapterPath, ethernetSwitch.ToString(), 
                    (string)virtualMachine["ElementName"] + " SwitchPort", false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The adapter is disconnected before it is removed, so the switch side is cleared while
        /// the adapter still exists.
        /// </summary>
        public async Task RemoveAdapterAsync(VirtualSwitchManagementService switchManagement, string adapterPath, string vmPath)
        {
            await DisconnectAdapterAsync(switchManagement, vmPath, adapterPath).ConfigureAwait(false);
            await RemoveVirtualSystemResourcesAsync(vmPath, new[] {adapterPath}).ConfigureAwait(false);
        }

        /// <summary>
        /// On V2 nothing changes when the adapter has no port allocation; otherwise the allocation
        /// is kept attached to the adapter and only disabled.
        /// </summary>
        public async Task DisconnectAdapterAsync(VirtualSwitchManagementService switchManagementService, string vmPath, string adapterPath, bool vmIsDisabled = true)
        {
            using (var adapter = CreateManagementObject(adapterPath))
            {
                if (IsV2)
                {
                    using(var port = switchManagementService.GetEthernetPortAllocationSettingData(adapter))
                    {
                        if(port == null) return;
                        // The port stays in place; a later ConnectAdapterToSwitchAsync finds it,
                        // re-points it and enables it again.
                        port["EnabledState"] = EnabledState.Disabled;
                        await ModifyVirtualSystemResourcesAsync(vmPath, new[] { port.GetCimText() }).ConfigureAwait(false);
                    }
                }
                else
                {
                    // V1 detaches the switch port, deletes it, and clears the adapter's connection
                    // only while the VM is off.
                    var portPath = GetSwitchPortPathV1(adapter);
                    // An adapter without a switch port path has nothing to disconnect.
                    if(string.IsNullOrEmpty(portPath)) return;
                    await switchManagementService.DisconnectSwitchPortAsync(portPath).ConfigureAwait(false);
                    await switchManagementService.DeleteSwitchPortAsync(portPath).ConfigureAwait(false);
                    var connections = new string[] { string.Empty};
                    if(vmIsDisabled)
                    {
                        adapter["Connection"] = connections;
                        await ModifyVirtualSystemResourcesAsync(vmPath, new[] {adapter.GetWmiText()}).ConfigureAwait(false);
                    }    
                }                    
            }                
        }

        /// <summary>
        /// Returns the first entry of the adapter's Connection array, or null when the property
        /// does not hold a string array; an empty array makes First throw.
        /// </summary>
        public static string GetSwitchPortPathV1(ManagementBaseObject adapter)
        {
            var connections = adapter.GetPropertyValue("Connection") as string[];
            return connections?.First();
        }

        /// <summary>
        /// Does nothing when the adapter has no failover settings. Otherwise the settings are
        /// rewritten for the chosen protocol and sent through the replication service, not through
        /// this service.
        /// </summary>
        private static async Task ModifyAdapterFailoverSettings(string vmPath, ManagementObject adapter, FailoverTcpIpSettings settings, ReplicationService replication)
        {
            using (var failover = adapter.RetryGetFirstOrDefaultRelated("Msvm_FailoverNetworkAdapterSettingData"))
            {
                if(failover == null) return;
                switch(settings.Protocol)
                {
                    case ProtocolIfType.IpV4V6:
                        // The static cases turn DHCP off; the default case clears every list and
                        // turns it on.
                        failover["IPAddresses"] = new[] {settings.Ip4.ToString(), settings.Ip6.ToString()};
                        failover["Subnets"] = new[] {settings.Subnet4.ToString(), settings.Subnet6.ToString(CultureInfo.InvariantCulture)};
                        // Missing gateways are dropped, so this array can hold zero, one or two
                        // entries.
                        failover["DefaultGateways"] = new[] {settings.DefaultGateway4, settings.DefaultGateway6}.Where(p => p != null).Select(p => p.ToString()).ToArray();
                        // IPv4 DNS servers are listed before IPv6 ones.
                        failover["DNSServers"] = settings.DnsServers4.Concat(settings.DnsServers6).Select(p => p.ToString()).ToArray();
                        failover["DHCPEnabled"] = false;
                        failover["ProtocolIFType"] = (ushort) settings.Protocol;
                        break;
                    case ProtocolIfType.IpV4:
                        failover["IPAddresses"] = new[] {settings.Ip4.ToString()};
                        failover["Subnets"] = new[] {settings.Subnet4.ToString()};
                        failover["DefaultGateways"] = settings.DefaultGateway4 == null ? new string[0] : new[] {settings.DefaultGateway4.ToString()};
                        failover["DNSServers"] = settings.DnsServers4.Select(p => p.ToString()).ToArray();
                        failover["DHCPEnabled"] = false;
                        failover["ProtocolIFType"] = (ushort) settings.Protocol;
                        break;
                    case ProtocolIfType.IpV6:
                        failover["IPAddresses"] = new[] {settings.Ip6.ToString()};
                        failover["Subnets"] = new[] {settings.Subnet6.ToString(CultureInfo.InvariantCulture)};
                        failover["DefaultGateways"] = settings.DefaultGateway6 == null ? new string[0] : new[] {settings.DefaultGateway6.ToString()};
                        failover["DNSServers"] = settings.DnsServers6.Select(p => p.ToString()).ToArray();
                        failover["DHCPEnabled"] = false;
                        failover["ProtocolIFType"] = (ushort) settings.Protocol;
                        break;
                    default:
                        // Any other protocol value clears all four lists and enables DHCP.
                        failover["IPAddresses"] = new string[0];
                        failover["Subnets"] = new string[0];
                        failover["DefaultGateways"] = new string[0];
                        failover["DNSServers"] = new string[0];
                        failover["DHCPEnabled"] = true;
                        failover["ProtocolIFType"] = (ushort) 0;
                        break;
                }
                await replication.SetFailoverNetworkAdapterSettings(vmPath, new[] {failover.GetCimText()}).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Applies VLAN, security, offload, bandwidth and replica settings to the adapter's switch
        /// port, then the MAC settings to the adapter. vmIsEnabled true skips every write that
        /// needs the VM to be off.
        /// </summary>
        public async Task ModifyAdapterSettingsAsync(string vmPath, string adapterPath, NetworkAdapterSetting adapterSettings, 
            bool vmIsEnabled = false, ReplicationService replication = null)
        {
            using (var adapter = CreateManagementObject(adapterPath))
            {
                // The adapter object decides the namespace here, not the IsV2 flag.
                if(!adapter.IsVirtualizationV2NamespaceObject())
                {
                    var portPath = GetSwitchPortPathV1(adapter);
                    if(!string.IsNullOrEmpty(portPath))
                    {
                        using(var port = CreateManagementObject(portPath))
                        {
                            // The VLAN is applied whether or not the VM runs, while spoofing is
                            // saved on the port with a direct put only when the VM is off.
                            await this.SetSwitchPortVlanAsync(port, adapterSettings.VlanId).ConfigureAwait(false);
                            if(!vmIsEnabled)
                            {
                                port["AllowMacSpoofing"] = adapterSettings.SpoofingEnabled;
                                port.RetryPut();
                            }
                        }
                    }
                }
                else
                {
                    // ClusterMonitored is set only on adapters whose class has it. It reaches the
                    // host together with the MAC modify below, which runs only while the VM is
                    // off.
                    if(adapter.ContainProperty("ClusterMonitored")) adapter["ClusterMonitored"] = adapterSettings.ClusterMonitored;

                    // The port allocation is fetched or created on the adapter's scope, and every
                    // feature change below targets it.
                    using(var vswms = new VirtualSwitchManagementService(adapter.Scope))
                    using(var port = vswms.GetOrCreateEthernetPortV2(adapter))
                    {
                        // Replica settings are written only when a replication service is given;
                        // the failover part also needs failover settings.
                        if(replication != null)
                        {
                            if(adapterSettings.FailoverSettings != null)
                            {
                                await ModifyAdapterFailoverSettings(vmPath, adapter, adapterSettings.FailoverSettings, replication).ConfigureAwait(false);
                            }
                            // A null TestReplicaSwitchName is written as is and sent in the modify
                            // call below.
                            port["TestReplicaSwitchName"] = adapterSettings.TestReplicaSwitchName;
                            await ModifyVirtualSystemResourcesAsync(vmPath, new[] {port.GetCimText()}).ConfigureAwait(false);
                        }
                        await this.SetSwitchPortVlanAsync(port, adapterSettings.VlanId).ConfigureAwait(false);
                        await ModifySwitchPortSecurityAsync(port, adapterSettings).ConfigureAwait(false);
                        // Legacy adapters skip offload and bandwidth, while security and VLAN are
                        // applied to both kinds.
                        if(!adapterSettings.IsLegacy)
                        {
                            await ModifySwitchPortOffloadAsync(port, adapterSettings).ConfigureAwait(false);
                            await ModifySwitchPortBandwidth(port, adapterSettings).ConfigureAwait(false);
                        }
                    }
                }
                // MAC settings are written only while the VM is off. An all-zero address goes with
                // a dynamic MAC.
                if(vmIsEnabled) return;
                adapter["StaticMacAddress"] = adapterSettings.IsStatic;
                adapter["Address"] = adapterSettings.IsStatic ? adapterSettings.Address : "000000000000";
                await ModifyVirtualSystemResourcesAsync(vmPath, new[] {adapter.GetWmiText()}).ConfigureAwait(false);
            }
        }
        
        /// <summary>
        /// Applies the minimum and maximum bandwidth to the port's bandwidth feature, adding,
        /// changing or removing that feature.
        /// </summary>
        private async Task ModifySwitchPortBandwidth(ManagementObject port, NetworkAdapterSetting settings)
        {
            using (var bandwidth = port.RetryGetFirstOrDefaultRelated("Msvm_EthernetSwitchPortBandwidthSettingData"))
            {
                if (settings.IsBandwidthEnabled)
                {
                    // Weight is set to 0 so the minimum is taken as an absolute reservation. Burst
                    // limit and burst size both reuse the maximum.
                    Action<ManagementObject> fillObject = band =>
                        {
                            band["Weight"] = 0;
                            // Example: a minimum of 100 and a maximum of 1000 give Reservation
                            // 100, Limit 1000, BurstLimit 1000 and BurstSize 1000.
                            band["Reservation"] = settings.BandwidthMin;
                            band["Limit"] = settings.BandwidthMax;
                            band["BurstLimit"] = settings.BandwidthMax;
                            band["BurstSize"] = settings.BandwidthMax;
                        };
                    // The feature is added when missing and modified when present; with bandwidth
                    // off it is removed if present.
                    if(bandwidth == null)
                    {
                        using(var newBand = Scope.CreateClassInstance("Msvm_EthernetSwitchPortBandwidthSettingData"))
                        {
                            fillObject(newBand);
                            await this.AddFeatureSettings(port.ToString(), newBand.GetCimText()).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        fillObject(bandwidth);
                        await ModifyFeatureSettings(bandwidth.GetCimText()).ConfigureAwait(false);
                    }
                }
                else
                {
                    if(bandwidth == null) return;
                    await RemoveFeatureSettings(bandwidth.Path.Path).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Skipped for V1 ports. Otherwise the security feature is added when the port has none and
        /// modified when it has one; the adapter settings fill it in both cases.
        /// </summary>
        private async Task ModifySwitchPortSecurityAsync(ManagementObject switchPort, NetworkAdapterSetting adapterSettings)
        {
            if(!switchPort.IsVirtualizationV2NamespaceObject()) return;
            using(var securitySettings = switchPort.RetryGetFirstOrDefaultRelated("Msvm_EthernetSwitchPortSecuritySettingData"))
            {
                if(securitySettings == null)
                {
                    using(var newSecuritySettings = switchPort.Scope.CreateClassInstance("Msvm_EthernetSwitchPortSecuritySettingData"))
                    {
                        adapterSettings.SetSecurityAdapterSettings(newSecuritySettings);
                        await this.AddFeatureSettings(switchPort.ToString(), newSecuritySettings.GetCimText()).ConfigureAwait(false);
                    }
                }
                else
                {
                    adapterSettings.SetSecurityAdapterSettings(securitySettings);
                    await this.ModifyFeatureSettings(securitySettings.GetCimText()).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Skipped for V1 ports; otherwise the same add-or-modify pattern as security, filled by
        /// SettOffloadSettings.
        /// </summary>
        private async Task ModifySwitchPortOffloadAsync(ManagementObject switchPort, NetworkAdapterSetting adapterSettings)
        {
            if(!switchPort.IsVirtualizationV2NamespaceObject()) return;
            using(var offloadSettings = switchPort.RetryGetFirstOrDefaultRelated("Msvm_EthernetSwitchPortOffloadSettingData"))
            {
                if(offloadSettings == null)
                {
                    using(var newOffloadSettings = switchPort.Scope.CreateClassInstance("Msvm_EthernetSwitchPortOffloadSettingData"))
                    {
                        SettOffloadSettings(newOffloadSettings, adapterSettings);
                        await this.AddFeatureSettings(switchPort.ToString(), newOffloadSettings.GetCimText()).ConfigureAwait(false);
                    }
                }
                else
                {
                    SettOffloadSettings(offloadSettings, adapterSettings);
                    await this.ModifyFeatureSettings(offloadSettings.GetCimText()).ConfigureAwait(false);
                }
            }
        }    

        private static void SettOffloadSettings(ManagementBaseObject offloadSettings, NetworkAdapterSetting adapterSettings)
        {
            // Weights of 100 and 0 act as on and off.
            offloadSettings["VMQOffloadWeight"] = adapterSettings.VmqEnabled ? 100 : 0;
            // The IPsec limit is copied as a number, unlike the two weights, which are switched
            // between 100 and 0.
            offloadSettings["IPSecOffloadLimit"] = adapterSettings.OffloadLimit;
            offloadSettings["IOVOffloadWeight"] = adapterSettings.IovOffloadingEnabled ? 100 : 0;
        }

        /// <summary>
        /// These instance overloads bind the static feature helpers to this service's object.
        /// </summary>
        private Task<InvokeResult> AddFeatureSettings(string port, params string[] settings)
        {
            return AddFeatureSettings(ManagementServiceInstance, port, settings);
        }

        private Task<InvokeResult> ModifyFeatureSettings(params string[] settings)
        {
            return ModifyFeatureSettings(ManagementServiceInstance, settings);
        }

        private Task<InvokeResult> RemoveFeatureSettings(params string[] settings)
        {
            return RemoveFeatureSettings(ManagementServiceInstance, settings);
        }

        /// <summary>
        /// The in-parameters are disposed when the task is returned, after the invoke has been
        /// started with them. The raw InvokeResult task goes back to the caller.
        /// </summary>
        private static Task<InvokeResult> AddFeatureSettings(ManagementObject service, string port, params string[] settings)
        {
            using(var inParams = service.RetryGetMethodParameters("AddFeatureSettings"))
            {
                inParams["AffectedConfiguration"] = port;
                inParams["FeatureSettings"] = settings;
                return InvokeMethodAsync(service, "AddFeatureSettings", inParams);
            }
        }

        private static Task<InvokeResult> ModifyFeatureSettings(ManagementObject service, params string[] settings)
        {
            using(var inParams = service.RetryGetMethodParameters("ModifyFeatureSettings"))
            {
                inParams["FeatureSettings"] = settings;
                return InvokeMethodAsync(service, "ModifyFeatureSettings", inParams);
            }            
        }

        private static Task<InvokeResult> RemoveFeatureSettings(ManagementObject service, params string[] settings)
        {
            using(var inParams = service.RetryGetMethodParameters("RemoveFeatureSettings"))
            {
                inParams["FeatureSettings"] = settings;
                return InvokeMethodAsync(service, "RemoveFeatureSettings", inParams);
            }
        }

        private Task SetSwitchPortVlanAsync(ManagementObject switchPort, ushort vlanId)
        {
            return SetSwitchPortVlanAsync(switchPort, vlanId, ManagementServiceInstance);
        }

        /// <summary>
        /// V2 works through the port's VLAN feature. V1 edits the VLAN endpoint's settings directly
        /// and saves them with a put, writing a zero id as well.
        /// </summary>
        public static async Task SetSwitchPortVlanAsync(ManagementObject switchPort, ushort vlanId, ManagementObject service)
        {
            if(switchPort.IsVirtualizationV2NamespaceObject())
            {
                using(var vlanSettings = switchPort.RetryGetFirstOrDefaultRelated("Msvm_EthernetSwitchPortVlanSettingData"))
                {
                    // VLAN id 0 means no VLAN: a missing setting stays missing, and an existing
                    // one is removed.
                    if(vlanSettings == null)
                    {
                        // Example: vlanId 0 with no setting does nothing, while vlanId 10 adds a
                        // setting with AccessVlanId 10.
                        if(vlanId > 0)
                        {
                            using(var featureSettings = switchPort.Scope.CreateClassInstance("Msvm_EthernetSwitchPortVlanSettingData"))
                            {
                                featureSettings["AccessVlanId"] = vlanId;
                                // Operation mode 1 is written with every access VLAN id.
                                featureSettings["OperationMode"] = 1u;
                                await AddFeatureSettings(service, switchPort.ToString(), featureSettings.GetCimText()).ConfigureAwait(false);
                            }
                        }
                    }
                    else
                    {
                        // vlanId 0 removes the feature by its path; any other id updates the id
                        // and mode in place.
                        if(vlanId == 0)
                            await RemoveFeatureSettings(service, new[] {vlanSettings.Path.Path}).ConfigureAwait(false);
                        else
                        {
                            vlanSettings["AccessVlanId"] = vlanId;
                            vlanSettings["OperationMode"] = 1u;
                            await ModifyFeatureSettings(service, vlanSettings.GetCimText()).ConfigureAwait(false);
                        }
                    }
                }
            }
            else
            {
                // V1 expects the port to have a VLAN endpoint and that endpoint to have settings;
                // RetryGetFirstRelated is used for both.
                using(var vlan = switchPort.RetryGetFirstRelated("Msvm_VLANEndpoint"))
                {
                    using(var vlanSettings = vlan.RetryGetFirstRelated("Msvm_VLANEndpointSettingData"))
                    {
                        vlanSettings["AccessVLAN"] = vlanId;
                        vlanSettings.RetryPut();
                    }
                }
            }
        }

        /// <summary>
        /// Connects an adapter to a switch. V2 works through the adapter's port allocation, and V1
        /// through a newly created switch port.
        /// </summary>
        public async Task ConnectAdapterToSwitchAsync(VirtualSwitchManagementService switchManagementService, string vmSettingsPath, 
                                                        string adapterPath, string ethernetSwitchPath, string portName, bool vmIsDisabled = true, bool createPort = true)
        {
            using (var adapter = CreateManagementObject(adapterPath))
            {
                if (IsV2)
                {
                    using (var port = switchManagementService.GetEthernetPortAllocationSettingData(adapter))
                    {
                        // With no port allocation yet, a default one is created, linked to the
                        // adapter and connected; with one, it is re-pointed at the switch and
                        // enabled.
                        if (port == null)
                        {
                            using (var portSettings = switchManagementService.GetDefaultEthernetPortAllocationSettingData())
                            {
                                await CreateEthernetPortV2Async(portSettings, adapter, vmSettingsPath, ethernetSwitchPath).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            // The true flag selects the V2 form of connection, as in
                            // CreateEthernetPortV2Async.
                            VirtCommonHelper.SetConnection(true, port, ethernetSwitchPath);
                            port["EnabledState"] = EnabledState.Enabled;
                            await ModifyVirtualSystemResourcesAsync(vmSettingsPath, new[] { port.GetWmiText() }).ConfigureAwait(false);
                        }
                    }
                }
                else
                {
                    // V1 creates a new switch port on every call, with a new Guid as its name and
                    // portName as its display name.
                    using(var port = await switchManagementService.CreateSwitchPortAsync(ethernetSwitchPath, Guid.NewGuid().ToString(), portName).ConfigureAwait(false))
                    {
                        // With the VM off, the adapter's connection is set to the new port. With
                        // it running, the port is connected live to the adapter's LAN endpoint,
                        // and a failed connect throws.
                        if(vmIsDisabled)
                        {
                            VirtCommonHelper.SetConnection(false, adapter, port.ToString());
                            await ModifyVirtualSystemResourcesAsync(vmSettingsPath, new[] {adapter.GetCimText()}).ConfigureAwait(false);
                        }
                        else
                        {
                            using(var ethernetPort = adapter.RetryGetFirstRelated("Msvm_SyntheticEthernetPort"))
                            using(var lanEndpoint = ethernetPort.RetryGetFirstRelated("Msvm_VmLANEndpoint"))
                            {
                                if(!await switchManagementService.ConnectSwitchPortAsync(port.ToString(), lanEndpoint.ToString()).ConfigureAwait(false))
                                    throw new InvalidOperationException($"Failed to connect adapter {adapter} to switchport {port}");
                            }
                        }
                    }
                }
            }
        }

        public async Task<string> AddAdapterAsync(VirtualSwitchManagementService switchManagementService, string vmPath, string vmSettingsPath, 
            NetworkAdapterSetting adapterSettings, string connection = null, ReplicationService replication = null)
        {
            // The adapter template depends on the namespace and on whether it is a legacy adapter.
            // Only synthetic adapters get a fresh identifier.
            using (ManagementObject adapterToAdd = IsV2 ?
                                                        adapterSettings.IsLegacy ?
                                                            switchManagementService.GetDefaultEmulatedAdapter() :
                                                            switchManagementService.GetDefaultSyntheticAdapter() :
                                                        adapterSettings.IsLegacy ?
                                                            GetDefaultEmulatedEthernet() :
                                                            GetDefaultSyntheticEthernet())
            {
                // Format "B" writes the Guid in braces, with hyphens between its groups.
                if(!adapterSettings.IsLegacy) adapterToAdd["VirtualSystemIdentifiers"] = new[] {Guid.NewGuid().ToString("B")};
                adapterToAdd["ElementName"] = adapterSettings.IsLegacy ? "Legacy Network Adapter" : "Network Adapter";
                adapterToAdd["StaticMacAddress"] = adapterSettings.IsStatic;
                adapterToAdd["Address"] = adapterSettings.IsStatic ? adapterSettings.Address : "000000000000";
                if (IsV2 && adapterToAdd.ContainProperty("ClusterMonitored")) adapterToAdd["ClusterMonitored"] = adapterSettings.ClusterMonitored;
                // Only V1 sets Connection at creation, through a new switch port; V2 connects
                // later through the port allocation.
                if(!string.IsNullOrEmpty(connection) && !IsV2)
                {
                    using(var port = await switchManagementService.CreateSwitchPortAsync(connection, Guid.NewGuid().ToString(), "VM port").ConfigureAwait(false))
                    {
                        adapterToAdd["Connection"] = new[] {port.ToString()};
                    }
                }
                // V2 adds to the settings path, V1 to the VM path. A failed add makes First throw
                // on the null result.
                var newAdapterPath = (await AddVirtualSystemResourcesAsync(IsV2 ? vmSettingsPath : vmPath, new[] {adapterToAdd.GetWmiText()}).ConfigureAwait(false)).First();
                // On V2 a port allocation is added for the new adapter every time; it is disabled
                // when connection is empty.
                if(IsV2)
                {
                    using (var adapter = CreateManagementObject(newAdapterPath))
                    {
                        using (var portSettings = switchManagementService.GetDefaultEthernetPortAllocationSettingData())
                        {
                            await CreateEthernetPortV2Async(portSettings, adapter, vmSettingsPath, connection).ConfigureAwait(false);
                        }
                    }
                }                
                // Passing true as the enabled flag skips the final MAC write, which was already
                // set when the adapter was created.
                await ModifyAdapterSettingsAsync(vmPath, newAdapterPath, adapterSettings, true, replication).ConfigureAwait(false);
                // The returned path is the first resulting resource path from the add call.
                return newAdapterPath;
            }
        }

        /// <summary>
        /// Parent is set to the adapter object itself. A failed add gives null, and indexing it
        /// throws NullReferenceException; otherwise the first resulting path is returned.
        /// </summary>
        internal async Task<string> CreateEthernetPortV2Async(ManagementObject portSettings, ManagementObject adapter, string vmSettingsPath, string switchPath = null)
        {
            portSettings["Parent"] = adapter;
            // A port with no switch is added disabled, so the adapter exists without being
            // connected.
            portSettings["EnabledState"] = string.IsNullOrEmpty(switchPath) ? EnabledState.Disabled : EnabledState.Enabled;
            VirtCommonHelper.SetConnection(true, portSettings, switchPath);
            var portPath = await AddVirtualSystemResourcesAsync(vmSettingsPath, new[] { portSettings.GetWmiText() }).ConfigureAwait(false);
            return portPath[0];
        }

        /// <summary>
        /// Adds a synthetic adapter with a new braced identifier and no static MAC to the VM's
        /// realized settings, without creating a switch port.
        /// </summary>
        public async Task<ManagementObject> AddSyntheticAdapterAsync(ManagementObject virtualMachine)
        {
            using (var switchManagementService = new VirtualSwitchManagementService(Scope))
            using (var virtualMachineSettings = VirtCommonHelper.GetVirtualSystemSettingData(virtualMachine, "Microsoft:Hyper-V:System:Realized"))
            using (ManagementObject adapterToAdd = switchManagementService.GetDefaultSyntheticAdapter())
            {
                adapterToAdd["VirtualSystemIdentifiers"] = new[] { Guid.NewGuid().ToString("B") };
                adapterToAdd["ElementName"] = "Network Adapter";
                adapterToAdd["StaticMacAddress"] = false;
                var newResources = await AddVirtualSystemResourcesAsync(virtualMachineSettings.Path.Path,
                    new[] { adapterToAdd.GetWmiText() }).ConfigureAwait(false);

                // The added adapter is returned undisposed; the caller owns it.
                var addedAdapter = Scope.CreateManagementObject(newResources[0]);
                // RetryGet loads the new object's properties before it is handed back.
                addedAdapter.RetryGet();
                return addedAdapter;
            }
        }

        /// <summary>
        /// Throws for a non-V2 scope before any query. GetSupportedVmVersions and IsVmUpgradable
        /// reach this when the cache is empty, so they throw there too.
        /// </summary>
        private ManagementObject GetCapabilitiesObject()
        {
            Scope.ThrowNotSupportedExceptionIfNotV2();
            return ManagementServiceInstance.RetryGetFirstRelated("Msvm_VirtualSystemManagementCapabilities", "Msvm_ElementCapabilities");
        }

        public IReadOnlyList<Tuple<string, System.Version>> GetSupportedVmVersions()
        {
            const string captionName = "Supported Virtual Machine Configuration Version";

            var vmVersions = new List<Tuple<string, System.Version>>();
            // The versions are read once per instance and cached. Later calls return the cached
            // list even if the host changes.
            if(_supportedVmVersions == null)
            {
                using (var capObj = GetCapabilitiesObject())
                foreach (var vmDefine in capObj.RetryGetRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineCapabilities"))
                {
                    using (vmDefine)
                    {
                        var vmType = vmDefine.TryGetPropertyValue<string>("Caption");
                        // Only definitions whose Caption matches this exact text count as
                        // supported versions.
                        if (vmType != captionName) continue;

                        var vmName = vmDefine.TryGetPropertyValue<string>("ElementName");
                        // GetVmVersion gives 3.0 for a definition without a Version, so such an
                        // entry passes the check below and is kept.
                        var version = GetVmVersion(vmDefine);
                        // Settings whose version has major 0 are skipped.
                        if (version.Major > 0) vmVersions.Add(new Tuple<string, System.Version>(vmName, version));
                    }
                }
                // An empty list is cached as well, so a host with no matching definitions is not
                // queried again by this instance.
                _supportedVmVersions = vmVersions;
            }

            return _supportedVmVersions;
        }

        /// <summary>
        /// With a VM, only its terminal connections are read through the association; without one,
        /// every terminal connection in the scope. Each WMI object is disposed right after it is
        /// wrapped.
        /// </summary>
        public IReadOnlyList<TerminalConnection> GetTerminalConnections(ManagementObject vm = null)
        {
            var connections = new List<TerminalConnection>();
            using (var systemTerminals = vm != null
                ? vm.RetryGetRelated("Msvm_TerminalConnection", "Msvm_SystemTerminalConnection")
                : Scope.GetWmiObjects("Msvm_TerminalConnection"))
            {
                foreach (var systemTerminal in systemTerminals.Cast<ManagementObject>())
                {
                    using (systemTerminal)
                        connections.Add(new TerminalConnection(systemTerminal));
                }
            }
            return connections;
        }
    }
}
