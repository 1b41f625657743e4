/*
 * Keeps the Hyper-V manager's VM grid, host summary panel, replication panel, thumbnail and
 * snapshot tree in step with the WMI-backed VM cache. Connection changes arrive in
 * MyOnObjectChanged, which moves itself onto the UI thread before touching controls. List rebuilds
 * gather VMInfo objects on background threads, either under GlobalWmiLocker or after
 * RefreshVmCacheAsync, and then hand grid changes to _uiFactory. Grid edits are wrapped in
 * BeginDataUpdate/BeginSort and their End calls, so the grid re-sorts once per batch. Changes to
 * the shared _vmInfos list are made inside _uiFactory work, and RunningTasksCount is raised and
 * lowered around long refreshes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using LorreTro.HyperVManager.Plugin.Properties;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Helpers;
using LorreTro.Helpers.VM;
using Task = System.Threading.Tasks.Task;
using TaskFactory = System.Threading.Tasks.TaskFactory;
using System.Threading.Tasks;
using System.Drawing;

#endregion

namespace LorreTro.HyperVManager.Plugin
{
   public partial class DevxHyperVManagerPlugin : EmptyPlugin
   {
      #region Events handlers

      /// <summary>
      /// Reacts to a change of the watched object and does nothing once the form is disposed.
      /// Called off the UI thread, it first starts the running-jobs refresh and then re-posts
      /// itself with BeginInvoke, so the status-label work happens only on the second, UI-thread
      /// pass.
      /// </summary>
      private async Task MyOnObjectChanged()
      {
         try
         {
            if (IsDisposed == false)
            {
               if (InvokeRequired) // НЕ в UI потоке,  а загружаем данные
               {
                  UpdateRunningJobsAsync();               // Запустим джобу обновления состояний ВМ//
                  BeginInvoke(new Func<Task>(MyOnObjectChanged));          // Запуск задачи в UI потоке.//
                  return;
               }

               // Only the first online pass selects the root navigation node. Clearing _firstRun
               // here means later reconnects keep whatever node the user has selected.
               if (OnlineState.IsOnline)
               {
                  toolStripStatusLabelWmiStatus.Text = Resources.connected;
                  if (_firstRun)
                  {
                     _firstRun = false;
                     treeViewNavigation.SelectedNode = treeViewNavigation.Nodes[0];
                  }
               }
               else
               {
                  toolStripStatusLabelWmiStatus.Text = Resources.notConnected;
                  ClearView();
               }

               // WmiConnectTask runs after both the online and the offline branch.
               WmiConnectTask();
               return;
            }
         }
         catch (Exception eventEx)
         {
            // The inner exception, when there is one, decides the outcome. One specific HResult is
            // shown as a no-WMI-connection status, the view is cleared and nothing is logged. Any
            // other code is logged with its message and its HResult as eight hex digits (for
            // example, -1 prints as FFFFFFFF), and the view is left as it is.
            switch ((eventEx.InnerException ?? eventEx).HResult)
            {
               case -2146233086:
                  toolStripStatusLabelWmiStatus.Text = Resources.noWMIConnect;
                  ClearView();
                  return;

               default:
                  Log.Error("WmiConnect() {0}, 0x{1:X8}".Frmt((eventEx.InnerException ?? eventEx).Message, (eventEx.InnerException ?? eventEx).HResult), (eventEx.InnerException ?? eventEx));
                  break;
            }
         }
      }

      #endregion

      #region Object list

      /// <summary>
      /// Rebuilds the grid from the cluster view of every server. It empties the grid and info
      /// panel, collects cached VMInfo entries for clustered VMs, then rebinds, sorts and starts a
      /// status refresh. Servers without a Cluster contribute no rows here.
      /// </summary>
      private async Task UpdateAllVmListAsync(CancellationToken ct = default(CancellationToken))
      {
         // This one list instance is bound to the grid while empty and is filled later. The second
         // binding, after sorting, is what makes the grid show the filled contents.
         var vmInfos = new List<VMInfo>();

         // Waits until the UI work finishes, so the grid is empty and the info panel cleared
         // before the slow WMI pass starts. A null argument takes the clear branch of
         // UpdateInfoPanelAsync.
         _uiFactory.StartNew(() =>
         {
            using (new WaitCursor())
            {
               gridControlVmList.DataSource = vmInfos;
                                             // do not clean tree on dataset change
               UpdateInfoPanelAsync(null).WaitFinished();
               UpdateToolbarAndMenuVm();
            }
         }).WaitFinished();

         {
            // Holds GlobalWmiLocker for the whole collection pass; the string labels this holder.
            using (new GlobalWmiLocker("vmInfosCache.TryAdd/VMInfo()"))
            {
               Log.Info("Looking for WmiConnected " + _plugin.WmiConnected);
               Log.Info("Looking for HyperVManager.WMIConnected " + HyperVManager.WMIConnected);


               // Гарантируем загрузку всех хостов
               await HyperVManager.RefreshVmCacheAsync(false);
               Log.Info("After launch");


               foreach (var hyperV in _plugin.HyperVManager.HyperVServers.Values)
               {
                  if (null != hyperV.Cluster)
                  {
                     // index ends at Nodes.Length when no node name equals HostNameChenged. For
                     // example, nodes [A, B] and host C give index 2, and that server is skipped.
                     int index = 0;

                     foreach (var node in hyperV.Cluster.Nodes)
                     {
                        if (node.Name.Equals(hyperV.HostNameChenged))
                           break;

                        index++;
                     }

                     if (index < hyperV.Cluster.Nodes.Length)
                     {
                        var clusterName = hyperV.Cluster.Name;

                        bool hostIsClusterNode = false;
                        foreach (var node in hyperV.Cluster.Nodes)
                        {
                           if (node.Name.Equals(hyperV.HostNameChenged))
                              hostIsClusterNode = true;
                        }

                        if (hostIsClusterNode)
                        {
                           // VMs come only from the resource keyed by the cluster's own name. A
                           // cluster without such a resource adds nothing.
                           if (hyperV.Cluster.Resources.TryGetValue(clusterName, out Resource r))
                           {
                              foreach (var item in r.GetVMS())
                              {
                                 VMHost vmHost;
                                 VMInfo vmInfo;

                                 // Finds the VM on the owning host whose Id equals the resource's
                                 // ResourceSubSystem. First throws if the owner has no such VM,
                                 // and that exception leaves this method.
                                 var vm = item.Value.ResourceOwner.GetVMS().First(v => v.Id == item.Value.ResourceSubSystem);

                                 if (clusterName.Equals(hyperV.HostNameChenged))
                                    vmHost = new VMHost(hyperV, null, hyperV.Cluster);
                                 else
                                    vmHost = new VMHost(HyperVManager[(hyperV.Cluster.SyncNode?.Name ?? hyperV.HostNameChenged)], null, hyperV.Cluster);

                                 var vmguid = vm.Id;

                                 // Only VMs already in vmCache are listed, and EnsureState is
                                 // called on the cached object before it is added. A VM missing
                                 // from the cache is left out without a log line.
                                 if (vmCache.TryGet(vmguid, out vmInfo))
                                 {
                                    vmInfo.EnsureState(vmguid);
                                    vmInfos.Add(vmInfo);
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         }



         // Queued on _uiFactory with ct but not awaited, so this method's task can complete before
         // the grid is rebound.
         _uiFactory.StartNew(() =>
         {
            // Case-insensitive, culture-invariant order by VmName; for example, "alpha" sorts
            // before "Beta".
            vmInfos.Sort((first, second) => string.Compare(first.VmName, second.VmName, StringComparison.InvariantCultureIgnoreCase));

            if (ct.IsCancellationRequested) { return; }

            using (new WaitCursor())
            {
               // Rebinding inside BeginDataUpdate/BeginSort lets the grid take the new source and
               // its sorting in one pass.
               gridViewVmList.BeginDataUpdate();
               gridViewVmList.BeginSort();
               gridControlVmList.DataSource = vmInfos;
               gridViewVmList.EndSort();
               gridViewVmList.EndDataUpdate();
            }

            if (ct.IsCancellationRequested) { return; }

            // The snapshot nodes belong to the previous selection, so the tree is cleared before
            // UpdateVmList(true) refreshes states and refills the tree and info panel for the
            // current selection.
            treeSnapshots.Nodes.Clear();
            UpdateVmList(true);

            _updateCacheTask.WaitFinished();
         }, ct);
      }


      /// <summary>
      /// Updates VM list.
      /// Displays all seen VMs, but tries to update their statuses.
      /// </summary>
      /// <param name="updateState">If set to TRUE => updates statuses.</param>
      /// <param name="ct">Cancellation token.</param>
      private Task UpdateVmList(bool updateState, CancellationToken ct = default(CancellationToken))
      {
         // All work runs on a pool thread through Task.Run, so the blocking waits below hold that
         // thread and not the UI thread. Every UI touch goes through _uiFactory. Cancellation is
         // checked between stages and only stops the stages that follow.
         return Task.Run(async () =>
         {
            Log.InfoEnter();

            if (ct.IsCancellationRequested) { return; }

            // Update statuses

            if (updateState)
            {

               // RunningTasksCount is raised only around the cache refresh, the slowest step here.
               RunningTasksCount++;
               await HyperVManager.RefreshVmCacheAsync(false);
               RunningTasksCount--;

               if (ct.IsCancellationRequested)
               {
                  return;
               }

               // A copy of _vmInfos is taken as an array, so the list itself can change on the UI
               // side while the copy is processed.
               var existingVmInfos = _vmInfos.ToArray();
               // When isRenew is set, every VM reported by every server is also gathered. That set
               // is passed to UpdateVmListAsync with true, after the existing entries have gone
               // through with false.
               var newVmList = isRenew ? HyperVManager.HyperVServers.Values.SelectMany(x => x.GetVMS()).ToArray() : null;

               UpdateVmListAsync(existingVmInfos, false, ct).WaitFinished();

               if (ct.IsCancellationRequested)
               {
                  return;
               }

               if (isRenew)
               {
                  UpdateVmListAsync(newVmList, true, ct).WaitFinished();
               }
                 

            }

            if (ct.IsCancellationRequested) { return; }

            // Update snapshot Tree and Vm Info
            var selected = _uiFactory.StartNew(() => GetSelectedVmInfos()).Result;

            if (ct.IsCancellationRequested) { return; }

            _uiFactory.StartNew(() => gridViewVmList.RefreshData()).WaitFinished();

            if (ct.IsCancellationRequested) { return; }

            // The info panel is updated first, then one snapshot tree per selected VM. Each tree
            // update is waited on before the next starts.
            if (null != selected && selected.Any())
            {
               UpdateInfoPanelAsync(selected, ct).WaitFinished();
               if (ct.IsCancellationRequested) { return; }

               foreach (var selectedItem in selected)
               {
                  UpdateSnapshotTreeAsync(selectedItem).Wait();

                  if (ct.IsCancellationRequested) { return; }
               }
            }

            if (ct.IsCancellationRequested) { return; }

            // Toolbar and menu states are recomputed last, once list and selection data are
            // current.
            _uiFactory.StartNew(UpdateToolbarAndMenuVm).Wait();

            if (ct.IsCancellationRequested) { return; }

            Log.InfoExit();

         }, ct);
      }

      /// <summary>
      /// Works in two phases. With updateStatuses, it refreshes cluster data, queries each VM's
      /// state in parallel and pushes fresh results to the grid per worker. It then, on _uiFactory,
      /// re-inserts every VM of vmList into _vmInfos according to the favourites or job filter. Any
      /// exception is logged and Close() is called.
      /// </summary>
      private async Task UpdateVmListStateAsync(IReadOnlyList<VMInfo> vmList, bool updateStatuses, CancellationToken ct = default(CancellationToken))
      {
         try
         {
            // Get updated Vm status
            if (updateStatuses)
            {
               Log.InfoEnter($"UpdateVmListStateAsync(vmList={(null != vmList ? vmList.Count : 0)}, updateStatuses={updateStatuses})");

               if (null != vmList)
               {
                  // Clusters are skipped when the host or its cluster is flagged UnableManage. The
                  // rest refresh through the host's WmiRoot before VM states are read.
                  foreach (var host in HyperVManager.HyperVServers.Values.Where(hv => null != hv.Cluster))
                  {
                     if (host.UnableManage || host.Cluster.UnableManage)
                        continue;

                     host.Cluster.Refresh(host.WmiRoot);
                  }
               }


               // A null vmList is rejected by the Queue constructor, which throws and lands in the
               // catch below.
               var queue = new Queue<VMInfo>(vmList);
               // MaxParallelVmStatusUpdateTasks workers drain one shared queue, so at most that
               // many state queries run at once. For example, 3 workers and 10 VMs: each worker
               // keeps dequeuing until the queue is empty.
               var tasks = new Task[MaxParallelVmStatusUpdateTasks];

               for (var i = 0; i < tasks.Length; ++i)
               {
                  tasks[i] = Task.Run(() =>
                  {
                     var infoDetails = new Dictionary<Tuple<Guid, Guid>, VMInfo>();

                     while (true)
                     {
                        VMInfo vmInfo;

                        // The queue is the only state the workers share, so each Count check and
                        // Dequeue happens under its lock.
                        lock (queue)
                        {
                           if (0 == queue.Count) { break; }
                           vmInfo = queue.Dequeue();
                        }

                        if (ct.IsCancellationRequested) { break; }

                        var vmInfoTmp = vmInfo.Host.TryUpdateVmState(vmInfo);


                        // Null results, UnknownVMInfo results and results flagged IsUnknown are
                        // dropped, so those VMs are not passed to the grid update.
                        if (null != vmInfoTmp && !(vmInfoTmp is UnknownVMInfo) && !vmInfoTmp.IsUnknown)
                        {
                           // The key is the VM guid plus the host id, so the same VM seen on two
                           // hosts gives two entries. The same pair dequeued twice by one worker
                           // makes Add throw.
                           infoDetails.Add(new Tuple<Guid, Guid>(vmInfo.VmGuid, vmInfo.Host.Id), vmInfoTmp);
                        }
                     }

                     if (ct.IsCancellationRequested) { return; }

                     // Each worker hands its own results to the UI update without waiting for it.
                     // Worker updates can therefore reach the grid in any order relative to each
                     // other and to the list pass below.
                     UpdateVmListStateUiAsync(infoDetails, ct);
                  });
               }

               // A faulted worker rethrows here and ends in the catch block.
               await Task.WhenAll(tasks);

               Log.InfoExit($"UpdateVmListStateAsync(tasks <{MaxParallelVmStatusUpdateTasks}>)");
            }


            // Also reached when updateStatuses is false; in that case only the filter and list
            // pass below runs.
            if (ct.IsCancellationRequested ||
               null == vmList || !vmList.Any())
            {
               return;
            }

            // Update list
            Log.InfoEnter("UpdateVmListStateAsync: gridViewVmList");

            await _uiFactory.StartNew(() =>
            {
               // Favourites //
               bool applyFavoritesFilter = toolBarButtonFavourite.Pushed;
               VMFilter vmFilter;

               // In favourites mode, only VMs flagged Favorite are re-added below.
               if (applyFavoritesFilter)
               {
                  vmFilter = new VMFilter();
                  vmFilter.VMNames.Add(_plugin.VmFilters.RootFilterNode.FilterName);
               }
               else
               {
                  // Otherwise the filter is the node for the selected job title, and it may be
                  // null.
                  vmFilter = _plugin.VmFilters.LocateFilterNode(GetSelectedJobTitle());
               }


               // Process changes
               using (new UiLocker(gridViewVmList))
               {
                  gridViewVmList.BeginDataUpdate();
                  gridViewVmList.BeginSort();

                  try
                  {
                     foreach (VMInfo info in vmList)
                     {
                        // The ItemID column holds this hash, so rows are found by value. A VM
                        // matching _selectedItem by VmId and hash gets row focus back while rows
                        // change.
                        var itemHash = CalculateVMInfoHash(info);
                        if (null != _selectedItem && (_selectedItem.VmId == info.VmId && itemHash == CalculateVMInfoHash(_selectedItem)))
                        {
                           gridViewVmList.FocusedRowHandle = gridViewVmList.LocateByValue("ItemID", itemHash);
                        }

                        // Every VM is removed first so it can be re-added under the current
                        // filter. The log line records whether it was already listed.
                        if (_vmInfos.Remove(info))
                        {
                           Log.Info($"Update Vm {info.VmName}, status: {info.Status}");
                        }
                        else
                        {
                           Log.Info($"New Vm {info.VmName}, status: {info.Status}");
                        }

                        // Filters apply //

                        if (applyFavoritesFilter && info.Favorite)
                           _vmInfos.Add(info);

                        if (!applyFavoritesFilter)
                        {
                           if (null != vmFilter)
                           {
                              bool filterChk = vmFilter.FilterAccept(info, IsFilterByGuid);
                              // This reduces to filterChk || IsShowFiltered. With filterChk false
                              // and IsShowFiltered false, the VM stays removed and drops out of
                              // the grid.
                              if (filterChk || !filterChk && IsShowFiltered)
                              {
                                 _vmInfos.Add(info);
                              }
                           }
                           else if (IsShowFiltered)
                              _vmInfos.Add(info);
                        }
                     }
                  }
                  finally
                  {
                     // UpdateVmListStateUiAsync can be finished first
                     gridViewVmList.EndSort();
                     gridViewVmList.EndDataUpdate();
                  }
               }

               // Runs once, after all rows are processed and the grid update has ended.
               UohDataChanged(true);

            }).WaitFinished();

            Log.InfoExit("UpdateVmListStateAsync: gridViewVmList");

         }
         catch (Exception e)
         {
            // Any failure, including a faulted worker, is logged and then the window is closed.
            Log.Error(e);
            Close();
         }
      }

      #endregion

      #region VM Thumbnail

      /// <summary>
      /// Shows a live preview when the VM's AVAILABLE_REQUESTEDSTATES list includes RUNNING,
      /// DEGRADED or PAUSED, and a dimmed placeholder otherwise. The choice is made under
      /// GlobalWmiLocker and the picture is set on _uiFactory. Errors are logged, not rethrown.
      /// </summary>
      private async Task UpdateThumbnailAsync(VMInfo vmInfo, CancellationToken ct = default(CancellationToken))
      {
         try
         {
            Log.InfoEnter($"UpdateThumbnailAsync: {vmInfo.VmName}");
            using (new GlobalWmiLocker($"UpdateThumbnailAsync({vmInfo.VmName})"))
            {
               Log.InfoEnter($"UpdateThumbnailAsync: {vmInfo.VmName} GlobalWmiLocker entered");

               if (true)
               {
                  // view is false when the state list is null or contains none of the three
                  // values. A list holding only the value of VmState.PAUSED gives true.
                  bool view = null != vmInfo && vmInfo.ObjectState.AvailableOpStates[(int)VmAction.AVAILABLE_REQUESTEDSTATES] != null && vmInfo.ObjectState.AvailableOpStates[(int)VmAction.AVAILABLE_REQUESTEDSTATES]
                     .Any(x => x == (ushort)VmState.RUNNING || x == (ushort)VmState.DEGRADED || x == (ushort)VmState.PAUSED);

                  if (view)
                  {
                     await _uiFactory.StartNew(() =>
                     {
                        if (ct.IsCancellationRequested)
                        {
                           return;
                        }

                        // A null preview leaves the currently shown image unchanged.
                        Image previewThumbImage = vmInfo.PreviewThumbImage;

                        if (null != previewThumbImage)
                        {
                           UpdateVmImage(previewThumbImage);
                        }
                     }, ct);
                  }
                  else
                  {
                     // Fetches a 414x241 thumbnail when no preview is allowed.
                     Image thumbnailImage = vmInfo.GetThumbnailImage(new Size(414, 241));

                     // When both images exist, a half-transparent (alpha 128) near-black fill the
                     // size of the currently displayed image is painted over the thumbnail. The
                     // no-thumbnail picture is then drawn at its top-left corner.
                     if (null != thumbnailImage && null != vmImage.Image)
                     {
                        using (Graphics gfx = Graphics.FromImage(thumbnailImage))
                        using (SolidBrush gray = new SolidBrush(Color.FromArgb(128, 10, 10, 10)))
                        {
                           gfx.FillRectangle(gray, 0, 0, vmImage.Image.Width, vmImage.Image.Height);
                           gfx.DrawImage(Resources.novmthumbnail, 0, 0);
                        }
                     }

                     await _uiFactory.StartNew(() =>
                     {
                        if (ct.IsCancellationRequested)
                        {
                           return;
                        }

                        // thumbnailImage may be null here; it is passed to UpdateVmImage as it is.
                        UpdateVmImage(thumbnailImage);
                     }, ct);
                  }

               }

               Log.InfoExit($"UpdateThumbnailAsync: {vmInfo.VmName} GlobalWmiLocker entered");
            }
         }
         catch (Exception e)
         {
            Log.Error(e);
         }
         finally
         {
            Log.InfoExit($"UpdateThumbnailAsync: {vmInfo.VmName}");
         }
      }

      #endregion

      #region Inner Methods

      /// <summary>
      /// For each refreshed VM, deletes the grid row and the _vmInfos entry with the same VmId. The
      /// refreshed object is not added back here; the filter pass in UpdateVmListStateAsync adds
      /// VMs back. Runs on _uiFactory under UiLocker, inside one BeginDataUpdate/BeginSort pair.
      /// </summary>
      private Task UpdateVmListStateUiAsync(IDictionary<Tuple<Guid, Guid>, VMInfo> statusInfo, CancellationToken ct = default(CancellationToken))
      {
         return _uiFactory.StartNew(() =>
         {
            using (new UiLocker(gridViewVmList))
            {
               gridViewVmList.BeginDataUpdate();
               gridViewVmList.BeginSort();

               try
               {
                  foreach (VMInfo info in statusInfo.Values)
                  {
                     // For select item
                     var itemHash = CalculateVMInfoHash(info);
                     // Same focus rule as the list pass: a matching VmId and hash keep the
                     // selected row focused.
                     if (null != _selectedItem && (_selectedItem.VmId == info.VmId && itemHash == CalculateVMInfoHash(_selectedItem)))
                     {
                        gridViewVmList.FocusedRowHandle = gridViewVmList.LocateByValue("ItemID", itemHash);
                     }

                     // _vmInfos.Remove(vmInfo) invokes comparer, the comparer invokes VMInfo.Update methods, the update methods invoke WMI, which could deadlock
                     bool DoUpdate(IList<VMInfo> coll, VMInfo v)
                     {
                        if (coll.Count > 0)
                        {
                           // Matches on VmId only, not on host, so the first entry with that id is
                           // taken.
                           VMInfo vmItem = coll.FirstOrDefault(vmInfo => vmInfo.VmId == v.VmId);
                           if (null == vmItem)
                           {
                              return false;
                           }

                           // The row is located by the hash of the stored item, not the new one,
                           // because that stored hash is the value in the row's ItemID cell.
                           gridViewVmList.DeleteRow(gridViewVmList.LocateByValue("ItemID", CalculateVMInfoHash(vmItem)));

                           // Summary fields are recomputed after each deleted row.
                           UpdateSummaryFields();
                           coll.Remove(vmItem);

                           return true;
                        }

                        return false;
                     }

                     DoUpdate(_vmInfos, info);
                  }
               }
               finally
               {
                  gridViewVmList.EndSort();
                  gridViewVmList.EndDataUpdate();
               }
            }
         }, ct);
      }


      #region Info Panel



      /// <summary>
      /// Exactly one VM fills the host summary for that VM's host. Null, empty or several VMs clear
      /// the replication panel and show VM details with null host details. The detail controls are
      /// updated on the calling thread and the labels on _uiFactory.
      /// </summary>
      private async Task UpdateInfoPanelAsync(IReadOnlyList<VMInfo> vmInfos, CancellationToken ct = default(CancellationToken))
      {
         Log.InfoEnter();
         try
         {
            if (ct.IsCancellationRequested)
            {
               Log.Info($"{MethodBase.GetCurrentMethod().Name} cancelled");
               return;
            }

            if (null != vmInfos && vmInfos.Count == 1)
            {
               VMInfo vmInfo = vmInfos.Single();
               _vmObjectDetailsHost.Update(new VMHost[] { vmInfo.Host }, typeof(VMHost).Name);
               _vmObjectDetailsVm.Update(vmInfos, typeof(VMInfo).Name);

               if (ct.IsCancellationRequested)
               {
                  Log.Info($"{MethodBase.GetCurrentMethod().Name} cancelled");
                  return;
               }

               await _uiFactory.StartNew(() =>
               {

                  SetVhdPathLabel();

                  if (ct.IsCancellationRequested) { return; }

                  {
                     labelName.Text = vmInfo.Host.SystemName;
                     labelUpTime.Text = vmInfo.Host.UpTime;
                     // MemorySize is multiplied by 1048576 before ByteFormat, so it is treated as
                     // mebibytes; for example, 16384 becomes 17179869184 bytes.
                     labelMemorySize.Text = ByteFormat.ToString((ulong)(1048576 * vmInfo.Host.MemorySize));
                     // Free memory is MemorySize minus MemoryAssigned, converted the same way. For
                     // example, 16384 and 4096 give 12288, which is 12884901888 bytes.
                     labelMemorySizeFree.Text = ByteFormat.ToString((ulong)(1048576 * (vmInfo.Host.MemorySize - vmInfo.Host.MemoryAssigned)));
                     labelNumberofLogicalProcessors.Text = vmInfo.Host.NumberOfLogicalProcessors.ToString(CultureInfo.InvariantCulture);
                     labelHyperVScheduler.Text = vmInfo.Host.SchedulerType;

                     // The virtual switch menu is usable only for a host that is not flagged
                     // UnableManage.
                     virtualEthernetSwitchesToolStripMenuItem.Enabled = !vmInfo.Host.UnableManage;

                     //Virtual Switch Summary
                     using (var vSwitches = new VirtualSwitches(vmInfo.Host.WmiRoot))
                     {
                        // Four counts come from one VirtualSwitches object: all switches, then
                        // external-only, internal-only and private ones. Each is shown as an
                        // invariant-culture number.
                        var vSList = vSwitches.GetVirtualSwitches();
                        var vSListCnt = vSList.Length;
                        labelVirtualSwitches.Text = vSListCnt.ToString(CultureInfo.InvariantCulture);

                        vSList = vSwitches.GetVirtualSwitchesByType(VirtualEthernetSwitchType.ExternalOnly);
                        vSListCnt = vSList.Length;
                        labelExtSw.Text = vSListCnt.ToString(CultureInfo.InvariantCulture);

                        vSList = vSwitches.GetVirtualSwitchesByType(VirtualEthernetSwitchType.InternalOnly);
                        vSListCnt = vSList.Length;
                        labelIntSw.Text = vSListCnt.ToString(CultureInfo.InvariantCulture);

                        vSList = vSwitches.GetVirtualSwitchesByType(VirtualEthernetSwitchType.Private);
                        vSListCnt = vSList.Length;
                        labelPrivSw.Text = vSListCnt.ToString(CultureInfo.InvariantCulture);
                     }

                     //HyperVManagerService
                     using (var serviceSummary = HyperVObjectManager.GetManageObject<Service>(vmInfo.Host.WmiRoot,
                        new ManageQuery<Service>(Service.ThisClassNameForSelect, vmInfo.Host.WmiRoot)))
                     {
                        // Start is enabled only when the service is stopped, and Stop only when it
                        // is running. Any other state disables both buttons and shows the unknown
                        // icon.
                        bool serviceIsStoped = (serviceSummary.State == ServiceState.Stopped);
                        bool serviceIsRunning = (serviceSummary.State == ServiceState.Running);
                        buttonStartServiceHyperV.Enabled = serviceIsStoped;
                        buttonStopServiceHyperV.Enabled = serviceIsRunning;
                        manageLocalMachineToolStripMenuItem.Enabled = !vmInfo.Host.UnableManage;

                        if (serviceIsStoped)
                        {
                           buttonStartServiceHyperV.BackgroundImage = Resources.Off32x32;
                           panelHyperVService.BackgroundImage = Resources.hyperV_serviceOffLine;
                        }
                        else if (serviceIsRunning)
                        {
                           buttonStartServiceHyperV.BackgroundImage = Resources.On32x32;
                           panelHyperVService.BackgroundImage = Resources.hyperV_service;
                        }
                        else
                        {
                           buttonStartServiceHyperV.BackgroundImage = Resources.UnknownSmall;
                           panelHyperVService.BackgroundImage = Resources.hyperV_serviceOffLine;
                        }
                     }

                     // Buttons and menu items are then also disabled for a host flagged
                     // UnableManage, whatever the service state.
                     buttonStartServiceHyperV.Enabled = buttonStartServiceHyperV.Enabled && !vmInfo.Host.UnableManage;
                     buttonStopServiceHyperV.Enabled = buttonStopServiceHyperV.Enabled && !vmInfo.Host.UnableManage;
                     startServiceToolStripMenuItem.Enabled = buttonStartServiceHyperV.Enabled && !vmInfo.Host.UnableManage;
                     stopServiceToolStripMenuItem.Enabled = buttonStopServiceHyperV.Enabled && !vmInfo.Host.UnableManage;

                     // summary VM

                     labelRunningVMsSummary.Text = vmInfo.Host.RunningVMs.ToString(CultureInfo.InvariantCulture);
                     labelSavedVMsSummary.Text = vmInfo.Host.SavedVMs.ToString(CultureInfo.InvariantCulture);
                     labelOffVMsSummary.Text = vmInfo.Host.OffVMs.ToString(CultureInfo.InvariantCulture);
                     // This count is the remainder: VMs that are neither running, saved nor off.
                     // For example, 10 VMs with 4 running, 3 saved and 2 off shows 1.
                     labelVMsSummary.Text = (vmInfo.Host.VMs - vmInfo.Host.RunningVMs - vmInfo.Host.SavedVMs - vmInfo.Host.OffVMs).ToString(CultureInfo.InvariantCulture);


                     if (null != vmInfo.Host.Virtupersce)
                     {
                        // Shows Major.Minor only, such as 10.0. A null version leaves the label
                        // empty and logs an error.
                        labelHyperVVersion.Text = string.Format("{0}.{1}", vmInfo.Host.Virtupersce.Major, vmInfo.Host.Virtupersce.Minor);
                     }
                     else
                     {
                        labelHyperVVersion.Text = string.Empty;
                        Log.Error("ERROR: Virtupersce == NULL");
                     }

                     labelClusterName.Text = vmInfo.Host.Cluster?.Name ?? string.Empty;
                  }
               }, ct).ConfigureAwait(false);
            }
            else
            {
               // Invoke runs ClearReplicationInfoPanel synchronously on the UI thread before the
               // detail controls are reset.
               Invoke(new Action(ClearReplicationInfoPanel));

               {
                  _vmObjectDetailsHost.Update(null, typeof(VMInfo).Name);
                  // A null list stays null; several VMs are passed on as an array.
                  _vmObjectDetailsVm.Update(vmInfos?.ToArray(), typeof(VMInfo).Name);
               }
            }
         }
         finally
         {
            Log.InfoExit();
         }
      }

      #endregion


      /// <summary>
      /// Fills the replication panel from vmInfo.Additional when that holds a
      /// List&lt;VMReplicaInfo&gt;. The _uiFactory task returns an inner task, and Unwrap makes the
      /// result finish with it: an already completed task when there is no replica data, otherwise
      /// the statistics task. Exceptions are logged and rethrown, which faults the returned task.
      /// </summary>
      private Task UpdateReplicationInfoPanelAsync(VMInfo vmInfo, CancellationToken ct)
      {
         return _uiFactory.StartNew(() =>
         {
            List<VMReplicaInfo> replicaVms = vmInfo.Additional as List<VMReplicaInfo>;
            if (null != replicaVms)
            {
               // With more than one replica entry, the panel is cleared, the extended labels are
               // made visible, and that nested task becomes the one the caller waits for. Nothing
               // further below runs for this call.
               if (replicaVms.Count > 1)
                  return _uiFactory.StartNew(() =>
                  {
                     ClearReplicationInfoPanel();
                     labelExtendedLastSynchronizedR.Visible = true;
                     labelExtendedLastSynchronized.Visible = true;
                     labelExtendedReplicationHealthR.Visible = true;
                     labelExtendedReplicationHealth.Visible = true;
                     labelExtendedReplicationStateR.Visible = true;
                     labelExtendedReplicationState.Visible = true;
                     labelExtendedReplicaServerR.Visible = true;
                     labelExtendedReplicaServer.Visible = true;
                  });
            }

            try
            {
               // A missing or empty list clears the panel and returns an already completed task.
               if (null == replicaVms || 0 == replicaVms.Count)
               {
                  ClearReplicationInfoPanel();
                  return Task.FromResult<object>(null); // completed task
               }

               // Statistics are read from the host in a separate task and then written to labels
               // through _uiFactory. With no statistics, every statistic label shows NotAvailable,
               // the error count shows "0 Errors" and ErrorCount is reset.
               Task tskWriteReplicationStats = new Task(() =>
               {
                  ReplicationStatistics replicationStatistics = vmInfo.Host.GetReplicationStatistics(vmInfo.VmId);

                  _uiFactory.StartNew(() =>
                  {
                     if (null != replicationStatistics)
                     {
                        labelLastSynchronized.Text = replicationStatistics.LastSynchronized;
                        labelAvgReplSizeCompressed.Text = replicationStatistics.AvgReplSizeCompressed;
                        labelAvgReplSizeUncompressed.Text = replicationStatistics.AvgReplSizeUncompressed;
                        labelMaxReplSizeCompressed.Text = replicationStatistics.MaxReplSizeCompressed;
                        labelMaxReplSizeUncompressed.Text = replicationStatistics.MaxReplSizeUncompressed;
                        // {0:n0} adds group separators in the current culture; for example, 1234
                        // becomes "1,234 Errors" in an English culture.
                        labelReplicationErrorCount.Text = string.Format("{0:n0} Errors", replicationStatistics.ReplicationErrorCount);
                        labelReplicationLogFilesSize.Text = replicationStatistics.ReplicationLogFilesSize;
                     }
                     else
                     {
                        ErrorCount = 0;
                        labelReplicationErrorCount.Text = string.Format("0 Errors");
                        labelReplicationLogFilesSize.Text = Resources.NotAvailable;
                        labelLastSynchronized.Text = Resources.NotAvailable;
                        labelAvgReplSizeCompressed.Text = Resources.NotAvailable;
                        labelAvgReplSizeUncompressed.Text = Resources.NotAvailable;
                        labelMaxReplSizeCompressed.Text = Resources.NotAvailable;
                        labelMaxReplSizeUncompressed.Text = Resources.NotAvailable;
                     }
                  });
               });

               // Started before the replica labels below are written, so those labels fill while
               // statistics are still loading.
               tskWriteReplicationStats.Start();

               if (null != vmInfo.Additional)
               {
                  // Only the first list entry feeds the main mode, state, health and server
                  // labels.
                  VMReplicaInfo info = replicaVms.First();


                  labelReplicationMode.Text = info.ReplicationMode.ToString();
                  labelReplicationState.Text = info.ReplicationState.ToString();
                  labelReplicationHealth.Text = info.ReplicationHealth.ToString();
                  labelPrimaryServer.Text = info.PrimaryServerOriginal;
                  labelReplicaServer.Text = info.ReplicaServerOriginal;


                  if (replicaVms.Count == 2)    //secondary info//
                  {
                     SecondaryServerInfo secVmInfo = replicaVms.Last() as SecondaryServerInfo;

                     if (null != secVmInfo)
                     {
                        labelExtendedLastSynchronized.Text = secVmInfo.LastSynchronized.ToString();
                        labelExtendedReplicationHealth.Text = secVmInfo.ReplicationHealth.ToString();
                        labelExtendedReplicationState.Text = secVmInfo.ReplicationState.ToString();
                        labelExtendedReplicaServer.Text = secVmInfo.ReplicaServerOriginal;
                     }
                     else
                     {
                        labelExtendedReplicationStateR.Visible = false;
                        labelExtendedReplicationState.Visible = false;
                        labelExtendedReplicationHealthR.Visible = false;
                        labelExtendedReplicationHealth.Visible = false;
                        labelExtendedReplicaServerR.Visible = false;
                        labelExtendedReplicaServer.Visible = false;
                        labelExtendedLastSynchronizedR.Visible = false;
                        labelExtendedLastSynchronized.Visible = false;
                        labelExtendedLastSynchronized.Text = Resources.NotEnabled;
                        labelExtendedReplicationHealth.Text = Resources.NotEnabled;
                        labelExtendedReplicationState.Text = Resources.NotEnabled;
                        labelExtendedReplicaServer.Text = String.Empty;
                     }
                  }
                  else
                  {

                     // The secondary-server labels and their R-suffixed captions are hidden and
                     // reset to NotEnabled text, with an empty replica server.
                     labelExtendedReplicationStateR.Visible = false;
                     labelExtendedReplicationState.Visible = false;
                     labelExtendedReplicationHealthR.Visible = false;
                     labelExtendedReplicationHealth.Visible = false;
                     labelExtendedReplicaServerR.Visible = false;
                     labelExtendedReplicaServer.Visible = false;
                     labelExtendedLastSynchronizedR.Visible = false;
                     labelExtendedLastSynchronized.Visible = false;
                     labelExtendedLastSynchronized.Text = Resources.NotEnabled;
                     labelExtendedReplicationHealth.Text = Resources.NotEnabled;
                     labelExtendedReplicationState.Text = Resources.NotEnabled;
                     labelExtendedReplicaServer.Text = String.Empty;



                     return tskWriteReplicationStats;
                  }
               }

               return tskWriteReplicationStats;
            }
            catch (Exception e)
            {
               Log.Error(e);
               // Rethrowing keeps the failure on the unwrapped task for the caller.
               throw;
            }
         }, ct).Unwrap();
      }


      #endregion

      #region toolbar and menu vm

      #endregion

      #region snapshots tree
      /// <summary>
      /// Loads the VM's snapshots on a pool thread and starts the tree update. Without
      /// updateVhdPaths, that tree update is not waited on, so the returned task can finish first.
      /// </summary>
      private Task UpdateSnapshotTreeAsync(VMInfo vmInfo, bool updateVhdPaths = false)
      {
         return Task.Run(async () =>
         {
            RunningTasksCount++;

            IEnumerable<SnapshotNode> snapshots = _vmActionsEx.GetSnapshots(HyperVManager, vmInfo);

            Task updateTaskTask = UpdateSnapshotTreeUiAsync(snapshots, vmInfo.VmId);

            // With updateVhdPaths, the tree update is awaited first. SetVhdPathLabel is then
            // called without arguments, and again with the disk paths read from the server
            // registered under the host's SystemName, looked up by the VM id as text.
            if (updateVhdPaths)
            {
               await updateTaskTask;
               SetVhdPathLabel();
               // Get and show VHD Location
               IEnumerable<string> vhdPaths = HyperVManager.HyperVServers[vmInfo.Host.SystemName].WmiRoot.GetVMHardDiskDrivePathsById(vmInfo.VmId.ToString());

               SetVhdPathLabel(vhdPaths.ToList());
            }

            RunningTasksCount--;
         });
      }

      #endregion

      #region menu and toolBar snaps
      /// <summary>
      /// Applies a snapshot, shutting down a running VM first and turning it back on after a
      /// successful apply, with progress shown throughout. The continuation runs on the
      /// synchronization context current at the call, reports any failure, then refreshes the VM
      /// and its snapshot tree. Because the awaited task is that continuation, a failed apply does
      /// not fault this method.
      /// </summary>
      private async Task ApplySnapshot(VMInfo vmInfo, Guid snapshotId, string operationName)
      {
         await Task.Run(() =>
         {
            StartProgress("{0} {1}".Frmt(operationName, vmInfo.VmName));
            try
            {

               // The stopped state is read once, up front, so only a VM that was running is turned
               // back on.
               bool isStopped = vmInfo.IsStopped;
               if (!isStopped) { HyperVManager.VMShutDown(vmInfo); }


               var snapResult = ((RunWmiResult)HyperVManager.ControlSnapshot(vmInfo.VmId, snapshotId, ControlSnapshotOperation.Apply)).RetValue;

               // RetValue 0 is success; 3 and 4 map to the resource and privilege messages, and
               // any other code is put into errorCodeGenerator (for example, 7). A throw skips
               // VMTurnOn, so a VM shut down for the apply stays off.
               switch (snapResult)
               {
                  case 0:
                     break;
                  case 3:
                     throw new Exception(Resources.insufficientSystemResources);
                  case 4:
                     throw new Exception(Resources.yourAccountNotSufficientPrevileges);
                  default:
                     throw new Exception(string.Format(Resources.errorCodeGenerator, snapResult));
               }

               if (!isStopped) { HyperVManager.VMTurnOn(vmInfo); }



            }
            finally
            {
               StopProgress();
            }


         }).ContinueWith(task =>
         {
            // task.Exception is an AggregateException. Its Message goes to the status bar after
            // the error dialog.
            if (null != task.Exception)
            {
               ErrorsHelper.Inst.UpdateAndShow(task.Exception, operationName);
               toolStripStatusLabelStatus.Text = task.Exception.Message;
            }

            // Both refreshes run even after a failure, and each blocks the continuation's thread
            // until it is done.
            UpdateVmListAsync(new[] { vmInfo }).WaitFinished();
            UpdateSnapshotTreeAsync(vmInfo).WaitFinished();
         }, TaskScheduler.FromCurrentSynchronizationContext());
      }
      #endregion
   }
}
