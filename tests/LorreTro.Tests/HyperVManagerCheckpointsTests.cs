using System;
using System.Linq;
using System.Threading.Tasks;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The checkpoint jobs of LorreTro.HyperVManager on the stand-in host HVHOST01 (db01 is off
    /// and has no checkpoint; web01 runs and follows the checkpoint it ships with).
    /// </summary>
    [Collection("WMI host")]
    public class HyperVManagerCheckpointsTests
    {
        private static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D");
        private static readonly Guid Web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C");

        [Fact]
        public async Task CheckpointIsCreatedRevertedToAndDeleted()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var manager = setup.Manager;
                var checkpoint = await manager.SnapshotVmAsync(setup.Host, Db01);

                var root = manager.GetSnapshotsTree(setup.Host, Db01).Single();
                Assert.Equal(checkpoint, root.Id);
                Assert.True(root.IsSnapshot);
                Assert.False(root.Nodes.Single().IsSnapshot);

                // The checkpoint holds the notes the VM had; reverting brings them back.
                await manager.ChangeNotesAsync(HyperVManagerSettingsTests.Vm(setup, Db01), "after the checkpoint", "");
                Assert.True(await manager.RevertVmAsync(setup.Host, Db01, checkpoint));
                Assert.Equal("", manager.GetVmNotes(HyperVManagerSettingsTests.Vm(setup, Db01)));

                await manager.DeleteSnapshotAsync(setup.Host, Db01, checkpoint);

                Assert.DoesNotContain(manager.GetSnapshots(setup.Host, Db01), s => s.IsSnapshot);
            }
        }

        [Fact]
        public async Task ShippedCheckpointRestoresMemoryAndDisk()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var manager = setup.Manager;
                var checkpoint = manager.GetSnapshots(setup.Host, Web01).Single(s => s.IsSnapshot).Id;
                Assert.True(await manager.StopVmAsync(setup.Host, Web01));
                Assert.True(await manager.RevertVmAsync(setup.Host, Web01, checkpoint));

                var resources = manager.GetEditVmData(HyperVManagerSettingsTests.Vm(setup, Web01)).Resources;
                Assert.Equal(4096u, ((MemorySettings)resources.Single(r => r.Resource == ResourceType.MemorySettings).AdditionalInfo).MemoryAvailable);
                Assert.Equal(@"D:\Hyper-V\Virtual Hard Disks\web01.vhdx", resources.Single(r => r.Resource == ResourceType.VirtualDisk).Connection);
            }
        }
    }
}
