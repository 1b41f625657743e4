/*
 * Reacts to Hyper-V manager events and toolbar actions for the VM list plugin. Status, state and
 * list-change events find the matching cached VM entry, update its fields, and then refresh the
 * view, toolbar or containers for the host that is currently selected. Activation rebuilds the
 * grid view, reloads data and reapplies column settings read from roaming settings. Deleting a VM
 * first checks with the host that deletion is allowed, then removes the VM and the given disks and
 * resyncs the selected VM.
 */
using LorreTro.Manager.Plugins.Converter;
using LorreTro.Manager.Plugins.Editors;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.FileExplorer.Service.Management.Interfaces;
using LorreTro.FileManager;
using LorreTro.FileManager.Service.Interfaces;
using LorreTro.Helpers;
using LorreTro.Manager.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI.WinForms;
using LorreTro.UI.WinForms.Controls.Common;
using LorreTro.UI.WinForms.DialogForms;
using LorreTro.Virtualization.Exceptions;
using log4net;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;
using User = LorreTro.Manager.Interfaces.User;
using VmInfoExtended = LorreTro.FileExplorer.Service.Management.Interfaces.VmInfoExtended;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class DevxHyperVManagerPlugin : EmptyPlugin
    {
        #region Actions

        #region Create checkpoint


        #endregion

        #region _onIdle

        #region Methods


        #endregion

        #endregion

        #region RegisterClusterNodesUpdatedEvent

        #region Methods


        #endregion

        #endregion

        #region RegisterVmStatusChangedEvent

        #region Methods

        private void OnVmStatusChanged(object sender, VmStatusChangedEventArgs e)
        {
            VmInfoExtended extended;

            // Find vm in list.
            var vm = _vmInfoList.FirstOrDefault(item => item.Host.Id == e.Host.Id && item.VmId == e.VmId);
            if (vm != null)
            {
                vm.State = e.State;
                vm.HeartBeat = e.HeartbeatStatus;
                extended = View.UpdateVm(vm);

                // Only a change to the selected VM triggers an object-change refresh; other VMs
                // are updated in the grid row alone.
                if (vm == View.SelectedVm)
                    OnObjectChanged(true);
            }
        }


        #endregion

        #endregion

        #region RegisterVmListChangedEvent

        #region Methods


        #endregion

        #endregion

        #region GuestConsole

        private async void buttonExtConsole_Click(object sender, EventArgs e)
        {
            // Because of ConfigureAwait(false), nothing after this await is guaranteed to run on
            // the UI thread; nothing follows it here.
            await ProcessActionAsync("GuestConsole").ConfigureAwait(false);
        }

        #endregion

        #region RegisterObjectChangedEvent

        #region Methods
        private async void OnObjectChanged(bool isActive)
        {
            await MyOnObjectChanged().ConfigureAwait(false);
        }

        #endregion

        #endregion
        #endregion

        private async void OnVmStateChanged(object sender, VmStateChangedEventArgs e)
        {
            // Events from hosts that are not selected are dropped, so no toolbar or container
            // refresh happens for them.
            if (IsHostSelected(e.Host))
            {
                // The _vmCommandState.RemoveIfNeeded(vmInfo); works only for selected 
                var vmInfo = new VMInfo(e.Host, e.VmId) { VmState = e.State };

                // Reflection reads the private _vmInfoList field and then its inner _list field to
                // reach the SynchronizedView snapshot; renaming either field makes GetField return
                // null.
                var f = this.GetType().GetField("_vmInfoList", BindingFlags.NonPublic | BindingFlags.Instance);
                var l = f.GetValue(this);
                var ff = l.GetType().GetField("_list", BindingFlags.NonPublic | BindingFlags.Instance);
                var list = ((SynchronizedView<VMInfo>)ff.GetValue(l)).GetView();

                VMInfo foundvmInfo = null;
                foundvmInfo = list.FirstOrDefault(v => v.VmId == e.VmId);
                if (null != foundvmInfo)
                {
                    foundvmInfo.VmState = e.State;
                    try
                    {
                        // The generation number is turned into display text, for example 2 becomes
                        // "2 Generation"; if the WMI query throws for any reason, the text is
                        // cleared instead.
                        foundvmInfo.Generation = await e.Host.HyperVManager.WmiFacade.GetGenerationAsync(e.VmId) + " Generation";
                    }
                    catch (System.Exception)
                    {
                        foundvmInfo.Generation = "";
                    }
                }

                // The command state is cleared using the newly built VMInfo, which carries the
                // event's host, id and state, not the cached entry.
                _vmCommandState.RemoveIfNeeded(vmInfo);
                UpdateToolbar();
                UpdateContainers();
            }
        }

        private void OnVmListChanged(object sender, VmListChangedEventArgs e)
        {
            // Work is queued through _uiFactory, so the handler returns at once and the reload
            // runs later.
            _uiFactory.StartNew(() =>
            {
                if (IsHostSelected(e.Host))
                {
                    // Data is reloaded before the view is cleared.
                    UpdateData();
                    ClearView();
                }
            });
        }

        public override async void OnObjectChanged(bool isActive)
        {
            // When the selection is not the standard host list view, calls are reset and the view
            // is cleared even while the plugin is inactive.
            if (!(View.SelectionType == HostSelectionMode.STANDARD_HOST_LIST_VIEW))
            {
                InitCalls();
                ClearView();
            }
            if (isActive)
            {
                ResetViews();
                InitGridView();
                InitCalls();
                // Order matters
                await UpdateDataAsync();
                RegisterFilteringColumns();
                if (ApplicationData.Current.RoamingSettings.GetValueOrDefault(ShowGroupPanelSettingName, false))
                    gridViewVmList.OptionsView.ShowGroupPanel = true;
                // The status column may be missing, so its visibility is only set when it exists;
                // if the setting is absent, it is hidden by default.
                if (gridViewVmList.Columns.ColumnByFieldName(nameStatusInfo) != null)
                    gridViewVmList.Columns.ColumnByFieldName(nameStatusInfo).Visible = ApplicationData.Current.RoamingSettings.GetValueOrDefault(ErrorColumnEnabled, false);
                gridViewVmList.OptionsView.ColumnAutoWidth = ApplicationData.Current.RoamingSettings.GetValueOrDefault(ColumnsUseAutoWidthSettingName, false);
            }
        }

        private async Task DeleteVmAndDisks(VMInfo vm, IReadOnlyCollection<string> disks)
        {
            // A null VM or a null disk list returns silently, with no message shown.
            if (null == vm || null == disks)
            {
                return;
            }
            // The host decides whether deletion is allowed; if it refuses, the user sees an error
            // and nothing is deleted.
            if (!await vm.Host.HyperVManager.CanChangeVmStateAsync(vm.VmId, VmAction.Delete))
            {
                ShowMessageBox("Unable to delete the virtual machine.", MessageBoxIcon.Error);
                return;
            }
            try
            {
                var fileManager = new VirtualFileManage(vm.Host.HyperVManager);
                await fileManager.DeleteVmAndDisksAsync(vm.VmId, disks);
                // The selected VM is resynced only after deletion succeeds; a failure skips it and
                // is shown through ExceptionBox.
                await SyncSelectedVm2Host();
            }
            catch (Exception exception)
            {
                ExceptionBox.ProcessException(new[] {exception}, "Delete VM and disks failed.");
            }
        }
    }
}
