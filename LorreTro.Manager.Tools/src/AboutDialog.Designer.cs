namespace LorreTro.Manager.Tools
{
	partial class AboutDialog
	{
		static readonly log4net.ILog Log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutDialog));
			this.buttonOk = new System.Windows.Forms.Button();
			this.pictureBoxAboutImage = new System.Windows.Forms.PictureBox();
			this.labelProductTitle = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.labelCopyright = new System.Windows.Forms.Label();
			this.linkLabelUrl = new System.Windows.Forms.LinkLabel();
			this.labelLicense = new System.Windows.Forms.Label();
			this.labelLicenseStatus = new System.Windows.Forms.Label();
			this.linkLabelInstallLicense = new System.Windows.Forms.LinkLabel();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnFileCreateDateTime = new System.Windows.Forms.ColumnHeader();
			this.columnInstances = new System.Windows.Forms.ColumnHeader();
			this.columnLicenseCPUs = new System.Windows.Forms.ColumnHeader();
			this.columnExpiredDate = new System.Windows.Forms.ColumnHeader();
			this.labelLicenseCount = new System.Windows.Forms.Label();
			this.linkLabelRemoveLicense = new System.Windows.Forms.LinkLabel();
			this.labelInstance = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxAboutImage)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(391, 13);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 8;
			this.buttonOk.Text = "OK";
			this.buttonOk.UseVisualStyleBackColor = true;
			// 
			// pictureBoxAboutImage
			// 
			this.pictureBoxAboutImage.ErrorImage = null;
			this.pictureBoxAboutImage.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxAboutImage.Image")));
			this.pictureBoxAboutImage.InitialImage = null;
			this.pictureBoxAboutImage.Location = new System.Drawing.Point(19, 13);
			this.pictureBoxAboutImage.Name = "pictureBoxAboutImage";
			this.pictureBoxAboutImage.Size = new System.Drawing.Size(48, 48);
			this.pictureBoxAboutImage.TabIndex = 9;
			this.pictureBoxAboutImage.TabStop = false;
			// 
			// labelProductTitle
			// 
			this.labelProductTitle.AutoSize = true;
			this.labelProductTitle.Location = new System.Drawing.Point(76, 14);
			this.labelProductTitle.Name = "labelProductTitle";
			this.labelProductTitle.Size = new System.Drawing.Size(78, 13);
			this.labelProductTitle.TabIndex = 10;
			this.labelProductTitle.Text = "galtavex Manager";
			// 
			// labelVersion
			// 
			this.labelVersion.AutoSize = true;
			this.labelVersion.Location = new System.Drawing.Point(76, 33);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(0, 13);
			this.labelVersion.TabIndex = 10;
			// 
			// labelCopyright
			// 
			this.labelCopyright.AutoSize = true;
			this.labelCopyright.Location = new System.Drawing.Point(76, 48);
			this.labelCopyright.Name = "labelCopyright";
			this.labelCopyright.Size = new System.Drawing.Size(164, 13);
			this.labelCopyright.TabIndex = 10;
			this.labelCopyright.Text = "Copyright © galtavex Software 2016";
			// 
			// linkLabelUrl
			// 
			this.linkLabelUrl.AutoSize = true;
			this.linkLabelUrl.Location = new System.Drawing.Point(76, 69);
			this.linkLabelUrl.Name = "linkLabelUrl";
			this.linkLabelUrl.Size = new System.Drawing.Size(114, 13);
			this.linkLabelUrl.TabIndex = 11;
			this.linkLabelUrl.TabStop = true;
			this.linkLabelUrl.Text = "http://www.galtavex.example";
			this.linkLabelUrl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel1LinkClicked);
			// 
			// labelLicense
			// 
			this.labelLicense.AutoSize = true;
			this.labelLicense.Location = new System.Drawing.Point(9, 93);
			this.labelLicense.Name = "labelLicense";
			this.labelLicense.Size = new System.Drawing.Size(47, 13);
			this.labelLicense.TabIndex = 12;
			this.labelLicense.Text = "License:";
			// 
			// labelLicenseStatus
			// 
			this.labelLicenseStatus.AutoSize = true;
			this.labelLicenseStatus.Location = new System.Drawing.Point(76, 93);
			this.labelLicenseStatus.Name = "labelLicenseStatus";
			this.labelLicenseStatus.Size = new System.Drawing.Size(65, 13);
			this.labelLicenseStatus.TabIndex = 13;
			this.labelLicenseStatus.Text = "Free version";
			// 
			// linkLabelInstallLicense
			// 
			this.linkLabelInstallLicense.AutoSize = true;
			this.linkLabelInstallLicense.Location = new System.Drawing.Point(9, 215);
			this.linkLabelInstallLicense.Name = "linkLabelInstallLicense";
			this.linkLabelInstallLicense.Size = new System.Drawing.Size(70, 13);
			this.linkLabelInstallLicense.TabIndex = 14;
			this.linkLabelInstallLicense.TabStop = true;
			this.linkLabelInstallLicense.Text = "Install license";
			this.linkLabelInstallLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabelInstallLicenseLinkClicked);
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnFileCreateDateTime,
            this.columnInstances,
            this.columnLicenseCPUs,
            this.columnExpiredDate});
			this.listView1.FullRowSelect = true;
			this.listView1.Location = new System.Drawing.Point(12, 139);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(454, 67);
			this.listView1.TabIndex = 29;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "#";
			this.columnHeader1.Width = 40;
			// 
			// columnFileCreateDateTime
			// 
			this.columnFileCreateDateTime.Text = "Installation Date";
			this.columnFileCreateDateTime.Width = 130;
			// 
			// columnInstances
			// 
			this.columnInstances.Text = "Licenses";
			// 
			// columnLicenseCPUs
			// 
			this.columnLicenseCPUs.Text = "License CPU\'s";
			this.columnLicenseCPUs.Width = 88;
			// 
			// columnExpiredDate
			// 
			this.columnExpiredDate.Text = "Expiration Date";
			this.columnExpiredDate.Width = 130;
			// 
			// labelLicenseCount
			// 
			this.labelLicenseCount.AutoSize = true;
			this.labelLicenseCount.Location = new System.Drawing.Point(9, 113);
			this.labelLicenseCount.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
			this.labelLicenseCount.MaximumSize = new System.Drawing.Size(0, 17);
			this.labelLicenseCount.Name = "labelLicenseCount";
			this.labelLicenseCount.Size = new System.Drawing.Size(75, 13);
			this.labelLicenseCount.TabIndex = 28;
			this.labelLicenseCount.Text = "License Count";
			this.labelLicenseCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelLicenseCount.Visible = false;
			// 
			// linkLabelRemoveLicense
			// 
			this.linkLabelRemoveLicense.AutoSize = true;
			this.linkLabelRemoveLicense.Location = new System.Drawing.Point(383, 215);
			this.linkLabelRemoveLicense.Name = "linkLabelRemoveLicense";
			this.linkLabelRemoveLicense.Size = new System.Drawing.Size(83, 13);
			this.linkLabelRemoveLicense.TabIndex = 30;
			this.linkLabelRemoveLicense.TabStop = true;
			this.linkLabelRemoveLicense.Text = "Remove license";
			this.linkLabelRemoveLicense.Visible = false;
			this.linkLabelRemoveLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRemoveLicense_LinkClicked);
			// 
			// labelInstance
			// 
			this.labelInstance.AutoSize = true;
			this.labelInstance.Location = new System.Drawing.Point(192, 93);
			this.labelInstance.Name = "labelInstance";
			this.labelInstance.Size = new System.Drawing.Size(79, 13);
			this.labelInstance.TabIndex = 31;
			this.labelInstance.Text = "Instance Name";
			this.labelInstance.Visible = false;
			// 
			// AboutDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(478, 246);
			this.Controls.Add(this.labelInstance);
			this.Controls.Add(this.linkLabelRemoveLicense);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.labelLicenseCount);
			this.Controls.Add(this.linkLabelInstallLicense);
			this.Controls.Add(this.labelLicenseStatus);
			this.Controls.Add(this.labelLicense);
			this.Controls.Add(this.linkLabelUrl);
			this.Controls.Add(this.labelCopyright);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.labelProductTitle);
			this.Controls.Add(this.pictureBoxAboutImage);
			this.Controls.Add(this.buttonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About galtavex Manager";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AboutDialog_FormClosed);
			this.Load += new System.EventHandler(this.AboutDialogLoad);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxAboutImage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.PictureBox pictureBoxAboutImage;
		private System.Windows.Forms.Label labelProductTitle;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Label labelCopyright;
		private System.Windows.Forms.LinkLabel linkLabelUrl;
		private System.Windows.Forms.Label labelLicense;
		private System.Windows.Forms.Label labelLicenseStatus;
		private System.Windows.Forms.LinkLabel linkLabelInstallLicense;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnFileCreateDateTime;
		private System.Windows.Forms.ColumnHeader columnInstances;
		private System.Windows.Forms.ColumnHeader columnExpiredDate;
		private System.Windows.Forms.Label labelLicenseCount;
		private System.Windows.Forms.LinkLabel linkLabelRemoveLicense;
		private System.Windows.Forms.Label labelInstance;
		private System.Windows.Forms.ColumnHeader columnLicenseCPUs;

	}
}
