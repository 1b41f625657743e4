/*
 * Handles this form's commands and task-list grid. Host reboot and shutdown pass a feature-license
 * check, a confirmation box and a host selection before awaiting HvManager. The two console
 * buttons each keep a cached path and a process field, and a shared helper either brings that
 * process's window forward or starts a new one. The task grid rebinds the details and steps grids
 * on focus, derives status icons and progress editors, and drives cancel or error display from the
 * selected task. Dispose releases the stop event, update manager and designer components.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.ButtonPanel;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using Itenso.Configuration;
using Itenso.Configuration.WindowsForms;
using System.Management.Automation;
using DevExpress.XtraGrid.Views.Grid;
using LorreTro.Manager.Properties;

namespace LorreTro.Manager
{
    public sealed partial class MainForm : Form
    {
        /// <summary>
        /// Checks run in a fixed order: license gate, then confirmation, then host selection. A
        /// user can therefore confirm and still see nothing happen when no host is selected.
        /// </summary>
        private async void rebootToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this._licenseStatus.BlockInFreeVersion(Feature.HyperVSupport))
                return;

            DialogResult result = MessageBox.Show(Resources.RebootConfirmMessage, MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (result == DialogResult.No)
            {
                return;
            }

            var host = this.GetSelected<Host>();
            if (host == null) { return; }


            // The using block spans the await, so the busy cursor stays until RebootAsync
            // completes and the continuation disposes it.
            using (new WaitCursor())
            {
                await HvManager.RebootAsync(host);
            }
        }

        /// <summary>
        /// Same sequence as reboot: license gate, confirmation, selected host, then awaited
        /// ShutdownAsync under a busy cursor.
        /// </summary>
        private async void shutdownToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this._licenseStatus.BlockInFreeVersion(Feature.HyperVSupport))
                return;

            DialogResult result = MessageBox.Show(Resources.ShutdownConfirmMessage, MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (result == DialogResult.No)
            {
                return;
            }

            var host = this.GetSelected<Host>();
            if (host == null) { return; }

            using (new WaitCursor())
            {
                await HvManager.ShutdownAsync(host);
            }
        }

        /// <summary>
        /// Handles Shown event of <see cref="MainForm"/> in order to prevent displaying it on load.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private void MainForm_Shown(object sender, EventArgs e)
        {
            // While the splash screen is still open, the form hides itself on its first display.
            if (!SplashScreen.IsClosed()) Hide();
        }

        /// <summary>
        /// The process is passed by ref so the caller's field is replaced by the newly started
        /// process. A later click then finds it and brings it forward instead of launching a second
        /// instance.
        /// </summary>
        private static void StartProcessOrForegroundPreviousRunning(ref Process process, string processPath, Form notInstalledForm, string consoleName)
        {
            try
            {
                using (new WaitCursor())
                {
                    //first part
                    if (process != null && !process.HasExited && Utils.IsWindow(process))
                    {
                        // A live process with a window is only brought to the foreground. Nothing
                        // new is started.
                        Utils.SetForegroundProcessMainWindow(process);
                        return;
                    }
                    // Reached when the process is null, has exited or has no window. The old
                    // handle is released before the field may be overwritten.
                    process.SafeDispose();
                    //second part
                    if (String.IsNullOrEmpty(processPath))
                    {
                        // An empty path means the console was not found, so the not-installed
                        // dialog is shown modally instead of starting anything.
                        notInstalledForm.ShowDialog();
                        return;
                    }
                    // The working directory is the executable's folder. GetDirectoryName returns
                    // null for a root path, and the empty-string fallback then leaves the current
                    // directory in effect.
                    var info = new ProcessStartInfo(processPath) { WorkingDirectory = Path.GetDirectoryName(processPath) ?? string.Empty };
                    process = Process.Start(info);
                }
            }
            catch (Exception exception)
            {
                // Any failure in the lookup, dialog or start is logged with the console name. The
                // process field keeps whatever value it had at that point.
                Log.Error($@"Start {consoleName} failed", exception);
            }
        }


        private void toolStripStarwindConsole_Click(object sender, EventArgs e)
        {
            // The path is cached lazily. It is looked up again only while it is still empty, so a
            // missing console is searched for on every click.
            if (String.IsNullOrEmpty(_starWindConsolePath))
            {
                _starWindConsolePath = ProductInfo.GetStarWindConsolePath();
            }
            // The not-installed dialog object is built on every click, even when the console is
            // already running.
            StartProcessOrForegroundPreviousRunning(
                ref _starWindConsoleProcess,
                _starWindConsolePath,
                new NotInstalledMessage(
                    ProductInfo.GetStarWindProductName(),
                    ProductInfo.GetStarWindUrl()
                ),
                ProductInfo.GetStarWindConsoleName()
            );
        }

        /// <summary>
        /// Same launch-or-foreground flow as the other console button, using its own path and
        /// process fields.
        /// </summary>
        private void toolStripCylenoConsole_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(_cylenoConsolePath))
            {
                _cylenoConsolePath = ProductInfo.GetCylenoConsolePath();
            }
            StartProcessOrForegroundPreviousRunning(ref _cylenoConsoleProcess,
                _cylenoConsolePath,
                new NotInstalledMessage(ProductInfo.GetCylenoProductName(),
                    ProductInfo.GetCylenoUrl()),
                ProductInfo.GetCylenoConsoleName()
                );
        }

        private void gridViewTaskList_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            // The focused row is cast and, when there is one, the details and steps grids are
            // rebound to that task's collections.
            BackgroundTask bt = (BackgroundTask)gridViewTaskList.GetRow(e.FocusedRowHandle);
            // GetRow gives null for a handle with no row, for example when the grid is empty. The
            // details and steps grids then keep their previous data.
            if (null == bt)
                return;
            gridControlTaskDetails.DataSource = bt.TaskDetails;
            gridViewTaskDetails.RefreshData();

            gridControlTaskSteps.DataSource = bt.TaskSteps;
            gridViewTaskSteps.RefreshData();
        }

        private void repositoryItemButtonResult_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            BackgroundTask bt = GetSelectedTask();
            if (null == bt)
                return;

            // The result button has two uses. On a failed task it shows the exception details,
            // titled with the clicked button's caption. On a running, cancellable task it cancels
            // it. Any other state does nothing.
            if (bt.GeneralStatus == BackgroundTaskStatus.Failed)
                MessageBox.Show(bt.FormattedExceptionDetails, e.Button.Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            else if (bt.GeneralStatus == BackgroundTaskStatus.InProgress && bt.CanBeCancelled)
                bt.CancelTask();
        }

        private void gridViewTaskList_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
        {
            // Only reads are served. Values the grid tries to set for the unbound icon column are
            // ignored.
            if (e.Column.FieldName == "TaskIcon" && e.IsGetData)
            {
                BackgroundTask bt = (BackgroundTask)e.Row;
                // Unknown stays as the icon for any status not listed in the switch.
                Images.IconStatus status = Images.IconStatus.Unknown;
                switch (bt.GeneralStatus)
                {
                    case BackgroundTaskStatus.Created:
                        status = Images.IconStatus.NotRunning;
                        break;
                    case BackgroundTaskStatus.InProgress:
                        status = Images.IconStatus.Progress;
                        break;
                    case BackgroundTaskStatus.Failed:
                        status = Images.IconStatus.Error;
                        break;
                    case BackgroundTaskStatus.Completed:
                        status = Images.IconStatus.Ok;
                        break;
                }
                e.Value = Images.GetStatusImage(status);
            }
        }


        private BackgroundTask GetSelectedTask()
        {
            // Returns the first selected row's task, or null when nothing is selected.
            return gridViewTaskList.GetSelectedRows().Select(index => (BackgroundTask)gridViewTaskList.GetRow(index)).FirstOrDefault();
        }

        private void gridViewTaskList_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo hi = gridViewTaskList.CalcHitInfo(new Point(e.X, e.Y));
                // The menu opens only over a data row's indicator, row or cell. Headers, group
                // rows and empty space are ignored.
                if (hi.InDataRow && (hi.HitTest == DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.RowIndicator || hi.HitTest == DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.Row || hi.HitTest == DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.RowCell))
                {
                    // The menu items reflect the selected task. That task is the clicked row only
                    // if the selection already sits on it.
                    BackgroundTask bt = GetSelectedTask();
                    if (null == bt)
                        return;

                    // Visibility matches the result-button rules: Stop appears only for a running,
                    // cancellable task, and Show Errors only for a failed one.
                    toolStripTaskListMenuItemStop.Visible = bt.GeneralStatus == BackgroundTaskStatus.InProgress && bt.CanBeCancelled;
                    toolStripTaskListMenuItemShowErrors.Visible = bt.GeneralStatus == BackgroundTaskStatus.Failed;

                    contextMenuStripTaskList.Show(gridControlTaskList, hi.HitPoint);
                }
            }
        }

        private void toolStripTaskListMenuItemShowErrors_Click(object sender, EventArgs e)
        {
            BackgroundTask bt = GetSelectedTask();
            // Status is checked again because double-click also calls this for any task.
            // Non-failed tasks do nothing.
            if (bt == null || bt.GeneralStatus != BackgroundTaskStatus.Failed)
                return;

            MessageBox.Show(bt.FormattedExceptionDetails, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void toolStripTaskListMenuItemStop_Click(object sender, EventArgs e)
        {
            BackgroundTask bt = GetSelectedTask();
            if (null == bt)
                return;

            // CanBeCancelled is not rechecked here. The item is reachable only after MouseDown has
            // made it visible under that condition.
            bt.CancelTask();
        }

        private void gridViewTaskList_DoubleClick(object sender, EventArgs e)
        {
            // A double-click shows errors for a failed task and is a no-op for every other status.
            toolStripTaskListMenuItemShowErrors_Click(sender, e);
        }

        private void gridViewTaskList_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            GridView view = sender as GridView;
            // The column is matched by its control Name, not its FieldName.
            if (view != null && e.Column.Name == "gridColumnProgress")
            {
                BackgroundTask bt = (BackgroundTask)view.GetRow(e.RowHandle);
                // Finished tasks, whether failed or completed, get the grayed progress bar.
                // Created and running tasks get the normal one.
                if (bt.GeneralStatus == BackgroundTaskStatus.Failed || bt.GeneralStatus == BackgroundTaskStatus.Completed)
                    e.RepositoryItem = repositoryItemProgressBarTaskGrayed;
                else
                    e.RepositoryItem = repositoryItemProgressBarTask;
            }
        }

        private void testClusterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this._licenseStatus.BlockInFreeVersion(Feature.HyperVSupport))
                return;

            var cluster = GetSelected<Cluster>();
            if (null == cluster)
                return;

            // The dialog is disposed as soon as it closes, so nothing is kept between uses.
            using (TestClusterForm form = new TestClusterForm(HvManager, cluster.Address))
            {
                form.ShowDialog();
            }
        }

        private void newClusterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this._licenseStatus.BlockInFreeVersion(Feature.HyperVSupport))
                return;

            var datacenter = GetSelected<Datacenter>();
            if (null == datacenter)
                return;

            // The form receives this MainForm, the manager and the selected datacenter.
            using (NewClusterForm form = new NewClusterForm(this, HvManager, datacenter))
            {
                form.ShowDialog();
            }
        }

        private void addHvrBrokerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this._licenseStatus.BlockInFreeVersion(Feature.HyperVSupport))
                return;

            var cluster = GetSelected<Cluster>();

            if (null == cluster)
                return;

            // An InvalidOperationException from creating or showing the broker form is logged at
            // debug level and dropped. Other exceptions propagate.
            try
            {
                using (HvReplicaBrokerForm form = new HvReplicaBrokerForm(HvManager, cluster))
                {
                    form.ShowDialog();
                }
            }
            catch (InvalidOperationException ex)
            {
                Log.Debug(ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each field is null-checked because it may never have been created, for example
                // if construction stopped early.
                if (null != _stopEvent)
                    _stopEvent.Dispose();
                if (null != _vmUpdateManager)
                    _vmUpdateManager.Dispose();
                if (null != components)
                    components.Dispose();
            }
            // The base form is disposed after this form's own resources.
            base.Dispose(disposing);
        }
    }
}
