namespace LorreTro.Manager
{
	partial class SupportInformationProgressDialog
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( SupportInformationProgressDialog ) );
			this.supportInformationProgressBar = new System.Windows.Forms.ProgressBar();
			this.progressTimer = new System.Windows.Forms.Timer( this.components );
			this.labelProgressInformation = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.richTextBoxInformation = new System.Windows.Forms.RichTextBox();
			this.btnSaveAs = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// supportInformationProgressBar
			// 
			this.supportInformationProgressBar.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.supportInformationProgressBar.Location = new System.Drawing.Point( 12, 102 );
			this.supportInformationProgressBar.Name = "supportInformationProgressBar";
			this.supportInformationProgressBar.Size = new System.Drawing.Size( 548, 28 );
			this.supportInformationProgressBar.Step = 1;
			this.supportInformationProgressBar.TabIndex = 0;
			// 
			// progressTimer
			// 
			this.progressTimer.Tick += new System.EventHandler( this.progressTimer_Tick );
			// 
			// labelProgressInformation
			// 
			this.labelProgressInformation.AutoSize = true;
			this.labelProgressInformation.Location = new System.Drawing.Point( 12, 86 );
			this.labelProgressInformation.Name = "labelProgressInformation";
			this.labelProgressInformation.Size = new System.Drawing.Size( 0, 13 );
			this.labelProgressInformation.TabIndex = 1;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnCancel.Location = new System.Drawing.Point( 485, 136 );
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size( 75, 23 );
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler( this.btnCancel_Click );
			// 
			// richTextBoxInformation
			// 
			this.richTextBoxInformation.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.richTextBoxInformation.Location = new System.Drawing.Point( 12, 3 );
			this.richTextBoxInformation.Name = "richTextBoxInformation";
			this.richTextBoxInformation.ReadOnly = true;
			this.richTextBoxInformation.Size = new System.Drawing.Size( 548, 93 );
			this.richTextBoxInformation.TabIndex = 3;
			this.richTextBoxInformation.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler( this.richTextBox1_LinkClicked );
			// 
			// btnSaveAs
			// 
			this.btnSaveAs.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnSaveAs.Location = new System.Drawing.Point( 404, 136 );
			this.btnSaveAs.Name = "btnSaveAs";
			this.btnSaveAs.Size = new System.Drawing.Size( 75, 23 );
			this.btnSaveAs.TabIndex = 4;
			this.btnSaveAs.Text = "Save as";
			this.btnSaveAs.UseVisualStyleBackColor = true;
			this.btnSaveAs.Click += new System.EventHandler( this.btnSaveAs_Click );
			// 
			// SupportInformationProgressDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 572, 168 );
			this.Controls.Add( this.btnSaveAs );
			this.Controls.Add( this.richTextBoxInformation );
			this.Controls.Add( this.btnCancel );
			this.Controls.Add( this.labelProgressInformation );
			this.Controls.Add( this.supportInformationProgressBar );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size( 400, 200 );
			this.Name = "SupportInformationProgressDialog";
			this.Text = "Gathering information from hosts";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.SupportInformationProgressDialog_FormClosing );
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler( this.SupportInformationProgressDialog_FormClosed );
			this.Load += new System.EventHandler( this.SupportInformationProgressDialog_Load );
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		private System.Windows.Forms.ProgressBar supportInformationProgressBar;
		private System.Windows.Forms.Timer progressTimer;
		private System.Windows.Forms.Label labelProgressInformation;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.RichTextBox richTextBoxInformation;
		private System.Windows.Forms.Button btnSaveAs;
	}
}
