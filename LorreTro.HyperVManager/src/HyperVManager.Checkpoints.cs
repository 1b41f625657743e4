using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Checkpoints: create, revert, delete, rename, tree, creation time.
    /// </summary>
    public partial class HyperVManager
    {
        /// <summary>
        /// The VM on its host, for the checkpoint operations of LorreTro.Virtualization's VirtualMachine.
        /// </summary>
        /// <exception cref="VmNotFoundException">The host has no VM with this id.</exception>
        private static async Task<VirtualMachine> GetCheckpointVmAsync(Host host, Guid vmId)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            return new VirtualMachine(host.GetVmById(scope, vmId));
        }

        public Guid SnapshotVm(Host host, Guid id)
        {
            return SnapshotVmAsync(host, id).GetResult();
        }

        /// <summary>
        /// Creates a checkpoint of the VM's current state and returns its id.
        /// </summary>
        public async Task<Guid> SnapshotVmAsync(Host host, Guid id)
        {
            using (var vm = await GetCheckpointVmAsync(host, id).ConfigureAwait(false))
            {
                return await ProcessTask(() => vm.SnapshotVmAsync(), id, vm.Name, host.FqdnName,
                    $"Create checkpoint of VM '{vm.Name}'").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Applies the checkpoint to the VM (which must be off or saved); false when the host
        /// declines.
        /// </summary>
        public async Task<bool> RevertVmAsync(Host host, Guid vmId, Guid snapshotId)
        {
            using (var vm = await GetCheckpointVmAsync(host, vmId).ConfigureAwait(false))
            {
                return await ProcessTask(() => vm.RevertVmAsync(snapshotId), vmId, vm.Name, host.FqdnName,
                    $"Apply checkpoint to VM '{vm.Name}'").ConfigureAwait(false);
            }
        }

        public Task DeleteSnapshotAsync(VMInfo vmInfo, Guid snapshotId)
        {
            return DeleteSnapshotAsync(vmInfo.Host, vmInfo.VmId, snapshotId);
        }

        /// <summary>
        /// Deletes the checkpoint; the checkpoints taken from it (and the VM, if it follows it)
        /// follow its parent then.
        /// </summary>
        public async Task DeleteSnapshotAsync(Host host, Guid vmId, Guid snapshotId)
        {
            using (var vm = await GetCheckpointVmAsync(host, vmId).ConfigureAwait(false))
            {
                await ProcessTask(() => vm.DeleteSnapshotAsync(snapshotId), vmId, vm.Name, host.FqdnName,
                    $"Delete checkpoint of VM '{vm.Name}'").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes the checkpoint with every checkpoint taken from it.
        /// </summary>
        public async Task DeleteSnapshotTreeAsync(VMInfo vmInfo, Guid snapshotId)
        {
            using (var vm = await GetCheckpointVmAsync(vmInfo.Host, vmInfo.VmId).ConfigureAwait(false))
            {
                await ProcessTask(() => vm.DeleteSnapshotTreeAsync(snapshotId), vmInfo.VmId, vm.Name, vmInfo.Host.FqdnName,
                    $"Delete checkpoint subtree of VM '{vm.Name}'").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The checkpoint tree: its roots, each with the checkpoints taken from it in Nodes. The
        /// VM's current state (IsSnapshot false) hangs under the checkpoint it follows, or is a
        /// root when the VM has no checkpoint.
        /// </summary>
        public IList<SnapshotNode> GetSnapshotsTree(Host host, Guid vmId)
        {
            var snapshots = GetSnapshots(host, vmId);
            var byId = snapshots.Where(s => s.IsSnapshot).ToDictionary(s => s.Id);
            var roots = new List<SnapshotNode>();
            foreach (var snapshot in snapshots)
            {
                if (byId.TryGetValue(snapshot.ParentId, out var parent))
                    parent.Nodes.Add(snapshot);
                else
                    roots.Add(snapshot);
            }

            return roots;
        }

        /// <summary>
        /// The VM's checkpoints and its current state, unordered, each naming its parent.
        /// </summary>
        public IList<SnapshotNode> GetSnapshots(Host host, Guid vmId)
        {
            using (var vsms = new VirtualSystemManagementService(host.GetScope(WmiConnectionType.RootVirtualDefault)))
            {
                return vsms.GetSnapshots(vmId);
            }
        }

        /// <summary>
        /// Gives the checkpoint a new name and, with <paramref name="modifyNotes"/>, new notes.
        /// </summary>
        public async Task RenameSnapshotAsync(Host host, Guid vmId, Guid snapshotId, string newName, bool modifyNotes = false, string notes = null)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            using (var vm = host.GetVmById(scope, vmId))
            {
                var vmName = vm.TryGetPropertyValue<string>("ElementName");
                await ProcessTask(async () =>
                {
                    using (var snapshot = VirtualSystemManagementService.GetSnapshotById(snapshotId, vm))
                    using (var vsms = new VirtualSystemManagementService(scope))
                    {
                        var settings = snapshot.GetManagementObject();
                        settings["ElementName"] = newName;
                        if (modifyNotes)
                            VirtualSystemManagementService.SetNotes(settings, notes, settings.IsVirtualizationV2NamespaceObject());
                        await vsms.ModifyVirtualSystemAsync(vm, settings).ConfigureAwait(false);
                    }
                }, vmId, vmName, host.FqdnName, $"Rename checkpoint of VM '{vmName}' to '{newName}'").ConfigureAwait(false);
            }
        }

        public DateTime GetSnapshotCreationTime(SnapshotNode snapshot)
        {
            return ManagementDateTimeConverter.ToDateTime(snapshot.CreationTime);
        }
    }
}
