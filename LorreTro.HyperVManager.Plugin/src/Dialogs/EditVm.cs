using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// The settings of a VM (the manager's EditVmData): its processors, its startup memory and the
    /// media of its drives (a virtual hard disk, an ISO image or floppy image, or none). OK applies
    /// what was changed.
    /// </summary>
    public class EditVm : OperationForm
    {
        private readonly VMInfo _vmInfo;
        private readonly IHyperVManager _hyperVManager;
        private readonly EditVmData _data;
        private readonly VmResources _processor;
        private readonly VmResources _memory;
        private Label labelInfo;
        private Label labelProcessors;
        private NumericUpDownExt numericUpDownProcessors;
        private Label labelMemory;
        private NumericUpDownExt numericUpDownMemory;
        private ListView listViewDrives;
        private Label labelMedia;
        private TextBox textBoxMedia;
        private Button buttonSetMedia;

        public EditVm(VMInfo vmInfo, IHyperVManager hyperVManager)
        {
            InitializeComponent();
            _vmInfo = vmInfo;
            _hyperVManager = hyperVManager;
            Text = string.Format("Settings for {0} on {1}", vmInfo.VmName, vmInfo.Host.ObjectName);
            using (new WaitCursor())
                _data = hyperVManager.GetEditVmData(vmInfo);

            labelInfo.Text = string.Format("Generation {0}, configuration version {1}",
                _data.Generation == VirtualSystemSubType.Generation2 ? 2 : 1, _data.Version);
            _processor = _data.Resources.Single(r => r.Resource == ResourceType.ProcessorSettings);
            _memory = _data.Resources.Single(r => r.Resource == ResourceType.MemorySettings);
            var processor = (ProcessorSettings)_processor.AdditionalInfo;
            var memory = (MemorySettings)_memory.AdditionalInfo;
            numericUpDownProcessors.Value = Math.Max(1, (decimal)(processor.NumberOfProccesors ?? 1));
            numericUpDownMemory.Value = Math.Max(numericUpDownMemory.Minimum, (decimal)(memory.MemoryAvailable ?? 512));

            foreach (var drive in _data.Resources.Where(IsDrive))
                listViewDrives.Items.Add(new ListViewItem(new[] { DriveName(drive), drive.Connection ?? string.Empty }) { Tag = drive });
        }

        private static bool IsDrive(VmResources resource)
        {
            return resource.Resource == ResourceType.VirtualDisk || resource.Resource == ResourceType.DvdDrive ||
                   resource.Resource == ResourceType.VirtualFloppy;
        }

        private static string DriveName(VmResources drive)
        {
            var name = drive.Resource == ResourceType.VirtualDisk ? "Hard Drive" : drive.Resource == ResourceType.DvdDrive ? "DVD Drive" : "Diskette Drive";
            return drive.Parent == null ? name : string.Format("{0} ({1} {2})", name, drive.Parent.ElementName, drive.Address);
        }

        private void listViewDrives_SelectedIndexChanged(object sender, EventArgs e)
        {
            var drive = listViewDrives.SelectedItems.Count == 1 ? (VmResources)listViewDrives.SelectedItems[0].Tag : null;
            textBoxMedia.Enabled = buttonSetMedia.Enabled = drive != null;
            textBoxMedia.Text = drive?.Connection ?? string.Empty;
        }

        private void buttonSetMedia_Click(object sender, EventArgs e)
        {
            if (listViewDrives.SelectedItems.Count != 1)
                return;
            var item = listViewDrives.SelectedItems[0];
            var drive = (VmResources)item.Tag;
            var media = textBoxMedia.Text.Trim();
            drive.Connection = media.Length == 0 ? null : media;
            item.SubItems[1].Text = media;
        }

        protected override async Task RunAsync()
        {
            var processor = (ProcessorSettings)_processor.AdditionalInfo;
            var memory = (MemorySettings)_memory.AdditionalInfo;
            processor.NumberOfProccesors = (ulong)numericUpDownProcessors.IntValue;
            memory.MemoryAvailable = (uint)numericUpDownMemory.IntValue;
            if (_data.Resources.Any(r => r.Modified))
                await _hyperVManager.ModifyVmResourcesAsync(_vmInfo, _data.Resources, _data.ReplicationSettingsMode);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelInfo = new Label { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(460, 20), Name = "labelInfo" };
            this.labelProcessors = new Label { Location = new System.Drawing.Point(12, 41), Size = new System.Drawing.Size(200, 20), Name = "labelProcessors", Text = "Number of virtual processors:" };
            this.numericUpDownProcessors = new NumericUpDownExt { Location = new System.Drawing.Point(220, 38), Size = new System.Drawing.Size(80, 20), Name = "numericUpDownProcessors", Minimum = 1, Maximum = 240, Value = 1, TabIndex = 0 };
            this.labelMemory = new Label { Location = new System.Drawing.Point(12, 67), Size = new System.Drawing.Size(200, 20), Name = "labelMemory", Text = "Startup memory (MB):" };
            this.numericUpDownMemory = new NumericUpDownExt { Location = new System.Drawing.Point(220, 64), Size = new System.Drawing.Size(80, 20), Name = "numericUpDownMemory", Minimum = 32, Maximum = 12582912, Value = 512, Increment = 2, TabIndex = 1 };
            this.listViewDrives = new ListView { Location = new System.Drawing.Point(12, 96), Size = new System.Drawing.Size(460, 140), Name = "listViewDrives", View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, TabIndex = 2 };
            this.listViewDrives.Columns.Add("Drive", 180);
            this.listViewDrives.Columns.Add("Media", 270);
            this.labelMedia = new Label { Location = new System.Drawing.Point(12, 247), Size = new System.Drawing.Size(50, 20), Name = "labelMedia", Text = "Media:" };
            this.textBoxMedia = new TextBox { Location = new System.Drawing.Point(70, 244), Size = new System.Drawing.Size(316, 20), Name = "textBoxMedia", Enabled = false, TabIndex = 3 };
            this.buttonSetMedia = new Button { Location = new System.Drawing.Point(392, 242), Size = new System.Drawing.Size(80, 23), Name = "buttonSetMedia", Text = "Set", Enabled = false, TabIndex = 4 };
            this.listViewDrives.SelectedIndexChanged += new EventHandler(this.listViewDrives_SelectedIndexChanged);
            this.buttonSetMedia.Click += new EventHandler(this.buttonSetMedia_Click);
            this.Name = "EditVm";
            SetContent(484, 272, this.labelInfo, this.labelProcessors, this.numericUpDownProcessors, this.labelMemory, this.numericUpDownMemory,
                this.listViewDrives, this.labelMedia, this.textBoxMedia, this.buttonSetMedia);
        }

        #endregion
    }
}
