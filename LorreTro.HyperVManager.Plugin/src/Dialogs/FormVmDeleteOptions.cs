using System;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Asks how a VM is deleted: the VM alone, with its virtual hard disks, or with its folders
    /// (the folders hold the disks, so deleting them deletes the disks too).
    /// </summary>
    public class FormVmDeleteOptions : Form
    {
        private Label labelText;
        private CheckBox checkBoxDeleteDisks;
        private CheckBox checkBoxDeleteFolder;
        private Button buttonOk;
        private Button buttonCancel;

        public FormVmDeleteOptions(VMInfo vmInfo)
        {
            InitializeComponent();
            labelText.Text = string.Format("Delete the virtual machine '{0}'.", vmInfo.VmName);
        }

        public bool GetDeleteWithDisks()
        {
            return checkBoxDeleteDisks.Checked || checkBoxDeleteFolder.Checked;
        }

        public bool GetDeleteFolder()
        {
            return checkBoxDeleteFolder.Checked;
        }

        private void checkBoxDeleteFolder_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxDeleteDisks.Enabled = !checkBoxDeleteFolder.Checked;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelText = new Label { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(360, 20), Name = "labelText" };
            this.checkBoxDeleteDisks = new CheckBox { Location = new System.Drawing.Point(12, 40), Size = new System.Drawing.Size(360, 20), Name = "checkBoxDeleteDisks", Text = "Delete the virtual hard disks", TabIndex = 0 };
            this.checkBoxDeleteFolder = new CheckBox { Location = new System.Drawing.Point(12, 64), Size = new System.Drawing.Size(360, 20), Name = "checkBoxDeleteFolder", Text = "Delete the virtual machine folders and all their files", TabIndex = 1 };
            this.buttonOk = new Button { Location = new System.Drawing.Point(216, 96), Size = new System.Drawing.Size(75, 23), Name = "buttonOk", Text = "Delete", DialogResult = DialogResult.OK, TabIndex = 2 };
            this.buttonCancel = new Button { Location = new System.Drawing.Point(297, 96), Size = new System.Drawing.Size(75, 23), Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, TabIndex = 3 };
            this.checkBoxDeleteFolder.CheckedChanged += new EventHandler(this.checkBoxDeleteFolder_CheckedChanged);
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 131);
            this.Controls.AddRange(new Control[] { this.labelText, this.checkBoxDeleteDisks, this.checkBoxDeleteFolder, this.buttonOk, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormVmDeleteOptions";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Delete Virtual Machine";
        }

        #endregion
    }
}
