using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Exports a VM to a folder of its host (the export goes to a folder named after the VM in it).
    /// </summary>
    public class ExportVm : OperationForm
    {
        private readonly IHyperVManager _hyperVManager;
        private readonly VMInfo _vmInfo;
        private Label labelPath;
        private TextBox textBoxPath;

        public ExportVm(IHyperVManager hyperVManager, VMInfo vmInfo)
        {
            InitializeComponent();
            _hyperVManager = hyperVManager;
            _vmInfo = vmInfo;
            Text = string.Format("Export Virtual Machine '{0}'", vmInfo.VmName);
            textBoxPath.Text = (hyperVManager.GetOurDefaultPath(vmInfo.Host).Item2 ?? string.Empty).TrimEnd('\\') + @"\Export";
        }

        protected override string Validate()
        {
            return textBoxPath.Text.Trim().Length == 0 ? "Enter the folder the virtual machine is exported to." : null;
        }

        protected override Task RunAsync()
        {
            return _hyperVManager.ExportVmAsync(_vmInfo, textBoxPath.Text.Trim());
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelPath = new Label { Location = new System.Drawing.Point(12, 15), Size = new System.Drawing.Size(80, 20), Name = "labelPath", Text = "Folder:" };
            this.textBoxPath = new TextBox { Location = new System.Drawing.Point(100, 12), Size = new System.Drawing.Size(372, 20), Name = "textBoxPath", TabIndex = 0 };
            this.Name = "ExportVm";
            SetContent(484, 40, this.labelPath, this.textBoxPath);
        }

        #endregion
    }
}
