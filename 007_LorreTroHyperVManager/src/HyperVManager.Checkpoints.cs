using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Performance;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Checkpoints: create, revert, delete, rename, tree, creation time.
    /// </summary>
    public partial class HyperVManager
    {
        public Guid SnapshotVm(Host host, Guid id)
        {
            throw new NotImplementedException("phase 2: checkpoints");
        }

        public Task<Guid> SnapshotVmAsync(Host host, Guid id)
        {
            throw new NotImplementedException("phase 2: checkpoints");
        }

        public Task<bool> RevertVmAsync(Host host, Guid vmId, Guid snapshotId)
        {
            throw new NotImplementedException("phase 2: checkpoints");
        }

        public Task DeleteSnapshotAsync(VMInfo vmInfo, Guid snapshotId)
        {
            throw new NotImplementedException("phase 2: checkpoints");
        }

        public Task DeleteSnapshotAsync(Host host, Guid vmId, Guid snapshotId)
        {
            throw new NotImplementedException("phase 2: checkpoints");
        }

        public Task DeleteSnapshotTreeAsync(VMInfo vmInfo, Guid snapshotId)
        {
            throw new NotImplementedException("phase 2: checkpoints");
        }

        public IList<SnapshotNode> GetSnapshotsTree(Host host, Guid vmId)
        {
            throw new NotImplementedException("phase 2: checkpoints");
        }

        public IList<SnapshotNode> GetSnapshots(Host host, Guid vmId)
        {
            throw new NotImplementedException("phase 2: checkpoints");
        }

        public Task RenameSnapshotAsync(Host host, Guid vmId, Guid snapshotId, string newName, bool modifyNotes = false, string notes = null)
        {
            throw new NotImplementedException("phase 2: checkpoints");
        }

        public DateTime GetSnapshotCreationTime(SnapshotNode snapshot)
        {
            throw new NotImplementedException("phase 2: checkpoints");
        }
    }
}
