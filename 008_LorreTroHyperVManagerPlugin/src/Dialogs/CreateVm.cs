using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Creates a VM on a host: its name and folder, generation, processors, startup memory, the
    /// switch its network adapter is connected to, and a new virtual hard disk (or none).
    /// </summary>
    public class CreateVm : OperationForm
    {
        private readonly IHyperVManager _hyperVManager;
        private readonly Host _host;
        private Label labelName;
        private TextBox textBoxName;
        private Label labelLocation;
        private TextBox textBoxLocation;
        private RadioButton radioGeneration1;
        private RadioButton radioGeneration2;
        private Label labelProcessors;
        private NumericUpDownExt numericUpDownProcessors;
        private Label labelMemory;
        private NumericUpDownExt numericUpDownMemory;
        private Label labelSwitch;
        private ComboBox comboBoxSwitch;
        private CheckBox checkBoxCreateVhd;
        private TextBox textBoxVhdPath;
        private Label labelDiskSize;
        private NumericUpDownExt numericUpDownDiskSize;
        private string _vhdFolder;

        public CreateVm(IHyperVManager hyperVManager, Host host)
        {
            InitializeComponent();
            _hyperVManager = hyperVManager;
            _host = host;
            Text = string.Format("New Virtual Machine on {0}", host.ObjectName);
            using (new WaitCursor())
            {
                var defaults = hyperVManager.GetOurDefaultPath(host);
                _vhdFolder = (defaults.Item1 ?? string.Empty).TrimEnd('\\');
                textBoxLocation.Text = defaults.Item2;
                comboBoxSwitch.Items.Add(hyperVManager.GetNotConnectedSwitchId());
                foreach (var networkSwitch in hyperVManager.GetVirtualNetworkSwitchesAsync(host).GetResult())
                    comboBoxSwitch.Items.Add(networkSwitch);
            }
            comboBoxSwitch.SelectedIndex = 0;
            radioGeneration2.Enabled = host.IsAtLeastWin2012R2;
            textBoxName.Text = "New Virtual Machine";
        }

        private string VmName => textBoxName.Text.Trim();

        private void textBoxName_TextChanged(object sender, EventArgs e)
        {
            textBoxVhdPath.Text = string.Format(@"{0}\{1}{2}", _vhdFolder, VmName, _host.IsAtLeastWin2012 ? ".vhdx" : ".vhd");
        }

        private void checkBoxCreateVhd_CheckedChanged(object sender, EventArgs e)
        {
            textBoxVhdPath.Enabled = numericUpDownDiskSize.Enabled = checkBoxCreateVhd.Checked;
        }

        protected override string Validate()
        {
            if (VmName.Length == 0)
                return "Enter the name of the virtual machine.";
            if (numericUpDownMemory.IntValue % 2 != 0)
                return "The startup memory must be an even number of megabytes.";
            return checkBoxCreateVhd.Checked && textBoxVhdPath.Text.Trim().Length == 0 ? "Enter the path of the virtual hard disk." : null;
        }

        protected override Task RunAsync()
        {
            var generation = radioGeneration2.Checked ? VirtualSystemSubType.Generation2 : VirtualSystemSubType.Generation1;
            var memory = (uint)numericUpDownMemory.IntValue;
            var settings = new VMSettings(null, generation,
                new ProcessorSettings { NumberOfProccesors = (ulong)numericUpDownProcessors.IntValue },
                new MemorySettings(memory, false, (int)memory, (int)memory, 20, 5000));
            var newVm = new NewVmSettings(VmName, string.IsNullOrWhiteSpace(textBoxLocation.Text) ? null : textBoxLocation.Text.Trim(),
                settings, null, null, false);

            var networkSwitch = (NetworkSwitchId)comboBoxSwitch.SelectedItem;
            newVm.AddSwitch(_hyperVManager.IsNotConnected(networkSwitch) ? null : networkSwitch, new NetworkAdapterSetting(false, false));

            if (checkBoxCreateVhd.Checked)
            {
                var path = textBoxVhdPath.Text.Trim();
                newVm.AddDisk(new AddDiskSettings
                {
                    IsCreateNewVhd = true,
                    VerifyFileName = true,
                    ControllerType = generation == VirtualSystemSubType.Generation2 ? ControllerType.SCSI : ControllerType.IDE,
                    DiskInfo = new ResourceDiskInfo(path, numericUpDownDiskSize.IntValue,
                        path.EndsWith(".vhdx", StringComparison.OrdinalIgnoreCase) ? VirtualHardDiskFormat.Vhdx : VirtualHardDiskFormat.Vhd,
                        VirtualHardDiskType.DynamicallyExpanding)
                });
            }
            return _hyperVManager.CreateVmAsync(_host, newVm);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelName = new Label { Location = new System.Drawing.Point(12, 15), Size = new System.Drawing.Size(130, 20), Name = "labelName", Text = "Name:" };
            this.textBoxName = new TextBox { Location = new System.Drawing.Point(150, 12), Size = new System.Drawing.Size(322, 20), Name = "textBoxName", TabIndex = 0 };
            this.labelLocation = new Label { Location = new System.Drawing.Point(12, 41), Size = new System.Drawing.Size(130, 20), Name = "labelLocation", Text = "Location:" };
            this.textBoxLocation = new TextBox { Location = new System.Drawing.Point(150, 38), Size = new System.Drawing.Size(322, 20), Name = "textBoxLocation", TabIndex = 1 };
            this.radioGeneration1 = new RadioButton { Location = new System.Drawing.Point(150, 64), Size = new System.Drawing.Size(120, 20), Name = "radioGeneration1", Text = "Generation 1", Checked = true, TabIndex = 2 };
            this.radioGeneration2 = new RadioButton { Location = new System.Drawing.Point(280, 64), Size = new System.Drawing.Size(120, 20), Name = "radioGeneration2", Text = "Generation 2", TabIndex = 3 };
            this.labelProcessors = new Label { Location = new System.Drawing.Point(12, 93), Size = new System.Drawing.Size(130, 20), Name = "labelProcessors", Text = "Processors:" };
            this.numericUpDownProcessors = new NumericUpDownExt { Location = new System.Drawing.Point(150, 90), Size = new System.Drawing.Size(80, 20), Name = "numericUpDownProcessors", Minimum = 1, Maximum = 240, Value = 1, TabIndex = 4 };
            this.labelMemory = new Label { Location = new System.Drawing.Point(12, 119), Size = new System.Drawing.Size(130, 20), Name = "labelMemory", Text = "Startup memory (MB):" };
            this.numericUpDownMemory = new NumericUpDownExt { Location = new System.Drawing.Point(150, 116), Size = new System.Drawing.Size(80, 20), Name = "numericUpDownMemory", Minimum = 32, Maximum = 12582912, Value = 1024, Increment = 2, TabIndex = 5 };
            this.labelSwitch = new Label { Location = new System.Drawing.Point(12, 145), Size = new System.Drawing.Size(130, 20), Name = "labelSwitch", Text = "Connection:" };
            this.comboBoxSwitch = new ComboBox { Location = new System.Drawing.Point(150, 142), Size = new System.Drawing.Size(322, 21), Name = "comboBoxSwitch", DropDownStyle = ComboBoxStyle.DropDownList, TabIndex = 6 };
            this.checkBoxCreateVhd = new CheckBox { Location = new System.Drawing.Point(12, 172), Size = new System.Drawing.Size(460, 20), Name = "checkBoxCreateVhd", Text = "Create a virtual hard disk:", Checked = true, TabIndex = 7 };
            this.textBoxVhdPath = new TextBox { Location = new System.Drawing.Point(30, 196), Size = new System.Drawing.Size(442, 20), Name = "textBoxVhdPath", TabIndex = 8 };
            this.labelDiskSize = new Label { Location = new System.Drawing.Point(30, 225), Size = new System.Drawing.Size(112, 20), Name = "labelDiskSize", Text = "Size (GB):" };
            this.numericUpDownDiskSize = new NumericUpDownExt { Location = new System.Drawing.Point(150, 222), Size = new System.Drawing.Size(80, 20), Name = "numericUpDownDiskSize", Minimum = 1, Maximum = 65536, Value = 127, TabIndex = 9 };
            this.textBoxName.TextChanged += new EventHandler(this.textBoxName_TextChanged);
            this.checkBoxCreateVhd.CheckedChanged += new EventHandler(this.checkBoxCreateVhd_CheckedChanged);
            this.Name = "CreateVm";
            SetContent(484, 250, this.labelName, this.textBoxName, this.labelLocation, this.textBoxLocation, this.radioGeneration1, this.radioGeneration2,
                this.labelProcessors, this.numericUpDownProcessors, this.labelMemory, this.numericUpDownMemory, this.labelSwitch, this.comboBoxSwitch,
                this.checkBoxCreateVhd, this.textBoxVhdPath, this.labelDiskSize, this.numericUpDownDiskSize);
        }

        #endregion
    }
}
