using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The settings jobs of LorreTro.HyperVManager (create, delete, rename, notes, VM settings,
    /// templates) on the stand-in host HVHOST01: web01 runs, db01 is off.
    /// </summary>
    [Collection("WMI host")]
    public class HyperVManagerSettingsTests
    {
        private static readonly Guid Web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C");
        private static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D");

        internal static VMInfo Vm(ManagerOnStandIn setup, Guid vmId)
        {
            var scope = setup.Host.GetScope(WmiConnectionType.RootVirtualDefault);
            using (var vm = VirtCommonHelper.GetVmById(scope, vmId))
                return new VMInfo(setup.Host, new ComputerSystem(vm));
        }

        private static T Resource<T>(EditVmData data, ResourceType type) =>
            (T)data.Resources.Single(r => r.Resource == type).AdditionalInfo;

        [Fact]
        public async Task VmIsRenamedAndItsMemoryChanged()
        {
            using (var setup = new ManagerOnStandIn())
            {
                await setup.Manager.RenameVmAsync(Vm(setup, Db01), "db02", "moved to the new rack", "");

                var data = setup.Manager.GetEditVmData(Vm(setup, Db01));
                Resource<MemorySettings>(data, ResourceType.MemorySettings).MemoryAvailable = 16384;
                await setup.Manager.ModifyVmResourcesAsync(Vm(setup, Db01), data.Resources, data.ReplicationSettingsMode);

                var db = Vm(setup, Db01);
                Assert.Equal("db02", db.VmName);
                Assert.Equal("moved to the new rack", setup.Manager.GetVmNotes(db));
                using (var settings = db.GetSettings())
                    Assert.Equal(16384u, new MemorySettings(settings).MemoryAvailable);
                Assert.All(setup.Manager.TaskList, t => Assert.Equal(BackgroundTaskStatus.Completed, t.GeneralStatus));
            }
        }

        private static NetworkSwitchId External(ManagerOnStandIn setup)
        {
            using (var switches = new VirtualSwitchManagementService(setup.Host.GetScope(WmiConnectionType.RootVirtualDefault)))
                return switches.GetVirtualSwitches().Single(s => s.ElementName == "External");
        }

        private static NewVmSettings NewVm(ManagerOnStandIn setup, string name)
        {
            var processor = new ProcessorSettings { NumberOfProccesors = 4 };
            var memory = new MemorySettings(2048, false, 512, 4096, 20, 5000);
            var newVm = new NewVmSettings(name, @"D:\Hyper-V", new VMSettings(null, VirtualSystemSubType.Generation2, processor, memory),
                null, "made by the wizard", false);
            newVm.AddSwitch(External(setup), new NetworkAdapterSetting(false, false));
            newVm.AddDvd(new DvdDriveInfo(ControllerType.SCSI));
            return newVm;
        }

        [Fact]
        public async Task VmIsCreatedAndDeleted()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var id = await setup.Manager.CreateVmAsync(setup.Host, NewVm(setup, "new01"));

                var created = Vm(setup, id);
                Assert.Equal("new01", created.VmName);
                Assert.Equal("made by the wizard", setup.Manager.GetVmNotes(created));
                var data = setup.Manager.GetEditVmData(created);
                Assert.Equal(4ul, Resource<ProcessorSettings>(data, ResourceType.ProcessorSettings).NumberOfProccesors);
                Assert.Equal(2048u, Resource<MemorySettings>(data, ResourceType.MemorySettings).MemoryAvailable);
                Assert.Equal(External(setup).WmiPath, data.Resources.Single(r => r.Resource == ResourceType.ExternalAdapter).Connection);
                Assert.Single(await setup.Manager.GetVmDvdDrivesAsync(setup.Host, id));

                await setup.Manager.DeleteVmAsync(setup.Host, id, "new01", false);

                Assert.Throws<VmNotFoundException>(() => Vm(setup, id));
            }
        }

        [Fact]
        public async Task TemplateIsSavedFromVm()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var id = await setup.Manager.CreateVmAsync(setup.Host, NewVm(setup, "base01"));

                var file = await setup.Manager.CreateVmTemplateXmlAsync(Vm(setup, id), "Web server", "IIS on 2016", "Windows Server 2016", CancellationToken.None);

                Assert.Equal(Path.Combine(ProductInfo.CheckGetTemplatesDir(), "Web server", "VmTemplate.xml"), file);
                var template = VmTemplateImageSettings.CreateFromTemplate(file);
                Assert.Equal("Web server", template.TemplateName);
                Assert.Equal("IIS on 2016", template.Notes);
                Assert.Equal("Windows Server 2016", template.OsVersion);
                Assert.Equal(VirtualSystemSubType.Generation2, template.NewVmSettings.Generation);
                Assert.Equal(4ul, template.NewVmSettings.Settings.ProcessorSettings.NumberOfProccesors);
                Assert.Equal(2048u, template.NewVmSettings.Settings.MemorySettings.MemoryAvailable);
                Assert.Equal("External", template.NewVmSettings.Switches.Single().ElementName);
                Assert.Single(template.NewVmSettings.Dvds);
            }
        }

        [Fact]
        public async Task ChangeTheHostRefusesIsAHyperVException()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var web = Vm(setup, Web01);
                var data = setup.Manager.GetEditVmData(web);
                // Hyper-V does not change the processor count of a running VM.
                Resource<ProcessorSettings>(data, ResourceType.ProcessorSettings).NumberOfProccesors = 8;

                var refused = await Assert.ThrowsAnyAsync<HyperVException>(() => setup.Manager.ModifyVmResourcesAsync(web, data.Resources, data.ReplicationSettingsMode));

                Assert.Equal(WmiReturnCode.InvalidState, ((InvokeMethodException)refused).ReturnCode);
                Assert.Equal(BackgroundTaskStatus.Failed, setup.Manager.TaskList.Single().GeneralStatus);
                using (var settings = Vm(setup, Web01).GetSettings())
                    Assert.Equal(2ul, new ProcessorSettings(settings).NumberOfProccesors);
            }
        }
    }
}
