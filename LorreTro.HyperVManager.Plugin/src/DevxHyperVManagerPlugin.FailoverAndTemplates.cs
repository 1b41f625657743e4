/*
 * Runs the plugin's failover, sysprep and template menu commands and reacts to focus changes in
 * the machine grid. The failover and sysprep commands each await one call on the selected machine
 * through ui.Task. Template creation first checks that every selected machine is stopped. It then
 * moves the selected machine to the connected host if needed and checks its configuration and disk
 * files. After asking for a target folder, it converts each virtual disk there, showing progress
 * in the status strip, and writes a creation description and a solution config. Grid focus changes
 * are posted to the UI thread and switch the host control between VM, offline VM and empty modes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Management;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Microsoft.FailoverClusters.VirtualMachineManagement;
using log4net;
using log4net.Core;
using LorreTro.Manager.Interfaces;
using IClusterBrowserNode = LorreTro.Manager.Interfaces.IClusterBrowserNode;
using VMCoreFeatures = LorreTro.Manager.Interfaces.VMCoreFeatures;
using Utils = LorreTro.Manager.Tools.Utils;
using LorreTro.Manager;
using LorreTro.Manager.Controls;
using LorreTro.Manager.Dialogs;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.Manager.Tools.Dialogs;
using LorreTro.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.WMI_2012;
using LorreTro.Virtualization.WMI.V2_2012;

using LorreTro.Clustering;
using LorreTro.HyperV;
using LorreTro.Manager.Configurator;
using LorreTro.Manager.EventsArgs;
using LorreTro.Tools.Evaluation;
using LorreTro.Virtualization.Diagnostics;
using LorreTro.WMI.Jobs;
using DialogResult = System.Windows.Forms.DialogResult;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class DevxHyperVManagerPlugin : EmptyPlugin
    {
        /// <summary>
        /// Each of these click handlers awaits ui.Task with a single call on the machine currently
        /// held in selVM, so the handler itself does no other work.
        /// </summary>
        private async void cancelPlannedFailoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ui.Task(() => selVM.CancelPlannedFailover());
        }

        private async void plannedFailoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ui.Task(() => selVM.ExecutePlannedFailover());
        }

        private async void testFailoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ui.Task(() => selVM.TestFailover());
        }

        private async void stopTestFailoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ui.Task(() => selVM.StopTestFailover());
        }

        private async void sysPrepOnlyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ui.Task(() => selVM.SysPrepOnly());
        }

        /// <summary>
        /// Builds a template from selVM by converting its disks into a user-chosen folder and
        /// recording how to recreate the machine. Every check that fails returns before any file is
        /// written.
        /// </summary>
        private async void makeTemplateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var vm in VMList.SelectedVms)
            {
                // Every machine that is not stopped, running ones included, is listed as a
                // blocker.
                if (!vm.IsStopped)
                    sb.Append(vm.HostName).Append(". ").Append(vm.VmName).Append("  State: ").AppendFormat("{0}", vm.State).AppendLine();
            }
            // A non-empty builder means at least one selected machine blocks the template, and the
            // message lists one line per machine in the form "host. name  State: value".
            if (sb.Length > 0)
            {
                MessageBox.Show(GUI.MessageBox_Window,
                    @"For creating a template, all Virtual Machines must be in stopped state: 
" + sb);
                return;
            }

            VirtualMachine srcVm = selVM;
            // When the machine lives on another cluster node, it is migrated to the host this
            // plugin is connected to. This happens before the file checks below, so the move stays
            // in effect even if a later check returns.
            if (srcVm.HostName != vs.ConnectionParams.HostName)
                srcVm.Cluster.MigrateNode(srcVm, vs.ConnectionParams.HostName);

            string srcVmName = srcVm.VmName;

            /* Check for missing VM configuration files before use! */
            if (selVM.HasBrokenConfigurationFiles())
            {
                MessageBox.Show(GUI.MessageBox_Window, srcVm.VmName + "\r\n" + GUI.VmMessage_VirtualMachineConfigurationFilesAreCorruptedOrMissing, GUI.Capt_ConfigureVirtualMachine, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The disk list drives the conversion, while the drive letters are only consumed in
            // the multi-disk branch to place each disk on a controller slot.
            var (hardDisks, driveLetters) = srcVm.GetHardDrives();
            bool isMultiDisk = hardDisks.Count > 1;

            var hasBrokenDisksText = $"\"{srcVmName}\"\r\n" + GUI.VmMessage_virtualDisksAreCorruptedOrMissing + @"

";
            // A machine with no disks has nothing to convert, so it gets the broken-disk text as a
            // warning and the command stops.
            if (hardDisks.Count == 0)
            {
                MessageBox.Show(GUI.MessageBox_Window, hasBrokenDisksText, GUI.Capt_ConfigureVirtualMachine, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            /* Check for missing VM virtual disk file before use! */
            if (hardDisks.HasBrokenDisks())
            {
                // Only an explicit Yes continues past broken disks; No, or closing the box,
                // returns. The default button is the second one, so pressing Enter declines.
                switch (MessageBox.Show(GUI.MessageBox_Window, hasBrokenDisksText + $@"
{GUI.VmMessage_VMConvertationToImageQuestion0} ""{srcVmName}"" {GUI.VmMessage_VMConvertationToImageQuestion1}

{GUI.VmMessage_VMConvertationToImageQuestion2}", srcVmName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                {
                    case DialogResult.Yes:
                        break;

                    default:
                        return;
                }
            }

            var templatePath = PromptTemplatePath();

            if (templatePath == null) // user cancel
                return;

            try
            {
                // CreateDirectory also creates missing parent folders and succeeds if the folder
                // already exists; any failure is shown and logged before anything is converted.
                Directory.CreateDirectory(templatePath.Directory);
            }
            catch (Exception ex)
            {
                MessageBox.Show(GUI.MessageBox_Window, ex.Message, GUI.MessageBox_ErrorCaption);
                Log.Error(ex.ToString());
                return;
            }

            // The status strip stays visible for the whole conversion and is hidden again after
            // both success and a caught failure.
            statusStrip1.Visible = true;
            var loader = new StatusStripLoader(pbLoading, lblStatus);

            var devPath = new SameDevPathMap(typeof(DevxHyperVManagerPlugin));

            try
            {
                // With a single disk, it is copied under its own file name, so D:\VMs\web.vhdx
                // becomes FullPath\web.vhdx.
                if (hardDisks.Count == 1)
                {
                    string srcVhdPath = hardDisks[0].Path;
                    FileInfo fiVhdSrc = new FileInfo(srcVhdPath);
                    string destVhdPath = Path.Combine(templatePath.FullPath, fiVhdSrc.Name);

                    await loader.ExecuteAsync(GUI.Tooltip_Converting, () => Converter.ConvertVhd(devPath, hardDisks[0].Path, destVhdPath));

                    // GetTempFileName creates an empty temporary file, which the description lines
                    // then overwrite; the solution config is written separately into the template
                    // folder.
                    var configFilePath = Path.GetTempFileName();

                    await loader.ExecuteAsync(GUI.Tooltip_Converting,
                        () =>
                        {
                            StringContent stringContent = new StringContent();
                            WmiDataConverter.FormatLines.VmCreateInfo(srcVmName, srcVhdPath, destVhdPath).ToStrings(stringContent);
                            stringContent.SaveToFile(configFilePath);

                            using (var slnConfig = new SolutionConfig(templatePath.FullPath, templatePath.Alias + ".c9exp", true))
                            {
                                // The VMCreate entry is keyed with the auto-id marker and points
                                // at the machine name plus the auto-extension marker, tying the
                                // config to the description.
                                slnConfig.Root.Add(new StrItem("VMCreate", "VMCreate" + LorreTro.Manager.Configurator.SolutionConfig.AutoIdMarker, srcVmName + LorreTro.Manager.Configurator.SolutionConfig.AutoExtMarker));
                                slnConfig.Save();
                            }
                        });
                }
                else
                {
                    // The first disk in the list is treated as the system disk and is remembered
                    // for the description written after the loop.
                    string srcVhdPath = hardDisks[0].Path;
                    FileInfo fiVhdSrc = new FileInfo(srcVhdPath);

                    int scsiVhdIndex = 0;
                    int targetConversionIndex = 0;
                    int targetConversionCount = hardDisks.Count;

                    var vhdMapList = new List<DrivePropertiesVhdMap>();
                    // Each disk gets an equal share of the bar: with 4 disks the share is 25, so
                    // the third disk runs from 50 to 75.
                    double totalProgress = 100d / targetConversionCount;
                    double currentProgress = 0d;

                    foreach (var hardDisk in hardDisks)
                    {
                        string driveLetter = "";

                        // Disks beyond the known drive letters get a letter derived from their
                        // controller position: the IDE helper is used for generation 1 machines
                        // and the SCSI helper otherwise. Earlier disks reuse the letter at the
                        // same index.
                        if (driveLetters.Count != hardDisks.Count && targetConversionIndex >= driveLetters.Count)
                        {
                            // add new drive letter
                            scsiVhdIndex++;
                            driveLetter = srcVm.IsGeneration1
                                ? VMCoreFeatures.GetDriveLetter_IDE_LUN(hardDisk)
                                : VMCoreFeatures.GetDriveLetter_SCSI_LUN(hardDisk);
                        }
                        else
                        {
                            // take existing drive letter
                            driveLetter = driveLetters[targetConversionIndex];
                        }

                        string srcVhdPathTarget = hardDisk.Path;
                        FileInfo fiVhdSrcTarget = new FileInfo(srcVhdPathTarget);
                        string destVhdPath = Path.Combine(templatePath.FullPath, fiVhdSrcTarget.Name);

                        // The start offset is captured before the conversion, so currentProgress
                        // advances by exactly one share per disk.
                        double progress = currentProgress;
                        foreach (var loader_r in loader.WithTotalProgress(totalProgress, currentProgress))
                        {
                            // The conversion runs through each loader that WithTotalProgress
                            // yields for this disk's share and starting offset.
                            await loader_r.ExecuteAsync(GUI.Tooltip_Converting + " " + fiVhdSrcTarget.Name, () => Converter.ConvertVhd(devPath, hardDisk.Path, destVhdPath));
                        }
                        currentProgress = progress + totalProgress;


                        // Index and LUN are both decoded from the drive letter with the IDE
                        // helpers, whichever generation supplied the letter.
                        var driveIndex = VMCoreFeatures.GetDriveLetterIndex_IDE_LUN(driveLetter);
                        var driveLunIndex = VMCoreFeatures.GetLun_IDE(driveLetter);

                        // Example: for disks [system, data1, data2], the map ends as data1, data2,
                        // system. The entries use the $(Destination) placeholder plus each file
                        // name instead of the real template folder.
                        if (hardDisk != hardDisks[0])
                        {
                            // не добавлять первый диск (системный) 
                            vhdMapList.Add(new DrivePropertiesVhdMap(driveIndex, driveLunIndex,
                                Path.Combine(@"$(Destination)", fiVhdSrcTarget.Name)));

                            // In this branch there are at least two disks, so the last iteration
                            // never handles the first disk, and the system entry is always
                            // appended exactly once.
                            if (targetConversionCount == targetConversionIndex + 1)
                            {
                                //добавить системный диск в конец списка
                                vhdMapList.Add(new DrivePropertiesVhdMap(VMCoreFeatures.GetDriveLetterIndex_IDE_LUN(driveLetters[0]),
                                    VMCoreFeatures.GetLun_IDE(driveLetters[0]), Path.Combine(@"$(Destination)", fiVhdSrc.Name)));
                            }
                        }

                        targetConversionIndex++;
                    }



                    var configFilePath = Path.GetTempFileName();



                    await loader.ExecuteAsync(GUI.Tooltip_Converting,
                        () =>
                        {
                            StringContent stringContent = new StringContent();
                            // The description carries the system disk's source and destination
                            // paths directly and the other disks through the map built above.
                            WmiDataConverter.FormatLines.VmCreateInfo(srcVmName, srcVhdPath, Path.Combine(templatePath.FullPath, fiVhdSrc.Name), vhdMapList).ToStrings(stringContent);
                            stringContent.SaveToFile(configFilePath);

                            using (var slnConfig = new SolutionConfig(templatePath.FullPath, templatePath.Alias + ".c9exp", true))
                            {
                                slnConfig.Root.Add(new StrItem("VMCreate", "VMCreate" + LorreTro.Manager.Configurator.SolutionConfig.AutoIdMarker, srcVmName + LorreTro.Manager.Configurator.SolutionConfig.AutoExtMarker));
                                slnConfig.Save();
                            }
                        });

                }
            }
            catch (Exception ex)
            {
                // A cancelled loader shows the cancel message with the exception text and logs at
                // Info level; any other failure is shown and logged as an error.
                if (loader.Canceled)
                {
                    MessageBox.Show(GUI.MessageBox_Window, GUI.MessageBox_OperationCanceled + "\r\n\r\n" + ex.Message, GUI.MessageBox_ErrorCaption);
                    Log.Info(GUI.MessageBox_OperationCanceled + "\r\n" + ex.ToString());
                }
                else
                {
                    MessageBox.Show(GUI.MessageBox_Window, ex.Message, GUI.MessageBox_ErrorCaption);
                    Log.Error(ex.ToString());
                }
            }

            this.statusStrip1.Visible = false;

            devPath.Dispose();
        }

        /// <summary>
        /// Defers the reaction to the new focused row onto the control's message queue.
        /// </summary>
        private void gridViewVmList_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {

            // BeginInvoke requires a window handle, so focus changes raised before the handle
            // exists are ignored.
            if (!IsHandleCreated)
                return;

            MethodInvoker mi = null;

            if (mi == null) mi = () =>
            {
                VMInfo vmInfo = (VMInfo)gridViewVmList.GetFocusedRow();

                // Only a single selected data row sets the mode from the row's offline flag; the
                // branches below may still override it.
                if (e.FocusedRowHandle >= 0 && gridViewVmList.SelectedRowsCount == 1)
                {
                    if (vmInfo.IsOffline)
                    ctrlVMHost1.HostVMType = HostVMType.OfflineVM;

                    else ctrlVMHost1.HostVMType = HostVMType.VM;
                }

                // The auto-filter row and an invalid handle both clear the host view and refresh
                // the info panel.
                if (e.FocusedRowHandle == GridControl.AutoFilterRowHandle)
                {
                    ctrlVMHost1.HostVMType = HostVMType.None;
                    UpdateVMInfo();
                }
                else if (e.FocusedRowHandle == GridControl.InvalidRowHandle)
                {
                    ctrlVMHost1.HostVMType = HostVMType.None;
                    UpdateVMInfo();
                }
                else
                {
                    // Other negative handles, such as group rows, skip the refresh here and only
                    // react to the selVHD check.
                    if (e.FocusedRowHandle >= 0)
                        UpdateVMInfo();

                    if (selVHD is IVirtualHardDisk)
                    {
                        ctrlVMHost1.HostVMType = HostVMType.VM;
                        ctrlVMHost1.ReloadVMData();
                    }
                }
            };

            // The posted delegate runs after this handler returns and reads e and the grid state
            // at that later point.
            BeginInvoke(mi);
        }

    }
}
