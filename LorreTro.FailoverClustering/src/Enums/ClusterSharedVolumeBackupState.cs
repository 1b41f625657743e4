/*
 * Backup state of a shared volume; Unknown uses Int32.MaxValue, far from the small codes.
 */
using System;

namespace LorreTro.FailoverClustering.Enums
{
    internal enum ClusterSharedVolumeBackupState
    {
        None = 0,
        BackupInProgress = 1,
        Unknown = Int32.MaxValue,
    }
}
