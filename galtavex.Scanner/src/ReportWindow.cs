/*
 * Window hosting a ReportViewer bound to the embedded report definition; Load refreshes it to
 * render. The viewer is public so callers can supply data sources first.
 */
using System.ComponentModel;
using Microsoft.Reporting.WinForms;

namespace LorreTro.Scanner
{
	public class ReportWindow : Metro.Forms.MetroForm
	{
		private System.ComponentModel.IContainer components;
		public ReportViewer reportViewer1;

		public ReportWindow()
		{
			this.InitializeComponent();
		}

		private void ReportWindow_Load(object sender, System.EventArgs e)
		{
			this.reportViewer1.RefreshReport();
		}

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
			this.reportViewer1 = new ReportViewer();
			this.SuspendLayout();
			// 
			// reportViewer1
			// 
			this.reportViewer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
							| System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.reportViewer1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.reportViewer1.LocalReport.ReportEmbeddedResource = "LorreTro.Scanner.Reports.ScannerReport.rdlc";
			this.reportViewer1.Location = new System.Drawing.Point(23, 63);
			this.reportViewer1.Name = "reportViewer1";
			this.reportViewer1.ShowBackButton = false;
			this.reportViewer1.ShowRefreshButton = false;
			this.reportViewer1.ShowStopButton = false;
			this.reportViewer1.Size = new System.Drawing.Size(707, 382);
			this.reportViewer1.TabIndex = 0;
			// 
			// ReportWindow
			// 
			this.ClientSize = new System.Drawing.Size(753, 468);
			this.Controls.Add(this.reportViewer1);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "ReportWindow";
			this.Text = "System Scan Report";
			this.Load += new System.EventHandler(this.ReportWindow_Load);
			this.ResumeLayout(false);

		}
	}
}
