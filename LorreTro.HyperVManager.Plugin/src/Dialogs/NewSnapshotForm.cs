using System;
using System.Windows.Forms;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// The name and notes of a checkpoint, new or renamed; OK needs a name.
    /// </summary>
    public class NewSnapshotForm : Form
    {
        private Label labelName;
        private Label labelNotes;
        public TextBox tBSnapshotName;
        public TextBox TBSnapshotNotes;
        private Button buttonOk;
        private Button buttonCancel;

        public NewSnapshotForm(bool rename)
        {
            InitializeComponent();
            Text = rename ? "Rename Checkpoint" : "New Checkpoint";
            buttonOk.Enabled = false;
        }

        private void tBSnapshotName_TextChanged(object sender, EventArgs e)
        {
            buttonOk.Enabled = tBSnapshotName.Text.Trim().Length > 0;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelName = new Label { Location = new System.Drawing.Point(12, 15), Size = new System.Drawing.Size(60, 20), Name = "labelName", Text = "Name:" };
            this.tBSnapshotName = new TextBox { Location = new System.Drawing.Point(78, 12), Size = new System.Drawing.Size(294, 20), Name = "tBSnapshotName", TabIndex = 0 };
            this.labelNotes = new Label { Location = new System.Drawing.Point(12, 41), Size = new System.Drawing.Size(60, 20), Name = "labelNotes", Text = "Notes:" };
            this.TBSnapshotNotes = new TextBox { Location = new System.Drawing.Point(78, 38), Size = new System.Drawing.Size(294, 60), Name = "TBSnapshotNotes", Multiline = true, TabIndex = 1 };
            this.buttonOk = new Button { Location = new System.Drawing.Point(216, 108), Size = new System.Drawing.Size(75, 23), Name = "buttonOk", Text = "OK", DialogResult = DialogResult.OK, TabIndex = 2 };
            this.buttonCancel = new Button { Location = new System.Drawing.Point(297, 108), Size = new System.Drawing.Size(75, 23), Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, TabIndex = 3 };
            this.tBSnapshotName.TextChanged += new EventHandler(this.tBSnapshotName_TextChanged);
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 143);
            this.Controls.AddRange(new Control[] { this.labelName, this.tBSnapshotName, this.labelNotes, this.TBSnapshotNotes, this.buttonOk, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewSnapshotForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
        }

        #endregion
    }
}
