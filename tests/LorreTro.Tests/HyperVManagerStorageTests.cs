using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// LorreTro.HyperVManager's storage area (virtual disks, export, clone, import) through
    /// HyperVManager as LorreTro.VmConsole.Plugin creates it, on the stand-in host HVHOST01.
    /// </summary>
    [Collection("WMI host")]
    public class HyperVManagerStorageTests
    {
        private static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D");

        /// <summary>db01 as the engine knows it (its disks are on the host).</summary>
        private static async Task<VMInfo> Db01WithDisks(ManagerOnStandIn engine)
        {
            var scope = await engine.Host.GetScopeAsync(WmiConnectionType.RootVirtualDefault);
            using (var vm = VirtCommonHelper.GetVmById(scope, Db01))
                return new VMInfo(engine.Host, new ComputerSystem(vm));
        }

        /// <summary>A disk a shipped VM names is on the host, of the format, type and size its model gives.</summary>
        [Fact]
        public async Task ShippedVmDiskCanBeInspected()
        {
            using (var engine = new ManagerOnStandIn())
            {
                var info = await engine.Manager.GetVhdInfoAsync(engine.Host, @"D:\Hyper-V\Virtual Hard Disks\web01.vhdx");

                Assert.Equal(VirtualHardDiskFormat.Vhdx, info.Format);
                Assert.Equal(VirtualHardDiskType.DynamicallyExpanding, info.DiskType);
                Assert.Equal(127ul << 30, info.MaxInternalSize);
            }
        }

        [Fact]
        public async Task VirtualDiskIsCreatedAndItsInfoRead()
        {
            using (var engine = new ManagerOnStandIn())
            {
                const string disk = @"D:\Hyper-V\Virtual Hard Disks\data01.vhdx";
                await engine.Manager.CreateVirtualDiskAsync(engine.Host, new ResourceDiskInfo(disk, 40, VirtualHardDiskFormat.Vhdx, VirtualHardDiskType.DynamicallyExpanding), true);

                var info = await engine.Manager.GetVhdInfoAsync(engine.Host, disk);

                Assert.Equal(disk, info.Path, ignoreCase: true);
                Assert.Equal(VirtualHardDiskFormat.Vhdx, info.Format);
                Assert.Equal(VirtualHardDiskType.DynamicallyExpanding, info.DiskType);
                Assert.Equal(40ul << 30, info.MaxInternalSize);
                Assert.Contains(engine.Manager.TaskList, t => t.Description == $"Virtual disk '{disk}' was created" && t.GeneralStatus == BackgroundTaskStatus.Completed);
            }
        }

        [Fact]
        public async Task VmIsExportedAndImported()
        {
            using (var engine = new ManagerOnStandIn())
            {
                var db01 = await Db01WithDisks(engine);

                await engine.Manager.ExportVmAsync(db01, @"E:\Export");
                var definition = Path.GetFileName(Directory.GetFiles(Path.Combine(engine.HostsFolder, "localhost.files", "E", "Export", "db01", "Virtual Machines"), "*.vmcx").Single());
                await engine.Manager.ImportVmAsync(engine.Host, @"E:\Export\db01", @"E:\Export\db01\Virtual Machines\" + definition, @"D:\Hyper-V", null, "db01-copy");

                var scope = await engine.Host.GetScopeAsync(WmiConnectionType.RootVirtualDefault);
                using (var copy = scope.GetFirstWmiObject("Msvm_ComputerSystem", "ElementName = 'db01-copy'"))
                {
                    Assert.NotEqual(Db01, Guid.Parse((string)copy["Name"]));
                    Assert.Equal(new[] { @"D:\Hyper-V\db01-copy\Virtual Hard Disks\db01.vhdx", @"D:\Hyper-V\db01-copy\Virtual Hard Disks\db01-data.vhdx" },
                                 engine.Manager.GetVirtualDiskPaths(engine.Host, Guid.Parse((string)copy["Name"])));
                }
            }
        }

        [Fact]
        public async Task VmIsClonedAndTheExportRemoved()
        {
            using (var engine = new ManagerOnStandIn())
            {
                var db01 = await Db01WithDisks(engine);
                var started = new List<int>();
                engine.Manager.CloneExportStatusChanged += (s, e) => started.Add(e.CloneNumber);
                var clones = new List<CloneDetails> { new CloneDetails("db01-a"), new CloneDetails("db01-b", @"E:\VMs") };

                await engine.Manager.CloneVmAsync(db01, @"E:\Clone", clones, CancellationToken.None);

                Assert.Equal(new[] { 1, 2 }, started);
                Assert.Equal(2, clones.Select(c => c.VmId).Where(id => id != Guid.Empty && id != Db01).Distinct().Count());
                Assert.Equal(@"E:\VMs\db01-b\Virtual Hard Disks\db01.vhdx", engine.Manager.GetVirtualDiskPaths(engine.Host, clones[1].VmId).First());
                var scope = await engine.Host.GetScopeAsync(WmiConnectionType.RootVirtualDefault);
                using (var a = VirtCommonHelper.GetVmById(scope, clones[0].VmId))
                    Assert.Equal("db01-a", a["ElementName"]);
                Assert.False(Directory.Exists(Path.Combine(engine.HostsFolder, "localhost.files", "E", "Clone", "db01")));
            }
        }

        [Fact]
        public async Task DiskThatIsNotOnTheHostCannotBeRead()
        {
            using (var engine = new ManagerOnStandIn())
            {
                const string missing = @"D:\Hyper-V\Virtual Hard Disks\missing.vhdx";

                var failed = await Assert.ThrowsAsync<HyperVException>(() => engine.Manager.GetVhdInfoAsync(engine.Host, missing));

                Assert.Contains(missing, failed.Message);
            }
        }
    }
}
