/*
 * Gathers the values shown in one VM's summary: status strings, guest network addresses, disk
 * usage per storage, and which switch each network adapter uses. The constructor runs UpdateInfo
 * at once. UpdateInfo fills the quick string properties and reports whether any public property
 * changed, by comparing an XOR hash of all property values before and after the update.
 * UpdateDetailedInfo is the heavier step: it refreshes guest addresses on every call, but builds
 * the storage and network dictionaries only while they are null, so once set they stay cached.
 * Cancellation through the shared token stops quietly and leaves properties as far as they got;
 * other failures are logged, and for storage and network they are replaced by empty dictionaries.
 */
using log4net;
using System;
using LorreTro.Helpers;
using LorreTro.Virtualization;
using System.Reflection;
using LorreTro.Manager.Interfaces;
using System.Collections.Generic;
using System.Linq;
using LorreTro.Virtualization.Exceptions;
using System.Threading;
using LorreTro.WMI;
using System.Management;
using System.Threading.Tasks;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Replication;
using System.IO;

namespace LorreTro.Summary.Plugin
{
    internal class VmSummaryInfo
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IHyperVManager _hyperVManager;
        private readonly CancellationToken _ct;
        private readonly VMInfo _vmInfo;
        /// <summary>
        /// Null until GetVmStorageInfo finishes. Each key is a storage location and each value is
        /// the total bytes of the VM's files on it; ConfigStorageInfo follows the same rules.
        /// </summary>
        public Dictionary<StorageInfo, ulong> DataStorageInfo { get; private set; }
        public Dictionary<StorageInfo, ulong> ConfigStorageInfo { get; private set; }
        /// <summary>
        /// Maps each network adapter to its switch and connection type; stays null until
        /// GetNetworkInfoAsync finishes or fails.
        /// </summary>
        public Dictionary<VmResources, Tuple<NetworkSwitchId, SwitchConnectionType>> NetworkInfo { get; private set; }

        public VmSummaryInfo(IHyperVManager hyperVManager, VMInfo vmInfo, CancellationToken ct)
        {
            _hyperVManager = hyperVManager;
            _ct = ct;
            _vmInfo = vmInfo;
            // Runs synchronously, so construction can block on a status query when the VM has no
            // summary yet; the returned change flag is discarded here.
            UpdateInfo();
        }

        private void UpdateSummary()
        {
            // Blocks until the status request for this single VM completes; UpdateInfo then
            // rereads _vmInfo.Summary and copes with it still being null.
            _hyperVManager.GetVmStatusesAsync(new List<VMInfo>() { _vmInfo }, _ct).WaitFinished();
        }

        public static List<VmAction> GetVmActions(VMInfo vmInfo)
        {
            var vmCommands = new VmCommandState();
            // Computes command availability from vmInfo's current state, which IsAvailable then
            // reports for each candidate action.
            vmCommands.UpdateVmCommandState(vmInfo, false);
            // TakeWhile relies on enum declaration order: only actions declared before
            // Connect are offered, and Unknown is dropped.
            return ((VmAction[])Enum.GetValues(typeof(VmAction))).TakeWhile(vmAction => vmAction != VmAction.Connect).Where(vmAction => vmAction != VmAction.Unknown && vmCommands.IsAvailable(vmAction)).ToList();
        }

        public bool UpdateInfo()
        {
            // The hash is taken before the try, so a cancellation or missing VM partway through
            // still returns whether the partial updates changed anything.
            var currentHashCode = GetCurrentPropetiesHashCode();
            try
            {
                Host = _vmInfo.Host.ToString();
                State = _vmInfo.StateText;

                if (_vmInfo.Summary == null)
                    UpdateSummary();
                Generation = ((int)_vmInfo.GetGeneration()).ToString();

                _ct.ThrowIfCancellationRequested();
                IntegrationServicesInfo = _vmInfo.GetIntergrationServicesInfo();

                var summary = _vmInfo.Summary;
                // Resetting first keeps a stopped VM from showing stale load or memory values. It
                // also clears DnsName and IpAddresses, which stay empty until UpdateDetailedInfo
                // runs again.
                DnsName = ActiveTasks = IpAddresses = MemoryUsage = ProcessorLoad = GuestVersion = Notes = string.Empty;

                _ct.ThrowIfCancellationRequested();
                if (summary != null)
                {
                    Notes = summary.Notes ?? string.Empty;
                    // Guest OS, processor load and memory usage are filled only for a running VM;
                    // otherwise they stay empty, while notes and job status are always copied.
                    if (_vmInfo.IsRunning)
                    {
                        GuestVersion = summary.GuestOperatingSystem ?? string.Empty;
                        ProcessorLoad = summary.ProcessorLoad.ToString();
                        MemoryUsage = summary.MemoryUsageText;
                    }
                    ActiveTasks = summary.JobStatus;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (VmNotFoundException exc)
            {
                // Only a missing VM is logged; any other exception propagates to the caller,
                // including out of the constructor.
                Log.WarnFormat("Update VM summary information failed. Error: {0}", exc.Message);
            }

            return currentHashCode != GetCurrentPropetiesHashCode();
        }

        public void UpdateDetailedInfo()
        {
            try
            {
                if (_vmInfo.KvpGuestIntrinsicItems != null)
                {
                    _vmInfo.KvpGuestIntrinsicItems.UpdateAddresses(_hyperVManager, _vmInfo);
                    DnsName = _vmInfo.KvpGuestIntrinsicItems.FullyQualifiedDomainName ?? string.Empty;
                    // With IPv4 "A" and IPv6 "B" the result is "A, B"; with an empty IPv6 value it
                    // is the IPv4 value alone.
                    IpAddresses = string.IsNullOrEmpty(_vmInfo.KvpGuestIntrinsicItems.NetworkAddressIPv6)
                        ? _vmInfo.KvpGuestIntrinsicItems.NetworkAddressIPv4
                        : _vmInfo.KvpGuestIntrinsicItems.NetworkAddressIPv4 + ", " +
                          _vmInfo.KvpGuestIntrinsicItems.NetworkAddressIPv6;
                }
                _ct.ThrowIfCancellationRequested();

                // Failure sets both dictionaries to empty, so they are not retried; cancellation
                // leaves one or both null, so the next call recomputes both.
                if (DataStorageInfo == null || ConfigStorageInfo == null)
                    GetVmStorageInfo(_ct);

                _ct.ThrowIfCancellationRequested();
                // Blocks on the async query; it is skipped once NetworkInfo is set, including the
                // empty result left by a failure.
                if (NetworkInfo == null)
                    GetNetworkInfoAsync(_ct).WaitFinished();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exc)
            {
                // Errors other than cancellation are logged and swallowed, so callers cannot tell
                // a failed refresh from a successful one.
                Log.Error($"{"UpdateDetailedInfo"} failed", exc);
            }
        }

        private int GetCurrentPropetiesHashCode()
        {
            var props = GetType().GetProperties();
            // XORs the hash codes of every public property found by reflection, the three
            // dictionaries included; null values contribute 0. For example, hashes 5 and 3 combine
            // to 5 ^ 3 = 6.
            return props.Select(prop => prop.GetValue(this)).Aggregate(0, (current, propValue) => current ^ (propValue != null ? propValue.GetHashCode() : 0));
        }

        //Summary
        public string Notes { get; private set; }
        public string GuestVersion { get; private set; }
        public string Host { get; private set; }
        public string State { get; private set; }
        public string ProcessorLoad { get; private set; }
        public string MemoryUsage { get; private set; }
        public string Generation { get; private set; }
        public string IntegrationServicesInfo { get; private set; }
        public string IpAddresses { get; private set; }
        public string DnsName { get; private set; }
        public string ActiveTasks { get; private set; }

        /// <summary>
        /// Groups file paths by the storage they sit on, sums their sizes, and maps each group to a
        /// StorageInfo from storageInfos.
        /// </summary>
        private Dictionary<StorageInfo, ulong> GetFilesStorageInfo(ManagementScope scope, string info, IEnumerable<string> filePaths, IReadOnlyList<StorageInfo> storageInfos)
        {
            var cimScope = scope.GetScope(WmiConnectionType.CIM);
            var csvPaths = storageInfos.Where(s => s.IsCsv).Select(s => s.Caption).ToArray();
            var folders = new Dictionary<string, List<string>>();
            foreach (var filePath in filePaths)
            {
                // The path root is the default group. When the path starts, ignoring case, with a
                // cluster shared volume caption, the first such caption is used instead, so files
                // under a shared volume group under that volume rather than under the drive root.
                var folderPath = filePath.GetPathRoot();
                if (csvPaths.Any())
                {
                    foreach (var csvPath in csvPaths)
                    {
                        if (filePath.Trim().ToUpper().StartsWith(csvPath.ToUpper()))
                        {
                            folderPath = csvPath;
                            break;
                        }
                    }
                }
                // Paths with no resolvable root are dropped and counted nowhere.
                if (!string.IsNullOrEmpty(folderPath))
                {
                    if (!folders.ContainsKey(folderPath))
                        folders[folderPath] = new List<string>();
                    folders[folderPath].Add(filePath);
                }
            }
            var dic = new Dictionary<StorageInfo, ulong>();
            foreach (var storagePath in folders.Keys)
            {
                // Files whose size lookup fails add 0, so a group of a 10-byte file and an
                // unreadable file totals 10.
                var totalBytes = folders[storagePath].Aggregate(0ul, (current, path) => current + GetFileSize(cimScope, path));
                Log.DebugFormat("Total {0} size of VM '{1}' on '{2}': {3}, host: '{4}'", info, _vmInfo.VmName, storagePath, totalBytes.ToPrettySize(), cimScope.GetServer());
                // UNC roots get a new StorageInfo. Local roots must match a known caption,
                // ignoring case and leading or trailing backslashes; a root with no match is
                // logged and left out of the result.
                var storage = storagePath.IsUncPath()
                    ? new StorageInfo(storagePath)
                    : storageInfos.FirstOrDefault(s => string.Equals(s.Caption.Trim('\\'), storagePath.Trim('\\'), StringComparison.OrdinalIgnoreCase));
                if (storage == null)
                {
                    Log.WarnFormat("Can't find storage information for root path: '{0}' on '{1}'", storagePath, cimScope.GetServer());
                    continue;
                }
                dic.Add(storage, totalBytes);
            }
            return dic;
        }

        /// <summary>
        /// Callable directly as well as from UpdateDetailedInfo. The storage list is read once and
        /// shared by the data and config calculations.
        /// </summary>
        public void GetVmStorageInfo(CancellationToken ct)
        {
            try
            {
                var scope = _vmInfo.Host.GetScope(WmiConnectionType.CIM);
                Log.DebugFormat("Calculate data storage size for '{0}'", _vmInfo.GetVmInformation());
                var storageInfo = StorageInfo.GetStorageInfo(scope);
                ct.ThrowIfCancellationRequested();
                DataStorageInfo = GetFilesStorageInfo(scope, "data files", VirtCommonHelper.GetVmHardDiskPaths(_vmInfo.Scope, _vmInfo.VmId), storageInfo);
                ct.ThrowIfCancellationRequested();
                Log.DebugFormat("Calculate config storage size for '{0}'", _vmInfo.GetVmInformation());
                // If cancellation happens between the two calculations, DataStorageInfo is set and
                // ConfigStorageInfo stays null.
                ConfigStorageInfo = GetFilesStorageInfo(scope, "config files", _vmInfo.GetVm().GetAllVmConfigRelatedFiles(), storageInfo);

            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exc)
            {
                if (exc is InvalidOperationException)
                    Log.WarnFormat("{0}. Error: {1}", "Get VM storage information failed", ErrorHelper.GetDetailedErrorMessage(exc));
                else
                    Log.Error("Get VM storage information failed", exc);
                // Both properties receive the same empty dictionary instance; being non-null, it
                // stops UpdateDetailedInfo from retrying.
                DataStorageInfo = ConfigStorageInfo = new Dictionary<StorageInfo, ulong>();
            }
        }

        private static ulong GetFileSize(ManagementScope cimScope, string path)
        {
            try
            {
                // Any failure, such as a missing file, is logged at debug level and turns into a
                // size of 0.
                return cimScope.GetFileSize(path);
            }
            catch (Exception exc)
            {
                Log.DebugFormat("Get file size on '{0}' failed for path '{1}. Error: {2}", cimScope.GetServer(), path, exc.Message);
            }
            return 0;
        }

        public async Task GetNetworkInfoAsync(CancellationToken ct)
        {
            try
            {
                // No replication info is passed, so the adapters come from the VM's settings
                // alone.
                var networkAdapters = await _hyperVManager.GetNetworkAdaptersAsync(_vmInfo.GetSettings(), (VmReplicationInfo)null).ConfigureAwait(continueOnCapturedContext: false);
                var networkSwitches = new List<NetworkSwitchId>();
                ct.ThrowIfCancellationRequested();
                networkSwitches.AddRange(await _hyperVManager.GetVirtualNetworkSwitchesAsync(_vmInfo.Host).ConfigureAwait(continueOnCapturedContext: false));
                // Caches connection types per switch, so several adapters on one switch cause only
                // one GetSwitch and GetSwitchInfo query.
                var resolvedSwithes = new Dictionary<NetworkSwitchId, SwitchConnectionType>();
                var networkInfo = new Dictionary<VmResources, Tuple<NetworkSwitchId, SwitchConnectionType>>();
                ct.ThrowIfCancellationRequested();
                using (var vswms = new VirtualSwitchManagementService(_vmInfo.Scope))
                {
                    foreach (var networkAdapter in networkAdapters)
                    {
                        ct.ThrowIfCancellationRequested();
                        // An adapter is matched to a switch when its Connection equals the
                        // switch's WMI path; with no match it is reported against the
                        // not-connected switch id.
                        var networkSwitchId = networkSwitches.FirstOrDefault(s => s.WmiPath == networkAdapter.Connection);
                        // The default connection type is kept for adapters without a matching
                        // switch.
                        SwitchConnectionType connectionType = default(SwitchConnectionType);
                        if (networkSwitchId != null)
                        {
                            if (resolvedSwithes.ContainsKey(networkSwitchId))
                                connectionType = resolvedSwithes[networkSwitchId];
                            else
                            {
                                using (var sw = vswms.GetSwitch(networkSwitchId))
                                {
                                    var info = vswms.GetSwitchInfo(sw, networkSwitchId);
                                    connectionType = info.Type;
                                }
                                resolvedSwithes.Add(networkSwitchId, connectionType);
                            }
                        }
                        else
                            networkSwitchId = _hyperVManager.GetNotConnectedSwitchId();
                        // A duplicate adapter key would make Add throw; the catch below would then
                        // log it and leave NetworkInfo empty.
                        networkInfo.Add(networkAdapter, new Tuple<NetworkSwitchId, SwitchConnectionType>(networkSwitchId, connectionType));
                    }
                }
                // Assigned only after every adapter is processed, so a partial map is never
                // exposed; cancellation leaves NetworkInfo null so a later call retries.
                NetworkInfo = networkInfo;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exc)
            {
                if (exc is InvalidOperationException || exc is ManagementException)
                    Log.WarnFormat("{0}. Error: {1}", "Get Network information failed", ErrorHelper.GetDetailedErrorMessage(exc));
                else
                    Log.Error("Get Network information failed", exc);
                // An empty map, unlike null, stops UpdateDetailedInfo from querying again.
                NetworkInfo = new Dictionary<VmResources, Tuple<NetworkSwitchId, SwitchConnectionType>>();
            }
        }
    }
}
