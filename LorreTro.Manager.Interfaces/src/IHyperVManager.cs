/*
 * Contract for the central Hyper-V manager, which reaches hosts and clusters through WMI
 * management scopes. It covers VM lifecycle, snapshots, virtual disks, network switches,
 * migration, replication, cluster nodes and monitoring history. It extends ITaskList so background
 * work can be queued, and it raises typed events for VM list, status, state, guest key-value
 * items, cluster nodes, clone or export status, host state and added tasks. Several shared
 * collections come with a companion Sync object that callers lock on. Many operations take either
 * a Host plus a VM Guid or a VMInfo, and many are asynchronous with an optional CancellationToken
 * and IProgress<int>.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Helpers;
using LorreTro.Helpers.Notifications;
using LorreTro.Manager.Interfaces.Optimizer;
using static LorreTro.Manager.Tools.ProductInfo;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Performance;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;
using LorreTro.WMI.Exceptions;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Because it inherits ITaskList, AddToTaskList is part of this contract. It also inherits
    /// IDisposable, and Close is declared as a separate member; the interface does not tie the
    /// order of Close and Dispose.
    /// </summary>
    public interface IHyperVManager: ITaskList, IDisposable
    {
        event EventHandler<VmListChangedEventArgs> VmListChanged;
        event EventHandler<VmStatusChangedEventArgs> VmStatusChanged;
        event EventHandler<VmKvpGuestItemsChangedEventArgs> VmKvpGuestItemsChanged;
        event EventHandler<VmStateChangedEventArgs> VmStateChanged;
        event EventHandler<ClusterNodesUpdatedEventArgs> ClusterNodeChanged;
        event EventHandler<CloneExportStatusChangedEventArgs> CloneExportStatusChanged;
        event EventHandler<TaskAddedToListEventArgs> TaskAddedToList;
        event EventHandler<HostStateChangedEventArgs> HostStateChanged;
        event EventHandler<SignalToOptimizerEventArgs> OptimizerSignal;

        /// <summary>
        /// These four events use the plain EventHandler with no payload. A handler must therefore
        /// read the related state itself, for example CylenoEventList, StarwindEventList or
        /// OptimizerSettings.
        /// </summary>
        event EventHandler MonitorAlarm;
        event EventHandler MonitorCylenoEvent;
        event EventHandler MonitorStarwindEvent;
        event EventHandler OptimizerSettingsChanged;

        string RemoteFileCopyMethod { get; set; }

        /// <summary>
        /// Exposed beside CylenoEventList for callers to lock on while reading or changing that
        /// list. Every caller must use this same object.
        /// </summary>
        object SyncCylenoEventList { get; }
        ICollection<CylenoLogEntry> CylenoEventList { get; }

        /// <summary>
        /// Pairs with StarwindEventList the same way SyncCylenoEventList pairs with CylenoEventList.
        /// </summary>
        object SyncStarwindEventList { get; }
        ICollection<StarwindLogEntry> StarwindEventList { get; }
        
        /// <summary>
        /// The same lock-object pairing applies here. Unlike the two event lists, NotificationList
        /// is exposed as the concrete FixedSizeList type rather than as an interface.
        /// </summary>
        object SyncNotificationList { get; }
        FixedSizeList<AlarmContainer> NotificationList { get; }

        /// <summary>
        /// The whole settings object can be read and replaced. SignalSettingsChanged is a separate
        /// member, so assigning this property and signalling a change are two distinct calls.
        /// </summary>
        OptimizerSettings OptimizerSettings { get; set; }

        WmiOperatingSystem LocalOperatingSystem { get; }
        bool IgnoreDefaultPathOnClusterNode { get; }
        bool UseVmConsole { get; }

        /// <summary>
        /// ObservableCollection is not thread-safe, and it raises CollectionChanged on whichever
        /// thread modifies it. Code bound to this list must account for the thread on which tasks
        /// are added.
        /// </summary>
        ObservableCollection<BackgroundTask> TaskList { get; }        

        /// <summary>
        /// Follows the same Sync pattern as the event lists. MonitorData is a mutable Dictionary of
        /// Lists keyed by Guid, and neither type is safe for concurrent writes, so every reader and
        /// writer should hold SyncMonitorData.
        /// </summary>
        object SyncMonitorData { get; }
        Dictionary<Guid, List<MonitorData>> MonitorData { get; }

        IEnumerable<VmTemplateSettings> VmTemplates { get; }
        void AddTemplateToDb(VmTemplateSettings template);
        /// <summary>
        /// Exposes the datacenter inventory contract; IVmUpdateManager exposes an IDCInfo in the
        /// same way.
        /// </summary>
        IDCInfo Info { get; }
        LicenseStatusHelper LicenseHelper { get; }

        /// <summary>
        /// LoadVmTemplates and Notifier are write-only, so configuration can be passed in through
        /// this interface but cannot be read back through it.
        /// </summary>
        bool LoadVmTemplates { set; }
        INotifier Notifier { set; }

        /// <summary>
        /// Where a CancellationToken parameter defaults to default(CancellationToken), that value
        /// is CancellationToken.None, so a caller that omits it gets a call that cannot be
        /// cancelled.
        /// </summary>
        VmList ListAllVmInfo(Host host, CancellationToken ct = default(CancellationToken));
        Task<IReadOnlyList<VMInfo>> GetAllVmListAsync(Datacenter dc, Cluster cluster, Host host, VMInfo vmInfo, CancellationToken ct = default(CancellationToken));
        Task<VmList> ListAllVmInfoAsync(Host host, CancellationToken ct = default(CancellationToken));
        Task UpdateHostVmListAsync(Host host, CancellationToken ct = default(CancellationToken));
        /// <summary>
        /// jobPath is optional and defaults to null, so callers without a job path can pass only
        /// the first three arguments.
        /// </summary>
        void UpdateVmStatus(Host host, Guid vmId, string status, string jobPath = null);
        /// <summary>
        /// There are two overloads: one takes a plain up/down bool, the other takes a NodeState
        /// value.
        /// </summary>
        void UpdateHostState(Host host, bool up);
        void UpdateHostState(Host host, NodeState state);
        void UpdateState(VMInfo vmInfo, WmiOperation operation);
        void UpdateSettings(Host host, Guid vmId, string settingsPath);
        Task UpdateVmmsServiceStateAsync(Host host, bool isRunning);

        ComputerSystem GetVmComputerSystem(Host host, Guid vmId);
        Task UpdateGuestIntrinsicItems(Host host, VMInfo[] vmInfos);
        Task GetVmStatusesAsync(IReadOnlyList<VMInfo> vms, CancellationToken ct = default(CancellationToken));

        bool StartVm(Host host, Guid id);
        Task<bool> StartVmAsync(Host host, Guid id);
        bool StopVm(Host host, Guid id);
        Task<bool> StopVmAsync(Host host, Guid id);
        /// <summary>
        /// If timeout is omitted, it is TimeSpan.Zero, which is the value of default(TimeSpan).
        /// progress defaults to null. The overload below takes only a host and an id, with no
        /// reason string.
        /// </summary>
        Task<bool> ShutdownVmAsync(Host host, Guid id, string reason, TimeSpan timeout = default(TimeSpan), CancellationToken ct = default(CancellationToken), IProgress<int> progress = null);
        Task<bool> ShutdownVmAsync(Host host, Guid id);
        Task<bool> SaveVmAsync(Host host, Guid id);
        Task<bool> PauseVmAsync(Host host, Guid id);
        Task<bool> ResetVmAsync(Host host, Guid id);

        Guid SnapshotVm(Host host, Guid id);
        Task<Guid> SnapshotVmAsync(Host host, Guid id);
        Task<bool> RevertVmAsync(Host host, Guid vmId, Guid snapshotId);

        /// <summary>
        /// One overload identifies the VM by VMInfo, the other by a host and a VM Guid. The tree
        /// variant is a separate method that takes only the VMInfo form.
        /// </summary>
        Task DeleteSnapshotAsync(VMInfo vmInfo, Guid snapshotId);
        Task DeleteSnapshotAsync(Host host, Guid vmId, Guid snapshotId);
        Task DeleteSnapshotTreeAsync(VMInfo vmInfo, Guid snapshotId);

        Task DeleteVmAsync(Host host, Guid id, string vmName, bool isClustered);

        Tuple<string, string> GetHyperVDefaultPath(Host host);
        Tuple<string, string> GetOurDefaultPath(Host host);

        Task<bool> ConnectDvdDiskAsync(Host host, Guid id, DvdDriveInfo dvdDriveInfo);
        Task<bool> EjectDvdAsync(Host host, Guid id, DvdDriveInfo dvdDriveInfo);
        Task<IDictionary<string, string>> GetHostDvdRomDrivesAsync(Host host);
        Task<IList<DvdDriveInfo>> GetVmDvdDrivesAsync(Host host, Guid id);

        /// <summary>
        /// The synchronous form returns an IList, while the async form returns an ICollection and
        /// accepts ignoreErrors, which defaults to false.
        /// </summary>
        IList<Host> GetClusterHosts(Cluster cluster);
        Task<ICollection<Host>> GetClusterHostsAsync(Cluster cluster, bool ignoreErrors = false);

        IList<SnapshotNode> GetSnapshotsTree(Host host, Guid vmId);
        IList<SnapshotNode> GetSnapshots(Host host, Guid vmId);

        Task<Guid> CreateVmAsync(Host host, NewVmSettings newVmSettings, CancellationToken ct = default(CancellationToken), IProgress<int> progress = null);

        List<NetworkAdapterId> GetEthernetSynthetic(VMInfo vmInfo);
        IReadOnlyList<GuestNetworkAdapterConfiguration> GetNetworkAdapterConfiguration(VMInfo vmInfo, NetworkAdapterId adapterId);
        Task<bool> SetNetworkAdapterConfiguration(VMInfo vmInfo, GuestNetworkAdapterConfiguration adapterConfiguration);

        EditVmData GetEditVmData(VMInfo vmInfo);
        EditVmData GetEditVmData(ManagementObject vmSettings);
        EditVmData GetEditVmData(VmTemplateImageSettings template);

        Task ChangeNotesAsync(VMInfo vmInfo, string newNotes, string oldNotes);
        Task RenameVmAsync(VMInfo vmInfo, string newName, string newNotes, string oldNotes);

        Task RenameSnapshotAsync(Host host, Guid vmId, Guid snapshotId, string newName, bool modifyNotes = false, string notes = null);

        Task<IList<NetworkSwitchId>> GetVirtualNetworkSwitchesAsync(Host host);

        NetworkExtension[] GetSwitchExtensions(Host host, NetworkSwitchId switchId);

        IEnumerable<PhysicalDiskInfo> GetClusterDisks(Cluster cluster);

        Task<bool> MountVhdScsiToVmAsync(Host host, Guid vmId, string pathVhd);
        Task<bool> UnMountVhdFromScsiAsync(Host host, Guid vmId, string pathVhd);

        /// <summary>
        /// The Guid returned here is the handle that StopVmWatcher takes. stoppedCallback is
        /// optional and defaults to null.
        /// </summary>
        Guid StartVmWatcher(Host host, VmComputerSystemUpdated eventArrivedCallback,
            VmWatcherStopped stoppedCallback = null);
        void StopVmWatcher(Guid watcherId);

        Task AddNetworkConnectionAsync(Host host, string connectionName, string switchName, int bandwidthMinimumWeight, int bandwidthMaximum);
        Task RemoveNetworkConnectionAsync(Host host, string connectionName);

        Task<NetworkSwitchId> CreatePrivateSwitchAsync(Host host, string switchName, string name, CancellationToken ct = default(CancellationToken));
        Task<NetworkSwitchId> CreateInternalSwitchAsync(Host host, string switchName, string name, CancellationToken ct = default(CancellationToken));
        Task<NetworkSwitchId> CreateExternalSwitchAsync(Host host, string switchName, string name, ExternalAdapter externalEthernet, LorreTro.Virtualization.Enums.VmSwitchBandwidthMode bandwidthMode, bool enableSrIov, CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// This method takes a VirtualSwitchManagementService directly rather than a Host. type
        /// defaults to SwitchConnectionType.None.
        /// </summary>
        SwitchInfo GetSwitchInfo(VirtualSwitchManagementService vswms, NetworkSwitchId switchId, LorreTro.Virtualization.Enums.SwitchConnectionType type = LorreTro.Virtualization.Enums.SwitchConnectionType.None);

        Task UpdateSwitchAsync(Host host, SwitchInfo switchInfo);
        Task DeleteSwitchAsync(Host host, SwitchInfo switchInfo, CancellationToken ct = default(CancellationToken));

        Task<IList<ExternalAdapter>> GetExternalEthernetsAsync(Host host, bool? bound, bool showDisabled = false);
        Task<Tuple<string, string>> GetDynamicMacAddressRangeAsync(Host host);
        Task SetDynamicMacAddressRangeAsync(Host host, string minimumMacAddress, string maximumMacAddress);

        /// <summary>
        /// If migrationType is omitted, it is ClusterVmMigrationType.QuickMigration, and progress
        /// defaults to null.
        /// </summary>
        Task MigrateAsync(VMInfo vm, Host host, IProgress<int> progress = null,
            ClusterVmMigrationType migrationType = ClusterVmMigrationType.QuickMigration);

        Task<NodeState> GetHostState(Host host);
        /// <summary>
        /// drainRoles defaults to false. ResumeAsync defaults its failbackType to
        /// ClusterNodeResumeFailbackType.NoFailback.
        /// </summary>
        Task PauseAsync(Host host, bool drainRoles = false);
        Task ResumeAsync(Host host, ClusterNodeResumeFailbackType failbackType = ClusterNodeResumeFailbackType.NoFailback);
        Task AddNodeAsync(Cluster cluster, string nodeName);
        Task RemoveNodeAsync(Host host);

        Task MigrateStorageAsync(VMInfo vm, string storageSrcPath, string storageDestPath);

        void Refresh();
        
        Task<Tuple<string, Guid>> CheckClusterNameAsync(Cluster cluster);
        Task<Tuple<string, Guid>> GetClusterNameAsync(Host host);

        Task<Byte[]> GetVirtualSystemThumbnailImageAsync(Host host, Guid id, uint widthPixels, uint heightPixels);

        /// <summary>
        /// connectionType defaults to WmiConnectionType.Cimv2, and timeout defaults to
        /// TimeSpan.Zero. The sync and async forms take the same parameters.
        /// </summary>
        ManagementScope GetManagementScope(Host host, WmiConnectionType connectionType = WmiConnectionType.Cimv2, TimeSpan timeout = default(TimeSpan)); 
        Task<ManagementScope> GetManagementScopeAsync(Host host, WmiConnectionType connectionType = WmiConnectionType.Cimv2, TimeSpan timeout = default(TimeSpan));

        bool ClusterIsWindows2012(Guid clusterId);
        DateTime GetSnapshotCreationTime(SnapshotNode snapshot);

        bool IsNotConnected(NetworkSwitchId switchId);
        NetworkSwitchId GetNotConnectedSwitchId();
        string GetSwitchName(NetworkSwitchId switchId);

        Task<VirtualHardDiskInfo> GetVhdInfoAsync(Host host, string path);
        Task ResizeVhdAsync(Host host, string path, LorreTro.Virtualization.Enums.VirtualHardDiskType diskType, bool expand, ulong size, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken));
        Task CompactVhdAsync(Host host, string path, LorreTro.Virtualization.Enums.VirtualHardDiskCompactMode compactMode, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken));
        Task ConvertVhdAsync(Host host, string sourcePath, ResourceDiskInfo diskInfo, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken));

        Task<VirtualHardDiskState> GetVirtualHardDiskStateAsync(Host host, string path);
        Task CreateVirtualDiskAsync(Host host, ResourceDiskInfo diskInfo, bool verifyFileName, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken));
        /// <summary>
        /// One overload resolves against a Host, the other against an existing ManagementScope.
        /// initialName is optional in both.
        /// </summary>
        string FindFreeFileName(Host host, string path, string initialName = null);
        string FindFreeFileName(ManagementScope cimScope, string path, string initialName = null);
        void CheckPathIfFree(Host host, string path);

        Task<HostMemorySettings> GetHostMemorySettingsAsync(Host host);

        Task<UInt64> GetFileSizeAsync(Host host, string path);

        Task ModifyVmResourcesAsync(VMInfo vmInfo, List<VmResources> vmResources, ReplicationSettingsMode replicationMode);
        Task ModifyVmResourcesAsync(ManagementObject vmSettings, Host host, List<VmResources> vmResources);


        Task<ServerInfo> GetServerInfoAsync(Host host, bool onlyBasic = false, CancellationToken ct = default(CancellationToken));
        void UpdateServerInfoParameters(ServerInfo serverInfo, ManagementScope scope);
        Task UpdateServerInfoFreeSpaceAsync(ServerInfo serverInfo, ManagementScope scope, CancellationToken ct = default(CancellationToken));
        
        Task ToggleVmms(Host host, bool turnOn);
        Task<VmmsSettings> GetVmmsSettingsAsync(Host host);
        Task ModifyVmmsSettingsAsync(Host host, VmmsSettings vmmsSettings);

        /// <summary>
        /// clearFolderBeforeExport defaults to true. progressReport takes a string and an int and
        /// returns a Task, so a reporter can do asynchronous work for each update.
        /// </summary>
        Task ExportVmAsync(VMInfo vmInfo, string exportPath, bool clearFolderBeforeExport = true, CancellationToken ct = default(CancellationToken), Func<string, int, Task> progressReport = null);
        /// <summary>
        /// Unlike ExportVmAsync, the CancellationToken here has no default and must be supplied.
        /// </summary>
        Task CloneVmAsync(VMInfo vmInfo, string exportPath, List<CloneDetails> cloneDetails, CancellationToken ct, Func<string, int, Task> progressReport = null);

        /// <summary>
        /// onPlannedSystem receives a ManagementObject and returns a Task. rootPath defaults to
        /// true, and newName defaults to null.
        /// </summary>
        Task ImportVmAsync(Host host, string importDirectory, string systemDefinitionFilePath, string vmData, string vhdData, string newName = null, Func<string, int, Task> progressReport = null, CancellationToken ct = default(CancellationToken), Func<ManagementObject, Task> onPlannedSystem = null, bool rootPath = true);

        void Close();

        IReadOnlyList<string> GetVirtualDiskPaths(Host host, Guid vmId);
        Task<VmReportInfo> GetVmReportInfoAsync(ManagementServices services, VMInfo vmInfo, ShowReportParameters reportParameters);
        ManagementServices GetServices(Host host);

        Task AddVmToClusterAsync(Guid vmId, Host host);
        Task RemoveVmFromClusterAsync(VMInfo vmInfo);
        Task UpdateVmFromClusterAsync(VMInfo vmInfo);

        Task<FibreChannel> GetFibreChannelConfigAsync(Host host);
        Task<List<string>> GetSanNamesAsync(Host host);

        Task DeleteFiles(Host host, IEnumerable<string> paths);

        Task ModifyNetworkExtensionsAsync(Host host, NetworkExtension[] extensions);
        Task ReorderNetworkExtensionsAsync(Host host, NetworkSwitchId switchId, NetworkExtension[] currentExtensionsOrder);

        Task CheckVmmsServiceStateAsync(Host host, CancellationToken ct = default(CancellationToken));
        Task CheckVsmsServiceStateAsync(Host host, CancellationToken ct = default(CancellationToken));

        Task<VmMigrationData> GetVmMigrationDataAsync(VMInfo vmInfo);
        /// <summary>
        /// ct and progress have no defaults. forPlannedVm receives a CancellationToken and returns
        /// Task&lt;bool&gt;.
        /// </summary>
        Task<InvokeResult> MigrateVmAsync(VMInfo vmInfo, VmMigrationParameters migrationParams, Host destinationHost, CancellationToken ct, IProgress<int> progress, Func<CancellationToken, Task<bool>> forPlannedVm);
        string CheckIfMigrationePossible(Host sourceHost, Host destinationHost);

        IReadOnlyList<CsvInfo> GetCsvInfo(Cluster cluster);

        Task<LogCategory[]> GetLogCategoriesAsync(Host host);

        Task<MigrationMappingData> GetMigrationMappingData(VMInfo vmInfo, Host destination);
        MigrationMappingData GetMigrationMappingData(System.Management.ManagementObject vm, System.Management.ManagementScope destinationScope);
        Task RemapAdaptersInPlanned(MigrationMappingData mappingData, Host destinationHost);

        Task<MigrationSettings> GetMigrationSettings(Host host);
        Task<ReplicationSettings> GetReplicationSettingsAsync(Host host);
        Task CommitReplicationChangesAsync(Host host, ReplicationSettings settings);
        Task CommitMigrationChanges(Host host, MigrationSettings settings);

        Task SetMigrationDelegatesAsync(Host source, Host destination, WmiCredentials credentials);

        void DeleteFolder(ManagementScope scope, string path);
        void ClearVmFolder(VmManagementOptions managementData, Host host, IReadOnlyCollection<string> disks);

        Task<Dictionary<string, string>> GetVhdManagementAndFriendlyPaths(VMInfo vmInfo);
        void Initialize();

        Task CancelAllTasks();

        Task<UInt32> RebootAsync(Host host);
        Task<UInt32> ShutdownAsync(Host host);

        /// <summary>
        /// The second overload hands back an AggregateException through an out parameter.
        /// </summary>
        ScanObjects GetScanObject(string objectsPath);
        ScanObjects GetScanObject(string objectsPath, out AggregateException ex);
        Task<List<DiskDrive>> GetPhysicalDiskDrivesAsync(Host host);

        VMInfo GetVmInfo(Host host, Guid vmId);

        string GetVmNotes(VMInfo vm);

        List<ReplicationRecoveryPoint> GetReplicationRecoveryPoints(VMInfo vmInfo);

        bool IsTestReplicaPresent(VMInfo vmInfo);

        /// <summary>
        /// If startTime is omitted, it is default(DateTime), which is DateTime.MinValue.
        /// ExtendReplicationAsync uses the same default.
        /// </summary>
        Task EnableReplicationAsync(VMInfo vmInfo, ReplicationSettingData data, DateTime startTime = default(DateTime));

        Task RemoveReplicationAsync(VMInfo vmInfo, VmReplicationInfo vmReplicationInfo, bool removeExtended);

        Task<VmReplicationInfo> GetVmReplicationInfoAsync(VMInfo vmInfo);

        /// <summary>
        /// Returns replication statistics together with an array of CimError values in a single
        /// tuple. forExtended selects between the two kinds of statistics.
        /// </summary>
        Task<Tuple<ReplicationStatistics[], CimError[]>> GetReplicationStatisticsAsync(VmReplicationInfo vmReplicationInfo, VMInfo vmInfo, bool forExtended);

        Task ExtendReplicationAsync(VMInfo vmInfo, VmReplicationInfo info, ReplicationSettingData data, DateTime startTime = default(DateTime));

        /// <summary>
        /// point is optional and defaults to null. TestReplicaSystemAsync takes the same optional
        /// recovery point.
        /// </summary>
        Task<InvokeResult> InitiateFailoverAsync(VMInfo vmInfo, ReplicationRecoveryPoint point = null);

        Task<InvokeResult> CommitFailoverAsync(VMInfo vmInfo);

        Task<InvokeResult> ReverseReplicationAsync(VMInfo vmInfo, ReplicationSettingData data);

        Task<InvokeResult> CancelFailoverAsync(VMInfo vmInfo);

        Task<InvokeResult> PlannedFailoverAsync(VMInfo vmInfo, VmReplicationInfo vmReplicationInfo);

        Task<VMInfo> GetTestReplicaAsync(VMInfo vmInfo);

        Task<VMInfo> TestReplicaSystemAsync(VMInfo vmInfo, ReplicationRecoveryPoint point = null);

        Task StopTestFailoverAsync(VMInfo vmInfo);

        Task<ReplicaBroker> GetReplicaBrokerAsync(Host host);

        Task<ReplicaBroker> GetReplicaBrokerAsync(Cluster cluster);

        /// <summary>
        /// StartMove, CheckMove and IsMoving all key on a group name string. targetHosts maps VM
        /// Guids to strings.
        /// </summary>
        void StartMove(Guid hostUuid, string groupName, Guid[] vmsToMove, Dictionary<Guid, string> targetHosts, List<MigrationRule> rules);

        Guid CheckMove(string groupName);
        bool IsMoving(string group);

        void RemoveVmSavedStateFiles(VMInfo vmInfo, VmManagementOptions vmOptions);

        Task InsertIntegrationServicesDiscAsync(Host host, Guid vmId, string vmInformation = null);

        Task<string> CreateVmTemplateXmlAsync(VMInfo vmInfo, string templateName, string templateNotes, string guestOs, CancellationToken ct);

        string VmToXml(VMInfo vmInfo, CancellationToken ct = default(CancellationToken));

        Task<NewVmSettings> GetNewVmSettingsFromVmAsync(VMInfo vmInfo, CancellationToken ct = default(CancellationToken));
        void SignalSettingsChanged();
        void NotifyMonitoring(IEnumerable<MonitorNotification> data);

        MonitoringSettings GetMonitoringSettings();

        void SeekForCylenoAlarms();
        void SeekForStarwindAlarms();
        void SeekForAlarms();

        /// <summary>
        /// These three copy methods take the CancellationTokenSource itself rather than a token, so
        /// an implementation can both cancel and observe cancellation.
        /// </summary>
        Task LibraryCopyFileAsync(Host host, string libraryFile, string destinationFile, CancellationTokenSource cts, IProgress<int> progress);
        Task TemplateCopyFileAsync(Host host, string libraryFile, string destinationFile, CancellationTokenSource cts, IProgress<int> progress);
        Task CopyDiskFileAsync(Host host, string originalFile, string destinationFile, CancellationTokenSource cts, IProgress<int> progress);

        void ProcessMonitorData(List<MonitorData> list);
        double[] GetApproxRatios(IList<HostMonitorHistoryContainer.ApproxContainer> ratios, DateTime time);

        void FinalizeHistory();

        KeyValuePair<DateTime, DateTime> GetApproximatedValueRange(IList<HostMonitorHistoryContainer.ApproxContainer> ratios);

        string LastMonitorDatabaseConnectionError { get; }

        Task<bool> CheckMonitorDatabaseConnectionAsync(string errorPrefix = null);

        Dictionary<CounterType, string> GetDiskCounterInfo(Guid hostUuid);
        /// <summary>
        /// addIfNotExist defaults to true.
        /// </summary>
        CounterType GetDiskCounterType(Guid hostUuid, DiskInfo diskInfo, bool addIfNotExist = true);

        /// <summary>
        /// vmId defaults to Guid.Empty when omitted.
        /// </summary>
        List<HostMonitorHistoryContainer.ApproxContainer> GetMonitorHistoryData(DateTime @from, DateTime to, CounterType type, Guid hostUuid, Guid vmId = default(Guid));
        void ModifyVmTemplateResources(VmTemplateImageSettings vmTemplate, IReadOnlyList<VmResources> resources);
        ManagementScope GetClusterScope(Cluster cluster);

        /// <summary>
        /// The new settings are nested sorted dictionaries: string keys map to int-keyed
        /// dictionaries of strings.
        /// </summary>
        void RestartAlarmWatchers(SortedDictionary<string, SortedDictionary<int, string>> newAlarmSettings);

        Task<List<VmResources>> GetNetworkAdaptersAsync(ManagementObject settings, VmReplicationInfo replicationInfo = null);

        void StartPointWriterThread();
    }

    /// <summary>
    /// Defines the minimal shape of a notification: a read-only NotificationType.
    /// </summary>
    public interface INotificationBase
    {
        NotificationType Type { get; }
    }
}
