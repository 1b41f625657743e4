using System;
using System.Windows.Forms;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// A new name and notes for an object (the caller sets the title, the name and the notes);
    /// OK needs a name.
    /// </summary>
    public class Rename : Form
    {
        private Label labelName;
        private Label labelNotes;
        private TextBox textBoxName;
        private TextBox textBoxNotes;
        private Button buttonOk;
        private Button buttonCancel;

        public Rename()
        {
            InitializeComponent();
            buttonOk.Enabled = false;
        }

        public string ObjectName
        {
            get { return textBoxName.Text.Trim(); }
            set { textBoxName.Text = value; }
        }

        public string Notes
        {
            get { return textBoxNotes.Text; }
            set { textBoxNotes.Text = value; }
        }

        private void textBoxName_TextChanged(object sender, EventArgs e)
        {
            buttonOk.Enabled = ObjectName.Length > 0;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelName = new Label { Location = new System.Drawing.Point(12, 15), Size = new System.Drawing.Size(60, 20), Name = "labelName", Text = "Name:" };
            this.textBoxName = new TextBox { Location = new System.Drawing.Point(78, 12), Size = new System.Drawing.Size(294, 20), Name = "textBoxName", TabIndex = 0 };
            this.labelNotes = new Label { Location = new System.Drawing.Point(12, 41), Size = new System.Drawing.Size(60, 20), Name = "labelNotes", Text = "Notes:" };
            this.textBoxNotes = new TextBox { Location = new System.Drawing.Point(78, 38), Size = new System.Drawing.Size(294, 80), Name = "textBoxNotes", Multiline = true, TabIndex = 1 };
            this.buttonOk = new Button { Location = new System.Drawing.Point(216, 128), Size = new System.Drawing.Size(75, 23), Name = "buttonOk", Text = "OK", DialogResult = DialogResult.OK, TabIndex = 2 };
            this.buttonCancel = new Button { Location = new System.Drawing.Point(297, 128), Size = new System.Drawing.Size(75, 23), Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, TabIndex = 3 };
            this.textBoxName.TextChanged += new EventHandler(this.textBoxName_TextChanged);
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 163);
            this.Controls.AddRange(new Control[] { this.labelName, this.textBoxName, this.labelNotes, this.textBoxNotes, this.buttonOk, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Rename";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Rename";
        }

        #endregion
    }
}
