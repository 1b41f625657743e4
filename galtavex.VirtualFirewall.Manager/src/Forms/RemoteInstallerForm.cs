using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.Installer;

namespace LorreTro.VirtualFirewall.Forms
{
    /// <summary>
    /// Installs the package on the selected servers, one remote installer each, showing each
    /// server's state; it cannot be closed while an installation runs.
    /// </summary>
    public class RemoteInstallerForm : Form
    {
        private readonly List<RemoteInstaller> installers;
        private ListView serversListView;
        private Button startButton;
        private Button closeButton;

        public RemoteInstallerForm(List<RemoteInstallerSettings> serversParametersList, string packagePath)
        {
            InitializeComponent();

            installers = serversParametersList.Select(o => new RemoteInstaller(o, packagePath)).ToList();
            foreach (RemoteInstaller installer in installers)
            {
                ListViewItem item = serversListView.Items.Add(installer.TargetMachineName, installer.TargetMachineName, -1);
                item.SubItems.Add(installer.CurrentState.ToString());
                item.SubItems.Add(installer.AdditionalData);
                installer.StateChanged += Installer_StateChanged;
            }
        }

        private bool IsRunning
        {
            get { return installers.Any(o => o.CurrentState == InstallState.Processing); }
        }

        private void Installer_StateChanged(RemoteInstaller installer)
        {
            // Installers report from their worker threads; one that outlives the form reports into
            // nothing.
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                Invoke(new Action<RemoteInstaller>(Installer_StateChanged), installer);
                return;
            }

            int i = serversListView.Items.IndexOfKey(installer.TargetMachineName);
            if (i != -1)
            {
                serversListView.Items[i].SubItems[1].Text = installer.CurrentState.ToString();
                serversListView.Items[i].SubItems[2].Text = installer.AdditionalData;
            }
            startButton.Text = IsRunning ? "Stop" : "Start all";
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            bool running = IsRunning;
            foreach (RemoteInstaller installer in installers)
            {
                if (running)
                {
                    installer.StopInstall();
                }
                else if (installer.CurrentState != InstallState.Complete)
                {
                    installer.StartInstall();
                }
            }
        }

        private void RemoteInstallerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing && IsRunning)
            {
                MessageBox.Show(this, "Please wait while all remote installation will be completed or force stop it.",
                    AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }

        private void InitializeComponent()
        {
            serversListView = new ListView();
            startButton = new Button();
            closeButton = new Button();
            SuspendLayout();

            serversListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            serversListView.Columns.Add("Server name", 213);
            serversListView.Columns.Add("Status", 85);
            serversListView.Columns.Add("Description", 159);
            serversListView.FullRowSelect = true;
            serversListView.Location = new Point(12, 12);
            serversListView.Size = new Size(494, 147);
            serversListView.View = View.Details;

            startButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            startButton.Location = new Point(350, 165);
            startButton.Size = new Size(75, 23);
            startButton.Text = "Start all";
            startButton.Click += startButton_Click;

            closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            closeButton.Location = new Point(431, 165);
            closeButton.Size = new Size(75, 23);
            closeButton.Text = "Close";
            closeButton.DialogResult = DialogResult.Cancel;

            ClientSize = new Size(518, 200);
            Controls.Add(serversListView);
            Controls.Add(startButton);
            Controls.Add(closeButton);
            CancelButton = closeButton;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Remote installation";
            FormClosing += RemoteInstallerForm_FormClosing;
            ResumeLayout(false);
        }
    }
}
