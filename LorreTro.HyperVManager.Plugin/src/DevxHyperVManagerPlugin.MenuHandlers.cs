/*
 * Handles the toolbar and context-menu commands of the virtual-machine grid: editing, integration
 * services, host and storage moves, cluster membership, clone and export, IP settings, replication
 * and RDP connections. Most handlers follow the same path: GetVmInfosFromSender resolves the
 * selected VMs, the selection count is checked, a dialog collects input under a wait cursor, a
 * VMInfo, HyperVManager or VmReplicationInfo call does the work, and OnObjectChanged(true)
 * refreshes the view. Replication handlers run their calls on the thread pool and marshal message
 * boxes and refreshes back through Control.Invoke, usually after a short pause. The replication
 * submenu shows only the actions that match the VM's current replication state, read when the
 * drop-down opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using LorreTro.HyperVManager.Plugin.Properties;
using LorreTro.Manager.Common;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.Manager.Tools.Env;
using LorreTro.Manager.Tools.Styles;
using LorreTro.Manager.Tools.Styles.WinForms;
using LorreTro.Manager.UI.Button;
using LorreTro.Manager.UI.Grid;
using LorreTro.Manager.Virtualization;
using LorreTro.UI.Common;
using LorreTro.Virtualization;
using log4net;
using System.Security;
using LorreTro.Helpers;
using LorreTro.RemoteConnection;
using DevExpress.XtraGrid.Views.Base;
using LorreTro.Virtualization.Replication;
using DialogResult = System.Windows.Forms.DialogResult;
using Cursors = System.Windows.Forms.Cursors;

namespace LorreTro.HyperVManager.Plugin
{
  public partial class DevxHyperVManagerPlugin : EmptyPlugin
  {
    /// <summary>
    /// Opens the edit dialog for exactly one selected VM and, if the user confirms, awaits
    /// SaveEditVm with the edited dialog and the original VMInfo. Any exception is logged and not
    /// shown to the user.
    /// </summary>
    private async Task EditVmAsync(object sender)
    {
      var vmInfos = GetVmInfosFromSender(sender);

      // Editing works on a single VM only; an empty selection or a multiple selection returns
      // without any UI.
      if (vmInfos == null || vmInfos.Count != 1)
        return;

      var vmInfo = vmInfos.Single();

      // The cursor in use before the handler runs is kept so it can be restored; if it is null,
      // Cursors.Default is used instead.
      System.Windows.Forms.Cursor prevCursor = System.Windows.Forms.Cursor.Current;
      EditVm editVm = null;

      try
      {
        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
        // The connection-type combo box is preselected from the global setting, with index 0 when
        // the setting has never been stored.
        editVm = new EditVm(this.HyperVManager, vmInfo)
        {
          ConnectionTypeComboBox = { SelectedIndex = SettingsGlobal.GetInt("HyperVVmManagerConnectionType", 0) }
        };
        // The wait cursor covers only the dialog's construction and is reset before the modal
        // dialog appears.
        System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;


        editVm.ShowDialog();
        // The chosen connection type is stored however the dialog closed, so it is remembered even
        // when the user cancels.
        SettingsGlobal.Put("HyperVVmManagerConnectionType", editVm.ConnectionTypeComboBox.SelectedIndex);

        // save VM info if it was changed

        if (editVm.DialogResult != DialogResult.OK)
          return;

        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

        // The wait cursor stays up during the save; the finally block restores it once the await
        // completes or throws.
        await SaveEditVm(editVm, vmInfo);

      }
      catch (Exception exception)
      {
        Log.Error("EditVmAsync unhandled error", exception);
      }
      finally
      {
        System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;
      }
    }


    /// <summary>
    /// Exceptions are logged and shown; the cursor is restored and the dialog disposed on every
    /// path.
    /// </summary>
    private async void toolStripButtonIntegrationsServices_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);

      // Unlike editing, this command takes one or more VMs and passes the whole list to the
      // dialog.
      if (vmInfos == null || vmInfos.Count <= 0)
        return;

      System.Windows.Forms.Cursor prevCursor = System.Windows.Forms.Cursor.Current;
      ManageIntegrationServices manageIntegrationServicesGrid = null;
      try
      {
        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
        manageIntegrationServicesGrid = new ManageIntegrationServices(this.HyperVManager, vmInfos);
        System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;

        manageIntegrationServicesGrid.ShowDialog();

        #region Save integrations if Save clicked
        if (manageIntegrationServicesGrid.DialogResult != DialogResult.OK)
          return;

        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

        // SaveGridChanges returns one message per failed change; for example, two failures are
        // joined with a newline and shown together in a single warning box.
        List<string> errorList = await manageIntegrationServicesGrid.SaveGridChanges();

        if (errorList.Count > 0)
          System.Windows.Forms.MessageBox.Show(string.Join("\n", errorList), ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

        System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;

        #endregion
      }
      catch (Exception exception)
      {
        Log.Error("Integration services save failed", exception);
        System.Windows.Forms.MessageBox.Show(exception.Message, ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      finally
      {
        System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;
        manageIntegrationServicesGrid?.Dispose();
      }
    }


    /// <summary>
    /// Moves each selected VM, asking for a destination once per VM. A running VM is stopped only
    /// after a destination is chosen, so cancelling the dialog leaves it running.
    /// </summary>
    private async Task MoveVmsAsync(object sender)
    {
      var vmInfos = GetVmInfosFromSender(sender);

      if (vmInfos == null || vmInfos.Count <= 0)
        return;

      // The cursor is restored by the outer finally, which also covers the early return when the
      // user answers No.
      System.Windows.Forms.Cursor prevCursor = System.Windows.Forms.Cursor.Current;

      try
      {
        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
        // The confirmation is asked once for the whole selection, before any destination dialog is
        // shown.
        var messageBoxResult = System.Windows.Forms.MessageBox.Show("VM live migration process may take some time. Do you wish to proceed?",
                          ProductInfo.GetProductName(),
                          MessageBoxButtons.YesNo,
                          MessageBoxIcon.Question);
        if (messageBoxResult != DialogResult.Yes)
          return;
        // The owning form, if it is a Form, stays minimized for the whole loop and is restored by
        // the inner finally even if the loop throws.
        Form parent = this.Owner as Form;

        if (parent != null)
          parent.WindowState = FormWindowState.Minimized;

        try
        {
          // Failures are collected per VM so that one failing move does not stop the remaining VMs
          // from being processed.
          List<string> arrErr = new List<string>();


          foreach (VMInfo vmInfo in vmInfos)
          {
            // Move VM
            try
            {
              using (var dlgReadOnly = new ReadOnlyListBrowseDialog
              {
                Host = this.HyperVManager.Host,
                Title = "Select Destination",
                Text = "Select host to which VM will be moved",
              })
              {
                if (dlgReadOnly.ShowDialog() == DialogResult.OK && dlgReadOnly.Selected != null)
                {
                  // The selected item is expected to be a tuple describing the destination host,
                  // and it is passed unchanged to VmMove.
                  Tuple<string, HyperVType, string> hostTuple = dlgReadOnly.Selected as Tuple<string, HyperVType, string>;

                  // Offline and paused VMs are moved as they are; every other state, for example
                  // Running, is stopped first.
                  if (vmInfo.State != VMState.Offline && vmInfo.State != VMState.Paused)
                    await StopVM(this.HyperVManager, vmInfo);

                  HyperVManager.VmMove(hostTuple, vmInfo);
                  // Once VmMove returns, the VM is dropped from the manager's cache for the source
                  // host.
                  this.HyperVManager.RemoveFromCache(vmInfo);
                }
              }
            }
            catch (Exception exception)
            {
              arrErr.Add("VM: " + vmInfo.Name + " Error:" + exception.Message);
            }
          }

          // Each collected error gets its own message box, so three failed VMs produce three boxes
          // shown one after another.
          if (arrErr.Count > 0)
            foreach (string err in arrErr)
              System.Windows.Forms.MessageBox.Show(err, ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
          if (parent != null)
            parent.WindowState = FormWindowState.Normal;
        }
      }
      finally
      {
        System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;
      }
    }

    /// <summary>
    /// Moves the storage of each selected VM, with its own storage dialog per VM, after a single
    /// confirmation. Errors are collected per VM and shown after the loop, one box each.
    /// </summary>
    private async Task MoveStorageAsync(object sender)
    {
      var arrVm = GetVmInfosFromSender(sender);

      if (arrVm == null || arrVm.Count <= 0)
        return;

      System.Windows.Forms.Cursor prevCursor = System.Windows.Forms.Cursor.Current;

      try
      {
        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
        var messageBoxResult = System.Windows.Forms.MessageBox.Show("VM migration storage process may take some time. Do you wish to proceed?",
          ProductInfo.GetProductName(),
          MessageBoxButtons.YesNo,
          MessageBoxIcon.Question);

        if (messageBoxResult != DialogResult.Yes)
          return;

        List<string> arrErr = new List<string>();

        foreach (VMInfo vmInfo in arrVm)
        {
          // Move VM
          try
          {
            var moveStorageControl = new MoveStorageControl(vmInfo, HyperVManager.Host);

            // Cancelling one VM's storage dialog skips only that VM; the loop continues with the
            // next one.
            if (moveStorageControl.ShowDialog() != DialogResult.OK)
              continue;

            var parent = this.Owner as Form;
            // The VM is stopped before its storage is moved, whatever its state; MoveVmsAsync
            // instead skips offline and paused VMs.
            await StopVM(this.HyperVManager, vmInfo);
            DialogResult result;

            // The owner is minimized only around the storage move itself, not while the dialogs
            // are shown.
            if (parent != null)
            {
              parent.WindowState = FormWindowState.Minimized;
              // The source host tuple is read from the Tag of the dialog's source-host button, and
              // the target layout comes from MovedStorageInfo.
              result = await vmInfo.MoveStorageAsync(moveStorageControl.btnSelectSourceHost.Tag as Tuple<string, HyperVType, string>, moveStorageControl.MovedStorageInfo);
              parent.WindowState = FormWindowState.Normal;
            }
            else
              result = await vmInfo.MoveStorageAsync(moveStorageControl.btnSelectSourceHost.Tag as Tuple<string, HyperVType, string>, moveStorageControl.MovedStorageInfo);
            // The view is refreshed only when the move reports OK; other results pass silently.
            if (result == DialogResult.OK)
              OnObjectChanged(true);
          }
          catch (Exception exception)
          {
            arrErr.Add("VM: " + vmInfo.Name + " Error:" + exception.Message);
          }
        }

        if (arrErr.Count > 0)
          foreach (string err in arrErr)
            System.Windows.Forms.MessageBox.Show(err, ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      finally
      {
        System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;
      }
    }

    /// <summary>
    /// Adds one selected VM to a cluster chosen in a dialog, and refreshes the view when the
    /// operation reports OK. The command is blocked in the free version through the ClusterCreate
    /// feature check.
    /// </summary>
    private async Task AddVmToClusterAsync(object sender)
    {
      if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.ClusterCreate))
        return;

      var vmInfos = GetVmInfosFromSender(sender);

      if (vmInfos == null || vmInfos.Count != 1)
        return;

      VMInfo vmInfo = vmInfos.Single();

      if (vmInfo == null)
        return;

      System.Windows.Forms.Cursor prevCursor = System.Windows.Forms.Cursor.Current;

      try
      {
        // Hardware information is gathered before the dialog opens, so the dialog can be built
        // from it.
        HardwareInfo hardwareInfo = GetHardware(vmInfo);

        using (var addVMToCluster = new AddVMToCluster(hardwareInfo))
          if (addVMToCluster.ShowDialog() == DialogResult.OK)
          {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            // The cluster name is taken from the text of the dialog's cluster-select button,
            // together with the highly-available flag.
            DialogResult result = await vmInfo.AddVMToClusterAsync(
                addVMToCluster.btnSelectCluster.Text,
                addVMToCluster.cbMakeClusterHighlyAvailable.Checked);

            // The cursor is restored before the refresh; the finally block restores it again on
            // the cancel and exception paths.
            System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;
            if (result != DialogResult.OK) return;
            OnObjectChanged(true);

          }
      }
      catch (Exception exception)
      {
        Log.Error("AddVmToClusterAsync unhandled error", exception);
      }
      finally
      {
        System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;
      }
    }

    /// <summary>
    /// Removes one selected VM from its cluster after a Yes/No confirmation, under the same
    /// ClusterCreate licence check as adding. Errors are logged only.
    /// </summary>
    private async Task RemoveVmFromClusterAsync(object sender)
    {
      if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.ClusterCreate))
        return;

      var vmInfos = GetVmInfosFromSender(sender);

      if (vmInfos == null || vmInfos.Count != 1)
        return;

      var vmInfo = vmInfos.Single();

      if (vmInfo == null)
        return;

      System.Windows.Forms.Cursor prevCursor = System.Windows.Forms.Cursor.Current;

      try
      {
        var messageBoxResult = System.Windows.Forms.MessageBox.Show(
          "You are about to remove a VM from the cluster. This action will lead to the VM unavailability while the operation is being performed. Do you wish to proceed?",
          ProductInfo.GetProductName(),
          MessageBoxButtons.YesNo,
          MessageBoxIcon.Question);

        if (messageBoxResult != DialogResult.Yes)
          return;

        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

        // The wait cursor is shown only after the user agrees, so the confirmation box appears
        // with the normal cursor.
        DialogResult result = await vmInfo.RemoveVMFromClusterAsync();

        System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;
        if (result != DialogResult.OK) return;
        OnObjectChanged(true);
      }
      catch (Exception exception)
      {
        Log.Error("RemoveVmFromClusterAsync unhandled error", exception);
      }
      finally
      {
        System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;
      }
    }

    /// <summary>
    /// Reapplies cluster settings for one selected VM; the dialog supplies only the
    /// highly-available flag. Being async void, it returns to its caller at the first await.
    /// </summary>
    private async void UpdateVmFromCluster(object sender)
    {
      if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.ClusterCreate))
        return;

      var vmInfos = GetVmInfosFromSender(sender);

      if (vmInfos == null || vmInfos.Count != 1)
        return;

      var vmInfo = vmInfos.Single();

      if (vmInfo == null)
        return;

      System.Windows.Forms.Cursor prevCursor = System.Windows.Forms.Cursor.Current;

      try
      {
        // The whole operation stays inside the using block, so the dialog is disposed only after
        // the await and the refresh finish.
        using (var addVmToCluster = new UpdateVMFromCluster(vmInfo))
          if (addVmToCluster.ShowDialog() == DialogResult.OK)
          {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            DialogResult result = await vmInfo.UpdateVMFromClusterAsync(
              addVmToCluster.cbMakeClusterHighlyAvailable.Checked);

            System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;
            if (result != DialogResult.OK) return;
            OnObjectChanged(true);
          }
      }
      catch (Exception exception)
      {
        Log.Error("UpdateVMFromCluster unhandled error", exception);
      }
      finally
      {
        System.Windows.Forms.Cursor.Current = prevCursor ?? Cursors.Default;
      }
    }

    private void cloneToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Clone(sender);
    }

    /// <summary>
    /// Shows the export dialog for exactly one VM under the VmCloneExport licence check. The view
    /// is not refreshed afterwards, whatever the dialog result; exceptions are logged and shown.
    /// </summary>
    private void Export(object sender)
    {
      if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.VmCloneExport)) return;

      var vmInfos = GetVmInfosFromSender(sender);

      if (vmInfos == null || vmInfos.Count != 1)
        return;

      var vmInfo = vmInfos.Single();

      try
      {
        using (var exportVm = new ExportVm(this.HyperVManager, vmInfo))
        {
          exportVm.ShowDialog();
        }
      }
      catch (Exception exception)
      {
        Log.Error("Export failed", exception);
        System.Windows.Forms.MessageBox.Show(exception.Message, ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }

    /// <summary>
    /// Shows the clone dialog for exactly one VM under the same VmCloneExport licence check as
    /// export, and refreshes the view only when the dialog returns OK.
    /// </summary>
    private void Clone(object sender)
    {
      if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.VmCloneExport)) return;

      var vmInfos = GetVmInfosFromSender(sender);

      if (vmInfos == null || vmInfos.Count != 1)
        return;

      var vmInfo = vmInfos.Single();

      try
      {
        using (var cloneVm = new CloneVm(this.HyperVManager, vmInfo))
        {
          if (cloneVm.ShowDialog() == DialogResult.OK)
            OnObjectChanged(true);
        }
      }
      catch (Exception exception)
      {
        Log.Error("Clone failed", exception);
        System.Windows.Forms.MessageBox.Show(exception.Message, ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }

    private void toolStripButtonClone_Click(object sender, EventArgs e)
    {
      Clone(sender);
    }

    private async void toolStripButtonMoveStorage_Click(object sender, EventArgs e)
    {
      await MoveStorageAsync(sender);
    }

    private async void moveVMStorageToolStripMenuItem_Click(object sender, EventArgs e)
    {
      await MoveStorageAsync(sender);
    }

    private async void addVMToClusterToolStripMenuItem_Click(object sender, EventArgs e)
    {
      await AddVmToClusterAsync(sender);
    }

    private async void removeVMFromClusterToolStripMenuItem_Click(object sender, EventArgs e)
    {
      await RemoveVmFromClusterAsync(sender);
    }

    /// <summary>
    /// UpdateVmFromCluster is async void, so this handler returns as soon as that method reaches
    /// its first await.
    /// </summary>
    private void updateVMToolStripMenuItem_Click(object sender, EventArgs e)
    {
      UpdateVmFromCluster(sender);
    }

    private void toolStripButtonMoveWizard_Click(object sender, EventArgs e)
    {
      MoveWizard(sender);
    }

    /// <summary>
    /// Opens the move wizard for exactly one VM under the VmMove licence check; the wizard does its
    /// own work, and no refresh follows here.
    /// </summary>
    private void MoveWizard(object sender)
    {
      if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.VmMove)) return;

      var vmInfos = GetVmInfosFromSender(sender);

      if (vmInfos == null || vmInfos.Count != 1)
        return;

      var vmInfo = vmInfos.Single();

      using (var move = new Move(this.HyperVManager, vmInfo))
      {
        move.ShowDialog();
      }
    }

    private void moveWizardToolStripMenuItem_Click(object sender, EventArgs e)
    {
      MoveWizard(sender);
    }

    /// <summary>
    /// Applies one static IP configuration, entered once, to every selected VM.
    /// </summary>
    private async void setIPAddressToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);

      // One or more VMs are accepted, and the whole list goes to the SetIPAddress extension in a
      // single call.
      if (vmInfos == null || vmInfos.Count < 1)
        return;

      using (var setIPAddress = new SetIPAddress())
        if (setIPAddress.ShowDialog() == DialogResult.OK)
        {
          System.Windows.Forms.Cursor prevCursor = System.Windows.Forms.Cursor.Current;
          try
          {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            var breakOnError = setIPAddress.BreakOnErrorCheckBox.Checked;

            // The network key is read only when a network is selected; otherwise null is passed.
            var errors = await vmInfos.SetIPAddress(setIPAddress.Ip1TextBox.Text, setIPAddress.Ip2TextBox.Text, setIPAddress.Ip3TextBox.Text, setIPAddress.Ip4TextBox.Text, 
              (uint) setIPAddress.CidrSpinEdit.Value, setIPAddress.GatewayTextBox.Text, setIPAddress.PrimaryDnsTextBox.Text, setIPAddress.SecondaryDnsTextBox.Text, 
              setIPAddress.NetworkComboBoxEdit.EditValue != null, setIPAddress.NetworkComboBoxEdit.EditValue != null ? ((KeyValuePair<string, string>)setIPAddress.NetworkComboBoxEdit.EditValue).Key : null, 
              breakOnError, setIPAddress.ProcessInactiveNics.Checked);

            // Only the first entry of the returned error list is shown, even when several VMs
            // failed.
            if (errors.Errors.Any())
              System.Windows.Forms.MessageBox.Show(errors.Errors[0], ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
          catch (Exception exception)
          {
            System.Windows.Forms.MessageBox.Show(exception.Message, ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
          finally
          {
            // The earlier cursor is restored as it was, without the Default fallback the other
            // handlers use.
            System.Windows.Forms.Cursor.Current = prevCursor;
          }
        }
    }

    /// <summary>
    /// Only the replication tab reacts: with exactly one VM selected its panel is filled, otherwise
    /// the panel is cleared.
    /// </summary>
    private void tabControlInfo_Selected(object sender, TabControlEventArgs e)
    {
      if (e.TabPage == tabPageReplication)
      {
        var vmInfos = GetSelectedVmInfos();
        // The token is read from the shared object-changed source at the moment the tab is
        // selected and is passed to the panel update.
        var cancellationToken = _cancellationTokenSourceObjectChanged.Token;
        if (vmInfos == null || vmInfos.Count != 1)
          ClearReplicationInfoPanel();
        else
        {
          var vmInfo = vmInfos.Single();
          // The panel update is started without being awaited, so the tab switch completes at
          // once.
          UpdateReplicationInfoPanelAsync(vmInfo, cancellationToken);
        }
      }
    }

    /// <summary>
    /// Enables replication for the single selected VM toward the replica server found by
    /// ReplicaServerDnsName. The whole body runs on the thread pool; every message box and refresh
    /// is sent to the UI thread through Invoke.
    /// </summary>
    private async void enableReplicationToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);
      var vmInfo = vmInfos.Single();

      await Task.Run(() =>
      {
        // Abort is the default so that any exit before a result arrives, including the
        // missing-destination return, skips the refresh in the finally block.
        var dialogResult = DialogResult.Abort;

        try
        {
          System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;


          var uriReplica = ReplicaServerDnsName(vmInfo);
          // The replica server name is resolved to a server host; a host of any other type becomes
          // null here and is treated as not found.
          var destination = vmInfo.Host.PluginHost.GetSpecificTypeHost(HyperVType.Server, uriReplica) as LorreTro.Virtualization.Server.HardwareServer;
          if (destination == null)
          {
            Log.Error($"Can not retrieve replica server information ({uriReplica})");

            this.Invoke(new MethodInvoker(delegate
            {
              System.Windows.Forms.Cursor.Current = Cursors.Default;
              System.Windows.Forms.MessageBox.Show($"There is an error while configuring VM {vmInfo.Name}, Can not retrieve replica server information ({uriReplica})", "galtavex V Manager Replication",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }));
            // Returning here still runs the finally block, which resets the cursor but skips the
            // refresh because the result is still Abort.
            return;
          }
          var destinationHostName = destination.DnsName;

          // Source and destination are passed as host object path and DNS name; the returned tuple
          // carries a DialogResult and a message.
          var enableResult = VmReplicationInfo.EnableReplication(vmInfo.Host.GetHostObjectPath(), vmInfo.Host.FqdnName, vmInfo.VmId, destination.GetHostObjectPath(), destinationHostName);
          dialogResult = enableResult.dialogResult;

          // OK starts the initial replication at once; Abort shows the returned message; any other
          // result shows nothing but still refreshes.
          if (dialogResult == DialogResult.OK)
            EnableReplication.InitiateReplication(vmInfo.Host.GetHostObjectPath(), vmInfo.Host.FqdnName, vmInfo.VmId);
          else if (dialogResult == DialogResult.Abort)
            this.Invoke(new MethodInvoker(
              delegate
              {
                System.Windows.Forms.MessageBox.Show(enableResult.message, "galtavex V Manager Replication",
                  MessageBoxButtons.OK, MessageBoxIcon.Error);
              }));
        }
        finally
        {
          // The refresh delegate sleeps one second on the UI thread before OnObjectChanged, giving
          // the host time before the state is read back.
          if (dialogResult != DialogResult.Abort)
          {
            this.Invoke(new MethodInvoker(
              delegate
              {
                System.Threading.Thread.Sleep(1000);
                OnObjectChanged(true);
              }));
          }
          this.Invoke(new MethodInvoker(
            delegate
            {
              System.Windows.Forms.Cursor.Current = Cursors.Default;
            }));
        }
      });

    }

    /// <summary>
    /// Disables replication for the single selected VM on a background task, then waits two seconds
    /// on the UI thread and refreshes the view.
    /// </summary>
    private async void removeReplicationToolStripMenuItem_Click(object sender, EventArgs e)
    {

      var vmInfos = GetVmInfosFromSender(sender);
      var vmInfo = vmInfos.Single();

      try
      {
        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;


        await Task.Factory.StartNew(() =>
        {
          VmReplicationInfo.DisableReplication(vmInfo.Host.GetHostObjectPath(),
              vmInfo.Host.FqdnName, vmInfo.VmId);
          this.Invoke(new MethodInvoker(
            delegate
            {
              System.Threading.Thread.Sleep(2000);
              OnObjectChanged(true);
            }));
        });
      }
      finally
      {

        System.Windows.Forms.Cursor.Current = Cursors.Default;

      }
    }

    /// <summary>
    /// Reads the VM from the grid's focused row instead of from the sender; a view that is not a
    /// GridView, a row that is not a string/object tuple, or a non-VM item ends the handler
    /// silently.
    /// </summary>
    private async void viewReplicationHealthToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (!(gridControl.MainView is GridView view)) return;
      if (!(view.GetFocusedRow() is Tuple<string, object> focusedRow)) return;
      if (!(focusedRow.Item2 is VMInfo rowInfo)) return;
      
      using (var repInfo = new ReplicationHealthDialog(this.HyperVManager, rowInfo))
        repInfo.ShowDialog();
    }

    /// <summary>
    /// Extends replication for the single selected VM. The extension query runs on the thread pool,
    /// and the wizard opens on the UI thread only when the query returns Ok.
    /// </summary>
    private async void extendReplicationToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);
      var vmInfo = vmInfos.Single();

      await Task.Run(() => {

        var parametersList = VmReplicationInfo.EnableExtendedReplication(vmInfo.Host.GetHostObjectPath(), vmInfo.Host.FqdnName, vmInfo.VmId);

        // Ok opens the wizard, which refreshes when it closes; InvalidOperation starts the initial
        // replication instead; other codes do nothing more than the refresh below.
        if (parametersList.errCode == (uint)ExtendReplicationResult.Ok)
          this.Invoke(new MethodInvoker(delegate
          {
            var wizard = new ExtendingWizardDialogs(parametersList, vmInfo.Host.GetHostObjectPath(),
              vmInfo.HostName, vmInfo.VmId);
            wizard.ShowDialog();

            OnObjectChanged(true);
          }));
        else if (parametersList.errCode == (uint)ExtendReplicationResult.InvalidOperation)
          EnableReplication.InitiateReplication(vmInfo.Host.GetHostObjectPath(), vmInfo.Host.FqdnName, vmInfo.VmId);


        // Every non-Ok code, InvalidOperation included, ends with a one-second pause and a refresh
        // on the UI thread.
        if (parametersList.errCode != (uint)ExtendReplicationResult.Ok)
          this.Invoke(new MethodInvoker(
            delegate
            {
              System.Threading.Thread.Sleep(1000);
              OnObjectChanged(true);
            }));
      });
    }
    /// <summary>
    /// Sets which replication submenu items are visible from the selected VM's current replication
    /// mode and state. Both the failover and test-failover checks depend on the VM being a
    /// replicating recovery copy.
    /// </summary>
    private void ReplicationToolStripMenuItemDropDownOpening(object sender, EventArgs e)
    {
      try
      {
        var vmInfos = GetVmInfosFromSender(sender);
        var vmInfo = vmInfos.Single();

        var scope = vmInfo.Scope;
        var replicationInfo = VmReplicationInfo.GetVmReplicationDataAsync(scope, vmInfo.VmId, vmInfo.Host.GetHostObjectPath(scope),
          vmInfo.Host.FqdnName).GetResult();

        // For example, a VM in Recovery mode whose state is Replicating shows Failover, and shows
        // Test Failover only when no test replica exists yet.
        var isInFailover = replicationInfo.ReplicationState == ReplicationState.Replicating
                           && replicationInfo.Mode == ReplicationSettingsMode.Recovery;

        // The test-replica lookup runs only for a VM in failover, so Stop Test Failover cannot
        // appear for any other VM.
        var isTestReplicaPresent = isInFailover && HyperVManager.IsTestReplicaPresent(vmInfo);

        failoverToolStripMenuItem.Visible = isInFailover;
        testFailoverToolStripMenuItem.Visible = isInFailover && !isTestReplicaPresent;
        stopTestFailoverToolStripMenuItem.Visible = isTestReplicaPresent;

        // Remove Recovery Points and Cancel Failover share one condition: a recovery-mode VM in
        // the FailedOver state.
        removeRecPointsToolStripMenuItem.Visible = replicationInfo.ReplicationState == ReplicationState.FailedOver
                                                   && replicationInfo.Mode == ReplicationSettingsMode.Recovery;

        reverseReplicationToolStripMenuItem.Visible = replicationInfo.Mode == ReplicationSettingsMode.Recovery
                           && (replicationInfo.ReplicationState == ReplicationState.FailedOver ||
                               replicationInfo.ReplicationState == ReplicationState.FailedOverWaitingCompletion);

        cancelFailoverToolStripMenuItem.Visible = replicationInfo.ReplicationState == ReplicationState.FailedOver
                         && replicationInfo.Mode == ReplicationSettingsMode.Recovery;

        plannedFailoverToolStripMenuItem.Visible =
          replicationInfo.Mode == ReplicationSettingsMode.Primary &&
          replicationInfo.ReplicationState == ReplicationState.Replicating;

        cancelPlannedFailoverToolStripMenuItem.Visible =
          replicationInfo.Mode == ReplicationSettingsMode.Primary &&
          replicationInfo.ReplicationState == ReplicationState.FailoverInProgress;

        // Extend Replication appears only for a replicating VM whose extended type is Secondary.
        extendReplicationToolStripMenuItem.Visible = replicationInfo.ReplicationState == ReplicationState.Replicating &&
                                                     replicationInfo.ReplicaExtendedType == ReplicaExtended.Secondary;

        pauseReplicationToolStripMenuItem.Visible = replicationInfo.ReplicationState == ReplicationState.Replicating;
        // Extended-replica items require an ExtendedReplica object; without one they are all
        // hidden.
        pauseExtendedReplicationToolStripMenuItem.Visible = replicationInfo.ExtendedReplica != null &&
                                                            replicationInfo.ExtendedReplica.ReplicationState ==
                                                            ReplicationState.Replicating;

        resumeReplicationToolStripMenuItem.Visible =
          replicationInfo.ReplicationState == ReplicationState.Paused ||
          replicationInfo.ReplicationState == ReplicationState.Suspended;

        resumeExtendedReplicationToolStripMenuItem.Visible = replicationInfo.ExtendedReplica != null &&
                                                             replicationInfo.ExtendedReplica.ReplicationState ==
                                                             ReplicationState.Paused;

        startInitialReplicationToolStripMenuItem.Visible =
          replicationInfo.Mode == ReplicationSettingsMode.Primary &&
          replicationInfo.ReplicationState == ReplicationState.ReadyForInitialization;

        startInitialExtendedReplicationToolStripMenuItem.Visible =
          replicationInfo.ExtendedReplica != null &&
          replicationInfo.ExtendedReplica.ReplicationState == ReplicationState.ReadyForInitialization;
      }
      catch (Exception exception)
      {
        // On failure the error is logged and every item keeps the visibility it had from the
        // previous opening.
        Log.Error(exception);
      }
    }

    /// <summary>
    /// Runs a failover for exactly one selected grid row, with options chosen in a failover dialog;
    /// the failback preparation runs on a background task and reports through the UI thread.
    /// </summary>
    private async void failoverToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (!(sender is ToolStripMenuItem)) return;

      // The grid view comes from the GridViewMenu stored in the Tag of the context menu that owns
      // the clicked item.
      DevExpress.XtraGrid.Menu.GridViewMenu menu = ((sender as ToolStripMenuItem).Owner as ContextMenuStrip).Tag as DevExpress.XtraGrid.Menu.GridViewMenu;
      GridView view = menu.View;

      var indexes = view.GetSelectedRows();
      // Failover works on exactly one selected row; none or several rows end the handler.
      if (indexes == null || indexes.Length != 1)
        return;

      if (!(view.GetRow(indexes[0]) is Tuple<string, object> row))
        return;

      var vm = row.Item2 as VMInfo;

      using (var failoverForm = new FailoverForm())
        if (failoverForm.ShowDialog() == DialogResult.OK)
        {
          System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
          String message = "";

          var scope = vm.Scope;
          var replicationInfo = VmReplicationInfo.GetVmReplicationDataAsync(scope, vm.VmId, vm.Host.GetHostObjectPath(),
            vm.Host.FqdnName).GetResult();

          // For a VM that runs as a replica, a true result from the critical-health check ends the
          // handler with its message, or with the default text if the message is empty.
          if (replicationInfo.ReplicationRelationshipType == ReplicationRelationshipType.RunAsReplica)
            if (FailoverUtils.InitiateFailoverIfCriticalHealth(replicationInfo, scope, vm.Host.FqdnName, vm.VmId, ref message))
            {
              System.Windows.Forms.Cursor.Current = Cursors.Default;

              if (string.IsNullOrEmpty(message))
                message = "Cannot execute the Failover.";

              System.Windows.Forms.MessageBox.Show(message, "V Manager Replication", MessageBoxButtons.OK, MessageBoxIcon.Error);
              return;
            }

          try
          {
            // Awaiting the background task keeps the finally block from running until every Invoke
            // inside it has finished, because Control.Invoke waits for its delegate.
            await Task.Factory.StartNew(() =>
            {
              var prepareRes = VmReplicationInfo.PrepareFailback(vm, replicationInfo, failoverForm.TypeFailover, failoverForm.StartVmCheckBox.Checked);

              // ErrorFailoverExists is treated like Ok, so an already existing failover is
              // reported as a successful preparation.
              if (prepareRes == (uint)RepPrepareFailbackResult.Ok || prepareRes == (uint)RepPrepareFailbackResult.ErrorFailoverExists)
              {
                this.Invoke(new MethodInvoker(
                  delegate  /* DOING IN UI ONLY WHAT NEEDS TO BE DONE IN UI */
                  {
                    System.Windows.Forms.MessageBox.Show("The Failback of the VM was successfully prepared. The VM can be found in the V Manager Tree.",
                      ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Thread.Sleep(1000);
                    OnObjectChanged(true);
                  }));
              }
              else if (prepareRes == (uint)RepPrepareFailbackResult.ErrorDiskMissing)
              {
                this.Invoke(new MethodInvoker(delegate
                {
                  System.Windows.Forms.Cursor.Current = Cursors.Default;
                  System.Windows.Forms.MessageBox.Show($"Error while preparing failback, Required replica disk is missing. {Environment.NewLine}Please Check Hyper-V for further details.",
                    ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));

              }
              else if (failoverForm.cbRevOffline.Checked || failoverForm.cbRevStart.Checked)
                this.Invoke(new MethodInvoker(
                  delegate  /* DOING IN UI ONLY WHAT NEEDS TO BE DONE IN UI */
                  {
                    // When preparation fails and a keep-online or start option was chosen, the
                    // user may retry with the primary VM shut down and both options cleared.
                    if (System.Windows.Forms.MessageBox.Show(
                          "The primary VM may have many changes that would be lost if it is started only to be able to replicate the VM to the replica. Would you like to try again without selecting \"Keep Original VM online\" or \"Down Storage and Start VM\"? We will shut down the primary VM when preparing the reverse replication.",
                          ProductInfo.GetProductName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                        DialogResult.Yes)
                    {
                      failoverForm.TypeFailover = FailBackType.ShutDownPrimaryVM;
                      failoverForm.cbRevOffline.Checked = false;
                      failoverForm.cbRevStart.Checked = false;

                      // The retry runs inside the UI-thread delegate, so this second
                      // PrepareFailback call executes on the UI thread.
                      var retryRes = VmReplicationInfo.PrepareFailback(vm, replicationInfo, failoverForm.TypeFailover, failoverForm.StartVmCheckBox.Checked);

                      if (retryRes == (uint)RepPrepareFailbackResult.Ok || retryRes == (uint)RepPrepareFailbackResult.ErrorFailoverExists)
                      {
                        System.Windows.Forms.MessageBox.Show("The Failback of the VM was successfully prepared. The VM can be found in the V Manager Tree.",
                          ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        Thread.Sleep(1000);
                        OnObjectChanged(true);
                      }
                      else
                        System.Windows.Forms.MessageBox.Show("Error while preparing failback. Please check Hyper-V for further details.",
                          ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                  }));
              else
                this.Invoke(new MethodInvoker(
                  delegate  /* DOING IN UI ONLY WHAT NEEDS TO BE DONE IN UI */
                  {
                    // Any other failure ends with this generic message, shown with an information
                    // icon.
                    System.Windows.Forms.MessageBox
                      .Show("Error while preparing failback. Please check Hyper-V for further details.",
                        ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                  }));
            });
          }
          finally
          {
            // Runs whichever branch completed, so the view is paused and refreshed once more even
            // after a failed preparation.
            System.Threading.Thread.Sleep(1000);
            System.Windows.Forms.Cursor.Current = Cursors.Default;
            OnObjectChanged(true);
          }
        }
    }

    /// <summary>
    /// Starts the initial replication of the selected VM in Normal mode on a background task, then
    /// refreshes after a one-second pause on the UI thread.
    /// </summary>
    private async void startInitialReplicationToolStripMenuItem_Click(object sender, EventArgs e)
    {
      await Task.Factory.StartNew(() =>
      {

        // The selection is resolved inside the background task, after the click handler has
        // already returned to the message loop.
        var vmInfos = GetVmInfosFromSender(sender);
        var vmInfo = vmInfos.Single();

        VmReplicationInfo.StartInitialReplication(vmInfo, VmReplicationInfo.StartInitialReplicationMode.Normal);

        this.Invoke(new MethodInvoker(
          delegate  /* DOING IN UI ONLY WHAT NEEDS TO BE DONE IN UI */
          {
            System.Threading.Thread.Sleep(1000);
            OnObjectChanged(true);
          }));
      });
    }

    /// <summary>
    /// Resumes replication for the single selected VM after up to two warnings; the health check
    /// and the failback check run on the UI thread, and only the resume call runs in the
    /// background.
    /// </summary>
    private async void resumeReplicationToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);
      var vmInfo = vmInfos.Single();

      var message = "";
      // An apparent hang means the last transfer insertion did not finish within the expected
      // time.
      var repHealthWarning = VmReplicationInfo.ReplicationHealthOnstart(vmInfo);
      if (repHealthWarning == VmReplicationInfo.ResumeRepWarning.ApparentHang)
      {
        message =
          "The system detected that replication has paused because the last transfer insertion has not completed within the expected time allowance. Continuing replication now is not recommended. How would you like to continue?"
          + "\n\nYes: Continue Replication When Insertion Completes - Initiate a resynchronization. In this way, both servers are in sync at the start of the resumed replication."
          + "\nNo: Force Continue Replication Now - Resume replication immediately after the Primary Server starts up.";

        var dialogResult = System.Windows.Forms.MessageBox.Show(message, "V Manager Replication",
          MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

        // Cancel ends the handler; No refreshes the view first; Yes and No both go on to the
        // failback check below.
        if (dialogResult == DialogResult.Cancel)
          return;
        if (dialogResult == DialogResult.No)
          OnObjectChanged(true);
      }

      // A non-empty string from IsFailbackReplication marks a failback, which needs explicit
      // confirmation before the direction reverses.
      var requireAuthorization = VmReplicationInfo.IsFailbackReplication(VmReplicationInfo.ConvertToGuid(vmInfo.VmId),
        vmInfo.Host.GetHostObjectPath(), vmInfo.Host.FqdnName, false, false);

      if (!string.IsNullOrEmpty(requireAuthorization))
      {
        var dialogResult = System.Windows.Forms.MessageBox.Show(
          "You are performing a failback operation. To prevent data loss, ensure that the Replica server has the latest changes. "
          + "Click Yes to continue to resume replication, or click No if you do not wish to reverse the replication direction immediately.",
          "V Manager Replication",
          MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (dialogResult != DialogResult.Yes)
          return;
      }

      await Task.Run(() =>
     {
       var sourceHostName = vmInfo.Host.FqdnName;
       var sourceHostObjectPath = vmInfo.Host.GetHostObjectPath();
       VmReplicationInfo.ResumeReplication(sourceHostObjectPath, sourceHostName, vmInfo.VmId);
       this.Invoke(new MethodInvoker(
         delegate

         {
           System.Threading.Thread.Sleep(1000);
           OnObjectChanged(true);
         }));
     });
    }

    private async void resumeExtendedReplicationToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);
      var vmInfo = vmInfos.Single();

      await Task.Run(() =>
     {
       var sourceHostName = vmInfo.Host.FqdnName;
       var sourceHostObjectPath = vmInfo.Host.GetHostObjectPath();

       // The trailing true selects the extended replica; otherwise the call matches the plain
       // resume.
       VmReplicationInfo.ResumeReplication(sourceHostObjectPath, sourceHostName, vmInfo.VmId, true);
       this.Invoke(new MethodInvoker(
         delegate

         {
           System.Threading.Thread.Sleep(1000);
           OnObjectChanged(true);
         }));
     });
    }

    /// <summary>
    /// Pauses replication of the single selected VM on a background task, then refreshes after one
    /// second on the UI thread.
    /// </summary>
    private async void pauseReplicationToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);
      var vmInfo = vmInfos.Single();

      await Task.Run(() =>
      {
        var sourceHostName = vmInfo.Host.FqdnName;
        var sourceHostObjectPath = vmInfo.Host.GetHostObjectPath();

        VmReplicationInfo.PauseReplication(sourceHostObjectPath, sourceHostName, vmInfo.VmId);

        this.Invoke(new MethodInvoker(
          delegate
          {
            System.Threading.Thread.Sleep(1000);
            OnObjectChanged(true);
          }));
      });
    }

    private async void pauseExtendedReplicationToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);
      var vmInfo = vmInfos.Single();

      await Task.Run(() =>
     {
       var sourceHostName = vmInfo.Host.FqdnName;
       var sourceHostObjectPath = vmInfo.Host.GetHostObjectPath();


       // The trailing true pauses the extended replica instead of the primary relationship.
       VmReplicationInfo.PauseReplication(sourceHostObjectPath, sourceHostName, vmInfo.VmId, true);

       this.Invoke(new MethodInvoker(
         delegate
         {
           System.Threading.Thread.Sleep(1000);
           OnObjectChanged(true);
         }));
     });
    }


    /// <summary>
    /// Opens a full-screen RDP session to the host of the first selected VM; the rest of the
    /// selection is ignored.
    /// </summary>
    private async void toolStripMenuItemConnectViaRdp_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);

      if (vmInfos == null || vmInfos.Count <= 0)
        return;

      // An empty host name stops the command with a warning before any credentials are read.
      var hostName = vmInfos[0].HostNameNormalized;

      if (string.IsNullOrEmpty(hostName))
      {
        System.Windows.Forms.Cursor.Current = Cursors.Default;
        System.Windows.Forms.MessageBox.Show("No VM is selected! There are no known remote hosts to connect to!", ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);

        return;
      }

      System.Windows.Forms.Cursor prevCursor = System.Windows.Forms.Cursor.Current;

      try
      {
        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

        // Create RDP config file

        CredentialInfo credentialInfo = await CommonPluginProcessor.GetHostConfigData(hostName);

        // Without a RemoteConnection licence, stored credentials are replaced by an empty
        // CredentialInfo.
        if (!PluginHelper.IsLicensed(Feature.RemoteConnection))
          credentialInfo = new CredentialInfo();

        string fPath = CreateRdpFile(hostName, credentialInfo.UserName);

        // If no RDP file could be created, the handler stops before any credential is stored or
        // any client starts.
        if (string.IsNullOrEmpty(fPath))
          return;

        // Fill username and password in cmkdkey

        string argsKey = string.Format("/add:{0} /user:{1} /pass:{2}",
            QuoteCommandLineArgument("Termsrv/" + hostName),
            QuoteCommandLineArgument(hostName + "\\" + credentialInfo.UserName),
            QuoteCommandLineArgument(credentialInfo.GetPassAsPlainString()));

        // The confirmation comes after the credentials are gathered but before CMDKEY runs, so
        // answering No stores nothing.
        if (System.Windows.Forms.MessageBox.Show(
          "If VM external IP is not a remote host address, you have to connect manually via mstsc file or VM ExternalIP.\n Do you wish to connect?",
            ProductInfo.GetProductName(),
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question) != DialogResult.Yes)
          return;

        System.Diagnostics.Process process =
          System.Diagnostics.Process.Start("CMDKEY", argsKey);

        if (process == null)
          return;

        // The handler waits for CMDKEY to exit so the credential is stored before the RDP client
        // starts.
        process.WaitForExit();

        // Start mstsc
        string args = string.Format("/v:{0} /f", QuoteCommandLineArgument(hostName));

        // The /f switch opens the remote desktop client in full-screen mode.
        System.Diagnostics.Process.Start("mstsc", args);
      }
      finally
      {
        System.Windows.Forms.Cursor.Current = prevCursor;
      }
    }

    /// <summary>
    /// Connects to the host of each selected VM, storing credentials with CMDKEY and opening an RDP
    /// client on every screen.
    /// </summary>
    private async void connectViaRDPToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);

      if (vmInfos == null || vmInfos.Count <= 0)
        return;

      // The host names come from a deferred LINQ query that is enumerated twice: once to validate,
      // once to connect.
      var hostNames = vmInfos.Select(x => x.HostNameNormalized);
      // Every host name is checked before any connection starts; a single empty name stops the
      // whole command.
      foreach (var hostName in hostNames)
      {
        if (string.IsNullOrEmpty(hostName))
        {
          System.Windows.Forms.Cursor.Current =
            Cursors.Default;
          System.Windows.Forms.MessageBox.Show("No VM is selected! There are no known remote hosts to connect to!",
              ProductInfo.GetProductName(),
              MessageBoxButtons.OK, MessageBoxIcon.Warning);

          return;
        }
      }

      System.Windows.Forms.Cursor prevCursor = System.Windows.Forms.Cursor.Current;

      try
      {
        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

        foreach (var hostName in hostNames)
        {
          // Create RDP config file

          var credentialInfo = await CommonPluginProcessor.GetHostConfigData(hostName);

          if (!PluginHelper.IsLicensed(Feature.RemoteConnection))
            credentialInfo = new CredentialInfo();

          // A host without an RDP file is skipped, and the loop moves on to the next host.
          string fPath = CreateRdpFile(hostName, credentialInfo.UserName);

          if (string.IsNullOrEmpty(fPath))
            continue;

          // Fill username and password in cmkdkey

          string argsKey = "/add:" +
                           QuoteCommandLineArgument("Termsrv/" + hostName) +
                           " /user:" +
                           QuoteCommandLineArgument(hostName + "\\" + credentialInfo.UserName) +
                           " /pass:" +
                           QuoteCommandLineArgument(credentialInfo.GetPassAsPlainString());

          // Holding Ctrl skips the confirmation; answering No ends the whole loop, not only the
          // current host.
          if (Control.ModifierKeys != Keys.Control)
          {
            if (System.Windows.Forms.MessageBox.Show(
                "If VM external IP is not a remote host address, you have to connect manually via mstsc file or VM ExternalIP.\n Do you wish to connect?",
                ProductInfo.GetProductName(),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
              return;
          }

          System.Diagnostics.Process process =
            System.Diagnostics.Process.Start("CMDKEY", argsKey);

          if (process == null)
            continue;

          process.WaitForExit();

          // One client is created per screen, and the screen index passed to Connect rises with
          // each one.
          int screenIndex = 0;
          foreach (var screen in System.Windows.Forms.Screen.AllScreens)
          {
            string debugRdpClient = ConfigManager.Get("ImDebugRdpClient");
            var rdpVersion = RemotelyWebcontrol.CreateRDP(debugRdpClient);
            // The working-area size is cast to short; for example, a 1040 by 1920 area is passed
            // as 1040 and 1920.
            rdpVersion.Connect(hostName, credentialInfo.UserName, credentialInfo.GetPassAsPlainString(), screenIndex++, (short)screen.WorkingArea.Height, (short)screen.WorkingArea.Width);
          }
        }
      }
      finally
      {
        System.Windows.Forms.Cursor.Current = prevCursor;
      }
    }

    /// <summary>
    /// Quotes a value for a Windows command line, so that backslashes and quotes survive the usual
    /// argument splitting. A null value becomes an empty quoted string.
    /// </summary>
    private static string QuoteCommandLineArgument(string value)
    {
      // Each quote is escaped and the backslashes before it are doubled; for example, a\"b becomes
      // a\\\"b.
      var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
      // Trailing backslashes are doubled so that they cannot escape the closing quote; for
      // example, C:\dir\ becomes C:\dir\\ and then "C:\dir\\".
      escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
      return "\"" + escaped + "\"";
    }

    /// <summary>
    /// Calls the same CancelFailover as the cancel-failover item, but on a background thread and
    /// without checking its result, then refreshes after one second.
    /// </summary>
    private async void removeRecPointsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);
      var vmInfo = vmInfos.Single();

      await Task.Run(() =>
     {
       VmReplicationInfo.CancelFailover(vmInfo.Host.GetHostObjectPath(), vmInfo.Host.FqdnName, vmInfo.VmId);

       this.Invoke(new MethodInvoker(
         delegate
         {
           System.Threading.Thread.Sleep(1000);
           OnObjectChanged(true);
         }));
     });
    }


    /// <summary>
    /// Cancels a failover for the single selected VM and warns for the two known failure codes;
    /// other results pass silently before the refresh.
    /// </summary>
    private async void cancelFailoverToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);
      var vmInfo = vmInfos.Single();

      await Task.Run(() =>
      {
        // The whole delegate, including the CancelFailover call, runs on the UI thread through
        // Invoke; the background task only waits for it to finish.
        this.Invoke(new MethodInvoker(
          delegate
          {
            var res = LorreTro.Virtualization.Replication.VmReplicationInfo.CancelFailover(vmInfo.Host.GetHostObjectPath(), vmInfo.Host.FqdnName, vmInfo.VmId);

            // The raw result is cast to the enum: ErrorOperationFailed means the failover has not
            // finished yet, and ErrorInvalidState means it never completed.
            if ((RepFailoverCancelResult)res == RepFailoverCancelResult.ErrorOperationFailed)
              System.Windows.Forms.MessageBox.Show("Could not execute the command: the VM may not have completed the failover process. Try again after the VM complete its failover process.",
                "V Manager Replication", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else if ((RepFailoverCancelResult)res == RepFailoverCancelResult.ErrorInvalidState)
              System.Windows.Forms.MessageBox.Show("The VM did not complete its failover process; therefore cancelling failover operation is not possible.",
                "V Manager Replication", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            System.Threading.Thread.Sleep(1000);
            OnObjectChanged(true);
          }));
      });
    }
  }
}
