/*
 * Hosts a WinForms plug-in that lists Hyper-V virtual machines in a grid, with toolbars, context
 * menus, a snapshot tree and tabs for general and replication details. The constructor records the
 * UI thread and a task factory bound to its synchronization context, sets toolbar images, and
 * registers the splitter and collapse state as persisted settings. Init restores the grid layout
 * and subscribes to the manager's VM and cluster events, and OnUnload reverses this: it cancels
 * the exit token, saves the layout under the same key and detaches every handler. ShowMessageBox
 * and ShowVmContextMenu work from this shared state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.HyperVManager.Plugin.Properties;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using Itenso.Configuration;
using LorreTro.Helpers;
using DevExpress.XtraGrid.Views.Grid;
using System.Security.Principal;
using System.Linq.Expressions;
using System.Drawing;
using DevExpress.XtraGrid.Columns;

namespace LorreTro.HyperVManager.Plugin {
    public partial class HyperVManagerPlugin : EmptyPlugin {
        #region Fields and Properties
        /// <summary>
        /// Managed thread id of the thread that ran the constructor. ShowMessageBox compares the
        /// caller's id against it to choose between showing directly and marshalling through
        /// _uiFactory.
        /// </summary>
        private readonly int _uiThread;
        /// <summary>
        /// Runs delegates on the constructing thread's synchronization context. Background code
        /// uses it to reach WinForms controls, which may only be touched from the UI thread.
        /// </summary>
        private readonly TaskFactory _uiFactory;
        /// <summary>
        /// Cancelled as the first step of OnUnload, so work that observes its token is told to stop
        /// before base unload runs and the event handlers are detached.
        /// </summary>
        private readonly CancellationTokenSource _ctsExit = new CancellationTokenSource();

        /// <summary>
        /// Persisted through the FieldSetting registered in the constructor under the literal key
        /// "_snapshotsCollapsed".
        /// </summary>
        private bool _snapshotsCollapsed;
        /// <summary>
        /// Starts as the designer's SplitterDistance, captured in the constructor, and is persisted
        /// under the literal key "_splitterDistance".
        /// </summary>
        private int _splitterDistance;

        private bool _onIdleActive;

        private CancellationTokenSource _cancellationTokenSourceObjectChanged = new CancellationTokenSource();
        private CancellationTokenSource _cancellationTokenSourceSelectionChanged = new CancellationTokenSource();

        /// <summary>
        /// Static, so every instance of the plug-in in the process reads and writes the same value.
        /// </summary>
        private static string _transferDiskPath;

        private readonly object _syncVmInfoList = new object();

        private List<VMInfo> _vmInfoList = new List<VMInfo>();

        /// <summary>
        /// One command-state object kept for the plug-in's lifetime. ShowVmContextMenu passes it to
        /// UpdateMenu after refreshing both toolbars.
        /// </summary>
        private readonly VmCommandState _vmCommandState = new VmCommandState();

        private System.ComponentModel.IContainer components = null;
        private SplitContainer splitContainer1;
        private ToolStrip toolStripVM;
        private ToolStripLabel toolStripLabelVirtualMachines;
        private ToolStripButton toolStripButtonStart;
        private ToolStripButton toolStripButtonTurnOff;
        private ToolStripButton toolStripButtonShutdown;
        private ToolStripButton toolStripButtonSave;
        private ToolStripButton toolStripButtonPause;
        private ToolStripButton toolStripButtonReset;
        private ToolStripButton toolStripButtonSnapshot;
        private Panel panelInfo;
        private Panel panelSnapshot;
        private TreeView treeSnapshots;
        private ToolStrip toolStripSnap;
        private ToolStripLabel toolStripLabel1;
        private ToolStripButton toolStripButtonApply;
        private ToolStripButton toolStripButtonRenameSnap;
        private ToolStripButton toolStripButtonDeleteSnap;
        private ToolStripButton toolStripButtonDeleteSnapTree;
        private ToolStripButton toolStripButtonRevert;
        private ToolStripButton toolStripButtonRenameVM;
        private ToolStripButton toolStripButtonDeleteVM;
        private ToolStripButton toolStripButtonResume;
        private ToolStripButton toolStripButtonDeleteSavedState;
        private ContextMenuStrip contextMenuStripVM;
        private ToolStripMenuItem connectToolStripMenuItem;
        private ToolStripMenuItem startToolStripMenuItem;
        private ToolStripMenuItem turnOffToolStripMenuItem;
        private ToolStripMenuItem shutdownToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem pauseToolStripMenuItem;
        private ToolStripMenuItem resumeToolStripMenuItem;
        private ToolStripMenuItem resetToolStripMenuItem;
        private ToolStripMenuItem snapshotToolStripMenuItem;
        private ToolStripMenuItem revertToolStripMenuItem;
        private ToolStripMenuItem renameVMToolStripMenuItem;
        private ToolStripMenuItem deleteVMToolStripMenuItem;
        private ToolStripMenuItem deleteSavedStateToolStripMenuItem;
        private ContextMenuStrip contextMenuStripSnapshot;
        private ToolStripMenuItem applyToolStripMenuItem;
        private ToolStripMenuItem renameSnapToolStripMenuItem;
        private ToolStripMenuItem deleteSnapToolStripMenuItem;
        private ToolStripMenuItem deleteWithSubreeToolStripMenuItem;
        private ToolStripMenuItem mountTransferDiskToolStripMenuItem;
        private ToolStripMenuItem unMountTransferDiskToolStripMenuItem;
        private ToolStripSeparator mountToolStripSeparator;
        private ToolStripButton toolStripButtonEditVM;
        private ToolStripMenuItem editVMToolStripMenuItem;
        private ToolStripSeparator insertToolStripSeparator;
        private ToolStripMenuItem insertIntegrationServicesDiskToolStripMenuItem;
        private ToolStripButton toolStripButtonMoveStorage;
        private ToolStripSeparator moveToolStripSeparator;
        private ToolStripMenuItem moveVMToolStripMenuItem;
        private ToolStrip toolStripInfo;
        private ToolStripLabel toolStripLabelVM;
        private ToolStripButton toolStripButtonMountTransferDisk;
        private ToolStripButton toolStripButtonUnmountTransferDisk;
        private ToolStripButton toolStripButtonIntegrationsServices;
        private ToolStripMenuItem cloneToolStripMenuItem;
        private ToolStripButton toolStripButtonClone;
        private ToolStripButton toolStripButtonMove;
        private ToolStripMenuItem moveVMStorageToolStripMenuItem;
        private ToolStripMenuItem addVMToClusterToolStripMenuItem;
        private ToolStripMenuItem removeVMFromClusterToolStripMenuItem;
        private ToolStripMenuItem moveWizardToolStripMenuItem;
        private ToolStripButton toolStripButtonMoveWizard;
        private ToolStripMenuItem setIPAddressToolStripMenuItem;
        private ToolStripMenuItem updateVMToolStripMenuItem;
        private Panel panelVmInfo;
        private TabControl tabControlInfo;
        private TabPage tabPageGeneral;
        private Label labelGeneration;
        private Label labelGenerationR;
        private Label labelClustered;
        private Label labelClusteredR;
        private PictureBox vmImage;
        private Label labelMem;
        private Label labelCreatedR;
        private Label labelMemR;
        private Label labelVhdPathR;
        private Label labelCreated;
        private Label labelVhdPath;
        private Label labelVmId;
        private Label labelHeartbeat;
        private Label labelNotesR;
        private Label labelHeartBeatR;
        private Label labelVmIdR;
        private Label labelNotes;
        private TabPage tabPageReplication;
        private ToolStripMenuItem enableReplicationToolStripMenuItem;
        private Label labelPrimaryServer;
        private Label labelLastSynchronizedR;
        private Label labelReplicaServerR;
        private Label labelPrimaryServerR;
        private Label labelReplicationHealth;
        private Label labelReplicationState;
        private Label labelReplicationMode;
        private Label labelReplicationHealthR;
        private Label labelReplicationStateR;
        private Label labelReplicationModeR;
        private Label labelReplicaServer;
        private Label labelLastSynchronized;
        private ToolStripSeparator replicationToolStripSeparator;
        private ToolStripMenuItem replicationToolStripMenuItem;
        private ToolStripMenuItem viewReplicationHealthToolStripMenuItem;
        private ToolStripMenuItem removeReplicationToolStripMenuItem;
        private ToolStripMenuItem extendReplicationToolStripMenuItem;
        private Label labelExtendedReplicaServer;
        private Label labelExtendedLastSynchronized;
        private Label labelExtendedLastSynchronizedR;
        private Label labelExtendedReplicaServerR;
        private Label labelExtendedReplicationHealth;
        private Label labelExtendedReplicationState;
        private Label labelExtendedReplicationHealthR;
        private Label labelExtendedReplicationStateR;
        private Panel panelReplicationLoading;
        private Label labelLoadingReplicationInfo;
        private ToolStripMenuItem resumeReplicationToolStripMenuItem;
        private ToolStripMenuItem resumeExtendedReplicationToolStripMenuItem;
        private ToolStripMenuItem pauseReplicationToolStripMenuItem;
        private ToolStripMenuItem pauseExtendedReplicationToolStripMenuItem;
        private ToolStripMenuItem startInitialReplicationToolStripMenuItem;
        private ToolStripMenuItem startInitialExtendedReplicationToolStripMenuItem;
        private ToolTip toolTipVhdPath;
        private Panel multipleSelectPanelSnapshot;
        private Panel multipleSelectPanelInfo;
        private TableLayoutPanel panelReplicationInfo;
        private ToolStripButton sliderSnapshotsToolStripButton;
        private ToolStripDropDownButton toolStripDropDownButtonConnect;
        private ToolStripMenuItem toolStripMenuItemConnectViaConsole;
        private ToolStripMenuItem toolStripMenuItemConnectViaRdp;
        private ToolStripMenuItem connectViaConsoleToolStripMenuItem;
        private ToolStripMenuItem connectViaRDPToolStripMenuItem;
        private TableLayoutPanel panelGeneralInformation;
        private ToolTip toolTipNotes;
        private Label labelIntregrationServicesVersionR;
        private Label labelIntregrationServicesVersion;
        private Label labelOSVersionR;
        private Label labelOSVersion;
        private ToolStripMenuItem failoverToolStripMenuItem;
        private ToolStripMenuItem removeRecPointsToolStripMenuItem;
        private ToolStripMenuItem reverseReplicationToolStripMenuItem;
        private ToolStripMenuItem cancelFailoverToolStripMenuItem;
        private ToolStripMenuItem plannedFailoverToolStripMenuItem;
        private ToolStripMenuItem cancelPlannedFailoverToolStripMenuItem;
        private ToolStripMenuItem testFailoverToolStripMenuItem;
        private ToolStripMenuItem stopTestFailoverToolStripMenuItem;
        private Label labelVersionR;
        private Label labelVersion;
        private ToolStripSeparator sysPrepToolStripSeparator;
        private ToolStripMenuItem sysPrepToolStripMenuItem;
        private ToolStripMenuItem sysPrepOnlyToolStripMenuItem;
        private ToolStripMenuItem makeTemplateToolStripMenuItem;
        /// <summary>
        /// Its layout is restored in Init and saved in OnUnload, both keyed by GetName().
        /// </summary>
        private DevExpress.XtraGrid.GridControl gridControlVmList;
        private GridView gridViewVmList;
        private GridColumn gridColumnName;
        private GridColumn gridColumnVmId;
        private GridColumn gridColumnState;
        private GridColumn gridColumnProcessorsCount;
        private GridColumn gridColumnCPUUsage;
        private GridColumn gridColumnMemory;
        private GridColumn gridColumnMemoryDemand;
        private GridColumn gridColumnMemoryStatus;
        private GridColumn gridColumnUptime;
        private GridColumn gridColumnStatus;
        private GridColumn gridColumnReplicationHealth;
        private GridColumn gridColumnHost;
        private GridColumn gridColumnGuestOS;
        private GridColumn gridColumnNotes;
        private GridColumn gridColumnHeartbeatStatus;
        private GridColumn gridColumnIcon;
        private GridColumn gridColumnFQDN;
        private DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit repositoryItemPictureEditVmIcon;
        private GridColumn gridColumnIpV4Address;
        private GridColumn gridColumnIpV6Address;
        private GridColumn gridColumnRDPAddressIPv4;
        private GridColumn gridColumnRDPAddressIPv6;
        private ToolStripButton toolStripButtonExport;
        private ToolStripMenuItem exportToolStripMenuItem;

        #endregion Fields and Properties

        /// <summary>
        /// Must run on the UI thread. TaskScheduler.FromCurrentSynchronizationContext throws
        /// InvalidOperationException when the current thread has no SynchronizationContext, and
        /// _uiThread and _uiFactory would otherwise point at the wrong thread.
        /// </summary>
        public HyperVManagerPlugin() {
            _uiThread = Thread.CurrentThread.ManagedThreadId;
            // Bound before InitializeComponent runs, so the scheduler captures the context current
            // at that moment.
            TaskScheduler uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            _uiFactory = new TaskFactory(uiScheduler);
            InitializeComponent();
            // A fresh ImageList is created before any image is added. The existing index notes fix
            // each image's position, so inserting another image ahead of these shifts both
            // indexes.
            treeSnapshots.ImageList = new ImageList();
            treeSnapshots.ImageList.Images.Add(Resources.snapshot);          //index 0
            treeSnapshots.ImageList.Images.Add(Resources.snapshot_now); //index 1
            // Chained assignment gives the same Image instance to the drop-down button and both of
            // its connect items.
            toolStripDropDownButtonConnect.Image = toolStripMenuItemConnectViaConsole.Image = toolStripMenuItemConnectViaRdp.Image = Images.GetToolbarImage(Images.IconToolbar.Connect);
            toolStripButtonEditVM.Image = Images.GetToolbarImage(Images.IconToolbar.Edit);
            toolStripButtonStart.Image = Images.GetToolbarImage(Images.IconToolbar.Start);
            toolStripButtonTurnOff.Image = Images.GetToolbarImage(Images.IconToolbar.Turn_off);
            toolStripButtonShutdown.Image = Images.GetToolbarImage(Images.IconToolbar.Shutdown);
            toolStripButtonSave.Image = Images.GetToolbarImage(Images.IconToolbar.Save);
            toolStripButtonPause.Image = Images.GetToolbarImage(Images.IconToolbar.Pause);
            toolStripButtonResume.Image = Images.GetToolbarImage(Images.IconToolbar.Resume);
            toolStripButtonReset.Image = Images.GetToolbarImage(Images.IconToolbar.Reset);
            toolStripButtonSnapshot.Image = Images.GetToolbarImage(Images.IconToolbar.Snapshot);
            toolStripButtonRevert.Image = Images.GetToolbarImage(Images.IconToolbar.Revert);
            toolStripButtonDeleteSavedState.Image = Images.GetToolbarImage(Images.IconToolbar.DeleteSavedState);
            toolStripButtonExport.Image = Images.GetToolbarImage(Images.IconToolbar.Export);
            toolStripButtonClone.Image = Images.GetToolbarImage(Images.IconToolbar.CloneVm);
            toolStripButtonMoveWizard.Image = Images.GetToolbarImage(Images.IconToolbar.MoveVm);
            toolStripButtonRenameVM.Image = Images.GetToolbarImage(Images.IconToolbar.RenameVm);
            toolStripButtonDeleteVM.Image = Images.GetToolbarImage(Images.IconToolbar.DeleteVm);
            toolStripButtonMove.Image = Images.GetToolbarImage(Images.IconToolbar.MoveVm);
            toolStripButtonMoveStorage.Image = Images.GetToolbarImage(Images.IconToolbar.MoveStorage);
            toolStripButtonApply.Image = Images.GetToolbarImage(Images.IconToolbar.Apply);
            toolStripButtonRenameSnap.Image = Images.GetToolbarImage(Images.IconToolbar.RenameSnapshot);
            toolStripButtonDeleteSnap.Image = Images.GetToolbarImage(Images.IconToolbar.DeleteSnapshot);
            toolStripButtonDeleteSnapTree.Image = Images.GetToolbarImage(Images.IconToolbar.DeleteTreeSnapshot);
            toolStripButtonMountTransferDisk.Image = Images.GetToolbarImage(Images.IconToolbar.TransferDisk);
            toolStripButtonIntegrationsServices.Image = Images.GetToolbarImage(Images.IconToolbar.GuestServices);
            // Setting Panel2MinSize to zero, and the snapshot panel's minimum height to zero, lets
            // the splitter shrink the snapshot area to nothing. The minimum width is kept
            // unchanged.
            splitContainer1.Panel2MinSize = 0;
            panelSnapshot.MinimumSize = new Size(panelSnapshot.MinimumSize.Width, 0);
            // Captures the designer's distance as the default. A stored value, once loaded through
            // the setting below, replaces it.
            _splitterDistance = splitContainer1.SplitterDistance;
            // The keys are literal strings rather than nameof, so renaming a field keeps its
            // stored value only as long as the key text stays the same. Changing the key text
            // drops previously saved values.
            Settings.Settings.Add(new FieldSetting("_snapshotsCollapsed", this,
                    nameof(_snapshotsCollapsed)));
            Settings.Settings.Add(new FieldSetting("_splitterDistance", this,
                    nameof(_splitterDistance)));
            // Registers the container's height and the first panel's height, read from their Size
            // values, next to the field settings.
            Settings.Settings.Add(new PropertySetting("splitContainer1.Size.Height", splitContainer1.Size, "Height"));
            Settings.Settings.Add(new PropertySetting("Panel1.Size.Height", splitContainer1.Panel1.Size, "Height"));
            // Persists SplitterDistance directly on the SplitContainer, in addition to the
            // _splitterDistance field.
            Settings.Settings.Add(new PropertySetting(splitContainer1, "SplitterDistance"));
        }

        /// <summary>
        /// base.LoadSettings runs first, so SetPanelMinSize works with whatever values loading
        /// restored rather than the designer defaults.
        /// </summary>
        protected override void LoadSettings() {
            base.LoadSettings();
            SetPanelMinSize();
        }

        /// <summary>
        /// base.Init runs first because View and HyperVManager, which are read below, are the base
        /// class's and are taken from its state.
        /// </summary>
        public override void Init(IObjectView view, IHyperVManager hyper, IVmUpdateManager vmUpdateManager) {
            base.Init(view, hyper, vmUpdateManager);
            // Restores the grid layout under the plug-in's name, the same key OnUnload saves it
            // under. Changing GetName therefore orphans saved layouts.
            View.ControlRestoreLayout(gridControlVmList, GetName());
            // With no manager, no handlers are attached and the grid's find options stay as the
            // designer set them. OnUnload makes the same check before detaching.
            if (HyperVManager != null) {
                HyperVManager.VmListChanged += OnVmListChanged;
                HyperVManager.VmStatusChanged += OnVmStatusChanged;
                HyperVManager.VmKvpGuestItemsChanged += OnVmKvpGuestItemsChanged;
                HyperVManager.VmStateChanged += OnVmStateChanged;
                HyperVManager.ClusterNodeChanged += OnClusterNodeChanged;

                // In the free version the grid's find options are reset and then the find panel,
                // its permanent visibility and result highlighting are each switched off.
                if (HyperVManager.LicenseHelper.IsFreeVersion) {
                    gridViewVmList.OptionsFind.Reset();
                    gridViewVmList.OptionsFind.AllowFindPanel = false;
                    gridViewVmList.OptionsFind.AlwaysVisible = false;
                    gridViewVmList.OptionsFind.HighlightFindResults = false;
                }
            }
        }

        /// <summary>
        /// Cancels _ctsExit before anything else, then runs base unload, then saves the layout. The
        /// null-conditional means no layout is saved when View is absent.
        /// </summary>
        public override void OnUnload() {
            _ctsExit.Cancel();
            base.OnUnload();
            View?.ControlSaveLayout(gridControlVmList, GetName());

            // Detaches exactly the five handlers Init attached. A handler left attached would keep
            // this instance reachable from the manager and would still run after unload.
            if (HyperVManager != null) {
                HyperVManager.VmListChanged -= OnVmListChanged;
                HyperVManager.VmStatusChanged -= OnVmStatusChanged;
                HyperVManager.VmKvpGuestItemsChanged -= OnVmKvpGuestItemsChanged;
                HyperVManager.VmStateChanged -= OnVmStateChanged;
                HyperVManager.ClusterNodeChanged -= OnClusterNodeChanged;
            }
        }

        /// <summary>
        /// Sealed so derived classes can't change the name. The name is also the key for the grid's
        /// saved layout.
        /// </summary>
        public sealed override string GetName() {
            return "Hyper-V Manager";
        }

        /// <summary>
        /// The engine, for the plug-in's own dialogs that are handed the plug-in (CreateVm).
        /// </summary>
        internal new IHyperVManager HyperVManager => base.HyperVManager;



        /// <summary>
        /// Shows a message box from any thread and returns the button the user pressed. On a
        /// background thread the call is queued to the UI thread through _uiFactory and the caller
        /// waits for the dialog's result. On the UI thread the box is shown directly.
        /// </summary>
        private DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) {
            // Wrapped in a delegate so the same call serves both paths below without duplicating
            // its arguments.
            Func<DialogResult> msg = () => MessageBox.Show(text, caption, buttons, icon);
            return Thread.CurrentThread.ManagedThreadId != _uiThread ?
                          _uiFactory.StartNew(msg).GetResult() :
                          msg();
        }

        /// <summary>
        /// Opens the VM context menu after bringing command state up to date. The VM toolbar is
        /// refreshed, then the snapshot toolbar, and then the menu is updated from _vmCommandState,
        /// so the items match the current selection.
        /// </summary>
        private void ShowVmContextMenu(Control control, Point point) {
            UpdateToolbarAndMenuVm();
            UpdateToolbarAndMenuSnap();
            UpdateMenu(_vmCommandState);
            // The menu's Tag holds the selected VM infos as they were taken when the menu opened.
            contextMenuStripVM.Tag = GetSelectedVmInfos();
            // With no control the point is treated as screen coordinates by
            // ContextMenuStrip.Show(Point). With a control it is relative to that control's client
            // area.
            if (control == null)
                contextMenuStripVM.Show(point);
            else
                contextMenuStripVM.Show(control, point);
        }

    }
}
