namespace LorreTro.Virtualization.Enums
{
	/// <summary>
	/// Value indicating the type of migration being requested.
	/// </summary>
	public enum VmMigrationType : int
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// This type of migration is used to perform a live migration of a virtual machine.
		/// </summary>
		VirtualSystem = 32768,

		/// <summary>
		/// This type of migration is used to migrate only the virtual machines' storage.
		/// </summary>
		Storage = 32769,

		/// <summary>
		/// This type of migration is used to finalize a live migration of a virtual machine.
		/// </summary>
		PlannedVirtualSystem = 32770,

		/// <summary>
		/// This type of migration is used to migrate both a virtual machine and its storage.
		/// </summary>
		VirtualSystemAndStorage = 32771,

		/// <summary>
		/// This type of migration is used to migrate both a virtual
		/// machines' storage in a very strict manner(data integrity
		/// overhunts performance).
		/// </summary>
		StorageDeepCheck = 32772,

		/// <summary>
		/// The manager's move (VmMigrationParameters, IHyperVManager.MigrateVmAsync), a flag
		/// outside the values above: the VM moves with its storage to another host.
		/// </summary>
		Move = 0x10000,

		/// <summary>
		/// A flag of the manager's move: the VM keeps its network adapter settings (no remap to
		/// the destination's switches).
		/// </summary>
		KeepNetworkSettings = 0x20000
	}
}
