using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.ClusterAdapters;
using LorreTro.FailoverClustering.ExceptionsHelpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The cluster jobs of LorreTro.FailoverClustering through IClusterManager, as the Hyper-V
    /// manager calls it, on the stand-in cluster HVCLU01 (nodes HVNODE01, HVNODE02; the role app01
    /// on HVNODE01, the machine app02 on HVNODE02 no role yet).
    /// </summary>
    [Collection("WMI host")]
    public class FailoverClusteringTests
    {
        private static readonly Guid App01 = new Guid("1C2D3E4F-5A6B-4C7D-8E9F-A0B1C2D3E4F5");
        private static readonly Guid App02 = new Guid("2D3E4F5A-6B7C-4D8E-9FA0-B1C2D3E4F5A6");

        /// <summary>
        /// The manager as the Hyper-V manager holds it: initialised with its host updates, the
        /// cluster's nodes listed and taken into the cluster record.
        /// </summary>
        private sealed class ClusterSetup : IDisposable
        {
            private readonly PrivateWmiHosts _hosts = new PrivateWmiHosts();

            public ClusterSetup(string address = "HVCLU01")
            {
                Manager.Init((host, ct) =>
                {
                    VmListUpdates.Enqueue(host.ObjectName);
                    return Task.FromResult(0);
                }, (host, state) => States.Enqueue(Tuple.Create(host.ObjectName, state)));
                Cluster = new Cluster { Id = Guid.NewGuid(), Address = address };
            }

            public IClusterManager Manager { get; } = new FailoverClusterManager();
            public Cluster Cluster { get; }
            public ConcurrentQueue<string> VmListUpdates { get; } = new ConcurrentQueue<string>();
            public ConcurrentQueue<Tuple<string, NodeState>> States { get; } = new ConcurrentQueue<Tuple<string, NodeState>>();

            public async Task<Host> NodeAsync(string name)
            {
                var nodes = await Manager.GetHostsAsync(Cluster);
                foreach (var node in nodes)
                    Cluster.AddHost(node);
                return nodes.Single(n => n.ObjectName == name);
            }

            public async Task<VMInfo> VmAsync(Host node, Guid vmId) => (await Manager.ListAllVmInfoAsync(node)).SingleOrDefault(v => v.VmId == vmId);

            public void Dispose()
            {
                Manager.Dispose();
                _hosts.Dispose();
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>The virtual machine in the Hyper-V model of the node; null when the node has none.</summary>
        private static ManagementObject HyperVVm(string node, Guid vmId) =>
            WmiHelper.GetScope(node, WmiConnectionType.VirtualizationV2).GetFirstOrDefaultWmiObject("Msvm_ComputerSystem", $"Name = '{vmId.ToString().ToUpperInvariant()}'");

        [Fact]
        public async Task NodesAreListedAsHostsWithTheirStates()
        {
            using (var setup = new ClusterSetup())
            {
                var nodes = await setup.Manager.GetHostsAsync(setup.Cluster);

                Assert.Equal(new[] { "HVNODE01", "HVNODE02" }, nodes.Select(n => n.ObjectName).OrderBy(n => n));
                Assert.All(nodes, n => Assert.Equal(n.ObjectName + ".lab.local", n.Address));
                Assert.Equal(2, setup.States.Count(s => s.Item2 == NodeState.Up));
                Assert.True(setup.Cluster.IsAtLeast2012());
                Assert.True(await setup.Manager.IsAtLeastWindows2012Async(setup.Cluster.Id));
                Assert.Equal(@"root\MSCluster", (await setup.Manager.GetClusterScope(setup.Cluster)).Path.NamespacePath);
                var name = await setup.Manager.CheckOpenAsync(setup.Cluster);
                Assert.Equal("HVCLU01.lab.local", name.Item1);
                Assert.Equal(new Guid("5b1e9c27-3f4a-4d2b-9e8c-7a6b5c4d3e2f"), name.Item2);
            }
        }

        [Fact]
        public async Task NodeVmsAreListed()
        {
            using (var setup = new ClusterSetup())
            {
                var app01 = await setup.VmAsync(await setup.NodeAsync("HVNODE01"), App01);

                Assert.Equal("app01", app01.ClusterVmName);
                Assert.Equal(VmComputerSystemState.Running, app01.State);
                Assert.Empty(await setup.Manager.ListAllVmInfoAsync(await setup.NodeAsync("HVNODE02")));
            }
        }

        [Fact]
        public async Task NodeIsPausedWithDrainAndResumedWithFailback()
        {
            using (var setup = new ClusterSetup())
            {
                var node1 = await setup.NodeAsync("HVNODE01");
                var node2 = await setup.NodeAsync("HVNODE02");

                await setup.Manager.PauseAsync(node1, true);
                Assert.Equal(NodeState.Paused, await setup.Manager.GetNodeStateAsync(node1));
                Assert.Null(await setup.VmAsync(node1, App01));
                Assert.NotNull(await setup.VmAsync(node2, App01));
                Assert.NotNull(HyperVVm("HVNODE02", App01));
                WaitFor(() => setup.States.Contains(Tuple.Create("HVNODE01", NodeState.Paused)));
                WaitFor(() => setup.VmListUpdates.Contains("HVNODE02"));

                await setup.Manager.ResumeAsync(node1, ClusterNodeResumeFailbackType.FailbackGroupsImmediately);
                Assert.Equal(NodeState.Up, await setup.Manager.GetNodeStateAsync(node1));
                Assert.NotNull(await setup.VmAsync(node1, App01));
                Assert.Null(HyperVVm("HVNODE02", App01));
            }
        }

        [Fact]
        public async Task VmRoleIsAddedThenQuickAndLiveMigrated()
        {
            using (var setup = new ClusterSetup())
            {
                var node1 = await setup.NodeAsync("HVNODE01");
                var node2 = await setup.NodeAsync("HVNODE02");

                await setup.Manager.AddVmToClusterAsync(App02, node2);
                var app02 = await setup.VmAsync(node2, App02);
                Assert.Equal("app02", app02.ClusterVmName);
                WaitFor(() => setup.VmListUpdates.Contains("HVNODE02"));

                await setup.Manager.QuickMigrateAsync(app02, node1);
                app02 = await setup.VmAsync(node1, App02);
                Assert.NotNull(app02);
                Assert.NotNull(HyperVVm("HVNODE01", App02));

                var progress = new List<int>();
                await setup.Manager.LiveMigrateAsync(app02, node2, new Progress<int>(p => { lock (progress) progress.Add(p); }));
                Assert.NotNull(await setup.VmAsync(node2, App02));
                Assert.Null(HyperVVm("HVNODE01", App02));
                WaitFor(() => { lock (progress) return progress.Contains(50); });
            }
        }

        [Fact]
        public async Task VmRoleIsTakenOfflineBroughtOnlineRenamedAndDeleted()
        {
            using (var setup = new ClusterSetup())
            {
                var node1 = await setup.NodeAsync("HVNODE01");

                await setup.Manager.TakeOffline(setup.Cluster.Id, App01);
                Assert.Equal(VmComputerSystemState.Off, (await setup.VmAsync(node1, App01)).State);
                Assert.Equal(6, Convert.ToInt32(HyperVVm("HVNODE01", App01)["EnabledState"]));
                await setup.Manager.BringOnline(setup.Cluster.Id, App01);
                Assert.Equal(VmComputerSystemState.Running, (await setup.VmAsync(node1, App01)).State);

                await setup.Manager.RenameVmAsync(App01, "web", node1);
                Assert.Equal("web", (await setup.VmAsync(node1, App01)).ClusterVmName);
                await setup.Manager.UpdateVirtualMachineAsync(App01, node1);

                await setup.Manager.DeleteVmAsync("HVNODE01", setup.Cluster.Id, App01);
                Assert.Null(await setup.VmAsync(node1, App01));
                Assert.NotNull(HyperVVm("HVNODE01", App01));
            }
        }

        [Fact]
        public async Task VmStorageIsMovedOnItsNode()
        {
            using (var setup = new ClusterSetup())
            {
                var app01 = await setup.VmAsync(await setup.NodeAsync("HVNODE01"), App01);
                var moved = @"C:\ClusterStorage\Volume1\moved\app01";

                await setup.Manager.MigrateStorage(app01, new VirtualMachineStorageMoveParameters { ConfigurationFolder = moved });

                using (var vm = HyperVVm("HVNODE01", App01))
                using (var settings = vm.GetVirtualSystemSettingData("Microsoft:Hyper-V:System:Realized"))
                    Assert.Equal(moved, settings["ConfigurationDataRoot"]);
            }
        }

        [Fact]
        public async Task SharedVolumesAndDisksAreListed()
        {
            using (var setup = new ClusterSetup())
            {
                Assert.Equal(@"C:\ClusterStorage\Volume1", await setup.Manager.GetDefaultCsvPathAsync(await setup.NodeAsync("HVNODE01")));
                var csv = (await setup.Manager.GetCsvInfoAsync(setup.Cluster)).Single();
                Assert.Equal("Cluster Disk 1", csv.ResourceName);
                Assert.Equal(786432UL * 1024 * 1024, csv.FreeSpace);

                var disks = await setup.Manager.GetClusterDisksAsync(setup.Cluster);
                var disk1 = disks.Single(d => d.Name == "Cluster Disk 1");
                Assert.Equal(1099511627776UL, disk1.Capacity);
                Assert.Equal(@"C:\ClusterStorage\Volume1", disk1.Volumes.Single().FriendlyVolumeName);
                Assert.Equal(ResourceState.Offline, disks.Single(d => d.Name == "Cluster Disk 2").State);
            }
        }

        [Fact]
        public async Task ReplicaBrokerAddedThroughPowerShellIsFound()
        {
            using (var setup = new ClusterSetup())
            {
                using (var clusterHelper = new LorreTro.PSAdapter.ClusterHelper(useLocal: true))
                    await clusterHelper.AddHyperVReplicaBroker("HVCLU01", "HVR-Broker", "192.0.2.50", CancellationToken.None);

                using (var broker = await setup.Manager.GetReplicaBroker(setup.Cluster))
                {
                    Assert.Equal("HVR-Broker", broker.Name);
                    Assert.Equal("HVR-Broker.lab.local", broker.FqdnName);
                }
            }
        }

        [Fact]
        public async Task NodeIsEvictedAndAddedAgain()
        {
            using (var setup = new ClusterSetup())
            {
                await setup.Manager.RemoveNodeAsync(await setup.NodeAsync("HVNODE02"));
                setup.Manager.Refresh();
                Assert.Equal(new[] { "HVNODE01" }, (await setup.Manager.GetHostsAsync(setup.Cluster)).Select(n => n.ObjectName));

                await setup.Manager.AddNodeAsync(setup.Cluster, "hvnode02.lab.local");
                setup.Manager.Refresh();
                Assert.Equal(2, (await setup.Manager.GetHostsAsync(setup.Cluster)).Count);
                // A host without the Failover Clustering feature is refused.
                await Assert.ThrowsAsync<ClusterException>(() => setup.Manager.AddNodeAsync(setup.Cluster, "HVHOST02"));
            }
        }

        [Fact]
        public async Task HostOutsideTheClusterIsNoNodeOfIt()
        {
            using (var setup = new ClusterSetup())
            {
                var node1 = await setup.NodeAsync("HVNODE01");
                var outsider = new Host(Guid.NewGuid(), "HVHOST02", "HVHOST02", "HVHOST02", null, setup.Cluster) { ClusterId = setup.Cluster.Id };

                await Assert.ThrowsAsync<ClusterObjectNotFoundException>(() => setup.Manager.GetNodeStateAsync(outsider));
                await Assert.ThrowsAsync<ClusterObjectNotFoundException>(() => setup.Manager.PauseAsync(outsider, true));
                var app01 = await setup.VmAsync(node1, App01);
                Assert.True(setup.Manager.OwnerNodeExists(new[] { app01 }, await setup.NodeAsync("HVNODE02")));
                Assert.False(setup.Manager.OwnerNodeExists(new[] { app01 }, outsider));
                // The cluster refuses a move to a paused node.
                await setup.Manager.PauseAsync(await setup.NodeAsync("HVNODE02"), false);
                await Assert.ThrowsAsync<LorreTroException>(() => setup.Manager.LiveMigrateAsync(app01, outsider.Cluster.Hosts.Single(h => h.ObjectName == "HVNODE02")));
            }
        }

        [Theory]
        [InlineData("HVHOST02")]
        [InlineData("localhost")]
        public async Task HostThatIsNoClusterIsRefused(string address)
        {
            using (var setup = new ClusterSetup(address))
            {
                await Assert.ThrowsAsync<InvalidOperationException>(() => setup.Manager.GetHostsAsync(setup.Cluster));
                Assert.Equal(Tuple.Create((string)null, Guid.Empty), await setup.Manager.CheckOpenAsync(setup.Cluster));
                // Calls by the cluster's id need the cluster opened by a call with the cluster first.
                await Assert.ThrowsAsync<InvalidOperationException>(() => setup.Manager.BringOnline(Guid.NewGuid(), App01));
            }
        }
    }
}
