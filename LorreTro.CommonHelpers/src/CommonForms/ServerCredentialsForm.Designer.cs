namespace LorreTro.CommonHelpers.CommonForms
{
    partial class ServerCredentialsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.OKButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.serverNameTextBox = new System.Windows.Forms.TextBox();
            this.authenticationSelector1 = new LorreTro.CommonHelpers.CommonForms.AuthenticationSelector();
            this.SuspendLayout();
            // OKButton
            this.OKButton.Location = new System.Drawing.Point(115, 146);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 1;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // cancelButton
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(196, 146);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Server name:";
            // serverNameTextBox
            this.serverNameTextBox.Enabled = false;
            this.serverNameTextBox.Location = new System.Drawing.Point(88, 12);
            this.serverNameTextBox.Name = "serverNameTextBox";
            this.serverNameTextBox.Size = new System.Drawing.Size(286, 20);
            this.serverNameTextBox.TabIndex = 4;
            // authenticationSelector1
            this.authenticationSelector1.Location = new System.Drawing.Point(12, 38);
            this.authenticationSelector1.Name = "authenticationSelector1";
            this.authenticationSelector1.Password = "";
            this.authenticationSelector1.Size = new System.Drawing.Size(366, 102);
            this.authenticationSelector1.TabIndex = 0;
            this.authenticationSelector1.UserName = "";
            // ServerPropertiesForm
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(386, 176);
            this.Controls.Add(this.serverNameTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.authenticationSelector1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerPropertiesForm";
            this.ShowInTaskbar = false;
            this.Text = "Server Properties";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox serverNameTextBox;
        private LorreTro.CommonHelpers.CommonForms.AuthenticationSelector authenticationSelector1;
    }
}
