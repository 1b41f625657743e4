using System.Windows.Forms;
using LorreTro.UI;
using LorreTro.Virtualization;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// The quality of service of a virtual hard disk: the minimum (reserved) and maximum IOPS, 0
    /// for none. They can be changed only where the disk can be attached with them
    /// (allowAttachVhd); otherwise they are shown.
    /// </summary>
    public class DiskAdvancedFeatures : Form
    {
        private readonly IOPSSettings _iopsSettings;
        private CheckBox checkBoxQos;
        private Label labelMinimum;
        private Label labelMaximum;
        private NumericUpDownExt numericUpDownMinimum;
        private NumericUpDownExt numericUpDownMaximum;
        private Button buttonOk;
        private Button buttonCancel;

        public DiskAdvancedFeatures(IOPSSettings iopsSettings, bool allowAttachVhd)
        {
            InitializeComponent();
            _iopsSettings = iopsSettings ?? new IOPSSettings();
            checkBoxQos.Checked = !_iopsSettings.IsIOPSEmpty();
            numericUpDownMinimum.Value = _iopsSettings.IOPSReservation;
            numericUpDownMaximum.Value = _iopsSettings.IOPSLimit;
            checkBoxQos.Enabled = allowAttachVhd;
            UpdateControls();
        }

        /// <summary>
        /// The settings as chosen; with quality of service off, both values are 0.
        /// </summary>
        public IOPSSettings GetIopsSettings()
        {
            return checkBoxQos.Checked
                ? new IOPSSettings((ulong)numericUpDownMinimum.IntValue, (ulong)numericUpDownMaximum.IntValue, _iopsSettings.PersistentReservationsSupported)
                : new IOPSSettings(0, 0, _iopsSettings.PersistentReservationsSupported);
        }

        private void UpdateControls()
        {
            numericUpDownMinimum.Enabled = numericUpDownMaximum.Enabled = checkBoxQos.Enabled && checkBoxQos.Checked;
        }

        private void checkBoxQos_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControls();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.checkBoxQos = new CheckBox { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(360, 20), Name = "checkBoxQos", Text = "Enable Quality of Service management", TabIndex = 0 };
            this.labelMinimum = new Label { Location = new System.Drawing.Point(30, 41), Size = new System.Drawing.Size(160, 20), Name = "labelMinimum", Text = "Minimum (IOPS):" };
            this.numericUpDownMinimum = new NumericUpDownExt { Location = new System.Drawing.Point(200, 38), Size = new System.Drawing.Size(120, 20), Name = "numericUpDownMinimum", Maximum = 1000000000, TabIndex = 1 };
            this.labelMaximum = new Label { Location = new System.Drawing.Point(30, 67), Size = new System.Drawing.Size(160, 20), Name = "labelMaximum", Text = "Maximum (IOPS):" };
            this.numericUpDownMaximum = new NumericUpDownExt { Location = new System.Drawing.Point(200, 64), Size = new System.Drawing.Size(120, 20), Name = "numericUpDownMaximum", Maximum = 1000000000, TabIndex = 2 };
            this.buttonOk = new Button { Location = new System.Drawing.Point(216, 100), Size = new System.Drawing.Size(75, 23), Name = "buttonOk", Text = "OK", DialogResult = DialogResult.OK, TabIndex = 3 };
            this.buttonCancel = new Button { Location = new System.Drawing.Point(297, 100), Size = new System.Drawing.Size(75, 23), Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, TabIndex = 4 };
            this.checkBoxQos.CheckedChanged += new System.EventHandler(this.checkBoxQos_CheckedChanged);
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 135);
            this.Controls.AddRange(new Control[] { this.checkBoxQos, this.labelMinimum, this.numericUpDownMinimum, this.labelMaximum, this.numericUpDownMaximum, this.buttonOk, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DiskAdvancedFeatures";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Advanced Features";
        }

        #endregion
    }
}
