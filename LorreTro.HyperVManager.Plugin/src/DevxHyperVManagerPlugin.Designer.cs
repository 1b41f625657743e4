namespace LorreTro.HyperVManager.Plugin
{
    public partial class DevxHyperVManagerPlugin : LorreTro.Manager.Plugins.EmptyPlugin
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.gridControlVmList = new DevExpress.XtraGrid.GridControl();
            this.gridViewVmList = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumnIcon = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemPictureEditVmIcon = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
            this.gridColumnName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnVmId = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnState = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnProcessorsCount = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnCPUUsage = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnMemory = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnMemoryDemand = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnMemoryStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnUptime = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnReplicationHealth = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnHost = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnGuestOS = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnNotes = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnHeartbeatStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnFQDN = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnIpV4Address = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnIpV6Address = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnRDPAddressIPv4 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnRDPAddressIPv6 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.toolStripVM = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelVirtualMachines = new System.Windows.Forms.ToolStripLabel();
            this.toolStripDropDownButtonConnect = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripMenuItemConnectViaConsole = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemConnectViaRdp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripButtonEditVM = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonStart = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonTurnOff = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonShutdown = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPause = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonResume = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonReset = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSnapshot = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRevert = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRenameVM = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteVM = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteSavedState = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonMove = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonMoveStorage = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonExport = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonClone = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonMoveWizard = new System.Windows.Forms.ToolStripButton();
            this.panelSnapshot = new System.Windows.Forms.Panel();
            this.multipleSelectPanelSnapshot = new System.Windows.Forms.Panel();
            System.Windows.Forms.Label multipleSelectLabelSnapshot = new System.Windows.Forms.Label();
            this.treeSnapshots = new System.Windows.Forms.TreeView();
            this.contextMenuStripSnapshot = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.applyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameSnapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteSnapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteWithSubreeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSnap = new System.Windows.Forms.ToolStrip();
            this.sliderSnapshotsToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButtonApply = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRenameSnap = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteSnap = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteSnapTree = new System.Windows.Forms.ToolStripButton();
            this.panelInfo = new System.Windows.Forms.Panel();
            this.panelVmInfo = new System.Windows.Forms.Panel();
            this.tabControlInfo = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.panelGeneralInformation = new System.Windows.Forms.TableLayoutPanel();
            this.labelClustered = new System.Windows.Forms.Label();
            this.labelMem = new System.Windows.Forms.Label();
            this.vmImage = new System.Windows.Forms.PictureBox();
            this.labelHeartbeat = new System.Windows.Forms.Label();
            this.labelVmId = new System.Windows.Forms.Label();
            this.labelVhdPath = new System.Windows.Forms.Label();
            this.labelClusteredR = new System.Windows.Forms.Label();
            this.labelMemR = new System.Windows.Forms.Label();
            this.labelHeartBeatR = new System.Windows.Forms.Label();
            this.labelVhdPathR = new System.Windows.Forms.Label();
            this.labelVmIdR = new System.Windows.Forms.Label();
            this.labelNotes = new System.Windows.Forms.Label();
            this.labelNotesR = new System.Windows.Forms.Label();
            this.labelGenerationR = new System.Windows.Forms.Label();
            this.labelCreatedR = new System.Windows.Forms.Label();
            this.labelCreated = new System.Windows.Forms.Label();
            this.labelGeneration = new System.Windows.Forms.Label();
            this.labelIntregrationServicesVersionR = new System.Windows.Forms.Label();
            this.labelIntregrationServicesVersion = new System.Windows.Forms.Label();
            this.labelOSVersionR = new System.Windows.Forms.Label();
            this.labelOSVersion = new System.Windows.Forms.Label();
            this.labelVersionR = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.tabPageReplication = new System.Windows.Forms.TabPage();
            this.panelReplicationInfo = new System.Windows.Forms.TableLayoutPanel();
            this.labelExtendedLastSynchronized = new System.Windows.Forms.Label();
            this.labelExtendedReplicaServer = new System.Windows.Forms.Label();
            this.labelLastSynchronized = new System.Windows.Forms.Label();
            this.labelReplicaServer = new System.Windows.Forms.Label();
            this.labelExtendedReplicationHealth = new System.Windows.Forms.Label();
            this.labelPrimaryServer = new System.Windows.Forms.Label();
            this.labelExtendedReplicationState = new System.Windows.Forms.Label();
            this.labelExtendedReplicationStateR = new System.Windows.Forms.Label();
            this.labelExtendedReplicationHealthR = new System.Windows.Forms.Label();
            this.labelReplicationHealth = new System.Windows.Forms.Label();
            this.labelReplicationStateR = new System.Windows.Forms.Label();
            this.labelReplicationState = new System.Windows.Forms.Label();
            this.labelReplicationModeR = new System.Windows.Forms.Label();
            this.labelReplicationMode = new System.Windows.Forms.Label();
            this.labelPrimaryServerR = new System.Windows.Forms.Label();
            this.labelReplicaServerR = new System.Windows.Forms.Label();
            this.labelLastSynchronizedR = new System.Windows.Forms.Label();
            this.labelExtendedReplicaServerR = new System.Windows.Forms.Label();
            this.labelExtendedLastSynchronizedR = new System.Windows.Forms.Label();
            this.labelReplicationHealthR = new System.Windows.Forms.Label();
            this.panelReplicationLoading = new System.Windows.Forms.Panel();
            this.labelLoadingReplicationInfo = new System.Windows.Forms.Label();
            this.multipleSelectPanelInfo = new System.Windows.Forms.Panel();
            System.Windows.Forms.Label multipleSelectLabelInfo = new System.Windows.Forms.Label();
            this.toolStripInfo = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelVM = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButtonMountTransferDisk = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonUnmountTransferDisk = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonIntegrationsServices = new System.Windows.Forms.ToolStripButton();
            this.contextMenuStripVM = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectViaConsoleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectViaRDPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.turnOffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.shutdownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pauseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resumeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.snapshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.revertToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteSavedStateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.replicationToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.replicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startInitialReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startInitialExtendedReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewReplicationHealthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.extendReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reverseReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.failoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.testFailoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopTestFailoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeRecPointsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.plannedFailoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cancelPlannedFailoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cancelFailoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resumeReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resumeExtendedReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pauseReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pauseExtendedReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sysPrepToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.sysPrepToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sysPrepOnlyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.makeTemplateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cloneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enableReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveWizardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveVMStorageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addVMToClusterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeVMFromClusterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setIPAddressToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mountToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.mountTransferDiskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unMountTransferDiskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.insertIntegrationServicesDiskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTipVhdPath = new System.Windows.Forms.ToolTip(this.components);
            this.toolTipNotes = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlVmList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewVmList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEditVmIcon)).BeginInit();
            this.toolStripVM.SuspendLayout();
            this.panelSnapshot.SuspendLayout();
            this.multipleSelectPanelSnapshot.SuspendLayout();
            this.contextMenuStripSnapshot.SuspendLayout();
            this.toolStripSnap.SuspendLayout();
            this.panelInfo.SuspendLayout();
            this.panelVmInfo.SuspendLayout();
            this.tabControlInfo.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.panelGeneralInformation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.vmImage)).BeginInit();
            this.tabPageReplication.SuspendLayout();
            this.panelReplicationInfo.SuspendLayout();
            this.panelReplicationLoading.SuspendLayout();
            this.multipleSelectPanelInfo.SuspendLayout();
            this.toolStripInfo.SuspendLayout();
            this.contextMenuStripVM.SuspendLayout();
            this.SuspendLayout();
            // 
            // multipleSelectLabelSnapshot
            // 
            multipleSelectLabelSnapshot.Dock = System.Windows.Forms.DockStyle.Fill;
            multipleSelectLabelSnapshot.Location = new System.Drawing.Point(0, 0);
            multipleSelectLabelSnapshot.Name = "multipleSelectLabelSnapshot";
            multipleSelectLabelSnapshot.Size = new System.Drawing.Size(808, 93);
            multipleSelectLabelSnapshot.TabIndex = 0;
            multipleSelectLabelSnapshot.Text = "Cannot display checkpoints for multiple virtual machines.";
            multipleSelectLabelSnapshot.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // multipleSelectLabelInfo
            // 
            multipleSelectLabelInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            multipleSelectLabelInfo.Location = new System.Drawing.Point(0, 0);
            multipleSelectLabelInfo.Name = "multipleSelectLabelInfo";
            multipleSelectLabelInfo.Size = new System.Drawing.Size(808, 165);
            multipleSelectLabelInfo.TabIndex = 0;
            multipleSelectLabelInfo.Text = "Multiple virtual machines selected.";
            multipleSelectLabelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.gridControlVmList);
            this.splitContainer1.Panel1.Controls.Add(this.toolStripVM);
            this.splitContainer1.Panel1MinSize = 204;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panelSnapshot);
            this.splitContainer1.Panel2.Controls.Add(this.panelInfo);
            this.splitContainer1.Panel2MinSize = 0;
            this.splitContainer1.Size = new System.Drawing.Size(808, 516);
            this.splitContainer1.SplitterDistance = 204;
            this.splitContainer1.TabIndex = 3;
            this.splitContainer1.SplitterMoving += new System.Windows.Forms.SplitterCancelEventHandler(this.splitContainer1_SplitterMoving);
            this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
            // 
            // gridControlVmList
            // 
            this.gridControlVmList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlVmList.Location = new System.Drawing.Point(0, 25);
            this.gridControlVmList.MainView = this.gridViewVmList;
            this.gridControlVmList.Name = "gridControlVmList";
            this.gridControlVmList.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemPictureEditVmIcon});
            this.gridControlVmList.Size = new System.Drawing.Size(808, 179);
            this.gridControlVmList.TabIndex = 3;
            this.gridControlVmList.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewVmList});
            // 
            // gridViewVmList
            // 
            this.gridViewVmList.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumnIcon,
            this.gridColumnName,
            this.gridColumnVmId,
            this.gridColumnState,
            this.gridColumnProcessorsCount,
            this.gridColumnCPUUsage,
            this.gridColumnMemory,
            this.gridColumnMemoryDemand,
            this.gridColumnMemoryStatus,
            this.gridColumnUptime,
            this.gridColumnStatus,
            this.gridColumnReplicationHealth,
            this.gridColumnHost,
            this.gridColumnGuestOS,
            this.gridColumnNotes,
            this.gridColumnHeartbeatStatus,
            this.gridColumnFQDN,
            this.gridColumnIpV4Address,
            this.gridColumnIpV6Address,
            this.gridColumnRDPAddressIPv4,
            this.gridColumnRDPAddressIPv6});
            this.gridViewVmList.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFullFocus;
            this.gridViewVmList.GridControl = this.gridControlVmList;
            this.gridViewVmList.Name = "gridViewVmList";
            this.gridViewVmList.OptionsBehavior.AutoExpandAllGroups = true;
            this.gridViewVmList.OptionsBehavior.Editable = false;
            this.gridViewVmList.OptionsBehavior.ReadOnly = true;
            this.gridViewVmList.OptionsFind.AlwaysVisible = true;
            this.gridViewVmList.OptionsFind.FindFilterColumns = "VmName";
            this.gridViewVmList.OptionsSelection.MultiSelect = true;
            this.gridViewVmList.OptionsView.ShowGroupPanel = false;
            this.gridViewVmList.OptionsView.ShowIndicator = false;
            this.gridViewVmList.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewVmList_FocusedRowChanged);
            this.gridViewVmList.CustomUnboundColumnData += new DevExpress.XtraGrid.Views.Base.CustomColumnDataEventHandler(this.gridViewVmList_CustomUnboundColumnData);
            this.gridViewVmList.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.gridViewVmList_CustomColumnDisplayText);
            this.gridViewVmList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gridViewVmList_KeyDown);
            this.gridViewVmList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridViewVmList_MouseDown);
            this.gridViewVmList.DoubleClick += new System.EventHandler(this.gridViewVmList_DoubleClick);
            // 
            // gridColumnIcon
            // 
            this.gridColumnIcon.ColumnEdit = this.repositoryItemPictureEditVmIcon;
            this.gridColumnIcon.FieldName = "VmImage";
            this.gridColumnIcon.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.gridColumnIcon.ImageIndex = 0;
            this.gridColumnIcon.Name = "gridColumnIcon";
            this.gridColumnIcon.OptionsColumn.AllowEdit = false;
            this.gridColumnIcon.OptionsColumn.AllowFocus = false;
            this.gridColumnIcon.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumnIcon.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumnIcon.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumnIcon.OptionsColumn.AllowMove = false;
            this.gridColumnIcon.OptionsColumn.AllowSize = false;
            this.gridColumnIcon.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumnIcon.OptionsColumn.FixedWidth = true;
            this.gridColumnIcon.OptionsColumn.ReadOnly = true;
            this.gridColumnIcon.OptionsColumn.ShowCaption = false;
            this.gridColumnIcon.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumnIcon.OptionsColumn.ShowInExpressionEditor = false;
            this.gridColumnIcon.OptionsColumn.TabStop = false;
            this.gridColumnIcon.OptionsFilter.AllowFilter = false;
            this.gridColumnIcon.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gridColumnIcon.Visible = true;
            this.gridColumnIcon.VisibleIndex = 0;
            this.gridColumnIcon.Width = 32;
            // 
            // repositoryItemPictureEditVmIcon
            // 
            this.repositoryItemPictureEditVmIcon.Name = "repositoryItemPictureEditVmIcon";
            // 
            // gridColumnName
            // 
            this.gridColumnName.Caption = "Name";
            this.gridColumnName.FieldName = "VmName";
            this.gridColumnName.Name = "gridColumnName";
            this.gridColumnName.OptionsColumn.AllowEdit = false;
            this.gridColumnName.OptionsColumn.AllowShowHide = false;
            this.gridColumnName.Visible = true;
            this.gridColumnName.VisibleIndex = 1;
            // 
            // gridColumnVmId
            // 
            this.gridColumnVmId.Caption = "VM Id";
            this.gridColumnVmId.DisplayFormat.FormatString = "B";
            this.gridColumnVmId.FieldName = "VmId";
            this.gridColumnVmId.Name = "gridColumnVmId";
            this.gridColumnVmId.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnState
            // 
            this.gridColumnState.Caption = "State";
            this.gridColumnState.FieldName = "StateText";
            this.gridColumnState.Name = "gridColumnState";
            this.gridColumnState.OptionsColumn.AllowEdit = false;
            this.gridColumnState.Visible = true;
            this.gridColumnState.VisibleIndex = 2;
            // 
            // gridColumnProcessorsCount
            // 
            this.gridColumnProcessorsCount.Caption = "vCPU";
            this.gridColumnProcessorsCount.FieldName = "Summary.NumberOfProcessors";
            this.gridColumnProcessorsCount.Name = "gridColumnProcessorsCount";
            this.gridColumnProcessorsCount.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnCPUUsage
            // 
            this.gridColumnCPUUsage.Caption = "CPU Usage";
            this.gridColumnCPUUsage.DisplayFormat.FormatString = "0\\%";
            this.gridColumnCPUUsage.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.gridColumnCPUUsage.FieldName = "Summary.ProcessorLoad";
            this.gridColumnCPUUsage.Name = "gridColumnCPUUsage";
            this.gridColumnCPUUsage.OptionsColumn.AllowEdit = false;
            this.gridColumnCPUUsage.Visible = true;
            this.gridColumnCPUUsage.VisibleIndex = 3;
            // 
            // gridColumnMemory
            // 
            this.gridColumnMemory.AppearanceCell.Options.UseTextOptions = true;
            this.gridColumnMemory.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gridColumnMemory.Caption = "Assigned Memory";
            this.gridColumnMemory.FieldName = "Summary.MemoryUsageText";
            this.gridColumnMemory.FieldNameSortGroup = "Summary.MemoryUsage";
            this.gridColumnMemory.Name = "gridColumnMemory";
            this.gridColumnMemory.OptionsColumn.AllowEdit = false;
            this.gridColumnMemory.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
            this.gridColumnMemory.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
            this.gridColumnMemory.Visible = true;
            this.gridColumnMemory.VisibleIndex = 4;
            // 
            // gridColumnMemoryDemand
            // 
            this.gridColumnMemoryDemand.AppearanceCell.Options.UseTextOptions = true;
            this.gridColumnMemoryDemand.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gridColumnMemoryDemand.Caption = "Memory Demand";
            this.gridColumnMemoryDemand.FieldName = "Summary.MemoryDemandText";
            this.gridColumnMemoryDemand.FieldNameSortGroup = "Summary.MemoryDemand";
            this.gridColumnMemoryDemand.Name = "gridColumnMemoryDemand";
            this.gridColumnMemoryDemand.OptionsColumn.AllowEdit = false;
            this.gridColumnMemoryDemand.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
            this.gridColumnMemoryDemand.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gridColumnMemoryDemand.Visible = true;
            this.gridColumnMemoryDemand.VisibleIndex = 5;
            // 
            // gridColumnMemoryStatus
            // 
            this.gridColumnMemoryStatus.AppearanceCell.Options.UseTextOptions = true;
            this.gridColumnMemoryStatus.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gridColumnMemoryStatus.Caption = "Memory Status";
            this.gridColumnMemoryStatus.FieldName = "Summary.MemoryStatusText";
            this.gridColumnMemoryStatus.Name = "gridColumnMemoryStatus";
            this.gridColumnMemoryStatus.OptionsColumn.AllowEdit = false;
            this.gridColumnMemoryStatus.Visible = true;
            this.gridColumnMemoryStatus.VisibleIndex = 6;
            // 
            // gridColumnUptime
            // 
            this.gridColumnUptime.Caption = "Uptime";
            this.gridColumnUptime.FieldName = "Summary.UpTimeText";
            this.gridColumnUptime.FieldNameSortGroup = "Summary.UpTime";
            this.gridColumnUptime.Name = "gridColumnUptime";
            this.gridColumnUptime.OptionsColumn.AllowEdit = false;
            this.gridColumnUptime.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
            this.gridColumnUptime.Visible = true;
            this.gridColumnUptime.VisibleIndex = 7;
            // 
            // gridColumnStatus
            // 
            this.gridColumnStatus.Caption = "Status";
            this.gridColumnStatus.FieldName = "StatusText";
            this.gridColumnStatus.Name = "gridColumnStatus";
            this.gridColumnStatus.OptionsColumn.AllowEdit = false;
            this.gridColumnStatus.Visible = true;
            this.gridColumnStatus.VisibleIndex = 8;
            // 
            // gridColumnReplicationHealth
            // 
            this.gridColumnReplicationHealth.Caption = "Replication Health";
            this.gridColumnReplicationHealth.FieldName = "ReplicationHealth";
            this.gridColumnReplicationHealth.Name = "gridColumnReplicationHealth";
            this.gridColumnReplicationHealth.OptionsColumn.AllowEdit = false;
            this.gridColumnReplicationHealth.Visible = true;
            this.gridColumnReplicationHealth.VisibleIndex = 9;
            // 
            // gridColumnHost
            // 
            this.gridColumnHost.Caption = "Host";
            this.gridColumnHost.FieldName = "Host";
            this.gridColumnHost.Name = "gridColumnHost";
            this.gridColumnHost.OptionsColumn.AllowEdit = false;
            this.gridColumnHost.Visible = true;
            this.gridColumnHost.VisibleIndex = 10;
            // 
            // gridColumnGuestOS
            // 
            this.gridColumnGuestOS.Caption = "Guest Operating System";
            this.gridColumnGuestOS.FieldName = "Summary.GuestOperatingSystem";
            this.gridColumnGuestOS.Name = "gridColumnGuestOS";
            this.gridColumnGuestOS.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnNotes
            // 
            this.gridColumnNotes.Caption = "Notes";
            this.gridColumnNotes.FieldName = "Summary.Notes";
            this.gridColumnNotes.Name = "gridColumnNotes";
            this.gridColumnNotes.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnHeartbeatStatus
            // 
            this.gridColumnHeartbeatStatus.Caption = "Heartbeat Status";
            this.gridColumnHeartbeatStatus.FieldName = "Summary.HeartbeatStatusText";
            this.gridColumnHeartbeatStatus.Name = "gridColumnHeartbeatStatus";
            this.gridColumnHeartbeatStatus.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnFQDN
            // 
            this.gridColumnFQDN.Caption = "Fully Qualified Domain Name";
            this.gridColumnFQDN.FieldName = "KvpGuestIntrinsicItems.FullyQualifiedDomainName";
            this.gridColumnFQDN.Name = "gridColumnFQDN";
            this.gridColumnFQDN.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnIpV4Address
            // 
            this.gridColumnIpV4Address.Caption = "IP address";
            this.gridColumnIpV4Address.FieldName = "KvpGuestIntrinsicItems.NetworkAddressIPv4";
            this.gridColumnIpV4Address.Name = "gridColumnIpV4Address";
            this.gridColumnIpV4Address.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnIpV6Address
            // 
            this.gridColumnIpV6Address.Caption = "IPv6 address";
            this.gridColumnIpV6Address.FieldName = "KvpGuestIntrinsicItems.NetworkAddressIPv6";
            this.gridColumnIpV6Address.Name = "gridColumnIpV6Address";
            this.gridColumnIpV6Address.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnRDPAddressIPv4
            // 
            this.gridColumnRDPAddressIPv4.Caption = "RDP IP address";
            this.gridColumnRDPAddressIPv4.FieldName = "KvpGuestIntrinsicItems.RDPAddressIPv4";
            this.gridColumnRDPAddressIPv4.Name = "gridColumnRDPAddressIPv4";
            this.gridColumnRDPAddressIPv4.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnRDPAddressIPv6
            // 
            this.gridColumnRDPAddressIPv6.Caption = "RDP IPv6 address";
            this.gridColumnRDPAddressIPv6.FieldName = "KvpGuestIntrinsicItems.RDPAddressIPv6";
            this.gridColumnRDPAddressIPv6.Name = "gridColumnRDPAddressIPv6";
            this.gridColumnRDPAddressIPv6.OptionsColumn.AllowEdit = false;
            // 
            // toolStripVM
            // 
            this.toolStripVM.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripVM.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelVirtualMachines,
            this.toolStripDropDownButtonConnect,
            this.toolStripButtonEditVM,
            this.toolStripButtonStart,
            this.toolStripButtonTurnOff,
            this.toolStripButtonShutdown,
            this.toolStripButtonSave,
            this.toolStripButtonPause,
            this.toolStripButtonResume,
            this.toolStripButtonReset,
            this.toolStripButtonSnapshot,
            this.toolStripButtonRevert,
            this.toolStripButtonRenameVM,
            this.toolStripButtonDeleteVM,
            this.toolStripButtonDeleteSavedState,
            this.toolStripButtonMove,
            this.toolStripButtonMoveStorage,
            this.toolStripButtonExport,
            this.toolStripButtonClone,
            this.toolStripButtonMoveWizard});
            this.toolStripVM.Location = new System.Drawing.Point(0, 0);
            this.toolStripVM.Name = "toolStripVM";
            this.toolStripVM.Size = new System.Drawing.Size(808, 25);
            this.toolStripVM.TabIndex = 1;
            this.toolStripVM.TabStop = true;
            this.toolStripVM.Text = "toolStripVM";
            // 
            // toolStripLabelVirtualMachines
            // 
            this.toolStripLabelVirtualMachines.Name = "toolStripLabelVirtualMachines";
            this.toolStripLabelVirtualMachines.Size = new System.Drawing.Size(95, 22);
            this.toolStripLabelVirtualMachines.Text = "Virtual Machines";
            // 
            // toolStripDropDownButtonConnect
            // 
            this.toolStripDropDownButtonConnect.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemConnectViaConsole,
            this.toolStripMenuItemConnectViaRdp});
            this.toolStripDropDownButtonConnect.Name = "toolStripDropDownButtonConnect";
            this.toolStripDropDownButtonConnect.Size = new System.Drawing.Size(65, 22);
            this.toolStripDropDownButtonConnect.Text = "Connect";
            this.toolStripDropDownButtonConnect.Visible = false;
            // 
            // toolStripMenuItemConnectViaConsole
            // 
            this.toolStripMenuItemConnectViaConsole.Name = "toolStripMenuItemConnectViaConsole";
            this.toolStripMenuItemConnectViaConsole.Size = new System.Drawing.Size(183, 22);
            this.toolStripMenuItemConnectViaConsole.Text = "Connect via Console";
            this.toolStripMenuItemConnectViaConsole.Click += new System.EventHandler(this.toolStripButtonConnect_Click);
            // 
            // toolStripMenuItemConnectViaRdp
            // 
            this.toolStripMenuItemConnectViaRdp.Name = "toolStripMenuItemConnectViaRdp";
            this.toolStripMenuItemConnectViaRdp.Size = new System.Drawing.Size(183, 22);
            this.toolStripMenuItemConnectViaRdp.Text = "Connect via RDP";
            this.toolStripMenuItemConnectViaRdp.Click += new System.EventHandler(this.toolStripMenuItemConnectViaRdp_Click);
            // 
            // toolStripButtonEditVM
            // 
            this.toolStripButtonEditVM.Name = "toolStripButtonEditVM";
            this.toolStripButtonEditVM.Size = new System.Drawing.Size(53, 22);
            this.toolStripButtonEditVM.Text = "Settings";
            this.toolStripButtonEditVM.ToolTipText = "Virtual Machine Settings";
            this.toolStripButtonEditVM.Visible = false;
            this.toolStripButtonEditVM.Click += new System.EventHandler(this.toolStripButtonEditVM_Click);
            // 
            // toolStripButtonStart
            // 
            this.toolStripButtonStart.Name = "toolStripButtonStart";
            this.toolStripButtonStart.Size = new System.Drawing.Size(35, 22);
            this.toolStripButtonStart.Text = "Start";
            this.toolStripButtonStart.Visible = false;
            this.toolStripButtonStart.Click += new System.EventHandler(this.toolStripButtonStart_Click);
            // 
            // toolStripButtonTurnOff
            // 
            this.toolStripButtonTurnOff.Name = "toolStripButtonTurnOff";
            this.toolStripButtonTurnOff.Size = new System.Drawing.Size(56, 22);
            this.toolStripButtonTurnOff.Text = "Turn Off";
            this.toolStripButtonTurnOff.Visible = false;
            this.toolStripButtonTurnOff.Click += new System.EventHandler(this.toolStripButtonTurnOff_Click);
            // 
            // toolStripButtonShutdown
            // 
            this.toolStripButtonShutdown.Name = "toolStripButtonShutdown";
            this.toolStripButtonShutdown.Size = new System.Drawing.Size(65, 22);
            this.toolStripButtonShutdown.Text = "Shutdown";
            this.toolStripButtonShutdown.Visible = false;
            this.toolStripButtonShutdown.Click += new System.EventHandler(this.toolStripButtonShutdown_Click);
            // 
            // toolStripButtonSave
            // 
            this.toolStripButtonSave.Name = "toolStripButtonSave";
            this.toolStripButtonSave.Size = new System.Drawing.Size(35, 22);
            this.toolStripButtonSave.Text = "Save";
            this.toolStripButtonSave.Visible = false;
            this.toolStripButtonSave.Click += new System.EventHandler(this.toolStripButtonSave_Click);
            // 
            // toolStripButtonPause
            // 
            this.toolStripButtonPause.Name = "toolStripButtonPause";
            this.toolStripButtonPause.Size = new System.Drawing.Size(42, 22);
            this.toolStripButtonPause.Text = "Pause";
            this.toolStripButtonPause.Visible = false;
            this.toolStripButtonPause.Click += new System.EventHandler(this.toolStripButtonPause_Click);
            // 
            // toolStripButtonResume
            // 
            this.toolStripButtonResume.Name = "toolStripButtonResume";
            this.toolStripButtonResume.Size = new System.Drawing.Size(53, 22);
            this.toolStripButtonResume.Text = "Resume";
            this.toolStripButtonResume.Visible = false;
            this.toolStripButtonResume.Click += new System.EventHandler(this.toolStripButtonResume_Click);
            // 
            // toolStripButtonReset
            // 
            this.toolStripButtonReset.Name = "toolStripButtonReset";
            this.toolStripButtonReset.Size = new System.Drawing.Size(39, 22);
            this.toolStripButtonReset.Text = "Reset";
            this.toolStripButtonReset.Visible = false;
            this.toolStripButtonReset.Click += new System.EventHandler(this.toolStripButtonReset_Click);
            // 
            // toolStripButtonSnapshot
            // 
            this.toolStripButtonSnapshot.Name = "toolStripButtonSnapshot";
            this.toolStripButtonSnapshot.Size = new System.Drawing.Size(72, 22);
            this.toolStripButtonSnapshot.Text = "Checkpoint";
            this.toolStripButtonSnapshot.Visible = false;
            this.toolStripButtonSnapshot.Click += new System.EventHandler(this.toolStripButtonSnapshot_Click);
            // 
            // toolStripButtonRevert
            // 
            this.toolStripButtonRevert.Name = "toolStripButtonRevert";
            this.toolStripButtonRevert.Size = new System.Drawing.Size(44, 22);
            this.toolStripButtonRevert.Text = "Revert";
            this.toolStripButtonRevert.Visible = false;
            this.toolStripButtonRevert.Click += new System.EventHandler(this.toolStripButtonRevert_Click);
            // 
            // toolStripButtonRenameVM
            // 
            this.toolStripButtonRenameVM.Name = "toolStripButtonRenameVM";
            this.toolStripButtonRenameVM.Size = new System.Drawing.Size(54, 22);
            this.toolStripButtonRenameVM.Text = "Rename";
            this.toolStripButtonRenameVM.Visible = false;
            this.toolStripButtonRenameVM.Click += new System.EventHandler(this.toolStripButtonRenameVM_Click);
            // 
            // toolStripButtonDeleteVM
            // 
            this.toolStripButtonDeleteVM.Name = "toolStripButtonDeleteVM";
            this.toolStripButtonDeleteVM.Size = new System.Drawing.Size(44, 22);
            this.toolStripButtonDeleteVM.Text = "Delete";
            this.toolStripButtonDeleteVM.Visible = false;
            this.toolStripButtonDeleteVM.Click += new System.EventHandler(this.toolStripButtonDeleteVM_Click);
            // 
            // toolStripButtonDeleteSavedState
            // 
            this.toolStripButtonDeleteSavedState.Name = "toolStripButtonDeleteSavedState";
            this.toolStripButtonDeleteSavedState.Size = new System.Drawing.Size(107, 22);
            this.toolStripButtonDeleteSavedState.Text = "Delete Saved State";
            this.toolStripButtonDeleteSavedState.Visible = false;
            this.toolStripButtonDeleteSavedState.Click += new System.EventHandler(this.toolStripButtonDeleteSavedState_Click);
            // 
            // toolStripButtonMove
            // 
            this.toolStripButtonMove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMove.Name = "toolStripButtonMove";
            this.toolStripButtonMove.Size = new System.Drawing.Size(41, 22);
            this.toolStripButtonMove.Text = "Move";
            this.toolStripButtonMove.Visible = false;
            this.toolStripButtonMove.Click += new System.EventHandler(this.toolStripButtonMove_Click);
            // 
            // toolStripButtonMoveStorage
            // 
            this.toolStripButtonMoveStorage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMoveStorage.Name = "toolStripButtonMoveStorage";
            this.toolStripButtonMoveStorage.Size = new System.Drawing.Size(84, 22);
            this.toolStripButtonMoveStorage.Text = "Move Storage";
            this.toolStripButtonMoveStorage.Visible = false;
            this.toolStripButtonMoveStorage.Click += new System.EventHandler(this.toolStripButtonMoveStorage_Click);
            // 
            // toolStripButtonExport
            // 
            this.toolStripButtonExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonExport.Name = "toolStripButtonExport";
            this.toolStripButtonExport.Size = new System.Drawing.Size(44, 22);
            this.toolStripButtonExport.Text = "Export";
            this.toolStripButtonExport.Visible = false;
            this.toolStripButtonExport.Click += new System.EventHandler(this.toolStripButtonExport_Click);
            // 
            // toolStripButtonClone
            // 
            this.toolStripButtonClone.Name = "toolStripButtonClone";
            this.toolStripButtonClone.Size = new System.Drawing.Size(42, 22);
            this.toolStripButtonClone.Text = "Clone";
            this.toolStripButtonClone.Visible = false;
            this.toolStripButtonClone.Click += new System.EventHandler(this.toolStripButtonClone_Click);
            // 
            // toolStripButtonMoveWizard
            // 
            this.toolStripButtonMoveWizard.Name = "toolStripButtonMoveWizard";
            this.toolStripButtonMoveWizard.Size = new System.Drawing.Size(80, 22);
            this.toolStripButtonMoveWizard.Text = "Move Wizard";
            this.toolStripButtonMoveWizard.Visible = false;
            this.toolStripButtonMoveWizard.Click += new System.EventHandler(this.toolStripButtonMoveWizard_Click);
            // 
            // panelSnapshot
            // 
            this.panelSnapshot.Controls.Add(this.multipleSelectPanelSnapshot);
            this.panelSnapshot.Controls.Add(this.treeSnapshots);
            this.panelSnapshot.Controls.Add(this.toolStripSnap);
            this.panelSnapshot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSnapshot.Location = new System.Drawing.Point(0, 0);
            this.panelSnapshot.Name = "panelSnapshot";
            this.panelSnapshot.Size = new System.Drawing.Size(808, 118);
            this.panelSnapshot.TabIndex = 0;
            // 
            // multipleSelectPanelSnapshot
            // 
            this.multipleSelectPanelSnapshot.Controls.Add(multipleSelectLabelSnapshot);
            this.multipleSelectPanelSnapshot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multipleSelectPanelSnapshot.Location = new System.Drawing.Point(0, 25);
            this.multipleSelectPanelSnapshot.Name = "multipleSelectPanelSnapshot";
            this.multipleSelectPanelSnapshot.Size = new System.Drawing.Size(808, 93);
            this.multipleSelectPanelSnapshot.TabIndex = 5;
            this.multipleSelectPanelSnapshot.Visible = false;
            // 
            // treeSnapshots
            // 
            this.treeSnapshots.BackColor = System.Drawing.SystemColors.Window;
            this.treeSnapshots.ContextMenuStrip = this.contextMenuStripSnapshot;
            this.treeSnapshots.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeSnapshots.HideSelection = false;
            this.treeSnapshots.Location = new System.Drawing.Point(0, 25);
            this.treeSnapshots.Name = "treeSnapshots";
            this.treeSnapshots.ShowNodeToolTips = true;
            this.treeSnapshots.Size = new System.Drawing.Size(808, 93);
            this.treeSnapshots.TabIndex = 4;
            this.treeSnapshots.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeSnapshots_AfterSelect);
            // 
            // contextMenuStripSnapshot
            // 
            this.contextMenuStripSnapshot.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.applyToolStripMenuItem,
            this.renameSnapToolStripMenuItem,
            this.deleteSnapToolStripMenuItem,
            this.deleteWithSubreeToolStripMenuItem});
            this.contextMenuStripSnapshot.Name = "contextMenuStripSnapshot";
            this.contextMenuStripSnapshot.Size = new System.Drawing.Size(176, 92);
            // 
            // applyToolStripMenuItem
            // 
            this.applyToolStripMenuItem.Name = "applyToolStripMenuItem";
            this.applyToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.applyToolStripMenuItem.Text = "Apply";
            this.applyToolStripMenuItem.Visible = false;
            this.applyToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonApply_Click);
            // 
            // renameSnapToolStripMenuItem
            // 
            this.renameSnapToolStripMenuItem.Name = "renameSnapToolStripMenuItem";
            this.renameSnapToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.renameSnapToolStripMenuItem.Text = "Edit";
            this.renameSnapToolStripMenuItem.Visible = false;
            this.renameSnapToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonRenameSnap_Click);
            // 
            // deleteSnapToolStripMenuItem
            // 
            this.deleteSnapToolStripMenuItem.Name = "deleteSnapToolStripMenuItem";
            this.deleteSnapToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.deleteSnapToolStripMenuItem.Text = "Delete";
            this.deleteSnapToolStripMenuItem.Visible = false;
            this.deleteSnapToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonDeleteSnap_Click);
            // 
            // deleteWithSubreeToolStripMenuItem
            // 
            this.deleteWithSubreeToolStripMenuItem.Name = "deleteWithSubreeToolStripMenuItem";
            this.deleteWithSubreeToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.deleteWithSubreeToolStripMenuItem.Text = "Delete with subtree";
            this.deleteWithSubreeToolStripMenuItem.Visible = false;
            this.deleteWithSubreeToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonDeleteTree_Click);
            // 
            // toolStripSnap
            // 
            this.toolStripSnap.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripSnap.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sliderSnapshotsToolStripButton,
            this.toolStripLabel1,
            this.toolStripButtonApply,
            this.toolStripButtonRenameSnap,
            this.toolStripButtonDeleteSnap,
            this.toolStripButtonDeleteSnapTree});
            this.toolStripSnap.Location = new System.Drawing.Point(0, 0);
            this.toolStripSnap.MinimumSize = new System.Drawing.Size(0, 25);
            this.toolStripSnap.Name = "toolStripSnap";
            this.toolStripSnap.Size = new System.Drawing.Size(808, 25);
            this.toolStripSnap.TabIndex = 2;
            this.toolStripSnap.TabStop = true;
            this.toolStripSnap.Text = "toolStripSnap";
            // 
            // sliderSnapshotsToolStripButton
            // 
            this.sliderSnapshotsToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.sliderSnapshotsToolStripButton.Image = global::LorreTro.HyperVManager.Plugin.Properties.Resources.arrow_up;
            this.sliderSnapshotsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.sliderSnapshotsToolStripButton.Name = "sliderSnapshotsToolStripButton";
            this.sliderSnapshotsToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.sliderSnapshotsToolStripButton.Click += new System.EventHandler(this.sliderSnapshotsToolStripButton_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(73, 22);
            this.toolStripLabel1.Text = "Checkpoints";
            this.toolStripLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripButtonApply
            // 
            this.toolStripButtonApply.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButtonApply.Name = "toolStripButtonApply";
            this.toolStripButtonApply.Size = new System.Drawing.Size(42, 22);
            this.toolStripButtonApply.Text = "Apply";
            this.toolStripButtonApply.Visible = false;
            this.toolStripButtonApply.Click += new System.EventHandler(this.toolStripButtonApply_Click);
            // 
            // toolStripButtonRenameSnap
            // 
            this.toolStripButtonRenameSnap.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButtonRenameSnap.Name = "toolStripButtonRenameSnap";
            this.toolStripButtonRenameSnap.Size = new System.Drawing.Size(31, 22);
            this.toolStripButtonRenameSnap.Text = "Edit";
            this.toolStripButtonRenameSnap.Visible = false;
            this.toolStripButtonRenameSnap.Click += new System.EventHandler(this.toolStripButtonRenameSnap_Click);
            // 
            // toolStripButtonDeleteSnap
            // 
            this.toolStripButtonDeleteSnap.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButtonDeleteSnap.Name = "toolStripButtonDeleteSnap";
            this.toolStripButtonDeleteSnap.Size = new System.Drawing.Size(44, 22);
            this.toolStripButtonDeleteSnap.Text = "Delete";
            this.toolStripButtonDeleteSnap.Visible = false;
            this.toolStripButtonDeleteSnap.Click += new System.EventHandler(this.toolStripButtonDeleteSnap_Click);
            // 
            // toolStripButtonDeleteSnapTree
            // 
            this.toolStripButtonDeleteSnapTree.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButtonDeleteSnapTree.Name = "toolStripButtonDeleteSnapTree";
            this.toolStripButtonDeleteSnapTree.Size = new System.Drawing.Size(117, 22);
            this.toolStripButtonDeleteSnapTree.Text = "Delete with sub-tree";
            this.toolStripButtonDeleteSnapTree.Visible = false;
            this.toolStripButtonDeleteSnapTree.Click += new System.EventHandler(this.toolStripButtonDeleteTree_Click);
            // 
            // panelInfo
            // 
            this.panelInfo.Controls.Add(this.panelVmInfo);
            this.panelInfo.Controls.Add(this.multipleSelectPanelInfo);
            this.panelInfo.Controls.Add(this.toolStripInfo);
            this.panelInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelInfo.Location = new System.Drawing.Point(0, 118);
            this.panelInfo.MinimumSize = new System.Drawing.Size(0, 190);
            this.panelInfo.Name = "panelInfo";
            this.panelInfo.Size = new System.Drawing.Size(808, 190);
            this.panelInfo.TabIndex = 1;
            // 
            // panelVmInfo
            // 
            this.panelVmInfo.BackColor = System.Drawing.SystemColors.Window;
            this.panelVmInfo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelVmInfo.Controls.Add(this.tabControlInfo);
            this.panelVmInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelVmInfo.Location = new System.Drawing.Point(0, 25);
            this.panelVmInfo.MinimumSize = new System.Drawing.Size(4, 100);
            this.panelVmInfo.Name = "panelVmInfo";
            this.panelVmInfo.Size = new System.Drawing.Size(808, 165);
            this.panelVmInfo.TabIndex = 13;
            // 
            // tabControlInfo
            // 
            this.tabControlInfo.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.tabControlInfo.Controls.Add(this.tabPageGeneral);
            this.tabControlInfo.Controls.Add(this.tabPageReplication);
            this.tabControlInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlInfo.Location = new System.Drawing.Point(0, 0);
            this.tabControlInfo.Name = "tabControlInfo";
            this.tabControlInfo.SelectedIndex = 0;
            this.tabControlInfo.Size = new System.Drawing.Size(804, 161);
            this.tabControlInfo.TabIndex = 17;
            this.tabControlInfo.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControlInfo_Selected);
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.panelGeneralInformation);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 4);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(796, 135);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // panelGeneralInformation
            // 
            this.panelGeneralInformation.ColumnCount = 5;
            this.panelGeneralInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 166F));
            this.panelGeneralInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 132F));
            this.panelGeneralInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.panelGeneralInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 115F));
            this.panelGeneralInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.panelGeneralInformation.Controls.Add(this.labelClustered, 4, 4);
            this.panelGeneralInformation.Controls.Add(this.labelMem, 4, 3);
            this.panelGeneralInformation.Controls.Add(this.vmImage, 0, 0);
            this.panelGeneralInformation.Controls.Add(this.labelHeartbeat, 4, 2);
            this.panelGeneralInformation.Controls.Add(this.labelVmId, 4, 0);
            this.panelGeneralInformation.Controls.Add(this.labelVhdPath, 4, 1);
            this.panelGeneralInformation.Controls.Add(this.labelClusteredR, 3, 4);
            this.panelGeneralInformation.Controls.Add(this.labelMemR, 3, 3);
            this.panelGeneralInformation.Controls.Add(this.labelHeartBeatR, 3, 2);
            this.panelGeneralInformation.Controls.Add(this.labelVhdPathR, 3, 1);
            this.panelGeneralInformation.Controls.Add(this.labelVmIdR, 3, 0);
            this.panelGeneralInformation.Controls.Add(this.labelNotes, 2, 1);
            this.panelGeneralInformation.Controls.Add(this.labelNotesR, 1, 1);
            this.panelGeneralInformation.Controls.Add(this.labelGenerationR, 1, 4);
            this.panelGeneralInformation.Controls.Add(this.labelCreatedR, 1, 0);
            this.panelGeneralInformation.Controls.Add(this.labelCreated, 2, 0);
            this.panelGeneralInformation.Controls.Add(this.labelGeneration, 2, 4);
            this.panelGeneralInformation.Controls.Add(this.labelIntregrationServicesVersionR, 1, 5);
            this.panelGeneralInformation.Controls.Add(this.labelIntregrationServicesVersion, 2, 5);
            this.panelGeneralInformation.Controls.Add(this.labelOSVersionR, 3, 5);
            this.panelGeneralInformation.Controls.Add(this.labelOSVersion, 4, 5);
            this.panelGeneralInformation.Controls.Add(this.labelVersionR, 1, 3);
            this.panelGeneralInformation.Controls.Add(this.labelVersion, 2, 3);
            this.panelGeneralInformation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGeneralInformation.Location = new System.Drawing.Point(3, 3);
            this.panelGeneralInformation.Name = "panelGeneralInformation";
            this.panelGeneralInformation.RowCount = 6;
            this.panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.panelGeneralInformation.Size = new System.Drawing.Size(790, 129);
            this.panelGeneralInformation.TabIndex = 34;
            // 
            // labelClustered
            // 
            this.labelClustered.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelClustered.Location = new System.Drawing.Point(566, 87);
            this.labelClustered.Margin = new System.Windows.Forms.Padding(3);
            this.labelClustered.Name = "labelClustered";
            this.labelClustered.Size = new System.Drawing.Size(221, 15);
            this.labelClustered.TabIndex = 31;
            // 
            // labelMem
            // 
            this.labelMem.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelMem.Location = new System.Drawing.Point(566, 66);
            this.labelMem.Margin = new System.Windows.Forms.Padding(3);
            this.labelMem.Name = "labelMem";
            this.labelMem.Size = new System.Drawing.Size(221, 15);
            this.labelMem.TabIndex = 29;
            // 
            // vmImage
            // 
            this.vmImage.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.vmImage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.vmImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vmImage.Location = new System.Drawing.Point(3, 3);
            this.vmImage.Name = "vmImage";
            this.panelGeneralInformation.SetRowSpan(this.vmImage, 6);
            this.vmImage.Size = new System.Drawing.Size(160, 123);
            this.vmImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.vmImage.TabIndex = 17;
            this.vmImage.TabStop = false;
            this.vmImage.DoubleClick += new System.EventHandler(this.vmImage_DoubleClick);
            // 
            // labelHeartbeat
            // 
            this.labelHeartbeat.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelHeartbeat.Location = new System.Drawing.Point(566, 45);
            this.labelHeartbeat.Margin = new System.Windows.Forms.Padding(3);
            this.labelHeartbeat.Name = "labelHeartbeat";
            this.labelHeartbeat.Size = new System.Drawing.Size(221, 15);
            this.labelHeartbeat.TabIndex = 24;
            // 
            // labelVmId
            // 
            this.labelVmId.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelVmId.Location = new System.Drawing.Point(566, 3);
            this.labelVmId.Margin = new System.Windows.Forms.Padding(3);
            this.labelVmId.Name = "labelVmId";
            this.labelVmId.Size = new System.Drawing.Size(221, 15);
            this.labelVmId.TabIndex = 25;
            // 
            // labelVhdPath
            // 
            this.labelVhdPath.AutoSize = true;
            this.labelVhdPath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelVhdPath.Location = new System.Drawing.Point(566, 24);
            this.labelVhdPath.Margin = new System.Windows.Forms.Padding(3);
            this.labelVhdPath.Name = "labelVhdPath";
            this.labelVhdPath.Size = new System.Drawing.Size(221, 15);
            this.labelVhdPath.TabIndex = 26;
            // 
            // labelClusteredR
            // 
            this.labelClusteredR.AutoSize = true;
            this.labelClusteredR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelClusteredR.Location = new System.Drawing.Point(451, 87);
            this.labelClusteredR.Margin = new System.Windows.Forms.Padding(3);
            this.labelClusteredR.Name = "labelClusteredR";
            this.labelClusteredR.Size = new System.Drawing.Size(64, 13);
            this.labelClusteredR.TabIndex = 30;
            this.labelClusteredR.Text = "Clustered:";
            // 
            // labelMemR
            // 
            this.labelMemR.AutoSize = true;
            this.labelMemR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMemR.Location = new System.Drawing.Point(451, 66);
            this.labelMemR.Margin = new System.Windows.Forms.Padding(3);
            this.labelMemR.Name = "labelMemR";
            this.labelMemR.Size = new System.Drawing.Size(108, 13);
            this.labelMemR.TabIndex = 28;
            this.labelMemR.Text = "Assigned memory:";
            // 
            // labelHeartBeatR
            // 
            this.labelHeartBeatR.AutoSize = true;
            this.labelHeartBeatR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelHeartBeatR.Location = new System.Drawing.Point(451, 45);
            this.labelHeartBeatR.Margin = new System.Windows.Forms.Padding(3);
            this.labelHeartBeatR.Name = "labelHeartBeatR";
            this.labelHeartBeatR.Size = new System.Drawing.Size(67, 13);
            this.labelHeartBeatR.TabIndex = 22;
            this.labelHeartBeatR.Text = "Heartbeat:";
            // 
            // labelVhdPathR
            // 
            this.labelVhdPathR.AutoSize = true;
            this.labelVhdPathR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelVhdPathR.Location = new System.Drawing.Point(451, 24);
            this.labelVhdPathR.Margin = new System.Windows.Forms.Padding(3);
            this.labelVhdPathR.Name = "labelVhdPathR";
            this.labelVhdPathR.Size = new System.Drawing.Size(67, 13);
            this.labelVhdPathR.TabIndex = 27;
            this.labelVhdPathR.Text = "VHD Path:";
            // 
            // labelVmIdR
            // 
            this.labelVmIdR.AutoSize = true;
            this.labelVmIdR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelVmIdR.Location = new System.Drawing.Point(451, 3);
            this.labelVmIdR.Margin = new System.Windows.Forms.Padding(3);
            this.labelVmIdR.Name = "labelVmIdR";
            this.labelVmIdR.Size = new System.Drawing.Size(46, 13);
            this.labelVmIdR.TabIndex = 23;
            this.labelVmIdR.Text = "VM ID:";
            // 
            // labelNotes
            // 
            this.labelNotes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelNotes.Location = new System.Drawing.Point(301, 24);
            this.labelNotes.Margin = new System.Windows.Forms.Padding(3);
            this.labelNotes.Name = "labelNotes";
            this.panelGeneralInformation.SetRowSpan(this.labelNotes, 2);
            this.labelNotes.Size = new System.Drawing.Size(144, 36);
            this.labelNotes.TabIndex = 21;
            // 
            // labelNotesR
            // 
            this.labelNotesR.AutoSize = true;
            this.labelNotesR.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelNotesR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelNotesR.Location = new System.Drawing.Point(169, 24);
            this.labelNotesR.Margin = new System.Windows.Forms.Padding(3);
            this.labelNotesR.Name = "labelNotesR";
            this.panelGeneralInformation.SetRowSpan(this.labelNotesR, 2);
            this.labelNotesR.Size = new System.Drawing.Size(126, 36);
            this.labelNotesR.TabIndex = 20;
            this.labelNotesR.Text = "Notes:";
            // 
            // labelGenerationR
            // 
            this.labelGenerationR.AutoSize = true;
            this.labelGenerationR.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelGenerationR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelGenerationR.Location = new System.Drawing.Point(169, 87);
            this.labelGenerationR.Margin = new System.Windows.Forms.Padding(3);
            this.labelGenerationR.Name = "labelGenerationR";
            this.labelGenerationR.Size = new System.Drawing.Size(126, 15);
            this.labelGenerationR.TabIndex = 32;
            this.labelGenerationR.Text = "Generation:";
            // 
            // labelCreatedR
            // 
            this.labelCreatedR.AutoSize = true;
            this.labelCreatedR.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelCreatedR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCreatedR.Location = new System.Drawing.Point(169, 3);
            this.labelCreatedR.Margin = new System.Windows.Forms.Padding(3);
            this.labelCreatedR.Name = "labelCreatedR";
            this.labelCreatedR.Size = new System.Drawing.Size(126, 15);
            this.labelCreatedR.TabIndex = 18;
            this.labelCreatedR.Text = "Created:";
            // 
            // labelCreated
            // 
            this.labelCreated.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelCreated.Location = new System.Drawing.Point(301, 3);
            this.labelCreated.Margin = new System.Windows.Forms.Padding(3);
            this.labelCreated.Name = "labelCreated";
            this.labelCreated.Size = new System.Drawing.Size(144, 15);
            this.labelCreated.TabIndex = 19;
            // 
            // labelGeneration
            // 
            this.labelGeneration.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelGeneration.Location = new System.Drawing.Point(301, 87);
            this.labelGeneration.Margin = new System.Windows.Forms.Padding(3);
            this.labelGeneration.Name = "labelGeneration";
            this.labelGeneration.Size = new System.Drawing.Size(144, 15);
            this.labelGeneration.TabIndex = 33;
            // 
            // labelIntregrationServicesVersionR
            // 
            this.labelIntregrationServicesVersionR.AutoSize = true;
            this.labelIntregrationServicesVersionR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelIntregrationServicesVersionR.Location = new System.Drawing.Point(169, 108);
            this.labelIntregrationServicesVersionR.Margin = new System.Windows.Forms.Padding(3);
            this.labelIntregrationServicesVersionR.Name = "labelIntregrationServicesVersionR";
            this.labelIntregrationServicesVersionR.Size = new System.Drawing.Size(125, 13);
            this.labelIntregrationServicesVersionR.TabIndex = 34;
            this.labelIntregrationServicesVersionR.Text = "Integration Services:";
            // 
            // labelIntregrationServicesVersion
            // 
            this.labelIntregrationServicesVersion.AutoSize = true;
            this.labelIntregrationServicesVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelIntregrationServicesVersion.Location = new System.Drawing.Point(301, 108);
            this.labelIntregrationServicesVersion.Margin = new System.Windows.Forms.Padding(3);
            this.labelIntregrationServicesVersion.Name = "labelIntregrationServicesVersion";
            this.labelIntregrationServicesVersion.Size = new System.Drawing.Size(144, 18);
            this.labelIntregrationServicesVersion.TabIndex = 35;
            // 
            // labelOSVersionR
            // 
            this.labelOSVersionR.AutoSize = true;
            this.labelOSVersionR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelOSVersionR.Location = new System.Drawing.Point(451, 108);
            this.labelOSVersionR.Margin = new System.Windows.Forms.Padding(3);
            this.labelOSVersionR.Name = "labelOSVersionR";
            this.labelOSVersionR.Size = new System.Drawing.Size(74, 13);
            this.labelOSVersionR.TabIndex = 36;
            this.labelOSVersionR.Text = "OS Version:";
            // 
            // labelOSVersion
            // 
            this.labelOSVersion.AutoSize = true;
            this.labelOSVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelOSVersion.Location = new System.Drawing.Point(566, 108);
            this.labelOSVersion.Margin = new System.Windows.Forms.Padding(3);
            this.labelOSVersion.Name = "labelOSVersion";
            this.labelOSVersion.Size = new System.Drawing.Size(221, 18);
            this.labelOSVersion.TabIndex = 37;
            // 
            // labelVersionR
            // 
            this.labelVersionR.AutoSize = true;
            this.labelVersionR.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelVersionR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelVersionR.Location = new System.Drawing.Point(169, 66);
            this.labelVersionR.Margin = new System.Windows.Forms.Padding(3);
            this.labelVersionR.Name = "labelVersionR";
            this.labelVersionR.Size = new System.Drawing.Size(126, 15);
            this.labelVersionR.TabIndex = 38;
            this.labelVersionR.Text = "Version";
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelVersion.Location = new System.Drawing.Point(301, 66);
            this.labelVersion.Margin = new System.Windows.Forms.Padding(3);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(144, 15);
            this.labelVersion.TabIndex = 39;
            // 
            // tabPageReplication
            // 
            this.tabPageReplication.Controls.Add(this.panelReplicationInfo);
            this.tabPageReplication.Controls.Add(this.panelReplicationLoading);
            this.tabPageReplication.Location = new System.Drawing.Point(4, 4);
            this.tabPageReplication.Name = "tabPageReplication";
            this.tabPageReplication.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageReplication.Size = new System.Drawing.Size(796, 135);
            this.tabPageReplication.TabIndex = 1;
            this.tabPageReplication.Text = "Replication";
            this.tabPageReplication.UseVisualStyleBackColor = true;
            // 
            // panelReplicationInfo
            // 
            this.panelReplicationInfo.ColumnCount = 4;
            this.panelReplicationInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.panelReplicationInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.panelReplicationInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.panelReplicationInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.panelReplicationInfo.Controls.Add(this.labelExtendedLastSynchronized, 3, 5);
            this.panelReplicationInfo.Controls.Add(this.labelExtendedReplicaServer, 3, 4);
            this.panelReplicationInfo.Controls.Add(this.labelLastSynchronized, 3, 2);
            this.panelReplicationInfo.Controls.Add(this.labelReplicaServer, 3, 1);
            this.panelReplicationInfo.Controls.Add(this.labelExtendedReplicationHealth, 1, 5);
            this.panelReplicationInfo.Controls.Add(this.labelPrimaryServer, 3, 0);
            this.panelReplicationInfo.Controls.Add(this.labelExtendedReplicationState, 1, 4);
            this.panelReplicationInfo.Controls.Add(this.labelExtendedReplicationStateR, 0, 4);
            this.panelReplicationInfo.Controls.Add(this.labelExtendedReplicationHealthR, 0, 5);
            this.panelReplicationInfo.Controls.Add(this.labelReplicationHealth, 1, 2);
            this.panelReplicationInfo.Controls.Add(this.labelReplicationStateR, 0, 1);
            this.panelReplicationInfo.Controls.Add(this.labelReplicationState, 1, 1);
            this.panelReplicationInfo.Controls.Add(this.labelReplicationModeR, 0, 0);
            this.panelReplicationInfo.Controls.Add(this.labelReplicationMode, 1, 0);
            this.panelReplicationInfo.Controls.Add(this.labelPrimaryServerR, 2, 0);
            this.panelReplicationInfo.Controls.Add(this.labelReplicaServerR, 2, 1);
            this.panelReplicationInfo.Controls.Add(this.labelLastSynchronizedR, 2, 2);
            this.panelReplicationInfo.Controls.Add(this.labelExtendedReplicaServerR, 2, 4);
            this.panelReplicationInfo.Controls.Add(this.labelExtendedLastSynchronizedR, 2, 5);
            this.panelReplicationInfo.Controls.Add(this.labelReplicationHealthR, 0, 2);
            this.panelReplicationInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelReplicationInfo.Location = new System.Drawing.Point(3, 3);
            this.panelReplicationInfo.Name = "panelReplicationInfo";
            this.panelReplicationInfo.RowCount = 6;
            this.panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.panelReplicationInfo.Size = new System.Drawing.Size(790, 129);
            this.panelReplicationInfo.TabIndex = 39;
            // 
            // labelExtendedLastSynchronized
            // 
            this.labelExtendedLastSynchronized.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelExtendedLastSynchronized.Location = new System.Drawing.Point(566, 99);
            this.labelExtendedLastSynchronized.Margin = new System.Windows.Forms.Padding(3);
            this.labelExtendedLastSynchronized.Name = "labelExtendedLastSynchronized";
            this.labelExtendedLastSynchronized.Size = new System.Drawing.Size(221, 27);
            this.labelExtendedLastSynchronized.TabIndex = 37;
            this.labelExtendedLastSynchronized.Visible = false;
            // 
            // labelExtendedReplicaServer
            // 
            this.labelExtendedReplicaServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelExtendedReplicaServer.Location = new System.Drawing.Point(566, 80);
            this.labelExtendedReplicaServer.Margin = new System.Windows.Forms.Padding(3);
            this.labelExtendedReplicaServer.Name = "labelExtendedReplicaServer";
            this.labelExtendedReplicaServer.Size = new System.Drawing.Size(221, 13);
            this.labelExtendedReplicaServer.TabIndex = 38;
            this.labelExtendedReplicaServer.Visible = false;
            // 
            // labelLastSynchronized
            // 
            this.labelLastSynchronized.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelLastSynchronized.Location = new System.Drawing.Point(566, 41);
            this.labelLastSynchronized.Margin = new System.Windows.Forms.Padding(3);
            this.labelLastSynchronized.Name = "labelLastSynchronized";
            this.labelLastSynchronized.Size = new System.Drawing.Size(221, 13);
            this.labelLastSynchronized.TabIndex = 29;
            // 
            // labelReplicaServer
            // 
            this.labelReplicaServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelReplicaServer.Location = new System.Drawing.Point(566, 22);
            this.labelReplicaServer.Margin = new System.Windows.Forms.Padding(3);
            this.labelReplicaServer.Name = "labelReplicaServer";
            this.labelReplicaServer.Size = new System.Drawing.Size(221, 13);
            this.labelReplicaServer.TabIndex = 30;
            // 
            // labelExtendedReplicationHealth
            // 
            this.labelExtendedReplicationHealth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelExtendedReplicationHealth.Location = new System.Drawing.Point(182, 99);
            this.labelExtendedReplicationHealth.Margin = new System.Windows.Forms.Padding(3);
            this.labelExtendedReplicationHealth.Name = "labelExtendedReplicationHealth";
            this.labelExtendedReplicationHealth.Size = new System.Drawing.Size(220, 27);
            this.labelExtendedReplicationHealth.TabIndex = 34;
            this.labelExtendedReplicationHealth.Visible = false;
            // 
            // labelPrimaryServer
            // 
            this.labelPrimaryServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelPrimaryServer.Location = new System.Drawing.Point(566, 3);
            this.labelPrimaryServer.Margin = new System.Windows.Forms.Padding(3);
            this.labelPrimaryServer.Name = "labelPrimaryServer";
            this.labelPrimaryServer.Size = new System.Drawing.Size(221, 13);
            this.labelPrimaryServer.TabIndex = 28;
            // 
            // labelExtendedReplicationState
            // 
            this.labelExtendedReplicationState.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelExtendedReplicationState.Location = new System.Drawing.Point(182, 80);
            this.labelExtendedReplicationState.Margin = new System.Windows.Forms.Padding(3);
            this.labelExtendedReplicationState.Name = "labelExtendedReplicationState";
            this.labelExtendedReplicationState.Size = new System.Drawing.Size(220, 13);
            this.labelExtendedReplicationState.TabIndex = 33;
            this.labelExtendedReplicationState.Visible = false;
            // 
            // labelExtendedReplicationStateR
            // 
            this.labelExtendedReplicationStateR.AutoSize = true;
            this.labelExtendedReplicationStateR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelExtendedReplicationStateR.Location = new System.Drawing.Point(3, 80);
            this.labelExtendedReplicationStateR.Margin = new System.Windows.Forms.Padding(3);
            this.labelExtendedReplicationStateR.Name = "labelExtendedReplicationStateR";
            this.labelExtendedReplicationStateR.Size = new System.Drawing.Size(166, 13);
            this.labelExtendedReplicationStateR.TabIndex = 31;
            this.labelExtendedReplicationStateR.Text = "Extended Replication State:";
            this.labelExtendedReplicationStateR.Visible = false;
            // 
            // labelExtendedReplicationHealthR
            // 
            this.labelExtendedReplicationHealthR.AutoSize = true;
            this.labelExtendedReplicationHealthR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelExtendedReplicationHealthR.Location = new System.Drawing.Point(3, 99);
            this.labelExtendedReplicationHealthR.Margin = new System.Windows.Forms.Padding(3);
            this.labelExtendedReplicationHealthR.Name = "labelExtendedReplicationHealthR";
            this.labelExtendedReplicationHealthR.Size = new System.Drawing.Size(173, 13);
            this.labelExtendedReplicationHealthR.TabIndex = 32;
            this.labelExtendedReplicationHealthR.Text = "Extended Replication Health:";
            this.labelExtendedReplicationHealthR.Visible = false;
            // 
            // labelReplicationHealth
            // 
            this.labelReplicationHealth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelReplicationHealth.Location = new System.Drawing.Point(182, 41);
            this.labelReplicationHealth.Margin = new System.Windows.Forms.Padding(3);
            this.labelReplicationHealth.Name = "labelReplicationHealth";
            this.labelReplicationHealth.Size = new System.Drawing.Size(220, 13);
            this.labelReplicationHealth.TabIndex = 24;
            // 
            // labelReplicationStateR
            // 
            this.labelReplicationStateR.AutoSize = true;
            this.labelReplicationStateR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelReplicationStateR.Location = new System.Drawing.Point(3, 22);
            this.labelReplicationStateR.Margin = new System.Windows.Forms.Padding(3);
            this.labelReplicationStateR.Name = "labelReplicationStateR";
            this.labelReplicationStateR.Size = new System.Drawing.Size(109, 13);
            this.labelReplicationStateR.TabIndex = 20;
            this.labelReplicationStateR.Text = "Replication State:";
            // 
            // labelReplicationState
            // 
            this.labelReplicationState.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelReplicationState.Location = new System.Drawing.Point(182, 22);
            this.labelReplicationState.Margin = new System.Windows.Forms.Padding(3);
            this.labelReplicationState.Name = "labelReplicationState";
            this.labelReplicationState.Size = new System.Drawing.Size(220, 13);
            this.labelReplicationState.TabIndex = 23;
            // 
            // labelReplicationModeR
            // 
            this.labelReplicationModeR.AutoSize = true;
            this.labelReplicationModeR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelReplicationModeR.Location = new System.Drawing.Point(3, 3);
            this.labelReplicationModeR.Margin = new System.Windows.Forms.Padding(3);
            this.labelReplicationModeR.Name = "labelReplicationModeR";
            this.labelReplicationModeR.Size = new System.Drawing.Size(110, 13);
            this.labelReplicationModeR.TabIndex = 19;
            this.labelReplicationModeR.Text = "Replication Mode:";
            // 
            // labelReplicationMode
            // 
            this.labelReplicationMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelReplicationMode.Location = new System.Drawing.Point(182, 3);
            this.labelReplicationMode.Margin = new System.Windows.Forms.Padding(3);
            this.labelReplicationMode.Name = "labelReplicationMode";
            this.labelReplicationMode.Size = new System.Drawing.Size(220, 13);
            this.labelReplicationMode.TabIndex = 22;
            // 
            // labelPrimaryServerR
            // 
            this.labelPrimaryServerR.AutoSize = true;
            this.labelPrimaryServerR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPrimaryServerR.Location = new System.Drawing.Point(408, 3);
            this.labelPrimaryServerR.Margin = new System.Windows.Forms.Padding(3);
            this.labelPrimaryServerR.Name = "labelPrimaryServerR";
            this.labelPrimaryServerR.Size = new System.Drawing.Size(93, 13);
            this.labelPrimaryServerR.TabIndex = 25;
            this.labelPrimaryServerR.Text = "Primary Server:";
            // 
            // labelReplicaServerR
            // 
            this.labelReplicaServerR.AutoSize = true;
            this.labelReplicaServerR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelReplicaServerR.Location = new System.Drawing.Point(408, 22);
            this.labelReplicaServerR.Margin = new System.Windows.Forms.Padding(3);
            this.labelReplicaServerR.Name = "labelReplicaServerR";
            this.labelReplicaServerR.Size = new System.Drawing.Size(95, 13);
            this.labelReplicaServerR.TabIndex = 26;
            this.labelReplicaServerR.Text = "Replica Server:";
            // 
            // labelLastSynchronizedR
            // 
            this.labelLastSynchronizedR.AutoSize = true;
            this.labelLastSynchronizedR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLastSynchronizedR.Location = new System.Drawing.Point(408, 41);
            this.labelLastSynchronizedR.Margin = new System.Windows.Forms.Padding(3);
            this.labelLastSynchronizedR.Name = "labelLastSynchronizedR";
            this.labelLastSynchronizedR.Size = new System.Drawing.Size(128, 13);
            this.labelLastSynchronizedR.TabIndex = 27;
            this.labelLastSynchronizedR.Text = "Last synchronized at:";
            // 
            // labelExtendedReplicaServerR
            // 
            this.labelExtendedReplicaServerR.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtendedReplicaServerR.AutoSize = true;
            this.labelExtendedReplicaServerR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelExtendedReplicaServerR.Location = new System.Drawing.Point(408, 80);
            this.labelExtendedReplicaServerR.Margin = new System.Windows.Forms.Padding(3);
            this.labelExtendedReplicaServerR.Name = "labelExtendedReplicaServerR";
            this.labelExtendedReplicaServerR.Size = new System.Drawing.Size(152, 13);
            this.labelExtendedReplicaServerR.TabIndex = 35;
            this.labelExtendedReplicaServerR.Text = "Extended Replica Server:";
            this.labelExtendedReplicaServerR.Visible = false;
            // 
            // labelExtendedLastSynchronizedR
            // 
            this.labelExtendedLastSynchronizedR.AutoSize = true;
            this.labelExtendedLastSynchronizedR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelExtendedLastSynchronizedR.Location = new System.Drawing.Point(408, 99);
            this.labelExtendedLastSynchronizedR.Margin = new System.Windows.Forms.Padding(3);
            this.labelExtendedLastSynchronizedR.Name = "labelExtendedLastSynchronizedR";
            this.labelExtendedLastSynchronizedR.Size = new System.Drawing.Size(128, 13);
            this.labelExtendedLastSynchronizedR.TabIndex = 36;
            this.labelExtendedLastSynchronizedR.Text = "Last synchronized at:";
            this.labelExtendedLastSynchronizedR.Visible = false;
            // 
            // labelReplicationHealthR
            // 
            this.labelReplicationHealthR.AutoSize = true;
            this.labelReplicationHealthR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelReplicationHealthR.Location = new System.Drawing.Point(3, 41);
            this.labelReplicationHealthR.Margin = new System.Windows.Forms.Padding(3);
            this.labelReplicationHealthR.Name = "labelReplicationHealthR";
            this.labelReplicationHealthR.Size = new System.Drawing.Size(116, 13);
            this.labelReplicationHealthR.TabIndex = 21;
            this.labelReplicationHealthR.Text = "Replication Health:";
            // 
            // panelReplicationLoading
            // 
            this.panelReplicationLoading.Controls.Add(this.labelLoadingReplicationInfo);
            this.panelReplicationLoading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelReplicationLoading.Location = new System.Drawing.Point(3, 3);
            this.panelReplicationLoading.Name = "panelReplicationLoading";
            this.panelReplicationLoading.Size = new System.Drawing.Size(790, 129);
            this.panelReplicationLoading.TabIndex = 39;
            this.panelReplicationLoading.Visible = false;
            // 
            // labelLoadingReplicationInfo
            // 
            this.labelLoadingReplicationInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLoadingReplicationInfo.AutoSize = true;
            this.labelLoadingReplicationInfo.Location = new System.Drawing.Point(311, 10);
            this.labelLoadingReplicationInfo.Name = "labelLoadingReplicationInfo";
            this.labelLoadingReplicationInfo.Size = new System.Drawing.Size(168, 13);
            this.labelLoadingReplicationInfo.TabIndex = 0;
            this.labelLoadingReplicationInfo.Text = "Loading Replication Information ...";
            // 
            // multipleSelectPanelInfo
            // 
            this.multipleSelectPanelInfo.Controls.Add(multipleSelectLabelInfo);
            this.multipleSelectPanelInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multipleSelectPanelInfo.Location = new System.Drawing.Point(0, 25);
            this.multipleSelectPanelInfo.Name = "multipleSelectPanelInfo";
            this.multipleSelectPanelInfo.Size = new System.Drawing.Size(808, 165);
            this.multipleSelectPanelInfo.TabIndex = 34;
            this.multipleSelectPanelInfo.Visible = false;
            // 
            // toolStripInfo
            // 
            this.toolStripInfo.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripInfo.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelVM,
            this.toolStripButtonMountTransferDisk,
            this.toolStripButtonUnmountTransferDisk,
            this.toolStripButtonIntegrationsServices});
            this.toolStripInfo.Location = new System.Drawing.Point(0, 0);
            this.toolStripInfo.Name = "toolStripInfo";
            this.toolStripInfo.Size = new System.Drawing.Size(808, 25);
            this.toolStripInfo.TabIndex = 3;
            this.toolStripInfo.TabStop = true;
            // 
            // toolStripLabelVM
            // 
            this.toolStripLabelVM.Name = "toolStripLabelVM";
            this.toolStripLabelVM.Size = new System.Drawing.Size(25, 22);
            this.toolStripLabelVM.Text = "VM";
            // 
            // toolStripButtonMountTransferDisk
            // 
            this.toolStripButtonMountTransferDisk.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMountTransferDisk.Name = "toolStripButtonMountTransferDisk";
            this.toolStripButtonMountTransferDisk.Size = new System.Drawing.Size(114, 22);
            this.toolStripButtonMountTransferDisk.Text = "Mount transfer disk";
            this.toolStripButtonMountTransferDisk.Click += new System.EventHandler(this.toolStripButtonMountTransferDisk_Click);
            // 
            // toolStripButtonUnmountTransferDisk
            // 
            this.toolStripButtonUnmountTransferDisk.Image = global::LorreTro.HyperVManager.Plugin.Properties.Resources.usb_flash_drive__minus;
            this.toolStripButtonUnmountTransferDisk.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonUnmountTransferDisk.Name = "toolStripButtonUnmountTransferDisk";
            this.toolStripButtonUnmountTransferDisk.Size = new System.Drawing.Size(145, 22);
            this.toolStripButtonUnmountTransferDisk.Text = "Unmount transfer disk";
            this.toolStripButtonUnmountTransferDisk.Visible = false;
            this.toolStripButtonUnmountTransferDisk.Click += new System.EventHandler(this.toolStripButtonUnmountTransferDisk_Click);
            // 
            // toolStripButtonIntegrationsServices
            // 
            this.toolStripButtonIntegrationsServices.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonIntegrationsServices.Name = "toolStripButtonIntegrationsServices";
            this.toolStripButtonIntegrationsServices.Size = new System.Drawing.Size(171, 22);
            this.toolStripButtonIntegrationsServices.Text = "Insert Integration Services Disc";
            this.toolStripButtonIntegrationsServices.ToolTipText = "Insert Integration Services Setup Disc";
            this.toolStripButtonIntegrationsServices.Click += new System.EventHandler(this.toolStripButtonIntegrationsServices_Click);
            // 
            // contextMenuStripVM
            // 
            this.contextMenuStripVM.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectToolStripMenuItem,
            this.startToolStripMenuItem,
            this.turnOffToolStripMenuItem,
            this.shutdownToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.pauseToolStripMenuItem,
            this.resumeToolStripMenuItem,
            this.resetToolStripMenuItem,
            this.snapshotToolStripMenuItem,
            this.revertToolStripMenuItem,
            this.renameVMToolStripMenuItem,
            this.editVMToolStripMenuItem,
            this.deleteVMToolStripMenuItem,
            this.deleteSavedStateToolStripMenuItem,
            this.replicationToolStripSeparator,
            this.replicationToolStripMenuItem,
            this.sysPrepToolStripSeparator,
            this.sysPrepToolStripMenuItem,
            this.moveToolStripSeparator,
            this.exportToolStripMenuItem,
            this.cloneToolStripMenuItem,
            this.enableReplicationToolStripMenuItem,
            this.moveWizardToolStripMenuItem,
            this.moveVMToolStripMenuItem,
            this.moveVMStorageToolStripMenuItem,
            this.addVMToClusterToolStripMenuItem,
            this.removeVMFromClusterToolStripMenuItem,
            this.updateVMToolStripMenuItem,
            this.setIPAddressToolStripMenuItem,
            this.mountToolStripSeparator,
            this.mountTransferDiskToolStripMenuItem,
            this.unMountTransferDiskToolStripMenuItem,
            this.insertToolStripSeparator,
            this.insertIntegrationServicesDiskToolStripMenuItem});
            this.contextMenuStripVM.Name = "contextMenuStripVM";
            this.contextMenuStripVM.Size = new System.Drawing.Size(235, 694);
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectViaConsoleToolStripMenuItem,
            this.connectViaRDPToolStripMenuItem});
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.connectToolStripMenuItem.Text = "Connect";
            this.connectToolStripMenuItem.Visible = false;
            // 
            // connectViaConsoleToolStripMenuItem
            // 
            this.connectViaConsoleToolStripMenuItem.Name = "connectViaConsoleToolStripMenuItem";
            this.connectViaConsoleToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.connectViaConsoleToolStripMenuItem.Text = "Connect via Console";
            this.connectViaConsoleToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonConnect_Click);
            // 
            // connectViaRDPToolStripMenuItem
            // 
            this.connectViaRDPToolStripMenuItem.Name = "connectViaRDPToolStripMenuItem";
            this.connectViaRDPToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.connectViaRDPToolStripMenuItem.Text = "Connect via RDP";
            this.connectViaRDPToolStripMenuItem.Click += new System.EventHandler(this.connectViaRDPToolStripMenuItem_Click);
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.startToolStripMenuItem.Text = "Start";
            this.startToolStripMenuItem.Visible = false;
            this.startToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonStart_Click);
            // 
            // turnOffToolStripMenuItem
            // 
            this.turnOffToolStripMenuItem.Name = "turnOffToolStripMenuItem";
            this.turnOffToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.turnOffToolStripMenuItem.Text = "Turn Off";
            this.turnOffToolStripMenuItem.Visible = false;
            this.turnOffToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonTurnOff_Click);
            // 
            // shutdownToolStripMenuItem
            // 
            this.shutdownToolStripMenuItem.Name = "shutdownToolStripMenuItem";
            this.shutdownToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.shutdownToolStripMenuItem.Text = "Shutdown";
            this.shutdownToolStripMenuItem.Visible = false;
            this.shutdownToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonShutdown_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Visible = false;
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonSave_Click);
            // 
            // pauseToolStripMenuItem
            // 
            this.pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            this.pauseToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.pauseToolStripMenuItem.Text = "Pause";
            this.pauseToolStripMenuItem.Visible = false;
            this.pauseToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonPause_Click);
            // 
            // resumeToolStripMenuItem
            // 
            this.resumeToolStripMenuItem.Name = "resumeToolStripMenuItem";
            this.resumeToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.resumeToolStripMenuItem.Text = "Resume";
            this.resumeToolStripMenuItem.Visible = false;
            this.resumeToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonResume_Click);
            // 
            // resetToolStripMenuItem
            // 
            this.resetToolStripMenuItem.Name = "resetToolStripMenuItem";
            this.resetToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.resetToolStripMenuItem.Text = "Reset";
            this.resetToolStripMenuItem.Visible = false;
            this.resetToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonReset_Click);
            // 
            // snapshotToolStripMenuItem
            // 
            this.snapshotToolStripMenuItem.Name = "snapshotToolStripMenuItem";
            this.snapshotToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.snapshotToolStripMenuItem.Text = "Checkpoint";
            this.snapshotToolStripMenuItem.Visible = false;
            this.snapshotToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonSnapshot_Click);
            // 
            // revertToolStripMenuItem
            // 
            this.revertToolStripMenuItem.Name = "revertToolStripMenuItem";
            this.revertToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.revertToolStripMenuItem.Text = "Revert";
            this.revertToolStripMenuItem.Visible = false;
            this.revertToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonRevert_Click);
            // 
            // renameVMToolStripMenuItem
            // 
            this.renameVMToolStripMenuItem.Name = "renameVMToolStripMenuItem";
            this.renameVMToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.renameVMToolStripMenuItem.Text = "Rename";
            this.renameVMToolStripMenuItem.Visible = false;
            this.renameVMToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonRenameVM_Click);
            // 
            // editVMToolStripMenuItem
            // 
            this.editVMToolStripMenuItem.Name = "editVMToolStripMenuItem";
            this.editVMToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.editVMToolStripMenuItem.Text = "Settings";
            this.editVMToolStripMenuItem.Visible = false;
            this.editVMToolStripMenuItem.Click += new System.EventHandler(this.editVMToolStripMenuItem_Click);
            // 
            // deleteVMToolStripMenuItem
            // 
            this.deleteVMToolStripMenuItem.Name = "deleteVMToolStripMenuItem";
            this.deleteVMToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.deleteVMToolStripMenuItem.Text = "Delete";
            this.deleteVMToolStripMenuItem.Visible = false;
            this.deleteVMToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonDeleteVM_Click);
            // 
            // deleteSavedStateToolStripMenuItem
            // 
            this.deleteSavedStateToolStripMenuItem.Name = "deleteSavedStateToolStripMenuItem";
            this.deleteSavedStateToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.deleteSavedStateToolStripMenuItem.Text = "Delete Saved State";
            this.deleteSavedStateToolStripMenuItem.Visible = false;
            this.deleteSavedStateToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonDeleteSavedState_Click);
            // 
            // replicationToolStripSeparator
            // 
            this.replicationToolStripSeparator.Name = "replicationToolStripSeparator";
            this.replicationToolStripSeparator.Size = new System.Drawing.Size(231, 6);
            // 
            // replicationToolStripMenuItem
            // 
            this.replicationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startInitialReplicationToolStripMenuItem,
            this.startInitialExtendedReplicationToolStripMenuItem,
            this.extendReplicationToolStripMenuItem,
            this.reverseReplicationToolStripMenuItem,
            this.failoverToolStripMenuItem,
            this.testFailoverToolStripMenuItem,
            this.stopTestFailoverToolStripMenuItem,
            this.removeRecPointsToolStripMenuItem,
            this.plannedFailoverToolStripMenuItem,
            this.cancelPlannedFailoverToolStripMenuItem,
            this.cancelFailoverToolStripMenuItem,
            this.resumeReplicationToolStripMenuItem,
            this.resumeExtendedReplicationToolStripMenuItem,
            this.pauseReplicationToolStripMenuItem,
            this.pauseExtendedReplicationToolStripMenuItem,
            this.viewReplicationHealthToolStripMenuItem,
            this.removeReplicationToolStripMenuItem});
            this.replicationToolStripMenuItem.Name = "replicationToolStripMenuItem";
            this.replicationToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.replicationToolStripMenuItem.Text = "Replication";
            this.replicationToolStripMenuItem.DropDownOpening += new System.EventHandler(this.ReplicationToolStripMenuItemDropDownOpening);
            // 
            // startInitialReplicationToolStripMenuItem
            // 
            this.startInitialReplicationToolStripMenuItem.Name = "startInitialReplicationToolStripMenuItem";
            this.startInitialReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.startInitialReplicationToolStripMenuItem.Text = "Start Initial Replication";
            this.startInitialReplicationToolStripMenuItem.Click += new System.EventHandler(this.startInitialReplicationToolStripMenuItem_Click);
            // 
            // startInitialExtendedReplicationToolStripMenuItem
            // 
            this.startInitialExtendedReplicationToolStripMenuItem.Name = "startInitialExtendedReplicationToolStripMenuItem";
            this.startInitialExtendedReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.startInitialExtendedReplicationToolStripMenuItem.Text = "Start Initial Extended Replication";
            this.startInitialExtendedReplicationToolStripMenuItem.Click += new System.EventHandler(this.startInitialReplicationToolStripMenuItem_Click);
            // 
            // viewReplicationHealthToolStripMenuItem
            // 
            this.viewReplicationHealthToolStripMenuItem.Name = "viewReplicationHealthToolStripMenuItem";
            this.viewReplicationHealthToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.viewReplicationHealthToolStripMenuItem.Text = "View Replication Health...";
            this.viewReplicationHealthToolStripMenuItem.Click += new System.EventHandler(this.viewReplicationHealthToolStripMenuItem_Click);
            // 
            // extendReplicationToolStripMenuItem
            // 
            this.extendReplicationToolStripMenuItem.Name = "extendReplicationToolStripMenuItem";
            this.extendReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.extendReplicationToolStripMenuItem.Text = "Extend Replication...";
            this.extendReplicationToolStripMenuItem.Click += new System.EventHandler(this.extendReplicationToolStripMenuItem_Click);
            // 
            // reverseReplicationToolStripMenuItem
            // 
            this.reverseReplicationToolStripMenuItem.Name = "reverseReplicationToolStripMenuItem";
            this.reverseReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.reverseReplicationToolStripMenuItem.Text = "Reverse Replication...";
            this.reverseReplicationToolStripMenuItem.Click += new System.EventHandler(this.reverseReplicationToolStripMenuItem_Click);
            // 
            // failoverToolStripMenuItem
            // 
            this.failoverToolStripMenuItem.Name = "failoverToolStripMenuItem";
            this.failoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.failoverToolStripMenuItem.Text = "Failover...";
            this.failoverToolStripMenuItem.Click += new System.EventHandler(this.failoverToolStripMenuItem_Click);
            // 
            // testFailoverToolStripMenuItem
            // 
            this.testFailoverToolStripMenuItem.Name = "testFailoverToolStripMenuItem";
            this.testFailoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.testFailoverToolStripMenuItem.Text = "Test Failover...";
            this.testFailoverToolStripMenuItem.Click += new System.EventHandler(this.testFailoverToolStripMenuItem_Click);
            // 
            // stopTestFailoverToolStripMenuItem
            // 
            this.stopTestFailoverToolStripMenuItem.Name = "stopTestFailoverToolStripMenuItem";
            this.stopTestFailoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.stopTestFailoverToolStripMenuItem.Text = "Stop Test Failover";
            this.stopTestFailoverToolStripMenuItem.Click += new System.EventHandler(this.stopTestFailoverToolStripMenuItem_Click);
            // 
            // removeRecPointsToolStripMenuItem
            // 
            this.removeRecPointsToolStripMenuItem.Name = "removeRecPointsToolStripMenuItem";
            this.removeRecPointsToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.removeRecPointsToolStripMenuItem.Text = "Remove Recovery Points...";
            this.removeRecPointsToolStripMenuItem.Click += new System.EventHandler(this.removeRecPointsToolStripMenuItem_Click);
            // 
            // plannedFailoverToolStripMenuItem
            // 
            this.plannedFailoverToolStripMenuItem.Name = "plannedFailoverToolStripMenuItem";
            this.plannedFailoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.plannedFailoverToolStripMenuItem.Text = "Planned Failover...";
            this.plannedFailoverToolStripMenuItem.Click += new System.EventHandler(this.plannedFailoverToolStripMenuItem_Click);
            // 
            // cancelPlannedFailoverToolStripMenuItem
            // 
            this.cancelPlannedFailoverToolStripMenuItem.Name = "cancelPlannedFailoverToolStripMenuItem";
            this.cancelPlannedFailoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.cancelPlannedFailoverToolStripMenuItem.Text = "Cancel Planned Failover";
            this.cancelPlannedFailoverToolStripMenuItem.Click += new System.EventHandler(this.cancelPlannedFailoverToolStripMenuItem_Click);
            // 
            // cancelFailoverToolStripMenuItem
            // 
            this.cancelFailoverToolStripMenuItem.Name = "cancelFailoverToolStripMenuItem";
            this.cancelFailoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.cancelFailoverToolStripMenuItem.Text = "Cancel Failover";
            this.cancelFailoverToolStripMenuItem.Click += new System.EventHandler(this.cancelFailoverToolStripMenuItem_Click);
            // 
            // resumeReplicationToolStripMenuItem
            // 
            this.resumeReplicationToolStripMenuItem.Name = "resumeReplicationToolStripMenuItem";
            this.resumeReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.resumeReplicationToolStripMenuItem.Text = "Resume Replication";
            this.resumeReplicationToolStripMenuItem.Click += new System.EventHandler(this.resumeReplicationToolStripMenuItem_Click);
            // 
            // resumeExtendedReplicationToolStripMenuItem
            // 
            this.resumeExtendedReplicationToolStripMenuItem.Name = "resumeExtendedReplicationToolStripMenuItem";
            this.resumeExtendedReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.resumeExtendedReplicationToolStripMenuItem.Text = "Resume Extended Replication";
            this.resumeExtendedReplicationToolStripMenuItem.Click += new System.EventHandler(this.resumeExtendedReplicationToolStripMenuItem_Click);
            // 
            // pauseReplicationToolStripMenuItem
            // 
            this.pauseReplicationToolStripMenuItem.Name = "pauseReplicationToolStripMenuItem";
            this.pauseReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.pauseReplicationToolStripMenuItem.Text = "Pause Replication";
            this.pauseReplicationToolStripMenuItem.Click += new System.EventHandler(this.pauseReplicationToolStripMenuItem_Click);
            // 
            // pauseExtendedReplicationToolStripMenuItem
            // 
            this.pauseExtendedReplicationToolStripMenuItem.Name = "pauseExtendedReplicationToolStripMenuItem";
            this.pauseExtendedReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.pauseExtendedReplicationToolStripMenuItem.Text = "Pause Extended Replication";
            this.pauseExtendedReplicationToolStripMenuItem.Click += new System.EventHandler(this.pauseExtendedReplicationToolStripMenuItem_Click);
            // 
            // removeReplicationToolStripMenuItem
            // 
            this.removeReplicationToolStripMenuItem.Name = "removeReplicationToolStripMenuItem";
            this.removeReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.removeReplicationToolStripMenuItem.Text = "Remove Replication";
            this.removeReplicationToolStripMenuItem.Click += new System.EventHandler(this.removeReplicationToolStripMenuItem_Click);
            // 
            // sysPrepToolStripSeparator
            // 
            this.sysPrepToolStripSeparator.Name = "sysPrepToolStripSeparator";
            this.sysPrepToolStripSeparator.Size = new System.Drawing.Size(231, 6);
            // 
            // sysPrepToolStripMenuItem
            // 
            this.sysPrepToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sysPrepOnlyToolStripMenuItem,
            this.makeTemplateToolStripMenuItem});
            this.sysPrepToolStripMenuItem.Name = "sysPrepToolStripMenuItem";
            this.sysPrepToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.sysPrepToolStripMenuItem.Text = "SysPrep and Templates";
            // 
            // sysPrepOnlyToolStripMenuItem
            // 
            this.sysPrepOnlyToolStripMenuItem.Name = "sysPrepOnlyToolStripMenuItem";
            this.sysPrepOnlyToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.sysPrepOnlyToolStripMenuItem.Text = "SysPrep Only";
            this.sysPrepOnlyToolStripMenuItem.Click += new System.EventHandler(this.sysPrepOnlyToolStripMenuItem_Click);
            // 
            // makeTemplateToolStripMenuItem
            // 
            this.makeTemplateToolStripMenuItem.Name = "makeTemplateToolStripMenuItem";
            this.makeTemplateToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            this.makeTemplateToolStripMenuItem.Text = "Convert to Template";
            this.makeTemplateToolStripMenuItem.Click += new System.EventHandler(this.makeTemplateToolStripMenuItem_Click);
            // 
            // moveToolStripSeparator
            // 
            this.moveToolStripSeparator.Name = "moveToolStripSeparator";
            this.moveToolStripSeparator.Size = new System.Drawing.Size(231, 6);
            this.moveToolStripSeparator.Visible = false;
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.exportToolStripMenuItem.Text = "Export";
            this.exportToolStripMenuItem.Visible = false;
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.toolStripMenuItemExport_Click);
            // 
            // cloneToolStripMenuItem
            // 
            this.cloneToolStripMenuItem.Name = "cloneToolStripMenuItem";
            this.cloneToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.cloneToolStripMenuItem.Text = "Clone";
            this.cloneToolStripMenuItem.Click += new System.EventHandler(this.cloneToolStripMenuItem_Click);
            // 
            // enableReplicationToolStripMenuItem
            // 
            this.enableReplicationToolStripMenuItem.Name = "enableReplicationToolStripMenuItem";
            this.enableReplicationToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.enableReplicationToolStripMenuItem.Text = "Enable Replication...";
            this.enableReplicationToolStripMenuItem.Click += new System.EventHandler(this.enableReplicationToolStripMenuItem_Click);
            // 
            // moveWizardToolStripMenuItem
            // 
            this.moveWizardToolStripMenuItem.Name = "moveWizardToolStripMenuItem";
            this.moveWizardToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.moveWizardToolStripMenuItem.Text = "Move Wizard...";
            this.moveWizardToolStripMenuItem.Click += new System.EventHandler(this.moveWizardToolStripMenuItem_Click);
            // 
            // moveVMToolStripMenuItem
            // 
            this.moveVMToolStripMenuItem.Name = "moveVMToolStripMenuItem";
            this.moveVMToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.moveVMToolStripMenuItem.Text = "Move";
            this.moveVMToolStripMenuItem.Click += new System.EventHandler(this.moveVMToolStripMenuItem_Click);
            // 
            // moveVMStorageToolStripMenuItem
            // 
            this.moveVMStorageToolStripMenuItem.Name = "moveVMStorageToolStripMenuItem";
            this.moveVMStorageToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.moveVMStorageToolStripMenuItem.Text = "Move Storage";
            this.moveVMStorageToolStripMenuItem.Click += new System.EventHandler(this.moveVMStorageToolStripMenuItem_Click);
            // 
            // addVMToClusterToolStripMenuItem
            // 
            this.addVMToClusterToolStripMenuItem.Name = "addVMToClusterToolStripMenuItem";
            this.addVMToClusterToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.addVMToClusterToolStripMenuItem.Text = "Add To Cluster";
            this.addVMToClusterToolStripMenuItem.Click += new System.EventHandler(this.addVMToClusterToolStripMenuItem_Click);
            // 
            // removeVMFromClusterToolStripMenuItem
            // 
            this.removeVMFromClusterToolStripMenuItem.Name = "removeVMFromClusterToolStripMenuItem";
            this.removeVMFromClusterToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.removeVMFromClusterToolStripMenuItem.Text = "Remove From Cluster";
            this.removeVMFromClusterToolStripMenuItem.Click += new System.EventHandler(this.removeVMFromClusterToolStripMenuItem_Click);
            // 
            // updateVMToolStripMenuItem
            // 
            this.updateVMToolStripMenuItem.Name = "updateVMToolStripMenuItem";
            this.updateVMToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.updateVMToolStripMenuItem.Text = "Update Virtual Machine";
            this.updateVMToolStripMenuItem.Click += new System.EventHandler(this.updateVMToolStripMenuItem_Click);
            // 
            // setIPAddressToolStripMenuItem
            // 
            this.setIPAddressToolStripMenuItem.Name = "setIPAddressToolStripMenuItem";
            this.setIPAddressToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.setIPAddressToolStripMenuItem.Text = "Set IP address";
            this.setIPAddressToolStripMenuItem.Click += new System.EventHandler(this.setIPAddressToolStripMenuItem_Click);
            // 
            // mountToolStripSeparator
            // 
            this.mountToolStripSeparator.Name = "mountToolStripSeparator";
            this.mountToolStripSeparator.Size = new System.Drawing.Size(231, 6);
            this.mountToolStripSeparator.Visible = false;
            // 
            // mountTransferDiskToolStripMenuItem
            // 
            this.mountTransferDiskToolStripMenuItem.Name = "mountTransferDiskToolStripMenuItem";
            this.mountTransferDiskToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.mountTransferDiskToolStripMenuItem.Text = "Mount transfer disk";
            this.mountTransferDiskToolStripMenuItem.Visible = false;
            this.mountTransferDiskToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonMountTransferDisk_Click);
            // 
            // unMountTransferDiskToolStripMenuItem
            // 
            this.unMountTransferDiskToolStripMenuItem.Name = "unMountTransferDiskToolStripMenuItem";
            this.unMountTransferDiskToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.unMountTransferDiskToolStripMenuItem.Text = "Unmount transfer disk";
            this.unMountTransferDiskToolStripMenuItem.Visible = false;
            this.unMountTransferDiskToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonUnmountTransferDisk_Click);
            // 
            // insertToolStripSeparator
            // 
            this.insertToolStripSeparator.Name = "insertToolStripSeparator";
            this.insertToolStripSeparator.Size = new System.Drawing.Size(231, 6);
            this.insertToolStripSeparator.Visible = false;
            // 
            // insertIntegrationServicesDiskToolStripMenuItem
            // 
            this.insertIntegrationServicesDiskToolStripMenuItem.Name = "insertIntegrationServicesDiskToolStripMenuItem";
            this.insertIntegrationServicesDiskToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            this.insertIntegrationServicesDiskToolStripMenuItem.Text = "Insert Integration Services Disc";
            this.insertIntegrationServicesDiskToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonIntegrationsServices_Click);
            // 
            // DevxHyperVManagerPlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.splitContainer1);
            this.Name = "DevxHyperVManagerPlugin";
            this.Size = new System.Drawing.Size(808, 516);
            this.Resize += new System.EventHandler(this.HyperVManagerPlugin_Resize);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControlVmList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewVmList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEditVmIcon)).EndInit();
            this.toolStripVM.ResumeLayout(false);
            this.toolStripVM.PerformLayout();
            this.panelSnapshot.ResumeLayout(false);
            this.panelSnapshot.PerformLayout();
            this.multipleSelectPanelSnapshot.ResumeLayout(false);
            this.contextMenuStripSnapshot.ResumeLayout(false);
            this.toolStripSnap.ResumeLayout(false);
            this.toolStripSnap.PerformLayout();
            this.panelInfo.ResumeLayout(false);
            this.panelInfo.PerformLayout();
            this.panelVmInfo.ResumeLayout(false);
            this.tabControlInfo.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.panelGeneralInformation.ResumeLayout(false);
            this.panelGeneralInformation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.vmImage)).EndInit();
            this.tabPageReplication.ResumeLayout(false);
            this.panelReplicationInfo.ResumeLayout(false);
            this.panelReplicationInfo.PerformLayout();
            this.panelReplicationLoading.ResumeLayout(false);
            this.panelReplicationLoading.PerformLayout();
            this.multipleSelectPanelInfo.ResumeLayout(false);
            this.toolStripInfo.ResumeLayout(false);
            this.toolStripInfo.PerformLayout();
            this.contextMenuStripVM.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
