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
    /// Creates a virtual hard disk on a host: its path (the extension gives the format, .vhd or
    /// .vhdx), fixed or dynamically expanding, and its size. FilePath is the disk made.
    /// </summary>
    public class CreateVhd : OperationForm
    {
        private readonly IHyperVManager _hyperVManager;
        private readonly Host _host;
        private Label labelPath;
        private TextBox textBoxPath;
        private Label labelType;
        private ComboBox comboBoxType;
        private Label labelSize;
        private NumericUpDownExt numericUpDownSize;

        public CreateVhd(IHyperVManager hyperVManager, Host host, string filePath)
        {
            InitializeComponent();
            _hyperVManager = hyperVManager;
            _host = host;
            Text = string.Format("New Virtual Hard Disk on {0}", host.ObjectName);
            if (string.IsNullOrEmpty(filePath))
            {
                var folder = hyperVManager.GetOurDefaultPath(host).Item1 ?? string.Empty;
                filePath = folder.TrimEnd('\\') + @"\New Virtual Hard Disk" + (host.IsAtLeastWin2012 ? ".vhdx" : ".vhd");
            }
            textBoxPath.Text = filePath;
            comboBoxType.Items.AddRange(new object[] { VirtualHardDiskType.DynamicallyExpanding, VirtualHardDiskType.FixedSize });
            comboBoxType.SelectedIndex = 0;
        }

        public string FilePath => textBoxPath.Text.Trim();

        protected override string Validate()
        {
            return FilePath.EndsWith(".vhd", StringComparison.OrdinalIgnoreCase) || FilePath.EndsWith(".vhdx", StringComparison.OrdinalIgnoreCase)
                ? null
                : "The path must name a .vhd or .vhdx file.";
        }

        protected override Task RunAsync()
        {
            var format = FilePath.EndsWith(".vhdx", StringComparison.OrdinalIgnoreCase) ? VirtualHardDiskFormat.Vhdx : VirtualHardDiskFormat.Vhd;
            var diskInfo = new ResourceDiskInfo(FilePath, numericUpDownSize.IntValue, format, (VirtualHardDiskType)comboBoxType.SelectedItem);
            return _hyperVManager.CreateVirtualDiskAsync(_host, diskInfo, true);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelPath = new Label { Location = new System.Drawing.Point(12, 15), Size = new System.Drawing.Size(80, 20), Name = "labelPath", Text = "Path:" };
            this.textBoxPath = new TextBox { Location = new System.Drawing.Point(100, 12), Size = new System.Drawing.Size(372, 20), Name = "textBoxPath", TabIndex = 0 };
            this.labelType = new Label { Location = new System.Drawing.Point(12, 41), Size = new System.Drawing.Size(80, 20), Name = "labelType", Text = "Type:" };
            this.comboBoxType = new ComboBox { Location = new System.Drawing.Point(100, 38), Size = new System.Drawing.Size(200, 21), Name = "comboBoxType", DropDownStyle = ComboBoxStyle.DropDownList, TabIndex = 1 };
            this.labelSize = new Label { Location = new System.Drawing.Point(12, 68), Size = new System.Drawing.Size(80, 20), Name = "labelSize", Text = "Size (GB):" };
            this.numericUpDownSize = new NumericUpDownExt { Location = new System.Drawing.Point(100, 65), Size = new System.Drawing.Size(100, 20), Name = "numericUpDownSize", Minimum = 1, Maximum = 65536, Value = 127, TabIndex = 2 };
            this.Name = "CreateVhd";
            SetContent(484, 95, this.labelPath, this.textBoxPath, this.labelType, this.comboBoxType, this.labelSize, this.numericUpDownSize);
        }

        #endregion
    }
}
