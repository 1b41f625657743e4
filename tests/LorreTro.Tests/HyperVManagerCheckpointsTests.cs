using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The checkpoint jobs of 007 HyperVManager on the stand-in host HVHOST01 (db01 is off and
    /// has no checkpoint).
    /// </summary>
    [Collection("WMI host")]
    public class HyperVManagerCheckpointsTests
    {
        private static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D");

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
    }
}
