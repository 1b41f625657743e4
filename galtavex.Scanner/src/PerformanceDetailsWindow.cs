/*
 * Dialog that shows a PerformanceDetails snapshot as a grouped two-column list. The Load handler
 * throws away the designer's placeholder rows and rebuilds every row through AddListViewItem. Rows
 * start with image key "1", and values past fixed thresholds switch to key "2", or "3" for a
 * nonzero critical count. PerformanceDetails must be assigned before the form is shown, because
 * Load reads it without a null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using LorreTro.Scanner.Utilities;

namespace LorreTro.Scanner
{
	public class PerformanceDetailsWindow : Metro.Forms.MetroForm
	{
		private System.ComponentModel.IContainer components;
		private LorreTro.Metro.Controls.MetroButton btnClose;
		private System.Windows.Forms.ListView lvDetails;
		private LorreTro.Metro.Controls.MetroLabel lblDescription;
		private LorreTro.Metro.Controls.MetroButton btnDownloadMonitor;
		private System.Windows.Forms.ImageList imlListView;
		private LorreTro.Metro.Controls.MetroLabel metroLabel1;

		public PerformanceDetails PerformanceDetails { get; set; }

		public PerformanceDetailsWindow()
		{
			this.InitializeComponent();
		}

		private void btnDownloadMonitor_Click(object sender, EventArgs e)
		{
			// Any failure to open the page, including a null process from Process.Start, ends in
			// the empty catch, so the click then does nothing.
			try
			{
				var p = System.Diagnostics.Process.Start("http://www.vendor.example/hyper-v-cloud-vmonitor.aspx");
				p.WaitForInputIdle();
			}
			catch
			{
			}
		}

		private void PerformanceDetailsWindow_Load(object sender, EventArgs e)
		{
			// Clears the "<ERROR>" sample rows that InitializeComponent adds for the designer.
			lvDetails.Items.Clear();

			var lvi = this.AddListViewItem(
					"galtavex vMonitor",
					"lv59vMonitorGroup",
					VMonitorStatusConverter.ToString(this.PerformanceDetails.VMonitorStatus),
					"1"
				);
			if (this.PerformanceDetails.VMonitorStatus != LorreTroVMonitorStatus.Running)
				lvi.ImageKey = "2";
			// The download label and button stay visible only when the monitor is NotInstalled.
			if (this.PerformanceDetails.VMonitorStatus != LorreTroVMonitorStatus.NotInstalled)
			{
				this.lblDescription.Visible = false;
				this.btnDownloadMonitor.Visible = false;
			}

			this.AddListViewItem(
					"Ok Status",
					"lvHealthSummaryGroup",
					this.PerformanceDetails.HealthSummaryOkStatus.ToString(),
					"1"
				);

			lvi = this.AddListViewItem(
				"Critical Status",
				"lvHealthSummaryGroup",
				this.PerformanceDetails.HealthSummaryCriticalStatus.ToString(),
				"1"
				);
			if (this.PerformanceDetails.HealthSummaryCriticalStatus > 0)
				lvi.ImageKey = "3";

			lvi = this.AddListViewItem(
					"Virtual Processor Units / Logical Processor Units",
					"lvProcessorsGroup",
					this.PerformanceDetails.VpuLpuRatio.ToString("F"),
					"1"
				);
			// Ratio above 8 is flagged, e.g. 20 virtual on 2 logical processors gives 10.00 and
			// key "2".
			if (this.PerformanceDetails.VpuLpuRatio > 8f)
				lvi.ImageKey = "2";

			// -1 marks that no VM is running, so a text row with key "2" replaces the percentage.
			if (this.PerformanceDetails.LpuUsage != -1f)
			{
				lvi = this.AddListViewItem(
					"LPU (Logical Processor Unit) Usage",
					"lvProcessorsGroup",
					this.PerformanceDetails.LpuUsage.ToString("P"),
					"1"
					);
				// Usage is a fraction: "P" shows 0.65 as 65.00 % and anything above 0.6 gets key
				// "2".
				if (this.PerformanceDetails.LpuUsage > 0.6f)
					lvi.ImageKey = "2";
			}
			else
			{
				this.AddListViewItem(
					"LPU (Logical Processor Unit) Usage",
					"lvProcessorsGroup",
					"No VM is running",
					"2"
					);
			}

			if (this.PerformanceDetails.VpuUsage != -1f)
			{
				lvi = this.AddListViewItem(
					"VPU (Virtual Processor Unit) Usage",
					"lvProcessorsGroup",
					this.PerformanceDetails.VpuUsage.ToString("P"),
					"1"
					);
				if (this.PerformanceDetails.VpuUsage > 0.6f)
					lvi.ImageKey = "2";
			}
			else
			{
				this.AddListViewItem(
					"VPU (Virtual Processor Unit) Usage",
					"lvProcessorsGroup",
					"No VM is running",
					"2"
					);
			}

			lvi = this.AddListViewItem(
				"Memory Available",
				"lvMemoryGroup",
				this.PerformanceDetails.MemoryAvailable.ToString("P"),
				"1"
				);
			// Low free memory is flagged, e.g. 0.20 shows as 20.00 % and gets key "2".
			if (this.PerformanceDetails.MemoryAvailable < 0.25f)
				lvi.ImageKey = "2";
			lvi = this.AddListViewItem(
				"Memory Pressure",
				"lvMemoryGroup",
				string.Format("{0:F} pages/sec", this.PerformanceDetails.MemoryPressure),
				"1"
				);
			if (this.PerformanceDetails.MemoryPressure > 500)
				lvi.ImageKey = "2";

			// Each network entry adds two rows, usage and output queue length, labelled with the
			// entry's name; an empty list adds none.
			foreach (var udp in this.PerformanceDetails.NetworkDetails)
			{
				lvi = this.AddListViewItem(
					string.Format("{0} - Usage", udp.Name),
					"lvNetworkGroup",
					udp.Usage.ToString("P"),
					"1"
					);
				if (udp.Usage > 0.4f)
					lvi.ImageKey = "2";

				lvi = this.AddListViewItem(
					string.Format("{0} - Output Queue Length", udp.Name),
					"lvNetworkGroup",
					udp.QueueLength.ToString("F"),
					"1"
					);
				if (udp.QueueLength > 0)
					lvi.ImageKey = "2";
			}


			foreach (var udp in this.PerformanceDetails.StorageDetails)
			{
				lvi = this.AddListViewItem(
					string.Format("{0} - Usage", udp.Name),
					"lvStorageGroup",
					string.Format("{0:F} MiB/sec", udp.Usage),
					"1"
					);
				// Usage here is MiB/sec, compared directly against 0.3.
				if (udp.Usage > 0.3f)
					lvi.ImageKey = "2";

				lvi = this.AddListViewItem(
					string.Format("{0} - Queue Length", udp.Name),
					"lvStorageGroup",
					udp.QueueLength.ToString("F"),
					"1"
					);
				if (udp.QueueLength > 0.32f)
					lvi.ImageKey = "2";
			}
		}

		/// <summary>
		/// Group is looked up by name, so the group argument must be one of the names set in
		/// InitializeComponent; the image argument must be a key of imlListView.
		/// </summary>
		private ListViewItem AddListViewItem(string text, string group, string subtext, string image = "1")
		{
			ListViewItem lvi = lvDetails.Items.Add(text);
			lvi.Group = lvDetails.Groups[group];
			lvi.SubItems.Add(subtext);
			lvi.ImageKey = image;
			return lvi;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The image list keys "0" to "3" set here are the ImageKey values the Load handler
		/// assigns.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.ColumnHeader DescriptionColumnHeader;
			System.Windows.Forms.ColumnHeader StatusColumnHeader;
			System.Windows.Forms.ListViewGroup RootGroup = new System.Windows.Forms.ListViewGroup("galtavex vMonitor", System.Windows.Forms.HorizontalAlignment.Left);
			System.Windows.Forms.ListViewGroup HealthSummaryGroup = new System.Windows.Forms.ListViewGroup("Hyper-V VM Health Summary", System.Windows.Forms.HorizontalAlignment.Left);
			System.Windows.Forms.ListViewGroup ProcessorsGroup = new System.Windows.Forms.ListViewGroup("Processors", System.Windows.Forms.HorizontalAlignment.Left);
			System.Windows.Forms.ListViewGroup MemoryGroup = new System.Windows.Forms.ListViewGroup("Memory", System.Windows.Forms.HorizontalAlignment.Left);
			System.Windows.Forms.ListViewGroup NetworkGroup = new System.Windows.Forms.ListViewGroup("Network", System.Windows.Forms.HorizontalAlignment.Left);
			System.Windows.Forms.ListViewGroup StorageGroup = new System.Windows.Forms.ListViewGroup("Storage", System.Windows.Forms.HorizontalAlignment.Left);
			System.Windows.Forms.ListViewItem lv59vMonitorItem = new System.Windows.Forms.ListViewItem(new string[] {
            "galtavex vMonitor",
            "Not installed"}, -1);
			System.Windows.Forms.ListViewItem OkStatusListViewItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Ok Status",
            "<ERROR>"}, -1);
			System.Windows.Forms.ListViewItem CriticalStatusListViewItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Critical Status",
            "<ERROR>"}, -1);
			System.Windows.Forms.ListViewItem Processors = new System.Windows.Forms.ListViewItem(new string[] {
            "Virtual Processors / Logical Processors",
            "<ERROR>"}, -1);
			System.Windows.Forms.ListViewItem LogicalProcessorUsageListViewItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Logical Processor Usage",
            "<ERROR> %"}, -1);
			System.Windows.Forms.ListViewItem VirtualProcessorUsageListViewItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Virtual Processor Usage",
            "<ERROR> %"}, -1);
			System.Windows.Forms.ListViewItem MemoryAvailableListViewItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Memory Available",
            "<ERROR> %"}, -1);
			System.Windows.Forms.ListViewItem MemoryPressureListViewItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Memory Pressure",
            "<ERROR> pages/sec"}, -1);
			System.Windows.Forms.ListViewItem NetworkUsageListViewItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Network Usage",
            "<ERROR> %"}, -1);
			System.Windows.Forms.ListViewItem NetworkOutputQueueLengthListViewItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Network Output Queue Length",
            "<ERROR>"}, -1);
			System.Windows.Forms.ListViewItem StorageUsageListViewItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Storage Usage",
            "<ERROR> MiB/sec"}, -1);
			System.Windows.Forms.ListViewItem StorageQueueLengthListViewItem = new System.Windows.Forms.ListViewItem(new string[] {
            "Storage Queue Length",
            "<ERROR>"}, -1);
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PerformanceDetailsWindow));
			this.btnClose = new LorreTro.Metro.Controls.MetroButton();
			this.lvDetails = new System.Windows.Forms.ListView();
			this.imlListView = new System.Windows.Forms.ImageList(this.components);
			this.lblDescription = new LorreTro.Metro.Controls.MetroLabel();
			this.btnDownloadMonitor = new LorreTro.Metro.Controls.MetroButton();
			this.metroLabel1 = new LorreTro.Metro.Controls.MetroLabel();
			DescriptionColumnHeader = new System.Windows.Forms.ColumnHeader();
			StatusColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// DescriptionColumnHeader
			// 
			DescriptionColumnHeader.Text = "Description";
			DescriptionColumnHeader.Width = 400;
			// 
			// StatusColumnHeader
			// 
			StatusColumnHeader.Text = "Status";
			StatusColumnHeader.Width = 150;
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnClose.Highlight = false;
			this.btnClose.Location = new System.Drawing.Point(592, 452);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(140, 40);
			this.btnClose.Style = LorreTro.Metro.MetroColorStyle.Green;
			this.btnClose.StyleManager = null;
			this.btnClose.TabIndex = 2;
			this.btnClose.Text = "Close";
			this.btnClose.Theme = LorreTro.Metro.MetroThemeStyle.Default;
			// 
			// lvDetails
			// 
			this.lvDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lvDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            DescriptionColumnHeader,
            StatusColumnHeader});
			RootGroup.Header = "galtavex vMonitor";
			RootGroup.Name = "lv59vMonitorGroup";
			HealthSummaryGroup.Header = "Hyper-V VM Health Summary";
			HealthSummaryGroup.Name = "lvHealthSummaryGroup";
			ProcessorsGroup.Header = "Processors";
			ProcessorsGroup.Name = "lvProcessorsGroup";
			MemoryGroup.Header = "Memory";
			MemoryGroup.Name = "lvMemoryGroup";
			NetworkGroup.Header = "Network";
			NetworkGroup.Name = "lvNetworkGroup";
			StorageGroup.Header = "Storage";
			StorageGroup.Name = "lvStorageGroup";
			this.lvDetails.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            RootGroup,
            HealthSummaryGroup,
            ProcessorsGroup,
            MemoryGroup,
            NetworkGroup,
            StorageGroup});
			lv59vMonitorItem.Group = RootGroup;
			OkStatusListViewItem.Group = HealthSummaryGroup;
			CriticalStatusListViewItem.Group = HealthSummaryGroup;
			Processors.Group = ProcessorsGroup;
			LogicalProcessorUsageListViewItem.Group = ProcessorsGroup;
			VirtualProcessorUsageListViewItem.Group = ProcessorsGroup;
			MemoryAvailableListViewItem.Group = MemoryGroup;
			MemoryPressureListViewItem.Group = MemoryGroup;
			NetworkUsageListViewItem.Group = NetworkGroup;
			NetworkOutputQueueLengthListViewItem.Group = NetworkGroup;
			StorageUsageListViewItem.Group = StorageGroup;
			StorageQueueLengthListViewItem.Group = StorageGroup;
			this.lvDetails.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            lv59vMonitorItem,
            OkStatusListViewItem,
            CriticalStatusListViewItem,
            Processors,
            LogicalProcessorUsageListViewItem,
            VirtualProcessorUsageListViewItem,
            MemoryAvailableListViewItem,
            MemoryPressureListViewItem,
            NetworkUsageListViewItem,
            NetworkOutputQueueLengthListViewItem,
            StorageUsageListViewItem,
            StorageQueueLengthListViewItem});
			this.lvDetails.Location = new System.Drawing.Point(27, 94);
			this.lvDetails.Margin = new System.Windows.Forms.Padding(3, 3, 3, 8);
			this.lvDetails.Name = "lvDetails";
			this.lvDetails.Size = new System.Drawing.Size(704, 298);
			this.lvDetails.SmallImageList = this.imlListView;
			this.lvDetails.TabIndex = 0;
			this.lvDetails.UseCompatibleStateImageBehavior = false;
			this.lvDetails.View = System.Windows.Forms.View.Details;
			// 
			// imlListView
			// 
			this.imlListView.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlListView.ImageStream")));
			this.imlListView.TransparentColor = System.Drawing.Color.Transparent;
			this.imlListView.Images.SetKeyName(0, "0");
			this.imlListView.Images.SetKeyName(1, "1");
			this.imlListView.Images.SetKeyName(2, "2");
			this.imlListView.Images.SetKeyName(3, "3");
			// 
			// lblDescription
			// 
			this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblDescription.CustomBackground = false;
			this.lblDescription.CustomForeColor = false;
			this.lblDescription.FontSize = LorreTro.Metro.MetroLabelSize.Tall;
			this.lblDescription.FontWeight = LorreTro.Metro.MetroLabelWeight.Light;
			this.lblDescription.LabelMode = LorreTro.Metro.Controls.MetroLabelMode.Default;
			this.lblDescription.Location = new System.Drawing.Point(26, 400);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(704, 43);
			this.lblDescription.Style = LorreTro.Metro.MetroColorStyle.Green;
			this.lblDescription.StyleManager = null;
			this.lblDescription.TabIndex = 2;
			this.lblDescription.Text = resources.GetString("lblDescription.Text");
			this.lblDescription.Theme = LorreTro.Metro.MetroThemeStyle.Default;
			this.lblDescription.UseStyleColors = false;
			// 
			// btnDownloadMonitor
			// 
			this.btnDownloadMonitor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDownloadMonitor.Highlight = true;
			this.btnDownloadMonitor.Location = new System.Drawing.Point(26, 452);
			this.btnDownloadMonitor.Name = "btnDownloadMonitor";
			this.btnDownloadMonitor.Size = new System.Drawing.Size(200, 40);
			this.btnDownloadMonitor.Style = LorreTro.Metro.MetroColorStyle.Lime;
			this.btnDownloadMonitor.StyleManager = null;
			this.btnDownloadMonitor.TabIndex = 1;
			this.btnDownloadMonitor.Text = "Download Cloud Monitor";
			this.btnDownloadMonitor.Theme = LorreTro.Metro.MetroThemeStyle.Default;
			this.btnDownloadMonitor.Click += new System.EventHandler(this.btnDownloadMonitor_Click);
			// 
			// metroLabel1
			// 
			this.metroLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.metroLabel1.CustomBackground = false;
			this.metroLabel1.CustomForeColor = false;
			this.metroLabel1.FontSize = LorreTro.Metro.MetroLabelSize.Tall;
			this.metroLabel1.FontWeight = LorreTro.Metro.MetroLabelWeight.Light;
			this.metroLabel1.LabelMode = LorreTro.Metro.Controls.MetroLabelMode.Default;
			this.metroLabel1.Location = new System.Drawing.Point(26, 60);
			this.metroLabel1.Name = "metroLabel1";
			this.metroLabel1.Size = new System.Drawing.Size(704, 20);
			this.metroLabel1.Style = LorreTro.Metro.MetroColorStyle.Green;
			this.metroLabel1.StyleManager = null;
			this.metroLabel1.TabIndex = 3;
			this.metroLabel1.Text = "Performance monitoring is important for overall health of your system diagnostics" +
    ".";
			this.metroLabel1.Theme = LorreTro.Metro.MetroThemeStyle.Default;
			this.metroLabel1.UseStyleColors = false;
			// 
			// PerformanceDetailsWindow
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(758, 518);
			this.Controls.Add(this.metroLabel1);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.lvDetails);
			this.Controls.Add(this.btnDownloadMonitor);
			this.Controls.Add(this.btnClose);
			this.Font = new System.Drawing.Font("Segoe UI Semilight", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Location = new System.Drawing.Point(0, 0);
			this.MaximizeBox = false;
			this.Name = "PerformanceDetailsWindow";
			this.Padding = new System.Windows.Forms.Padding(23, 69, 23, 23);
			this.Resizable = false;
			this.ShowInTaskbar = false;
			this.Text = "Performance Details";
			this.Load += new System.EventHandler(this.PerformanceDetailsWindow_Load);
			this.ResumeLayout(false);

		}
	}
}
