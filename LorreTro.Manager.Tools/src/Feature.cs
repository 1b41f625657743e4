namespace LorreTro.Manager.Tools
{
	/// <summary>
	/// The licensed features the free edition blocks (LicenseStatusHelper.BlockInFreeVersion);
	/// FeatureHelper.GetName gives the name shown for each.
	/// </summary>
	public enum Feature
	{
		AddClusters,
		AddVmToCluster,
		ApplyHyperVSettings,
		CheckFreeSpace,
		CloneAndExport,
		ClusterCreate,
		ClusterManagement,
		Clustering,
		CreateTemplate,
		CreateVmFromTemplate,
		EnableRemoteAccessToHyperV,
		EnableRemoteManagement,
		Export,
		FileManager,
		HostOperations,
		HyperVSupport,
		ImportVm,
		ImportVma,
		LiveClusterMerge,
		MaintenanceMode,
		MoveStorage,
		MoveWizard,
		RecentTasks,
		RemoteConnection,
		RemoveVmFromCluster,
		Replication,
		ReplicationManagement,
		SanManager,
		SetIpAddress,
		ShowVirtualDisks,
		ShowVirtualDisksOnHost,
		StatusInformation,
		SysPrep,
		TaskList,
		TransferDisk,
		UnlimitedReplication,
		UpdateVmFromCluster,
		VirtualTransferDisk,
		VmCloneExport,
		VmFilter,
		VmMigration,
		VmMove,
		VmStorageMigration,
		WindowsvNext
	}
}
