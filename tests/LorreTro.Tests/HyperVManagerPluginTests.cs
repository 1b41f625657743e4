using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using LorreTro.HyperVManager.Plugin;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The Hyper-V Manager tab (LorreTro.HyperVManager.Plugin) as the Manager loads it: created on
    /// a UI thread, given the manager's tree (here a plain view of one selected host) and the
    /// engine over the stand-in host HVHOST01 (web01 running, db01 off, test01 saved) through
    /// IPlugin.Init; the Manager then tells it the selection changed. Dialogs the jobs open are
    /// answered as a user would.
    /// </summary>
    [Collection("WMI host")]
    public class HyperVManagerPluginTests
    {
        private static readonly Guid Web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C");
        private static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D");
        private static readonly Guid Test01 = new Guid("9C0E5D4A-6B7F-4A8C-9DAE-3F4A5B6C7D8E");

        [Fact]
        public void GridListsTheHostsVmsWithTheirStates()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();

                Assert.Equal(new[] { "db01:Off", "test01:Saved", "web01:Running" },
                    ui.Rows.Select(v => v.VmName + ":" + v.StateText).OrderBy(s => s));
            });
        }

        [Fact]
        public void StartFromTheToolbarReachesTheVm()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Db01);
                var start = ui.Item("toolStripButtonStart");
                await PluginOnUi.WaitForAsync(() => start.Available);

                start.PerformClick();

                await PluginOnUi.WaitForAsync(() => ui.Vm(Db01).State == VmComputerSystemState.Running);
                await PluginOnUi.WaitForAsync(() => ui.Rows.Single(v => v.VmId == Db01).IsRunning);
                await PluginOnUi.WaitForAsync(() => ui.TreeStates.Contains("db01:Running"));
            });
        }

        /// <summary>
        /// The actions the Manager's tree sends (ExecVmAction); turning off asks first.
        /// </summary>
        [Theory]
        [InlineData(VmAction.Save, "6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C", VmComputerSystemState.Saved)]
        [InlineData(VmAction.Pause, "6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C", VmComputerSystemState.Paused)]
        [InlineData(VmAction.TurnOff, "6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C", VmComputerSystemState.Off)]
        [InlineData(VmAction.Start, "9C0E5D4A-6B7F-4A8C-9DAE-3F4A5B6C7D8E", VmComputerSystemState.Running)]
        [InlineData(VmAction.DeleteSavedState, "9C0E5D4A-6B7F-4A8C-9DAE-3F4A5B6C7D8E", VmComputerSystemState.Off)]
        public void ExecVmActionChangesTheVmsState(VmAction action, string vmId, VmComputerSystemState expected)
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();
                var vm = ui.Rows.Single(v => v.VmId == new Guid(vmId));

                await ui.Plugin.ProcessActionAsync(PluginActionName.ExecVmAction, Tuple.Create(action, vm));

                await PluginOnUi.WaitForAsync(() => ui.Vm(vm.VmId).State == expected);
            });
        }

        [Fact]
        public void CheckpointCreatedFromThePluginAppearsInItsTree()
        {
            PluginOnUi.Run(async ui =>
            {
                var before = ui.Manager.GetSnapshots(ui.Host, Web01).Where(s => s.IsSnapshot).Select(s => s.Id).ToList();
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);

                ui.Item("toolStripButtonSnapshot").PerformClick();

                await PluginOnUi.WaitForAsync(() => ui.CheckpointCount(Web01) == before.Count + 1);
                var created = ui.Manager.GetSnapshots(ui.Host, Web01).Single(s => s.IsSnapshot && !before.Contains(s.Id)).Id;
                await PluginOnUi.WaitForAsync(() => PluginOnUi.FindNode(ui.Checkpoints.Nodes, created) != null);
            });
        }

        /// <summary>
        /// Turn Off pressed while the VM is still being saved is refused by the host; the VM
        /// stays running, so its transfer disk is reset, and the handler ends by taking Turn Off
        /// from the toolbar. The stand-in's jobs run slowly here, so the save is still under way.
        /// </summary>
        [Fact]
        public void TurnOffRefusedWhileSavingStillEndsTheTurnOff()
        {
            var runTime = typeof(ManagementObject).Assembly.GetType("System.Management.Jobs").GetField("RunTime");
            var before = runTime.GetValue(null);
            try
            {
                PluginOnUi.Run(async ui =>
                {
                    await ui.SelectHostAsync();
                    await ui.SelectVmAsync(Web01);
                    var turnOff = ui.Item("toolStripButtonTurnOff");
                    await PluginOnUi.WaitForAsync(() => turnOff.Available);
                    runTime.SetValue(null, TimeSpan.FromSeconds(10));
                    var save = ui.Manager.SaveVmAsync(ui.Host, Web01);
                    await PluginOnUi.WaitForAsync(() =>
                    {
                        using (var vm = VirtCommonHelper.GetVmById(ui.Host.GetScope(WmiConnectionType.RootVirtualDefault), Web01, "Msvm_ComputerSystem"))
                            return Convert.ToUInt16(vm["TransitioningToState"] ?? 0) == 6;
                    });

                    turnOff.PerformClick();

                    await PluginOnUi.WaitForAsync(() => !turnOff.Available);
                    Assert.False(save.IsCompleted);
                    Assert.True(await save);
                });
            }
            finally
            {
                runTime.SetValue(null, before);
            }
        }

        [Fact]
        public void ShutdownAsksAndShutsDownTheGuestNotTheHost()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);

                ui.Item("toolStripButtonShutdown").PerformClick();

                await PluginOnUi.WaitForAsync(() => ui.Vm(Web01).State == VmComputerSystemState.Off);
                Assert.Contains("ConfirmationDialog", ui.Opened);
                Assert.Equal(VmComputerSystemState.Off, ui.Vm(Db01).State);
                Assert.True(ui.Host.IsUp());
            });
        }

        [Fact]
        public void ResetRestartsTheRunningVm()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);

                ui.Item("toolStripButtonReset").PerformClick();

                await PluginOnUi.WaitForAsync(() => Convert.ToUInt16(PluginOnUi.WmiVm(Web01)["RequestedState"]) == 11);
                Assert.Equal(VmComputerSystemState.Running, ui.Vm(Web01).State);
            });
        }

        [Fact]
        public void PausedVmResumes()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);

                ui.Item("toolStripButtonPause").PerformClick();
                await PluginOnUi.WaitForAsync(() => ui.Vm(Web01).State == VmComputerSystemState.Paused);
                var resume = ui.Item("toolStripButtonResume");
                await PluginOnUi.WaitForAsync(() => resume.Available);
                resume.PerformClick();

                await PluginOnUi.WaitForAsync(() => ui.Vm(Web01).State == VmComputerSystemState.Running);
            });
        }

        /// <summary>
        /// Resume sent for a paused VM (as the Summary page sends it) resumes that VM, whatever row
        /// the grid has selected.
        /// </summary>
        [Fact]
        public void ResumeActsOnTheVmAskedFor()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.Manager.PauseVmAsync(ui.Host, Web01);
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Db01);

                await ui.Plugin.ProcessActionAsync(PluginActionName.ExecVmAction, Tuple.Create(VmAction.Resume, ui.Rows.Single(v => v.VmId == Web01)));

                await PluginOnUi.WaitForAsync(() => ui.Vm(Web01).State == VmComputerSystemState.Running);
                Assert.Equal(VmComputerSystemState.Off, ui.Vm(Db01).State);
            });
        }

        /// <summary>
        /// A running VM is turned off while its checkpoint is applied, then started again.
        /// </summary>
        [Fact]
        public void AppliedCheckpointRestartsTheRunningVm()
        {
            PluginOnUi.Run(async ui =>
            {
                var checkpoint = await ui.Manager.SnapshotVmAsync(ui.Host, Web01);
                var web01 = ui.Vm(Web01);
                await ui.Manager.RenameVmAsync(web01, "web01", "after the checkpoint", ui.Manager.GetVmNotes(web01));
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);
                await ui.SelectCheckpointAsync(checkpoint);

                ui.Item("toolStripButtonApply").PerformClick();

                await PluginOnUi.WaitForAsync(() => ui.Manager.GetVmNotes(ui.Vm(Web01)) != "after the checkpoint");
                await PluginOnUi.WaitForAsync(() => ui.Vm(Web01).State == VmComputerSystemState.Running);
                Assert.DoesNotContain(ui.Messages, m => m.Contains("failed"));
            });
        }

        /// <summary>
        /// A VM that is off reports no guest items: the panel shows none of the running VM shown
        /// before it.
        /// </summary>
        [Fact]
        public void InfoPanelShowsNoGuestItemsOfAnOffVm()
        {
            PluginOnUi.Run(async ui =>
            {
                var os = PluginOnUi.Find<Label>(ui.Plugin, "labelOSVersion");
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);
                await PluginOnUi.WaitForAsync(() => os.Visible);

                await ui.SelectVmAsync(Db01);

                await PluginOnUi.WaitForAsync(() => !os.Visible);
            });
        }

        [Fact]
        public void GridShowsTheGuestsAddress()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();

                await PluginOnUi.WaitForAsync(() => ui.Rows.Single(v => v.VmId == Web01).KvpGuestIntrinsicItems?.NetworkAddressIPv4 == "10.0.10.21");
            });
        }

        [Fact]
        public void ThumbnailShowsTheRunningVm()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);

                var image = PluginOnUi.Find<PictureBox>(ui.Plugin, "vmImage");
                await PluginOnUi.WaitForAsync(() => image.Image != null);
                Assert.NotEqual(System.Drawing.Color.Black.ToArgb(), ((System.Drawing.Bitmap)image.Image).GetPixel(80, 60).ToArgb());
            });
        }

        /// <summary>
        /// The Move dialog (as the move wizard opens it once the licence lets it) moves the VM
        /// with its storage: its disk and folders go into the folder given on the other host.
        /// </summary>
        [Fact]
        public void MoveWithStoragePutsTheDisksInTheFolder()
        {
            PluginOnUi.Run(async ui =>
            {
                var destination = new Host("hvhost02", "hvhost02") { DatacenterId = ui.Host.DatacenterId };
                ui.Setup.Info.AddHost(destination);
                await destination.GetScopeAsync();
                ui.Answer = form =>
                {
                    PluginOnUi.Find<RadioButton>(form, "radioButtonWithStorage").Checked = true;
                    PluginOnUi.Find<TextBox>(form, "textBoxPath").Text = @"D:\Moved";
                    PluginOnUi.Click(form, "buttonOk");
                };

                using (var move = new Move(ui.Manager, ui.Vm(Web01)))
                    move.ShowDialog();

                using (var settings = ui.Manager.GetVmInfo(destination, Web01).GetSettings())
                using (var disks = VirtCommonHelper.GetVhdSettingsCollectionFromVirtualMachineSettings(settings))
                {
                    Assert.Equal(@"D:\Moved\web01.vhdx", disks.Single().GetConnection());
                    Assert.Equal(@"D:\Moved", settings["SnapshotDataRoot"]);
                    Assert.Equal(@"D:\Moved", settings["SwapFileDataRoot"]);
                }
            });
        }

        [Fact]
        public void AppliedCheckpointBringsTheVmBackToIt()
        {
            PluginOnUi.Run(async ui =>
            {
                var checkpoint = await ui.Manager.SnapshotVmAsync(ui.Host, Db01);
                var db01 = ui.Vm(Db01);
                await ui.Manager.RenameVmAsync(db01, "db01", "after the checkpoint", ui.Manager.GetVmNotes(db01));
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Db01);
                await ui.SelectCheckpointAsync(checkpoint);

                ui.Item("toolStripButtonApply").PerformClick();

                await PluginOnUi.WaitForAsync(() => ui.Manager.GetVmNotes(ui.Vm(Db01)) != "after the checkpoint");
                Assert.Contains(ui.Messages, m => m.Contains("apply"));
            });
        }

        [Fact]
        public void ClickedVmRowShowsItsCheckpoints()
        {
            PluginOnUi.Run(async ui =>
            {
                var web01Checkpoint = await ui.Manager.SnapshotVmAsync(ui.Host, Web01);
                var db01Checkpoint = await ui.Manager.SnapshotVmAsync(ui.Host, Db01);
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);
                await ui.SelectCheckpointAsync(web01Checkpoint);

                ui.ClickRow(Db01);

                await PluginOnUi.WaitForAsync(() => PluginOnUi.FindNode(ui.Checkpoints.Nodes, db01Checkpoint) != null);
                Assert.Null(PluginOnUi.FindNode(ui.Checkpoints.Nodes, web01Checkpoint));
            });
        }

        [Fact]
        public void RenamedCheckpointTakesTheNameGiven()
        {
            PluginOnUi.Run(async ui =>
            {
                var checkpoint = await ui.Manager.SnapshotVmAsync(ui.Host, Web01);
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);
                await ui.SelectCheckpointAsync(checkpoint);
                ui.Answer = form =>
                {
                    PluginOnUi.Find<TextBox>(form, "tBSnapshotName").Text = "before update";
                    PluginOnUi.Click(form, "buttonOk");
                };

                ui.Item("toolStripButtonRenameSnap").PerformClick();

                await PluginOnUi.WaitForAsync(() => ui.Manager.GetSnapshots(ui.Host, Web01).Any(s => s.Id == checkpoint && s.Name == "before update"));
            });
        }

        /// <summary>
        /// Deleting a checkpoint taken after another asks unless its "don't ask" setting is on; the
        /// other checkpoint's node keeps its checkpoint (the toolbar reads it after the delete).
        /// </summary>
        [Theory]
        [InlineData("toolStripButtonDeleteSnap", false)]
        [InlineData("toolStripButtonDeleteSnap", true)]
        [InlineData("toolStripButtonDeleteSnapTree", false)]
        public void DeletedCheckpointLeavesTheVm(string button, bool dontAsk)
        {
            PluginOnUi.Run(async ui =>
            {
                if (dontAsk)
                {
                    ApplicationData.Current.RoamingSettings.Values[ConfirmationDialog.ConfirmationDeleteSnapshot] = true;
                    ApplicationData.Current.RoamingSettings.Values[ConfirmationDialog.ConfirmationDeleteTree] = true;
                }
                var before = ui.CheckpointCount(Web01);
                var checkpoint = await ui.Manager.SnapshotVmAsync(ui.Host, Web01);
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);
                await ui.SelectCheckpointAsync(checkpoint);
                var parent = ui.Checkpoints.SelectedNode.Parent;

                ui.Item(button).PerformClick();

                await PluginOnUi.WaitForAsync(() => ui.CheckpointCount(Web01) == before);
                Assert.DoesNotContain(ui.Manager.GetSnapshots(ui.Host, Web01), s => s.Id == checkpoint);
                await PluginOnUi.WaitForAsync(() => PluginOnUi.FindNode(ui.Checkpoints.Nodes, checkpoint) == null);
                Assert.NotNull(parent.Tag);
                Assert.DoesNotContain(ui.Messages, m => m.Contains("failed"));
                Assert.Equal(dontAsk ? 0 : 1, ui.Opened.Count(n => n == "ConfirmationDialog"));
            });
        }

        [Fact]
        public void RenamedVmTakesTheNameGiven()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Db01);
                ui.Answer = form =>
                {
                    PluginOnUi.Find<TextBox>(form, "textBoxName").Text = "db02";
                    PluginOnUi.Click(form, "buttonOk");
                };

                ui.Item("toolStripButtonRenameVM").PerformClick();

                await PluginOnUi.WaitForAsync(() => (string)PluginOnUi.WmiVm(Db01)["ElementName"] == "db02");
            });
        }

        /// <summary>
        /// A running VM is turned off and deleted; it is not switched on again first.
        /// </summary>
        [Fact]
        public void DeletedVmIsGoneFromTheHost()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);

                ui.Item("toolStripButtonDeleteVM").PerformClick();

                await PluginOnUi.WaitForAsync(() => PluginOnUi.WmiVm(Web01) == null);
                Assert.Contains("FormVmDeleteOptions", ui.Opened);
                Assert.DoesNotContain(ui.Messages, m => m.Contains("failed"));
                await PluginOnUi.WaitForAsync(() => ui.Rows.Count == 2);
            });
        }

        [Fact]
        public void InfoPanelShowsTheSelectedVm()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);

                var id = PluginOnUi.Find<Label>(ui.Plugin, "labelVmId");
                await PluginOnUi.WaitForAsync(() => id.Text == Web01.ToString());
                Assert.Equal("No", PluginOnUi.Find<Label>(ui.Plugin, "labelClustered").Text);
                Assert.True(PluginOnUi.Find<Panel>(ui.Plugin, "panelVmInfo").Visible);
            });
        }

        [Fact]
        public void CreateVhdActionMakesTheDiskAndGivesItsPath()
        {
            PluginOnUi.Run(async ui =>
            {
                const string path = @"C:\Hyper-V\Virtual Hard Disks\new01.vhdx";
                ui.Answer = form =>
                {
                    PluginOnUi.Find<TextBox>(form, "textBoxPath").Text = path;
                    PluginOnUi.Click(form, "buttonOk");
                };

                var result = await ui.Plugin.ProcessActionAsync(PluginActionName.CreateVHD);

                Assert.Equal(path, result);
                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(ui.Setup.HostsFolder, "localhost.files", "C", "Hyper-V", "Virtual Hard Disks", "new01.vhdx")));
            });
        }

        /// <summary>
        /// The "CreateVM" action's wizard, page by page: a generation 2 VM with two processors,
        /// 2048 MB and a new 40 GB disk named after it; a disk file of that name already on the host
        /// is left alone and the new disk takes a free name.
        /// </summary>
        [Theory]
        [InlineData("app01", false)]
        [InlineData("web01", true)]
        public void CreateVmWizardMakesTheVmWithItsNewDisk(string name, bool diskNameInUse)
        {
            PluginOnUi.Run(async ui =>
            {
                var folder = Path.Combine(ui.Setup.HostsFolder, "localhost.files", "D", "Hyper-V", "Virtual Hard Disks");
                var taken = Path.Combine(folder, name + ".vhdx");
                if (diskNameInUse)
                {
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(taken, "in use");
                }
                ui.Answer = form =>
                {
                    PluginOnUi.Click(form, "btnNext");
                    PluginOnUi.Find<TextBox>(form, "textBoxVmName").Text = name;
                    PluginOnUi.Click(form, "btnNext");
                    PluginOnUi.Find<RadioButton>(form, "radioGeneration2").Checked = true;
                    PluginOnUi.Click(form, "btnNext");
                    PluginOnUi.Find<NumericUpDownExt>(form, "numericUpDownProcessor").Value = 2;
                    PluginOnUi.Click(form, "btnNext");
                    PluginOnUi.Find<NumericUpDownExt>(form, "numericUpDownStartupRam").Value = 2048;
                    PluginOnUi.Click(form, "btnNext");
                    PluginOnUi.Click(form, "btnNext");
                    PluginOnUi.Find<NumericUpDownExt>(form, "numericUpDownDiskSize").Value = 40;
                    PluginOnUi.Click(form, "btnNext");
                    PluginOnUi.Click(form, "btnNext");
                    PluginOnUi.Click(form, "btnFinish");
                };

                await ui.Plugin.ProcessActionAsync(PluginActionName.CreateVM);

                var vm = (await ui.Manager.GetAllVmListAsync(null, null, ui.Host, null)).Single(v => v.VmName == name && v.VmId != Web01);
                using (var settings = vm.GetSettings())
                {
                    var vmSettings = new VMSettings(settings);
                    Assert.Equal(VirtualSystemSubType.Generation2, vmSettings.Generation);
                    Assert.Equal(2UL, vmSettings.ProcessorSettings.NumberOfProccesors);
                    Assert.Equal(2048U, vmSettings.MemorySettings.MemoryAvailable);
                }
                var disk = await vm.GetVhdPathAsync(CancellationToken.None);
                Assert.StartsWith(@"D:\Hyper-V\Virtual Hard Disks\" + name, disk);
                Assert.True(File.Exists(Path.Combine(folder, disk.Substring(disk.LastIndexOf('\\') + 1))));
                if (diskNameInUse)
                {
                    Assert.NotEqual(@"D:\Hyper-V\Virtual Hard Disks\web01.vhdx", disk);
                    Assert.Equal("in use", File.ReadAllText(taken));
                }
            });
        }

        /// <summary>
        /// With no new disk the wizard skips Installation Options both ways: Previous on Summary
        /// goes back to the disk page.
        /// </summary>
        [Fact]
        public void CreateVmWizardStepsBackOverInstallOptionsWithoutANewDisk()
        {
            PluginOnUi.Run(async ui =>
            {
                string back = null;
                ui.Answer = form =>
                {
                    PluginOnUi.Find<RadioButton>(form, "radioAttachLater").Checked = true;
                    for (var i = 0; i < 7; i++) PluginOnUi.Click(form, "btnNext");
                    PluginOnUi.Click(form, "btnPrevious");
                    back = (string)PluginOnUi.Find<TabControl>(form, "wizardPages").SelectedTab.Tag;
                    PluginOnUi.Click(form, "btnCancel");
                };

                await ui.Plugin.ProcessActionAsync(PluginActionName.CreateVM);

                Assert.Equal("Disk", back);
            });
        }

        [Fact]
        public void RenameObjectActionGivesTheNameAndNotesEntered()
        {
            PluginOnUi.Run(async ui =>
            {
                ui.Answer = form =>
                {
                    PluginOnUi.Find<TextBox>(form, "textBoxName").Text = "web02";
                    PluginOnUi.Click(form, "buttonOk");
                };

                var result = await ui.Plugin.ProcessActionAsync(PluginActionName.RenameObject,
                    Tuple.Create("Rename virtual machine", "web01", "front end", (IWin32Window)null));

                Assert.Equal(Tuple.Create("web02", "front end"), result);
            });
        }

        /// <summary>
        /// An action that gives nothing back (unknown, or its dialog cancelled) answers null, which
        /// the Manager reads as "nothing done".
        /// </summary>
        [Fact]
        public void ActionsThatGiveNothingBackAnswerNull()
        {
            PluginOnUi.Run(async ui =>
            {
                ui.Answer = form => PluginOnUi.Click(form, "buttonCancel");

                Assert.Null(await ui.Plugin.ProcessActionAsync("NoSuchAction"));
                Assert.Null(await ui.Plugin.ProcessActionAsync(PluginActionName.CreateVHD));
            });
        }

        /// <summary>
        /// With the host added as this machine, selecting a VM has the host make the Manager's
        /// transfer disk in the Manager's data folder once; later selections find it there.
        /// </summary>
        [Fact]
        public void TransferDiskIsMadeOnceOnThisMachine()
        {
            PluginOnUi.Run(async ui =>
            {
                var disk = ProductInfo.GetTransferDiskPath(true);
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Db01);
                await PluginOnUi.WaitForAsync(() => File.Exists(disk));
                var made = File.GetLastWriteTimeUtc(disk);

                await ui.SelectVmAsync(Web01);
                await ui.SelectVmAsync(Db01);

                Assert.Equal(VirtualHardDiskFormat.Vhdx, (await ui.Manager.GetVhdInfoAsync(ui.Host, disk)).Format);
                Assert.Equal(made, File.GetLastWriteTimeUtc(disk));
                Assert.DoesNotContain(PluginOnUi.Logged.GetEvents(), e => e.RenderedMessage.Contains("TransferDisk"));
            }, "localhost");
        }

        /// <summary>
        /// The tests run as the code finds the licence (the free edition here): enabling
        /// replication is blocked with the licence message and opens no wizard.
        /// </summary>
        [Fact]
        public void EnableReplicationIsBlockedInTheFreeEdition()
        {
            PluginOnUi.Run(async ui =>
            {
                Assert.True(ui.Manager.LicenseHelper.IsFreeVersion);
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);
                ui.Answer = form => form.Close();

                ui.Field<ToolStripMenuItem>("enableReplicationToolStripMenuItem").PerformClick();

                await PluginOnUi.WaitForAsync(() => ui.Opened.Contains("MessageLinkForm"));
                Assert.DoesNotContain("SelectHost", ui.Opened);
                Assert.DoesNotContain("EnableReplication", ui.Opened);
            });
        }

        /// <summary>
        /// The manager's state event brings a change made elsewhere into the toolbar of the
        /// selected VM.
        /// </summary>
        [Fact]
        public void StateChangedElsewhereReachesTheToolbar()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Db01);
                var start = ui.Item("toolStripButtonStart");
                var turnOff = ui.Item("toolStripButtonTurnOff");
                await PluginOnUi.WaitForAsync(() => start.Available);

                await ui.Manager.StartVmAsync(ui.Host, Db01);
                ui.Manager.UpdateState(ui.Manager.GetVmInfo(ui.Host, Db01), WmiOperation.Modified);

                await PluginOnUi.WaitForAsync(() => turnOff.Available && !start.Available);
                await PluginOnUi.WaitForAsync(() => ui.TreeStates.Contains("db01:Running"));
            });
        }

        /// <summary>
        /// The Manager's idle call (on a thread of its own) reads the listed VMs' summaries again.
        /// </summary>
        [Fact]
        public void IdleCallRefreshesTheListedVms()
        {
            PluginOnUi.Run(async ui =>
            {
                await ui.SelectHostAsync();
                var row = ui.Rows.Single(v => v.VmId == Web01);
                var summary = row.Summary;

                await Task.Run(() => ((IPlugin)ui.Plugin).OnIdle());

                await PluginOnUi.WaitForAsync(() => row.Summary != null && !ReferenceEquals(row.Summary, summary));
            });
        }

        private static IPlugin Plugin(PluginOnUi ui) => ui.Plugin;

        /// <summary>
        /// Memory and heartbeat are shown for a running VM only: selecting an off VM after it hides
        /// them.
        /// </summary>
        [Fact]
        public void InfoPanelHidesTheMemoryAndHeartbeatOfAnOffVm()
        {
            PluginOnUi.Run(async ui =>
            {
                var memory = PluginOnUi.Find<Label>(ui.Plugin, "labelMem");
                var heartbeat = PluginOnUi.Find<Label>(ui.Plugin, "labelHeartbeat");
                await ui.SelectHostAsync();
                await ui.SelectVmAsync(Web01);
                await PluginOnUi.WaitForAsync(() => memory.Visible && heartbeat.Visible);

                await ui.SelectVmAsync(Db01);

                await PluginOnUi.WaitForAsync(() => !memory.Visible && !heartbeat.Visible);
            });
        }
    }

    /// <summary>
    /// Runs a test body on a UI thread of its own with the plug-in on a form, over the engine on a
    /// private copy of the stand-in host. A timer answers the dialogs that open meanwhile: message
    /// boxes are closed (their text kept in Messages), other forms go to the Answer callback.
    /// </summary>
    internal sealed class PluginOnUi : IManagerObjectView
    {
        private readonly ManagerOnStandIn _setup;
        private readonly Form _form;

        private PluginOnUi(ManagerOnStandIn setup, Form form)
        {
            _setup = setup;
            _form = form;
            // The Manager's way: the type ProductInfo names, from its assembly file beside the program.
            var info = ProductInfo.GetPluginsInfo().Single(p => p.Item1 == "LorreTro.HyperVManager.Plugin.dll");
            var folder = Path.GetDirectoryName(new Uri(typeof(EmptyPlugin).Assembly.CodeBase).LocalPath);
            Plugin = (HyperVManagerPlugin)Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(folder, info.Item1)).GetType(info.Item2, true));
            Plugin.Dock = DockStyle.Fill;
            form.Controls.Add(Plugin);
        }

        public HyperVManagerPlugin Plugin { get; }

        public IHyperVManager Manager => _setup.Manager;

        public Host Host => _setup.Host;

        public ManagerOnStandIn Setup => _setup;

        /// <summary>The texts of the message boxes shown by the plug-in or through the view.</summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary>The warnings and errors logged during the test.</summary>
        public static log4net.Appender.MemoryAppender Logged { get; private set; }

        /// <summary>The type names of the dialogs other than message boxes that opened, in order.</summary>
        public List<string> Opened { get; } = new List<string>();

        private readonly HashSet<Form> _answered = new HashSet<Form>();

        /// <summary>What the view's message boxes answer.</summary>
        public DialogResult ViewAnswer { get; set; } = DialogResult.Yes;

        /// <summary>Fills and closes a dialog the job opened; by default OK is clicked.</summary>
        public Action<Form> Answer { get; set; } = form => Click(form, "buttonOk");

        public static void Run(Func<PluginOnUi, Task> body, string hostName = "hvhost01")
        {
            Exception failure = null;
            var log = Logged = new log4net.Appender.MemoryAppender { Threshold = log4net.Core.Level.Warn };
            var repository = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
            repository.Root.AddAppender(log);
            repository.Configured = true;
            using (var setup = new ManagerOnStandIn(hostName))
            {
                var thread = new Thread(() =>
                {
                    // Mono's WindowsFormsSynchronizationContext posts to the thread that first
                    // used it in the process; this thread's context posts to its own form.
                    var autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
                    WindowsFormsSynchronizationContext.AutoInstall = false;
                    try
                    {
                    using (var form = new Form { Width = 1000, Height = 700, ShowInTaskbar = false })
                    {
                        form.CreateControl();
                        SynchronizationContext.SetSynchronizationContext(new FormContext(form));
                        Application.ThreadException += (s, e) => failure = failure ?? e.Exception;
                        var ui = new PluginOnUi(setup, form);
                        var timer = new System.Windows.Forms.Timer { Interval = 100 };
                        timer.Tick += (s, e) => ui.AnswerDialogs();
                        form.Load += async (s, e) =>
                        {
                            try
                            {
                                timer.Start();
                                await setup.Manager.CheckVmmsServiceStateAsync(setup.Host);
                                await Task.Run(() => ui.Plugin.Init(ui, setup.Manager, null));
                                await body(ui);
                            }
                            catch (Exception ex)
                            {
                                failure = failure == null ? ex : new AggregateException(failure, ex);
                            }
                            finally
                            {
                                timer.Stop();
                                form.Close();
                            }
                        };
                        Application.Run(form);
                    }
                    }
                    finally
                    {
                        WindowsFormsSynchronizationContext.AutoInstall = autoInstall;
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                if (!thread.Join(TimeSpan.FromMinutes(3)))
                    throw new Xunit.Sdk.XunitException("The UI thread did not end. Open: " +
                        string.Join("; ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)))) +
                        " Failure: " + failure + " Log: " + string.Join(Environment.NewLine, log.GetEvents().Select(e => e.RenderedMessage + " " + e.ExceptionObject)));
            }
            repository.Root.RemoveAppender(log);
            if (failure != null)
                throw new Xunit.Sdk.XunitException("The test failed on the UI thread: " + failure + Environment.NewLine +
                    string.Join(Environment.NewLine, log.GetEvents().Select(e => e.RenderedMessage + " " + e.ExceptionObject)));
        }

        private bool _answering;

        private sealed class FormContext : SynchronizationContext
        {
            private readonly Control _control;

            public FormContext(Control control)
            {
                _control = control;
            }

            public override void Post(SendOrPostCallback d, object state) => _control.BeginInvoke(d, state);

            public override void Send(SendOrPostCallback d, object state) => _control.Invoke(d, state);

            public override SynchronizationContext CreateCopy() => this;
        }

        private void AnswerDialogs()
        {
            if (_answering)
                return;
            _answering = true;
            try
            {
                foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != _form && f.Visible && (f.Modal || f.GetType().Name.Contains("MessageBox"))).ToList())
                {
                    if (dialog.GetType().Name.Contains("MessageBox"))
                    {
                        // Mono's message box draws its text itself: it is read from the form's fields.
                        Messages.Add(string.Join(" ", dialog.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                            .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(dialog))
                            .Concat(dialog.Controls.Cast<Control>().Select(c => c.Text))));
                        dialog.Close();
                    }
                    else if (_answered.Add(dialog))
                    {
                        Opened.Add(dialog.GetType().Name);
                        Answer(dialog);
                    }
                }
            }
            finally
            {
                _answering = false;
            }
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static void Click(Form form, string buttonName)
        {
            Find<Button>(form, buttonName).PerformClick();
        }

        public GridView Grid => (GridView)Find<GridControl>(Plugin, "gridControlVmList").MainView;

        public IReadOnlyList<VMInfo> Rows
        {
            get
            {
                var rows = new List<VMInfo>();
                for (var handle = 0; Grid.GetRow(handle) is VMInfo vm; handle++)
                    rows.Add(vm);
                return rows;
            }
        }

        public TreeView Checkpoints => Find<TreeView>(Plugin, "treeSnapshots");

        /// <summary>The toolbar and menu item of the plug-in by its designer name.</summary>
        public ToolStripItem Item(string name)
        {
            var strips = new[] { "toolStripVM", "toolStripSnap" }.Select(n => Find<ToolStrip>(Plugin, n)).ToList();
            foreach (var strip in strips)
                foreach (ToolStripItem item in strip.Items)
                {
                    if (item.Name == name)
                        return item;
                    if (item is ToolStripDropDownItem dropDown)
                        foreach (ToolStripItem child in dropDown.DropDownItems)
                            if (child.Name == name)
                                return child;
                }
            throw new InvalidOperationException("No item " + name);
        }

        /// <summary>The tree selects the host; the Manager tells the plug-in (on a pool thread).</summary>
        public async Task SelectHostAsync()
        {
            await Task.Run(() => Plugin.OnObjectChanged(true));
            await WaitForAsync(() => Rows.Count == 3);
        }

        /// <summary>Focuses the VM's row, as a click on it does.</summary>
        public async Task SelectVmAsync(Guid vmId)
        {
            var rows = Rows.ToList();
            Grid.FocusedRowHandle = rows.FindIndex(v => v.VmId == vmId);
            await WaitForAsync(() => Plugin.IsHandleCreated);
        }

        public VMInfo Vm(Guid vmId) => Manager.GetVmInfo(Host, vmId);

        /// <summary>Presses and releases the left button on the VM's row, as a user clicks it.</summary>
        public void ClickRow(Guid vmId)
        {
            var table = Find<GridControl>(Plugin, "gridControlVmList").Controls.OfType<DataGridView>().Single();
            var cell = table.GetCellDisplayRectangle(0, Rows.ToList().FindIndex(v => v.VmId == vmId), false);
            var press = new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
            foreach (var name in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(DataGridView).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(table, new object[] { press });
        }

        /// <summary>The VM as the stand-in host holds it; null when it has none.</summary>
        public static ManagementObject WmiVm(Guid vmId)
        {
            using (var searcher = new ManagementObjectSearcher(new ManagementScope(@"\\hvhost01\root\virtualization\v2"),
                new ObjectQuery("SELECT * FROM Msvm_ComputerSystem WHERE Name = '" + vmId.ToString().ToUpperInvariant() + "'")))
                return searcher.Get().OfType<ManagementObject>().SingleOrDefault();
        }

        /// <summary>The number of checkpoints of the VM; -1 while the host is changing them.</summary>
        public int CheckpointCount(Guid vmId)
        {
            try
            {
                return Manager.GetSnapshots(Host, vmId).Count(s => s.IsSnapshot);
            }
            catch (ManagementException)
            {
                return -1;
            }
        }

        /// <summary>Selects the checkpoint in the tree once the tree shows it.</summary>
        public async Task SelectCheckpointAsync(Guid id)
        {
            await WaitForAsync(() => FindNode(Checkpoints.Nodes, id) != null);
            Checkpoints.SelectedNode = FindNode(Checkpoints.Nodes, id);
        }

        /// <summary>The node of the checkpoint in the tree; null when the tree has none.</summary>
        public static TreeNode FindNode(TreeNodeCollection nodes, Guid id)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag is SnapshotNode snapshot && snapshot.IsSnapshot && snapshot.Id == id)
                    return node;
                var found = FindNode(node.Nodes, id);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>A control or menu item of the plug-in by its designer field.</summary>
        public T Field<T>(string name) => (T)typeof(HyperVManagerPlugin).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Plugin);

        public static async Task WaitForAsync(Func<bool> condition, Func<string> describe = null, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            var end = DateTime.UtcNow.AddSeconds(60);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("The condition of line " + line + " was not met. " + describe?.Invoke());
                await Task.Delay(50);
            }
        }

        #region IManagerObjectView

        private object Selected => (object)SelectedVm ?? Host;

        public object SelectedObject => Selected;

        public TreeNode SelectedNode => new TreeNode { Tag = Selected };

        public HostSelectionMode SelectionType => HostSelectionMode.STANDARD_HOST_LIST_VIEW;

        public bool InvokeRequired => _form.InvokeRequired;

        public bool InvokePossible => _form.IsHandleCreated && !_form.IsDisposed;

        public object Invoke(Delegate d) => _form.Invoke(d);

        public T GetSelected<T>() where T : class => Selected as T;

        public void UpdateSelectedHosts()
        {
        }

        public Task<object> ProcessActionAsync(string pluginName, string actionName, object context = null) =>
            Plugin.ProcessActionAsync(actionName, context);

        public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            Messages.Add(text);
            return ViewAnswer;
        }

        public void ControlSaveLayout(Control control, string prefixName)
        {
        }

        public void ControlRestoreLayout(Control control, string prefixName)
        {
        }

        public Host[] SelectedHosts => new[] { Host };

        public VMInfo SelectedVm { get; set; }

        public Task<IReadOnlyList<VMInfo>> GetSelectedVmInfoListAsync() => Manager.GetAllVmListAsync(null, null, Host, SelectedVm);

        public void UpdateVmList(VmListChangedEventArgs e)
        {
        }

        /// <summary>The states the plug-in gave the tree, as "name:state".</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> TreeStates { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public VMInfo UpdateVm(VMInfo vmInfo)
        {
            TreeStates.Enqueue(vmInfo.VmName + ":" + vmInfo.State);
            return vmInfo;
        }

        #endregion
    }
}
