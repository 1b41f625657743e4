using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorreTro.CommonHelpers.CommonForms
{
    /// <summary>
    /// Asks for the name of one server to add to the server list.
    /// </summary>
    public class AddServerForm : Form
    {
        private Label labelName;
        private TextBox textBoxName;
        private Button buttonOk;
        private Button buttonCancel;

        public AddServerForm()
        {
            this.labelName = new Label();
            this.textBoxName = new TextBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(12, 15);
            this.labelName.Text = "Server name or IP address:";

            this.textBoxName.Location = new Point(12, 34);
            this.textBoxName.Size = new Size(306, 20);
            this.textBoxName.TextChanged += new EventHandler(this.textBoxName_TextChanged);

            this.buttonOk.Location = new Point(162, 68);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.Text = "OK";
            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Enabled = false;

            this.buttonCancel.Location = new Point(243, 68);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.DialogResult = DialogResult.Cancel;

            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(330, 103);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Server";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public string ServerName
        {
            get { return textBoxName.Text.Trim(); }
        }

        private void textBoxName_TextChanged(object sender, EventArgs e)
        {
            buttonOk.Enabled = ServerName.Length > 0;
        }
    }
}
