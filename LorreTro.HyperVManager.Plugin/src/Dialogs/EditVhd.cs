using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Edits a virtual hard disk of a host: compacts it, expands it to a new size, or converts it
    /// to a new disk (format by the new path's extension, fixed or dynamically expanding).
    /// </summary>
    public class EditVhd : OperationForm
    {
        private readonly IHyperVManager _hyperVManager;
        private readonly Host _host;
        private Label labelPath;
        private TextBox textBoxPath;
        private RadioButton radioButtonCompact;
        private RadioButton radioButtonExpand;
        private NumericUpDownExt numericUpDownSize;
        private RadioButton radioButtonConvert;
        private TextBox textBoxNewPath;
        private ComboBox comboBoxType;

        public EditVhd(IHyperVManager hyperVManager, Host host, string path = null)
        {
            InitializeComponent();
            _hyperVManager = hyperVManager;
            _host = host;
            Text = string.Format("Edit Virtual Hard Disk on {0}", host.ObjectName);
            textBoxPath.Text = path ?? string.Empty;
            comboBoxType.Items.AddRange(new object[] { VirtualHardDiskType.DynamicallyExpanding, VirtualHardDiskType.FixedSize });
            comboBoxType.SelectedIndex = 0;
            UpdateControls();
        }

        private string DiskPath => textBoxPath.Text.Trim();

        private void UpdateControls()
        {
            numericUpDownSize.Enabled = radioButtonExpand.Checked;
            textBoxNewPath.Enabled = comboBoxType.Enabled = radioButtonConvert.Checked;
        }

        private void Radio_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        protected override string Validate()
        {
            if (DiskPath.Length == 0)
                return "Enter the path of the virtual hard disk.";
            if (radioButtonConvert.Checked && textBoxNewPath.Text.Trim().Length == 0)
                return "Enter the path of the new virtual hard disk.";
            return null;
        }

        protected override async Task RunAsync()
        {
            if (radioButtonCompact.Checked)
            {
                await _hyperVManager.CompactVhdAsync(_host, DiskPath, VirtualHardDiskCompactMode.Full);
            }
            else if (radioButtonExpand.Checked)
            {
                var info = await _hyperVManager.GetVhdInfoAsync(_host, DiskPath);
                await _hyperVManager.ResizeVhdAsync(_host, DiskPath, info.DiskType, true, (ulong)numericUpDownSize.IntValue << 30);
            }
            else
            {
                var newPath = textBoxNewPath.Text.Trim();
                var format = newPath.EndsWith(".vhdx", StringComparison.OrdinalIgnoreCase) ? VirtualHardDiskFormat.Vhdx : VirtualHardDiskFormat.Vhd;
                var info = await _hyperVManager.GetVhdInfoAsync(_host, DiskPath);
                var sizeGb = (int)((info.MaxInternalSize + (1UL << 30) - 1) >> 30);
                await _hyperVManager.ConvertVhdAsync(_host, DiskPath, new ResourceDiskInfo(newPath, sizeGb, format, (VirtualHardDiskType)comboBoxType.SelectedItem));
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelPath = new Label { Location = new System.Drawing.Point(12, 15), Size = new System.Drawing.Size(80, 20), Name = "labelPath", Text = "Disk:" };
            this.textBoxPath = new TextBox { Location = new System.Drawing.Point(100, 12), Size = new System.Drawing.Size(372, 20), Name = "textBoxPath", TabIndex = 0 };
            this.radioButtonCompact = new RadioButton { Location = new System.Drawing.Point(12, 44), Size = new System.Drawing.Size(460, 20), Name = "radioButtonCompact", Text = "Compact", Checked = true, TabIndex = 1 };
            this.radioButtonExpand = new RadioButton { Location = new System.Drawing.Point(12, 70), Size = new System.Drawing.Size(180, 20), Name = "radioButtonExpand", Text = "Expand to (GB):", TabIndex = 2 };
            this.numericUpDownSize = new NumericUpDownExt { Location = new System.Drawing.Point(200, 69), Size = new System.Drawing.Size(100, 20), Name = "numericUpDownSize", Minimum = 1, Maximum = 65536, Value = 127, TabIndex = 3 };
            this.radioButtonConvert = new RadioButton { Location = new System.Drawing.Point(12, 96), Size = new System.Drawing.Size(180, 20), Name = "radioButtonConvert", Text = "Convert to:", TabIndex = 4 };
            this.textBoxNewPath = new TextBox { Location = new System.Drawing.Point(200, 95), Size = new System.Drawing.Size(272, 20), Name = "textBoxNewPath", TabIndex = 5 };
            this.comboBoxType = new ComboBox { Location = new System.Drawing.Point(200, 121), Size = new System.Drawing.Size(200, 21), Name = "comboBoxType", DropDownStyle = ComboBoxStyle.DropDownList, TabIndex = 6 };
            this.radioButtonCompact.CheckedChanged += new EventHandler(this.Radio_CheckedChanged);
            this.radioButtonExpand.CheckedChanged += new EventHandler(this.Radio_CheckedChanged);
            this.radioButtonConvert.CheckedChanged += new EventHandler(this.Radio_CheckedChanged);
            this.Name = "EditVhd";
            SetContent(484, 150, this.labelPath, this.textBoxPath, this.radioButtonCompact, this.radioButtonExpand, this.numericUpDownSize, this.radioButtonConvert, this.textBoxNewPath, this.comboBoxType);
        }

        #endregion
    }
}
