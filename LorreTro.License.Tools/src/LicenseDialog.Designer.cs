namespace LorreTro.License.Tools
{
  partial class LicenseDialog
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.labelLicense = new System.Windows.Forms.Label();
      this.textBoxLicense = new System.Windows.Forms.TextBox();
      this.buttonLoadFile = new System.Windows.Forms.Button();
      this.linkLabelBuy = new System.Windows.Forms.LinkLabel();
      this.buttonOk = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // labelLicense
      // 
      this.labelLicense.AutoSize = true;
      this.labelLicense.Location = new System.Drawing.Point(12, 9);
      this.labelLicense.Name = "labelLicense";
      this.labelLicense.Size = new System.Drawing.Size(240, 13);
      this.labelLicense.TabIndex = 0;
      this.labelLicense.Text = "Paste the license text or load it from a license file:";
      // 
      // textBoxLicense
      // 
      this.textBoxLicense.Location = new System.Drawing.Point(15, 28);
      this.textBoxLicense.Multiline = true;
      this.textBoxLicense.Name = "textBoxLicense";
      this.textBoxLicense.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.textBoxLicense.Size = new System.Drawing.Size(417, 150);
      this.textBoxLicense.TabIndex = 1;
      // 
      // buttonLoadFile
      // 
      this.buttonLoadFile.Location = new System.Drawing.Point(15, 187);
      this.buttonLoadFile.Name = "buttonLoadFile";
      this.buttonLoadFile.Size = new System.Drawing.Size(110, 23);
      this.buttonLoadFile.TabIndex = 2;
      this.buttonLoadFile.Text = "Load from file...";
      this.buttonLoadFile.UseVisualStyleBackColor = true;
      this.buttonLoadFile.Click += new System.EventHandler(this.ButtonLoadFileClick);
      // 
      // linkLabelBuy
      // 
      this.linkLabelBuy.AutoSize = true;
      this.linkLabelBuy.Location = new System.Drawing.Point(140, 192);
      this.linkLabelBuy.Name = "linkLabelBuy";
      this.linkLabelBuy.Size = new System.Drawing.Size(66, 13);
      this.linkLabelBuy.TabIndex = 3;
      this.linkLabelBuy.TabStop = true;
      this.linkLabelBuy.Text = "Buy license";
      this.linkLabelBuy.Visible = false;
      this.linkLabelBuy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabelBuyLinkClicked);
      // 
      // buttonOk
      // 
      this.buttonOk.Location = new System.Drawing.Point(276, 187);
      this.buttonOk.Name = "buttonOk";
      this.buttonOk.Size = new System.Drawing.Size(75, 23);
      this.buttonOk.TabIndex = 4;
      this.buttonOk.Text = "Install";
      this.buttonOk.UseVisualStyleBackColor = true;
      this.buttonOk.Click += new System.EventHandler(this.ButtonOkClick);
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(357, 187);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 5;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      // 
      // LicenseDialog
      // 
      this.AcceptButton = this.buttonOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(444, 222);
      this.Controls.Add(this.labelLicense);
      this.Controls.Add(this.textBoxLicense);
      this.Controls.Add(this.buttonLoadFile);
      this.Controls.Add(this.linkLabelBuy);
      this.Controls.Add(this.buttonOk);
      this.Controls.Add(this.buttonCancel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "LicenseDialog";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Install license";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label labelLicense;
    private System.Windows.Forms.TextBox textBoxLicense;
    private System.Windows.Forms.Button buttonLoadFile;
    private System.Windows.Forms.LinkLabel linkLabelBuy;
    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.Button buttonCancel;
  }
}
