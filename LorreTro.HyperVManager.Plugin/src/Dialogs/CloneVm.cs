using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Clones a VM on its host under a new name: the VM is exported to a work folder and imported
    /// from it as a new VM (in the host's default folders).
    /// </summary>
    public class CloneVm : OperationForm
    {
        private readonly IHyperVManager _hyperVManager;
        private readonly VMInfo _vmInfo;
        private Label labelName;
        private TextBox textBoxName;
        private Label labelPath;
        private TextBox textBoxPath;

        public CloneVm(IHyperVManager hyperVManager, VMInfo vmInfo)
        {
            InitializeComponent();
            _hyperVManager = hyperVManager;
            _vmInfo = vmInfo;
            Text = string.Format("Clone Virtual Machine '{0}'", vmInfo.VmName);
            textBoxName.Text = vmInfo.VmName + " - Clone";
            textBoxPath.Text = (hyperVManager.GetOurDefaultPath(vmInfo.Host).Item2 ?? string.Empty).TrimEnd('\\') + @"\Clone";
        }

        protected override string Validate()
        {
            if (textBoxName.Text.Trim().Length == 0)
                return "Enter the name of the clone.";
            return textBoxPath.Text.Trim().Length == 0 ? "Enter the work folder." : null;
        }

        protected override Task RunAsync()
        {
            return _hyperVManager.CloneVmAsync(_vmInfo, textBoxPath.Text.Trim(),
                new List<CloneDetails> { new CloneDetails(textBoxName.Text.Trim()) }, CancellationToken.None);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelName = new Label { Location = new System.Drawing.Point(12, 15), Size = new System.Drawing.Size(80, 20), Name = "labelName", Text = "Name:" };
            this.textBoxName = new TextBox { Location = new System.Drawing.Point(100, 12), Size = new System.Drawing.Size(372, 20), Name = "textBoxName", TabIndex = 0 };
            this.labelPath = new Label { Location = new System.Drawing.Point(12, 41), Size = new System.Drawing.Size(80, 20), Name = "labelPath", Text = "Work folder:" };
            this.textBoxPath = new TextBox { Location = new System.Drawing.Point(100, 38), Size = new System.Drawing.Size(372, 20), Name = "textBoxPath", TabIndex = 1 };
            this.Name = "CloneVm";
            SetContent(484, 66, this.labelName, this.textBoxName, this.labelPath, this.textBoxPath);
        }

        #endregion
    }
}
