using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace LorreTro.UI
{
    /// <summary>
    /// Message dialog that can offer a web link below the text (for example "Buy license now!").
    /// </summary>
    public class MessageLinkForm : Form
    {
        private bool _closeOnClick;

        public MessageLinkForm(string title, string text)
        {
            InitializeComponent();
            Text = title;
            labelMessage.Text = text;
        }

        /// <summary>
        /// Shows the link; a click opens <paramref name="url"/> and, with
        /// <paramref name="closeOnClick"/>, also closes the dialog.
        /// </summary>
        public void SetLink(string linkText, string url, bool closeOnClick)
        {
            _closeOnClick = closeOnClick;
            linkLabel.Text = linkText;
            linkLabel.Links.Clear();
            linkLabel.Links.Add(0, linkText.Length, url);
            linkLabel.Visible = true;
        }

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start((string)e.Link.LinkData);
            if (_closeOnClick)
                Close();
        }

        #region Windows Form Designer generated code

        private Label labelMessage;
        private LinkLabel linkLabel;
        private Button buttonOk;

        private void InitializeComponent()
        {
            this.labelMessage = new System.Windows.Forms.Label();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.buttonOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(12, 12);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(376, 60);
            this.labelMessage.TabIndex = 0;
            // 
            // linkLabel
            // 
            this.linkLabel.AutoSize = true;
            this.linkLabel.Location = new System.Drawing.Point(12, 80);
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.TabIndex = 1;
            this.linkLabel.Visible = false;
            this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(313, 115);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 2;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            // 
            // MessageLinkForm
            // 
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonOk;
            this.ClientSize = new System.Drawing.Size(400, 150);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.linkLabel);
            this.Controls.Add(this.buttonOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageLinkForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
