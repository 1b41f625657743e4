using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Helpers.Storage;
using LorreTro.License.Tools;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    // The datacenter file and the templates live under ProductInfo's folder, the settings under
    // ApplicationData's, and hosts are read from the WMI stand-in: all process-wide.
    [Collection("WMI host")]
    public class ManagerInterfacesTests : IDisposable
    {
        private const string Web01 = "6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C";
        private const string Db01 = "8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "p012-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousDataPath = ProductInfo.ProgramDataPath;

        public ManagerInterfacesTests()
        {
            Directory.CreateDirectory(_root);
            ProductInfo.ProgramDataPath = _root;
            ProductInfo.ClearLicenseSocketsInfo();
            ApplicationData.Init(Path.Combine(_root, "roaming"));
        }

        public void Dispose()
        {
            ProductInfo.ClearLicenseSocketsInfo();
            ProductInfo.ProgramDataPath = _previousDataPath;
            Directory.Delete(_root, true);
        }

        // No licence file is in the test folder: the free edition.
        private static ProductInfo.LicenseStatusHelper NoLicence() =>
            new ProductInfo.LicenseStatusHelper("Tests", ProductInfo.GetProductName(), ProductInfo.GetProductConstants());

        private static Datacenter AddLab(IDCInfo info)
        {
            var dc = new Datacenter { Id = Guid.NewGuid(), Name = "Lab", Login = @"LAB\admin", Password = Secrets.Encrypt("secret", true) };
            Assert.True(info.AddDatacenter(dc));
            return dc;
        }

        [Fact]
        public void InventoryKeepsItsObjectsAcrossAReloadOfItsFile()
        {
            var info = DCInfoHelper.Create();
            Assert.IsType<DCInfo>(info);
            var dc = AddLab(info);
            var cluster = new Cluster { Id = Guid.NewGuid(), Address = "hvclu01", DatacenterId = dc.Id };
            var host1 = new Host("hvhost01", "hvhost01") { DatacenterId = dc.Id };
            var host2 = new Host("hvhost02", "hvhost02") { DatacenterId = dc.Id };
            Assert.True(info.AddCluster(cluster));
            Assert.True(info.AddHost(host1));
            Assert.True(info.AddHost(host2));
            Assert.False(info.AddHost(new Host("hvhost03", "hvhost03") { DatacenterId = Guid.NewGuid() }));

            var reloaded = DCInfoHelper.Create();
            var loadedDc = Assert.Single(reloaded.ListDatacenter());
            Assert.Equal("Lab", loadedDc.Name);
            Assert.Equal("hvclu01", Assert.Single(loadedDc.Clusters).Address);
            Assert.Equal(new[] { "hvhost01", "hvhost02" }, loadedDc.Hosts.Select(h => h.Address).OrderBy(a => a));
            var loadedHost = reloaded.GetHost(host1.Id);
            Assert.Same(loadedDc, loadedHost.Datacenter);
            // A host without its own login connects with its datacenter's.
            Assert.Equal(@"LAB\admin", loadedHost.GetCurrentLogin());
            Assert.Equal("secret", loadedHost.GetLoginPass().Value.ToUnsecureString());

            Assert.True(reloaded.DeleteHost(host2.Id));
            Assert.False(reloaded.DeleteHost(host2.Id));
            Assert.Equal(host1.Id, Assert.Single(DCInfoHelper.Create().ListDatacenter().Single().Hosts).Id);
        }

        [Fact]
        public void ClusterNodeKeepsItsAddressAcrossAReloadOfTheInventory()
        {
            var info = DCInfoHelper.Create();
            var dc = AddLab(info);
            var cluster = new Cluster { Id = Guid.NewGuid(), Address = "hvclu01", DatacenterId = dc.Id };
            Assert.True(info.AddCluster(cluster));
            // As the cluster manager lists a node: its name qualified by the cluster's domain.
            info.SetClusterNodes(cluster.Id, new[] { new Host(Guid.NewGuid(), "hvnode01.lab.local", "hvnode01", "hvnode01.lab.local", dc, cluster) });
            info.Save();

            var node = Assert.Single(Assert.Single(Assert.Single(DCInfoHelper.Create().ListDatacenter()).Clusters).Hosts);
            Assert.Equal("hvnode01", node.ObjectName);
            Assert.Equal("hvnode01.lab.local", node.Address);
        }

        [Fact]
        public void WithoutALicenceTheInventoryIsTrimmedToOneStandaloneHost()
        {
            var info = DCInfoHelper.Create();
            var dc = AddLab(info);
            info.AddCluster(new Cluster { Id = Guid.NewGuid(), Address = "hvclu01", DatacenterId = dc.Id });
            info.AddHost(new Host("hvhost01", "hvhost01") { DatacenterId = dc.Id });
            info.AddHost(new Host("hvhost02", "hvhost02") { DatacenterId = dc.Id });

            var limited = info.ListDatacenter().LicenseLimiting(NoLicence(), out var loadException);

            var limitedDc = Assert.Single(limited);
            Assert.Empty(limitedDc.Clusters);
            Assert.Single(limitedDc.Hosts);
            Assert.IsAssignableFrom<LicenseException>(loadException.InnerException);
        }

        [Fact]
        public void WithoutALicenceAHostListKeepsTheFirstStandaloneHost()
        {
            var node = new Host("hvnode01", "hvnode01") { ClusterId = Guid.NewGuid() };
            var standalone = new Host("hvhost01", "hvhost01");

            var limited = new List<Host> { node, standalone, new Host("hvhost02", "hvhost02") }
                .LicenseLimiting(NoLicence(), out var loadException);

            Assert.Same(standalone, Assert.Single(limited));
            Assert.NotNull(loadException);
        }

        [Fact]
        public async Task HostConnectsAndReadsItsOperatingSystemAndUuid()
        {
            var host = new Host("localhost", "localhost", Guid.NewGuid());

            var scope = await host.GetScopeAsync();

            Assert.True(scope.IsConnected);
            Assert.Equal(new Version(10, 0, 14393), host.Version);
            Assert.True(host.IsServer);
            Assert.True(host.IsAtLeastWin2016);
            Assert.True(host.IsSupported());
            Assert.False(host.IsNanoServer);
            Assert.Equal("hvhost01.lab.local", host.FqdnName);
            Assert.Equal(new Guid("4C4C4544-0058-4B10-8033-B7C04F503432"), host.Uuid);
            Assert.Equal(16, host.NumberOfCores);
            Assert.Equal("localhost (hvhost01.lab.local)", host.ToString());
        }

        [Fact]
        public async Task UnreachableHostIsMarkedAndItsErrorRepeatedWithoutANewConnect()
        {
            var host = new Host("nosuchhost", "nosuchhost", Guid.NewGuid());

            await Assert.ThrowsAnyAsync<Exception>(() => host.GetScopeAsync());

            Assert.Equal(NodeState.NotReachable, host.State);
            Assert.False(host.IsAvailable());
            Assert.NotNull(host.LastConnectionError);
            Assert.Same(host.LastConnectionError, Record.Exception(() => host.GetScope()));
        }

        private static readonly VmAction[] PowerActions =
        {
            VmAction.Start, VmAction.Shutdown, VmAction.TurnOff, VmAction.Save, VmAction.Pause, VmAction.Resume,
            VmAction.Reset, VmAction.Checkpoint, VmAction.Rename, VmAction.Delete, VmAction.DeleteSavedState, VmAction.Edit
        };

        [Theory]
        [InlineData(VmComputerSystemState.Running, "Shutdown,TurnOff,Save,Pause,Reset,Checkpoint,Rename,Edit")]
        [InlineData(VmComputerSystemState.Off, "Start,Checkpoint,Rename,Delete,Edit")]
        [InlineData(VmComputerSystemState.Saved, "Start,Checkpoint,Rename,Delete,DeleteSavedState,Edit")]
        [InlineData(VmComputerSystemState.Paused, "TurnOff,Save,Resume,Reset,Rename,Edit")]
        [InlineData(VmComputerSystemState.Unknown, "")]
        public void VmActionsFollowTheVmState(VmComputerSystemState state, string enabled)
        {
            var vm = new VMInfo(Guid.NewGuid(), "vm", new Host("hvhost01", "hvhost01"), state);
            var commands = new VmCommandState();

            commands.UpdateVmCommandState(vm, true);

            var expected = enabled.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var action in PowerActions)
                Assert.True(expected.Contains(action.ToString()) == commands.IsAvailable(action), $"{state}: {action}");
        }

        [Fact]
        public async Task HostActionsNeedAReachableHostWithItsManagementServiceRunning()
        {
            var host = new Host("localhost", "localhost", Guid.NewGuid());
            var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualV2);
            VMInfo Vm(string id)
            {
                using (var mo = host.GetVmById(scope, new Guid(id)))
                    return new VMInfo(host, new ComputerSystem(mo));
            }

            var web01 = Vm(Web01);
            var db01 = Vm(Db01);
            var commands = new VmCommandState();
            commands.UpdateVmCommandState(web01, true);
            Assert.False(commands.IsAvailable(VmAction.Connect));
            Assert.False(commands.IsAvailable(VmAction.Export));

            host.State = NodeState.Up;
            await host.UpdateVmmsService();
            commands.UpdateVmCommandState(web01, true);

            Assert.True(host.IsVmmsRunning);
            Assert.Equal("web01", web01.VmName);
            foreach (var action in new[] { VmAction.Connect, VmAction.ConnectViaRdp, VmAction.Export, VmAction.Clone, VmAction.MoveWizard,
                         VmAction.EnableReplication, VmAction.SetIpAddress, VmAction.MountTransferDisk, VmAction.SysPrep })
                Assert.True(commands.IsAvailable(action), action.ToString());
            // Windows Server 2016 installs integration services itself; the VM is neither
            // replicated nor clustered.
            foreach (var action in new[] { VmAction.IntegrationServices, VmAction.ReplicationStats, VmAction.AddVmToCluster, VmAction.RemoveVmFromCluster })
                Assert.False(commands.IsAvailable(action), action.ToString());

            commands.UpdateVmCommandState(db01, false);
            Assert.True(commands.IsAvailable(VmAction.Start));
            Assert.False(commands.IsAvailable(VmAction.ConnectViaRdp));
        }

        [Fact]
        public async Task VmManagementOptionsAreWrittenBackToTheVmSettings()
        {
            using (new PrivateWmiHosts())
            {
                var host = new Host("localhost", "localhost", Guid.NewGuid());
                var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualV2);
                VMInfo vm;
                using (var mo = host.GetVmById(scope, new Guid(Db01)))
                    vm = new VMInfo(host, new ComputerSystem(mo));
                var options = vm.GetManagementOptions();
                Assert.Equal(AutomaticStartupAction.StartIfPreviouslyActive, options.StartupAction);
                options.StartupAction = AutomaticStartupAction.AlwaysStart;
                options.ShutdownAction = AutomaticShutdownAction.TurnOff;
                options.StartupDelay = TimeSpan.FromSeconds(30);
                options.CheckpointPath = @"E:\Checkpoints";

                using (var vsms = new VirtualSystemManagementService(scope))
                using (var mo = vm.GetVm())
                using (var settings = vm.GetSettings())
                    await options.ModifyVmManagementOptionsAsync(mo, settings, vsms);

                Assert.Equal(options, vm.GetManagementOptions());
            }
        }

        [Fact]
        public void VmTemplateIsCreatedRenamedAndDeleted()
        {
            var diskId = Guid.NewGuid();
            var settings = new VMSettings(new Version(8, 0), VirtualSystemSubType.Generation2,
                new ProcessorSettings { NumberOfProccesors = 2 }, new MemorySettings(2048, true, 512, 4096, 20, 5000), new IntegrationServices());
            var disk = new AddDiskSettings
            {
                ControllerType = ControllerType.SCSI,
                DiskInfo = new DiskResourceDescriptor(diskId, @"D:\Hyper-V\web01.vhdx", 40, VirtualHardDiskFormat.Vhdx, VirtualHardDiskType.DynamicallyExpanding)
            };
            var network = Tuple.Create(new NetworkAdapterId("nic1", "Network Adapter", null, new NetworkSwitchId("sw1", "External", null)),
                new NetworkAdapterSetting(false, false), "External");
            var template = new VmTemplateImageSettings("web", "front end", @"D:\Hyper-V\web", new VmBootOrder(new BootOrder[0], null, true, false),
                settings, new[] { disk }, new[] { new DvdDriveInfo(@"C:\iso\setup.iso") }, new[] { network }, false);

            template.CreateXmlFile(template.TemplateName);

            var loaded = Assert.Single(TemplateImageSettingsBase.GetTemplateList<VmTemplateImageSettings>(CancellationToken.None));
            Assert.Equal("web", loaded.TemplateName);
            Assert.Equal(2u, loaded.NewVmSettings.Settings.ProcessorSettings.NumberOfProccesors);
            Assert.Equal(diskId, Assert.IsType<DiskResourceDescriptor>(Assert.Single(loaded.NewVmSettings.Disks).DiskInfo).DiskId);
            Assert.Equal("External", Assert.Single(loaded.NewVmSettings.Switches).ElementName);
            Assert.Contains("Memory: 2048 MB (Dynamic Memory enabled)", loaded.GetSummaryInformation());

            loaded.Rename("web-2019", "renamed");

            var renamed = Assert.Single(TemplateImageSettingsBase.GetTemplateList<VmTemplateImageSettings>(CancellationToken.None));
            Assert.Equal("web-2019", renamed.TemplateName);
            Assert.Equal("renamed", renamed.Notes);
            Assert.Equal(loaded.TemplateDirectory, renamed.TemplateDirectory);

            renamed.Delete();

            Assert.Empty(TemplateImageSettingsBase.GetTemplateList<VmTemplateImageSettings>(CancellationToken.None));
            Assert.False(Directory.Exists(renamed.TemplateDirectory));
        }

        [Fact]
        public void InventoryFileThatCannotBeReadIsNotReplacedByAnEmptyOne()
        {
            var path = ProductInfo.GetDataPath();
            File.WriteAllText(path, "inventory of another version");

            // The program starts with an empty inventory, but does not save it over the file.
            var info = DCInfoHelper.Create();
            Assert.Empty(info.ListDatacenter());
            Assert.Throws<InvalidOperationException>(() => AddLab(info));
            Assert.Equal("inventory of another version", File.ReadAllText(path));
        }
    }
}
