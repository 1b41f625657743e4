using System;
using System.Globalization;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Shows what the host tells of a virtual hard disk: format, type, sizes, parent, sectors.
    /// </summary>
    public class VhdProperties : Form
    {
        private readonly IHyperVManager _hyperVManager;
        private readonly Host _host;
        private readonly string _path;
        private ListView listViewProperties;
        private Button buttonClose;

        public VhdProperties(Host host, IHyperVManager hyperVManager, string path)
        {
            InitializeComponent();
            _hyperVManager = hyperVManager;
            _host = host;
            _path = path;
            Text = string.Format("Virtual Hard Disk Properties - {0}", path);
        }

        private async void VhdProperties_Load(object sender, EventArgs e)
        {
            try
            {
                VirtualHardDiskInfo info;
                using (new UI.WaitCursor())
                    info = await _hyperVManager.GetVhdInfoAsync(_host, _path);
                Add("Path", info.Path);
                Add("Format", info.Format.ToString());
                Add("Type", info.DiskType.ToString());
                Add("File size", ((long)info.FileSize).ToPrettySize());
                Add("Maximum size", ((long)info.MaxInternalSize).ToPrettySize());
                Add("Parent", info.ParentPath);
                Add("In use", info.InUse ? "Yes" : "No");
                Add("Block size", info.BlockSize.ToString(CultureInfo.InvariantCulture));
                Add("Logical sector size", info.LogicalSectorSize.ToString(CultureInfo.InvariantCulture));
                Add("Physical sector size", info.PhysicalSectorSize.ToString(CultureInfo.InvariantCulture));
                Add("Identifier", info.VirtualDiskId);
            }
            catch (Exception ex)
            {
                Add("Error", ex.GetDetailedErrorMessage());
            }
        }

        private void Add(string name, string value)
        {
            listViewProperties.Items.Add(new ListViewItem(new[] { name, value ?? string.Empty }));
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.listViewProperties = new ListView { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(460, 240), Name = "listViewProperties", View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable, TabIndex = 0 };
            this.listViewProperties.Columns.Add("Property", 150);
            this.listViewProperties.Columns.Add("Value", 300);
            this.buttonClose = new Button { Location = new System.Drawing.Point(397, 262), Size = new System.Drawing.Size(75, 23), Name = "buttonClose", Text = "Close", DialogResult = DialogResult.Cancel, TabIndex = 1 };
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(484, 297);
            this.Controls.AddRange(new Control[] { this.listViewProperties, this.buttonClose });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VhdProperties";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Load += new EventHandler(this.VhdProperties_Load);
        }

        #endregion
    }
}
