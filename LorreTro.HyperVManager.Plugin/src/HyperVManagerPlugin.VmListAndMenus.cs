/*
 * Keeps the virtual-machine grid, its toolbar, its context menu and its side panels in step with
 * the machines the user has picked. A refresh fetches the machine list, stores it in _vmInfoList
 * under _syncVmInfoList, and can query statuses. It then rebinds and refreshes the grid on the UI
 * thread through _uiFactory. Selection changes rebuild the shared _vmCommandState from one machine
 * or from flags combined over several. UpdateToolbar and UpdateMenu then turn that state into what
 * is visible or enabled. Grid events map right-clicks, keys, double-clicks and per-cell text onto
 * the same commands.
 */
namespace LorreTro.HyperVManager.Plugin
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;
    using Helpers;
    using Manager.Interfaces;
    using Manager.Plugins;
    using Manager.Tools;
    using UI;

    using Virtualization.Exceptions;

    public partial class HyperVManagerPlugin : EmptyPlugin
    {
        /// <summary>
        /// Replaces _vmInfoList and then redraws it. The swap happens under _syncVmInfoList so the
        /// de-duplication in UpdateVmListStateAsync never enumerates a list that is half replaced.
        /// </summary>
        private async Task UpdateVmListAsync(bool updateState, CancellationToken ct)
        {
            try
            {
                var vmList = await GetSelectedVmInfoListAsync().WithCancellation(ct);
                lock (_syncVmInfoList)
                {
                    _vmInfoList = vmList.ToList();
                }
                await UpdateVmList(true, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A cancelled refresh ends quietly with nothing logged. COM errors and vanished
                // machines are logged only as warnings, and anything else is logged as an error.
                if (ex is OperationCanceledException)
                {
                    return;
                }

                if (!(ex is COMException || ex is VmNotFoundException))
                {
                    Log.Error("UpdateVmList failed: ", ex);
                }
                else
                {
                    Log.WarnFormat("UpdateVmList warning: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Updates states first, then rebinds the grid on the UI thread. When exactly one machine
        /// is selected and its host is up, this also redraws the transfer-disk items, the toolbar
        /// and the snapshot tree.
        /// </summary>
        private async Task UpdateVmList(bool updateState, CancellationToken ct)
        {
            try
            {
                // Cancellation is checked before and after the state query, so a refresh that is
                // superseded while waiting on the hosts never touches the grid.
                ct.ThrowIfCancellationRequested();
                await UpdateVmListStateAsync(_vmInfoList, updateState, ct);
                ct.ThrowIfCancellationRequested();
                await _uiFactory.StartNew(async () =>
                {
                    using (new TimeMeter("Updated info table"))
                    {
                        // Rebinding to the same _vmInfoList object lets the grid pick up the
                        // status fields that UpdateVmListStateAsync just wrote into its items.
                        gridControlVmList.DataSource = _vmInfoList;
                    }
                    var allVms = GetSelectedVmInfos();
                    // With no selection or with several selected machines there is no single
                    // snapshot tree or transfer disk to show, so the update stops after the
                    // rebind.
                    if (allVms == null || 1 != allVms.Count)
                    {
                        return;
                    }

                    var vmInfo = allVms.Single();
                    if (!vmInfo.Host.IsUp())
                    {
                        return;
                    }

                    UpdateTransferDiskMenuItems(_vmCommandState, vmInfo);
                    UpdateToolbar();
                    await UpdateSnapshotTreeAsync(vmInfo, false).ConfigureAwait(false);
                }, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // This mirrors the classification in UpdateVmListAsync: COM failures and machines
                // that no longer exist are expected while hosts change, so they are warnings
                // rather than errors.
                if (ex is COMException || ex is VmNotFoundException)
                {
                    Log.WarnFormat("UpdateVmList warning: {0}", ex.Message);
                }
                else
                {
                    Log.Error("UpdateVmList failed: ", ex);
                }
            }
        }

        /// <summary>
        /// Queries each machine once, refreshes the grid and the info panel, and then asks the
        /// running guests for their intrinsic items, grouped by host.
        /// </summary>
        private async Task UpdateVmListStateAsync(IReadOnlyList<VMInfo> vmList, bool updateStatuses, CancellationToken ct)
        {
            try
            {
                VMInfo[] vms;
                lock (_syncVmInfoList)
                {
                    // Entries are grouped by the pair (VmId, Host.Id) and only the first of each
                    // group is kept, because ToDictionary below throws on a duplicate key. For
                    // example, a machine listed twice for the same host yields one entry, while
                    // the same VmId on two hosts yields two entries.
                    vms = vmList
                        .GroupBy(v => new Tuple<Guid, Guid>(v.VmId, v.Host.Id))
                        .Select(i => i.First()).ToArray();
                }
                if (updateStatuses)
                {
                    // When updateStatuses is false, the objects keep the statuses they already
                    // hold and only the UI is refreshed.
                    await HyperVManager.GetVmStatusesAsync(vms, ct).ConfigureAwait(false);
                }
                var statusInfo = vms.ToDictionary(s => new Tuple<Guid, Guid>(s.VmId, s.Host.Id));
                await UpdateVmListStateUiAsync(statusInfo, ct).ConfigureAwait(false);
                await UpdateInfoPanelAsync(GetSelectedVmInfos(), ct).ConfigureAwait(false);
                // The guests of the running VMs tell their names and addresses (the grid's columns).
                if (updateStatuses)
                    foreach (var running in vms.Where(v => v.IsRunning).GroupBy(v => v.Host))
                        await HyperVManager.UpdateGuestIntrinsicItems(running.Key, running.ToArray()).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error("UpdateVmListStateAsync failed", ex);
            }
        }

        /// <summary>
        /// Loads a 160 by 120 console thumbnail on a worker thread and shows it. A null machine, a
        /// cancelled load, a vanished machine or missing data all leave the picture cleared.
        /// </summary>
        private async Task UpdateThumbnailAsync(VMInfo vmInfo, CancellationToken ct)
        {
            if (vmInfo == null)
            {
                UpdateVmImage(null);
                return;
            }

            try
            {
                var image = await Task.Run(() =>
                {
                    try
                    {
                        {
                            // The asynchronous host call is waited on synchronously with
                            // GetResult. It runs inside Task.Run, so the UI thread is never
                            // blocked.
                            byte[] data = HyperVManager.GetVirtualSystemThumbnailImageAsync(vmInfo.Host, vmInfo.VmId, 160, 120).GetResult();
                            if (data == null)
                            {
                                return null;
                            }
                            // Cancellation is checked only after the host has answered, so a stale
                            // selection throws away the data before any bitmap is built.
                            ct.ThrowIfCancellationRequested();
                            var bmp = new Bitmap(160, 120, PixelFormat.Format32bppRgb);
                            var rect = new Rectangle(0, 0, 160, 120);
                            var bmpData = bmp.LockBits(rect, ImageLockMode.WriteOnly, bmp.PixelFormat);
                            // 160 * 120 RGB565 pixels of 2 bytes each (38400 bytes), each widened
                            // to one 32bpp pixel as the guest console does (Mono's GDI+ cannot
                            // lock or draw RGB565 bitmaps). A shorter array throws, which the outer
                            // handler turns into a cleared image.
                            var pixels = new int[160 * 120];
                            for (var i = 0; i < pixels.Length; i++)
                            {
                                // Each pixel is little-endian: the low byte comes first. Each 5-
                                // or 6-bit channel is scaled to 0 to 255. For example, bytes 0x00
                                // and 0xF8 give 0xF800, whose red field is 31, so 31*255/31 = 255.
                                // The pixel becomes 0xFF0000, with green and blue at 0.
                                var pixel = data[2 * i] | data[2 * i + 1] << 8;
                                pixels[i] = (pixel >> 11 & 0x1F) * 255 / 31 << 16 | (pixel >> 5 & 0x3F) * 255 / 63 << 8 | (pixel & 0x1F) * 255 / 31;
                            }
                            // All 19200 ints are copied in one block. This assumes the locked
                            // stride is exactly 160 * 4 bytes, which holds for this 32bpp width.
                            Marshal.Copy(pixels, 0, bmpData.Scan0, pixels.Length);
                            bmp.UnlockBits(bmpData);
                            return bmp;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        return null;
                    }
                    catch (VmNotFoundException)
                    {
                        return null;
                    }
                }, ct);
                UpdateVmImage(image);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure, such as a data array shorter than 38400 bytes, clears the
                // image and is logged only at debug level.
                UpdateVmImage(null);
                Log.DebugFormat("UpdateThumbnail error: '{0}'", ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the grid rows and the command state on the UI thread. An empty or null status
        /// map leaves the grid untouched.
        /// </summary>
        private async Task UpdateVmListStateUiAsync(IDictionary<Tuple<Guid, Guid>, VMInfo> statusInfo, CancellationToken ct)
        {
            await _uiFactory.StartNew(() =>
            {
                using (new TimeMeter("Updating VM list UI"))
                {
                    if (statusInfo == null || !statusInfo.Any())
                    {
                        return;
                    }
                    gridViewVmList.RefreshData();
                    UpdateToolbarAndMenuVm();
                }
            }, ct).ConfigureAwait(false);
        }

      /// <summary>
      /// Empties the grid, the snapshot tree and the info panel, and resets the commands. It blocks
      /// the caller until the UI thread has finished this work, and it logs any failure instead of
      /// throwing.
      /// </summary>
      private void ClearView()
      {
         try
         {
            _uiFactory.StartNew(() =>
            {
               using (new WaitCursor())
               {
                  gridControlVmList.DataSource = new List<VMInfo>();
                  treeSnapshots.Nodes.Clear();
                  // Inside the UI task the info-panel update is also waited on, so the panel is
                  // blank before the command state is recomputed.
                  UpdateInfoPanelAsync(null, CancellationToken.None).WaitFinished();
                  UpdateToolbarAndMenuVm();
               }
            }).WaitFinished();
         }
         catch (Exception e)
         {
            Log.Error(e);
         }
      }

      /// <summary>
      /// Maps _vmCommandState onto the toolbar. Most buttons are hidden rather than disabled, while
      /// the RDP item stays visible and is only enabled or disabled.
      /// </summary>
      private void UpdateToolbar()
      {
         toolStripDropDownButtonConnect.Visible = _vmCommandState.IsAvailable(VmAction.Connect);
         toolStripMenuItemConnectViaRdp.Enabled = _vmCommandState.IsAvailable(VmAction.ConnectViaRdp);

         toolStripButtonMountTransferDisk.Visible =
            _vmCommandState.IsAvailable(VmAction.MountTransferDisk) &&
            !_vmCommandState.IsAvailable(VmAction.UnmountTransferDisk);
         toolStripButtonUnmountTransferDisk.Visible =
            _vmCommandState.IsAvailable(VmAction.MountTransferDisk) && _vmCommandState.IsAvailable(VmAction.UnmountTransferDisk);

         toolStripButtonMove.Visible = _vmCommandState.IsAvailable(VmAction.Move);
         toolStripButtonMoveStorage.Visible = _vmCommandState.IsAvailable(VmAction.MoveVmStorage);

         toolStripButtonExport.Visible = _vmCommandState.IsAvailable(VmAction.Export);
         toolStripButtonClone.Visible = _vmCommandState.IsAvailable(VmAction.Clone);
         toolStripButtonMoveWizard.Visible = _vmCommandState.IsAvailable(VmAction.MoveWizard);
         toolStripButtonEditVM.Visible = _vmCommandState.IsAvailable(VmAction.Edit);

         toolStripButtonStart.Visible = _vmCommandState.IsAvailable(VmAction.Start);
         toolStripButtonTurnOff.Visible = _vmCommandState.IsAvailable(VmAction.TurnOff);
         toolStripButtonShutdown.Visible = _vmCommandState.IsAvailable(VmAction.Shutdown);
         toolStripButtonSave.Visible = _vmCommandState.IsAvailable(VmAction.Save);
         toolStripButtonPause.Visible = _vmCommandState.IsAvailable(VmAction.Pause);
         toolStripButtonReset.Visible = _vmCommandState.IsAvailable(VmAction.Reset);
         toolStripButtonResume.Visible = _vmCommandState.IsAvailable(VmAction.Resume);
         toolStripButtonSnapshot.Visible = _vmCommandState.IsAvailable(VmAction.Checkpoint);
         toolStripButtonRevert.Visible = _vmCommandState.IsAvailable(VmAction.Revert);
         toolStripButtonRenameVM.Visible = _vmCommandState.IsAvailable(VmAction.Rename);
         toolStripButtonDeleteVM.Visible = _vmCommandState.IsAvailable(VmAction.Delete);
         toolStripButtonDeleteSavedState.Visible = _vmCommandState.IsAvailable(VmAction.DeleteSavedState);


         // These two assignments decide the final transfer-disk buttons. Without mount
         // availability both are hidden. Otherwise exactly one of them shows: unmount when unmount
         // is available, mount when it is not.
         if (!_vmCommandState.IsAvailable(VmAction.MountTransferDisk))
            toolStripButtonMountTransferDisk.Visible =
            toolStripButtonUnmountTransferDisk.Visible = false;
         else
         {
            toolStripButtonMountTransferDisk.Visible =
               !_vmCommandState.IsAvailable(VmAction.UnmountTransferDisk);
            toolStripButtonUnmountTransferDisk.Visible = _vmCommandState.IsAvailable(VmAction.UnmountTransferDisk);
         }

         toolStripButtonIntegrationsServices.Visible = _vmCommandState.IsAvailable(VmAction.IntegrationServices);
      }

      /// <summary>
      /// Applies the same command state to the context menu. Each separator is shown only when
      /// Connect is available and at least one item of its group is shown.
      /// </summary>
      private void UpdateMenu(VmCommandState vmCommandState)
      {
         connectToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Connect);
         connectViaRDPToolStripMenuItem.Enabled = vmCommandState.IsAvailable(VmAction.ConnectViaRdp);
         editVMToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Edit);

         // Move
         exportToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Export);
         cloneToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Clone);
         enableReplicationToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.EnableReplication);
         // Replication submenu
         replicationToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.ReplicationStats) || vmCommandState.IsAvailable(VmAction.RemoveReplication);
         viewReplicationHealthToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.ReplicationStats);
         removeReplicationToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.RemoveReplication);
         // end Replication submenu
         moveVMToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Move);
         moveVMStorageToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.MoveVmStorage);
         moveWizardToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.MoveWizard);

         // Resource
         addVMToClusterToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.AddVmToCluster);
         removeVMFromClusterToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.RemoveVmFromCluster);
         updateVMToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.UpdateVm);

         setIPAddressToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.SetIpAddress);

         // Mount and unmount work as a pair: mount shows only while unmount is unavailable, and
         // unmount needs both flags.
         mountTransferDiskToolStripMenuItem.Visible =
            vmCommandState.IsAvailable(VmAction.MountTransferDisk) &&
            !vmCommandState.IsAvailable(VmAction.UnmountTransferDisk);
         unMountTransferDiskToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.MountTransferDisk) &&
                                                        vmCommandState.IsAvailable(VmAction.UnmountTransferDisk);


         startToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Start);
         turnOffToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.TurnOff);
         shutdownToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Shutdown);
         saveToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Save);
         pauseToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Pause);
         resetToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Reset);
         resumeToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Resume);

         snapshotToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Checkpoint);
         revertToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Revert);
         renameVMToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Rename);
         deleteVMToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.Delete);
         deleteSavedStateToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.DeleteSavedState);

         insertIntegrationServicesDiskToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.IntegrationServices);
         sysPrepToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.SysPrep);
         // Make-template shares the SysPrep flag, so it always shows and hides together with the
         // SysPrep item.
         makeTemplateToolStripMenuItem.Visible = vmCommandState.IsAvailable(VmAction.SysPrep);

         // separators

         bool isConnected = vmCommandState.IsAvailable(VmAction.Connect);
         // The separator state is computed from the same flags as the items it divides, so a group
         // that is fully hidden leaves no stray divider.
         bool showReplicationStrip = isConnected && (vmCommandState.IsAvailable(VmAction.ReplicationStats) || vmCommandState.IsAvailable(VmAction.RemoveReplication));
         replicationToolStripSeparator.Visible = showReplicationStrip;

         bool showMoveStrip = isConnected && (vmCommandState.IsAvailable(VmAction.Export) ||
            vmCommandState.IsAvailable(VmAction.Clone) ||
            vmCommandState.IsAvailable(VmAction.EnableReplication) ||
            vmCommandState.IsAvailable(VmAction.MoveWizard) ||
            vmCommandState.IsAvailable(VmAction.Move) ||
            vmCommandState.IsAvailable(VmAction.MoveVmStorage) ||
            vmCommandState.IsAvailable(VmAction.AddVmToCluster) ||
            vmCommandState.IsAvailable(VmAction.RemoveVmFromCluster) ||
            vmCommandState.IsAvailable(VmAction.UpdateVm) ||
            vmCommandState.IsAvailable(VmAction.SetIpAddress));
         moveToolStripSeparator.Visible = showMoveStrip;


         bool showMountStrip = isConnected && vmCommandState.IsAvailable(VmAction.MountTransferDisk);
         mountToolStripSeparator.Visible = showMountStrip;

         bool showInsertStrip = isConnected && vmCommandState.IsAvailable(VmAction.IntegrationServices);
         insertToolStripSeparator.Visible = showInsertStrip;

         sysPrepToolStripSeparator.Visible = vmCommandState.IsAvailable(VmAction.SysPrep);
      }
      /// <summary>
      /// Builds the command state for one machine, then adds the transfer-disk flags, which depend
      /// on the host's disk lock and not on the machine's state.
      /// </summary>
      private void UpdateMenuState(VmCommandState menuState, VMInfo vmInfo)
      {
         menuState.UpdateVmCommandState(vmInfo, HyperVManager.LocalOperatingSystem.IsFullGui);

         UpdateTransferDiskMenuItems(menuState, vmInfo);
      }
      /// <summary>
      /// Recomputes _vmCommandState from the current selection and redraws the toolbar. It always
      /// starts from a reset, so flags from an earlier selection cannot leak into this one.
      /// </summary>
      private void UpdateToolbarAndMenuVm()
      {
         _vmCommandState.Reset();

         IReadOnlyList<VMInfo> selectedVMs = GetSelectedVmInfos();
         if (null == selectedVMs || !selectedVMs.Any())
         {
            // With nothing selected the state stays reset, so UpdateToolbar hides every command
            // that depends on an availability flag.
            toolStripLabelVM.Text = "VM";
            UpdateToolbar();
            return;
         }

         bool isSingleVmSelected = selectedVMs.Count == 1;
         toolStripLabelVM.Text = isSingleVmSelected ? selectedVMs.First().VmName : "Multiple VM";

         if (isSingleVmSelected)
         {
            // Single VM is selected

            VMInfo vmInfo = selectedVMs.Single();

            UpdateMenuState(_vmCommandState, vmInfo);

            UpdateToolbar();

            return;
         }


         // Multiple VMs are selected

         bool anyPaused = false;
         bool anySaved = false;
         bool anyRunning = false;
         bool anyStopped = false;

         bool pendingState = false;
         bool anyClusterMoveEnabled = false;

         // The reference cluster is the first selected machine's host cluster. If that is null,
         // Move stays off for the whole selection.
         Cluster firstVmCluster = selectedVMs.Select(vm => vm.Host.Cluster).FirstOrDefault();
         // Only clustered machines whose host has a cluster are compared. Non-clustered machines
         // in the selection do not block Move.
         bool allClusteredOnTheSameClusters = null != firstVmCluster && selectedVMs.Where(vm => vm.IsClustered && null != vm.Host.Cluster).All(vm => vm.Host.Cluster == firstVmCluster);

         bool allUnknown = true;
         bool allDegraded = true;

         // selectedVMs.Length == 0 handled above

         VMInfo info;
         foreach (VMInfo vm in selectedVMs)
         {
            info = vm;

            // allUnknown and allDegraded are folded over every selected machine, including those
            // that are in service.
            allUnknown &= info.IsUnknown;
            allDegraded &= info.IsDegraded;

            if (info.IsClustered && null != info.Host.Cluster)
            {
               allClusteredOnTheSameClusters &= info.Host.Cluster == firstVmCluster;
            }

            // Machines that are in service add nothing to the state flags or to
            // anyClusterMoveEnabled.
            if (info.IsInService)
            {
               continue;
            }

            // A degraded machine counts as pending and never as paused, saved, running or stopped.
            // For example, selecting one degraded machine and one running machine sets anyRunning
            // and pendingState.
            bool applyPendingState = info.IsDegraded;

            anyPaused |= !applyPendingState && info.IsPaused;
            anySaved |= !applyPendingState && info.IsSaved;
            anyRunning |= !applyPendingState && info.IsRunning;
            anyStopped |= !applyPendingState && info.IsStopped;

            pendingState |= applyPendingState;
            anyClusterMoveEnabled |= info.IsClusterMoveEnabled;
         }

         // If every selected machine is unknown, no action is added, so the toolbar hides
         // everything.
         if (!allUnknown)
         {
            if (!isSingleVmSelected)
               _vmCommandState.AddVmAction(VmAction.Connect, true);

            // Each action becomes available if at least one machine in the selection supports it.
            // For example, one running and one stopped machine, neither degraded, enable Start,
            // Shutdown, Pause, Save and TurnOff together.
            _vmCommandState.AddVmAction(
               VmAction.Save,
               !allDegraded && (anyPaused || anyRunning));

            _vmCommandState.AddVmAction(
               VmAction.Reset,
               !allDegraded && (anyPaused || anyRunning));

            _vmCommandState.AddVmAction(
               VmAction.Resume,
               allDegraded ? false : anyPaused);

            _vmCommandState.AddVmAction(
               VmAction.Start,
               !allDegraded && (anySaved || anyStopped));

            _vmCommandState.AddVmAction(
               VmAction.Checkpoint,
               !allDegraded && (anySaved || anyRunning || anyStopped));

            // Delete is the one action still allowed for degraded machines, through pendingState,
            // unless ProductInfo.IsCyleno() is true.
            _vmCommandState.AddVmAction(
               VmAction.Delete,
               (pendingState || anyStopped || anySaved) && !ProductInfo.IsCyleno());

            _vmCommandState.AddVmAction(
               VmAction.DeleteSavedState,
               allDegraded ? false : anySaved);

            _vmCommandState.AddVmAction(
               VmAction.TurnOff,
               !allDegraded && (anyRunning || anyPaused));

            _vmCommandState.AddVmAction(
               VmAction.Shutdown,
               allDegraded ? false : anyRunning);

            _vmCommandState.AddVmAction(
               VmAction.Pause,
               allDegraded ? false : anyRunning);

            // Move needs every clustered machine on the same cluster and at least one machine with
            // cluster move enabled.
            _vmCommandState.AddVmAction(
               VmAction.Move, !allClusteredOnTheSameClusters ? false : anyClusterMoveEnabled);
         }

         if (isSingleVmSelected)
         {
            UpdateTransferDiskMenuItems(_vmCommandState, selectedVMs.Single());
         }

         UpdateToolbar();
      }
      /// <summary>
      /// Decides whether the transfer disk can be unmounted for this machine, using the host's disk
      /// path and the file lock on it. A missing path turns both actions off, and any error is
      /// logged instead of thrown.
      /// </summary>
      private static void UpdateTransferDiskMenuItems(VmCommandState vmCommandState, VMInfo vmInfo)
      {
         try
         {
            if (null == vmInfo)
            {
               return;
            }

            // Disk lock status
            string diskPath = GetTransferDiskPath(vmInfo.Host);

            if (string.IsNullOrEmpty(diskPath))
            {
               vmCommandState.AddVmAction(VmAction.MountTransferDisk, false);
               vmCommandState.AddVmAction(VmAction.UnmountTransferDisk, false);
               return;
            }

            Locker locker;
            // Unmount is offered only when the lock names a fixed owner string together with this
            // machine's id and name. A disk held by another tool or another machine leaves it off.
            if ((FileLocker.IsLocked(diskPath, out locker) && null != locker) || (null != locker && locker.VMId == vmInfo.VmId.ToString()))
            {
               vmCommandState.AddVmAction(
                  VmAction.UnmountTransferDisk,
                  (locker.Who == "HyperVmanager" && locker.VMId == vmInfo.VmId.ToString() && locker.VMName == vmInfo.VmName));
            }
            else
            {
               vmCommandState.AddVmAction(VmAction.UnmountTransferDisk, false);
            }
         }
         catch (Exception e)
         {
            Log.Error("UpdateTransferDiskMenuItems failed", e);
         }
      }

        /// <summary>
        /// Supplies the unbound VmImage column with the shared icon that matches the row machine's
        /// image key.
        /// </summary>
        private void gridViewVmList_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
        {
            if (e.Column.FieldName == "VmImage" && e.IsGetData)
            {
                var vmInfo = (VMInfo)e.Row;

                var iconKey = vmInfo.GetVmImageKey();

                e.Value = Images.GetSharedImage(iconKey);
            }
        }

        private void gridViewVmList_MouseDown(object sender, MouseEventArgs e)
        {

            if (e.Button == MouseButtons.Right)
            {

                var view = gridViewVmList;
                {
                    MethodInvoker mi = null;

                    GridHitInfo hi = view.CalcHitInfo(new Point(e.X, e.Y));
                    // Only a right-click on a data row opens the menu. Headers, group rows and
                    // empty space are ignored.
                    if (hi.InDataRow)
                        if (hi.HitTest == GridHitTest.Row || hi.HitTest == GridHitTest.RowCell ||
                            hi.HitTest == GridHitTest.RowIndicator)
                        {
                            if (mi == null) mi = () => ShowVmContextMenu(null, Cursor.Position);
                            // The menu is posted with BeginInvoke, so it opens after this mouse
                            // event has finished, at the cursor position at that time.
                            BeginInvoke(mi);
                        }
                }
            }
        }


        /// <summary>
        /// Ctrl+A selects every row. F2, Delete and Enter run rename, delete and connect only when
        /// the current command state allows them, and at most one of the three runs per key press.
        /// </summary>
        private void gridViewVmList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
                gridViewVmList.SelectAll();

            if (e.KeyCode == Keys.F2 && _vmCommandState.IsAvailable(VmAction.Rename))
                toolStripButtonRenameVM_Click(sender, e);
            else if (e.KeyCode == Keys.Delete && _vmCommandState.IsAvailable(VmAction.Delete))
                toolStripButtonDeleteVM_Click(sender, e);
            else if (e.KeyCode == Keys.Return && _vmCommandState.IsAvailable(VmAction.Connect))
                toolStripButtonConnect_Click(sender, e);
        }

        /// <summary>
        /// A double-click always calls the connect handler, without checking the command state
        /// first.
        /// </summary>
        private void gridViewVmList_DoubleClick(object sender, EventArgs e)
        {
            toolStripButtonConnect_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Blanks the memory, memory demand, CPU and uptime cells of machines that are not running.
        /// Calls carrying int.MinValue as the list index are skipped because they do not point at a
        /// data row.
        /// </summary>
        private void gridViewVmList_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.ListSourceRowIndex != int.MinValue)
            {
                if (e.Column == gridColumnMemory || e.Column == gridColumnMemoryDemand || e.Column == gridColumnCPUUsage || e.Column == gridColumnUptime)
                {
                    int rowH = gridViewVmList.GetRowHandle(e.ListSourceRowIndex);
                    var row = (VMInfo)gridViewVmList.GetRow(rowH);
                    if (!row.IsRunning)
                        e.DisplayText = string.Empty;
                }
            }
        }

        private void toolStripMenuItemExport_Click(object sender, EventArgs e)
        {
            Export(sender);
        }

        private void toolStripButtonExport_Click(object sender, EventArgs e)
        {
            Export(sender);
        }

        /// <summary>
        /// Disposes the designer components and then lets the base class release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!(null == components))
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

		/// <summary>
		/// Each focus change cancels the previous selection's token and creates a new one, so a
		/// panel load that is still pending for the old selection is abandoned.
		/// </summary>
		private async void gridViewVmList_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e) {
			_cancellationTokenSourceSelectionChanged.Cancel();
			_cancellationTokenSourceSelectionChanged = new CancellationTokenSource();
			var vmInfo = (VMInfo)gridViewVmList.GetRow(e.FocusedRowHandle);
			var selectedVmInfos = GetSelectedVmInfos();
			var vmInfos = selectedVmInfos != null ? selectedVmInfos.ToList() : new List<VMInfo>();
			// When the grid reports no selection, the focused row is used instead. With neither,
			// nothing is updated.
			if(vmInfos.Count == 0 && null != vmInfo) vmInfos.Add(vmInfo);
			if(0 == vmInfos.Count) return;

			var firstvmInfo = vmInfos.First();
			var vmIdsCts = _cancellationTokenSourceSelectionChanged.Token;
			// The command state is rebuilt synchronously before any await, so the toolbar reflects
			// the new selection at once.
			UpdateToolbarAndMenuVm();
			// The info panel shows one machine's details, or the multiple-selection panel.
			await UpdateInfoPanelAsync(vmInfos, vmIdsCts);

			// The replication tab is cleared only if it is the one on show. The snapshot tree is
			// always emptied, and it is reloaded only when exactly one machine is selected.
			if(tabControlInfo.SelectedTab == tabPageReplication) ClearReplicationInfoPanel();
			treeSnapshots.Nodes.Clear();
			UpdateToolbarAndMenuSnap();
			if(vmInfos.Count == 1) await UpdateSnapshotTreeAsync(firstvmInfo, false);
		}
    }
}
