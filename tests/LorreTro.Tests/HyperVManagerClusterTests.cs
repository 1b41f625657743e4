using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.ExceptionsHelpers;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The engine's cluster, migration and replication jobs as the plug-ins call them, on the
    /// stand-in hosts: HVHOST01 (web01 running), HVHOST02 (Replica server, takes migrations) and
    /// the cluster HVCLU01 of HVNODE01 and HVNODE02.
    /// </summary>
    [Collection("WMI host")]
    public class HyperVManagerClusterTests
    {
        private static readonly Guid Web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C");

        private static ManagementObject HyperVVm(string host, Guid vmId) =>
            WmiHelper.GetScope(host, WmiConnectionType.VirtualizationV2).GetFirstOrDefaultWmiObject("Msvm_ComputerSystem", $"Name = '{vmId.ToString().ToUpperInvariant()}'");

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>The fixture's datacenter with the cluster HVCLU01 added to it.</summary>
        private static Cluster AddCluster(ManagerOnStandIn fixture)
        {
            var cluster = new Cluster { Id = Guid.NewGuid(), Address = "HVCLU01", DatacenterId = fixture.Host.DatacenterId.Value };
            fixture.Info.AddCluster(cluster);
            return cluster;
        }

        [Fact]
        public async Task ReplicationIsEnabledToTheReplicaServer()
        {
            using (var fixture = new ManagerOnStandIn())
            {
                var web01 = fixture.Manager.GetVmInfo(fixture.Host, Web01);

                await fixture.Manager.EnableReplicationAsync(web01, new ReplicationSettingData("hvhost02", ReplicationAuthenticationType.Kerberos,
                    null, 80, null, false, 1, 0, ReplicationInterval.FiveMinutes));

                using (var replica = HyperVVm("hvhost02", Web01))
                    Assert.Equal(2, Convert.ToInt32(replica["ReplicationMode"]));
                using (var primary = HyperVVm("hvhost01", Web01))
                    Assert.Equal(1, Convert.ToInt32(primary["ReplicationMode"]));
                Assert.Equal(BackgroundTaskStatus.Completed, fixture.Manager.TaskList.Single().GeneralStatus);
            }
        }

        /// <summary>HVHOST02 added to the datacenter, and web01 of HVHOST01 replicating to it (keeping a recovery point): the replica.</summary>
        private static async Task<VMInfo> ReplicateWeb01(ManagerOnStandIn fixture)
        {
            var replicaServer = new Host("hvhost02", "hvhost02") { DatacenterId = fixture.Host.DatacenterId };
            fixture.Info.AddHost(replicaServer);
            await fixture.Manager.EnableReplicationAsync(fixture.Manager.GetVmInfo(fixture.Host, Web01), new ReplicationSettingData("hvhost02",
                ReplicationAuthenticationType.Kerberos, null, 80, null, false, 1, 0, ReplicationInterval.FiveMinutes));
            return fixture.Manager.GetVmInfo(replicaServer, Web01);
        }

        [Fact]
        public async Task ReplicaIsTestedFailedOverAndCommitted()
        {
            using (var fixture = new ManagerOnStandIn())
            {
                var replica = await ReplicateWeb01(fixture);
                async Task<ReplicationState> State() => (await fixture.Manager.GetVmReplicationInfoAsync(replica)).ReplicationState;

                // The test failover and the unplanned failover as their dialogs run them: the VM made is started.
                var test = await fixture.Manager.TestReplicaSystemAsync(replica);
                Assert.Equal("web01 - Test", test.VmName);
                Assert.True(await fixture.Manager.StartVmAsync(test.Host, test.VmId));
                Assert.True(fixture.Manager.IsTestReplicaPresent(replica));

                var point = fixture.Manager.GetReplicationRecoveryPoints(replica).Single();
                Assert.Equal(WmiReturnCode.Success, (await fixture.Manager.InitiateFailoverAsync(replica, point)).WmiReturnCode);
                Assert.Equal(ReplicationState.FailedOverWaitingCompletion, await State());
                Assert.True(await fixture.Manager.StartVmAsync(replica.Host, Web01));

                await fixture.Manager.CancelFailoverAsync(replica);
                Assert.Equal(ReplicationState.Replicating, await State());

                await fixture.Manager.InitiateFailoverAsync(replica);
                await fixture.Manager.CommitFailoverAsync(replica);
                Assert.Equal(ReplicationState.FailedOver, await State());
                Assert.Empty(fixture.Manager.GetReplicationRecoveryPoints(replica));
            }
        }

        [Fact]
        public async Task FailedOverReplicaReplicatesBackToItsFormerPrimary()
        {
            using (var fixture = new ManagerOnStandIn())
            {
                var replica = await ReplicateWeb01(fixture);
                Assert.True(await fixture.Manager.StopVmAsync(fixture.Host, Web01));
                await fixture.Manager.InitiateFailoverAsync(replica);
                // HVHOST01 becomes a Replica server that takes replication from any server.
                var scope = fixture.Host.GetScope(WmiConnectionType.HostReplica);
                using (var service = new ReplicationService(scope))
                {
                    var settings = service.GetReplicationSettings();
                    settings.RecoveryServerEnabled = true;
                    settings.AllowedAuthenticationType = ReplicationAuthenticationType.Kerberos;
                    await service.ModifyServiceSettingsAsync(settings);
                }
                using (var entry = new ManagementClass(scope, new ManagementPath("Msvm_ReplicationAuthorizationSettingData"), null).CreateInstance())
                {
                    entry["InstanceID"] = @"Microsoft:HVHOST01\ReplicationAuthorization\*";
                    entry["AllowedPrimaryHostSystem"] = "*";
                    entry.Put();
                }

                await fixture.Manager.ReverseReplicationAsync(replica, new ReplicationSettingData("hvhost01", ReplicationAuthenticationType.Kerberos,
                    null, 80, null, false, 0, 0, ReplicationInterval.FiveMinutes));

                var info = await fixture.Manager.GetVmReplicationInfoAsync(replica);
                Assert.Equal(ReplicationSettingsMode.Primary, info.Mode);
                Assert.Equal(ReplicationState.ReadyForInitialReplication, info.ReplicationState);
                using (var former = HyperVVm("hvhost01", Web01))
                    Assert.Equal(2, Convert.ToInt32(former["ReplicationMode"]));
            }
        }

        [Fact]
        public async Task OtherShippedHostsListTheirVmsAndHardware()
        {
            using (var fixture = new ManagerOnStandIn())
            {
                foreach (var name in new[] { "hvhost02", "hvnode01", "hvnode02" })
                {
                    var host = new Host(name, name) { DatacenterId = fixture.Host.DatacenterId };
                    fixture.Info.AddHost(host);

                    var vms = (await fixture.Manager.ListAllVmInfoAsync(host)).VmInfoList;
                    await fixture.Manager.GetVmStatusesAsync(vms);
                    var server = await fixture.Manager.GetServerInfoAsync(host);

                    Assert.All(vms, vm => Assert.NotNull(vm.Summary));
                    Assert.NotEmpty(server.ServerFreeSpace);
                    Assert.NotNull(host.GetHostInfo().BiosVersion);
                }
            }
        }

        [Fact]
        public async Task ClusterNodesAreListedPausedAndResumed()
        {
            using (var fixture = new ManagerOnStandIn())
            {
                var cluster = AddCluster(fixture);
                var changed = new ConcurrentQueue<Tuple<string, NodeState>>();
                fixture.Manager.HostStateChanged += (s, e) => changed.Enqueue(Tuple.Create(e.Host.ObjectName, e.Host.State));
                ClusterNodesUpdatedEventArgs listed = null;
                fixture.Manager.ClusterNodeChanged += (s, e) => listed = e;

                var nodes = await fixture.Manager.GetClusterHostsAsync(cluster);

                Assert.Equal(new[] { "HVNODE01", "HVNODE02" }, nodes.Select(n => n.ObjectName).OrderBy(n => n));
                Assert.Equal(nodes.Count, fixture.Info.ListDatacenter().Single().Clusters.Single().Hosts.Count);
                Assert.All(nodes, n => Assert.Equal(cluster.Id, n.ClusterId));
                Assert.Same(cluster, listed.Cluster);
                var node1 = nodes.Single(n => n.ObjectName == "HVNODE01");

                await fixture.Manager.PauseAsync(node1, true);
                Assert.Equal(NodeState.Paused, await fixture.Manager.GetHostState(node1));
                WaitFor(() => changed.Contains(Tuple.Create("HVNODE01", NodeState.Paused)));

                await fixture.Manager.ResumeAsync(node1);
                Assert.Equal(NodeState.Up, await fixture.Manager.GetHostState(node1));
                WaitFor(() => node1.State == NodeState.Up);
                Assert.All(fixture.Manager.TaskList, t => Assert.Equal(BackgroundTaskStatus.Completed, t.GeneralStatus));
            }
        }

        [Fact]
        public async Task NodeOutsideTheClusterIsRefused()
        {
            using (var fixture = new ManagerOnStandIn())
            {
                var cluster = AddCluster(fixture);
                await fixture.Manager.GetClusterHostsAsync(cluster);
                var outsider = new Host(Guid.NewGuid(), "hvhost02", "HVHOST02", "HVHOST02", null, cluster) { ClusterId = cluster.Id };

                await Assert.ThrowsAsync<ClusterObjectNotFoundException>(() => fixture.Manager.PauseAsync(outsider, true));
                await Assert.ThrowsAsync<ClusterObjectNotFoundException>(() => fixture.Manager.GetHostState(outsider));
                Assert.Equal(BackgroundTaskStatus.Failed, fixture.Manager.TaskList.Single().GeneralStatus);
            }
        }

        [Fact]
        public async Task OptimizerMovesAVmWithItsStorageToAnotherHost()
        {
            using (var fixture = new ManagerOnStandIn())
            {
                var destination = new Host("hvhost02", "hvhost02") { DatacenterId = fixture.Host.DatacenterId };
                fixture.Info.AddHost(destination);
                await fixture.Host.GetScopeAsync();
                await destination.GetScopeAsync();

                fixture.Manager.StartMove(fixture.Host.Uuid, "Lab", new[] { Web01 },
                    new Dictionary<Guid, string> { [destination.Uuid] = @"D:\Moved" }, new List<MigrationRule>());
                Guid moved = Guid.Empty;
                WaitFor(() => moved != Guid.Empty || (moved = fixture.Manager.CheckMove("Lab")) != Guid.Empty);

                Assert.Equal(fixture.Host.Uuid, moved);
                Assert.Null(HyperVVm("hvhost01", Web01));
                var web01 = fixture.Manager.GetVmInfo(destination, Web01);
                using (var settings = web01.GetSettings())
                using (var disks = VirtCommonHelper.GetVhdSettingsCollectionFromVirtualMachineSettings(settings))
                {
                    Assert.Equal(@"D:\Moved", settings["ConfigurationDataRoot"]);
                    Assert.Equal(@"D:\Moved\web01.vhdx", disks.Single().GetConnection());
                }
                Assert.Equal(BackgroundTaskStatus.Completed, fixture.Manager.TaskList.Single().GeneralStatus);
            }
        }
    }
}
