using System;
using System.Drawing;
using System.Windows.Forms;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Asks the user to confirm a VM action. With a setting name it offers "Don't ask me again":
    /// confirming with it checked stores true under the name, and ConfirmAction then skips the
    /// dialog.
    /// </summary>
    public class ConfirmationDialog : Form
    {
        public const string ConfirmationTurnOff = "Confirmation.TurnOffDontAsk";
        public const string ConfirmationShutdown = "Confirmation.ShutdownDontAsk";
        public const string ConfirmationReset = "Confirmation.ResetDontAsk";
        public const string ConfirmationRevert = "Confirmation.RevertDontAsk";
        public const string ConfirmationStartOnConnect = "Confirmation.StartOnConnectDontAsk";
        public const string ConfirmationDeleteSnapshot = "Confirmation.DeleteSnapshotDontAsk";
        public const string ConfirmationDeleteTree = "Confirmation.DeleteTreeDontAsk";

        private readonly string _settingName;

        private PictureBox pictureBoxIcon;
        private Label labelText;
        private CheckBox checkBoxDontAsk;
        private Button buttonOk;
        private Button buttonCancel;

        public ConfirmationDialog(string text)
        {
            InitializeComponent();
            Text = ProductInfo.GetProductTitle();
            labelText.Text = text;
            pictureBoxIcon.Image = SystemIcons.Question.ToBitmap();
            checkBoxDontAsk.Visible = false;
        }

        public ConfirmationDialog(VmAction action, string caption, string text, string settingName)
            : this(text)
        {
            _settingName = settingName;
            Text = caption;
            buttonOk.Text = action.AsString();
            pictureBoxIcon.Image = SystemIcons.Warning.ToBitmap();
            checkBoxDontAsk.Visible = !string.IsNullOrEmpty(settingName);
        }

        private void ConfirmationDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (DialogResult != DialogResult.OK || string.IsNullOrEmpty(_settingName) || !checkBoxDontAsk.Checked)
                return;
            var settings = ApplicationData.Current.RoamingSettings;
            settings.Values[_settingName] = true;
            settings.Save();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
            this.labelText = new System.Windows.Forms.Label();
            this.checkBoxDontAsk = new System.Windows.Forms.CheckBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxIcon
            // 
            this.pictureBoxIcon.Location = new System.Drawing.Point(12, 12);
            this.pictureBoxIcon.Name = "pictureBoxIcon";
            this.pictureBoxIcon.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxIcon.TabStop = false;
            // 
            // labelText
            // 
            this.labelText.Location = new System.Drawing.Point(56, 12);
            this.labelText.Name = "labelText";
            this.labelText.Size = new System.Drawing.Size(330, 64);
            this.labelText.TabIndex = 0;
            // 
            // checkBoxDontAsk
            // 
            this.checkBoxDontAsk.AutoSize = true;
            this.checkBoxDontAsk.Location = new System.Drawing.Point(12, 91);
            this.checkBoxDontAsk.Name = "checkBoxDontAsk";
            this.checkBoxDontAsk.TabIndex = 3;
            this.checkBoxDontAsk.Text = "Don't ask me again";
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(212, 87);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(84, 23);
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(302, 87);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(84, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            // 
            // ConfirmationDialog
            // 
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(398, 122);
            this.Controls.Add(this.pictureBoxIcon);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.checkBoxDontAsk);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfirmationDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ConfirmationDialog_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
