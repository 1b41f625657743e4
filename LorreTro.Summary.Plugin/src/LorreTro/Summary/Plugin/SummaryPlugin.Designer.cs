namespace LorreTro.Summary.Plugin
{
    public partial class SummaryPlugin
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The four pages in Mode order on hidden tabs, each a chart or list area above its
        /// "Latest alarms" list with the filter picture boxes; the fields are in SummaryPlugin.cs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imageListButtons = new System.Windows.Forms.ImageList(this.components);
            this.toolTipPictureBox = new System.Windows.Forms.ToolTip(this.components);
            this.toolTipIpAddresses = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenuStripListView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.wizardPagesSummary = new LorreTro.UI.WizardPages();
            this.tabPageDc = new System.Windows.Forms.TabPage();
            this.tabPageCluster = new System.Windows.Forms.TabPage();
            this.tabPageHost = new System.Windows.Forms.TabPage();
            this.tabPageVm = new System.Windows.Forms.TabPage();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            this.splitContainer7 = new System.Windows.Forms.SplitContainer();
            this.splitContainer8 = new System.Windows.Forms.SplitContainer();
            this.splitContainer9 = new System.Windows.Forms.SplitContainer();
            this.splitContainer10 = new System.Windows.Forms.SplitContainer();
            this.splitContainer11 = new System.Windows.Forms.SplitContainer();
            this.splitContainer12 = new System.Windows.Forms.SplitContainer();
            this.splitContainer13 = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanelDc = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelCluster = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelHost = new System.Windows.Forms.TableLayoutPanel();
            this.chartControlDcHostsHealth = new DevExpress.XtraCharts.ChartControl();
            this.chartControlDcClustersHealth = new DevExpress.XtraCharts.ChartControl();
            this.chartControlDcVmsHealth = new DevExpress.XtraCharts.ChartControl();
            this.chartControlClusterNodesHealth = new DevExpress.XtraCharts.ChartControl();
            this.chartControlClusterVmsHealth = new DevExpress.XtraCharts.ChartControl();
            this.chartControlHostVmsHealth = new DevExpress.XtraCharts.ChartControl();
            this.pictureBoxDcSeparator = new System.Windows.Forms.PictureBox();
            this.pictureBoxDcHostAlerts = new System.Windows.Forms.PictureBox();
            this.pictureBoxDcClusterAlerts = new System.Windows.Forms.PictureBox();
            this.pictureBoxDcVmAlerts = new System.Windows.Forms.PictureBox();
            this.pictureBoxDcError = new System.Windows.Forms.PictureBox();
            this.pictureBoxDcWarning = new System.Windows.Forms.PictureBox();
            this.pictureBoxDcInfo = new System.Windows.Forms.PictureBox();
            this.pictureBoxClusterSeparator = new System.Windows.Forms.PictureBox();
            this.pictureBoxClusterClusterAlerts = new System.Windows.Forms.PictureBox();
            this.pictureBoxClusterVmAlerts = new System.Windows.Forms.PictureBox();
            this.pictureBoxClusterError = new System.Windows.Forms.PictureBox();
            this.pictureBoxClusterWarning = new System.Windows.Forms.PictureBox();
            this.pictureBoxClusterInfo = new System.Windows.Forms.PictureBox();
            this.pictureBoxHostSeparator = new System.Windows.Forms.PictureBox();
            this.pictureBoxHostHostAlerts = new System.Windows.Forms.PictureBox();
            this.pictureBoxHostVmAlerts = new System.Windows.Forms.PictureBox();
            this.pictureBoxHostError = new System.Windows.Forms.PictureBox();
            this.pictureBoxHostWarning = new System.Windows.Forms.PictureBox();
            this.pictureBoxHostInfo = new System.Windows.Forms.PictureBox();
            this.pictureBoxVmError = new System.Windows.Forms.PictureBox();
            this.pictureBoxVmWarning = new System.Windows.Forms.PictureBox();
            this.pictureBoxVmInfo = new System.Windows.Forms.PictureBox();
            this.labelDcLatestAlarms = new System.Windows.Forms.Label();
            this.labelClusterLatestAlarms = new System.Windows.Forms.Label();
            this.labelHostLatestAlarms = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelHostGeneral = new System.Windows.Forms.Label();
            this.labelHostDisks = new System.Windows.Forms.Label();
            this.labelHostDetailed = new System.Windows.Forms.Label();
            this.labelHostAdditional = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.labelIps = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.labelHypervisorPresent = new System.Windows.Forms.Label();
            this.labelIPAddresses = new System.Windows.Forms.Label();
            this.labelIsVm = new System.Windows.Forms.Label();
            this.labelPartOfDomain = new System.Windows.Forms.Label();
            this.labelVmGeneral = new System.Windows.Forms.Label();
            this.labelDataStorage = new System.Windows.Forms.Label();
            this.labelConfigStorage = new System.Windows.Forms.Label();
            this.labelNetworkInfo = new System.Windows.Forms.Label();
            this.labelVmCommands = new System.Windows.Forms.Label();
            this.labelNotes = new System.Windows.Forms.Label();
            this.listViewDcAlarms = new System.Windows.Forms.ListView();
            this.listViewClusterAlarms = new System.Windows.Forms.ListView();
            this.listViewHostAlarms = new System.Windows.Forms.ListView();
            this.listViewVmAlarms = new System.Windows.Forms.ListView();
            this.listViewClusterGeneralInfo = new System.Windows.Forms.ListView();
            this.listClusterDisks = new System.Windows.Forms.ListView();
            this.listClusterDiskVolumes = new System.Windows.Forms.ListView();
            this.listViewHostGeneralInfo = new System.Windows.Forms.ListView();
            this.listViewHostDisks = new System.Windows.Forms.ListView();
            this.listViewHostDetailed = new System.Windows.Forms.ListView();
            this.listViewVmGeneralInfo = new System.Windows.Forms.ListView();
            this.listViewVmDataStorageInfo = new System.Windows.Forms.ListView();
            this.listViewVmConfigStorageInfo = new System.Windows.Forms.ListView();
            this.listViewVmNetworkInfo = new System.Windows.Forms.ListView();
            this.buttonRdpConnect = new System.Windows.Forms.Button();
            this.buttonRefreshStorageUsage = new System.Windows.Forms.Button();
            this.buttonVmCommand = new System.Windows.Forms.Button();
            this.panelVmCommands = new System.Windows.Forms.Panel();
            this.textBoxNotes = new System.Windows.Forms.TextBox();
            this.columnHeader11 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader12 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader13 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader19 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader14 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader24 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader10 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader15 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader16 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader17 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader25 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader18 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader20 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader21 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader22 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader23 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader26 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader27 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader28 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader29 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader30 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader31 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.DiskName = new System.Windows.Forms.ColumnHeader();
            this.Status = new System.Windows.Forms.ColumnHeader();
            this.OwnerNode = new System.Windows.Forms.ColumnHeader();
            this.Capacity = new System.Windows.Forms.ColumnHeader();
            this.ClusterResource = new System.Windows.Forms.ColumnHeader();
            this.VolumeLabel = new System.Windows.Forms.ColumnHeader();
            this.VolumePath = new System.Windows.Forms.ColumnHeader();
            this.DiskInfo = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderGeneralProperty = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderGeneralInfo = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderStorageName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderStorageTotalSize = new System.Windows.Forms.ColumnHeader();
            this.columnHeader32 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader33 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader34 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader35 = new System.Windows.Forms.ColumnHeader();
            this.wizardPagesSummary.SuspendLayout();
            this.tabPageDc.SuspendLayout();
            this.tabPageCluster.SuspendLayout();
            this.tabPageHost.SuspendLayout();
            this.tabPageVm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).BeginInit();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).BeginInit();
            this.splitContainer6.Panel1.SuspendLayout();
            this.splitContainer6.Panel2.SuspendLayout();
            this.splitContainer6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer7)).BeginInit();
            this.splitContainer7.Panel1.SuspendLayout();
            this.splitContainer7.Panel2.SuspendLayout();
            this.splitContainer7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer8)).BeginInit();
            this.splitContainer8.Panel1.SuspendLayout();
            this.splitContainer8.Panel2.SuspendLayout();
            this.splitContainer8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer9)).BeginInit();
            this.splitContainer9.Panel1.SuspendLayout();
            this.splitContainer9.Panel2.SuspendLayout();
            this.splitContainer9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer10)).BeginInit();
            this.splitContainer10.Panel1.SuspendLayout();
            this.splitContainer10.Panel2.SuspendLayout();
            this.splitContainer10.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer11)).BeginInit();
            this.splitContainer11.Panel1.SuspendLayout();
            this.splitContainer11.Panel2.SuspendLayout();
            this.splitContainer11.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer12)).BeginInit();
            this.splitContainer12.Panel1.SuspendLayout();
            this.splitContainer12.Panel2.SuspendLayout();
            this.splitContainer12.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer13)).BeginInit();
            this.splitContainer13.Panel1.SuspendLayout();
            this.splitContainer13.Panel2.SuspendLayout();
            this.splitContainer13.SuspendLayout();
            this.tableLayoutPanelDc.SuspendLayout();
            this.tableLayoutPanelCluster.SuspendLayout();
            this.tableLayoutPanelHost.SuspendLayout();
            this.panelVmCommands.SuspendLayout();
            this.contextMenuStripListView.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageListButtons
            // 
            // The filter images by Tag (host alarms, VM alarms, errors, warnings, information,
            // cluster alarms) are blank placeholders of the size used: the tree has none.
            this.imageListButtons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListButtons.ImageSize = new System.Drawing.Size(16, 16);
            for (var i = 0; i < ImageButtonCount; i++)
                this.imageListButtons.Images.Add(new System.Drawing.Bitmap(16, 16));
            // 
            // contextMenuStripListView
            // 
            this.contextMenuStripListView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.selectAllToolStripMenuItem});
            this.contextMenuStripListView.Name = "contextMenuStripListView";
            this.contextMenuStripListView.Size = new System.Drawing.Size(165, 48);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.CopyToolStripMenuItemClick);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            this.selectAllToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
            this.selectAllToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.selectAllToolStripMenuItem.Text = "Select all";
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.SelectAllToolStripMenuItemClick);
            // 
            // wizardPagesSummary
            // 
            // The pages in Mode order (Dc, Cluster, Host, Vm): SummaryPlugin_Reload selects by (int)_mode.
            this.wizardPagesSummary.Controls.Add(this.tabPageDc);
            this.wizardPagesSummary.Controls.Add(this.tabPageCluster);
            this.wizardPagesSummary.Controls.Add(this.tabPageHost);
            this.wizardPagesSummary.Controls.Add(this.tabPageVm);
            this.wizardPagesSummary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardPagesSummary.Name = "wizardPagesSummary";
            this.wizardPagesSummary.SelectedIndex = 0;
            this.wizardPagesSummary.TabIndex = 0;
            // 
            // tabPageDc
            // 
            this.tabPageDc.Controls.Add(this.splitContainer1);
            this.tabPageDc.Name = "tabPageDc";
            this.tabPageDc.Text = "Datacenter";
            this.tabPageDc.UseVisualStyleBackColor = true;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanelDc);
            // The list fills what the row of the title and the filter buttons leaves.
            this.splitContainer1.Panel2.Padding = new System.Windows.Forms.Padding(3, 28, 3, 3);
            this.splitContainer1.Panel2.Controls.Add(this.listViewDcAlarms);
            this.splitContainer1.Panel2.Controls.Add(this.pictureBoxDcInfo);
            this.splitContainer1.Panel2.Controls.Add(this.pictureBoxDcWarning);
            this.splitContainer1.Panel2.Controls.Add(this.pictureBoxDcError);
            this.splitContainer1.Panel2.Controls.Add(this.pictureBoxDcSeparator);
            this.splitContainer1.Panel2.Controls.Add(this.pictureBoxDcVmAlerts);
            this.splitContainer1.Panel2.Controls.Add(this.pictureBoxDcClusterAlerts);
            this.splitContainer1.Panel2.Controls.Add(this.pictureBoxDcHostAlerts);
            this.splitContainer1.Panel2.Controls.Add(this.labelDcLatestAlarms);
            this.splitContainer1.Size = new System.Drawing.Size(800, 600);
            this.splitContainer1.SplitterDistance = 260;
            // 
            // tableLayoutPanelDc
            // 
            this.tableLayoutPanelDc.ColumnCount = 3;
            this.tableLayoutPanelDc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.tableLayoutPanelDc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.tableLayoutPanelDc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.tableLayoutPanelDc.RowCount = 1;
            this.tableLayoutPanelDc.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100.00F));
            this.tableLayoutPanelDc.Controls.Add(this.chartControlDcHostsHealth, 0, 0);
            this.tableLayoutPanelDc.Controls.Add(this.chartControlDcClustersHealth, 1, 0);
            this.tableLayoutPanelDc.Controls.Add(this.chartControlDcVmsHealth, 2, 0);
            this.tableLayoutPanelDc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelDc.Name = "tableLayoutPanelDc";
            // 
            // chartControlDcHostsHealth
            // 
            this.chartControlDcHostsHealth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlDcHostsHealth.Name = "chartControlDcHostsHealth";
            this.chartControlDcHostsHealth.Series.Add(new DevExpress.XtraCharts.Series("Hosts", DevExpress.XtraCharts.ViewType.Pie));
            this.chartControlDcHostsHealth.Titles.Add(new DevExpress.XtraCharts.ChartTitle { Text = "Hosts" });
            // Error, healthy, warning: the order DoUpdate adds the points in.
            this.chartControlDcHostsHealth.PaletteRepository.Add("Health", new DevExpress.XtraCharts.Palette("Health",
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Firebrick),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.ForestGreen),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Orange)));
            this.chartControlDcHostsHealth.PaletteName = "Health";
            // 
            // chartControlDcClustersHealth
            // 
            this.chartControlDcClustersHealth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlDcClustersHealth.Name = "chartControlDcClustersHealth";
            this.chartControlDcClustersHealth.Series.Add(new DevExpress.XtraCharts.Series("Clusters", DevExpress.XtraCharts.ViewType.Pie));
            this.chartControlDcClustersHealth.Titles.Add(new DevExpress.XtraCharts.ChartTitle { Text = "Clusters" });
            // Error, healthy, warning: the order DoUpdate adds the points in.
            this.chartControlDcClustersHealth.PaletteRepository.Add("Health", new DevExpress.XtraCharts.Palette("Health",
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Firebrick),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.ForestGreen),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Orange)));
            this.chartControlDcClustersHealth.PaletteName = "Health";
            // 
            // chartControlDcVmsHealth
            // 
            this.chartControlDcVmsHealth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlDcVmsHealth.Name = "chartControlDcVmsHealth";
            this.chartControlDcVmsHealth.Series.Add(new DevExpress.XtraCharts.Series("Virtual machines", DevExpress.XtraCharts.ViewType.Pie));
            this.chartControlDcVmsHealth.Titles.Add(new DevExpress.XtraCharts.ChartTitle { Text = "Virtual machines" });
            // Error, healthy, warning: the order DoUpdate adds the points in.
            this.chartControlDcVmsHealth.PaletteRepository.Add("Health", new DevExpress.XtraCharts.Palette("Health",
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Firebrick),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.ForestGreen),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Orange)));
            this.chartControlDcVmsHealth.PaletteName = "Health";
            // 
            // labelDcLatestAlarms
            // 
            this.labelDcLatestAlarms.Location = new System.Drawing.Point(3, 8);
            this.labelDcLatestAlarms.AutoSize = true;
            this.labelDcLatestAlarms.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelDcLatestAlarms.Name = "labelDcLatestAlarms";
            this.labelDcLatestAlarms.Text = "Latest alarms";
            // 
            // pictureBoxDcHostAlerts
            // 
            this.pictureBoxDcHostAlerts.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxDcHostAlerts.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxDcHostAlerts.Location = new System.Drawing.Point(200, 4);
            this.pictureBoxDcHostAlerts.Name = "pictureBoxDcHostAlerts";
            this.pictureBoxDcHostAlerts.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxDcHostAlerts.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxDcHostAlerts.TabStop = false;
            this.pictureBoxDcHostAlerts.Tag = "0";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxDcHostAlerts, Properties.Resources.ShowHostAlarms);
            this.pictureBoxDcHostAlerts.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxDcClusterAlerts
            // 
            this.pictureBoxDcClusterAlerts.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxDcClusterAlerts.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxDcClusterAlerts.Location = new System.Drawing.Point(224, 4);
            this.pictureBoxDcClusterAlerts.Name = "pictureBoxDcClusterAlerts";
            this.pictureBoxDcClusterAlerts.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxDcClusterAlerts.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxDcClusterAlerts.TabStop = false;
            this.pictureBoxDcClusterAlerts.Tag = "5";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxDcClusterAlerts, Properties.Resources.ShowClusterAlarms);
            this.pictureBoxDcClusterAlerts.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxDcVmAlerts
            // 
            this.pictureBoxDcVmAlerts.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxDcVmAlerts.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxDcVmAlerts.Location = new System.Drawing.Point(248, 4);
            this.pictureBoxDcVmAlerts.Name = "pictureBoxDcVmAlerts";
            this.pictureBoxDcVmAlerts.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxDcVmAlerts.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxDcVmAlerts.TabStop = false;
            this.pictureBoxDcVmAlerts.Tag = "1";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxDcVmAlerts, Properties.Resources.ShowVmAlarms);
            this.pictureBoxDcVmAlerts.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxDcSeparator
            // 
            this.pictureBoxDcSeparator.BackColor = System.Drawing.SystemColors.ControlDark;
            this.pictureBoxDcSeparator.Location = new System.Drawing.Point(274, 4);
            this.pictureBoxDcSeparator.Name = "pictureBoxDcSeparator";
            this.pictureBoxDcSeparator.Size = new System.Drawing.Size(1, 20);
            this.pictureBoxDcSeparator.TabStop = false;
            // 
            // pictureBoxDcError
            // 
            this.pictureBoxDcError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxDcError.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxDcError.Location = new System.Drawing.Point(280, 4);
            this.pictureBoxDcError.Name = "pictureBoxDcError";
            this.pictureBoxDcError.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxDcError.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxDcError.TabStop = false;
            this.pictureBoxDcError.Tag = "2";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxDcError, Properties.Resources.ShowAlerts);
            this.pictureBoxDcError.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxDcWarning
            // 
            this.pictureBoxDcWarning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxDcWarning.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxDcWarning.Location = new System.Drawing.Point(304, 4);
            this.pictureBoxDcWarning.Name = "pictureBoxDcWarning";
            this.pictureBoxDcWarning.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxDcWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxDcWarning.TabStop = false;
            this.pictureBoxDcWarning.Tag = "3";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxDcWarning, Properties.Resources.ShowWarnings);
            this.pictureBoxDcWarning.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxDcInfo
            // 
            this.pictureBoxDcInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxDcInfo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxDcInfo.Location = new System.Drawing.Point(328, 4);
            this.pictureBoxDcInfo.Name = "pictureBoxDcInfo";
            this.pictureBoxDcInfo.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxDcInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxDcInfo.TabStop = false;
            this.pictureBoxDcInfo.Tag = "4";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxDcInfo, Properties.Resources.ShowInformation);
            this.pictureBoxDcInfo.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // listViewDcAlarms
            // 
            this.listViewDcAlarms.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader11,
            this.columnHeader12,
            this.columnHeader13,
            this.columnHeader19,
            this.columnHeader14,
            this.columnHeader24});
            this.listViewDcAlarms.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewDcAlarms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewDcAlarms.FullRowSelect = true;
            this.listViewDcAlarms.HideSelection = false;
            this.listViewDcAlarms.Name = "listViewDcAlarms";
            this.listViewDcAlarms.UseCompatibleStateImageBehavior = false;
            this.listViewDcAlarms.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader11
            // 
            this.columnHeader11.Text = "Time";
            this.columnHeader11.Width = 130;
            // 
            // columnHeader12
            // 
            this.columnHeader12.Text = "Level";
            this.columnHeader12.Width = 80;
            // 
            // columnHeader13
            // 
            this.columnHeader13.Text = "Host";
            this.columnHeader13.Width = 120;
            // 
            // columnHeader19
            // 
            this.columnHeader19.Text = "Source";
            this.columnHeader19.Width = 120;
            // 
            // columnHeader14
            // 
            this.columnHeader14.Text = "Description";
            this.columnHeader14.Width = 300;
            // 
            // columnHeader24
            // 
            this.columnHeader24.Text = "Count";
            this.columnHeader24.Width = 50;
            // 
            // tabPageCluster
            // 
            this.tabPageCluster.Controls.Add(this.splitContainer2);
            this.tabPageCluster.Name = "tabPageCluster";
            this.tabPageCluster.Text = "Cluster";
            this.tabPageCluster.UseVisualStyleBackColor = true;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer2.Panel1.Controls.Add(this.splitContainer5);
            // The list fills what the row of the title and the filter buttons leaves.
            this.splitContainer2.Panel2.Padding = new System.Windows.Forms.Padding(3, 28, 3, 3);
            this.splitContainer2.Panel2.Controls.Add(this.listViewClusterAlarms);
            this.splitContainer2.Panel2.Controls.Add(this.pictureBoxClusterInfo);
            this.splitContainer2.Panel2.Controls.Add(this.pictureBoxClusterWarning);
            this.splitContainer2.Panel2.Controls.Add(this.pictureBoxClusterError);
            this.splitContainer2.Panel2.Controls.Add(this.pictureBoxClusterSeparator);
            this.splitContainer2.Panel2.Controls.Add(this.pictureBoxClusterVmAlerts);
            this.splitContainer2.Panel2.Controls.Add(this.pictureBoxClusterClusterAlerts);
            this.splitContainer2.Panel2.Controls.Add(this.labelClusterLatestAlarms);
            this.splitContainer2.Size = new System.Drawing.Size(800, 600);
            this.splitContainer2.SplitterDistance = 380;
            // 
            // splitContainer5
            // 
            this.splitContainer5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer5.Name = "splitContainer5";
            this.splitContainer5.Panel1.Controls.Add(this.splitContainer3);
            this.splitContainer5.Panel2.Controls.Add(this.tableLayoutPanelCluster);
            this.splitContainer5.Size = new System.Drawing.Size(800, 600);
            this.splitContainer5.SplitterDistance = 520;
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer3.Panel1.Controls.Add(this.listViewClusterGeneralInfo);
            this.splitContainer3.Panel2.Controls.Add(this.splitContainer4);
            this.splitContainer3.Size = new System.Drawing.Size(800, 600);
            this.splitContainer3.SplitterDistance = 120;
            // 
            // splitContainer4
            // 
            this.splitContainer4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer4.Name = "splitContainer4";
            this.splitContainer4.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer4.Panel1.Controls.Add(this.listClusterDisks);
            this.splitContainer4.Panel2.Controls.Add(this.listClusterDiskVolumes);
            this.splitContainer4.Size = new System.Drawing.Size(800, 600);
            this.splitContainer4.SplitterDistance = 130;
            // 
            // listViewClusterGeneralInfo
            // 
            this.listViewClusterGeneralInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewClusterGeneralInfo.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewClusterGeneralInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewClusterGeneralInfo.FullRowSelect = true;
            this.listViewClusterGeneralInfo.HideSelection = false;
            this.listViewClusterGeneralInfo.Name = "listViewClusterGeneralInfo";
            this.listViewClusterGeneralInfo.UseCompatibleStateImageBehavior = false;
            this.listViewClusterGeneralInfo.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Property";
            this.columnHeader1.Width = 150;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Value";
            this.columnHeader2.Width = 250;
            // 
            // listClusterDisks
            // 
            this.listClusterDisks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.DiskName,
            this.Status,
            this.OwnerNode,
            this.Capacity,
            this.ClusterResource});
            this.listClusterDisks.ContextMenuStrip = this.contextMenuStripListView;
            this.listClusterDisks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listClusterDisks.FullRowSelect = true;
            this.listClusterDisks.HideSelection = false;
            this.listClusterDisks.MultiSelect = false;
            this.listClusterDisks.Name = "listClusterDisks";
            this.listClusterDisks.UseCompatibleStateImageBehavior = false;
            this.listClusterDisks.View = System.Windows.Forms.View.Details;
            // 
            // DiskName
            // 
            this.DiskName.Text = "Name";
            this.DiskName.Width = 160;
            // 
            // Status
            // 
            this.Status.Text = "Status";
            this.Status.Width = 80;
            // 
            // OwnerNode
            // 
            this.OwnerNode.Text = "Owner node";
            this.OwnerNode.Width = 110;
            // 
            // Capacity
            // 
            this.Capacity.Text = "Capacity";
            this.Capacity.Width = 150;
            // 
            // ClusterResource
            // 
            this.ClusterResource.Text = "Cluster resource";
            this.ClusterResource.Width = 130;
            this.listClusterDisks.SelectedIndexChanged += new System.EventHandler(this.ListClusterDisksSelectedIndexChanged);
            // 
            // listClusterDiskVolumes
            // 
            this.listClusterDiskVolumes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.VolumeLabel,
            this.VolumePath,
            this.DiskInfo});
            this.listClusterDiskVolumes.ContextMenuStrip = this.contextMenuStripListView;
            this.listClusterDiskVolumes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listClusterDiskVolumes.FullRowSelect = true;
            this.listClusterDiskVolumes.HideSelection = false;
            this.listClusterDiskVolumes.Name = "listClusterDiskVolumes";
            this.listClusterDiskVolumes.UseCompatibleStateImageBehavior = false;
            this.listClusterDiskVolumes.View = System.Windows.Forms.View.Details;
            // 
            // VolumeLabel
            // 
            this.VolumeLabel.Text = "Volume Label";
            this.VolumeLabel.Width = 120;
            // 
            // VolumePath
            // 
            this.VolumePath.Text = "Volume Path";
            this.VolumePath.Width = 250;
            // 
            // DiskInfo
            // 
            this.DiskInfo.Text = "Disk Info";
            this.DiskInfo.Width = 180;
            // 
            // tableLayoutPanelCluster
            // 
            this.tableLayoutPanelCluster.ColumnCount = 1;
            this.tableLayoutPanelCluster.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100.00F));
            this.tableLayoutPanelCluster.RowCount = 2;
            this.tableLayoutPanelCluster.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50.00F));
            this.tableLayoutPanelCluster.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50.00F));
            this.tableLayoutPanelCluster.Controls.Add(this.chartControlClusterNodesHealth, 0, 0);
            this.tableLayoutPanelCluster.Controls.Add(this.chartControlClusterVmsHealth, 0, 1);
            this.tableLayoutPanelCluster.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelCluster.Name = "tableLayoutPanelCluster";
            // 
            // chartControlClusterNodesHealth
            // 
            this.chartControlClusterNodesHealth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlClusterNodesHealth.Name = "chartControlClusterNodesHealth";
            this.chartControlClusterNodesHealth.Series.Add(new DevExpress.XtraCharts.Series("Nodes", DevExpress.XtraCharts.ViewType.Pie));
            this.chartControlClusterNodesHealth.Titles.Add(new DevExpress.XtraCharts.ChartTitle { Text = "Nodes" });
            // Error, healthy, warning: the order DoUpdate adds the points in.
            this.chartControlClusterNodesHealth.PaletteRepository.Add("Health", new DevExpress.XtraCharts.Palette("Health",
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Firebrick),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.ForestGreen),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Orange)));
            this.chartControlClusterNodesHealth.PaletteName = "Health";
            // 
            // chartControlClusterVmsHealth
            // 
            this.chartControlClusterVmsHealth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlClusterVmsHealth.Name = "chartControlClusterVmsHealth";
            this.chartControlClusterVmsHealth.Series.Add(new DevExpress.XtraCharts.Series("Virtual machines", DevExpress.XtraCharts.ViewType.Pie));
            this.chartControlClusterVmsHealth.Titles.Add(new DevExpress.XtraCharts.ChartTitle { Text = "Virtual machines" });
            // Error, healthy, warning: the order DoUpdate adds the points in.
            this.chartControlClusterVmsHealth.PaletteRepository.Add("Health", new DevExpress.XtraCharts.Palette("Health",
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Firebrick),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.ForestGreen),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Orange)));
            this.chartControlClusterVmsHealth.PaletteName = "Health";
            // 
            // labelClusterLatestAlarms
            // 
            this.labelClusterLatestAlarms.Location = new System.Drawing.Point(3, 8);
            this.labelClusterLatestAlarms.AutoSize = true;
            this.labelClusterLatestAlarms.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelClusterLatestAlarms.Name = "labelClusterLatestAlarms";
            this.labelClusterLatestAlarms.Text = "Latest alarms";
            // 
            // pictureBoxClusterClusterAlerts
            // 
            this.pictureBoxClusterClusterAlerts.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxClusterClusterAlerts.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxClusterClusterAlerts.Location = new System.Drawing.Point(200, 4);
            this.pictureBoxClusterClusterAlerts.Name = "pictureBoxClusterClusterAlerts";
            this.pictureBoxClusterClusterAlerts.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxClusterClusterAlerts.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxClusterClusterAlerts.TabStop = false;
            this.pictureBoxClusterClusterAlerts.Tag = "5";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxClusterClusterAlerts, Properties.Resources.ShowClusterAlarms);
            this.pictureBoxClusterClusterAlerts.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxClusterVmAlerts
            // 
            this.pictureBoxClusterVmAlerts.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxClusterVmAlerts.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxClusterVmAlerts.Location = new System.Drawing.Point(224, 4);
            this.pictureBoxClusterVmAlerts.Name = "pictureBoxClusterVmAlerts";
            this.pictureBoxClusterVmAlerts.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxClusterVmAlerts.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxClusterVmAlerts.TabStop = false;
            this.pictureBoxClusterVmAlerts.Tag = "1";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxClusterVmAlerts, Properties.Resources.ShowVmAlarms);
            this.pictureBoxClusterVmAlerts.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxClusterSeparator
            // 
            this.pictureBoxClusterSeparator.BackColor = System.Drawing.SystemColors.ControlDark;
            this.pictureBoxClusterSeparator.Location = new System.Drawing.Point(250, 4);
            this.pictureBoxClusterSeparator.Name = "pictureBoxClusterSeparator";
            this.pictureBoxClusterSeparator.Size = new System.Drawing.Size(1, 20);
            this.pictureBoxClusterSeparator.TabStop = false;
            // 
            // pictureBoxClusterError
            // 
            this.pictureBoxClusterError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxClusterError.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxClusterError.Location = new System.Drawing.Point(256, 4);
            this.pictureBoxClusterError.Name = "pictureBoxClusterError";
            this.pictureBoxClusterError.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxClusterError.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxClusterError.TabStop = false;
            this.pictureBoxClusterError.Tag = "2";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxClusterError, Properties.Resources.ShowAlerts);
            this.pictureBoxClusterError.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxClusterWarning
            // 
            this.pictureBoxClusterWarning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxClusterWarning.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxClusterWarning.Location = new System.Drawing.Point(280, 4);
            this.pictureBoxClusterWarning.Name = "pictureBoxClusterWarning";
            this.pictureBoxClusterWarning.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxClusterWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxClusterWarning.TabStop = false;
            this.pictureBoxClusterWarning.Tag = "3";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxClusterWarning, Properties.Resources.ShowWarnings);
            this.pictureBoxClusterWarning.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxClusterInfo
            // 
            this.pictureBoxClusterInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxClusterInfo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxClusterInfo.Location = new System.Drawing.Point(304, 4);
            this.pictureBoxClusterInfo.Name = "pictureBoxClusterInfo";
            this.pictureBoxClusterInfo.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxClusterInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxClusterInfo.TabStop = false;
            this.pictureBoxClusterInfo.Tag = "4";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxClusterInfo, Properties.Resources.ShowInformation);
            this.pictureBoxClusterInfo.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // listViewClusterAlarms
            // 
            this.listViewClusterAlarms.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader9,
            this.columnHeader10,
            this.columnHeader15,
            this.columnHeader16,
            this.columnHeader17,
            this.columnHeader25});
            this.listViewClusterAlarms.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewClusterAlarms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewClusterAlarms.FullRowSelect = true;
            this.listViewClusterAlarms.HideSelection = false;
            this.listViewClusterAlarms.Name = "listViewClusterAlarms";
            this.listViewClusterAlarms.UseCompatibleStateImageBehavior = false;
            this.listViewClusterAlarms.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader9
            // 
            this.columnHeader9.Text = "Time";
            this.columnHeader9.Width = 130;
            // 
            // columnHeader10
            // 
            this.columnHeader10.Text = "Level";
            this.columnHeader10.Width = 80;
            // 
            // columnHeader15
            // 
            this.columnHeader15.Text = "Host";
            this.columnHeader15.Width = 120;
            // 
            // columnHeader16
            // 
            this.columnHeader16.Text = "Source";
            this.columnHeader16.Width = 120;
            // 
            // columnHeader17
            // 
            this.columnHeader17.Text = "Description";
            this.columnHeader17.Width = 300;
            // 
            // columnHeader25
            // 
            this.columnHeader25.Text = "Count";
            this.columnHeader25.Width = 50;
            // 
            // tabPageHost
            // 
            this.tabPageHost.Controls.Add(this.splitContainer6);
            this.tabPageHost.Name = "tabPageHost";
            this.tabPageHost.Text = "Host";
            this.tabPageHost.UseVisualStyleBackColor = true;
            // 
            // splitContainer6
            // 
            this.splitContainer6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer6.Name = "splitContainer6";
            this.splitContainer6.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer6.Panel1.Controls.Add(this.splitContainer8);
            // The list fills what the row of the title and the filter buttons leaves.
            this.splitContainer6.Panel2.Padding = new System.Windows.Forms.Padding(3, 28, 3, 3);
            this.splitContainer6.Panel2.Controls.Add(this.listViewHostAlarms);
            this.splitContainer6.Panel2.Controls.Add(this.pictureBoxHostInfo);
            this.splitContainer6.Panel2.Controls.Add(this.pictureBoxHostWarning);
            this.splitContainer6.Panel2.Controls.Add(this.pictureBoxHostError);
            this.splitContainer6.Panel2.Controls.Add(this.pictureBoxHostSeparator);
            this.splitContainer6.Panel2.Controls.Add(this.pictureBoxHostVmAlerts);
            this.splitContainer6.Panel2.Controls.Add(this.pictureBoxHostHostAlerts);
            this.splitContainer6.Panel2.Controls.Add(this.labelHostLatestAlarms);
            this.splitContainer6.Size = new System.Drawing.Size(800, 600);
            this.splitContainer6.SplitterDistance = 380;
            // 
            // splitContainer8
            // 
            this.splitContainer8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer8.Name = "splitContainer8";
            this.splitContainer8.Panel1.Controls.Add(this.listViewHostDisks);
            this.splitContainer8.Panel1.Controls.Add(this.labelHostDisks);
            this.splitContainer8.Panel1.Controls.Add(this.listViewHostGeneralInfo);
            this.splitContainer8.Panel1.Controls.Add(this.labelHostGeneral);
            this.splitContainer8.Panel2.Controls.Add(this.splitContainer7);
            this.splitContainer8.Size = new System.Drawing.Size(800, 600);
            this.splitContainer8.SplitterDistance = 400;
            // 
            // labelHostGeneral
            // 
            this.labelHostGeneral.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelHostGeneral.AutoSize = true;
            this.labelHostGeneral.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelHostGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.labelHostGeneral.Name = "labelHostGeneral";
            this.labelHostGeneral.Text = "General";
            // 
            // listViewHostGeneralInfo
            // 
            this.listViewHostGeneralInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.listViewHostGeneralInfo.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewHostGeneralInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.listViewHostGeneralInfo.FullRowSelect = true;
            this.listViewHostGeneralInfo.HideSelection = false;
            this.listViewHostGeneralInfo.Name = "listViewHostGeneralInfo";
            this.listViewHostGeneralInfo.UseCompatibleStateImageBehavior = false;
            this.listViewHostGeneralInfo.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Property";
            this.columnHeader3.Width = 130;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Value";
            this.columnHeader4.Width = 250;
            this.listViewHostGeneralInfo.Height = 170;
            // 
            // labelHostDisks
            // 
            this.labelHostDisks.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelHostDisks.AutoSize = true;
            this.labelHostDisks.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelHostDisks.Padding = new System.Windows.Forms.Padding(3);
            this.labelHostDisks.Name = "labelHostDisks";
            this.labelHostDisks.Text = "Disks";
            // 
            // listViewHostDisks
            // 
            this.listViewHostDisks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6});
            this.listViewHostDisks.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewHostDisks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewHostDisks.FullRowSelect = true;
            this.listViewHostDisks.HideSelection = false;
            this.listViewHostDisks.Name = "listViewHostDisks";
            this.listViewHostDisks.UseCompatibleStateImageBehavior = false;
            this.listViewHostDisks.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Disk";
            this.columnHeader5.Width = 130;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Free space";
            this.columnHeader6.Width = 250;
            // 
            // splitContainer7
            // 
            this.splitContainer7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer7.Name = "splitContainer7";
            this.splitContainer7.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer7.Panel1.Controls.Add(this.listViewHostDetailed);
            this.splitContainer7.Panel1.Controls.Add(this.labelHostDetailed);
            this.splitContainer7.Panel2.Controls.Add(this.chartControlHostVmsHealth);
            this.splitContainer7.Panel2.Controls.Add(this.tableLayoutPanelHost);
            this.splitContainer7.Panel2.Controls.Add(this.labelHostAdditional);
            this.splitContainer7.Size = new System.Drawing.Size(800, 600);
            this.splitContainer7.SplitterDistance = 170;
            // 
            // labelHostDetailed
            // 
            this.labelHostDetailed.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelHostDetailed.AutoSize = true;
            this.labelHostDetailed.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelHostDetailed.Padding = new System.Windows.Forms.Padding(3);
            this.labelHostDetailed.Name = "labelHostDetailed";
            this.labelHostDetailed.Text = "Details";
            // 
            // listViewHostDetailed
            // 
            this.listViewHostDetailed.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader7,
            this.columnHeader8});
            this.listViewHostDetailed.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewHostDetailed.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewHostDetailed.FullRowSelect = true;
            this.listViewHostDetailed.HideSelection = false;
            this.listViewHostDetailed.Name = "listViewHostDetailed";
            this.listViewHostDetailed.UseCompatibleStateImageBehavior = false;
            this.listViewHostDetailed.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "Property";
            this.columnHeader7.Width = 130;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "Value";
            this.columnHeader8.Width = 250;
            // 
            // labelHostAdditional
            // 
            this.labelHostAdditional.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelHostAdditional.AutoSize = true;
            this.labelHostAdditional.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelHostAdditional.Padding = new System.Windows.Forms.Padding(3);
            this.labelHostAdditional.Name = "labelHostAdditional";
            this.labelHostAdditional.Text = "Additional";
            // 
            // tableLayoutPanelHost
            // 
            this.tableLayoutPanelHost.ColumnCount = 3;
            this.tableLayoutPanelHost.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.tableLayoutPanelHost.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.tableLayoutPanelHost.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.tableLayoutPanelHost.RowCount = 4;
            this.tableLayoutPanelHost.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25.00F));
            this.tableLayoutPanelHost.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25.00F));
            this.tableLayoutPanelHost.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25.00F));
            this.tableLayoutPanelHost.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25.00F));
            this.tableLayoutPanelHost.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanelHost.Controls.Add(this.labelHypervisorPresent, 1, 0);
            this.tableLayoutPanelHost.Controls.Add(this.buttonRdpConnect, 2, 0);
            this.tableLayoutPanelHost.SetRowSpan(this.buttonRdpConnect, 2);
            this.tableLayoutPanelHost.Controls.Add(this.label6, 0, 1);
            this.tableLayoutPanelHost.Controls.Add(this.labelIsVm, 1, 1);
            this.tableLayoutPanelHost.Controls.Add(this.label7, 0, 2);
            this.tableLayoutPanelHost.Controls.Add(this.labelPartOfDomain, 1, 2);
            this.tableLayoutPanelHost.Controls.Add(this.labelIps, 0, 3);
            this.tableLayoutPanelHost.Controls.Add(this.labelIPAddresses, 1, 3);
            this.tableLayoutPanelHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelHost.Name = "tableLayoutPanelHost";
            this.tableLayoutPanelHost.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanelHost.Height = 100;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Name = "label4";
            this.label4.Text = "Hypervisor present:";
            // 
            // labelHypervisorPresent
            // 
            this.labelHypervisorPresent.AutoSize = true;
            this.labelHypervisorPresent.Name = "labelHypervisorPresent";
            this.labelHypervisorPresent.Text = "";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Name = "label6";
            this.label6.Text = "Is a virtual machine:";
            // 
            // labelIsVm
            // 
            this.labelIsVm.AutoSize = true;
            this.labelIsVm.Name = "labelIsVm";
            this.labelIsVm.Text = "";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Name = "label7";
            this.label7.Text = "Part of a domain:";
            // 
            // labelPartOfDomain
            // 
            this.labelPartOfDomain.AutoSize = true;
            this.labelPartOfDomain.Name = "labelPartOfDomain";
            this.labelPartOfDomain.Text = "";
            // 
            // labelIps
            // 
            this.labelIps.AutoSize = true;
            this.labelIps.Name = "labelIps";
            this.labelIps.Text = "IP addresses:";
            // 
            // labelIPAddresses
            // 
            this.labelIPAddresses.AutoSize = true;
            this.labelIPAddresses.Name = "labelIPAddresses";
            this.labelIPAddresses.Text = "Loading...";
            this.labelIPAddresses.AutoEllipsis = true;
            this.labelIPAddresses.AutoSize = false;
            this.labelIPAddresses.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // buttonRdpConnect
            // 
            this.buttonRdpConnect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonRdpConnect.Name = "buttonRdpConnect";
            this.buttonRdpConnect.Text = "Remote desktop";
            this.buttonRdpConnect.UseVisualStyleBackColor = true;
            this.buttonRdpConnect.Visible = false;
            this.buttonRdpConnect.Click += new System.EventHandler(this.ButtonRdpConnectClick);
            // 
            // chartControlHostVmsHealth
            // 
            this.chartControlHostVmsHealth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartControlHostVmsHealth.Name = "chartControlHostVmsHealth";
            this.chartControlHostVmsHealth.Series.Add(new DevExpress.XtraCharts.Series("Virtual machines", DevExpress.XtraCharts.ViewType.Pie));
            this.chartControlHostVmsHealth.Titles.Add(new DevExpress.XtraCharts.ChartTitle { Text = "Virtual machines" });
            // Error, healthy, warning: the order DoUpdate adds the points in.
            this.chartControlHostVmsHealth.PaletteRepository.Add("Health", new DevExpress.XtraCharts.Palette("Health",
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Firebrick),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.ForestGreen),
                new DevExpress.XtraCharts.PaletteEntry(System.Drawing.Color.Orange)));
            this.chartControlHostVmsHealth.PaletteName = "Health";
            // 
            // labelHostLatestAlarms
            // 
            this.labelHostLatestAlarms.Location = new System.Drawing.Point(3, 8);
            this.labelHostLatestAlarms.AutoSize = true;
            this.labelHostLatestAlarms.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelHostLatestAlarms.Name = "labelHostLatestAlarms";
            this.labelHostLatestAlarms.Text = "Latest alarms";
            // 
            // pictureBoxHostHostAlerts
            // 
            this.pictureBoxHostHostAlerts.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxHostHostAlerts.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxHostHostAlerts.Location = new System.Drawing.Point(200, 4);
            this.pictureBoxHostHostAlerts.Name = "pictureBoxHostHostAlerts";
            this.pictureBoxHostHostAlerts.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxHostHostAlerts.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxHostHostAlerts.TabStop = false;
            this.pictureBoxHostHostAlerts.Tag = "0";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxHostHostAlerts, Properties.Resources.ShowHostAlarms);
            this.pictureBoxHostHostAlerts.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxHostVmAlerts
            // 
            this.pictureBoxHostVmAlerts.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxHostVmAlerts.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxHostVmAlerts.Location = new System.Drawing.Point(224, 4);
            this.pictureBoxHostVmAlerts.Name = "pictureBoxHostVmAlerts";
            this.pictureBoxHostVmAlerts.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxHostVmAlerts.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxHostVmAlerts.TabStop = false;
            this.pictureBoxHostVmAlerts.Tag = "1";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxHostVmAlerts, Properties.Resources.ShowVmAlarms);
            this.pictureBoxHostVmAlerts.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxHostSeparator
            // 
            this.pictureBoxHostSeparator.BackColor = System.Drawing.SystemColors.ControlDark;
            this.pictureBoxHostSeparator.Location = new System.Drawing.Point(250, 4);
            this.pictureBoxHostSeparator.Name = "pictureBoxHostSeparator";
            this.pictureBoxHostSeparator.Size = new System.Drawing.Size(1, 20);
            this.pictureBoxHostSeparator.TabStop = false;
            // 
            // pictureBoxHostError
            // 
            this.pictureBoxHostError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxHostError.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxHostError.Location = new System.Drawing.Point(256, 4);
            this.pictureBoxHostError.Name = "pictureBoxHostError";
            this.pictureBoxHostError.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxHostError.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxHostError.TabStop = false;
            this.pictureBoxHostError.Tag = "2";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxHostError, Properties.Resources.ShowAlerts);
            this.pictureBoxHostError.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxHostWarning
            // 
            this.pictureBoxHostWarning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxHostWarning.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxHostWarning.Location = new System.Drawing.Point(280, 4);
            this.pictureBoxHostWarning.Name = "pictureBoxHostWarning";
            this.pictureBoxHostWarning.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxHostWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxHostWarning.TabStop = false;
            this.pictureBoxHostWarning.Tag = "3";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxHostWarning, Properties.Resources.ShowWarnings);
            this.pictureBoxHostWarning.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxHostInfo
            // 
            this.pictureBoxHostInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxHostInfo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxHostInfo.Location = new System.Drawing.Point(304, 4);
            this.pictureBoxHostInfo.Name = "pictureBoxHostInfo";
            this.pictureBoxHostInfo.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxHostInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxHostInfo.TabStop = false;
            this.pictureBoxHostInfo.Tag = "4";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxHostInfo, Properties.Resources.ShowInformation);
            this.pictureBoxHostInfo.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // listViewHostAlarms
            // 
            this.listViewHostAlarms.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader18,
            this.columnHeader20,
            this.columnHeader21,
            this.columnHeader22,
            this.columnHeader23,
            this.columnHeader26});
            this.listViewHostAlarms.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewHostAlarms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewHostAlarms.FullRowSelect = true;
            this.listViewHostAlarms.HideSelection = false;
            this.listViewHostAlarms.Name = "listViewHostAlarms";
            this.listViewHostAlarms.UseCompatibleStateImageBehavior = false;
            this.listViewHostAlarms.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader18
            // 
            this.columnHeader18.Text = "Time";
            this.columnHeader18.Width = 130;
            // 
            // columnHeader20
            // 
            this.columnHeader20.Text = "Level";
            this.columnHeader20.Width = 80;
            // 
            // columnHeader21
            // 
            this.columnHeader21.Text = "Host";
            this.columnHeader21.Width = 120;
            // 
            // columnHeader22
            // 
            this.columnHeader22.Text = "Source";
            this.columnHeader22.Width = 120;
            // 
            // columnHeader23
            // 
            this.columnHeader23.Text = "Description";
            this.columnHeader23.Width = 300;
            // 
            // columnHeader26
            // 
            this.columnHeader26.Text = "Count";
            this.columnHeader26.Width = 50;
            // 
            // tabPageVm
            // 
            this.tabPageVm.Controls.Add(this.splitContainer9);
            this.tabPageVm.Name = "tabPageVm";
            this.tabPageVm.Text = "Virtual machine";
            this.tabPageVm.UseVisualStyleBackColor = true;
            // 
            // splitContainer9
            // 
            this.splitContainer9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer9.Name = "splitContainer9";
            this.splitContainer9.Panel1.Controls.Add(this.splitContainer10);
            this.splitContainer9.Panel2.Controls.Add(this.splitContainer13);
            this.splitContainer9.Size = new System.Drawing.Size(800, 600);
            this.splitContainer9.SplitterDistance = 520;
            // 
            // splitContainer10
            // 
            this.splitContainer10.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer10.Name = "splitContainer10";
            this.splitContainer10.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer10.Panel1.Controls.Add(this.listViewVmGeneralInfo);
            this.splitContainer10.Panel1.Controls.Add(this.labelVmGeneral);
            this.splitContainer10.Panel2.Controls.Add(this.splitContainer11);
            this.splitContainer10.Size = new System.Drawing.Size(800, 600);
            this.splitContainer10.SplitterDistance = 230;
            // 
            // labelVmGeneral
            // 
            this.labelVmGeneral.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelVmGeneral.AutoSize = true;
            this.labelVmGeneral.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelVmGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.labelVmGeneral.Name = "labelVmGeneral";
            this.labelVmGeneral.Text = "General";
            // 
            // listViewVmGeneralInfo
            // 
            this.listViewVmGeneralInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderGeneralProperty,
            this.columnHeaderGeneralInfo});
            this.listViewVmGeneralInfo.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewVmGeneralInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewVmGeneralInfo.FullRowSelect = true;
            this.listViewVmGeneralInfo.HideSelection = false;
            this.listViewVmGeneralInfo.Name = "listViewVmGeneralInfo";
            this.listViewVmGeneralInfo.UseCompatibleStateImageBehavior = false;
            this.listViewVmGeneralInfo.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderGeneralProperty
            // 
            this.columnHeaderGeneralProperty.Text = "Property";
            this.columnHeaderGeneralProperty.Width = 150;
            // 
            // columnHeaderGeneralInfo
            // 
            this.columnHeaderGeneralInfo.Text = "Value";
            this.columnHeaderGeneralInfo.Width = 300;
            // 
            // splitContainer11
            // 
            this.splitContainer11.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer11.Name = "splitContainer11";
            this.splitContainer11.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer11.Panel1.Controls.Add(this.listViewVmDataStorageInfo);
            this.splitContainer11.Panel1.Controls.Add(this.buttonRefreshStorageUsage);
            this.splitContainer11.Panel1.Controls.Add(this.labelDataStorage);
            this.splitContainer11.Panel2.Controls.Add(this.splitContainer12);
            this.splitContainer11.Size = new System.Drawing.Size(800, 600);
            this.splitContainer11.SplitterDistance = 200;
            // 
            // labelDataStorage
            // 
            this.labelDataStorage.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelDataStorage.AutoSize = true;
            this.labelDataStorage.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelDataStorage.Padding = new System.Windows.Forms.Padding(3);
            this.labelDataStorage.Name = "labelDataStorage";
            this.labelDataStorage.Text = "Data storage";
            // 
            // buttonRefreshStorageUsage
            // 
            this.buttonRefreshStorageUsage.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonRefreshStorageUsage.Name = "buttonRefreshStorageUsage";
            this.buttonRefreshStorageUsage.Text = "Refresh storage usage";
            this.buttonRefreshStorageUsage.UseVisualStyleBackColor = true;
            this.buttonRefreshStorageUsage.Click += new System.EventHandler(this.ButtonRefreshStorageUsageClick);
            // 
            // listViewVmDataStorageInfo
            // 
            this.listViewVmDataStorageInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderStorageName,
            this.columnHeaderStorageTotalSize});
            this.listViewVmDataStorageInfo.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewVmDataStorageInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewVmDataStorageInfo.FullRowSelect = true;
            this.listViewVmDataStorageInfo.HideSelection = false;
            this.listViewVmDataStorageInfo.Name = "listViewVmDataStorageInfo";
            this.listViewVmDataStorageInfo.UseCompatibleStateImageBehavior = false;
            this.listViewVmDataStorageInfo.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderStorageName
            // 
            this.columnHeaderStorageName.Text = "Volume";
            this.columnHeaderStorageName.Width = 250;
            // 
            // columnHeaderStorageTotalSize
            // 
            this.columnHeaderStorageTotalSize.Text = "Total size";
            this.columnHeaderStorageTotalSize.Width = 120;
            // 
            // splitContainer12
            // 
            this.splitContainer12.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer12.Name = "splitContainer12";
            this.splitContainer12.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer12.Panel1.Controls.Add(this.listViewVmConfigStorageInfo);
            this.splitContainer12.Panel1.Controls.Add(this.labelConfigStorage);
            this.splitContainer12.Panel2.Controls.Add(this.listViewVmNetworkInfo);
            this.splitContainer12.Panel2.Controls.Add(this.labelNetworkInfo);
            this.splitContainer12.Size = new System.Drawing.Size(800, 600);
            this.splitContainer12.SplitterDistance = 300;
            // 
            // labelConfigStorage
            // 
            this.labelConfigStorage.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelConfigStorage.AutoSize = true;
            this.labelConfigStorage.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelConfigStorage.Padding = new System.Windows.Forms.Padding(3);
            this.labelConfigStorage.Name = "labelConfigStorage";
            this.labelConfigStorage.Text = "Configuration storage";
            // 
            // listViewVmConfigStorageInfo
            // 
            this.listViewVmConfigStorageInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader32,
            this.columnHeader33});
            this.listViewVmConfigStorageInfo.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewVmConfigStorageInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewVmConfigStorageInfo.FullRowSelect = true;
            this.listViewVmConfigStorageInfo.HideSelection = false;
            this.listViewVmConfigStorageInfo.Name = "listViewVmConfigStorageInfo";
            this.listViewVmConfigStorageInfo.UseCompatibleStateImageBehavior = false;
            this.listViewVmConfigStorageInfo.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader32
            // 
            this.columnHeader32.Text = "Volume";
            this.columnHeader32.Width = 250;
            // 
            // columnHeader33
            // 
            this.columnHeader33.Text = "Total size";
            this.columnHeader33.Width = 120;
            // 
            // labelNetworkInfo
            // 
            this.labelNetworkInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelNetworkInfo.AutoSize = true;
            this.labelNetworkInfo.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelNetworkInfo.Padding = new System.Windows.Forms.Padding(3);
            this.labelNetworkInfo.Name = "labelNetworkInfo";
            this.labelNetworkInfo.Text = "Network";
            // 
            // listViewVmNetworkInfo
            // 
            this.listViewVmNetworkInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader34,
            this.columnHeader35});
            this.listViewVmNetworkInfo.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewVmNetworkInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewVmNetworkInfo.FullRowSelect = true;
            this.listViewVmNetworkInfo.HideSelection = false;
            this.listViewVmNetworkInfo.Name = "listViewVmNetworkInfo";
            this.listViewVmNetworkInfo.UseCompatibleStateImageBehavior = false;
            this.listViewVmNetworkInfo.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader34
            // 
            this.columnHeader34.Text = "Network adapter";
            this.columnHeader34.Width = 200;
            // 
            // columnHeader35
            // 
            this.columnHeader35.Text = "Virtual switch";
            this.columnHeader35.Width = 250;
            // 
            // splitContainer13
            // 
            this.splitContainer13.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer13.Name = "splitContainer13";
            this.splitContainer13.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer13.Panel1.Controls.Add(this.panelVmCommands);
            this.splitContainer13.Panel1.Controls.Add(this.labelVmCommands);
            // The list fills what the row of the title and the filter buttons leaves.
            this.splitContainer13.Panel2.Padding = new System.Windows.Forms.Padding(3, 28, 3, 3);
            this.splitContainer13.Panel2.Controls.Add(this.listViewVmAlarms);
            this.splitContainer13.Panel2.Controls.Add(this.pictureBoxVmInfo);
            this.splitContainer13.Panel2.Controls.Add(this.pictureBoxVmWarning);
            this.splitContainer13.Panel2.Controls.Add(this.pictureBoxVmError);
            this.splitContainer13.Panel2.Controls.Add(this.label3);
            this.splitContainer13.Size = new System.Drawing.Size(800, 600);
            this.splitContainer13.SplitterDistance = 380;
            // 
            // labelVmCommands
            // 
            this.labelVmCommands.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelVmCommands.AutoSize = true;
            this.labelVmCommands.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.labelVmCommands.Padding = new System.Windows.Forms.Padding(3);
            this.labelVmCommands.Name = "labelVmCommands";
            this.labelVmCommands.Text = "Commands";
            // 
            // panelVmCommands
            // 
            // The first three controls are the fixed ones (InvalidateVmCommandPanel keeps them); the
            // command buttons are added after them, from buttonVmCommand's place down.
            this.panelVmCommands.AutoScroll = true;
            this.panelVmCommands.Controls.Add(this.buttonVmCommand);
            this.panelVmCommands.Controls.Add(this.labelNotes);
            this.panelVmCommands.Controls.Add(this.textBoxNotes);
            this.panelVmCommands.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelVmCommands.Name = "panelVmCommands";
            // 
            // buttonVmCommand
            // 
            this.buttonVmCommand.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonVmCommand.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonVmCommand.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.buttonVmCommand.Location = new System.Drawing.Point(6, 4);
            this.buttonVmCommand.Name = "buttonVmCommand";
            this.buttonVmCommand.Size = new System.Drawing.Size(250, 23);
            this.buttonVmCommand.Visible = false;
            // 
            // labelNotes
            // 
            this.labelNotes.Location = new System.Drawing.Point(6, 4);
            this.labelNotes.AutoSize = true;
            this.labelNotes.Name = "labelNotes";
            this.labelNotes.Text = "Notes";
            this.labelNotes.Visible = false;
            // 
            // textBoxNotes
            // 
            this.textBoxNotes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxNotes.Location = new System.Drawing.Point(6, 20);
            this.textBoxNotes.Multiline = true;
            this.textBoxNotes.Name = "textBoxNotes";
            this.textBoxNotes.ReadOnly = true;
            this.textBoxNotes.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxNotes.Size = new System.Drawing.Size(250, 100);
            this.textBoxNotes.Visible = false;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(3, 8);
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.label3.Name = "label3";
            this.label3.Text = "Latest alarms";
            // 
            // pictureBoxVmError
            // 
            this.pictureBoxVmError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxVmError.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxVmError.Location = new System.Drawing.Point(120, 4);
            this.pictureBoxVmError.Name = "pictureBoxVmError";
            this.pictureBoxVmError.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxVmError.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxVmError.TabStop = false;
            this.pictureBoxVmError.Tag = "2";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxVmError, Properties.Resources.ShowAlerts);
            this.pictureBoxVmError.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxVmWarning
            // 
            this.pictureBoxVmWarning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxVmWarning.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxVmWarning.Location = new System.Drawing.Point(144, 4);
            this.pictureBoxVmWarning.Name = "pictureBoxVmWarning";
            this.pictureBoxVmWarning.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxVmWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxVmWarning.TabStop = false;
            this.pictureBoxVmWarning.Tag = "3";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxVmWarning, Properties.Resources.ShowWarnings);
            this.pictureBoxVmWarning.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // pictureBoxVmInfo
            // 
            this.pictureBoxVmInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxVmInfo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxVmInfo.Location = new System.Drawing.Point(168, 4);
            this.pictureBoxVmInfo.Name = "pictureBoxVmInfo";
            this.pictureBoxVmInfo.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxVmInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxVmInfo.TabStop = false;
            this.pictureBoxVmInfo.Tag = "4";
            this.toolTipPictureBox.SetToolTip(this.pictureBoxVmInfo, Properties.Resources.ShowInformation);
            this.pictureBoxVmInfo.Click += new System.EventHandler(this.PictureBoxFilterClick);
            // 
            // listViewVmAlarms
            // 
            this.listViewVmAlarms.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader27,
            this.columnHeader28,
            this.columnHeader29,
            this.columnHeader30,
            this.columnHeader31});
            this.listViewVmAlarms.ContextMenuStrip = this.contextMenuStripListView;
            this.listViewVmAlarms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewVmAlarms.FullRowSelect = true;
            this.listViewVmAlarms.HideSelection = false;
            this.listViewVmAlarms.Name = "listViewVmAlarms";
            this.listViewVmAlarms.UseCompatibleStateImageBehavior = false;
            this.listViewVmAlarms.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader27
            // 
            this.columnHeader27.Text = "Time";
            this.columnHeader27.Width = 130;
            // 
            // columnHeader28
            // 
            this.columnHeader28.Text = "Level";
            this.columnHeader28.Width = 80;
            // 
            // columnHeader29
            // 
            this.columnHeader29.Text = "Source";
            this.columnHeader29.Width = 120;
            // 
            // columnHeader30
            // 
            this.columnHeader30.Text = "Description";
            this.columnHeader30.Width = 300;
            // 
            // columnHeader31
            // 
            this.columnHeader31.Text = "Count";
            this.columnHeader31.Width = 50;
            // 
            // SummaryPlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.wizardPagesSummary);
            this.Name = "SummaryPlugin";
            this.Size = new System.Drawing.Size(800, 600);
            this.contextMenuStripListView.ResumeLayout(false);
            this.panelVmCommands.ResumeLayout(false);
            this.tableLayoutPanelHost.ResumeLayout(false);
            this.tableLayoutPanelCluster.ResumeLayout(false);
            this.tableLayoutPanelDc.ResumeLayout(false);
            this.panelVmCommands.PerformLayout();
            this.tableLayoutPanelHost.PerformLayout();
            this.splitContainer13.Panel1.ResumeLayout(false);
            this.splitContainer13.Panel1.PerformLayout();
            this.splitContainer13.Panel2.ResumeLayout(false);
            this.splitContainer13.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer13)).EndInit();
            this.splitContainer13.ResumeLayout(false);
            this.splitContainer12.Panel1.ResumeLayout(false);
            this.splitContainer12.Panel1.PerformLayout();
            this.splitContainer12.Panel2.ResumeLayout(false);
            this.splitContainer12.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer12)).EndInit();
            this.splitContainer12.ResumeLayout(false);
            this.splitContainer11.Panel1.ResumeLayout(false);
            this.splitContainer11.Panel1.PerformLayout();
            this.splitContainer11.Panel2.ResumeLayout(false);
            this.splitContainer11.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer11)).EndInit();
            this.splitContainer11.ResumeLayout(false);
            this.splitContainer10.Panel1.ResumeLayout(false);
            this.splitContainer10.Panel1.PerformLayout();
            this.splitContainer10.Panel2.ResumeLayout(false);
            this.splitContainer10.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer10)).EndInit();
            this.splitContainer10.ResumeLayout(false);
            this.splitContainer9.Panel1.ResumeLayout(false);
            this.splitContainer9.Panel1.PerformLayout();
            this.splitContainer9.Panel2.ResumeLayout(false);
            this.splitContainer9.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer9)).EndInit();
            this.splitContainer9.ResumeLayout(false);
            this.splitContainer8.Panel1.ResumeLayout(false);
            this.splitContainer8.Panel1.PerformLayout();
            this.splitContainer8.Panel2.ResumeLayout(false);
            this.splitContainer8.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer8)).EndInit();
            this.splitContainer8.ResumeLayout(false);
            this.splitContainer7.Panel1.ResumeLayout(false);
            this.splitContainer7.Panel1.PerformLayout();
            this.splitContainer7.Panel2.ResumeLayout(false);
            this.splitContainer7.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer7)).EndInit();
            this.splitContainer7.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer6.Panel1.PerformLayout();
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).EndInit();
            this.splitContainer6.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel1.PerformLayout();
            this.splitContainer5.Panel2.ResumeLayout(false);
            this.splitContainer5.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).EndInit();
            this.splitContainer5.ResumeLayout(false);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel1.PerformLayout();
            this.splitContainer4.Panel2.ResumeLayout(false);
            this.splitContainer4.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel1.PerformLayout();
            this.splitContainer3.Panel2.ResumeLayout(false);
            this.splitContainer3.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
            this.splitContainer3.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tabPageDc.ResumeLayout(false);
            this.tabPageCluster.ResumeLayout(false);
            this.tabPageHost.ResumeLayout(false);
            this.tabPageVm.ResumeLayout(false);
            this.wizardPagesSummary.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
