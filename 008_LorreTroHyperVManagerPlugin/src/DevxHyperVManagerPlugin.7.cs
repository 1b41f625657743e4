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
    using Helpers;
    using Manager.Interfaces;
    using Manager.Plugins;

    using Virtualization.Exceptions;

    public partial class DevxHyperVManagerPlugin : EmptyPlugin
    {
        /// <summary>
        /// Reloads the selected machines from their hosts, replaces the cached list and refreshes
        /// grid, toolbar and snapshot tree. Cancellation ends silently; COM and VM-not-found errors
        /// are only warnings, anything else is logged as an error.
        /// </summary>
        private async Task UpdateVmListAsync(bool updateState, CancellationToken ct)
        {
            try
            {
                var vmList = await GetSelectedVmInfoListAsync().WithCancellation(ct);
                lock (_syncVmInfoList)
                {
                    // The list is copied under the lock so readers of _vmInfoList never see a
                    // half-built sequence.
                    _vmInfoList = vmList.ToList();
                }
                // The updateState argument is not passed on here; states are always queried after
                // a reload.
                await UpdateVmList(true, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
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

        private async Task UpdateVmList(bool updateState, CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                await UpdateVmListStateAsync(_vmInfoList, updateState, ct);
                ct.ThrowIfCancellationRequested();
                // Grid binding, menu and toolbar changes touch controls, so they run through the
                // UI task factory. The inner lambda is async, so this await completes when the
                // lambda reaches its first await rather than when the snapshot tree is done.
                await _uiFactory.StartNew(async () =>
                {
                    using (new TimeMeter("Updated info table"))
                    {
                        gridControlVmList.DataSource = _vmInfoList;
                    }
                    var allVms = GetSelectedVmInfos();
                    // Menus, toolbar and snapshot tree only reflect a single selection; zero or
                    // several selected machines leave them as they are.
                    if (allVms == null || 1 != allVms.Count)
                    {
                        return;
                    }

                    var vmInfo = allVms.Single();
                    // A machine on a host that is down is skipped, since menu, toolbar and
                    // snapshot updates would query that host.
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

        private async Task UpdateVmListStateAsync(IReadOnlyList<VMInfo> vmList, bool updateStatuses, CancellationToken ct)
        {
            try
            {
                VMInfo[] vms;
                lock (_syncVmInfoList)
                {
                    // The same machine can appear more than once, so entries are reduced to one
                    // per machine id and host id pair. Without this, ToDictionary below would
                    // throw on a duplicate key.
                    vms = vmList
                        .GroupBy(v => new Tuple<Guid, Guid>(v.VmId, v.Host.Id))
                        .Select(i => i.First()).ToArray();
                }
                if (updateStatuses)
                {
                    await HyperVManager.GetVmStatusesAsync(vms, ct).ConfigureAwait(false);
                }
                var statusInfo = vms.ToDictionary(s => new Tuple<Guid, Guid>(s.VmId, s.Host.Id));
                await UpdateVmListStateUiAsync(statusInfo, ct).ConfigureAwait(false);
                await UpdateInfoPanelAsync(GetSelectedVmInfos(), ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error("UpdateVmListStateAsync failed", ex);
            }
        }

        private async Task UpdateThumbnailAsync(VMInfo vmInfo, CancellationToken ct)
        {
            if (vmInfo == null)
            {
                UpdateVmImage(null);
                return;
            }

            try
            {
                // The thumbnail is fetched and converted off the UI thread; a missing service,
                // missing data, cancellation or a vanished machine all yield a null image.
                var image = await Task.Run(() =>
                {
                    try
                    {
                        using (var vmPsObj = vmInfo.GetSettings())
                        {
                            var vsms = vmInfo.Host.GetVsms();

                            if (vsms == null)
                            {
                                return null;
                            }

                            // The request size of 160 by 120 must match the bitmap size and the
                            // copy length below.
                            byte[] data = vsms.GetVirtualSystemThumbnailImageAsync(vmPsObj.Path.Path, 160, 120).GetResult();
                            if (data == null)
                            {
                                return null;
                            }
                            ct.ThrowIfCancellationRequested();
                            var bmp = new Bitmap(160, 120, PixelFormat.Format16bppRgb565);
                            var rect = new Rectangle(0, 0, 160, 120);
                            var bmpData = bmp.LockBits(rect, ImageLockMode.WriteOnly, bmp.PixelFormat);
                            // 160 * 120 pixels * 2 bytes per RGB565 pixel = 38400 bytes copied. A
                            // shorter array makes Marshal.Copy throw, which the outer handler
                            // turns into a cleared image.
                            Marshal.Copy(data, 0, bmpData.Scan0, 160*120*2);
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
                UpdateVmImage(null);
                Log.DebugFormat("UpdateThumbnail error: '{0}'", ex.Message);
            }
        }

        private async Task UpdateVmListStateUiAsync(IDictionary<Tuple<Guid, Guid>, VMInfo> statusInfo, CancellationToken ct)
        {
            await _uiFactory.StartNew(() =>
            {
                using (new TimeMeter("Updating VM list UI"))
                {
                    // An empty status set leaves the grid and toolbar untouched.
                    if (statusInfo == null || !statusInfo.Any())
                    {
                        return;
                    }
                    gridViewVmList.RefreshData();
                    UpdateToolbarAndMenuVm();
                }
            }, ct).ConfigureAwait(false);
        }
    }
}
