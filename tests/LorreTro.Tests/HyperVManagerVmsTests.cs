using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The VM jobs of LorreTro.HyperVManager (HyperVManager.Vms.cs) and the task list they enter, on
    /// the stand-in host HVHOST01 (web01 running, db01 off, test01 saved).
    /// </summary>
    [Collection("WMI host")]
    public class HyperVManagerVmsTests
    {
        private static readonly Guid Web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C");
        private static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D");

        [Fact]
        public async Task HostVmsAreListedWithTheirStates()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var vmList = await setup.Manager.ListAllVmInfoAsync(setup.Host);

                Assert.Null(vmList.Error);
                Assert.Equal(new[] { "db01:Off", "test01:Saved", "web01:Running" },
                    vmList.VmInfoList.Select(v => v.VmName + ":" + v.State));
            }
        }

        [Fact]
        public async Task VmIsStartedAndTurnedOff()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var listed = (await setup.Manager.ListAllVmInfoAsync(setup.Host)).VmInfoList.Single(v => v.VmId == Db01);

                Assert.True(await setup.Manager.StartVmAsync(setup.Host, Db01));
                Assert.Equal(VmComputerSystemState.Running, setup.Manager.GetVmInfo(setup.Host, Db01).State);

                Assert.True(await setup.Manager.StopVmAsync(setup.Host, Db01));
                var vm = setup.Manager.GetVmInfo(setup.Host, Db01);
                Assert.Equal(VmComputerSystemState.Off, vm.State);
                // The VM listed is the one kept up to date, with the state it left.
                Assert.Same(listed, vm);
                Assert.Equal(VmComputerSystemState.Running, vm.PreviousState);
            }
        }

        [Fact]
        public async Task VmLoadAndUptimeFollowTheHost()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var vms = (await setup.Manager.ListAllVmInfoAsync(setup.Host)).VmInfoList;
                var web01 = vms.Single(v => v.VmId == Web01);
                var db01 = vms.Single(v => v.VmId == Db01);
                Assert.True(await setup.Manager.StartVmAsync(setup.Host, Db01));

                await setup.Manager.GetVmStatusesAsync(vms);
                var started = db01.Summary.UpTime;
                await Task.Delay(1500);
                await setup.Manager.GetVmStatusesAsync(vms);

                Assert.Equal(23, web01.Summary.ProcessorLoad);
                Assert.True(web01.Summary.UpTime > TimeSpan.FromDays(1));
                Assert.Equal(41, db01.Summary.ProcessorLoad);
                Assert.InRange(started, TimeSpan.Zero, TimeSpan.FromSeconds(30));
                Assert.True(db01.Summary.UpTime >= started + TimeSpan.FromSeconds(1));
            }
        }

        [Fact]
        public async Task PowerTaskEntersTheTaskListAndIsCancelled()
        {
            using (var setup = new ManagerOnStandIn())
            {
                Task cancelled = null;
                setup.Manager.TaskAddedToList += (sender, e) => cancelled = setup.Manager.CancelAllTasks();

                await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                    setup.Manager.ShutdownVmAsync(setup.Host, Web01, "test", TimeSpan.FromMinutes(5)));
                await cancelled;

                var task = Assert.Single(setup.Manager.TaskList);
                Assert.Equal("Shut down VM 'web01'", task.Description);
                Assert.Contains(task.TaskDetails, d => d.Option == "VM Name" && d.Description == "web01");
                Assert.Equal(BackgroundTaskStatus.Cancelled, task.GeneralStatus);
            }
        }

        [Fact]
        public async Task HostThatCannotBeReachedGivesItsErrorInsteadOfVms()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var host = new Host("hvhost99", "hvhost99");

                var vmList = await setup.Manager.ListAllVmInfoAsync(host);

                Assert.IsType<COMException>(vmList.Error);
                Assert.Empty(vmList.VmInfoList);
                Assert.Empty(await setup.Manager.GetAllVmListAsync(null, null, host, null));
                await Assert.ThrowsAsync<COMException>(() => setup.Manager.StartVmAsync(host, Db01));
            }
        }

        [Fact]
        public async Task VmIdNotOnTheHostIsNotFound()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var unknown = Guid.NewGuid();

                Assert.Null(setup.Manager.GetVmInfo(setup.Host, unknown));
                await Assert.ThrowsAsync<VmNotFoundException>(() => setup.Manager.StartVmAsync(setup.Host, unknown));
                Assert.Empty(setup.Manager.TaskList);
            }
        }

        [Fact]
        public async Task RunningVmWithStaticMemoryShowsNoMemoryDemand()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var vms = (await setup.Manager.ListAllVmInfoAsync(setup.Host)).VmInfoList;

                await setup.Manager.GetVmStatusesAsync(vms);

                // web01 runs with static memory, for which the host gives no memory pressure.
                var web01 = vms.Single(v => v.VmId == Web01).Summary;
                Assert.NotEqual(0ul, web01.MemoryUsage);
                Assert.Equal(0, web01.MemoryDemand);
                Assert.Equal(string.Empty, web01.MemoryDemandText);
            }
        }
    }
}
