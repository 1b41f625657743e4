namespace LorreTro.Manager
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addDataCenterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addClusterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addHostToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.supportInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileToolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editObjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeObjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.actionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.createVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectVmToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.actionsToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.createVirtualDiskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editVirtualDiskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.actionsToolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.vmmsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.encryptorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.starWindConsoleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cylenoConsoleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.activateLicenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMain = new System.Windows.Forms.ToolStrip();
            this.toolStripDropDownButtonAdd = new System.Windows.Forms.ToolStripDropDownButton();
            this.addDataCenterToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.addClusterToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.addHostToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripButtonEdit = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteObject = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripMainSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonCreateVM = new System.Windows.Forms.ToolStripButton();
            this.toolStripImport = new System.Windows.Forms.ToolStripButton();
            this.toolStripCreateDisk = new System.Windows.Forms.ToolStripButton();
            this.toolStripEditVhd = new System.Windows.Forms.ToolStripButton();
            this.toolStripFc = new System.Windows.Forms.ToolStripButton();
            this.toolStripMainSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripVmms = new System.Windows.Forms.ToolStripButton();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelTasks = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitContainerTaskList = new System.Windows.Forms.SplitContainer();
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.treeView = new LorreTro.Manager.ObjectTreeView();
            this.treeToolStrip = new System.Windows.Forms.ToolStrip();
            this.panelBanners = new System.Windows.Forms.Panel();
            this.invisibleButtonLink = new System.Windows.Forms.Button();
            this.pictureBoxBanners = new System.Windows.Forms.PictureBox();
            this.tabPlugins = new System.Windows.Forms.TabControl();
            this.splitContainerTaskDetails = new System.Windows.Forms.SplitContainer();
            this.gridControlTaskList = new DevExpress.XtraGrid.GridControl();
            this.gridViewTaskList = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumnTaskIcon = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnDescription = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnHost = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnProgress = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnStartTime = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnResult = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemPictureEditTaskIcon = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
            this.repositoryItemProgressBarTask = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
            this.repositoryItemProgressBarTaskGrayed = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
            this.repositoryItemButtonResult = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.splitContainerTaskSteps = new System.Windows.Forms.SplitContainer();
            this.gridControlTaskDetails = new DevExpress.XtraGrid.GridControl();
            this.gridViewTaskDetails = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumnDetailOption = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnDetailDescription = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridControlTaskSteps = new DevExpress.XtraGrid.GridControl();
            this.gridViewTaskSteps = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumnStepName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnStepResult = new DevExpress.XtraGrid.Columns.GridColumn();
            this.contextMenuStripTaskList = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripTaskListMenuItemStop = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripTaskListMenuItemShowErrors = new System.Windows.Forms.ToolStripMenuItem();
            this.ContextMenuStripTree = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addDataCenterToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.addClusterToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.addHostToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.editToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.switchDatacenterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setCredentialToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clusterToolsStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.newClusterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.testClusterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addHvrBrokerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addNodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeNodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pauseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resumeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.diskToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.createNewVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importVmToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.createVhdToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editVhdToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sanManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showVirtualDisksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparatorHostCommands = new System.Windows.Forms.ToolStripSeparator();
            this.enableRemoteManagementToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rebootToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.shutdownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectViaRDPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.vmServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._diskSpaceChecker = new System.Windows.Forms.Timer(this.components);
            this.AfterLoadTimer = new System.Windows.Forms.Timer(this.components);
            this.menuStrip.SuspendLayout();
            this.toolStripMain.SuspendLayout();
            this.statusStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTaskList)).BeginInit();
            this.splitContainerTaskList.Panel1.SuspendLayout();
            this.splitContainerTaskList.Panel2.SuspendLayout();
            this.splitContainerTaskList.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).BeginInit();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.panelBanners.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBanners)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTaskDetails)).BeginInit();
            this.splitContainerTaskDetails.Panel1.SuspendLayout();
            this.splitContainerTaskDetails.Panel2.SuspendLayout();
            this.splitContainerTaskDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTaskList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTaskList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTaskSteps)).BeginInit();
            this.splitContainerTaskSteps.Panel1.SuspendLayout();
            this.splitContainerTaskSteps.Panel2.SuspendLayout();
            this.splitContainerTaskSteps.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTaskDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTaskDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTaskSteps)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTaskSteps)).BeginInit();
            this.contextMenuStripTaskList.SuspendLayout();
            this.ContextMenuStripTree.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.actionsToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(1200, 24);
            this.menuStrip.TabIndex = 0;
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addDataCenterToolStripMenuItem,
            this.addClusterToolStripMenuItem,
            this.addHostToolStripMenuItem,
            this.fileToolStripSeparator1,
            this.supportInformationToolStripMenuItem,
            this.fileToolStripSeparator2,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // addDataCenterToolStripMenuItem
            // 
            this.addDataCenterToolStripMenuItem.Name = "addDataCenterToolStripMenuItem";
            this.addDataCenterToolStripMenuItem.Text = "Add &Datacenter...";
            this.addDataCenterToolStripMenuItem.Click += new System.EventHandler(this._addDataCenter_Click);
            // 
            // addClusterToolStripMenuItem
            // 
            this.addClusterToolStripMenuItem.Name = "addClusterToolStripMenuItem";
            this.addClusterToolStripMenuItem.Text = "Add &Cluster...";
            this.addClusterToolStripMenuItem.Click += new System.EventHandler(this._addCluster_Click);
            // 
            // addHostToolStripMenuItem
            // 
            this.addHostToolStripMenuItem.Name = "addHostToolStripMenuItem";
            this.addHostToolStripMenuItem.Text = "Add &Host...";
            this.addHostToolStripMenuItem.Click += new System.EventHandler(this._addHost_Click);
            // 
            // supportInformationToolStripMenuItem
            // 
            this.supportInformationToolStripMenuItem.Name = "supportInformationToolStripMenuItem";
            this.supportInformationToolStripMenuItem.Text = "Collect &Support Information...";
            this.supportInformationToolStripMenuItem.Click += new System.EventHandler(this.SupportInformationToolStripMenuItemClick);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.ExitToolStripMenuItemClick);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editObjectToolStripMenuItem,
            this.removeObjectToolStripMenuItem,
            this.editToolStripSeparator1,
            this.refreshToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Text = "&Edit";
            // 
            // editObjectToolStripMenuItem
            // 
            this.editObjectToolStripMenuItem.Name = "editObjectToolStripMenuItem";
            this.editObjectToolStripMenuItem.Text = "&Edit...";
            this.editObjectToolStripMenuItem.Click += new System.EventHandler(this.SetCurrentCredentialToolStripMenuItem_Click);
            // 
            // removeObjectToolStripMenuItem
            // 
            this.removeObjectToolStripMenuItem.Name = "removeObjectToolStripMenuItem";
            this.removeObjectToolStripMenuItem.Text = "&Delete";
            this.removeObjectToolStripMenuItem.Click += new System.EventHandler(this.ToolStripButtonDeleteObjectClick);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.refreshToolStripMenuItem.Text = "&Refresh";
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.RefreshToolStripMenuItemClick);
            // 
            // actionsToolStripMenuItem
            // 
            this.actionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createVMToolStripMenuItem,
            this.importToolStripMenuItem,
            this.connectVmToolStripMenuItem,
            this.actionsToolStripSeparator1,
            this.createVirtualDiskToolStripMenuItem,
            this.editVirtualDiskToolStripMenuItem,
            this.sanToolStripMenuItem,
            this.actionsToolStripSeparator2,
            this.vmmsToolStripMenuItem});
            this.actionsToolStripMenuItem.Name = "actionsToolStripMenuItem";
            this.actionsToolStripMenuItem.Text = "&Actions";
            // 
            // createVMToolStripMenuItem
            // 
            this.createVMToolStripMenuItem.Name = "createVMToolStripMenuItem";
            this.createVMToolStripMenuItem.Tag = "Hyper-V Manager:CreateVM";
            this.createVMToolStripMenuItem.Text = "Create &VM...";
            this.createVMToolStripMenuItem.Click += new System.EventHandler(this.PluginActionMenuItemClick);
            // 
            // importToolStripMenuItem
            // 
            this.importToolStripMenuItem.Name = "importToolStripMenuItem";
            this.importToolStripMenuItem.Tag = "Hyper-V Manager:ImportVM";
            this.importToolStripMenuItem.Text = "&Import VM...";
            this.importToolStripMenuItem.Click += new System.EventHandler(this.PluginActionMenuItemClick);
            // 
            // connectVmToolStripMenuItem
            // 
            this.connectVmToolStripMenuItem.Name = "connectVmToolStripMenuItem";
            this.connectVmToolStripMenuItem.Text = "&Connect to VM...";
            this.connectVmToolStripMenuItem.Click += new System.EventHandler(this._mnuVMConnect_Click);
            // 
            // createVirtualDiskToolStripMenuItem
            // 
            this.createVirtualDiskToolStripMenuItem.Name = "createVirtualDiskToolStripMenuItem";
            this.createVirtualDiskToolStripMenuItem.Tag = "Hyper-V Manager:CreateVHD";
            this.createVirtualDiskToolStripMenuItem.Text = "Create Virtual &Disk...";
            this.createVirtualDiskToolStripMenuItem.Click += new System.EventHandler(this.PluginActionMenuItemClick);
            // 
            // editVirtualDiskToolStripMenuItem
            // 
            this.editVirtualDiskToolStripMenuItem.Name = "editVirtualDiskToolStripMenuItem";
            this.editVirtualDiskToolStripMenuItem.Tag = "Hyper-V Manager:EditVHD";
            this.editVirtualDiskToolStripMenuItem.Text = "&Edit Virtual Disk...";
            this.editVirtualDiskToolStripMenuItem.Click += new System.EventHandler(this.PluginActionMenuItemClick);
            // 
            // sanToolStripMenuItem
            // 
            this.sanToolStripMenuItem.Name = "sanToolStripMenuItem";
            this.sanToolStripMenuItem.Tag = "Hyper-V Manager:SANManager";
            this.sanToolStripMenuItem.Text = "Virtual &SAN Manager...";
            this.sanToolStripMenuItem.Click += new System.EventHandler(this.PluginActionMenuItemClick);
            // 
            // vmmsToolStripMenuItem
            // 
            this.vmmsToolStripMenuItem.Name = "vmmsToolStripMenuItem";
            this.vmmsToolStripMenuItem.Text = "Start/Stop Virtual Machine &Management Service";
            this.vmmsToolStripMenuItem.Click += new System.EventHandler(this.ToolStripVmmsClick);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileManagerToolStripMenuItem,
            this.encryptorToolStripMenuItem,
            this.starWindConsoleToolStripMenuItem,
            this.cylenoConsoleToolStripMenuItem,
            this.toolsToolStripSeparator1,
            this.optionsToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Text = "&Tools";
            // 
            // fileManagerToolStripMenuItem
            // 
            this.fileManagerToolStripMenuItem.Name = "fileManagerToolStripMenuItem";
            this.fileManagerToolStripMenuItem.Text = "&File Manager";
            this.fileManagerToolStripMenuItem.Click += new System.EventHandler(this.ToolStripFileManagerClick);
            // 
            // encryptorToolStripMenuItem
            // 
            this.encryptorToolStripMenuItem.Name = "encryptorToolStripMenuItem";
            this.encryptorToolStripMenuItem.Text = "&Encryptor";
            this.encryptorToolStripMenuItem.Click += new System.EventHandler(this.ToolStripEncryptorClick);
            // 
            // starWindConsoleToolStripMenuItem
            // 
            this.starWindConsoleToolStripMenuItem.Name = "starWindConsoleToolStripMenuItem";
            this.starWindConsoleToolStripMenuItem.Text = "&StarWind Management Console";
            this.starWindConsoleToolStripMenuItem.Click += new System.EventHandler(this.toolStripStarwindConsole_Click);
            // 
            // cylenoConsoleToolStripMenuItem
            // 
            this.cylenoConsoleToolStripMenuItem.Name = "cylenoConsoleToolStripMenuItem";
            this.cylenoConsoleToolStripMenuItem.Text = "&Cyleno Console";
            this.cylenoConsoleToolStripMenuItem.Click += new System.EventHandler(this.toolStripCylenoConsole_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Text = "&Options...";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.activateLicenseToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Text = "&Help";
            this.helpToolStripMenuItem.DropDownOpening += new System.EventHandler(this.HelpToolStripMenuItemDropDownOpening);
            // 
            // activateLicenseToolStripMenuItem
            // 
            this.activateLicenseToolStripMenuItem.Name = "activateLicenseToolStripMenuItem";
            this.activateLicenseToolStripMenuItem.Text = "A&ctivate License...";
            this.activateLicenseToolStripMenuItem.Click += new System.EventHandler(this.ActivateLicenseToolStripMenuItemClick);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Text = "&About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.AboutToolStripMenuItemClick);
            // 
            // toolStripMain
            // 
            this.toolStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripDropDownButtonAdd,
            this.toolStripButtonEdit,
            this.toolStripButtonDeleteObject,
            this.toolStripButtonRefresh,
            this.toolStripMainSeparator1,
            this.toolStripButtonCreateVM,
            this.toolStripImport,
            this.toolStripCreateDisk,
            this.toolStripEditVhd,
            this.toolStripFc,
            this.toolStripMainSeparator2,
            this.toolStripVmms});
            this.toolStripMain.Location = new System.Drawing.Point(0, 24);
            this.toolStripMain.Name = "toolStripMain";
            this.toolStripMain.Size = new System.Drawing.Size(1200, 25);
            this.toolStripMain.TabIndex = 1;
            // 
            // toolStripDropDownButtonAdd
            // 
            this.toolStripDropDownButtonAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButtonAdd.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addDataCenterToolStripMenuItem1,
            this.addClusterToolStripMenuItem1,
            this.addHostToolStripMenuItem1});
            this.toolStripDropDownButtonAdd.Name = "toolStripDropDownButtonAdd";
            this.toolStripDropDownButtonAdd.Text = "Add";
            // 
            // addDataCenterToolStripMenuItem1
            // 
            this.addDataCenterToolStripMenuItem1.Name = "addDataCenterToolStripMenuItem1";
            this.addDataCenterToolStripMenuItem1.Text = "Datacenter...";
            this.addDataCenterToolStripMenuItem1.Click += new System.EventHandler(this._addDataCenter_Click);
            // 
            // addClusterToolStripMenuItem1
            // 
            this.addClusterToolStripMenuItem1.Name = "addClusterToolStripMenuItem1";
            this.addClusterToolStripMenuItem1.Text = "Cluster...";
            this.addClusterToolStripMenuItem1.Click += new System.EventHandler(this._addCluster_Click);
            // 
            // addHostToolStripMenuItem1
            // 
            this.addHostToolStripMenuItem1.Name = "addHostToolStripMenuItem1";
            this.addHostToolStripMenuItem1.Text = "Host...";
            this.addHostToolStripMenuItem1.Click += new System.EventHandler(this._addHost_Click);
            // 
            // toolStripButtonEdit
            // 
            this.toolStripButtonEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonEdit.Name = "toolStripButtonEdit";
            this.toolStripButtonEdit.Text = "Edit";
            this.toolStripButtonEdit.Click += new System.EventHandler(this.SetCurrentCredentialToolStripMenuItem_Click);
            // 
            // toolStripButtonDeleteObject
            // 
            this.toolStripButtonDeleteObject.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonDeleteObject.Name = "toolStripButtonDeleteObject";
            this.toolStripButtonDeleteObject.Text = "Delete";
            this.toolStripButtonDeleteObject.Click += new System.EventHandler(this.ToolStripButtonDeleteObjectClick);
            // 
            // toolStripButtonRefresh
            // 
            this.toolStripButtonRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonRefresh.Name = "toolStripButtonRefresh";
            this.toolStripButtonRefresh.Text = "Refresh";
            this.toolStripButtonRefresh.Click += new System.EventHandler(this.RefreshToolStripMenuItemClick);
            // 
            // toolStripButtonCreateVM
            // 
            this.toolStripButtonCreateVM.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonCreateVM.Name = "toolStripButtonCreateVM";
            this.toolStripButtonCreateVM.Tag = "Hyper-V Manager:CreateVM";
            this.toolStripButtonCreateVM.Text = "Create VM";
            this.toolStripButtonCreateVM.Click += new System.EventHandler(this.toolStripButtonUpdate_Click);
            // 
            // toolStripImport
            // 
            this.toolStripImport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripImport.Name = "toolStripImport";
            this.toolStripImport.Tag = "Hyper-V Manager:ImportVM";
            this.toolStripImport.Text = "Import VM";
            this.toolStripImport.Click += new System.EventHandler(this.toolStripButtonUpdate_Click);
            // 
            // toolStripCreateDisk
            // 
            this.toolStripCreateDisk.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripCreateDisk.Name = "toolStripCreateDisk";
            this.toolStripCreateDisk.Tag = "Hyper-V Manager:CreateVHD";
            this.toolStripCreateDisk.Text = "Create Disk";
            this.toolStripCreateDisk.Click += new System.EventHandler(this.toolStripButtonUpdate_Click);
            // 
            // toolStripEditVhd
            // 
            this.toolStripEditVhd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripEditVhd.Name = "toolStripEditVhd";
            this.toolStripEditVhd.Tag = "Hyper-V Manager:EditVHD";
            this.toolStripEditVhd.Text = "Edit Disk";
            this.toolStripEditVhd.Click += new System.EventHandler(this.toolStripButtonUpdate_Click);
            // 
            // toolStripFc
            // 
            this.toolStripFc.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripFc.Name = "toolStripFc";
            this.toolStripFc.Tag = "Hyper-V Manager:SANManager";
            this.toolStripFc.Text = "SAN Manager";
            this.toolStripFc.Click += new System.EventHandler(this.toolStripButtonUpdate_Click);
            // 
            // toolStripVmms
            // 
            this.toolStripVmms.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripVmms.Name = "toolStripVmms";
            this.toolStripVmms.Text = "VMMS";
            this.toolStripVmms.ToolTipText = "Start or stop the Virtual Machine Management service";
            this.toolStripVmms.Click += new System.EventHandler(this.ToolStripVmmsClick);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel,
            this.toolStripStatusLabelTasks});
            this.statusStrip.Location = new System.Drawing.Point(0, 778);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(1200, 22);
            this.statusStrip.TabIndex = 3;
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.IsLink = true;
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Spring = true;
            this.toolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripStatusLabel.Click += new System.EventHandler(this.LinkLabelStatusLinkClicked);
            // 
            // toolStripStatusLabelTasks
            // 
            this.toolStripStatusLabelTasks.IsLink = true;
            this.toolStripStatusLabelTasks.Name = "toolStripStatusLabelTasks";
            this.toolStripStatusLabelTasks.Text = "Recent tasks";
            this.toolStripStatusLabelTasks.Click += new System.EventHandler(this.toolStripStatusLabelTasks_Click);
            // 
            // splitContainerTaskList
            // 
            this.splitContainerTaskList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerTaskList.Location = new System.Drawing.Point(0, 49);
            this.splitContainerTaskList.Name = "splitContainerTaskList";
            this.splitContainerTaskList.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainerTaskList.Panel1.Controls.Add(this.splitContainerMain);
            this.splitContainerTaskList.Panel2.Controls.Add(this.splitContainerTaskDetails);
            this.splitContainerTaskList.Size = new System.Drawing.Size(1200, 729);
            this.splitContainerTaskList.SplitterDistance = 480;
            this.splitContainerTaskList.TabIndex = 2;
            // 
            // splitContainerMain
            // 
            this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMain.Location = new System.Drawing.Point(0, 0);
            this.splitContainerMain.Name = "splitContainerMain";
            this.splitContainerMain.Panel1.Controls.Add(this.treeView);
            this.splitContainerMain.Panel1.Controls.Add(this.treeToolStrip);
            this.splitContainerMain.Panel1.Controls.Add(this.panelBanners);
            this.splitContainerMain.Panel2.Controls.Add(this.tabPlugins);
            this.splitContainerMain.Size = new System.Drawing.Size(1200, 540);
            this.splitContainerMain.SplitterDistance = 300;
            this.splitContainerMain.TabIndex = 0;
            // 
            // treeView
            // 
            this.treeView.ContextMenuStrip = this.ContextMenuStripTree;
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.Location = new System.Drawing.Point(0, 25);
            this.treeView.Name = "treeView";
            this.treeView.Size = new System.Drawing.Size(320, 455);
            this.treeView.TabIndex = 1;
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeView_AfterSelect);
            this.treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.TreeViewNodeMouseClick);
            this.treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TreeViewKeyDown);
            this.treeView.SelectionChanged += new System.EventHandler(this.treeView_SelectionChanged);
            // 
            // treeToolStrip
            // 
            this.treeToolStrip.Location = new System.Drawing.Point(0, 0);
            this.treeToolStrip.Name = "treeToolStrip";
            this.treeToolStrip.Size = new System.Drawing.Size(320, 25);
            this.treeToolStrip.TabIndex = 0;
            // 
            // panelBanners
            // 
            this.panelBanners.Controls.Add(this.invisibleButtonLink);
            this.panelBanners.Controls.Add(this.pictureBoxBanners);
            this.panelBanners.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBanners.Location = new System.Drawing.Point(0, 480);
            this.panelBanners.Name = "panelBanners";
            this.panelBanners.Size = new System.Drawing.Size(320, 60);
            this.panelBanners.TabIndex = 2;
            // 
            // invisibleButtonLink
            // 
            this.invisibleButtonLink.FlatAppearance.BorderSize = 0;
            this.invisibleButtonLink.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.invisibleButtonLink.Location = new System.Drawing.Point(96, 36);
            this.invisibleButtonLink.Name = "invisibleButtonLink";
            this.invisibleButtonLink.Size = new System.Drawing.Size(128, 20);
            this.invisibleButtonLink.TabIndex = 1;
            this.invisibleButtonLink.Text = "More...";
            this.invisibleButtonLink.Click += new System.EventHandler(this.InvisibleButtonLinkClick);
            // 
            // pictureBoxBanners
            // 
            this.pictureBoxBanners.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxBanners.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxBanners.Name = "pictureBoxBanners";
            this.pictureBoxBanners.Size = new System.Drawing.Size(320, 60);
            this.pictureBoxBanners.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxBanners.TabIndex = 0;
            this.pictureBoxBanners.TabStop = false;
            this.pictureBoxBanners.SizeChanged += new System.EventHandler(this.PictureBoxBannersSizeChanged);
            this.pictureBoxBanners.Click += new System.EventHandler(this.PictureBoxBannersClick);
            // 
            // tabPlugins
            // 
            this.tabPlugins.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPlugins.Location = new System.Drawing.Point(0, 0);
            this.tabPlugins.Name = "tabPlugins";
            this.tabPlugins.Size = new System.Drawing.Size(876, 540);
            this.tabPlugins.TabIndex = 0;
            this.tabPlugins.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.TabPluginsSelecting);
            this.tabPlugins.Deselecting += new System.Windows.Forms.TabControlCancelEventHandler(this.TabPluginsDeselecting);
            this.tabPlugins.SelectedIndexChanged += new System.EventHandler(this.tabControlBottom_SelectedIndexChanged);
            // 
            // splitContainerTaskDetails
            // 
            this.splitContainerTaskDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerTaskDetails.Location = new System.Drawing.Point(0, 0);
            this.splitContainerTaskDetails.Name = "splitContainerTaskDetails";
            this.splitContainerTaskDetails.Panel1.Controls.Add(this.gridControlTaskList);
            this.splitContainerTaskDetails.Panel2.Controls.Add(this.splitContainerTaskSteps);
            this.splitContainerTaskDetails.Size = new System.Drawing.Size(1200, 185);
            this.splitContainerTaskDetails.SplitterDistance = 680;
            this.splitContainerTaskDetails.TabIndex = 0;
            // 
            // gridControlTaskList
            // 
            this.gridControlTaskList.ContextMenuStrip = this.contextMenuStripTaskList;
            this.gridControlTaskList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlTaskList.Location = new System.Drawing.Point(0, 0);
            this.gridControlTaskList.MainView = this.gridViewTaskList;
            this.gridControlTaskList.Name = "gridControlTaskList";
            this.gridControlTaskList.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemPictureEditTaskIcon,
            this.repositoryItemProgressBarTask,
            this.repositoryItemProgressBarTaskGrayed,
            this.repositoryItemButtonResult});
            this.gridControlTaskList.Size = new System.Drawing.Size(800, 185);
            this.gridControlTaskList.TabIndex = 0;
            this.gridControlTaskList.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewTaskList});
            // 
            // gridViewTaskList
            // 
            this.gridViewTaskList.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumnTaskIcon,
            this.gridColumnDescription,
            this.gridColumnHost,
            this.gridColumnStatus,
            this.gridColumnProgress,
            this.gridColumnStartTime,
            this.gridColumnResult});
            this.gridViewTaskList.GridControl = this.gridControlTaskList;
            this.gridViewTaskList.Name = "gridViewTaskList";
            this.gridViewTaskList.OptionsView.ShowGroupPanel = false;
            this.gridViewTaskList.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewTaskList_FocusedRowChanged);
            this.gridViewTaskList.CustomUnboundColumnData += new DevExpress.XtraGrid.Views.Base.CustomColumnDataEventHandler(this.gridViewTaskList_CustomUnboundColumnData);
            this.gridViewTaskList.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.gridViewTaskList_CustomRowCellEdit);
            this.gridViewTaskList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridViewTaskList_MouseDown);
            this.gridViewTaskList.DoubleClick += new System.EventHandler(this.gridViewTaskList_DoubleClick);
            // 
            // gridColumnTaskIcon
            // 
            this.gridColumnTaskIcon.Caption = " ";
            this.gridColumnTaskIcon.ColumnEdit = this.repositoryItemPictureEditTaskIcon;
            this.gridColumnTaskIcon.FieldName = "TaskIcon";
            this.gridColumnTaskIcon.Name = "gridColumnTaskIcon";
            this.gridColumnTaskIcon.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gridColumnTaskIcon.Visible = true;
            this.gridColumnTaskIcon.VisibleIndex = 0;
            this.gridColumnTaskIcon.Width = 24;
            // 
            // gridColumnDescription
            // 
            this.gridColumnDescription.Caption = "Task";
            this.gridColumnDescription.FieldName = "Description";
            this.gridColumnDescription.Name = "gridColumnDescription";
            this.gridColumnDescription.Visible = true;
            this.gridColumnDescription.VisibleIndex = 1;
            this.gridColumnDescription.Width = 220;
            // 
            // gridColumnHost
            // 
            this.gridColumnHost.Caption = "Host";
            this.gridColumnHost.FieldName = "HostFqdn";
            this.gridColumnHost.Name = "gridColumnHost";
            this.gridColumnHost.Visible = true;
            this.gridColumnHost.VisibleIndex = 2;
            this.gridColumnHost.Width = 140;
            // 
            // gridColumnStatus
            // 
            this.gridColumnStatus.Caption = "Status";
            this.gridColumnStatus.FieldName = "Status";
            this.gridColumnStatus.Name = "gridColumnStatus";
            this.gridColumnStatus.Visible = true;
            this.gridColumnStatus.VisibleIndex = 3;
            this.gridColumnStatus.Width = 140;
            // 
            // gridColumnProgress
            // 
            this.gridColumnProgress.Caption = "Progress";
            this.gridColumnProgress.ColumnEdit = this.repositoryItemProgressBarTask;
            this.gridColumnProgress.FieldName = "Percentage";
            this.gridColumnProgress.Name = "gridColumnProgress";
            this.gridColumnProgress.Visible = true;
            this.gridColumnProgress.VisibleIndex = 4;
            this.gridColumnProgress.Width = 100;
            // 
            // gridColumnStartTime
            // 
            this.gridColumnStartTime.Caption = "Started";
            this.gridColumnStartTime.FieldName = "StartTime";
            this.gridColumnStartTime.Name = "gridColumnStartTime";
            this.gridColumnStartTime.Visible = true;
            this.gridColumnStartTime.VisibleIndex = 5;
            this.gridColumnStartTime.Width = 120;
            // 
            // gridColumnResult
            // 
            this.gridColumnResult.Caption = "Result";
            this.gridColumnResult.ColumnEdit = this.repositoryItemButtonResult;
            this.gridColumnResult.FieldName = "GeneralStatus";
            this.gridColumnResult.Name = "gridColumnResult";
            this.gridColumnResult.Visible = true;
            this.gridColumnResult.VisibleIndex = 6;
            this.gridColumnResult.Width = 80;
            // 
            // repositoryItemButtonResult
            // 
            this.repositoryItemButtonResult.Buttons[0].Caption = "Details";
            this.repositoryItemButtonResult.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.repositoryItemButtonResult_ButtonClick);
            // 
            // splitContainerTaskSteps
            // 
            this.splitContainerTaskSteps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerTaskSteps.Location = new System.Drawing.Point(0, 0);
            this.splitContainerTaskSteps.Name = "splitContainerTaskSteps";
            this.splitContainerTaskSteps.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainerTaskSteps.Panel1.Controls.Add(this.gridControlTaskDetails);
            this.splitContainerTaskSteps.Panel2.Controls.Add(this.gridControlTaskSteps);
            this.splitContainerTaskSteps.Size = new System.Drawing.Size(396, 185);
            this.splitContainerTaskSteps.SplitterDistance = 90;
            this.splitContainerTaskSteps.TabIndex = 0;
            // 
            // gridControlTaskDetails
            // 
            this.gridControlTaskDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlTaskDetails.Location = new System.Drawing.Point(0, 0);
            this.gridControlTaskDetails.MainView = this.gridViewTaskDetails;
            this.gridControlTaskDetails.Name = "gridControlTaskDetails";
            this.gridControlTaskDetails.Size = new System.Drawing.Size(396, 90);
            this.gridControlTaskDetails.TabIndex = 0;
            this.gridControlTaskDetails.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewTaskDetails});
            // 
            // gridViewTaskDetails
            // 
            this.gridViewTaskDetails.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumnDetailOption,
            this.gridColumnDetailDescription});
            this.gridViewTaskDetails.GridControl = this.gridControlTaskDetails;
            this.gridViewTaskDetails.Name = "gridViewTaskDetails";
            this.gridViewTaskDetails.OptionsView.ShowGroupPanel = false;
            // 
            // gridColumnDetailOption
            // 
            this.gridColumnDetailOption.Caption = "Detail";
            this.gridColumnDetailOption.FieldName = "Option";
            this.gridColumnDetailOption.Name = "gridColumnDetailOption";
            this.gridColumnDetailOption.Visible = true;
            this.gridColumnDetailOption.VisibleIndex = 0;
            // 
            // gridColumnDetailDescription
            // 
            this.gridColumnDetailDescription.Caption = "Value";
            this.gridColumnDetailDescription.FieldName = "Description";
            this.gridColumnDetailDescription.Name = "gridColumnDetailDescription";
            this.gridColumnDetailDescription.Visible = true;
            this.gridColumnDetailDescription.VisibleIndex = 1;
            // 
            // gridControlTaskSteps
            // 
            this.gridControlTaskSteps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlTaskSteps.Location = new System.Drawing.Point(0, 0);
            this.gridControlTaskSteps.MainView = this.gridViewTaskSteps;
            this.gridControlTaskSteps.Name = "gridControlTaskSteps";
            this.gridControlTaskSteps.Size = new System.Drawing.Size(396, 91);
            this.gridControlTaskSteps.TabIndex = 0;
            this.gridControlTaskSteps.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewTaskSteps});
            // 
            // gridViewTaskSteps
            // 
            this.gridViewTaskSteps.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumnStepName,
            this.gridColumnStepResult});
            this.gridViewTaskSteps.GridControl = this.gridControlTaskSteps;
            this.gridViewTaskSteps.Name = "gridViewTaskSteps";
            this.gridViewTaskSteps.OptionsView.ShowGroupPanel = false;
            // 
            // gridColumnStepName
            // 
            this.gridColumnStepName.Caption = "Step";
            this.gridColumnStepName.FieldName = "Item1";
            this.gridColumnStepName.Name = "gridColumnStepName";
            this.gridColumnStepName.Visible = true;
            this.gridColumnStepName.VisibleIndex = 0;
            // 
            // gridColumnStepResult
            // 
            this.gridColumnStepResult.Caption = "Result";
            this.gridColumnStepResult.FieldName = "Item2";
            this.gridColumnStepResult.Name = "gridColumnStepResult";
            this.gridColumnStepResult.Visible = true;
            this.gridColumnStepResult.VisibleIndex = 1;
            // 
            // contextMenuStripTaskList
            // 
            this.contextMenuStripTaskList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripTaskListMenuItemStop,
            this.toolStripTaskListMenuItemShowErrors});
            this.contextMenuStripTaskList.Name = "contextMenuStripTaskList";
            // 
            // toolStripTaskListMenuItemStop
            // 
            this.toolStripTaskListMenuItemStop.Name = "toolStripTaskListMenuItemStop";
            this.toolStripTaskListMenuItemStop.Text = "Stop";
            this.toolStripTaskListMenuItemStop.Click += new System.EventHandler(this.toolStripTaskListMenuItemStop_Click);
            // 
            // toolStripTaskListMenuItemShowErrors
            // 
            this.toolStripTaskListMenuItemShowErrors.Name = "toolStripTaskListMenuItemShowErrors";
            this.toolStripTaskListMenuItemShowErrors.Text = "Show Errors";
            this.toolStripTaskListMenuItemShowErrors.Click += new System.EventHandler(this.toolStripTaskListMenuItemShowErrors_Click);
            // 
            // ContextMenuStripTree
            // 
            this.ContextMenuStripTree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addDataCenterToolStripMenuItem2,
            this.addClusterToolStripMenuItem2,
            this.addHostToolStripMenuItem2,
            this.editToolStripSeparator,
            this.editToolStripMenuItem1,
            this.deleteToolStripMenuItem,
            this.moveToolStripMenuItem,
            this.switchDatacenterToolStripMenuItem,
            this.setCredentialToolStripMenuItem,
            this.clusterToolsStripSeparator,
            this.newClusterToolStripMenuItem,
            this.testClusterToolStripMenuItem,
            this.addHvrBrokerToolStripMenuItem,
            this.addNodeToolStripMenuItem,
            this.removeNodeToolStripMenuItem,
            this.pauseToolStripMenuItem,
            this.resumeToolStripMenuItem,
            this.diskToolStripSeparator,
            this.createNewVMToolStripMenuItem,
            this.importVmToolStripMenuItem,
            this.createVhdToolStripMenuItem,
            this.editVhdToolStripMenuItem,
            this.sanManagerToolStripMenuItem,
            this.showVirtualDisksToolStripMenuItem,
            this.toolStripSeparator5,
            this.toolStripSeparatorHostCommands,
            this.enableRemoteManagementToolStripMenuItem,
            this.rebootToolStripMenuItem,
            this.shutdownToolStripMenuItem,
            this.connectViaRDPToolStripMenuItem,
            this.toolsToolStripSeparator,
            this.vmServiceToolStripMenuItem});
            this.ContextMenuStripTree.Name = "ContextMenuStripTree";
            this.ContextMenuStripTree.Opening += new System.ComponentModel.CancelEventHandler(this.treeView_BeforeShowContextMenu);
            this.ContextMenuStripTree.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuStripTreeOpening);
            // 
            // addDataCenterToolStripMenuItem2
            // 
            this.addDataCenterToolStripMenuItem2.Name = "addDataCenterToolStripMenuItem2";
            this.addDataCenterToolStripMenuItem2.Text = "Add Datacenter...";
            this.addDataCenterToolStripMenuItem2.Click += new System.EventHandler(this._addDataCenter_Click);
            // 
            // addClusterToolStripMenuItem2
            // 
            this.addClusterToolStripMenuItem2.Name = "addClusterToolStripMenuItem2";
            this.addClusterToolStripMenuItem2.Text = "Add Cluster...";
            this.addClusterToolStripMenuItem2.Click += new System.EventHandler(this._addCluster_Click);
            // 
            // addHostToolStripMenuItem2
            // 
            this.addHostToolStripMenuItem2.Name = "addHostToolStripMenuItem2";
            this.addHostToolStripMenuItem2.Text = "Add Host...";
            this.addHostToolStripMenuItem2.Click += new System.EventHandler(this._addHost_Click);
            // 
            // editToolStripMenuItem1
            // 
            this.editToolStripMenuItem1.Name = "editToolStripMenuItem1";
            this.editToolStripMenuItem1.Text = "Edit...";
            this.editToolStripMenuItem1.Click += new System.EventHandler(this.SetCurrentCredentialToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.ToolStripButtonDeleteObjectClick);
            // 
            // moveToolStripMenuItem
            // 
            this.moveToolStripMenuItem.Name = "moveToolStripMenuItem";
            this.moveToolStripMenuItem.Text = "Move to Datacenter...";
            this.moveToolStripMenuItem.Click += new System.EventHandler(this.assignOrMoveToDatacenterToolStripMenuItem_Click);
            // 
            // switchDatacenterToolStripMenuItem
            // 
            this.switchDatacenterToolStripMenuItem.Name = "switchDatacenterToolStripMenuItem";
            this.switchDatacenterToolStripMenuItem.Text = "Switch to Datacenter...";
            this.switchDatacenterToolStripMenuItem.Click += new System.EventHandler(this.SwitchDatacenterMenuItem_Click);
            // 
            // setCredentialToolStripMenuItem
            // 
            this.setCredentialToolStripMenuItem.Name = "setCredentialToolStripMenuItem";
            this.setCredentialToolStripMenuItem.Text = "Give Credential to Datacenter...";
            this.setCredentialToolStripMenuItem.Click += new System.EventHandler(this.SetCredentialMenuItem_Click);
            // 
            // newClusterToolStripMenuItem
            // 
            this.newClusterToolStripMenuItem.Name = "newClusterToolStripMenuItem";
            this.newClusterToolStripMenuItem.Text = "New Cluster...";
            this.newClusterToolStripMenuItem.Click += new System.EventHandler(this.newClusterToolStripMenuItem_Click);
            // 
            // testClusterToolStripMenuItem
            // 
            this.testClusterToolStripMenuItem.Name = "testClusterToolStripMenuItem";
            this.testClusterToolStripMenuItem.Text = "Validate Cluster...";
            this.testClusterToolStripMenuItem.Click += new System.EventHandler(this.testClusterToolStripMenuItem_Click);
            // 
            // addHvrBrokerToolStripMenuItem
            // 
            this.addHvrBrokerToolStripMenuItem.Name = "addHvrBrokerToolStripMenuItem";
            this.addHvrBrokerToolStripMenuItem.Text = "Add Hyper-V Replica Broker...";
            this.addHvrBrokerToolStripMenuItem.Click += new System.EventHandler(this.addHvrBrokerToolStripMenuItem_Click);
            // 
            // addNodeToolStripMenuItem
            // 
            this.addNodeToolStripMenuItem.Name = "addNodeToolStripMenuItem";
            this.addNodeToolStripMenuItem.Text = "Add Node...";
            // 
            // removeNodeToolStripMenuItem
            // 
            this.removeNodeToolStripMenuItem.Name = "removeNodeToolStripMenuItem";
            this.removeNodeToolStripMenuItem.Text = "Remove Node";
            this.removeNodeToolStripMenuItem.Click += new System.EventHandler(this.removeNodeToolStripMenuItem_Click);
            // 
            // pauseToolStripMenuItem
            // 
            this.pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            this.pauseToolStripMenuItem.Text = "Pause";
            this.pauseToolStripMenuItem.Click += new System.EventHandler(this.pauseToolStripMenuItem_Paint);
            // 
            // resumeToolStripMenuItem
            // 
            this.resumeToolStripMenuItem.Name = "resumeToolStripMenuItem";
            this.resumeToolStripMenuItem.Text = "Resume";
            this.resumeToolStripMenuItem.Click += new System.EventHandler(this.resumeToolStripMenuItem_Paint);
            // 
            // createNewVMToolStripMenuItem
            // 
            this.createNewVMToolStripMenuItem.Name = "createNewVMToolStripMenuItem";
            this.createNewVMToolStripMenuItem.Tag = "Hyper-V Manager:CreateVM";
            this.createNewVMToolStripMenuItem.Text = "Create VM...";
            this.createNewVMToolStripMenuItem.Click += new System.EventHandler(this.PluginActionMenuItemClick);
            // 
            // importVmToolStripMenuItem
            // 
            this.importVmToolStripMenuItem.Name = "importVmToolStripMenuItem";
            this.importVmToolStripMenuItem.Tag = "Hyper-V Manager:ImportVM";
            this.importVmToolStripMenuItem.Text = "Import VM...";
            this.importVmToolStripMenuItem.Click += new System.EventHandler(this.PluginActionMenuItemClick);
            // 
            // createVhdToolStripMenuItem
            // 
            this.createVhdToolStripMenuItem.Name = "createVhdToolStripMenuItem";
            this.createVhdToolStripMenuItem.Tag = "Hyper-V Manager:CreateVHD";
            this.createVhdToolStripMenuItem.Text = "Create Virtual Disk...";
            this.createVhdToolStripMenuItem.Click += new System.EventHandler(this.PluginActionMenuItemClick);
            // 
            // editVhdToolStripMenuItem
            // 
            this.editVhdToolStripMenuItem.Name = "editVhdToolStripMenuItem";
            this.editVhdToolStripMenuItem.Tag = "Hyper-V Manager:EditVHD";
            this.editVhdToolStripMenuItem.Text = "Edit Virtual Disk...";
            this.editVhdToolStripMenuItem.Click += new System.EventHandler(this.PluginActionMenuItemClick);
            // 
            // sanManagerToolStripMenuItem
            // 
            this.sanManagerToolStripMenuItem.Name = "sanManagerToolStripMenuItem";
            this.sanManagerToolStripMenuItem.Tag = "Hyper-V Manager:SANManager";
            this.sanManagerToolStripMenuItem.Text = "Virtual SAN Manager...";
            this.sanManagerToolStripMenuItem.Click += new System.EventHandler(this.PluginActionMenuItemClick);
            // 
            // showVirtualDisksToolStripMenuItem
            // 
            this.showVirtualDisksToolStripMenuItem.Name = "showVirtualDisksToolStripMenuItem";
            this.showVirtualDisksToolStripMenuItem.Text = "Show Virtual Disks...";
            this.showVirtualDisksToolStripMenuItem.Click += new System.EventHandler(this.showVirtualDisksToolStripMenuItem_Click);
            // 
            // enableRemoteManagementToolStripMenuItem
            // 
            this.enableRemoteManagementToolStripMenuItem.Name = "enableRemoteManagementToolStripMenuItem";
            this.enableRemoteManagementToolStripMenuItem.Text = "Enable Remote Management...";
            this.enableRemoteManagementToolStripMenuItem.Click += new System.EventHandler(this.EnableRemoteManagementToolStripMenuItemClick);
            // 
            // rebootToolStripMenuItem
            // 
            this.rebootToolStripMenuItem.Name = "rebootToolStripMenuItem";
            this.rebootToolStripMenuItem.Text = "Reboot";
            this.rebootToolStripMenuItem.Click += new System.EventHandler(this.rebootToolStripMenuItem_Click);
            // 
            // shutdownToolStripMenuItem
            // 
            this.shutdownToolStripMenuItem.Name = "shutdownToolStripMenuItem";
            this.shutdownToolStripMenuItem.Text = "Shut Down";
            this.shutdownToolStripMenuItem.Click += new System.EventHandler(this.shutdownToolStripMenuItem_Click);
            // 
            // connectViaRDPToolStripMenuItem
            // 
            this.connectViaRDPToolStripMenuItem.Name = "connectViaRDPToolStripMenuItem";
            this.connectViaRDPToolStripMenuItem.Text = "Connect via RDP...";
            // 
            // vmServiceToolStripMenuItem
            // 
            this.vmServiceToolStripMenuItem.Name = "vmServiceToolStripMenuItem";
            this.vmServiceToolStripMenuItem.Text = "Align Hyper-V Settings...";
            this.vmServiceToolStripMenuItem.Click += new System.EventHandler(this.AlignVmSettingsMenuItem_Click);
            // 
            // _diskSpaceChecker
            // 
            this._diskSpaceChecker.Interval = 600000;
            this._diskSpaceChecker.Tick += new System.EventHandler(this.DiskSpaceCheckerTimerTick);
            // 
            // AfterLoadTimer
            // 
            this.AfterLoadTimer.Interval = 1000;
            this.AfterLoadTimer.Tick += new System.EventHandler(this.AfterLoadTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 700);
            this.Controls.Add(this.splitContainerTaskList);
            this.Controls.Add(this.toolStripMain);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.MainFormLoad);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.toolStripMain.ResumeLayout(false);
            this.toolStripMain.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.splitContainerTaskList.Panel1.ResumeLayout(false);
            this.splitContainerTaskList.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTaskList)).EndInit();
            this.splitContainerTaskList.ResumeLayout(false);
            this.splitContainerMain.Panel1.ResumeLayout(false);
            this.splitContainerMain.Panel1.PerformLayout();
            this.splitContainerMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).EndInit();
            this.splitContainerMain.ResumeLayout(false);
            this.panelBanners.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBanners)).EndInit();
            this.splitContainerTaskDetails.Panel1.ResumeLayout(false);
            this.splitContainerTaskDetails.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTaskDetails)).EndInit();
            this.splitContainerTaskDetails.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTaskList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTaskList)).EndInit();
            this.splitContainerTaskSteps.Panel1.ResumeLayout(false);
            this.splitContainerTaskSteps.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTaskSteps)).EndInit();
            this.splitContainerTaskSteps.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTaskDetails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTaskDetails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTaskSteps)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTaskSteps)).EndInit();
            this.contextMenuStripTaskList.ResumeLayout(false);
            this.ContextMenuStripTree.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addDataCenterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addClusterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addHostToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator fileToolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem supportInformationToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator fileToolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editObjectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeObjectToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator editToolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem actionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem createVMToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectVmToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator actionsToolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem createVirtualDiskToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editVirtualDiskToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sanToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator actionsToolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem vmmsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileManagerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem encryptorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem starWindConsoleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cylenoConsoleToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolsToolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem activateLicenseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStrip toolStripMain;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonAdd;
        private System.Windows.Forms.ToolStripMenuItem addDataCenterToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem addClusterToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem addHostToolStripMenuItem1;
        private System.Windows.Forms.ToolStripButton toolStripButtonEdit;
        private System.Windows.Forms.ToolStripButton toolStripButtonDeleteObject;
        private System.Windows.Forms.ToolStripButton toolStripButtonRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripMainSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonCreateVM;
        private System.Windows.Forms.ToolStripButton toolStripImport;
        private System.Windows.Forms.ToolStripButton toolStripCreateDisk;
        private System.Windows.Forms.ToolStripButton toolStripEditVhd;
        private System.Windows.Forms.ToolStripButton toolStripFc;
        private System.Windows.Forms.ToolStripSeparator toolStripMainSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripVmms;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelTasks;
        private System.Windows.Forms.SplitContainer splitContainerTaskList;
        private System.Windows.Forms.SplitContainer splitContainerMain;
        private LorreTro.Manager.ObjectTreeView treeView;
        private System.Windows.Forms.ToolStrip treeToolStrip;
        private System.Windows.Forms.Panel panelBanners;
        private System.Windows.Forms.Button invisibleButtonLink;
        private System.Windows.Forms.PictureBox pictureBoxBanners;
        private System.Windows.Forms.TabControl tabPlugins;
        private System.Windows.Forms.SplitContainer splitContainerTaskDetails;
        private DevExpress.XtraGrid.GridControl gridControlTaskList;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewTaskList;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnTaskIcon;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnDescription;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnHost;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnStatus;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnProgress;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnStartTime;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnResult;
        private DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit repositoryItemPictureEditTaskIcon;
        private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar repositoryItemProgressBarTask;
        private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar repositoryItemProgressBarTaskGrayed;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonResult;
        private System.Windows.Forms.SplitContainer splitContainerTaskSteps;
        private DevExpress.XtraGrid.GridControl gridControlTaskDetails;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewTaskDetails;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnDetailOption;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnDetailDescription;
        private DevExpress.XtraGrid.GridControl gridControlTaskSteps;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewTaskSteps;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnStepName;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnStepResult;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripTaskList;
        private System.Windows.Forms.ToolStripMenuItem toolStripTaskListMenuItemStop;
        private System.Windows.Forms.ToolStripMenuItem toolStripTaskListMenuItemShowErrors;
        private System.Windows.Forms.ContextMenuStrip ContextMenuStripTree;
        private System.Windows.Forms.ToolStripMenuItem addDataCenterToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem addClusterToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem addHostToolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator editToolStripSeparator;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem switchDatacenterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setCredentialToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator clusterToolsStripSeparator;
        private System.Windows.Forms.ToolStripMenuItem newClusterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem testClusterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addHvrBrokerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addNodeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeNodeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pauseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resumeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator diskToolStripSeparator;
        private System.Windows.Forms.ToolStripMenuItem createNewVMToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importVmToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem createVhdToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editVhdToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sanManagerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showVirtualDisksToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorHostCommands;
        private System.Windows.Forms.ToolStripMenuItem enableRemoteManagementToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rebootToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem shutdownToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectViaRDPToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolsToolStripSeparator;
        private System.Windows.Forms.ToolStripMenuItem vmServiceToolStripMenuItem;
        private System.Windows.Forms.Timer _diskSpaceChecker;
        private System.Windows.Forms.Timer AfterLoadTimer;
    }
}
