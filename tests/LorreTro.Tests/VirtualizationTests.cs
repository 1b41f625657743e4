using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The jobs of LorreTro.Virtualization driven through its own services, as the Hyper-V
    /// manager calls them, against the stand-in host HVHOST01 (localhost.xml).
    /// </summary>
    [Collection("WMI host")]
    public class VirtualizationTests
    {
        private static readonly Guid Web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C");
        private static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D");
        private const string ExternalSwitch = "3E4F5A6B-7C8D-4E9F-A0B1-C2D3E4F5A6B7";

        private static ManagementScope VirtScope() => WmiHelper.GetScope("localhost", WmiConnectionType.VirtualizationV2);

        private static VirtualMachine GetVm(ManagementScope scope, Guid id) => new VirtualMachine(VirtCommonHelper.GetVmById(scope, id));

        private static ManagementObject RealizedSettings(ManagementScope scope, Guid id)
        {
            using (var vm = VirtCommonHelper.GetVmById(scope, id))
                return VirtCommonHelper.GetVirtualSystemSettingData(vm, "Microsoft:Hyper-V:System:Realized");
        }

        [Fact]
        public async Task VmIsStartedPausedSavedAndTurnedOff()
        {
            using (new PrivateWmiHosts())
            using (var vm = GetVm(VirtScope(), Db01))
            {
                Assert.True(await vm.StartVmAsync());
                vm.Refresh();
                Assert.Equal(VmComputerSystemState.Running, vm.State);

                Assert.True(await vm.PauseVmAsync());
                vm.Refresh();
                Assert.Equal(VmComputerSystemState.Paused, vm.State);

                Assert.True(await vm.StartVmAsync());
                Assert.True(await vm.SaveVmAsync());
                vm.Refresh();
                Assert.Equal(VmComputerSystemState.Saved, vm.State);

                Assert.True(await vm.StartVmAsync());
                Assert.True(await vm.StopVmAsync());
                vm.Refresh();
                Assert.Equal(VmComputerSystemState.Off, vm.State);
            }
        }

        [Fact]
        public async Task CheckpointIsCreatedAppliedAndDeleted()
        {
            using (new PrivateWmiHosts())
            {
                var scope = VirtScope();
                using (var vm = GetVm(scope, Db01))
                using (var vsms = new VirtualSystemManagementService(scope))
                using (var settings = RealizedSettings(scope, Db01))
                {
                    var processors = new ProcessorSettings(settings).NumberOfProccesors;
                    var checkpoint = await vm.SnapshotVmAsync();
                    Assert.Contains(vsms.GetSnapshots(Db01), s => s.IsSnapshot && s.Id == checkpoint);
                    await new ProcessorSettings { NumberOfProccesors = processors + 1 }.SaveSettingsAsync(vsms, vm.Path.Path, settings);

                    Assert.True(await vm.RevertVmAsync(checkpoint));
                    Assert.Equal(processors, new ProcessorSettings(settings).NumberOfProccesors);

                    await vm.DeleteSnapshotAsync(checkpoint);
                    Assert.DoesNotContain(vsms.GetSnapshots(Db01), s => s.Id == checkpoint);
                }
            }
        }

        [Fact]
        public async Task VmIsDefinedAndDestroyed()
        {
            using (new PrivateWmiHosts())
            {
                var scope = VirtScope();
                using (var vsms = new VirtualSystemManagementService(scope))
                {
                    Guid id;
                    using (var defined = await vsms.DefineVirtualSystemAsync(new VirtualSystemSettings("app01", @"D:\Hyper-V", VirtualSystemSubType.Generation2)))
                    {
                        var vm = new ComputerSystem(defined);
                        Assert.Equal("app01", vm.Name);
                        Assert.Equal(VmComputerSystemState.Off, vm.State);
                        id = vm.VmId;
                        // A new VM has the host's replication defaults: not replicating.
                        Assert.Null(await VmReplicationInfo.GetVmReplicationDataAsync(scope, id, scope.Path, "hvhost01.lab.local"));
                        await vsms.DestroyVirtualSystemAsync(defined.Path.Path);
                    }

                    Assert.DoesNotContain(VirtCommonHelper.GetAllVm(scope), v => v.VmId == id);
                }
            }
        }

        [Fact]
        public async Task MemoryAndProcessorCountAreChanged()
        {
            using (new PrivateWmiHosts())
            {
                var scope = VirtScope();
                using (var vsms = new VirtualSystemManagementService(scope))
                using (var vm = VirtCommonHelper.GetVmById(scope, Db01))
                using (var settings = RealizedSettings(scope, Db01))
                {
                    var memory = new MemorySettings(settings) { MemoryAvailable = 6144 };
                    await memory.SaveSettingsAsync(vsms, vm.ToString(), settings);
                    await new ProcessorSettings { NumberOfProccesors = 6 }.SaveSettingsAsync(vsms, vm.ToString(), settings);

                    Assert.Equal(6144u, new MemorySettings(settings).MemoryAvailable);
                    Assert.Equal(6ul, new ProcessorSettings(settings).NumberOfProccesors);
                }
            }
        }

        [Fact]
        public async Task NetworkAdapterIsAddedConnectedAndRemoved()
        {
            using (new PrivateWmiHosts())
            {
                var scope = VirtScope();
                using (var vsms = new VirtualSystemManagementService(scope))
                using (var switches = new VirtualSwitchManagementService(scope))
                using (var vm = VirtCommonHelper.GetVmById(scope, Db01))
                using (var settings = RealizedSettings(scope, Db01))
                {
                    var switchId = switches.GetVirtualSwitches().Single(s => s.Id == ExternalSwitch);
                    string switchPath;
                    using (var sw = switches.GetSwitch(switchId))
                        switchPath = sw.Path.Path;

                    var adapter = await vsms.AddAdapterAsync(switches, vm.ToString(), settings.Path.Path, new NetworkAdapterSetting(false, false));
                    await vsms.ConnectAdapterToSwitchAsync(switches, settings.Path.Path, adapter, switchPath, "db01 Switch Port");
                    using (var added = scope.CreateManagementObject(adapter))
                        Assert.Equal(ExternalSwitch, switches.GetCurrentSwitchForConnection(added).Id);

                    await vsms.RemoveAdapterAsync(switches, adapter, vm.ToString());
                    using (var removed = scope.CreateManagementObject(adapter))
                        Assert.Throws<ManagementException>(() => removed.Get());
                }
            }
        }

        [Fact]
        public async Task VirtualSwitchIsCreated()
        {
            using (new PrivateWmiHosts())
            using (var switches = new VirtualSwitchManagementService(VirtScope()))
            using (var created = await switches.CreateInternalSwitchAsync("Lab", "Lab"))
            {
                var info = switches.GetSwitchInfo(created);

                Assert.Equal("Lab", info.SwitchId.ElementName);
                Assert.Equal(SwitchConnectionType.Internal, info.Type);
                Assert.Contains(switches.GetVirtualSwitches(), s => s.Id == info.SwitchId.Id);
            }
        }

        [Fact]
        public async Task EthernetResourcePoolIsCreatedWithItsSubtype()
        {
            using (new PrivateWmiHosts())
            {
                var scope = VirtScope();
                string settings, parent;
                using (var created = ResourcePoolConfigurationService.CreateInstance(scope, "Lab", "Lab", ResourceType.EthernetConnection, "Ethernet Connection"))
                    settings = created.GetWmiText();
                using (var primordial = scope.GetFirstWmiObject("Msvm_ResourcePool", "ResourceType = 33 AND Primordial = TRUE"))
                    parent = primordial.Path.Path;

                using (var rpcs = new ResourcePoolConfigurationService(scope))
                    Assert.True(await rpcs.CreatePoolAsync(settings, new[] { parent }, new string[0]));

                using (var pools = ResourcePoolConfigurationService.GetResourcePools(scope, ResourceType.EthernetConnection, "Microsoft:Hyper-V:Ethernet Connection"))
                    Assert.Contains(pools.Cast<ManagementObject>(), p => (string)p["PoolID"] == "Lab");
            }
        }

        [Fact]
        public async Task DynamicVhdIsCreatedAndItsInfoRead()
        {
            using (var hosts = new PrivateWmiHosts())
            using (var images = new ImageManagementService(VirtScope()))
            {
                const string disk = @"D:\Hyper-V\Virtual Hard Disks\data01.vhdx";
                var created = await images.CreateVirtualHardDiskAsync(new ResourceDiskInfo(disk, 40, VirtualHardDiskFormat.Vhdx, VirtualHardDiskType.DynamicallyExpanding));
                Assert.Equal(WmiReturnCode.Completed, created.WmiReturnCode);

                var info = await images.GetVirtualHardDiskInfoAsync(disk);

                Assert.Equal(disk, info.Path, ignoreCase: true);
                Assert.Equal(VirtualHardDiskFormat.Vhdx, info.Format);
                Assert.Equal(VirtualHardDiskType.DynamicallyExpanding, info.DiskType);
                Assert.Equal(40ul << 30, info.MaxInternalSize);
                Assert.True(File.Exists(Path.Combine(hosts.Folder, "localhost.files", "D", "Hyper-V", "Virtual Hard Disks", "data01.vhdx")));
            }
        }

        [Fact]
        public async Task VmIsExportedAndImported()
        {
            using (var hosts = new PrivateWmiHosts())
            {
                var scope = VirtScope();
                using (var vsms = new VirtualSystemManagementService(scope))
                using (var vm = VirtCommonHelper.GetVmById(scope, Db01))
                {
                    Assert.True(await vsms.ExportVmAsync(vm, @"E:\Export"));
                    var definition = Path.GetFileName(Directory.GetFiles(Path.Combine(hosts.Folder, "localhost.files", "E", "Export", "db01", "Virtual Machines"), "*.vmcx").Single());

                    var id = await vsms.ImportVmAsync(@"E:\Export\db01", @"E:\Export\db01\Virtual Machines\" + definition, null, @"D:\Hyper-V", "db01-copy");

                    Assert.NotEqual(Guid.Empty, id);
                    Assert.NotEqual(Db01, id);
                    using (var imported = GetVm(scope, id))
                        Assert.Equal("db01-copy", imported.Name);
                    Assert.Equal(new[] { @"D:\Hyper-V\db01-copy\Virtual Hard Disks\db01.vhdx", @"D:\Hyper-V\db01-copy\Virtual Hard Disks\db01-data.vhdx" },
                                 VirtCommonHelper.GetVmHardDiskPaths(scope, id));
                }
            }
        }

        [Fact]
        public async Task ImportWhoseDiskCannotBeCopiedFails()
        {
            using (var hosts = new PrivateWmiHosts())
            {
                var scope = VirtScope();
                using (var vsms = new VirtualSystemManagementService(scope))
                using (var vm = VirtCommonHelper.GetVmById(scope, Db01))
                {
                    Assert.True(await vsms.ExportVmAsync(vm, @"E:\Export"));
                    var exported = Path.Combine(hosts.Folder, "localhost.files", "E", "Export", "db01");
                    var definition = Path.GetFileName(Directory.GetFiles(Path.Combine(exported, "Virtual Machines"), "*.vmcx").Single());
                    File.Delete(Path.Combine(exported, "Virtual Hard Disks", "db01-data.vhdx"));

                    await Assert.ThrowsAnyAsync<Exception>(() => vsms.ImportVmAsync(@"E:\Export\db01", @"E:\Export\db01\Virtual Machines\" + definition, null, @"D:\Hyper-V", "db01-copy"));

                    Assert.Null(scope.GetFirstOrDefaultWmiObject("Msvm_ComputerSystem", "ElementName = 'db01-copy'"));
                    Assert.False(File.Exists(Path.Combine(hosts.Folder, "localhost.files", "D", "Hyper-V", "db01-copy", "Virtual Hard Disks", "db01.vhdx")));
                }
            }
        }

        [Fact]
        public async Task ReplicationIsEnabledAndItsStateRead()
        {
            using (new PrivateWmiHosts())
            {
                var scope = VirtScope();
                using (var vm = VirtCommonHelper.GetVmById(scope, Db01))
                using (var replication = new ReplicationService(scope))
                {
                    var data = new ReplicationSettingData("hvhost02.lab.local", ReplicationAuthenticationType.Kerberos, null, 80,
                                                          null, true, 0, 0, ReplicationInterval.FiveMinutes);
                    await replication.CreateReplicationRelationshipAsync(vm, data);
                    await replication.StartReplicationAsync(vm.ToString());

                    var info = await VmReplicationInfo.GetVmReplicationDataAsync(scope, Db01, scope.Path, "hvhost01.lab.local");
                    Assert.Equal(ReplicationSettingsMode.Primary, info.Mode);
                    Assert.Equal(ReplicationState.Replicating, info.ReplicationState);
                }
            }
        }

        [Fact]
        public async Task CheckpointTheHostRefusesIsAnException()
        {
            using (new PrivateWmiHosts())
            {
                var scope = VirtScope();
                using (var vsms = new VirtualSystemManagementService(scope))
                using (var vm = VirtCommonHelper.GetVmById(scope, Db01))
                using (var settings = RealizedSettings(scope, Db01))
                {
                    settings["UserSnapshotType"] = (ushort)UserSnapshotType.Disabled;
                    await vsms.ModifyVirtualSystemAsync(vm, settings);

                    var refused = await Assert.ThrowsAsync<Exception>(() => vsms.CreateVirtualSystemSnapshotAsync(vm.Path.Path));
                    Assert.Equal("Checkpoint creation failed. WMI return code: InvalidState", refused.Message);
                }
            }
        }

        [Fact]
        public async Task FailedJobCarriesItsErrorText()
        {
            using (var hosts = new PrivateWmiHosts())
            {
                var scope = VirtScope();
                using (var vsms = new VirtualSystemManagementService(scope))
                using (var vm = VirtCommonHelper.GetVmById(scope, Db01))
                {
                    // db01's disk is taken off the host.
                    File.Delete(Path.Combine(hosts.Folder, "localhost.files", "D", "Hyper-V", "Virtual Hard Disks", "db01.vhdx"));
                    var failed = await Assert.ThrowsAsync<COMException>(() => vsms.ExportVmAsync(vm, @"E:\Export"));

                    Assert.StartsWith("Invoke method ExportSystemDefinition failed on 'HVHOST01'", failed.Message);
                    Assert.EndsWith(@"Error: Failed to export virtual machine 'db01': 'D:\Hyper-V\Virtual Hard Disks\db01.vhdx': The system cannot find the file specified. (0x80070002)",
                                    failed.GetBaseException().Message);
                }
            }
        }

        [Fact]
        public void HostReportIsWritten()
        {
            var folder = Path.Combine(Path.GetTempPath(), "p027-" + Guid.NewGuid().ToString("N"));
            try
            {
                var hostId = Guid.NewGuid();
                new HostInformation(WmiHelper.GetScope("localhost", WmiConnectionType.Default), hostId).Output(folder);

                var report = File.ReadAllText(Path.Combine(folder, $"hvhost01.lab.local_{hostId}.txt"));
                Assert.Contains("vmms service state: Running", report);
                Assert.Contains(@"Namespace: 'root\virtualization\v2' is connected.", report);
                Assert.Contains("Virtualization management services:", report);
                Assert.Contains($"Name: 'web01', Id: '{Web01}', State: 'Running'", report);
                Assert.Contains("Migration enabled: ", report);
                Assert.DoesNotContain("failed", report);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
