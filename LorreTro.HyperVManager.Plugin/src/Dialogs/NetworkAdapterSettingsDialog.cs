using System;
using System.Windows.Forms;
using LorreTro.Virtualization;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// The advanced settings of a network adapter (MAC address, VLAN, bandwidth, security) on a
    /// NetworkAdapterSettingsControl; the settings are edited on a copy, which OK hands back.
    /// </summary>
    public class NetworkAdapterSettingsDialog : Form
    {
        private NetworkAdapterSettingsControl networkAdapterSettingsControl;
        private Button buttonOk;
        private Button buttonCancel;

        public NetworkAdapterSettingsDialog(int isV2R2, NetworkAdapterSetting settings)
        {
            InitializeComponent();
            networkAdapterSettingsControl.ButtonsControlEventHandler += (s, e) => buttonOk.Enabled = !networkAdapterSettingsControl.Blocked;
            networkAdapterSettingsControl.Init(isV2R2, (NetworkAdapterSetting)settings.Clone());
        }

        public NetworkAdapterSetting Settings => networkAdapterSettingsControl.Settings;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.networkAdapterSettingsControl = new NetworkAdapterSettingsControl { Location = new System.Drawing.Point(0, 0), Name = "networkAdapterSettingsControl", TabIndex = 0 };
            var width = Math.Max(this.networkAdapterSettingsControl.Width, 300);
            var top = this.networkAdapterSettingsControl.Height + 8;
            this.buttonOk = new Button { Location = new System.Drawing.Point(width - 168, top), Size = new System.Drawing.Size(75, 23), Name = "buttonOk", Text = "OK", DialogResult = DialogResult.OK, TabIndex = 1 };
            this.buttonCancel = new Button { Location = new System.Drawing.Point(width - 87, top), Size = new System.Drawing.Size(75, 23), Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, TabIndex = 2 };
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(width, top + 35);
            this.Controls.AddRange(new Control[] { this.networkAdapterSettingsControl, this.buttonOk, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NetworkAdapterSettingsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Network Adapter Settings";
        }

        #endregion
    }
}
