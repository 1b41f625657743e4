namespace LorreTro.Monitor.Plugin
{
    partial class MonitorPlugin
    {
        /// <summary>
        /// The Monitor tab: the host's or VM's live charts with the busiest VMs and the alarms
        /// (the Total pages), then a history page per counter; an error page takes the place of
        /// them all when nothing can be shown. The images are blank placeholders.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitContainerHorizontal = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.wizardPages1 = new LorreTro.UI.WizardPages();
            this.TabPageInfo = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.chartControlMemory = new DevExpress.XtraCharts.ChartControl();
            this.chartControlDisk = new DevExpress.XtraCharts.ChartControl();
            this.chartControlNetwork = new DevExpress.XtraCharts.ChartControl();
            this.chartControlCpu = new DevExpress.XtraCharts.ChartControl();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.listViewVmTop = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.listViewAlerts = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.label2 = new System.Windows.Forms.Label();
            this.TabPageError = new System.Windows.Forms.TabPage();
            this.labelError = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.TotalHost = new System.Windows.Forms.TabPage();
            this.CpuAll = new System.Windows.Forms.TabPage();
            this.MemoryHost = new System.Windows.Forms.TabPage();
            this.DiskHost = new System.Windows.Forms.TabPage();
            this.NetworkAll = new System.Windows.Forms.TabPage();
            this.button1 = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.dateEdit1 = new DevExpress.XtraEditors.DateEdit();
            this.dateEdit2 = new DevExpress.XtraEditors.DateEdit();
            this.chartControl1 = new DevExpress.XtraCharts.ChartControl();
            this.chartControl2 = new DevExpress.XtraCharts.ChartControl();
            this.button2 = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.dateEdit3 = new DevExpress.XtraEditors.DateEdit();
            this.dateEdit4 = new DevExpress.XtraEditors.DateEdit();
            this.chartControl3 = new DevExpress.XtraCharts.ChartControl();
            this.button3 = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.dateEdit5 = new DevExpress.XtraEditors.DateEdit();
            this.dateEdit6 = new DevExpress.XtraEditors.DateEdit();
            this.chartControl4 = new DevExpress.XtraCharts.ChartControl();
            this.button4 = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.dateEdit7 = new DevExpress.XtraEditors.DateEdit();
            this.dateEdit8 = new DevExpress.XtraEditors.DateEdit();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox5 = new System.Windows.Forms.PictureBox();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.comboBox3 = new System.Windows.Forms.ComboBox();
            this.comboBox4 = new System.Windows.Forms.ComboBox();
            this.comboBox5 = new System.Windows.Forms.ComboBox();
            this.pictureBox6 = new System.Windows.Forms.PictureBox();
            this.columnHeader11 = new System.Windows.Forms.ColumnHeader();
            this.TotalVm = new System.Windows.Forms.TabPage();
            this.labelVmStatus = new System.Windows.Forms.Label();
            this.pictureBox7 = new System.Windows.Forms.PictureBox();
            this.pictureBox8 = new System.Windows.Forms.PictureBox();
            this.pictureBox9 = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.listViewVmAlarms = new System.Windows.Forms.ListView();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader12 = new System.Windows.Forms.ColumnHeader();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.chartControlVmDisk = new DevExpress.XtraCharts.ChartControl();
            this.chartControlVmNetwork = new DevExpress.XtraCharts.ChartControl();
            this.chartControlVmMemory = new DevExpress.XtraCharts.ChartControl();
            this.chartControlVmCpu = new DevExpress.XtraCharts.ChartControl();
            this.MemoryVm = new System.Windows.Forms.TabPage();
            this.chartControl5 = new DevExpress.XtraCharts.ChartControl();
            this.comboBox6 = new System.Windows.Forms.ComboBox();
            this.button5 = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.dateEdit9 = new DevExpress.XtraEditors.DateEdit();
            this.dateEdit10 = new DevExpress.XtraEditors.DateEdit();
            this.DiskVm = new System.Windows.Forms.TabPage();
            this.chartControl6 = new DevExpress.XtraCharts.ChartControl();
            this.comboBox7 = new System.Windows.Forms.ComboBox();
            this.button6 = new System.Windows.Forms.Button();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.dateEdit11 = new DevExpress.XtraEditors.DateEdit();
            this.dateEdit12 = new DevExpress.XtraEditors.DateEdit();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.imageListButtons = new System.Windows.Forms.ImageList(this.components);
            this.toolTipFilterButton = new System.Windows.Forms.ToolTip(this.components);
            this.wizardPages1.SuspendLayout();
            this.TabPageInfo.SuspendLayout();
            this.TabPageError.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.TotalHost.SuspendLayout();
            this.splitContainerHorizontal.Panel1.SuspendLayout();
            this.splitContainerHorizontal.Panel2.SuspendLayout();
            this.splitContainerHorizontal.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.TotalVm.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            //
            // imageList1: the alarm levels (critical, error, warning, information) of the alarm lists
            //
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.Images.AddRange(new System.Drawing.Image[] { new System.Drawing.Bitmap(16, 16), new System.Drawing.Bitmap(16, 16), new System.Drawing.Bitmap(16, 16), new System.Drawing.Bitmap(16, 16) });
            //
            // imageList2
            //
            this.imageList2.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList2.ImageSize = new System.Drawing.Size(16, 16);
            //
            // imageListButtons: the five filters shown (0-4) and hidden (5-9): host, VM, alerts, warnings, information
            //
            this.imageListButtons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListButtons.ImageSize = new System.Drawing.Size(16, 16);
            for (int i = 0; i < 10; i++)
                this.imageListButtons.Images.Add(new System.Drawing.Bitmap(16, 16));
            //
            // wizardPages1
            //
            this.wizardPages1.Controls.Add(this.TabPageInfo);
            this.wizardPages1.Controls.Add(this.TabPageError);
            this.wizardPages1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardPages1.Name = "wizardPages1";
            this.wizardPages1.SelectedIndex = 0;
            //
            // TabPageInfo
            //
            this.TabPageInfo.Controls.Add(this.tabControl1);
            this.TabPageInfo.Name = "TabPageInfo";
            this.TabPageInfo.Text = "Info";
            //
            // TabPageError
            //
            this.TabPageError.Controls.Add(this.labelError);
            this.TabPageError.Name = "TabPageError";
            this.TabPageError.Text = "Error";
            //
            // labelError
            //
            this.labelError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelError.Name = "labelError";
            this.labelError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // tabControl1: pages tagged "counter type:where" (All, Host or Vm); the Total pages first.
            // Its SelectedIndexChanged is attached once the pages of the selection are in (AddTabControlPages).
            //
            this.tabControl1.Controls.Add(this.TotalHost);
            this.tabControl1.Controls.Add(this.TotalVm);
            this.tabControl1.Controls.Add(this.CpuAll);
            this.tabControl1.Controls.Add(this.MemoryHost);
            this.tabControl1.Controls.Add(this.MemoryVm);
            this.tabControl1.Controls.Add(this.DiskHost);
            this.tabControl1.Controls.Add(this.DiskVm);
            this.tabControl1.Controls.Add(this.NetworkAll);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            //
            // TotalHost
            //
            this.TotalHost.Controls.Add(this.splitContainerHorizontal);
            this.TotalHost.Name = "TotalHost";
            this.TotalHost.Tag = "Total:Host";
            this.TotalHost.Text = "Total";
            this.TotalHost.UseVisualStyleBackColor = true;
            //
            // splitContainerHorizontal: the charts above, the busiest VMs and the alarms below
            //
            this.splitContainerHorizontal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerHorizontal.Name = "splitContainerHorizontal";
            this.splitContainerHorizontal.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainerHorizontal.Panel1.Controls.Add(this.tableLayoutPanel1);
            this.splitContainerHorizontal.Panel2.Controls.Add(this.label1);
            this.splitContainerHorizontal.Panel2.Controls.Add(this.comboBox1);
            this.splitContainerHorizontal.Panel2.Controls.Add(this.listViewVmTop);
            this.splitContainerHorizontal.Panel2.Controls.Add(this.pictureBox6);
            this.splitContainerHorizontal.Panel2.Controls.Add(this.label2);
            this.splitContainerHorizontal.Panel2.Controls.Add(this.pictureBox1);
            this.splitContainerHorizontal.Panel2.Controls.Add(this.pictureBox2);
            this.splitContainerHorizontal.Panel2.Controls.Add(this.pictureBox3);
            this.splitContainerHorizontal.Panel2.Controls.Add(this.pictureBox4);
            this.splitContainerHorizontal.Panel2.Controls.Add(this.pictureBox5);
            this.splitContainerHorizontal.Panel2.Controls.Add(this.listViewAlerts);
            this.splitContainerHorizontal.Size = new System.Drawing.Size(750, 480);
            this.splitContainerHorizontal.SplitterDistance = 300;
            //
            // tableLayoutPanel1
            //
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.chartControlCpu, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.chartControlMemory, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.chartControlDisk, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.chartControlNetwork, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            //
            // chartControlCpu
            //
            this.chartControlCpu.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlCpu.Name = "chartControlCpu";
            this.chartControlCpu.Series.Add(new DevExpress.XtraCharts.Series("CPU (%)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControlCpu.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            //
            // chartControlMemory
            //
            this.chartControlMemory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlMemory.Name = "chartControlMemory";
            this.chartControlMemory.Series.Add(new DevExpress.XtraCharts.Series("Memory (%)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControlMemory.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            //
            // chartControlDisk
            //
            this.chartControlDisk.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlDisk.Name = "chartControlDisk";
            this.chartControlDisk.Series.Add(new DevExpress.XtraCharts.Series("Disk (B/s)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControlDisk.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            //
            // chartControlNetwork
            //
            this.chartControlNetwork.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlNetwork.Name = "chartControlNetwork";
            this.chartControlNetwork.Series.Add(new DevExpress.XtraCharts.Series("Network (B/s)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControlNetwork.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 6);
            this.label1.Name = "label1";
            this.label1.Text = "Busiest VMs by:";
            //
            // comboBox1: sorts the busiest VMs by a counter, in CounterType order
            //
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.Items.AddRange(new object[] { "CPU", "Memory", "Disk", "Network" });
            this.comboBox1.Location = new System.Drawing.Point(100, 3);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(120, 21);
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            //
            // listViewVmTop
            //
            this.listViewVmTop.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.listViewVmTop.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeader1, this.columnHeader2 });
            this.listViewVmTop.FullRowSelect = true;
            this.listViewVmTop.Location = new System.Drawing.Point(3, 30);
            this.listViewVmTop.Name = "listViewVmTop";
            this.listViewVmTop.Size = new System.Drawing.Size(240, 140);
            this.listViewVmTop.SmallImageList = this.imageList2;
            this.listViewVmTop.View = System.Windows.Forms.View.Details;
            this.columnHeader1.Text = "Virtual Machine";
            this.columnHeader1.Width = 140;
            this.columnHeader2.Text = "Value";
            this.columnHeader2.Width = 90;
            //
            // pictureBox6
            //
            this.pictureBox6.Location = new System.Drawing.Point(250, 4);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new System.Drawing.Size(20, 20);
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(272, 6);
            this.label2.Name = "label2";
            this.label2.Text = "Alarms";
            //
            // pictureBox1
            //
            this.pictureBox1.Location = new System.Drawing.Point(330, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(20, 20);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.Tag = "0";
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox1.MouseEnter += new System.EventHandler(this.FilterButtonMouseEnter);
            this.pictureBox1.MouseLeave += new System.EventHandler(this.FilterButtonMouseLeave);
            //
            // pictureBox2
            //
            this.pictureBox2.Location = new System.Drawing.Point(354, 4);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(20, 20);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox2.Tag = "1";
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox2.MouseEnter += new System.EventHandler(this.FilterButtonMouseEnter);
            this.pictureBox2.MouseLeave += new System.EventHandler(this.FilterButtonMouseLeave);
            //
            // pictureBox3
            //
            this.pictureBox3.Location = new System.Drawing.Point(378, 4);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(20, 20);
            this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox3.Tag = "2";
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox3.MouseEnter += new System.EventHandler(this.FilterButtonMouseEnter);
            this.pictureBox3.MouseLeave += new System.EventHandler(this.FilterButtonMouseLeave);
            //
            // pictureBox4
            //
            this.pictureBox4.Location = new System.Drawing.Point(402, 4);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(20, 20);
            this.pictureBox4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox4.Tag = "3";
            this.pictureBox4.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox4.MouseEnter += new System.EventHandler(this.FilterButtonMouseEnter);
            this.pictureBox4.MouseLeave += new System.EventHandler(this.FilterButtonMouseLeave);
            //
            // pictureBox5
            //
            this.pictureBox5.Location = new System.Drawing.Point(426, 4);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new System.Drawing.Size(20, 20);
            this.pictureBox5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox5.Tag = "4";
            this.pictureBox5.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox5.MouseEnter += new System.EventHandler(this.FilterButtonMouseEnter);
            this.pictureBox5.MouseLeave += new System.EventHandler(this.FilterButtonMouseLeave);
            //
            // listViewAlerts
            //
            this.listViewAlerts.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.listViewAlerts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeader3, this.columnHeader4, this.columnHeader5, this.columnHeader6, this.columnHeader11 });
            this.listViewAlerts.FullRowSelect = true;
            this.listViewAlerts.Location = new System.Drawing.Point(250, 30);
            this.listViewAlerts.Name = "listViewAlerts";
            this.listViewAlerts.Size = new System.Drawing.Size(495, 140);
            this.listViewAlerts.SmallImageList = this.imageList1;
            this.listViewAlerts.View = System.Windows.Forms.View.Details;
            this.columnHeader3.Text = "Time";
            this.columnHeader3.Width = 120;
            this.columnHeader4.Text = "Level";
            this.columnHeader4.Width = 70;
            this.columnHeader5.Text = "Source";
            this.columnHeader5.Width = 100;
            this.columnHeader6.Text = "Description";
            this.columnHeader6.Width = 260;
            this.columnHeader11.Text = "Repeats";
            this.columnHeader11.Width = 60;
            //
            // TotalVm
            //
            this.TotalVm.Controls.Add(this.tableLayoutPanel2);
            this.TotalVm.Controls.Add(this.labelVmStatus);
            this.TotalVm.Controls.Add(this.label3);
            this.TotalVm.Controls.Add(this.pictureBox7);
            this.TotalVm.Controls.Add(this.pictureBox8);
            this.TotalVm.Controls.Add(this.pictureBox9);
            this.TotalVm.Controls.Add(this.listViewVmAlarms);
            this.TotalVm.Name = "TotalVm";
            this.TotalVm.Tag = "Total:Vm";
            this.TotalVm.Text = "Total";
            this.TotalVm.UseVisualStyleBackColor = true;
            //
            // tableLayoutPanel2
            //
            this.tableLayoutPanel2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this.chartControlVmCpu, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.chartControlVmMemory, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.chartControlVmDisk, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.chartControlVmNetwork, 1, 1);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 24);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(742, 290);
            //
            // chartControlVmCpu
            //
            this.chartControlVmCpu.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlVmCpu.Name = "chartControlVmCpu";
            this.chartControlVmCpu.Series.Add(new DevExpress.XtraCharts.Series("CPU (%)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControlVmCpu.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            //
            // chartControlVmMemory
            //
            this.chartControlVmMemory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlVmMemory.Name = "chartControlVmMemory";
            this.chartControlVmMemory.Series.Add(new DevExpress.XtraCharts.Series("Memory (MB)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControlVmMemory.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            //
            // chartControlVmDisk
            //
            this.chartControlVmDisk.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlVmDisk.Name = "chartControlVmDisk";
            this.chartControlVmDisk.Series.Add(new DevExpress.XtraCharts.Series("Disk (KB/s)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControlVmDisk.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            //
            // chartControlVmNetwork
            //
            this.chartControlVmNetwork.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlVmNetwork.Name = "chartControlVmNetwork";
            this.chartControlVmNetwork.Series.Add(new DevExpress.XtraCharts.Series("Network (B/s)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControlVmNetwork.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            //
            // labelVmStatus
            //
            this.labelVmStatus.AutoSize = true;
            this.labelVmStatus.Location = new System.Drawing.Point(3, 4);
            this.labelVmStatus.Name = "labelVmStatus";
            //
            // label3
            //
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 322);
            this.label3.Name = "label3";
            this.label3.Text = "Alarms";
            //
            // pictureBox7
            //
            this.pictureBox7.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.pictureBox7.Location = new System.Drawing.Point(60, 320);
            this.pictureBox7.Name = "pictureBox7";
            this.pictureBox7.Size = new System.Drawing.Size(20, 20);
            this.pictureBox7.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox7.Tag = "2";
            this.pictureBox7.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox7.MouseEnter += new System.EventHandler(this.FilterButtonMouseEnter);
            this.pictureBox7.MouseLeave += new System.EventHandler(this.FilterButtonMouseLeave);
            //
            // pictureBox8
            //
            this.pictureBox8.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.pictureBox8.Location = new System.Drawing.Point(84, 320);
            this.pictureBox8.Name = "pictureBox8";
            this.pictureBox8.Size = new System.Drawing.Size(20, 20);
            this.pictureBox8.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox8.Tag = "3";
            this.pictureBox8.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox8.MouseEnter += new System.EventHandler(this.FilterButtonMouseEnter);
            this.pictureBox8.MouseLeave += new System.EventHandler(this.FilterButtonMouseLeave);
            //
            // pictureBox9
            //
            this.pictureBox9.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.pictureBox9.Location = new System.Drawing.Point(108, 320);
            this.pictureBox9.Name = "pictureBox9";
            this.pictureBox9.Size = new System.Drawing.Size(20, 20);
            this.pictureBox9.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox9.Tag = "4";
            this.pictureBox9.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox9.MouseEnter += new System.EventHandler(this.FilterButtonMouseEnter);
            this.pictureBox9.MouseLeave += new System.EventHandler(this.FilterButtonMouseLeave);
            //
            // listViewVmAlarms
            //
            this.listViewVmAlarms.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.listViewVmAlarms.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeader7, this.columnHeader8, this.columnHeader9, this.columnHeader10, this.columnHeader12 });
            this.listViewVmAlarms.FullRowSelect = true;
            this.listViewVmAlarms.Location = new System.Drawing.Point(3, 346);
            this.listViewVmAlarms.Name = "listViewVmAlarms";
            this.listViewVmAlarms.Size = new System.Drawing.Size(742, 130);
            this.listViewVmAlarms.SmallImageList = this.imageList1;
            this.listViewVmAlarms.View = System.Windows.Forms.View.Details;
            this.columnHeader7.Text = "Time";
            this.columnHeader7.Width = 120;
            this.columnHeader8.Text = "Level";
            this.columnHeader8.Width = 70;
            this.columnHeader9.Text = "Source";
            this.columnHeader9.Width = 100;
            this.columnHeader10.Text = "Description";
            this.columnHeader10.Width = 380;
            this.columnHeader12.Text = "Repeats";
            this.columnHeader12.Width = 60;
            //
            // CpuAll
            //
            this.CpuAll.Controls.Add(this.comboBox2);
            this.CpuAll.Controls.Add(this.label4);
            this.CpuAll.Controls.Add(this.dateEdit1);
            this.CpuAll.Controls.Add(this.label5);
            this.CpuAll.Controls.Add(this.dateEdit2);
            this.CpuAll.Controls.Add(this.button1);
            this.CpuAll.Controls.Add(this.chartControl1);
            this.CpuAll.Name = "CpuAll";
            this.CpuAll.Tag = "CPU:All";
            this.CpuAll.Text = "CPU";
            this.CpuAll.UseVisualStyleBackColor = true;
            //
            // comboBox2
            //
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.Items.AddRange(new object[] { "Last hour", "Last day", "Last week", "Last month" });
            this.comboBox2.Location = new System.Drawing.Point(6, 8);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(120, 21);
            this.comboBox2.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(136, 11);
            this.label4.Name = "label4";
            this.label4.Text = "From:";
            //
            // dateEdit1
            //
            this.dateEdit1.Location = new System.Drawing.Point(176, 8);
            this.dateEdit1.Name = "dateEdit1";
            this.dateEdit1.Size = new System.Drawing.Size(160, 21);
            this.dateEdit1.Tag = "From";
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(346, 11);
            this.label5.Name = "label5";
            this.label5.Text = "To:";
            //
            // dateEdit2
            //
            this.dateEdit2.Location = new System.Drawing.Point(376, 8);
            this.dateEdit2.Name = "dateEdit2";
            this.dateEdit2.Size = new System.Drawing.Size(160, 21);
            this.dateEdit2.Tag = "To";
            //
            // button1
            //
            this.button1.Location = new System.Drawing.Point(546, 7);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.Text = "Load";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.buttonLoad_Click);
            //
            // chartControl1
            //
            this.chartControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.chartControl1.Location = new System.Drawing.Point(6, 36);
            this.chartControl1.Name = "chartControl1";
            this.chartControl1.Series.Add(new DevExpress.XtraCharts.Series("CPU (%)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl1.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl1.Size = new System.Drawing.Size(738, 400);
            //
            // MemoryHost
            //
            this.MemoryHost.Controls.Add(this.comboBox3);
            this.MemoryHost.Controls.Add(this.label6);
            this.MemoryHost.Controls.Add(this.dateEdit3);
            this.MemoryHost.Controls.Add(this.label7);
            this.MemoryHost.Controls.Add(this.dateEdit4);
            this.MemoryHost.Controls.Add(this.button2);
            this.MemoryHost.Controls.Add(this.chartControl2);
            this.MemoryHost.Name = "MemoryHost";
            this.MemoryHost.Tag = "Memory:Host";
            this.MemoryHost.Text = "Memory";
            this.MemoryHost.UseVisualStyleBackColor = true;
            //
            // comboBox3
            //
            this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox3.Items.AddRange(new object[] { "Last hour", "Last day", "Last week", "Last month" });
            this.comboBox3.Location = new System.Drawing.Point(6, 8);
            this.comboBox3.Name = "comboBox3";
            this.comboBox3.Size = new System.Drawing.Size(120, 21);
            this.comboBox3.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
            //
            // label6
            //
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(136, 11);
            this.label6.Name = "label6";
            this.label6.Text = "From:";
            //
            // dateEdit3
            //
            this.dateEdit3.Location = new System.Drawing.Point(176, 8);
            this.dateEdit3.Name = "dateEdit3";
            this.dateEdit3.Size = new System.Drawing.Size(160, 21);
            this.dateEdit3.Tag = "From";
            //
            // label7
            //
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(346, 11);
            this.label7.Name = "label7";
            this.label7.Text = "To:";
            //
            // dateEdit4
            //
            this.dateEdit4.Location = new System.Drawing.Point(376, 8);
            this.dateEdit4.Name = "dateEdit4";
            this.dateEdit4.Size = new System.Drawing.Size(160, 21);
            this.dateEdit4.Tag = "To";
            //
            // button2
            //
            this.button2.Location = new System.Drawing.Point(546, 7);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.Text = "Load";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.buttonLoad_Click);
            //
            // chartControl2
            //
            this.chartControl2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.chartControl2.Location = new System.Drawing.Point(6, 36);
            this.chartControl2.Name = "chartControl2";
            this.chartControl2.Series.Add(new DevExpress.XtraCharts.Series("Memory (%)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl2.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl2.Size = new System.Drawing.Size(738, 400);
            //
            // MemoryVm
            //
            this.MemoryVm.Controls.Add(this.comboBox6);
            this.MemoryVm.Controls.Add(this.label12);
            this.MemoryVm.Controls.Add(this.dateEdit9);
            this.MemoryVm.Controls.Add(this.label13);
            this.MemoryVm.Controls.Add(this.dateEdit10);
            this.MemoryVm.Controls.Add(this.button5);
            this.MemoryVm.Controls.Add(this.chartControl5);
            this.MemoryVm.Name = "MemoryVm";
            this.MemoryVm.Tag = "Memory:Vm";
            this.MemoryVm.Text = "Memory";
            this.MemoryVm.UseVisualStyleBackColor = true;
            //
            // comboBox6
            //
            this.comboBox6.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox6.Items.AddRange(new object[] { "Last hour", "Last day", "Last week", "Last month" });
            this.comboBox6.Location = new System.Drawing.Point(6, 8);
            this.comboBox6.Name = "comboBox6";
            this.comboBox6.Size = new System.Drawing.Size(120, 21);
            this.comboBox6.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
            //
            // label12
            //
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(136, 11);
            this.label12.Name = "label12";
            this.label12.Text = "From:";
            //
            // dateEdit9
            //
            this.dateEdit9.Location = new System.Drawing.Point(176, 8);
            this.dateEdit9.Name = "dateEdit9";
            this.dateEdit9.Size = new System.Drawing.Size(160, 21);
            this.dateEdit9.Tag = "From";
            //
            // label13
            //
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(346, 11);
            this.label13.Name = "label13";
            this.label13.Text = "To:";
            //
            // dateEdit10
            //
            this.dateEdit10.Location = new System.Drawing.Point(376, 8);
            this.dateEdit10.Name = "dateEdit10";
            this.dateEdit10.Size = new System.Drawing.Size(160, 21);
            this.dateEdit10.Tag = "To";
            //
            // button5
            //
            this.button5.Location = new System.Drawing.Point(546, 7);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(75, 23);
            this.button5.Text = "Load";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.buttonLoad_Click);
            //
            // chartControl5
            //
            this.chartControl5.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.chartControl5.Location = new System.Drawing.Point(6, 36);
            this.chartControl5.Name = "chartControl5";
            this.chartControl5.Series.Add(new DevExpress.XtraCharts.Series("Memory (MB)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl5.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl5.Size = new System.Drawing.Size(738, 400);
            //
            // DiskHost
            //
            this.DiskHost.Controls.Add(this.comboBox4);
            this.DiskHost.Controls.Add(this.label8);
            this.DiskHost.Controls.Add(this.dateEdit5);
            this.DiskHost.Controls.Add(this.label9);
            this.DiskHost.Controls.Add(this.dateEdit6);
            this.DiskHost.Controls.Add(this.button3);
            this.DiskHost.Controls.Add(this.chartControl3);
            this.DiskHost.Name = "DiskHost";
            this.DiskHost.Tag = "Disk:Host";
            this.DiskHost.Text = "Disk";
            this.DiskHost.UseVisualStyleBackColor = true;
            //
            // comboBox4
            //
            this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox4.Items.AddRange(new object[] { "Last hour", "Last day", "Last week", "Last month" });
            this.comboBox4.Location = new System.Drawing.Point(6, 8);
            this.comboBox4.Name = "comboBox4";
            this.comboBox4.Size = new System.Drawing.Size(120, 21);
            this.comboBox4.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
            //
            // label8
            //
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(136, 11);
            this.label8.Name = "label8";
            this.label8.Text = "From:";
            //
            // dateEdit5
            //
            this.dateEdit5.Location = new System.Drawing.Point(176, 8);
            this.dateEdit5.Name = "dateEdit5";
            this.dateEdit5.Size = new System.Drawing.Size(160, 21);
            this.dateEdit5.Tag = "From";
            //
            // label9
            //
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(346, 11);
            this.label9.Name = "label9";
            this.label9.Text = "To:";
            //
            // dateEdit6
            //
            this.dateEdit6.Location = new System.Drawing.Point(376, 8);
            this.dateEdit6.Name = "dateEdit6";
            this.dateEdit6.Size = new System.Drawing.Size(160, 21);
            this.dateEdit6.Tag = "To";
            //
            // button3
            //
            this.button3.Location = new System.Drawing.Point(546, 7);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.Text = "Load";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.buttonLoad_Click);
            //
            // chartControl3
            //
            this.chartControl3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.chartControl3.Location = new System.Drawing.Point(6, 36);
            this.chartControl3.Name = "chartControl3";
            this.chartControl3.Series.Add(new DevExpress.XtraCharts.Series("Disk (B/s)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl3.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl3.Size = new System.Drawing.Size(738, 400);
            //
            // DiskVm
            //
            this.DiskVm.Controls.Add(this.comboBox7);
            this.DiskVm.Controls.Add(this.label14);
            this.DiskVm.Controls.Add(this.dateEdit11);
            this.DiskVm.Controls.Add(this.label15);
            this.DiskVm.Controls.Add(this.dateEdit12);
            this.DiskVm.Controls.Add(this.button6);
            this.DiskVm.Controls.Add(this.chartControl6);
            this.DiskVm.Name = "DiskVm";
            this.DiskVm.Tag = "Disk:Vm";
            this.DiskVm.Text = "Disk";
            this.DiskVm.UseVisualStyleBackColor = true;
            //
            // comboBox7
            //
            this.comboBox7.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox7.Items.AddRange(new object[] { "Last hour", "Last day", "Last week", "Last month" });
            this.comboBox7.Location = new System.Drawing.Point(6, 8);
            this.comboBox7.Name = "comboBox7";
            this.comboBox7.Size = new System.Drawing.Size(120, 21);
            this.comboBox7.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
            //
            // label14
            //
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(136, 11);
            this.label14.Name = "label14";
            this.label14.Text = "From:";
            //
            // dateEdit11
            //
            this.dateEdit11.Location = new System.Drawing.Point(176, 8);
            this.dateEdit11.Name = "dateEdit11";
            this.dateEdit11.Size = new System.Drawing.Size(160, 21);
            this.dateEdit11.Tag = "From";
            //
            // label15
            //
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(346, 11);
            this.label15.Name = "label15";
            this.label15.Text = "To:";
            //
            // dateEdit12
            //
            this.dateEdit12.Location = new System.Drawing.Point(376, 8);
            this.dateEdit12.Name = "dateEdit12";
            this.dateEdit12.Size = new System.Drawing.Size(160, 21);
            this.dateEdit12.Tag = "To";
            //
            // button6
            //
            this.button6.Location = new System.Drawing.Point(546, 7);
            this.button6.Name = "button6";
            this.button6.Size = new System.Drawing.Size(75, 23);
            this.button6.Text = "Load";
            this.button6.UseVisualStyleBackColor = true;
            this.button6.Click += new System.EventHandler(this.buttonLoad_Click);
            //
            // chartControl6
            //
            this.chartControl6.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.chartControl6.Location = new System.Drawing.Point(6, 36);
            this.chartControl6.Name = "chartControl6";
            this.chartControl6.Series.Add(new DevExpress.XtraCharts.Series("Disk (KB/s)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl6.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl6.Size = new System.Drawing.Size(738, 400);
            //
            // NetworkAll
            //
            this.NetworkAll.Controls.Add(this.comboBox5);
            this.NetworkAll.Controls.Add(this.label10);
            this.NetworkAll.Controls.Add(this.dateEdit7);
            this.NetworkAll.Controls.Add(this.label11);
            this.NetworkAll.Controls.Add(this.dateEdit8);
            this.NetworkAll.Controls.Add(this.button4);
            this.NetworkAll.Controls.Add(this.chartControl4);
            this.NetworkAll.Name = "NetworkAll";
            this.NetworkAll.Tag = "Network:All";
            this.NetworkAll.Text = "Network";
            this.NetworkAll.UseVisualStyleBackColor = true;
            //
            // comboBox5
            //
            this.comboBox5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox5.Items.AddRange(new object[] { "Last hour", "Last day", "Last week", "Last month" });
            this.comboBox5.Location = new System.Drawing.Point(6, 8);
            this.comboBox5.Name = "comboBox5";
            this.comboBox5.Size = new System.Drawing.Size(120, 21);
            this.comboBox5.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
            //
            // label10
            //
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(136, 11);
            this.label10.Name = "label10";
            this.label10.Text = "From:";
            //
            // dateEdit7
            //
            this.dateEdit7.Location = new System.Drawing.Point(176, 8);
            this.dateEdit7.Name = "dateEdit7";
            this.dateEdit7.Size = new System.Drawing.Size(160, 21);
            this.dateEdit7.Tag = "From";
            //
            // label11
            //
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(346, 11);
            this.label11.Name = "label11";
            this.label11.Text = "To:";
            //
            // dateEdit8
            //
            this.dateEdit8.Location = new System.Drawing.Point(376, 8);
            this.dateEdit8.Name = "dateEdit8";
            this.dateEdit8.Size = new System.Drawing.Size(160, 21);
            this.dateEdit8.Tag = "To";
            //
            // button4
            //
            this.button4.Location = new System.Drawing.Point(546, 7);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(75, 23);
            this.button4.Text = "Load";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.buttonLoad_Click);
            //
            // chartControl4
            //
            this.chartControl4.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.chartControl4.Location = new System.Drawing.Point(6, 36);
            this.chartControl4.Name = "chartControl4";
            this.chartControl4.Series.Add(new DevExpress.XtraCharts.Series("Network (B/s)", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl4.Series.Add(new DevExpress.XtraCharts.Series("Trend", DevExpress.XtraCharts.ViewType.Line));
            this.chartControl4.Size = new System.Drawing.Size(738, 400);
            //
            // MonitorPlugin
            //
            this.Controls.Add(this.wizardPages1);
            this.Name = "MonitorPlugin";
            this.Size = new System.Drawing.Size(760, 520);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.TotalVm.ResumeLayout(false);
            this.TotalVm.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.splitContainerHorizontal.Panel1.ResumeLayout(false);
            this.splitContainerHorizontal.Panel2.ResumeLayout(false);
            this.splitContainerHorizontal.Panel2.PerformLayout();
            this.splitContainerHorizontal.ResumeLayout(false);
            this.TotalHost.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.TabPageError.ResumeLayout(false);
            this.TabPageInfo.ResumeLayout(false);
            this.wizardPages1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
