/*
 * Runs one RemoteInstaller per host settings entry and shows each as a list view row, whose Tag
 * holds that installer and whose key is the host name. The Start/Stop button and each row's
 * context menu start or stop installers. Installers report back through StateChanged, which may
 * arrive on another thread and is marshalled to the UI thread before the row's status and
 * description columns are rewritten. The IsRunning flag ties these together: it disables Close,
 * relabels the button and blocks user closing, and it is cleared once no installer is Processing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonHelper.RemoteInstaller;

namespace LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller
{
    /// <summary>
    /// Represents ui form to install HostService with remote servers
    /// </summary>
    public class RemoteInstallerForm : Form
    {
        private List<RemoteInstaller> InstallersList;

        private bool _IsRunning;
        /// <summary>
        /// The setter also changes controls, so it must be set only after InitializeComponent and
        /// on the UI thread; any set replaces the designer's "Start all" label with "Start" or
        /// "Stop".
        /// </summary>
        private bool IsRunning
        {
            get
            {
                return _IsRunning;
            }
            set
            {
                _IsRunning = value;
                closeButton.Enabled = !_IsRunning;
                startButton.Text = _IsRunning ? "Stop" : "Start";
            }
        }

        private string UserName = string.Empty;
        private string Password = string.Empty;
        private string PacketPath = string.Empty;
        /// <summary>
        /// Serializes the row refresh and running check in Installer_StateChanged.
        /// </summary>
        private object SyncObj = new object();

        #region UI Controls
        private IContainer components;
        private ListView serversListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private Button closeButton;
        private Button startButton;

        #endregion



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serversParametersList">List of settings to install</param>
        /// <param name="packetPath">AddIn installation packet full path</param>
        public RemoteInstallerForm(List<HostServiceInstallerSettings> serversParametersList, string packetPath)
        {
            // Must run first, because UpdateServersList below uses the controls it creates.
            InitializeComponent();

            // Creates one installer per settings entry, all given the same packet path; an empty
            // settings list yields an empty view.
            InstallersList =
                new List<RemoteInstaller>(serversParametersList.Select(o => new RemoteInstaller(o, packetPath)));

            foreach (RemoteInstaller be in InstallersList)
            {
                be.StateChanged += (Installer_StateChanged);
            }

            PacketPath = packetPath;

            UpdateServersList();
        }



        private void UpdateServersList()
        {
            serversListView.Items.Clear();

            foreach (RemoteInstaller ri in InstallersList)
            {
                // Key and text are both the host name, and Installer_StateChanged finds rows by
                // that key; -1 means the row has no image.
                ListViewItem lvi = serversListView.Items.Add(
                    ri.InstallerSettings.TargetServerConnectionSettings.HostName,
                    ri.InstallerSettings.TargetServerConnectionSettings.HostName,
                    -1);

                // These placeholder sub-items create indices 1 (status) and 2 (description) before
                // SetItemStatus writes to them.
                lvi.SubItems.Add("Idle");
                lvi.SubItems.Add(string.Empty);

                lvi.Tag = ri;

                SetItemStatus(lvi, ri.CurrentState.ToString(), ri.AdditionalData);
            }
        }

        private delegate void SetItemStatusDelegate(ListViewItem lvi, string status, string details);

        /// <summary>
        /// When called off the UI thread, it calls itself again through Invoke, which blocks the
        /// caller until the UI thread has applied the change.
        /// </summary>
        private void SetItemStatus(ListViewItem lvi, string status, string details)
        {
            if (serversListView.InvokeRequired)
            {
                this.Invoke(new SetItemStatusDelegate(SetItemStatus), new object[] { lvi, status, details });
                return;
            }

            lvi.SubItems[1].Text = status;
            lvi.SubItems[2].Text = details;
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            // The button stays disabled during the loop so a second click cannot interleave with
            // it, and it is re-enabled at the end.
            startButton.Enabled = false;

            if (!IsRunning)
            {
                IsRunning = true;

                bool isProcessed = false;

                //Start all RemoteInstallers that are available for installation
                foreach (ListViewItem lvi in serversListView.Items)
                {
                    RemoteInstaller ri = (RemoteInstaller)lvi.Tag;

                    // Only Available and Failed installers start here; Stopped ones are left
                    // alone, though the row menu can start them.
                    if ((InstallState.Available == ri.CurrentState) ||
                        (InstallState.Failed == ri.CurrentState))
                    {
                        ri.StartInstall();
                        isProcessed = true;
                    }
                }

                // For example, if every installer is Completed or Stopped, nothing starts and the
                // button goes straight back to "Start".
                if (!isProcessed)
                {
                    IsRunning = false;
                }
            }
            else
            {
                //Stop all RemoteInstallers that are currently processed
                foreach (ListViewItem lvi in serversListView.Items)
                {
                    RemoteInstaller ri = (RemoteInstaller)lvi.Tag;

                    if (InstallState.Processing == ri.CurrentState)
                    {
                        ri.StopInstall();
                    }
                }

                // The flag is cleared right away rather than waiting for StateChanged, so Close is
                // enabled again while the stop requests are still settling.
                IsRunning = false;
            }

            startButton.Enabled = true;
        }

        private void Installer_StateChanged(RemoteInstaller installer)
        {
            // A worker that outlives the form, e.g. one whose abort by Stop lands later, reports
            // into nothing.
            if (IsDisposed)
                return;
            if (serversListView.InvokeRequired)
            {
                this.Invoke(new Action<RemoteInstaller>(Installer_StateChanged), new object[] { installer });
                return;
            }

            lock (SyncObj)
            {
                // IndexOfKey returns the first row whose key matches, or -1 when none matches the
                // installer's machine name, in which case no row is updated.
                int i = serversListView.Items.IndexOfKey(installer.TargetMachineName);

                if (-1 != i)
                {
                    SetItemStatus(serversListView.Items[i], installer.CurrentState.ToString(), installer.AdditionalData);
                }

                // The flag is set as soon as one installer is still Processing, and the run ends
                // only when none is. For example, with three installers where two are Completed
                // and one Failed, IsRunning becomes false and Close is enabled.
                if (IsRunning)
                {
                    bool allInstallersStopped = false;

                    foreach (ListViewItem lvi in serversListView.Items)
                    {
                        RemoteInstaller inst = (RemoteInstaller)lvi.Tag;

                        if (InstallState.Processing == inst.CurrentState)
                        {
                            allInstallersStopped = true;
                            break;
                        }
                    }

                    if (!allInstallersStopped)
                    {
                        IsRunning = false;
                    }
                }
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void RemoteInstallerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only closes started by the user are blocked; other close reasons, such as Windows
            // shutdown, still go through during a run.
            if (CloseReason.UserClosing == e.CloseReason && IsRunning)
            {
                MessageBox.Show(
                    "Please wait while all remote installation will be completed or force stop it.",
                    AssemblyProperties.AssemblyProduct,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }

        private void serversListView_MouseDown(object sender, MouseEventArgs e)
        {
            // The menu is cleared on every press, so a click on empty space shows no leftover menu
            // from the previous row.
            serversListView.ContextMenu = null;
            ListViewItem lvi = serversListView.GetItemAt(e.X, e.Y);
            if (null != lvi)
            {
                RemoteInstaller ri = (RemoteInstaller)lvi.Tag;
                if (null != ri)
                {
                    ContextMenu menu = new ContextMenu();

                    switch (ri.CurrentState)
                    {
                        case InstallState.Available:
                            menu.MenuItems.Add(new MenuItem("Start", StartInstallerEventHandler));
                            break;

                        case InstallState.Stopped:
                        case InstallState.Failed:
                            menu.MenuItems.Add(new MenuItem("Start", StartInstallerEventHandler));
                            break;

                        case InstallState.Processing:
                            menu.MenuItems.Add(new MenuItem("Stop", StopInstallerEventHandler));
                            break;

                        // Completed rows get a disabled entry rather than no menu.
                        case InstallState.Completed:
                            menu.MenuItems.Add(new MenuItem("Start") { Enabled = false });
                            break;
                    }

                    serversListView.ContextMenu = menu;
                }
            }
        }

        /// <summary>
        /// This acts on the selected row, which is not necessarily the row under the cursor; with
        /// MultiSelect off, at most one row is selected.
        /// </summary>
        private void StopInstallerEventHandler(object sender, EventArgs e)
        {
            if (null != serversListView.SelectedItems && 0 != serversListView.SelectedItems.Count)
            {
                ListViewItem lvi = serversListView.SelectedItems[0];

                RemoteInstaller ri = (RemoteInstaller)lvi.Tag;

                if (InstallState.Processing == ri.CurrentState)
                {
                    ri.StopInstall();
                }
            }
        }

        private void StartInstallerEventHandler(object sender, EventArgs e)
        {
            if (null != serversListView.SelectedItems && 0 != serversListView.SelectedItems.Count)
            {
                ListViewItem lvi = serversListView.SelectedItems[0];

                RemoteInstaller ri = (RemoteInstaller)lvi.Tag;

                // Starting a single row leaves IsRunning unchanged, so Close stays enabled and the
                // form can be closed while that row runs.
                if (InstallState.Completed != ri.CurrentState && InstallState.Processing != ri.CurrentState)
                {
                    ri.StartInstall();
                }
            }
        }





        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The three columns map to sub-item indices 0 to 2. The list view is anchored on all sides
        /// so it resizes with the form, while the buttons stay at the bottom right.
        /// </summary>
        private void InitializeComponent()
        {
            serversListView = new ListView();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            columnHeader3 = new ColumnHeader();
            closeButton = new Button();
            startButton = new Button();
            SuspendLayout();
            // 
            // serversListView
            // 
            serversListView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            serversListView.Columns.AddRange(new ColumnHeader[] { columnHeader1, columnHeader2, columnHeader3 });
            serversListView.FullRowSelect = true;
            serversListView.Location = new System.Drawing.Point(12, 12);
            serversListView.MultiSelect = false;
            serversListView.Name = "serversListView";
            serversListView.Size = new System.Drawing.Size(494, 147);
            serversListView.TabIndex = 0;
            serversListView.UseCompatibleStateImageBehavior = false;
            serversListView.View = View.Details;
            serversListView.MouseDown += new MouseEventHandler(serversListView_MouseDown);
            // 
            // columnHeader1
            // 
            columnHeader1.Text = "Server name";
            columnHeader1.Width = 213;
            // 
            // columnHeader2
            // 
            columnHeader2.Text = "Status";
            columnHeader2.Width = 85;
            // 
            // columnHeader3
            // 
            columnHeader3.Text = "Description";
            columnHeader3.Width = 159;
            // 
            // closeButton
            // 
            closeButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            closeButton.Location = new System.Drawing.Point(276, 165);
            closeButton.Name = "closeButton";
            closeButton.Size = new System.Drawing.Size(75, 23);
            closeButton.TabIndex = 1;
            closeButton.Text = "Close";
            closeButton.UseVisualStyleBackColor = true;
            closeButton.Click += new EventHandler(closeButton_Click);
            // 
            // startButton
            // 
            startButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            startButton.Location = new System.Drawing.Point(168, 165);
            startButton.Name = "startButton";
            startButton.Size = new System.Drawing.Size(75, 23);
            startButton.TabIndex = 2;
            startButton.Text = "Start all";
            startButton.UseVisualStyleBackColor = true;
            startButton.Click += new EventHandler(startButton_Click);
            // 
            // RemoteInstallerForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(518, 198);
            Controls.Add(startButton);
            Controls.Add(closeButton);
            Controls.Add(serversListView);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "RemoteInstallerForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Installation on remote servers";
            FormClosing += new FormClosingEventHandler(RemoteInstallerForm_FormClosing);
            ResumeLayout(false);

        }

        #endregion
    }
}
