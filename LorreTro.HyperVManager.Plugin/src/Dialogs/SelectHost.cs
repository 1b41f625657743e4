using System;
using System.Linq;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Picks the server a VM goes to: one of the managed hosts other than the VM's own, or a server
    /// named by the user (then SelectedHost is null and CustomHost holds the name).
    /// </summary>
    public class SelectHost : Form
    {
        private RadioButton radioButtonManaged;
        private RadioButton radioButtonCustom;
        private ComboBox comboBoxHosts;
        private TextBox textBoxCustomHost;
        private Button buttonOk;
        private Button buttonCancel;

        public SelectHost(IDCInfo info, VMInfo vmInfo)
        {
            InitializeComponent();
            Text = string.Format("Select the server for '{0}'", vmInfo.VmName);
            foreach (var host in info.GetAllHosts().Where(h => h.Id != vmInfo.Host.Id))
                comboBoxHosts.Items.Add(host);
            if (comboBoxHosts.Items.Count > 0)
                comboBoxHosts.SelectedIndex = 0;
            else
                radioButtonCustom.Checked = true;
            UpdateControls();
        }

        public Host SelectedHost => radioButtonManaged.Checked ? (Host)comboBoxHosts.SelectedItem : null;

        public string CustomHost => radioButtonCustom.Checked ? textBoxCustomHost.Text.Trim() : null;

        private void UpdateControls()
        {
            comboBoxHosts.Enabled = radioButtonManaged.Checked;
            textBoxCustomHost.Enabled = radioButtonCustom.Checked;
            buttonOk.Enabled = radioButtonManaged.Checked ? comboBoxHosts.SelectedItem != null : textBoxCustomHost.Text.Trim().Length > 0;
        }

        private void Control_Changed(object sender, EventArgs e)
        {
            UpdateControls();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.radioButtonManaged = new RadioButton { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(360, 20), Name = "radioButtonManaged", Text = "Managed host:", Checked = true, TabIndex = 0 };
            this.comboBoxHosts = new ComboBox { Location = new System.Drawing.Point(30, 36), Size = new System.Drawing.Size(342, 21), Name = "comboBoxHosts", DropDownStyle = ComboBoxStyle.DropDownList, TabIndex = 1 };
            this.radioButtonCustom = new RadioButton { Location = new System.Drawing.Point(12, 66), Size = new System.Drawing.Size(360, 20), Name = "radioButtonCustom", Text = "Other server (name or address):", TabIndex = 2 };
            this.textBoxCustomHost = new TextBox { Location = new System.Drawing.Point(30, 90), Size = new System.Drawing.Size(342, 20), Name = "textBoxCustomHost", TabIndex = 3 };
            this.buttonOk = new Button { Location = new System.Drawing.Point(216, 124), Size = new System.Drawing.Size(75, 23), Name = "buttonOk", Text = "OK", DialogResult = DialogResult.OK, TabIndex = 4 };
            this.buttonCancel = new Button { Location = new System.Drawing.Point(297, 124), Size = new System.Drawing.Size(75, 23), Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, TabIndex = 5 };
            this.radioButtonManaged.CheckedChanged += new EventHandler(this.Control_Changed);
            this.radioButtonCustom.CheckedChanged += new EventHandler(this.Control_Changed);
            this.comboBoxHosts.SelectedIndexChanged += new EventHandler(this.Control_Changed);
            this.textBoxCustomHost.TextChanged += new EventHandler(this.Control_Changed);
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 159);
            this.Controls.AddRange(new Control[] { this.radioButtonManaged, this.comboBoxHosts, this.radioButtonCustom, this.textBoxCustomHost, this.buttonOk, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectHost";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
        }

        #endregion
    }
}
