using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Moves a VM to another managed host: the VM alone (its storage stays where it is) or the VM
    /// with its storage into a folder of the destination.
    /// </summary>
    public class Move : OperationForm
    {
        private readonly IHyperVManager _hyperVManager;
        private readonly VMInfo _vmInfo;
        private Label labelHost;
        private ComboBox comboBoxHosts;
        private RadioButton radioButtonVmOnly;
        private RadioButton radioButtonWithStorage;
        private TextBox textBoxPath;

        public Move(IHyperVManager hyperVManager, VMInfo vmInfo)
        {
            InitializeComponent();
            _hyperVManager = hyperVManager;
            _vmInfo = vmInfo;
            Text = string.Format("Move Virtual Machine '{0}'", vmInfo.VmName);
            foreach (var host in hyperVManager.Info.GetAllHosts().Where(h => h.Id != vmInfo.Host.Id))
                comboBoxHosts.Items.Add(host);
            if (comboBoxHosts.Items.Count > 0)
                comboBoxHosts.SelectedIndex = 0;
            UpdateControls();
        }

        private void UpdateControls()
        {
            textBoxPath.Enabled = radioButtonWithStorage.Checked;
        }

        private void Radio_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControls();
        }

        protected override string Validate()
        {
            if (comboBoxHosts.SelectedItem == null)
                return "Select the destination host.";
            return radioButtonWithStorage.Checked && textBoxPath.Text.Trim().Length == 0 ? "Enter the destination folder." : null;
        }

        protected override async Task RunAsync()
        {
            var folder = textBoxPath.Text.Trim();
            // With its storage, the VM's disks, checkpoints and smart paging file go into the folder too.
            var parameters = radioButtonWithStorage.Checked
                ? new VmMigrationParameters(VmMigrationType.VirtualSystemAndStorage)
                {
                    VirtualMachinePath = folder,
                    SnapshotPath = folder,
                    SmartPagingFilePath = folder,
                    MovingDisks = (await Task.Run(() => _hyperVManager.GetVirtualDiskPaths(_vmInfo.Host, _vmInfo.VmId)))
                        .Select(disk => new MovingVirtualDisk(disk, disk.Substring(disk.LastIndexOf('\\') + 1).PathRootCombine(folder, false))).ToArray()
                }
                : new VmMigrationParameters(VmMigrationType.VirtualSystem);
            await _hyperVManager.MigrateVmAsync(_vmInfo, parameters, (Host)comboBoxHosts.SelectedItem, CancellationToken.None, null, null);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelHost = new Label { Location = new System.Drawing.Point(12, 15), Size = new System.Drawing.Size(100, 20), Name = "labelHost", Text = "Destination:" };
            this.comboBoxHosts = new ComboBox { Location = new System.Drawing.Point(120, 12), Size = new System.Drawing.Size(352, 21), Name = "comboBoxHosts", DropDownStyle = ComboBoxStyle.DropDownList, TabIndex = 0 };
            this.radioButtonVmOnly = new RadioButton { Location = new System.Drawing.Point(12, 44), Size = new System.Drawing.Size(460, 20), Name = "radioButtonVmOnly", Text = "Move only the virtual machine", Checked = true, TabIndex = 1 };
            this.radioButtonWithStorage = new RadioButton { Location = new System.Drawing.Point(12, 68), Size = new System.Drawing.Size(460, 20), Name = "radioButtonWithStorage", Text = "Move the virtual machine and its storage to the folder:", TabIndex = 2 };
            this.textBoxPath = new TextBox { Location = new System.Drawing.Point(30, 92), Size = new System.Drawing.Size(442, 20), Name = "textBoxPath", TabIndex = 3 };
            this.radioButtonVmOnly.CheckedChanged += new System.EventHandler(this.Radio_CheckedChanged);
            this.radioButtonWithStorage.CheckedChanged += new System.EventHandler(this.Radio_CheckedChanged);
            this.Name = "Move";
            SetContent(484, 120, this.labelHost, this.comboBoxHosts, this.radioButtonVmOnly, this.radioButtonWithStorage, this.textBoxPath);
        }

        #endregion
    }
}
