namespace LorreTro.WMI.Cyleno
{
	/// <summary>
	/// Specifies cyleno job types.
	/// </summary>
	public enum JobType : int
	{
		// Job
		Backup = 0, // Backup
		/// <summary>
		/// Values are explicit and sparse. Backup is zero, so default(JobType) is Backup. Gaps such
		/// as 3 to 7 are unused.
		/// </summary>
		Replica = 1, // Replica
		Copy = 2, // Copy
		QuickMigration = 8, // Quick migration

		// BackupJobSession
		FileTapeBackup = 24, // File to tape backup
		VmTapeBackup = 28, // VM to tape backup

		BackupSync = 51, // Backup Sync

		SqlLogBackupJob = 52, // SQL Transaction Log Backup

		// Sure backup job
		FailoverPlan = 202 // SBr Failover Plan
	}

}
