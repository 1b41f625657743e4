using LorreTro.Manager.Plugins;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class HyperVManagerPlugin : EmptyPlugin
    {
        /// <summary>
        /// Builds the VM grid, checkpoint tree, detail tabs, toolbars and context menus; most
        /// action items start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            splitContainer1 = new System.Windows.Forms.SplitContainer();
            gridControlVmList = new DevExpress.XtraGrid.GridControl();
            gridViewVmList = new DevExpress.XtraGrid.Views.Grid.GridView();
            gridColumnIcon = new DevExpress.XtraGrid.Columns.GridColumn();
            repositoryItemPictureEditVmIcon = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
            gridColumnName = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnVmId = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnState = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnProcessorsCount = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnCPUUsage = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnMemory = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnMemoryDemand = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnMemoryStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnUptime = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnReplicationHealth = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnHost = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnGuestOS = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnNotes = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnHeartbeatStatus = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnFQDN = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnIpV4Address = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnIpV6Address = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnRDPAddressIPv4 = new DevExpress.XtraGrid.Columns.GridColumn();
            gridColumnRDPAddressIPv6 = new DevExpress.XtraGrid.Columns.GridColumn();
            toolStripVM = new System.Windows.Forms.ToolStrip();
            toolStripLabelVirtualMachines = new System.Windows.Forms.ToolStripLabel();
            toolStripDropDownButtonConnect = new System.Windows.Forms.ToolStripDropDownButton();
            toolStripMenuItemConnectViaConsole = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItemConnectViaRdp = new System.Windows.Forms.ToolStripMenuItem();
            toolStripButtonEditVM = new System.Windows.Forms.ToolStripButton();
            toolStripButtonStart = new System.Windows.Forms.ToolStripButton();
            toolStripButtonTurnOff = new System.Windows.Forms.ToolStripButton();
            toolStripButtonShutdown = new System.Windows.Forms.ToolStripButton();
            toolStripButtonSave = new System.Windows.Forms.ToolStripButton();
            toolStripButtonPause = new System.Windows.Forms.ToolStripButton();
            toolStripButtonResume = new System.Windows.Forms.ToolStripButton();
            toolStripButtonReset = new System.Windows.Forms.ToolStripButton();
            toolStripButtonSnapshot = new System.Windows.Forms.ToolStripButton();
            toolStripButtonRevert = new System.Windows.Forms.ToolStripButton();
            toolStripButtonRenameVM = new System.Windows.Forms.ToolStripButton();
            toolStripButtonDeleteVM = new System.Windows.Forms.ToolStripButton();
            toolStripButtonDeleteSavedState = new System.Windows.Forms.ToolStripButton();
            toolStripButtonMove = new System.Windows.Forms.ToolStripButton();
            toolStripButtonMoveStorage = new System.Windows.Forms.ToolStripButton();
            toolStripButtonExport = new System.Windows.Forms.ToolStripButton();
            toolStripButtonClone = new System.Windows.Forms.ToolStripButton();
            toolStripButtonMoveWizard = new System.Windows.Forms.ToolStripButton();
            panelSnapshot = new System.Windows.Forms.Panel();
            multipleSelectPanelSnapshot = new System.Windows.Forms.Panel();
            treeSnapshots = new System.Windows.Forms.TreeView();
            contextMenuStripSnapshot = new System.Windows.Forms.ContextMenuStrip(components);
            applyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            renameSnapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            deleteSnapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            deleteWithSubreeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSnap = new System.Windows.Forms.ToolStrip();
            sliderSnapshotsToolStripButton = new System.Windows.Forms.ToolStripButton();
            toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            toolStripButtonApply = new System.Windows.Forms.ToolStripButton();
            toolStripButtonRenameSnap = new System.Windows.Forms.ToolStripButton();
            toolStripButtonDeleteSnap = new System.Windows.Forms.ToolStripButton();
            toolStripButtonDeleteSnapTree = new System.Windows.Forms.ToolStripButton();
            panelInfo = new System.Windows.Forms.Panel();
            panelVmInfo = new System.Windows.Forms.Panel();
            tabControlInfo = new System.Windows.Forms.TabControl();
            tabPageGeneral = new System.Windows.Forms.TabPage();
            panelGeneralInformation = new System.Windows.Forms.TableLayoutPanel();
            labelClustered = new System.Windows.Forms.Label();
            labelMem = new System.Windows.Forms.Label();
            vmImage = new System.Windows.Forms.PictureBox();
            labelHeartbeat = new System.Windows.Forms.Label();
            labelVmId = new System.Windows.Forms.Label();
            labelVhdPath = new System.Windows.Forms.Label();
            labelClusteredR = new System.Windows.Forms.Label();
            labelMemR = new System.Windows.Forms.Label();
            labelHeartBeatR = new System.Windows.Forms.Label();
            labelVhdPathR = new System.Windows.Forms.Label();
            labelVmIdR = new System.Windows.Forms.Label();
            labelNotes = new System.Windows.Forms.Label();
            labelNotesR = new System.Windows.Forms.Label();
            labelGenerationR = new System.Windows.Forms.Label();
            labelCreatedR = new System.Windows.Forms.Label();
            labelCreated = new System.Windows.Forms.Label();
            labelGeneration = new System.Windows.Forms.Label();
            labelIntregrationServicesVersionR = new System.Windows.Forms.Label();
            labelIntregrationServicesVersion = new System.Windows.Forms.Label();
            labelOSVersionR = new System.Windows.Forms.Label();
            labelOSVersion = new System.Windows.Forms.Label();
            labelVersionR = new System.Windows.Forms.Label();
            labelVersion = new System.Windows.Forms.Label();
            tabPageReplication = new System.Windows.Forms.TabPage();
            panelReplicationInfo = new System.Windows.Forms.TableLayoutPanel();
            labelExtendedLastSynchronized = new System.Windows.Forms.Label();
            labelExtendedReplicaServer = new System.Windows.Forms.Label();
            labelLastSynchronized = new System.Windows.Forms.Label();
            labelReplicaServer = new System.Windows.Forms.Label();
            labelExtendedReplicationHealth = new System.Windows.Forms.Label();
            labelPrimaryServer = new System.Windows.Forms.Label();
            labelExtendedReplicationState = new System.Windows.Forms.Label();
            labelExtendedReplicationStateR = new System.Windows.Forms.Label();
            labelExtendedReplicationHealthR = new System.Windows.Forms.Label();
            labelReplicationHealth = new System.Windows.Forms.Label();
            labelReplicationStateR = new System.Windows.Forms.Label();
            labelReplicationState = new System.Windows.Forms.Label();
            labelReplicationModeR = new System.Windows.Forms.Label();
            labelReplicationMode = new System.Windows.Forms.Label();
            labelPrimaryServerR = new System.Windows.Forms.Label();
            labelReplicaServerR = new System.Windows.Forms.Label();
            labelLastSynchronizedR = new System.Windows.Forms.Label();
            labelExtendedReplicaServerR = new System.Windows.Forms.Label();
            labelExtendedLastSynchronizedR = new System.Windows.Forms.Label();
            labelReplicationHealthR = new System.Windows.Forms.Label();
            panelReplicationLoading = new System.Windows.Forms.Panel();
            labelLoadingReplicationInfo = new System.Windows.Forms.Label();
            multipleSelectPanelInfo = new System.Windows.Forms.Panel();
            toolStripInfo = new System.Windows.Forms.ToolStrip();
            toolStripLabelVM = new System.Windows.Forms.ToolStripLabel();
            toolStripButtonMountTransferDisk = new System.Windows.Forms.ToolStripButton();
            toolStripButtonUnmountTransferDisk = new System.Windows.Forms.ToolStripButton();
            toolStripButtonIntegrationsServices = new System.Windows.Forms.ToolStripButton();
            contextMenuStripVM = new System.Windows.Forms.ContextMenuStrip(components);
            connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            connectViaConsoleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            connectViaRDPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            turnOffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            shutdownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            pauseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            resumeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            resetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            snapshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            revertToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            renameVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            editVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            deleteVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            deleteSavedStateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            replicationToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            replicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            startInitialReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            startInitialExtendedReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            viewReplicationHealthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            extendReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            reverseReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            failoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            testFailoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            stopTestFailoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            removeRecPointsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            plannedFailoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cancelPlannedFailoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cancelFailoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            resumeReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            resumeExtendedReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            pauseReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            pauseExtendedReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            removeReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            sysPrepToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            sysPrepToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            sysPrepOnlyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            makeTemplateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            moveToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cloneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            enableReplicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            moveWizardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            moveVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            moveVMStorageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            addVMToClusterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            removeVMFromClusterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            updateVMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            setIPAddressToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            mountToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            mountTransferDiskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            unMountTransferDiskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            insertToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            insertIntegrationServicesDiskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolTipVhdPath = new System.Windows.Forms.ToolTip(components);
            toolTipNotes = new System.Windows.Forms.ToolTip(components);
            System.Windows.Forms.Label multipleSelectLabelSnapshot = new System.Windows.Forms.Label();
            System.Windows.Forms.Label multipleSelectLabelInfo = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridControlVmList).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewVmList).BeginInit();
            ((System.ComponentModel.ISupportInitialize)repositoryItemPictureEditVmIcon).BeginInit();
            toolStripVM.SuspendLayout();
            panelSnapshot.SuspendLayout();
            multipleSelectPanelSnapshot.SuspendLayout();
            contextMenuStripSnapshot.SuspendLayout();
            toolStripSnap.SuspendLayout();
            panelInfo.SuspendLayout();
            panelVmInfo.SuspendLayout();
            tabControlInfo.SuspendLayout();
            tabPageGeneral.SuspendLayout();
            panelGeneralInformation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)vmImage).BeginInit();
            tabPageReplication.SuspendLayout();
            panelReplicationInfo.SuspendLayout();
            panelReplicationLoading.SuspendLayout();
            multipleSelectPanelInfo.SuspendLayout();
            toolStripInfo.SuspendLayout();
            contextMenuStripVM.SuspendLayout();
            SuspendLayout();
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
            splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainer1.Location = new System.Drawing.Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            splitContainer1.Panel1.Controls.Add(gridControlVmList);
            splitContainer1.Panel1.Controls.Add(toolStripVM);
            splitContainer1.Panel1MinSize = 204;
            splitContainer1.Panel2.Controls.Add(panelSnapshot);
            splitContainer1.Panel2.Controls.Add(panelInfo);
            splitContainer1.Panel2MinSize = 0;
            splitContainer1.Size = new System.Drawing.Size(808, 516);
            splitContainer1.SplitterDistance = 204;
            splitContainer1.TabIndex = 3;
            splitContainer1.SplitterMoving += new System.Windows.Forms.SplitterCancelEventHandler(splitContainer1_SplitterMoving);
            splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(splitContainer1_SplitterMoved);
            // 
            // gridControlVmList
            // 
            gridControlVmList.Dock = System.Windows.Forms.DockStyle.Fill;
            gridControlVmList.Location = new System.Drawing.Point(0, 25);
            gridControlVmList.MainView = gridViewVmList;
            gridControlVmList.Name = "gridControlVmList";
            gridControlVmList.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] { repositoryItemPictureEditVmIcon });
            gridControlVmList.Size = new System.Drawing.Size(808, 179);
            gridControlVmList.TabIndex = 3;
            gridControlVmList.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewVmList });
            // 
            // gridViewVmList
            // 
            gridViewVmList.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[]
            {
                gridColumnIcon,
                gridColumnName,
                gridColumnVmId,
                gridColumnState,
                gridColumnProcessorsCount,
                gridColumnCPUUsage,
                gridColumnMemory,
                gridColumnMemoryDemand,
                gridColumnMemoryStatus,
                gridColumnUptime,
                gridColumnStatus,
                gridColumnReplicationHealth,
                gridColumnHost,
                gridColumnGuestOS,
                gridColumnNotes,
                gridColumnHeartbeatStatus,
                gridColumnFQDN,
                gridColumnIpV4Address,
                gridColumnIpV6Address,
                gridColumnRDPAddressIPv4,
                gridColumnRDPAddressIPv6
            });
            gridViewVmList.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFullFocus;
            gridViewVmList.GridControl = gridControlVmList;
            gridViewVmList.Name = "gridViewVmList";
            gridViewVmList.OptionsBehavior.AutoExpandAllGroups = true;
            gridViewVmList.OptionsBehavior.Editable = false;
            gridViewVmList.OptionsBehavior.ReadOnly = true;
            gridViewVmList.OptionsFind.AlwaysVisible = true;
            gridViewVmList.OptionsFind.FindFilterColumns = "VmName";
            gridViewVmList.OptionsSelection.MultiSelect = true;
            gridViewVmList.OptionsView.ShowGroupPanel = false;
            gridViewVmList.OptionsView.ShowIndicator = false;
            gridViewVmList.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(gridViewVmList_FocusedRowChanged);
            gridViewVmList.CustomUnboundColumnData += new DevExpress.XtraGrid.Views.Base.CustomColumnDataEventHandler(gridViewVmList_CustomUnboundColumnData);
            gridViewVmList.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(gridViewVmList_CustomColumnDisplayText);
            gridViewVmList.KeyDown += new System.Windows.Forms.KeyEventHandler(gridViewVmList_KeyDown);
            gridViewVmList.MouseDown += new System.Windows.Forms.MouseEventHandler(gridViewVmList_MouseDown);
            gridViewVmList.DoubleClick += new System.EventHandler(gridViewVmList_DoubleClick);
            // 
            // gridColumnIcon
            // 
            gridColumnIcon.ColumnEdit = repositoryItemPictureEditVmIcon;
            gridColumnIcon.FieldName = "VmImage";
            gridColumnIcon.ImageAlignment = System.Drawing.StringAlignment.Center;
            gridColumnIcon.ImageIndex = 0;
            gridColumnIcon.Name = "gridColumnIcon";
            gridColumnIcon.OptionsColumn.AllowEdit = false;
            gridColumnIcon.OptionsColumn.AllowFocus = false;
            gridColumnIcon.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            gridColumnIcon.OptionsColumn.AllowIncrementalSearch = false;
            gridColumnIcon.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            gridColumnIcon.OptionsColumn.AllowMove = false;
            gridColumnIcon.OptionsColumn.AllowSize = false;
            gridColumnIcon.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            gridColumnIcon.OptionsColumn.FixedWidth = true;
            gridColumnIcon.OptionsColumn.ReadOnly = true;
            gridColumnIcon.OptionsColumn.ShowCaption = false;
            gridColumnIcon.OptionsColumn.ShowInCustomizationForm = false;
            gridColumnIcon.OptionsColumn.ShowInExpressionEditor = false;
            gridColumnIcon.OptionsColumn.TabStop = false;
            gridColumnIcon.OptionsFilter.AllowFilter = false;
            gridColumnIcon.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            gridColumnIcon.Visible = true;
            gridColumnIcon.VisibleIndex = 0;
            gridColumnIcon.Width = 32;
            // 
            // repositoryItemPictureEditVmIcon
            // 
            repositoryItemPictureEditVmIcon.Name = "repositoryItemPictureEditVmIcon";
            // 
            // gridColumnName
            // 
            gridColumnName.Caption = "Name";
            gridColumnName.FieldName = "VmName";
            gridColumnName.Name = "gridColumnName";
            gridColumnName.OptionsColumn.AllowEdit = false;
            gridColumnName.OptionsColumn.AllowShowHide = false;
            gridColumnName.Visible = true;
            gridColumnName.VisibleIndex = 1;
            // 
            // gridColumnVmId
            // 
            gridColumnVmId.Caption = "VM Id";
            gridColumnVmId.DisplayFormat.FormatString = "B";
            gridColumnVmId.FieldName = "VmId";
            gridColumnVmId.Name = "gridColumnVmId";
            gridColumnVmId.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnState
            // 
            gridColumnState.Caption = "State";
            gridColumnState.FieldName = "StateText";
            gridColumnState.Name = "gridColumnState";
            gridColumnState.OptionsColumn.AllowEdit = false;
            gridColumnState.Visible = true;
            gridColumnState.VisibleIndex = 2;
            // 
            // gridColumnProcessorsCount
            // 
            gridColumnProcessorsCount.Caption = "vCPU";
            gridColumnProcessorsCount.FieldName = "Summary.NumberOfProcessors";
            gridColumnProcessorsCount.Name = "gridColumnProcessorsCount";
            gridColumnProcessorsCount.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnCPUUsage
            // 
            gridColumnCPUUsage.Caption = "CPU Usage";
            gridColumnCPUUsage.DisplayFormat.FormatString = "0\\%";
            gridColumnCPUUsage.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            gridColumnCPUUsage.FieldName = "Summary.ProcessorLoad";
            gridColumnCPUUsage.Name = "gridColumnCPUUsage";
            gridColumnCPUUsage.OptionsColumn.AllowEdit = false;
            gridColumnCPUUsage.Visible = true;
            gridColumnCPUUsage.VisibleIndex = 3;
            // 
            // gridColumnMemory
            // 
            gridColumnMemory.AppearanceCell.Options.UseTextOptions = true;
            gridColumnMemory.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            gridColumnMemory.Caption = "Assigned Memory";
            gridColumnMemory.FieldName = "Summary.MemoryUsageText";
            gridColumnMemory.FieldNameSortGroup = "Summary.MemoryUsage";
            gridColumnMemory.Name = "gridColumnMemory";
            gridColumnMemory.OptionsColumn.AllowEdit = false;
            gridColumnMemory.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
            gridColumnMemory.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
            gridColumnMemory.Visible = true;
            gridColumnMemory.VisibleIndex = 4;
            // 
            // gridColumnMemoryDemand
            // 
            gridColumnMemoryDemand.AppearanceCell.Options.UseTextOptions = true;
            gridColumnMemoryDemand.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            gridColumnMemoryDemand.Caption = "Memory Demand";
            gridColumnMemoryDemand.FieldName = "Summary.MemoryDemandText";
            gridColumnMemoryDemand.FieldNameSortGroup = "Summary.MemoryDemand";
            gridColumnMemoryDemand.Name = "gridColumnMemoryDemand";
            gridColumnMemoryDemand.OptionsColumn.AllowEdit = false;
            gridColumnMemoryDemand.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.True;
            gridColumnMemoryDemand.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            gridColumnMemoryDemand.Visible = true;
            gridColumnMemoryDemand.VisibleIndex = 5;
            // 
            // gridColumnMemoryStatus
            // 
            gridColumnMemoryStatus.AppearanceCell.Options.UseTextOptions = true;
            gridColumnMemoryStatus.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            gridColumnMemoryStatus.Caption = "Memory Status";
            gridColumnMemoryStatus.FieldName = "Summary.MemoryStatusText";
            gridColumnMemoryStatus.Name = "gridColumnMemoryStatus";
            gridColumnMemoryStatus.OptionsColumn.AllowEdit = false;
            gridColumnMemoryStatus.Visible = true;
            gridColumnMemoryStatus.VisibleIndex = 6;
            // 
            // gridColumnUptime
            // 
            gridColumnUptime.Caption = "Uptime";
            gridColumnUptime.FieldName = "Summary.UpTimeText";
            gridColumnUptime.FieldNameSortGroup = "Summary.UpTime";
            gridColumnUptime.Name = "gridColumnUptime";
            gridColumnUptime.OptionsColumn.AllowEdit = false;
            gridColumnUptime.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
            gridColumnUptime.Visible = true;
            gridColumnUptime.VisibleIndex = 7;
            // 
            // gridColumnStatus
            // 
            gridColumnStatus.Caption = "Status";
            gridColumnStatus.FieldName = "StatusText";
            gridColumnStatus.Name = "gridColumnStatus";
            gridColumnStatus.OptionsColumn.AllowEdit = false;
            gridColumnStatus.Visible = true;
            gridColumnStatus.VisibleIndex = 8;
            // 
            // gridColumnReplicationHealth
            // 
            gridColumnReplicationHealth.Caption = "Replication Health";
            gridColumnReplicationHealth.FieldName = "ReplicationHealth";
            gridColumnReplicationHealth.Name = "gridColumnReplicationHealth";
            gridColumnReplicationHealth.OptionsColumn.AllowEdit = false;
            gridColumnReplicationHealth.Visible = true;
            gridColumnReplicationHealth.VisibleIndex = 9;
            // 
            // gridColumnHost
            // 
            gridColumnHost.Caption = "Host";
            gridColumnHost.FieldName = "Host";
            gridColumnHost.Name = "gridColumnHost";
            gridColumnHost.OptionsColumn.AllowEdit = false;
            gridColumnHost.Visible = true;
            gridColumnHost.VisibleIndex = 10;
            // 
            // gridColumnGuestOS
            // 
            gridColumnGuestOS.Caption = "Guest Operating System";
            gridColumnGuestOS.FieldName = "Summary.GuestOperatingSystem";
            gridColumnGuestOS.Name = "gridColumnGuestOS";
            gridColumnGuestOS.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnNotes
            // 
            gridColumnNotes.Caption = "Notes";
            gridColumnNotes.FieldName = "Summary.Notes";
            gridColumnNotes.Name = "gridColumnNotes";
            gridColumnNotes.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnHeartbeatStatus
            // 
            gridColumnHeartbeatStatus.Caption = "Heartbeat Status";
            gridColumnHeartbeatStatus.FieldName = "Summary.HeartbeatStatusText";
            gridColumnHeartbeatStatus.Name = "gridColumnHeartbeatStatus";
            gridColumnHeartbeatStatus.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnFQDN
            // 
            gridColumnFQDN.Caption = "Fully Qualified Domain Name";
            gridColumnFQDN.FieldName = "KvpGuestIntrinsicItems.FullyQualifiedDomainName";
            gridColumnFQDN.Name = "gridColumnFQDN";
            gridColumnFQDN.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnIpV4Address
            // 
            gridColumnIpV4Address.Caption = "IP address";
            gridColumnIpV4Address.FieldName = "KvpGuestIntrinsicItems.NetworkAddressIPv4";
            gridColumnIpV4Address.Name = "gridColumnIpV4Address";
            gridColumnIpV4Address.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnIpV6Address
            // 
            gridColumnIpV6Address.Caption = "IPv6 address";
            gridColumnIpV6Address.FieldName = "KvpGuestIntrinsicItems.NetworkAddressIPv6";
            gridColumnIpV6Address.Name = "gridColumnIpV6Address";
            gridColumnIpV6Address.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnRDPAddressIPv4
            // 
            gridColumnRDPAddressIPv4.Caption = "RDP IP address";
            gridColumnRDPAddressIPv4.FieldName = "KvpGuestIntrinsicItems.RDPAddressIPv4";
            gridColumnRDPAddressIPv4.Name = "gridColumnRDPAddressIPv4";
            gridColumnRDPAddressIPv4.OptionsColumn.AllowEdit = false;
            // 
            // gridColumnRDPAddressIPv6
            // 
            gridColumnRDPAddressIPv6.Caption = "RDP IPv6 address";
            gridColumnRDPAddressIPv6.FieldName = "KvpGuestIntrinsicItems.RDPAddressIPv6";
            gridColumnRDPAddressIPv6.Name = "gridColumnRDPAddressIPv6";
            gridColumnRDPAddressIPv6.OptionsColumn.AllowEdit = false;
            // 
            // toolStripVM
            // 
            toolStripVM.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            toolStripVM.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                toolStripLabelVirtualMachines,
                toolStripDropDownButtonConnect,
                toolStripButtonEditVM,
                toolStripButtonStart,
                toolStripButtonTurnOff,
                toolStripButtonShutdown,
                toolStripButtonSave,
                toolStripButtonPause,
                toolStripButtonResume,
                toolStripButtonReset,
                toolStripButtonSnapshot,
                toolStripButtonRevert,
                toolStripButtonRenameVM,
                toolStripButtonDeleteVM,
                toolStripButtonDeleteSavedState,
                toolStripButtonMove,
                toolStripButtonMoveStorage,
                toolStripButtonExport,
                toolStripButtonClone,
                toolStripButtonMoveWizard
            });
            toolStripVM.Location = new System.Drawing.Point(0, 0);
            toolStripVM.Name = "toolStripVM";
            toolStripVM.Size = new System.Drawing.Size(808, 25);
            toolStripVM.TabIndex = 1;
            toolStripVM.TabStop = true;
            toolStripVM.Text = "toolStripVM";
            // 
            // toolStripLabelVirtualMachines
            // 
            toolStripLabelVirtualMachines.Name = "toolStripLabelVirtualMachines";
            toolStripLabelVirtualMachines.Size = new System.Drawing.Size(95, 22);
            toolStripLabelVirtualMachines.Text = "Virtual Machines";
            // 
            // toolStripDropDownButtonConnect
            // 
            toolStripDropDownButtonConnect.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { toolStripMenuItemConnectViaConsole, toolStripMenuItemConnectViaRdp });
            toolStripDropDownButtonConnect.Name = "toolStripDropDownButtonConnect";
            toolStripDropDownButtonConnect.Size = new System.Drawing.Size(65, 22);
            toolStripDropDownButtonConnect.Text = "Connect";
            toolStripDropDownButtonConnect.Visible = false;
            // 
            // toolStripMenuItemConnectViaConsole
            // 
            toolStripMenuItemConnectViaConsole.Name = "toolStripMenuItemConnectViaConsole";
            toolStripMenuItemConnectViaConsole.Size = new System.Drawing.Size(183, 22);
            toolStripMenuItemConnectViaConsole.Text = "Connect via Console";
            toolStripMenuItemConnectViaConsole.Click += new System.EventHandler(toolStripButtonConnect_Click);
            // 
            // toolStripMenuItemConnectViaRdp
            // 
            toolStripMenuItemConnectViaRdp.Name = "toolStripMenuItemConnectViaRdp";
            toolStripMenuItemConnectViaRdp.Size = new System.Drawing.Size(183, 22);
            toolStripMenuItemConnectViaRdp.Text = "Connect via RDP";
            toolStripMenuItemConnectViaRdp.Click += new System.EventHandler(toolStripMenuItemConnectViaRdp_Click);
            // 
            // toolStripButtonEditVM
            // 
            toolStripButtonEditVM.Name = "toolStripButtonEditVM";
            toolStripButtonEditVM.Size = new System.Drawing.Size(53, 22);
            toolStripButtonEditVM.Text = "Settings";
            toolStripButtonEditVM.ToolTipText = "Virtual Machine Settings";
            toolStripButtonEditVM.Visible = false;
            toolStripButtonEditVM.Click += new System.EventHandler(toolStripButtonEditVM_Click);
            // 
            // toolStripButtonStart
            // 
            toolStripButtonStart.Name = "toolStripButtonStart";
            toolStripButtonStart.Size = new System.Drawing.Size(35, 22);
            toolStripButtonStart.Text = "Start";
            toolStripButtonStart.Visible = false;
            toolStripButtonStart.Click += new System.EventHandler(toolStripButtonStart_Click);
            // 
            // toolStripButtonTurnOff
            // 
            toolStripButtonTurnOff.Name = "toolStripButtonTurnOff";
            toolStripButtonTurnOff.Size = new System.Drawing.Size(56, 22);
            toolStripButtonTurnOff.Text = "Turn Off";
            toolStripButtonTurnOff.Visible = false;
            toolStripButtonTurnOff.Click += new System.EventHandler(toolStripButtonTurnOff_Click);
            // 
            // toolStripButtonShutdown
            // 
            toolStripButtonShutdown.Name = "toolStripButtonShutdown";
            toolStripButtonShutdown.Size = new System.Drawing.Size(65, 22);
            toolStripButtonShutdown.Text = "Shutdown";
            toolStripButtonShutdown.Visible = false;
            toolStripButtonShutdown.Click += new System.EventHandler(toolStripButtonShutdown_Click);
            // 
            // toolStripButtonSave
            // 
            toolStripButtonSave.Name = "toolStripButtonSave";
            toolStripButtonSave.Size = new System.Drawing.Size(35, 22);
            toolStripButtonSave.Text = "Save";
            toolStripButtonSave.Visible = false;
            toolStripButtonSave.Click += new System.EventHandler(toolStripButtonSave_Click);
            // 
            // toolStripButtonPause
            // 
            toolStripButtonPause.Name = "toolStripButtonPause";
            toolStripButtonPause.Size = new System.Drawing.Size(42, 22);
            toolStripButtonPause.Text = "Pause";
            toolStripButtonPause.Visible = false;
            toolStripButtonPause.Click += new System.EventHandler(toolStripButtonPause_Click);
            // 
            // toolStripButtonResume
            // 
            toolStripButtonResume.Name = "toolStripButtonResume";
            toolStripButtonResume.Size = new System.Drawing.Size(53, 22);
            toolStripButtonResume.Text = "Resume";
            toolStripButtonResume.Visible = false;
            toolStripButtonResume.Click += new System.EventHandler(toolStripButtonResume_Click);
            // 
            // toolStripButtonReset
            // 
            toolStripButtonReset.Name = "toolStripButtonReset";
            toolStripButtonReset.Size = new System.Drawing.Size(39, 22);
            toolStripButtonReset.Text = "Reset";
            toolStripButtonReset.Visible = false;
            toolStripButtonReset.Click += new System.EventHandler(toolStripButtonReset_Click);
            // 
            // toolStripButtonSnapshot
            // 
            toolStripButtonSnapshot.Name = "toolStripButtonSnapshot";
            toolStripButtonSnapshot.Size = new System.Drawing.Size(72, 22);
            toolStripButtonSnapshot.Text = "Checkpoint";
            toolStripButtonSnapshot.Visible = false;
            toolStripButtonSnapshot.Click += new System.EventHandler(toolStripButtonSnapshot_Click);
            // 
            // toolStripButtonRevert
            // 
            toolStripButtonRevert.Name = "toolStripButtonRevert";
            toolStripButtonRevert.Size = new System.Drawing.Size(44, 22);
            toolStripButtonRevert.Text = "Revert";
            toolStripButtonRevert.Visible = false;
            toolStripButtonRevert.Click += new System.EventHandler(toolStripButtonRevert_Click);
            // 
            // toolStripButtonRenameVM
            // 
            toolStripButtonRenameVM.Name = "toolStripButtonRenameVM";
            toolStripButtonRenameVM.Size = new System.Drawing.Size(54, 22);
            toolStripButtonRenameVM.Text = "Rename";
            toolStripButtonRenameVM.Visible = false;
            toolStripButtonRenameVM.Click += new System.EventHandler(toolStripButtonRenameVM_Click);
            // 
            // toolStripButtonDeleteVM
            // 
            toolStripButtonDeleteVM.Name = "toolStripButtonDeleteVM";
            toolStripButtonDeleteVM.Size = new System.Drawing.Size(44, 22);
            toolStripButtonDeleteVM.Text = "Delete";
            toolStripButtonDeleteVM.Visible = false;
            toolStripButtonDeleteVM.Click += new System.EventHandler(toolStripButtonDeleteVM_Click);
            // 
            // toolStripButtonDeleteSavedState
            // 
            toolStripButtonDeleteSavedState.Name = "toolStripButtonDeleteSavedState";
            toolStripButtonDeleteSavedState.Size = new System.Drawing.Size(107, 22);
            toolStripButtonDeleteSavedState.Text = "Delete Saved State";
            toolStripButtonDeleteSavedState.Visible = false;
            toolStripButtonDeleteSavedState.Click += new System.EventHandler(toolStripButtonDeleteSavedState_Click);
            // 
            // toolStripButtonMove
            // 
            toolStripButtonMove.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonMove.Name = "toolStripButtonMove";
            toolStripButtonMove.Size = new System.Drawing.Size(41, 22);
            toolStripButtonMove.Text = "Move";
            toolStripButtonMove.Visible = false;
            toolStripButtonMove.Click += new System.EventHandler(toolStripButtonMove_Click);
            // 
            // toolStripButtonMoveStorage
            // 
            toolStripButtonMoveStorage.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonMoveStorage.Name = "toolStripButtonMoveStorage";
            toolStripButtonMoveStorage.Size = new System.Drawing.Size(84, 22);
            toolStripButtonMoveStorage.Text = "Move Storage";
            toolStripButtonMoveStorage.Visible = false;
            toolStripButtonMoveStorage.Click += new System.EventHandler(toolStripButtonMoveStorage_Click);
            // 
            // toolStripButtonExport
            // 
            toolStripButtonExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonExport.Name = "toolStripButtonExport";
            toolStripButtonExport.Size = new System.Drawing.Size(44, 22);
            toolStripButtonExport.Text = "Export";
            toolStripButtonExport.Visible = false;
            toolStripButtonExport.Click += new System.EventHandler(toolStripButtonExport_Click);
            // 
            // toolStripButtonClone
            // 
            toolStripButtonClone.Name = "toolStripButtonClone";
            toolStripButtonClone.Size = new System.Drawing.Size(42, 22);
            toolStripButtonClone.Text = "Clone";
            toolStripButtonClone.Visible = false;
            toolStripButtonClone.Click += new System.EventHandler(toolStripButtonClone_Click);
            // 
            // toolStripButtonMoveWizard
            // 
            toolStripButtonMoveWizard.Name = "toolStripButtonMoveWizard";
            toolStripButtonMoveWizard.Size = new System.Drawing.Size(80, 22);
            toolStripButtonMoveWizard.Text = "Move Wizard";
            toolStripButtonMoveWizard.Visible = false;
            toolStripButtonMoveWizard.Click += new System.EventHandler(toolStripButtonMoveWizard_Click);
            // 
            // panelSnapshot
            // 
            panelSnapshot.Controls.Add(multipleSelectPanelSnapshot);
            panelSnapshot.Controls.Add(treeSnapshots);
            panelSnapshot.Controls.Add(toolStripSnap);
            panelSnapshot.Dock = System.Windows.Forms.DockStyle.Fill;
            panelSnapshot.Location = new System.Drawing.Point(0, 0);
            panelSnapshot.Name = "panelSnapshot";
            panelSnapshot.Size = new System.Drawing.Size(808, 118);
            panelSnapshot.TabIndex = 0;
            // 
            // multipleSelectPanelSnapshot
            // 
            multipleSelectPanelSnapshot.Controls.Add(multipleSelectLabelSnapshot);
            multipleSelectPanelSnapshot.Dock = System.Windows.Forms.DockStyle.Fill;
            multipleSelectPanelSnapshot.Location = new System.Drawing.Point(0, 25);
            multipleSelectPanelSnapshot.Name = "multipleSelectPanelSnapshot";
            multipleSelectPanelSnapshot.Size = new System.Drawing.Size(808, 93);
            multipleSelectPanelSnapshot.TabIndex = 5;
            multipleSelectPanelSnapshot.Visible = false;
            // 
            // treeSnapshots
            // 
            treeSnapshots.BackColor = System.Drawing.SystemColors.Window;
            treeSnapshots.ContextMenuStrip = contextMenuStripSnapshot;
            treeSnapshots.Dock = System.Windows.Forms.DockStyle.Fill;
            treeSnapshots.HideSelection = false;
            treeSnapshots.Location = new System.Drawing.Point(0, 25);
            treeSnapshots.Name = "treeSnapshots";
            treeSnapshots.ShowNodeToolTips = true;
            treeSnapshots.Size = new System.Drawing.Size(808, 93);
            treeSnapshots.TabIndex = 4;
            treeSnapshots.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(treeSnapshots_AfterSelect);
            // 
            // contextMenuStripSnapshot
            // 
            contextMenuStripSnapshot.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                applyToolStripMenuItem,
                renameSnapToolStripMenuItem,
                deleteSnapToolStripMenuItem,
                deleteWithSubreeToolStripMenuItem
            });
            contextMenuStripSnapshot.Name = "contextMenuStripSnapshot";
            contextMenuStripSnapshot.Size = new System.Drawing.Size(176, 92);
            // 
            // applyToolStripMenuItem
            // 
            applyToolStripMenuItem.Name = "applyToolStripMenuItem";
            applyToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            applyToolStripMenuItem.Text = "Apply";
            applyToolStripMenuItem.Visible = false;
            applyToolStripMenuItem.Click += new System.EventHandler(toolStripButtonApply_Click);
            // 
            // renameSnapToolStripMenuItem
            // 
            renameSnapToolStripMenuItem.Name = "renameSnapToolStripMenuItem";
            renameSnapToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            renameSnapToolStripMenuItem.Text = "Edit";
            renameSnapToolStripMenuItem.Visible = false;
            renameSnapToolStripMenuItem.Click += new System.EventHandler(toolStripButtonRenameSnap_Click);
            // 
            // deleteSnapToolStripMenuItem
            // 
            deleteSnapToolStripMenuItem.Name = "deleteSnapToolStripMenuItem";
            deleteSnapToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            deleteSnapToolStripMenuItem.Text = "Delete";
            deleteSnapToolStripMenuItem.Visible = false;
            deleteSnapToolStripMenuItem.Click += new System.EventHandler(toolStripButtonDeleteSnap_Click);
            // 
            // deleteWithSubreeToolStripMenuItem
            // 
            deleteWithSubreeToolStripMenuItem.Name = "deleteWithSubreeToolStripMenuItem";
            deleteWithSubreeToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            deleteWithSubreeToolStripMenuItem.Text = "Delete with subtree";
            deleteWithSubreeToolStripMenuItem.Visible = false;
            deleteWithSubreeToolStripMenuItem.Click += new System.EventHandler(toolStripButtonDeleteTree_Click);
            // 
            // toolStripSnap
            // 
            toolStripSnap.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            toolStripSnap.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                sliderSnapshotsToolStripButton,
                toolStripLabel1,
                toolStripButtonApply,
                toolStripButtonRenameSnap,
                toolStripButtonDeleteSnap,
                toolStripButtonDeleteSnapTree
            });
            toolStripSnap.Location = new System.Drawing.Point(0, 0);
            toolStripSnap.MinimumSize = new System.Drawing.Size(0, 25);
            toolStripSnap.Name = "toolStripSnap";
            toolStripSnap.Size = new System.Drawing.Size(808, 25);
            toolStripSnap.TabIndex = 2;
            toolStripSnap.TabStop = true;
            toolStripSnap.Text = "toolStripSnap";
            // 
            // sliderSnapshotsToolStripButton
            // 
            sliderSnapshotsToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            sliderSnapshotsToolStripButton.Image = Properties.Resources.arrow_up;
            sliderSnapshotsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            sliderSnapshotsToolStripButton.Name = "sliderSnapshotsToolStripButton";
            sliderSnapshotsToolStripButton.Size = new System.Drawing.Size(23, 22);
            sliderSnapshotsToolStripButton.Click += new System.EventHandler(sliderSnapshotsToolStripButton_Click);
            // 
            // toolStripLabel1
            // 
            toolStripLabel1.Name = "toolStripLabel1";
            toolStripLabel1.Size = new System.Drawing.Size(73, 22);
            toolStripLabel1.Text = "Checkpoints";
            toolStripLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripButtonApply
            // 
            toolStripButtonApply.ImageTransparentColor = System.Drawing.Color.Black;
            toolStripButtonApply.Name = "toolStripButtonApply";
            toolStripButtonApply.Size = new System.Drawing.Size(42, 22);
            toolStripButtonApply.Text = "Apply";
            toolStripButtonApply.Visible = false;
            toolStripButtonApply.Click += new System.EventHandler(toolStripButtonApply_Click);
            // 
            // toolStripButtonRenameSnap
            // 
            toolStripButtonRenameSnap.ImageTransparentColor = System.Drawing.Color.Black;
            toolStripButtonRenameSnap.Name = "toolStripButtonRenameSnap";
            toolStripButtonRenameSnap.Size = new System.Drawing.Size(31, 22);
            toolStripButtonRenameSnap.Text = "Edit";
            toolStripButtonRenameSnap.Visible = false;
            toolStripButtonRenameSnap.Click += new System.EventHandler(toolStripButtonRenameSnap_Click);
            // 
            // toolStripButtonDeleteSnap
            // 
            toolStripButtonDeleteSnap.ImageTransparentColor = System.Drawing.Color.Black;
            toolStripButtonDeleteSnap.Name = "toolStripButtonDeleteSnap";
            toolStripButtonDeleteSnap.Size = new System.Drawing.Size(44, 22);
            toolStripButtonDeleteSnap.Text = "Delete";
            toolStripButtonDeleteSnap.Visible = false;
            toolStripButtonDeleteSnap.Click += new System.EventHandler(toolStripButtonDeleteSnap_Click);
            // 
            // toolStripButtonDeleteSnapTree
            // 
            toolStripButtonDeleteSnapTree.ImageTransparentColor = System.Drawing.Color.Black;
            toolStripButtonDeleteSnapTree.Name = "toolStripButtonDeleteSnapTree";
            toolStripButtonDeleteSnapTree.Size = new System.Drawing.Size(117, 22);
            toolStripButtonDeleteSnapTree.Text = "Delete with sub-tree";
            toolStripButtonDeleteSnapTree.Visible = false;
            toolStripButtonDeleteSnapTree.Click += new System.EventHandler(toolStripButtonDeleteTree_Click);
            // 
            // panelInfo
            // 
            panelInfo.Controls.Add(panelVmInfo);
            panelInfo.Controls.Add(multipleSelectPanelInfo);
            panelInfo.Controls.Add(toolStripInfo);
            panelInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelInfo.Location = new System.Drawing.Point(0, 118);
            panelInfo.MinimumSize = new System.Drawing.Size(0, 190);
            panelInfo.Name = "panelInfo";
            panelInfo.Size = new System.Drawing.Size(808, 190);
            panelInfo.TabIndex = 1;
            // 
            // panelVmInfo
            // 
            panelVmInfo.BackColor = System.Drawing.SystemColors.Window;
            panelVmInfo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            panelVmInfo.Controls.Add(tabControlInfo);
            panelVmInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            panelVmInfo.Location = new System.Drawing.Point(0, 25);
            panelVmInfo.MinimumSize = new System.Drawing.Size(4, 100);
            panelVmInfo.Name = "panelVmInfo";
            panelVmInfo.Size = new System.Drawing.Size(808, 165);
            panelVmInfo.TabIndex = 13;
            // 
            // tabControlInfo
            // 
            tabControlInfo.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            tabControlInfo.Controls.Add(tabPageGeneral);
            tabControlInfo.Controls.Add(tabPageReplication);
            tabControlInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            tabControlInfo.Location = new System.Drawing.Point(0, 0);
            tabControlInfo.Name = "tabControlInfo";
            tabControlInfo.SelectedIndex = 0;
            tabControlInfo.Size = new System.Drawing.Size(804, 161);
            tabControlInfo.TabIndex = 17;
            tabControlInfo.Selected += new System.Windows.Forms.TabControlEventHandler(tabControlInfo_Selected);
            // 
            // tabPageGeneral
            // 
            tabPageGeneral.Controls.Add(panelGeneralInformation);
            tabPageGeneral.Location = new System.Drawing.Point(4, 4);
            tabPageGeneral.Name = "tabPageGeneral";
            tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            tabPageGeneral.Size = new System.Drawing.Size(796, 135);
            tabPageGeneral.TabIndex = 0;
            tabPageGeneral.Text = "General";
            tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // panelGeneralInformation
            // 
            panelGeneralInformation.ColumnCount = 5;
            panelGeneralInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 166f));
            panelGeneralInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 132f));
            panelGeneralInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40f));
            panelGeneralInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 115f));
            panelGeneralInformation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60f));
            panelGeneralInformation.Controls.Add(labelClustered, 4, 4);
            panelGeneralInformation.Controls.Add(labelMem, 4, 3);
            panelGeneralInformation.Controls.Add(vmImage, 0, 0);
            panelGeneralInformation.Controls.Add(labelHeartbeat, 4, 2);
            panelGeneralInformation.Controls.Add(labelVmId, 4, 0);
            panelGeneralInformation.Controls.Add(labelVhdPath, 4, 1);
            panelGeneralInformation.Controls.Add(labelClusteredR, 3, 4);
            panelGeneralInformation.Controls.Add(labelMemR, 3, 3);
            panelGeneralInformation.Controls.Add(labelHeartBeatR, 3, 2);
            panelGeneralInformation.Controls.Add(labelVhdPathR, 3, 1);
            panelGeneralInformation.Controls.Add(labelVmIdR, 3, 0);
            panelGeneralInformation.Controls.Add(labelNotes, 2, 1);
            panelGeneralInformation.Controls.Add(labelNotesR, 1, 1);
            panelGeneralInformation.Controls.Add(labelGenerationR, 1, 4);
            panelGeneralInformation.Controls.Add(labelCreatedR, 1, 0);
            panelGeneralInformation.Controls.Add(labelCreated, 2, 0);
            panelGeneralInformation.Controls.Add(labelGeneration, 2, 4);
            panelGeneralInformation.Controls.Add(labelIntregrationServicesVersionR, 1, 5);
            panelGeneralInformation.Controls.Add(labelIntregrationServicesVersion, 2, 5);
            panelGeneralInformation.Controls.Add(labelOSVersionR, 3, 5);
            panelGeneralInformation.Controls.Add(labelOSVersion, 4, 5);
            panelGeneralInformation.Controls.Add(labelVersionR, 1, 3);
            panelGeneralInformation.Controls.Add(labelVersion, 2, 3);
            panelGeneralInformation.Dock = System.Windows.Forms.DockStyle.Fill;
            panelGeneralInformation.Location = new System.Drawing.Point(3, 3);
            panelGeneralInformation.Name = "panelGeneralInformation";
            panelGeneralInformation.RowCount = 6;
            panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667f));
            panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667f));
            panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667f));
            panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667f));
            panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667f));
            panelGeneralInformation.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16.66667f));
            panelGeneralInformation.Size = new System.Drawing.Size(790, 129);
            panelGeneralInformation.TabIndex = 34;
            // 
            // labelClustered
            // 
            labelClustered.Dock = System.Windows.Forms.DockStyle.Fill;
            labelClustered.Location = new System.Drawing.Point(566, 87);
            labelClustered.Margin = new System.Windows.Forms.Padding(3);
            labelClustered.Name = "labelClustered";
            labelClustered.Size = new System.Drawing.Size(221, 15);
            labelClustered.TabIndex = 31;
            // 
            // labelMem
            // 
            labelMem.Dock = System.Windows.Forms.DockStyle.Fill;
            labelMem.Location = new System.Drawing.Point(566, 66);
            labelMem.Margin = new System.Windows.Forms.Padding(3);
            labelMem.Name = "labelMem";
            labelMem.Size = new System.Drawing.Size(221, 15);
            labelMem.TabIndex = 29;
            // 
            // vmImage
            // 
            vmImage.BackColor = System.Drawing.SystemColors.ActiveBorder;
            vmImage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            vmImage.Dock = System.Windows.Forms.DockStyle.Fill;
            vmImage.Location = new System.Drawing.Point(3, 3);
            vmImage.Name = "vmImage";
            panelGeneralInformation.SetRowSpan(vmImage, 6);
            vmImage.Size = new System.Drawing.Size(160, 123);
            vmImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            vmImage.TabIndex = 17;
            vmImage.TabStop = false;
            vmImage.DoubleClick += new System.EventHandler(vmImage_DoubleClick);
            // 
            // labelHeartbeat
            // 
            labelHeartbeat.Dock = System.Windows.Forms.DockStyle.Fill;
            labelHeartbeat.Location = new System.Drawing.Point(566, 45);
            labelHeartbeat.Margin = new System.Windows.Forms.Padding(3);
            labelHeartbeat.Name = "labelHeartbeat";
            labelHeartbeat.Size = new System.Drawing.Size(221, 15);
            labelHeartbeat.TabIndex = 24;
            // 
            // labelVmId
            // 
            labelVmId.Dock = System.Windows.Forms.DockStyle.Fill;
            labelVmId.Location = new System.Drawing.Point(566, 3);
            labelVmId.Margin = new System.Windows.Forms.Padding(3);
            labelVmId.Name = "labelVmId";
            labelVmId.Size = new System.Drawing.Size(221, 15);
            labelVmId.TabIndex = 25;
            // 
            // labelVhdPath
            // 
            labelVhdPath.AutoSize = true;
            labelVhdPath.Dock = System.Windows.Forms.DockStyle.Fill;
            labelVhdPath.Location = new System.Drawing.Point(566, 24);
            labelVhdPath.Margin = new System.Windows.Forms.Padding(3);
            labelVhdPath.Name = "labelVhdPath";
            labelVhdPath.Size = new System.Drawing.Size(221, 15);
            labelVhdPath.TabIndex = 26;
            // 
            // labelClusteredR
            // 
            labelClusteredR.AutoSize = true;
            labelClusteredR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelClusteredR.Location = new System.Drawing.Point(451, 87);
            labelClusteredR.Margin = new System.Windows.Forms.Padding(3);
            labelClusteredR.Name = "labelClusteredR";
            labelClusteredR.Size = new System.Drawing.Size(64, 13);
            labelClusteredR.TabIndex = 30;
            labelClusteredR.Text = "Clustered:";
            // 
            // labelMemR
            // 
            labelMemR.AutoSize = true;
            labelMemR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelMemR.Location = new System.Drawing.Point(451, 66);
            labelMemR.Margin = new System.Windows.Forms.Padding(3);
            labelMemR.Name = "labelMemR";
            labelMemR.Size = new System.Drawing.Size(108, 13);
            labelMemR.TabIndex = 28;
            labelMemR.Text = "Assigned memory:";
            // 
            // labelHeartBeatR
            // 
            labelHeartBeatR.AutoSize = true;
            labelHeartBeatR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelHeartBeatR.Location = new System.Drawing.Point(451, 45);
            labelHeartBeatR.Margin = new System.Windows.Forms.Padding(3);
            labelHeartBeatR.Name = "labelHeartBeatR";
            labelHeartBeatR.Size = new System.Drawing.Size(67, 13);
            labelHeartBeatR.TabIndex = 22;
            labelHeartBeatR.Text = "Heartbeat:";
            // 
            // labelVhdPathR
            // 
            labelVhdPathR.AutoSize = true;
            labelVhdPathR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelVhdPathR.Location = new System.Drawing.Point(451, 24);
            labelVhdPathR.Margin = new System.Windows.Forms.Padding(3);
            labelVhdPathR.Name = "labelVhdPathR";
            labelVhdPathR.Size = new System.Drawing.Size(67, 13);
            labelVhdPathR.TabIndex = 27;
            labelVhdPathR.Text = "VHD Path:";
            // 
            // labelVmIdR
            // 
            labelVmIdR.AutoSize = true;
            labelVmIdR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelVmIdR.Location = new System.Drawing.Point(451, 3);
            labelVmIdR.Margin = new System.Windows.Forms.Padding(3);
            labelVmIdR.Name = "labelVmIdR";
            labelVmIdR.Size = new System.Drawing.Size(46, 13);
            labelVmIdR.TabIndex = 23;
            labelVmIdR.Text = "VM ID:";
            // 
            // labelNotes
            // 
            labelNotes.Dock = System.Windows.Forms.DockStyle.Fill;
            labelNotes.Location = new System.Drawing.Point(301, 24);
            labelNotes.Margin = new System.Windows.Forms.Padding(3);
            labelNotes.Name = "labelNotes";
            panelGeneralInformation.SetRowSpan(labelNotes, 2);
            labelNotes.Size = new System.Drawing.Size(144, 36);
            labelNotes.TabIndex = 21;
            // 
            // labelNotesR
            // 
            labelNotesR.AutoSize = true;
            labelNotesR.Dock = System.Windows.Forms.DockStyle.Fill;
            labelNotesR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelNotesR.Location = new System.Drawing.Point(169, 24);
            labelNotesR.Margin = new System.Windows.Forms.Padding(3);
            labelNotesR.Name = "labelNotesR";
            panelGeneralInformation.SetRowSpan(labelNotesR, 2);
            labelNotesR.Size = new System.Drawing.Size(126, 36);
            labelNotesR.TabIndex = 20;
            labelNotesR.Text = "Notes:";
            // 
            // labelGenerationR
            // 
            labelGenerationR.AutoSize = true;
            labelGenerationR.Dock = System.Windows.Forms.DockStyle.Fill;
            labelGenerationR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelGenerationR.Location = new System.Drawing.Point(169, 87);
            labelGenerationR.Margin = new System.Windows.Forms.Padding(3);
            labelGenerationR.Name = "labelGenerationR";
            labelGenerationR.Size = new System.Drawing.Size(126, 15);
            labelGenerationR.TabIndex = 32;
            labelGenerationR.Text = "Generation:";
            // 
            // labelCreatedR
            // 
            labelCreatedR.AutoSize = true;
            labelCreatedR.Dock = System.Windows.Forms.DockStyle.Fill;
            labelCreatedR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelCreatedR.Location = new System.Drawing.Point(169, 3);
            labelCreatedR.Margin = new System.Windows.Forms.Padding(3);
            labelCreatedR.Name = "labelCreatedR";
            labelCreatedR.Size = new System.Drawing.Size(126, 15);
            labelCreatedR.TabIndex = 18;
            labelCreatedR.Text = "Created:";
            // 
            // labelCreated
            // 
            labelCreated.Dock = System.Windows.Forms.DockStyle.Fill;
            labelCreated.Location = new System.Drawing.Point(301, 3);
            labelCreated.Margin = new System.Windows.Forms.Padding(3);
            labelCreated.Name = "labelCreated";
            labelCreated.Size = new System.Drawing.Size(144, 15);
            labelCreated.TabIndex = 19;
            // 
            // labelGeneration
            // 
            labelGeneration.Dock = System.Windows.Forms.DockStyle.Fill;
            labelGeneration.Location = new System.Drawing.Point(301, 87);
            labelGeneration.Margin = new System.Windows.Forms.Padding(3);
            labelGeneration.Name = "labelGeneration";
            labelGeneration.Size = new System.Drawing.Size(144, 15);
            labelGeneration.TabIndex = 33;
            // 
            // labelIntregrationServicesVersionR
            // 
            labelIntregrationServicesVersionR.AutoSize = true;
            labelIntregrationServicesVersionR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelIntregrationServicesVersionR.Location = new System.Drawing.Point(169, 108);
            labelIntregrationServicesVersionR.Margin = new System.Windows.Forms.Padding(3);
            labelIntregrationServicesVersionR.Name = "labelIntregrationServicesVersionR";
            labelIntregrationServicesVersionR.Size = new System.Drawing.Size(125, 13);
            labelIntregrationServicesVersionR.TabIndex = 34;
            labelIntregrationServicesVersionR.Text = "Integration Services:";
            // 
            // labelIntregrationServicesVersion
            // 
            labelIntregrationServicesVersion.AutoSize = true;
            labelIntregrationServicesVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            labelIntregrationServicesVersion.Location = new System.Drawing.Point(301, 108);
            labelIntregrationServicesVersion.Margin = new System.Windows.Forms.Padding(3);
            labelIntregrationServicesVersion.Name = "labelIntregrationServicesVersion";
            labelIntregrationServicesVersion.Size = new System.Drawing.Size(144, 18);
            labelIntregrationServicesVersion.TabIndex = 35;
            // 
            // labelOSVersionR
            // 
            labelOSVersionR.AutoSize = true;
            labelOSVersionR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelOSVersionR.Location = new System.Drawing.Point(451, 108);
            labelOSVersionR.Margin = new System.Windows.Forms.Padding(3);
            labelOSVersionR.Name = "labelOSVersionR";
            labelOSVersionR.Size = new System.Drawing.Size(74, 13);
            labelOSVersionR.TabIndex = 36;
            labelOSVersionR.Text = "OS Version:";
            // 
            // labelOSVersion
            // 
            labelOSVersion.AutoSize = true;
            labelOSVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            labelOSVersion.Location = new System.Drawing.Point(566, 108);
            labelOSVersion.Margin = new System.Windows.Forms.Padding(3);
            labelOSVersion.Name = "labelOSVersion";
            labelOSVersion.Size = new System.Drawing.Size(221, 18);
            labelOSVersion.TabIndex = 37;
            // 
            // labelVersionR
            // 
            labelVersionR.AutoSize = true;
            labelVersionR.Dock = System.Windows.Forms.DockStyle.Fill;
            labelVersionR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelVersionR.Location = new System.Drawing.Point(169, 66);
            labelVersionR.Margin = new System.Windows.Forms.Padding(3);
            labelVersionR.Name = "labelVersionR";
            labelVersionR.Size = new System.Drawing.Size(126, 15);
            labelVersionR.TabIndex = 38;
            labelVersionR.Text = "Version";
            // 
            // labelVersion
            // 
            labelVersion.AutoSize = true;
            labelVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            labelVersion.Location = new System.Drawing.Point(301, 66);
            labelVersion.Margin = new System.Windows.Forms.Padding(3);
            labelVersion.Name = "labelVersion";
            labelVersion.Size = new System.Drawing.Size(144, 15);
            labelVersion.TabIndex = 39;
            // 
            // tabPageReplication
            // 
            tabPageReplication.Controls.Add(panelReplicationInfo);
            tabPageReplication.Controls.Add(panelReplicationLoading);
            tabPageReplication.Location = new System.Drawing.Point(4, 4);
            tabPageReplication.Name = "tabPageReplication";
            tabPageReplication.Padding = new System.Windows.Forms.Padding(3);
            tabPageReplication.Size = new System.Drawing.Size(796, 135);
            tabPageReplication.TabIndex = 1;
            tabPageReplication.Text = "Replication";
            tabPageReplication.UseVisualStyleBackColor = true;
            // 
            // panelReplicationInfo
            // 
            panelReplicationInfo.ColumnCount = 4;
            panelReplicationInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            panelReplicationInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50f));
            panelReplicationInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            panelReplicationInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50f));
            panelReplicationInfo.Controls.Add(labelExtendedLastSynchronized, 3, 5);
            panelReplicationInfo.Controls.Add(labelExtendedReplicaServer, 3, 4);
            panelReplicationInfo.Controls.Add(labelLastSynchronized, 3, 2);
            panelReplicationInfo.Controls.Add(labelReplicaServer, 3, 1);
            panelReplicationInfo.Controls.Add(labelExtendedReplicationHealth, 1, 5);
            panelReplicationInfo.Controls.Add(labelPrimaryServer, 3, 0);
            panelReplicationInfo.Controls.Add(labelExtendedReplicationState, 1, 4);
            panelReplicationInfo.Controls.Add(labelExtendedReplicationStateR, 0, 4);
            panelReplicationInfo.Controls.Add(labelExtendedReplicationHealthR, 0, 5);
            panelReplicationInfo.Controls.Add(labelReplicationHealth, 1, 2);
            panelReplicationInfo.Controls.Add(labelReplicationStateR, 0, 1);
            panelReplicationInfo.Controls.Add(labelReplicationState, 1, 1);
            panelReplicationInfo.Controls.Add(labelReplicationModeR, 0, 0);
            panelReplicationInfo.Controls.Add(labelReplicationMode, 1, 0);
            panelReplicationInfo.Controls.Add(labelPrimaryServerR, 2, 0);
            panelReplicationInfo.Controls.Add(labelReplicaServerR, 2, 1);
            panelReplicationInfo.Controls.Add(labelLastSynchronizedR, 2, 2);
            panelReplicationInfo.Controls.Add(labelExtendedReplicaServerR, 2, 4);
            panelReplicationInfo.Controls.Add(labelExtendedLastSynchronizedR, 2, 5);
            panelReplicationInfo.Controls.Add(labelReplicationHealthR, 0, 2);
            panelReplicationInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            panelReplicationInfo.Location = new System.Drawing.Point(3, 3);
            panelReplicationInfo.Name = "panelReplicationInfo";
            panelReplicationInfo.RowCount = 6;
            panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
            panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            panelReplicationInfo.RowStyles.Add(new System.Windows.Forms.RowStyle());
            panelReplicationInfo.Size = new System.Drawing.Size(790, 129);
            panelReplicationInfo.TabIndex = 39;
            // 
            // labelExtendedLastSynchronized
            // 
            labelExtendedLastSynchronized.Dock = System.Windows.Forms.DockStyle.Fill;
            labelExtendedLastSynchronized.Location = new System.Drawing.Point(566, 99);
            labelExtendedLastSynchronized.Margin = new System.Windows.Forms.Padding(3);
            labelExtendedLastSynchronized.Name = "labelExtendedLastSynchronized";
            labelExtendedLastSynchronized.Size = new System.Drawing.Size(221, 27);
            labelExtendedLastSynchronized.TabIndex = 37;
            labelExtendedLastSynchronized.Visible = false;
            // 
            // labelExtendedReplicaServer
            // 
            labelExtendedReplicaServer.Dock = System.Windows.Forms.DockStyle.Fill;
            labelExtendedReplicaServer.Location = new System.Drawing.Point(566, 80);
            labelExtendedReplicaServer.Margin = new System.Windows.Forms.Padding(3);
            labelExtendedReplicaServer.Name = "labelExtendedReplicaServer";
            labelExtendedReplicaServer.Size = new System.Drawing.Size(221, 13);
            labelExtendedReplicaServer.TabIndex = 38;
            labelExtendedReplicaServer.Visible = false;
            // 
            // labelLastSynchronized
            // 
            labelLastSynchronized.Dock = System.Windows.Forms.DockStyle.Fill;
            labelLastSynchronized.Location = new System.Drawing.Point(566, 41);
            labelLastSynchronized.Margin = new System.Windows.Forms.Padding(3);
            labelLastSynchronized.Name = "labelLastSynchronized";
            labelLastSynchronized.Size = new System.Drawing.Size(221, 13);
            labelLastSynchronized.TabIndex = 29;
            // 
            // labelReplicaServer
            // 
            labelReplicaServer.Dock = System.Windows.Forms.DockStyle.Fill;
            labelReplicaServer.Location = new System.Drawing.Point(566, 22);
            labelReplicaServer.Margin = new System.Windows.Forms.Padding(3);
            labelReplicaServer.Name = "labelReplicaServer";
            labelReplicaServer.Size = new System.Drawing.Size(221, 13);
            labelReplicaServer.TabIndex = 30;
            // 
            // labelExtendedReplicationHealth
            // 
            labelExtendedReplicationHealth.Dock = System.Windows.Forms.DockStyle.Fill;
            labelExtendedReplicationHealth.Location = new System.Drawing.Point(182, 99);
            labelExtendedReplicationHealth.Margin = new System.Windows.Forms.Padding(3);
            labelExtendedReplicationHealth.Name = "labelExtendedReplicationHealth";
            labelExtendedReplicationHealth.Size = new System.Drawing.Size(220, 27);
            labelExtendedReplicationHealth.TabIndex = 34;
            labelExtendedReplicationHealth.Visible = false;
            // 
            // labelPrimaryServer
            // 
            labelPrimaryServer.Dock = System.Windows.Forms.DockStyle.Fill;
            labelPrimaryServer.Location = new System.Drawing.Point(566, 3);
            labelPrimaryServer.Margin = new System.Windows.Forms.Padding(3);
            labelPrimaryServer.Name = "labelPrimaryServer";
            labelPrimaryServer.Size = new System.Drawing.Size(221, 13);
            labelPrimaryServer.TabIndex = 28;
            // 
            // labelExtendedReplicationState
            // 
            labelExtendedReplicationState.Dock = System.Windows.Forms.DockStyle.Fill;
            labelExtendedReplicationState.Location = new System.Drawing.Point(182, 80);
            labelExtendedReplicationState.Margin = new System.Windows.Forms.Padding(3);
            labelExtendedReplicationState.Name = "labelExtendedReplicationState";
            labelExtendedReplicationState.Size = new System.Drawing.Size(220, 13);
            labelExtendedReplicationState.TabIndex = 33;
            labelExtendedReplicationState.Visible = false;
            // 
            // labelExtendedReplicationStateR
            // 
            labelExtendedReplicationStateR.AutoSize = true;
            labelExtendedReplicationStateR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelExtendedReplicationStateR.Location = new System.Drawing.Point(3, 80);
            labelExtendedReplicationStateR.Margin = new System.Windows.Forms.Padding(3);
            labelExtendedReplicationStateR.Name = "labelExtendedReplicationStateR";
            labelExtendedReplicationStateR.Size = new System.Drawing.Size(166, 13);
            labelExtendedReplicationStateR.TabIndex = 31;
            labelExtendedReplicationStateR.Text = "Extended Replication State:";
            labelExtendedReplicationStateR.Visible = false;
            // 
            // labelExtendedReplicationHealthR
            // 
            labelExtendedReplicationHealthR.AutoSize = true;
            labelExtendedReplicationHealthR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelExtendedReplicationHealthR.Location = new System.Drawing.Point(3, 99);
            labelExtendedReplicationHealthR.Margin = new System.Windows.Forms.Padding(3);
            labelExtendedReplicationHealthR.Name = "labelExtendedReplicationHealthR";
            labelExtendedReplicationHealthR.Size = new System.Drawing.Size(173, 13);
            labelExtendedReplicationHealthR.TabIndex = 32;
            labelExtendedReplicationHealthR.Text = "Extended Replication Health:";
            labelExtendedReplicationHealthR.Visible = false;
            // 
            // labelReplicationHealth
            // 
            labelReplicationHealth.Dock = System.Windows.Forms.DockStyle.Fill;
            labelReplicationHealth.Location = new System.Drawing.Point(182, 41);
            labelReplicationHealth.Margin = new System.Windows.Forms.Padding(3);
            labelReplicationHealth.Name = "labelReplicationHealth";
            labelReplicationHealth.Size = new System.Drawing.Size(220, 13);
            labelReplicationHealth.TabIndex = 24;
            // 
            // labelReplicationStateR
            // 
            labelReplicationStateR.AutoSize = true;
            labelReplicationStateR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelReplicationStateR.Location = new System.Drawing.Point(3, 22);
            labelReplicationStateR.Margin = new System.Windows.Forms.Padding(3);
            labelReplicationStateR.Name = "labelReplicationStateR";
            labelReplicationStateR.Size = new System.Drawing.Size(109, 13);
            labelReplicationStateR.TabIndex = 20;
            labelReplicationStateR.Text = "Replication State:";
            // 
            // labelReplicationState
            // 
            labelReplicationState.Dock = System.Windows.Forms.DockStyle.Fill;
            labelReplicationState.Location = new System.Drawing.Point(182, 22);
            labelReplicationState.Margin = new System.Windows.Forms.Padding(3);
            labelReplicationState.Name = "labelReplicationState";
            labelReplicationState.Size = new System.Drawing.Size(220, 13);
            labelReplicationState.TabIndex = 23;
            // 
            // labelReplicationModeR
            // 
            labelReplicationModeR.AutoSize = true;
            labelReplicationModeR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelReplicationModeR.Location = new System.Drawing.Point(3, 3);
            labelReplicationModeR.Margin = new System.Windows.Forms.Padding(3);
            labelReplicationModeR.Name = "labelReplicationModeR";
            labelReplicationModeR.Size = new System.Drawing.Size(110, 13);
            labelReplicationModeR.TabIndex = 19;
            labelReplicationModeR.Text = "Replication Mode:";
            // 
            // labelReplicationMode
            // 
            labelReplicationMode.Dock = System.Windows.Forms.DockStyle.Fill;
            labelReplicationMode.Location = new System.Drawing.Point(182, 3);
            labelReplicationMode.Margin = new System.Windows.Forms.Padding(3);
            labelReplicationMode.Name = "labelReplicationMode";
            labelReplicationMode.Size = new System.Drawing.Size(220, 13);
            labelReplicationMode.TabIndex = 22;
            // 
            // labelPrimaryServerR
            // 
            labelPrimaryServerR.AutoSize = true;
            labelPrimaryServerR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelPrimaryServerR.Location = new System.Drawing.Point(408, 3);
            labelPrimaryServerR.Margin = new System.Windows.Forms.Padding(3);
            labelPrimaryServerR.Name = "labelPrimaryServerR";
            labelPrimaryServerR.Size = new System.Drawing.Size(93, 13);
            labelPrimaryServerR.TabIndex = 25;
            labelPrimaryServerR.Text = "Primary Server:";
            // 
            // labelReplicaServerR
            // 
            labelReplicaServerR.AutoSize = true;
            labelReplicaServerR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelReplicaServerR.Location = new System.Drawing.Point(408, 22);
            labelReplicaServerR.Margin = new System.Windows.Forms.Padding(3);
            labelReplicaServerR.Name = "labelReplicaServerR";
            labelReplicaServerR.Size = new System.Drawing.Size(95, 13);
            labelReplicaServerR.TabIndex = 26;
            labelReplicaServerR.Text = "Replica Server:";
            // 
            // labelLastSynchronizedR
            // 
            labelLastSynchronizedR.AutoSize = true;
            labelLastSynchronizedR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelLastSynchronizedR.Location = new System.Drawing.Point(408, 41);
            labelLastSynchronizedR.Margin = new System.Windows.Forms.Padding(3);
            labelLastSynchronizedR.Name = "labelLastSynchronizedR";
            labelLastSynchronizedR.Size = new System.Drawing.Size(128, 13);
            labelLastSynchronizedR.TabIndex = 27;
            labelLastSynchronizedR.Text = "Last synchronized at:";
            // 
            // labelExtendedReplicaServerR
            // 
            labelExtendedReplicaServerR.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            labelExtendedReplicaServerR.AutoSize = true;
            labelExtendedReplicaServerR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelExtendedReplicaServerR.Location = new System.Drawing.Point(408, 80);
            labelExtendedReplicaServerR.Margin = new System.Windows.Forms.Padding(3);
            labelExtendedReplicaServerR.Name = "labelExtendedReplicaServerR";
            labelExtendedReplicaServerR.Size = new System.Drawing.Size(152, 13);
            labelExtendedReplicaServerR.TabIndex = 35;
            labelExtendedReplicaServerR.Text = "Extended Replica Server:";
            labelExtendedReplicaServerR.Visible = false;
            // 
            // labelExtendedLastSynchronizedR
            // 
            labelExtendedLastSynchronizedR.AutoSize = true;
            labelExtendedLastSynchronizedR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelExtendedLastSynchronizedR.Location = new System.Drawing.Point(408, 99);
            labelExtendedLastSynchronizedR.Margin = new System.Windows.Forms.Padding(3);
            labelExtendedLastSynchronizedR.Name = "labelExtendedLastSynchronizedR";
            labelExtendedLastSynchronizedR.Size = new System.Drawing.Size(128, 13);
            labelExtendedLastSynchronizedR.TabIndex = 36;
            labelExtendedLastSynchronizedR.Text = "Last synchronized at:";
            labelExtendedLastSynchronizedR.Visible = false;
            // 
            // labelReplicationHealthR
            // 
            labelReplicationHealthR.AutoSize = true;
            labelReplicationHealthR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
            labelReplicationHealthR.Location = new System.Drawing.Point(3, 41);
            labelReplicationHealthR.Margin = new System.Windows.Forms.Padding(3);
            labelReplicationHealthR.Name = "labelReplicationHealthR";
            labelReplicationHealthR.Size = new System.Drawing.Size(116, 13);
            labelReplicationHealthR.TabIndex = 21;
            labelReplicationHealthR.Text = "Replication Health:";
            // 
            // panelReplicationLoading
            // 
            panelReplicationLoading.Controls.Add(labelLoadingReplicationInfo);
            panelReplicationLoading.Dock = System.Windows.Forms.DockStyle.Fill;
            panelReplicationLoading.Location = new System.Drawing.Point(3, 3);
            panelReplicationLoading.Name = "panelReplicationLoading";
            panelReplicationLoading.Size = new System.Drawing.Size(790, 129);
            panelReplicationLoading.TabIndex = 39;
            panelReplicationLoading.Visible = false;
            // 
            // labelLoadingReplicationInfo
            // 
            labelLoadingReplicationInfo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelLoadingReplicationInfo.AutoSize = true;
            labelLoadingReplicationInfo.Location = new System.Drawing.Point(311, 10);
            labelLoadingReplicationInfo.Name = "labelLoadingReplicationInfo";
            labelLoadingReplicationInfo.Size = new System.Drawing.Size(168, 13);
            labelLoadingReplicationInfo.TabIndex = 0;
            labelLoadingReplicationInfo.Text = "Loading Replication Information ...";
            // 
            // multipleSelectPanelInfo
            // 
            multipleSelectPanelInfo.Controls.Add(multipleSelectLabelInfo);
            multipleSelectPanelInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            multipleSelectPanelInfo.Location = new System.Drawing.Point(0, 25);
            multipleSelectPanelInfo.Name = "multipleSelectPanelInfo";
            multipleSelectPanelInfo.Size = new System.Drawing.Size(808, 165);
            multipleSelectPanelInfo.TabIndex = 34;
            multipleSelectPanelInfo.Visible = false;
            // 
            // toolStripInfo
            // 
            toolStripInfo.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            toolStripInfo.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                toolStripLabelVM,
                toolStripButtonMountTransferDisk,
                toolStripButtonUnmountTransferDisk,
                toolStripButtonIntegrationsServices
            });
            toolStripInfo.Location = new System.Drawing.Point(0, 0);
            toolStripInfo.Name = "toolStripInfo";
            toolStripInfo.Size = new System.Drawing.Size(808, 25);
            toolStripInfo.TabIndex = 3;
            toolStripInfo.TabStop = true;
            // 
            // toolStripLabelVM
            // 
            toolStripLabelVM.Name = "toolStripLabelVM";
            toolStripLabelVM.Size = new System.Drawing.Size(25, 22);
            toolStripLabelVM.Text = "VM";
            // 
            // toolStripButtonMountTransferDisk
            // 
            toolStripButtonMountTransferDisk.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonMountTransferDisk.Name = "toolStripButtonMountTransferDisk";
            toolStripButtonMountTransferDisk.Size = new System.Drawing.Size(114, 22);
            toolStripButtonMountTransferDisk.Text = "Mount transfer disk";
            toolStripButtonMountTransferDisk.Click += new System.EventHandler(toolStripButtonMountTransferDisk_Click);
            // 
            // toolStripButtonUnmountTransferDisk
            // 
            toolStripButtonUnmountTransferDisk.Image = Properties.Resources.usb_flash_drive__minus;
            toolStripButtonUnmountTransferDisk.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonUnmountTransferDisk.Name = "toolStripButtonUnmountTransferDisk";
            toolStripButtonUnmountTransferDisk.Size = new System.Drawing.Size(145, 22);
            toolStripButtonUnmountTransferDisk.Text = "Unmount transfer disk";
            toolStripButtonUnmountTransferDisk.Visible = false;
            toolStripButtonUnmountTransferDisk.Click += new System.EventHandler(toolStripButtonUnmountTransferDisk_Click);
            // 
            // toolStripButtonIntegrationsServices
            // 
            toolStripButtonIntegrationsServices.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonIntegrationsServices.Name = "toolStripButtonIntegrationsServices";
            toolStripButtonIntegrationsServices.Size = new System.Drawing.Size(171, 22);
            toolStripButtonIntegrationsServices.Text = "Insert Integration Services Disc";
            toolStripButtonIntegrationsServices.ToolTipText = "Insert Integration Services Setup Disc";
            toolStripButtonIntegrationsServices.Click += new System.EventHandler(toolStripButtonIntegrationsServices_Click);
            // 
            // contextMenuStripVM
            // 
            contextMenuStripVM.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                connectToolStripMenuItem,
                startToolStripMenuItem,
                turnOffToolStripMenuItem,
                shutdownToolStripMenuItem,
                saveToolStripMenuItem,
                pauseToolStripMenuItem,
                resumeToolStripMenuItem,
                resetToolStripMenuItem,
                snapshotToolStripMenuItem,
                revertToolStripMenuItem,
                renameVMToolStripMenuItem,
                editVMToolStripMenuItem,
                deleteVMToolStripMenuItem,
                deleteSavedStateToolStripMenuItem,
                replicationToolStripSeparator,
                replicationToolStripMenuItem,
                sysPrepToolStripSeparator,
                sysPrepToolStripMenuItem,
                moveToolStripSeparator,
                exportToolStripMenuItem,
                cloneToolStripMenuItem,
                enableReplicationToolStripMenuItem,
                moveWizardToolStripMenuItem,
                moveVMToolStripMenuItem,
                moveVMStorageToolStripMenuItem,
                addVMToClusterToolStripMenuItem,
                removeVMFromClusterToolStripMenuItem,
                updateVMToolStripMenuItem,
                setIPAddressToolStripMenuItem,
                mountToolStripSeparator,
                mountTransferDiskToolStripMenuItem,
                unMountTransferDiskToolStripMenuItem,
                insertToolStripSeparator,
                insertIntegrationServicesDiskToolStripMenuItem
            });
            contextMenuStripVM.Name = "contextMenuStripVM";
            contextMenuStripVM.Size = new System.Drawing.Size(235, 694);
            // 
            // connectToolStripMenuItem
            // 
            connectToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { connectViaConsoleToolStripMenuItem, connectViaRDPToolStripMenuItem });
            connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            connectToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            connectToolStripMenuItem.Text = "Connect";
            connectToolStripMenuItem.Visible = false;
            // 
            // connectViaConsoleToolStripMenuItem
            // 
            connectViaConsoleToolStripMenuItem.Name = "connectViaConsoleToolStripMenuItem";
            connectViaConsoleToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            connectViaConsoleToolStripMenuItem.Text = "Connect via Console";
            connectViaConsoleToolStripMenuItem.Click += new System.EventHandler(toolStripButtonConnect_Click);
            // 
            // connectViaRDPToolStripMenuItem
            // 
            connectViaRDPToolStripMenuItem.Name = "connectViaRDPToolStripMenuItem";
            connectViaRDPToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            connectViaRDPToolStripMenuItem.Text = "Connect via RDP";
            connectViaRDPToolStripMenuItem.Click += new System.EventHandler(connectViaRDPToolStripMenuItem_Click);
            // 
            // startToolStripMenuItem
            // 
            startToolStripMenuItem.Name = "startToolStripMenuItem";
            startToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            startToolStripMenuItem.Text = "Start";
            startToolStripMenuItem.Visible = false;
            startToolStripMenuItem.Click += new System.EventHandler(toolStripButtonStart_Click);
            // 
            // turnOffToolStripMenuItem
            // 
            turnOffToolStripMenuItem.Name = "turnOffToolStripMenuItem";
            turnOffToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            turnOffToolStripMenuItem.Text = "Turn Off";
            turnOffToolStripMenuItem.Visible = false;
            turnOffToolStripMenuItem.Click += new System.EventHandler(toolStripButtonTurnOff_Click);
            // 
            // shutdownToolStripMenuItem
            // 
            shutdownToolStripMenuItem.Name = "shutdownToolStripMenuItem";
            shutdownToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            shutdownToolStripMenuItem.Text = "Shutdown";
            shutdownToolStripMenuItem.Visible = false;
            shutdownToolStripMenuItem.Click += new System.EventHandler(toolStripButtonShutdown_Click);
            // 
            // saveToolStripMenuItem
            // 
            saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            saveToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            saveToolStripMenuItem.Text = "Save";
            saveToolStripMenuItem.Visible = false;
            saveToolStripMenuItem.Click += new System.EventHandler(toolStripButtonSave_Click);
            // 
            // pauseToolStripMenuItem
            // 
            pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            pauseToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            pauseToolStripMenuItem.Text = "Pause";
            pauseToolStripMenuItem.Visible = false;
            pauseToolStripMenuItem.Click += new System.EventHandler(toolStripButtonPause_Click);
            // 
            // resumeToolStripMenuItem
            // 
            resumeToolStripMenuItem.Name = "resumeToolStripMenuItem";
            resumeToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            resumeToolStripMenuItem.Text = "Resume";
            resumeToolStripMenuItem.Visible = false;
            resumeToolStripMenuItem.Click += new System.EventHandler(toolStripButtonResume_Click);
            // 
            // resetToolStripMenuItem
            // 
            resetToolStripMenuItem.Name = "resetToolStripMenuItem";
            resetToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            resetToolStripMenuItem.Text = "Reset";
            resetToolStripMenuItem.Visible = false;
            resetToolStripMenuItem.Click += new System.EventHandler(toolStripButtonReset_Click);
            // 
            // snapshotToolStripMenuItem
            // 
            snapshotToolStripMenuItem.Name = "snapshotToolStripMenuItem";
            snapshotToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            snapshotToolStripMenuItem.Text = "Checkpoint";
            snapshotToolStripMenuItem.Visible = false;
            snapshotToolStripMenuItem.Click += new System.EventHandler(toolStripButtonSnapshot_Click);
            // 
            // revertToolStripMenuItem
            // 
            revertToolStripMenuItem.Name = "revertToolStripMenuItem";
            revertToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            revertToolStripMenuItem.Text = "Revert";
            revertToolStripMenuItem.Visible = false;
            revertToolStripMenuItem.Click += new System.EventHandler(toolStripButtonRevert_Click);
            // 
            // renameVMToolStripMenuItem
            // 
            renameVMToolStripMenuItem.Name = "renameVMToolStripMenuItem";
            renameVMToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            renameVMToolStripMenuItem.Text = "Rename";
            renameVMToolStripMenuItem.Visible = false;
            renameVMToolStripMenuItem.Click += new System.EventHandler(toolStripButtonRenameVM_Click);
            // 
            // editVMToolStripMenuItem
            // 
            editVMToolStripMenuItem.Name = "editVMToolStripMenuItem";
            editVMToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            editVMToolStripMenuItem.Text = "Settings";
            editVMToolStripMenuItem.Visible = false;
            editVMToolStripMenuItem.Click += new System.EventHandler(editVMToolStripMenuItem_Click);
            // 
            // deleteVMToolStripMenuItem
            // 
            deleteVMToolStripMenuItem.Name = "deleteVMToolStripMenuItem";
            deleteVMToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            deleteVMToolStripMenuItem.Text = "Delete";
            deleteVMToolStripMenuItem.Visible = false;
            deleteVMToolStripMenuItem.Click += new System.EventHandler(toolStripButtonDeleteVM_Click);
            // 
            // deleteSavedStateToolStripMenuItem
            // 
            deleteSavedStateToolStripMenuItem.Name = "deleteSavedStateToolStripMenuItem";
            deleteSavedStateToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            deleteSavedStateToolStripMenuItem.Text = "Delete Saved State";
            deleteSavedStateToolStripMenuItem.Visible = false;
            deleteSavedStateToolStripMenuItem.Click += new System.EventHandler(toolStripButtonDeleteSavedState_Click);
            // 
            // replicationToolStripSeparator
            // 
            replicationToolStripSeparator.Name = "replicationToolStripSeparator";
            replicationToolStripSeparator.Size = new System.Drawing.Size(231, 6);
            // 
            // replicationToolStripMenuItem
            // 
            replicationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                startInitialReplicationToolStripMenuItem,
                startInitialExtendedReplicationToolStripMenuItem,
                extendReplicationToolStripMenuItem,
                reverseReplicationToolStripMenuItem,
                failoverToolStripMenuItem,
                testFailoverToolStripMenuItem,
                stopTestFailoverToolStripMenuItem,
                removeRecPointsToolStripMenuItem,
                plannedFailoverToolStripMenuItem,
                cancelPlannedFailoverToolStripMenuItem,
                cancelFailoverToolStripMenuItem,
                resumeReplicationToolStripMenuItem,
                resumeExtendedReplicationToolStripMenuItem,
                pauseReplicationToolStripMenuItem,
                pauseExtendedReplicationToolStripMenuItem,
                viewReplicationHealthToolStripMenuItem,
                removeReplicationToolStripMenuItem
            });
            replicationToolStripMenuItem.Name = "replicationToolStripMenuItem";
            replicationToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            replicationToolStripMenuItem.Text = "Replication";
            replicationToolStripMenuItem.DropDownOpening += new System.EventHandler(ReplicationToolStripMenuItemDropDownOpening);
            // 
            // startInitialReplicationToolStripMenuItem
            // 
            startInitialReplicationToolStripMenuItem.Name = "startInitialReplicationToolStripMenuItem";
            startInitialReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            startInitialReplicationToolStripMenuItem.Text = "Start Initial Replication";
            startInitialReplicationToolStripMenuItem.Click += new System.EventHandler(startInitialReplicationToolStripMenuItem_Click);
            // 
            // startInitialExtendedReplicationToolStripMenuItem
            // 
            startInitialExtendedReplicationToolStripMenuItem.Name = "startInitialExtendedReplicationToolStripMenuItem";
            startInitialExtendedReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            startInitialExtendedReplicationToolStripMenuItem.Text = "Start Initial Extended Replication";
            startInitialExtendedReplicationToolStripMenuItem.Click += new System.EventHandler(startInitialReplicationToolStripMenuItem_Click);
            // 
            // viewReplicationHealthToolStripMenuItem
            // 
            viewReplicationHealthToolStripMenuItem.Name = "viewReplicationHealthToolStripMenuItem";
            viewReplicationHealthToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            viewReplicationHealthToolStripMenuItem.Text = "View Replication Health...";
            viewReplicationHealthToolStripMenuItem.Click += new System.EventHandler(viewReplicationHealthToolStripMenuItem_Click);
            // 
            // extendReplicationToolStripMenuItem
            // 
            extendReplicationToolStripMenuItem.Name = "extendReplicationToolStripMenuItem";
            extendReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            extendReplicationToolStripMenuItem.Text = "Extend Replication...";
            extendReplicationToolStripMenuItem.Click += new System.EventHandler(extendReplicationToolStripMenuItem_Click);
            // 
            // reverseReplicationToolStripMenuItem
            // 
            reverseReplicationToolStripMenuItem.Name = "reverseReplicationToolStripMenuItem";
            reverseReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            reverseReplicationToolStripMenuItem.Text = "Reverse Replication...";
            reverseReplicationToolStripMenuItem.Click += new System.EventHandler(reverseReplicationToolStripMenuItem_Click);
            // 
            // failoverToolStripMenuItem
            // 
            failoverToolStripMenuItem.Name = "failoverToolStripMenuItem";
            failoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            failoverToolStripMenuItem.Text = "Failover...";
            failoverToolStripMenuItem.Click += new System.EventHandler(failoverToolStripMenuItem_Click);
            // 
            // testFailoverToolStripMenuItem
            // 
            testFailoverToolStripMenuItem.Name = "testFailoverToolStripMenuItem";
            testFailoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            testFailoverToolStripMenuItem.Text = "Test Failover...";
            testFailoverToolStripMenuItem.Click += new System.EventHandler(testFailoverToolStripMenuItem_Click);
            // 
            // stopTestFailoverToolStripMenuItem
            // 
            stopTestFailoverToolStripMenuItem.Name = "stopTestFailoverToolStripMenuItem";
            stopTestFailoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            stopTestFailoverToolStripMenuItem.Text = "Stop Test Failover";
            stopTestFailoverToolStripMenuItem.Click += new System.EventHandler(stopTestFailoverToolStripMenuItem_Click);
            // 
            // removeRecPointsToolStripMenuItem
            // 
            removeRecPointsToolStripMenuItem.Name = "removeRecPointsToolStripMenuItem";
            removeRecPointsToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            removeRecPointsToolStripMenuItem.Text = "Remove Recovery Points...";
            removeRecPointsToolStripMenuItem.Click += new System.EventHandler(removeRecPointsToolStripMenuItem_Click);
            // 
            // plannedFailoverToolStripMenuItem
            // 
            plannedFailoverToolStripMenuItem.Name = "plannedFailoverToolStripMenuItem";
            plannedFailoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            plannedFailoverToolStripMenuItem.Text = "Planned Failover...";
            plannedFailoverToolStripMenuItem.Click += new System.EventHandler(plannedFailoverToolStripMenuItem_Click);
            // 
            // cancelPlannedFailoverToolStripMenuItem
            // 
            cancelPlannedFailoverToolStripMenuItem.Name = "cancelPlannedFailoverToolStripMenuItem";
            cancelPlannedFailoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            cancelPlannedFailoverToolStripMenuItem.Text = "Cancel Planned Failover";
            cancelPlannedFailoverToolStripMenuItem.Click += new System.EventHandler(cancelPlannedFailoverToolStripMenuItem_Click);
            // 
            // cancelFailoverToolStripMenuItem
            // 
            cancelFailoverToolStripMenuItem.Name = "cancelFailoverToolStripMenuItem";
            cancelFailoverToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            cancelFailoverToolStripMenuItem.Text = "Cancel Failover";
            cancelFailoverToolStripMenuItem.Click += new System.EventHandler(cancelFailoverToolStripMenuItem_Click);
            // 
            // resumeReplicationToolStripMenuItem
            // 
            resumeReplicationToolStripMenuItem.Name = "resumeReplicationToolStripMenuItem";
            resumeReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            resumeReplicationToolStripMenuItem.Text = "Resume Replication";
            resumeReplicationToolStripMenuItem.Click += new System.EventHandler(resumeReplicationToolStripMenuItem_Click);
            // 
            // resumeExtendedReplicationToolStripMenuItem
            // 
            resumeExtendedReplicationToolStripMenuItem.Name = "resumeExtendedReplicationToolStripMenuItem";
            resumeExtendedReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            resumeExtendedReplicationToolStripMenuItem.Text = "Resume Extended Replication";
            resumeExtendedReplicationToolStripMenuItem.Click += new System.EventHandler(resumeExtendedReplicationToolStripMenuItem_Click);
            // 
            // pauseReplicationToolStripMenuItem
            // 
            pauseReplicationToolStripMenuItem.Name = "pauseReplicationToolStripMenuItem";
            pauseReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            pauseReplicationToolStripMenuItem.Text = "Pause Replication";
            pauseReplicationToolStripMenuItem.Click += new System.EventHandler(pauseReplicationToolStripMenuItem_Click);
            // 
            // pauseExtendedReplicationToolStripMenuItem
            // 
            pauseExtendedReplicationToolStripMenuItem.Name = "pauseExtendedReplicationToolStripMenuItem";
            pauseExtendedReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            pauseExtendedReplicationToolStripMenuItem.Text = "Pause Extended Replication";
            pauseExtendedReplicationToolStripMenuItem.Click += new System.EventHandler(pauseExtendedReplicationToolStripMenuItem_Click);
            // 
            // removeReplicationToolStripMenuItem
            // 
            removeReplicationToolStripMenuItem.Name = "removeReplicationToolStripMenuItem";
            removeReplicationToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            removeReplicationToolStripMenuItem.Text = "Remove Replication";
            removeReplicationToolStripMenuItem.Click += new System.EventHandler(removeReplicationToolStripMenuItem_Click);
            // 
            // sysPrepToolStripSeparator
            // 
            sysPrepToolStripSeparator.Name = "sysPrepToolStripSeparator";
            sysPrepToolStripSeparator.Size = new System.Drawing.Size(231, 6);
            // 
            // sysPrepToolStripMenuItem
            // 
            sysPrepToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { sysPrepOnlyToolStripMenuItem, makeTemplateToolStripMenuItem });
            sysPrepToolStripMenuItem.Name = "sysPrepToolStripMenuItem";
            sysPrepToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            sysPrepToolStripMenuItem.Text = "SysPrep and Templates";
            // 
            // sysPrepOnlyToolStripMenuItem
            // 
            sysPrepOnlyToolStripMenuItem.Name = "sysPrepOnlyToolStripMenuItem";
            sysPrepOnlyToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            sysPrepOnlyToolStripMenuItem.Text = "SysPrep Only";
            sysPrepOnlyToolStripMenuItem.Click += new System.EventHandler(sysPrepOnlyToolStripMenuItem_Click);
            // 
            // makeTemplateToolStripMenuItem
            // 
            makeTemplateToolStripMenuItem.Name = "makeTemplateToolStripMenuItem";
            makeTemplateToolStripMenuItem.Size = new System.Drawing.Size(182, 22);
            makeTemplateToolStripMenuItem.Text = "Convert to Template";
            makeTemplateToolStripMenuItem.Click += new System.EventHandler(makeTemplateToolStripMenuItem_Click);
            // 
            // moveToolStripSeparator
            // 
            moveToolStripSeparator.Name = "moveToolStripSeparator";
            moveToolStripSeparator.Size = new System.Drawing.Size(231, 6);
            moveToolStripSeparator.Visible = false;
            // 
            // exportToolStripMenuItem
            // 
            exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            exportToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            exportToolStripMenuItem.Text = "Export";
            exportToolStripMenuItem.Visible = false;
            exportToolStripMenuItem.Click += new System.EventHandler(toolStripMenuItemExport_Click);
            // 
            // cloneToolStripMenuItem
            // 
            cloneToolStripMenuItem.Name = "cloneToolStripMenuItem";
            cloneToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            cloneToolStripMenuItem.Text = "Clone";
            cloneToolStripMenuItem.Click += new System.EventHandler(cloneToolStripMenuItem_Click);
            // 
            // enableReplicationToolStripMenuItem
            // 
            enableReplicationToolStripMenuItem.Name = "enableReplicationToolStripMenuItem";
            enableReplicationToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            enableReplicationToolStripMenuItem.Text = "Enable Replication...";
            enableReplicationToolStripMenuItem.Click += new System.EventHandler(enableReplicationToolStripMenuItem_Click);
            // 
            // moveWizardToolStripMenuItem
            // 
            moveWizardToolStripMenuItem.Name = "moveWizardToolStripMenuItem";
            moveWizardToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            moveWizardToolStripMenuItem.Text = "Move Wizard...";
            moveWizardToolStripMenuItem.Click += new System.EventHandler(moveWizardToolStripMenuItem_Click);
            // 
            // moveVMToolStripMenuItem
            // 
            moveVMToolStripMenuItem.Name = "moveVMToolStripMenuItem";
            moveVMToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            moveVMToolStripMenuItem.Text = "Move";
            moveVMToolStripMenuItem.Click += new System.EventHandler(moveVMToolStripMenuItem_Click);
            // 
            // moveVMStorageToolStripMenuItem
            // 
            moveVMStorageToolStripMenuItem.Name = "moveVMStorageToolStripMenuItem";
            moveVMStorageToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            moveVMStorageToolStripMenuItem.Text = "Move Storage";
            moveVMStorageToolStripMenuItem.Click += new System.EventHandler(moveVMStorageToolStripMenuItem_Click);
            // 
            // addVMToClusterToolStripMenuItem
            // 
            addVMToClusterToolStripMenuItem.Name = "addVMToClusterToolStripMenuItem";
            addVMToClusterToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            addVMToClusterToolStripMenuItem.Text = "Add To Cluster";
            addVMToClusterToolStripMenuItem.Click += new System.EventHandler(addVMToClusterToolStripMenuItem_Click);
            // 
            // removeVMFromClusterToolStripMenuItem
            // 
            removeVMFromClusterToolStripMenuItem.Name = "removeVMFromClusterToolStripMenuItem";
            removeVMFromClusterToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            removeVMFromClusterToolStripMenuItem.Text = "Remove From Cluster";
            removeVMFromClusterToolStripMenuItem.Click += new System.EventHandler(removeVMFromClusterToolStripMenuItem_Click);
            // 
            // updateVMToolStripMenuItem
            // 
            updateVMToolStripMenuItem.Name = "updateVMToolStripMenuItem";
            updateVMToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            updateVMToolStripMenuItem.Text = "Update Virtual Machine";
            updateVMToolStripMenuItem.Click += new System.EventHandler(updateVMToolStripMenuItem_Click);
            // 
            // setIPAddressToolStripMenuItem
            // 
            setIPAddressToolStripMenuItem.Name = "setIPAddressToolStripMenuItem";
            setIPAddressToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            setIPAddressToolStripMenuItem.Text = "Set IP address";
            setIPAddressToolStripMenuItem.Click += new System.EventHandler(setIPAddressToolStripMenuItem_Click);
            // 
            // mountToolStripSeparator
            // 
            mountToolStripSeparator.Name = "mountToolStripSeparator";
            mountToolStripSeparator.Size = new System.Drawing.Size(231, 6);
            mountToolStripSeparator.Visible = false;
            // 
            // mountTransferDiskToolStripMenuItem
            // 
            mountTransferDiskToolStripMenuItem.Name = "mountTransferDiskToolStripMenuItem";
            mountTransferDiskToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            mountTransferDiskToolStripMenuItem.Text = "Mount transfer disk";
            mountTransferDiskToolStripMenuItem.Visible = false;
            mountTransferDiskToolStripMenuItem.Click += new System.EventHandler(toolStripButtonMountTransferDisk_Click);
            // 
            // unMountTransferDiskToolStripMenuItem
            // 
            unMountTransferDiskToolStripMenuItem.Name = "unMountTransferDiskToolStripMenuItem";
            unMountTransferDiskToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            unMountTransferDiskToolStripMenuItem.Text = "Unmount transfer disk";
            unMountTransferDiskToolStripMenuItem.Visible = false;
            unMountTransferDiskToolStripMenuItem.Click += new System.EventHandler(toolStripButtonUnmountTransferDisk_Click);
            // 
            // insertToolStripSeparator
            // 
            insertToolStripSeparator.Name = "insertToolStripSeparator";
            insertToolStripSeparator.Size = new System.Drawing.Size(231, 6);
            insertToolStripSeparator.Visible = false;
            // 
            // insertIntegrationServicesDiskToolStripMenuItem
            // 
            insertIntegrationServicesDiskToolStripMenuItem.Name = "insertIntegrationServicesDiskToolStripMenuItem";
            insertIntegrationServicesDiskToolStripMenuItem.Size = new System.Drawing.Size(234, 22);
            insertIntegrationServicesDiskToolStripMenuItem.Text = "Insert Integration Services Disc";
            insertIntegrationServicesDiskToolStripMenuItem.Click += new System.EventHandler(toolStripButtonIntegrationsServices_Click);
            // 
            // HyperVManagerPlugin
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            Controls.Add(splitContainer1);
            Name = "HyperVManagerPlugin";
            Size = new System.Drawing.Size(808, 516);
            Resize += new System.EventHandler(HyperVManagerPlugin_Resize);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel1.PerformLayout();
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridControlVmList).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewVmList).EndInit();
            ((System.ComponentModel.ISupportInitialize)repositoryItemPictureEditVmIcon).EndInit();
            toolStripVM.ResumeLayout(false);
            toolStripVM.PerformLayout();
            panelSnapshot.ResumeLayout(false);
            panelSnapshot.PerformLayout();
            multipleSelectPanelSnapshot.ResumeLayout(false);
            contextMenuStripSnapshot.ResumeLayout(false);
            toolStripSnap.ResumeLayout(false);
            toolStripSnap.PerformLayout();
            panelInfo.ResumeLayout(false);
            panelInfo.PerformLayout();
            panelVmInfo.ResumeLayout(false);
            tabControlInfo.ResumeLayout(false);
            tabPageGeneral.ResumeLayout(false);
            panelGeneralInformation.ResumeLayout(false);
            panelGeneralInformation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)vmImage).EndInit();
            tabPageReplication.ResumeLayout(false);
            panelReplicationInfo.ResumeLayout(false);
            panelReplicationInfo.PerformLayout();
            panelReplicationLoading.ResumeLayout(false);
            panelReplicationLoading.PerformLayout();
            multipleSelectPanelInfo.ResumeLayout(false);
            toolStripInfo.ResumeLayout(false);
            toolStripInfo.PerformLayout();
            contextMenuStripVM.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
