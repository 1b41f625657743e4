/*
 * Shows a summary panel for a selected datacenter, cluster, host or VM, switching behaviour on the
 * _mode field. The plugin hooks (Init, OnRefresh, OnIdle and OnUnload) and two manager events
 * trigger reloads. Slow WMI work runs on thread-pool tasks and writes its results into shared
 * fields. Control changes are sent to the UI thread through the task factory built in the
 * constructor. Init subscribes to the manager events and OnUnload detaches them. OnUnload also
 * cancels the shared refresh token, while alarm updates use their own token source, replaced on
 * each alarm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using DevExpress.XtraCharts;

using LorreTro.Manager;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;

using log4net;
using log4net.Config;

using LorreTro.Helpers;
using LorreTro.WMI;

namespace LorreTro.Summary.Plugin
{
	[PluginAppliesTo(typeof(Cluster), typeof(Datacenter), typeof(Host), typeof(VMInfo))]
	public partial class SummaryPlugin : EmptyPlugin
	{
		/// <summary>
		/// One logger for the declaring type: expected WMI/COM failures are logged as warnings with
		/// the message only, and anything else as errors with the exception.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private Manager.Interfaces.Cluster _cluster;
		private Datacenter _dc;
		private Manager.Interfaces.Host _host;
		private VMInfo _vm;
		private Guid _id;
		private VmSummaryInfo _vmSummaryInfo;
		/// <summary>
		/// Handlers branch on this value to pick which tab's controls to touch; while Unknown,
		/// ClearPanel only hides the RDP button and OnIdle does nothing.
		/// </summary>
		private Mode _mode = Mode.Unknown;
		/// <summary>
		/// Token passed to the refresh paths started by OnIdle and VmStateChanged; OnUnload cancels
		/// it.
		/// </summary>
		private CancellationTokenSource _cts = new CancellationTokenSource();
		/// <summary>
		/// Replaced on every alarm so that only the most recent pending alarm update can run.
		/// </summary>
		private CancellationTokenSource _ctsAlarm = new CancellationTokenSource();
		private string _ipsText;
		/// <summary>
		/// Its dimensions mirror the button table in the constructor: four modes by
		/// ImageButtonCount slots.
		/// </summary>
		private readonly bool[,] _imageButtonState = new bool[4, 6];
		/// <summary>
		/// Tasks started on this factory run on the synchronization context captured in the
		/// constructor, so they may touch controls.
		/// </summary>
		private readonly TaskFactory _uiFactory;
		private const int ImageButtonCount = 6;
		/// <summary>
		/// OnIdle compares DateTime.Now minus _lastUpdate with this value; because a default
		/// DateTime is MinValue, the first idle call always passes the check.
		/// </summary>
		private readonly TimeSpan _updateInterval = TimeSpan.FromSeconds(5);
		private DateTime _lastUpdate;
		/// <summary>
		/// Upper bound applied to the combined host-info and server-info tasks in
		/// LoadHostDetailsAsync.
		/// </summary>
		private readonly TimeSpan _timeoutGetHostInfo = TimeSpan.FromMinutes(1);
		/// <summary>
		/// _serverInfo, _hostInfo and _hostItems are written from thread-pool tasks in
		/// LoadHostDetailsAsync; _hostItems is replaced with a new list rather than cleared.
		/// </summary>
		private ServerInfo _serverInfo;
		private HostInfo _hostInfo;
		private List<ListViewItem> _hostItems = new List<ListViewItem>();
		private ImageList imageList2;
		private ImageList imageListButtons;
		private ToolTip toolTipPictureBox;
		private ToolTip toolTipIpAddresses;
		private TabPage tabPageVm;
		private SplitContainer splitContainer9;
		private Label labelVmGeneral;
		private ListView listViewVmGeneralInfo;
		private ColumnHeader columnHeaderGeneralProperty;
		private ColumnHeader columnHeaderGeneralInfo;
		private SplitContainer splitContainer10;
		private ListView listViewVmDataStorageInfo;
		private ColumnHeader columnHeaderStorageName;
		private ColumnHeader columnHeaderStorageTotalSize;
		private Label labelDataStorage;
		private TabPage tabPageHost;
		private SplitContainer splitContainer6;
		private SplitContainer splitContainer8;
		private Label labelHostGeneral;
		private Label labelHostDisks;
		private ListView listViewHostGeneralInfo;
		private ColumnHeader columnHeader3;
		private ColumnHeader columnHeader4;
		private ListView listViewHostDisks;
		private ColumnHeader columnHeader5;
		private ColumnHeader columnHeader6;
		private SplitContainer splitContainer7;
		private Button buttonRdpConnect;
		private Label labelHostDetailed;
		private ListView listViewHostDetailed;
		private ColumnHeader columnHeader7;
		private ColumnHeader columnHeader8;
		private Label labelHostAdditional;
		private TableLayoutPanel tableLayoutPanelHost;
		private Label label4;
		private Label labelIps;
		private Label label6;
		private Label label7;
		private Label labelHypervisorPresent;
		private Label labelIPAddresses;
		private Label labelIsVm;
		private Label labelPartOfDomain;
		private ChartControl chartControlHostVmsHealth;
		private PictureBox pictureBoxHostSeparator;
		private PictureBox pictureBoxHostHostAlerts;
		private PictureBox pictureBoxHostError;
		private PictureBox pictureBoxHostWarning;
		private PictureBox pictureBoxHostVmAlerts;
		private Label labelHostLatestAlarms;
		private PictureBox pictureBoxHostInfo;
		private ListView listViewHostAlarms;
		private ColumnHeader columnHeader18;
		private ColumnHeader columnHeader20;
		private ColumnHeader columnHeader21;
		private ColumnHeader columnHeader22;
		private ColumnHeader columnHeader23;
		private ColumnHeader columnHeader26;
		private TabPage tabPageCluster;
		private SplitContainer splitContainer2;
		private SplitContainer splitContainer5;
		private SplitContainer splitContainer3;
		private ListView listViewClusterGeneralInfo;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private SplitContainer splitContainer4;
		private ListView listClusterDisks;
		private ColumnHeader DiskName;
		private ColumnHeader Status;
		private ColumnHeader OwnerNode;
		private ColumnHeader Capacity;
		private ListView listClusterDiskVolumes;
		private ColumnHeader VolumeLabel;
		private ColumnHeader VolumePath;
		private ColumnHeader DiskInfo;
		private TableLayoutPanel tableLayoutPanelCluster;
		private ChartControl chartControlClusterVmsHealth;
		private ChartControl chartControlClusterNodesHealth;
		private PictureBox pictureBoxClusterSeparator;
		private Label labelClusterLatestAlarms;
		private PictureBox pictureBoxClusterClusterAlerts;
		private PictureBox pictureBoxClusterVmAlerts;
		private PictureBox pictureBoxClusterInfo;
		private PictureBox pictureBoxClusterWarning;
		private PictureBox pictureBoxClusterError;
		private ListView listViewClusterAlarms;
		private ColumnHeader columnHeader9;
		private ColumnHeader columnHeader10;
		private ColumnHeader columnHeader15;
		private ColumnHeader columnHeader16;
		private ColumnHeader columnHeader17;
		private ColumnHeader columnHeader25;
		private TabPage tabPageDc;
		private SplitContainer splitContainer1;
		private TableLayoutPanel tableLayoutPanelDc;
		private ChartControl chartControlDcVmsHealth;
		private ChartControl chartControlDcHostsHealth;
		private ChartControl chartControlDcClustersHealth;
		private PictureBox pictureBoxDcSeparator;
		private Label labelDcLatestAlarms;
		private PictureBox pictureBoxDcClusterAlerts;
		private PictureBox pictureBoxDcVmAlerts;
		private PictureBox pictureBoxDcInfo;
		private PictureBox pictureBoxDcHostAlerts;
		private PictureBox pictureBoxDcWarning;
		private PictureBox pictureBoxDcError;
		private ListView listViewDcAlarms;
		private ColumnHeader columnHeader11;
		private ColumnHeader columnHeader12;
		private ColumnHeader columnHeader13;
		private ColumnHeader columnHeader19;
		private ColumnHeader columnHeader14;
		private ColumnHeader columnHeader24;
		private WizardPages wizardPagesSummary;
		private PictureBox pictureBoxVmInfo;
		private PictureBox pictureBoxVmWarning;
		private PictureBox pictureBoxVmError;
		private Label label3;
		private ListView listViewVmAlarms;
		private ColumnHeader columnHeader27;
		private ColumnHeader columnHeader28;
		private ColumnHeader columnHeader29;
		private ColumnHeader columnHeader30;
		private ColumnHeader columnHeader31;
		private SplitContainer splitContainer11;
		private Label labelConfigStorage;
		private ListView listViewVmConfigStorageInfo;
		private ColumnHeader columnHeader32;
		private ColumnHeader columnHeader33;
		private ContextMenuStrip contextMenuStripListView;
		private ToolStripMenuItem copyToolStripMenuItem;
		private ToolStripMenuItem selectAllToolStripMenuItem;
		private Button buttonRefreshStorageUsage;
		private SplitContainer splitContainer12;
		private Label labelNetworkInfo;
		private ListView listViewVmNetworkInfo;
		private ColumnHeader columnHeader34;
		private ColumnHeader columnHeader35;
		private SplitContainer splitContainer13;
		private Label labelVmCommands;
		private Button buttonVmCommand;
		private Panel panelVmCommands;
		private TextBox textBoxNotes;
		private Label labelNotes;
		private IContainer components = null;
		private ColumnHeader ClusterResource;

		public SummaryPlugin()
		{
			InitializeComponent();

			// FromCurrentSynchronizationContext throws InvalidOperationException when no
			// synchronization context is current, so the plugin has to be constructed on a thread
			// that has one.
			_uiFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());

			// Rows follow Mode order (Dc, Cluster, Host, Vm), each with
			// ImageButtonCount slots; null marks a slot that mode has no button for. Each button's
			// Tag must hold an integer string indexing imageListButtons, or int.Parse throws here
			// in the constructor.
			var listButtons = new[]
			{
				new[] { pictureBoxDcHostAlerts, pictureBoxDcVmAlerts, pictureBoxDcError, pictureBoxDcWarning, pictureBoxDcInfo, pictureBoxDcClusterAlerts, },
				new[] { pictureBoxClusterClusterAlerts, pictureBoxClusterVmAlerts, pictureBoxClusterInfo, null, pictureBoxClusterWarning, pictureBoxClusterError },
				new[] { null, pictureBoxHostVmAlerts, pictureBoxHostInfo, pictureBoxHostHostAlerts, pictureBoxHostWarning, pictureBoxHostError, },
				new[] { null, null, null, pictureBoxVmError, pictureBoxVmWarning, pictureBoxVmInfo }
			};

			foreach (var list in listButtons)
				for (var index = 0; index < ImageButtonCount; index++)
				{
					// Null slots are skipped, which lets a mode have fewer than six buttons.
					var pictureBox = list[index];
					if (pictureBox != null)
						pictureBox.Image = imageListButtons.Images[int.Parse((string)pictureBox.Tag)];
				}
		}

		/// <summary>
		/// Calls base.Init first and only then subscribes; the handlers are removed again in
		/// OnUnload.
		/// </summary>
		public override void Init(IObjectView view, Manager.Interfaces.IHyperVManager hyper, IVmUpdateManager vmUpdateManager)
		{
			base.Init(view, hyper, vmUpdateManager);

			HyperVManager.MonitorAlarm += HyperVManager_MonitorAlarm;
			HyperVManager.VmStateChanged += HyperVManager_VmStateChanged;
		}

		public override void OnUnload()
		{
			// Cancels outstanding refresh work before the base unload runs, so background tasks
			// stop checking in.
			_cts.Cancel();

			base.OnUnload();

			// The null check covers an unload that happens without a prior Init.
			if (HyperVManager != null)
			{
				HyperVManager.MonitorAlarm -= HyperVManager_MonitorAlarm;
				HyperVManager.VmStateChanged -= HyperVManager_VmStateChanged;
			}
		}

		private void HyperVManager_VmStateChanged(object sender, VmStateChangedEventArgs e)
		{
			if (_mode != Mode.Vm)
				return;

			// Continues only when the VM is in a temporary state or its previous stable state is
			// unknown, and its state differs from that previous stable state. For example, a VM
			// going from a known stable state into a temporary one triggers an update, but a
			// settled stable state does not.
			if ((!e.VmInfo.State.IsTemporaryState() && !e.VmInfo.PreviousStableState.IsUnknown()) ||
				 e.VmInfo.State == e.VmInfo.PreviousStableState)
				return;

			// A VM is matched by the pair of host id and VM id, so a VM with the same id on
			// another host is ignored.
			if (e.VmInfo.Host.Id == _vm.Host.Id &&
				 e.VmInfo.VmId == _vm.VmId)
			{
				// Replaces the cached VmInfo with the event's copy before the alerts are rebuilt.
				_vm = e.VmInfo;
				UpdateAlerts(_cts.Token);
			}
		}

		/// <summary>
		/// Only Vm mode refreshes on idle; the other modes update through alarms or an explicit
		/// refresh.
		/// </summary>
		public override void OnIdle()
		{
			if (DateTime.Now - _lastUpdate > _updateInterval)
			{
				switch (_mode)
				{
					case Mode.Vm:
						UpdateAlerts(_cts.Token);
						break;
				}
			}
		}

		/// <summary>
		/// Cancellation is swallowed. Any other exception escapes this async void method and is
		/// raised on the synchronization context.
		/// </summary>
		public override async void OnRefresh()
		{
			try
			{
				// ClearPanel only queues its work on the UI factory and returns at once; it does
				// not wait for the clear to finish.
				ClearPanel();

				await Reload();
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Runs only in Host mode. It starts two independent background fetches, host hardware info
		/// and server info, and returns one task that covers both.
		/// </summary>
		private Task LoadHostDetailsAsync(CancellationToken ct)
		{
			if (_mode != Mode.Host)
				return Task.CompletedTask;

			var taskHostInfo = Task.Run(() =>
			{
				try
				{
					// Called only for its side effect; any failure is ignored so that the
					// availability check below decides what happens.
					HyperVManager.GetManagementScope(_host, WmiConnectionType.Admin);
				}
				catch
				{
				}

				try
				{
					ct.ThrowIfCancellationRequested();

					// An unreachable host sets _hostInfo to null, so old hardware details do not
					// stay in the field.
					if (!_host.IsAvailable())
					{
						_hostInfo = null;
						return;
					}

					ct.ThrowIfCancellationRequested();

					if (!_host.IsAvailable())
						return;

					ct.ThrowIfCancellationRequested();

					_hostInfo = _host.GetHostInfo();
					// Blocks this pool thread until the async IP lookup finishes, then joins the
					// addresses with ", " for the IP label.
					_ipsText = string.Join(", ", _host.GetIpAddressesAsync(ct).GetAwaiter().GetResult());

					ct.ThrowIfCancellationRequested();

					// Builds one row per property as a name and value pair, and checks
					// cancellation between rows.
					_hostItems = new List<ListViewItem>();

					if (_hostInfo != null)
					{
						_hostItems.Add(new ListViewItem(new[] { Properties.Resources.BIOSVersion, _hostInfo.BiosVersion }));
						ct.ThrowIfCancellationRequested();
						_hostItems.Add(new ListViewItem(new[] { Properties.Resources.Domain, _hostInfo.Domain }));
						ct.ThrowIfCancellationRequested();
						_hostItems.Add(new ListViewItem(new[] { Properties.Resources.DomainRole, _hostInfo.DomainRole.ToString() }));
						ct.ThrowIfCancellationRequested();
						_hostItems.Add(new ListViewItem(new[] { Properties.Resources.Manufacturer, _hostInfo.Manufacturer }));
						ct.ThrowIfCancellationRequested();
						_hostItems.Add(new ListViewItem(new[] { Properties.Resources.Model, _hostInfo.Model }));
						ct.ThrowIfCancellationRequested();
						_hostItems.Add(new ListViewItem(new[] { Properties.Resources.SystemType, _hostInfo.SystemType }));
					}
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception ex)
				{
					// InvalidOperationException and COMException are the expected WMI failures and
					// are logged as warnings; anything else is logged as an error with its stack.
					if (ex is InvalidOperationException || ex is System.Runtime.InteropServices.COMException)
						Log.Warn($"{nameof(_host.GetHostInfo)} failed. Error: {ex.Message}");
					else
						Log.Error($"{nameof(_host.GetHostInfo)} failed.", ex);
				}
			}, ct);

			// Runs alongside the host-info task. Unlike that task, the cancellation check below
			// sits outside a try, so this task ends in the Canceled state when the token fires.
			var taskServerInfo = Task.Run(async () =>
			{
				try
				{
					HyperVManager.GetManagementScope(_host, WmiConnectionType.Admin);
				}
				catch
				{
				}

				ct.ThrowIfCancellationRequested();

				if (!_host.IsAvailable())
				{
					_serverInfo = null;
					return;
				}

				try
				{
					// ConfigureAwait(false) keeps the continuation off the UI context; the result
					// is only stored in a field here.
					_serverInfo = await HyperVManager.GetServerInfoAsync(_host, false, ct).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception ex)
				{
					if (ex is InvalidOperationException || ex is System.Runtime.InteropServices.COMException)
						Log.Warn($"{nameof(HyperVManager.GetServerInfoAsync)} failed. Error: {ex.Message}");
					else
						Log.Error($"{nameof(HyperVManager.GetServerInfoAsync)} failed.", ex);
				}
			}, ct);

			// Both fetches run at once, and the combined task is wrapped with the one-minute limit
			// and the same token.
			return Task.WhenAll(new[] { taskHostInfo, taskServerInfo })
						  .WithTimeout(_timeoutGetHostInfo, ct);
		}

		private void HyperVManager_MonitorAlarm(object sender, EventArgs e)
		{
			// Cancels any pending delayed update before the mode check, so an alarm in Vm mode
			// still stops an earlier queued update.
			_ctsAlarm.Cancel();
			_ctsAlarm = new CancellationTokenSource();
			var ct = _ctsAlarm.Token;

			if (_mode == Mode.Vm)
				return;

			// Each alarm waits one second before clearing and updating. For example, if alarms
			// arrive at 0 s and 0.5 s, the first delay is cancelled and only one update runs, at
			// about 1.5 s. ClearPanel marshals itself to the UI thread.
			Task.Run(async () =>
			{
				try
				{
					await Task.Delay(1000, ct);
					ClearPanel();
					UpdateAlerts(ct);
				}
				catch (OperationCanceledException)
				{
				}
			});
		}

		/// <summary>
		/// Queues the clearing on the UI thread. _mode is read when the queued delegate runs, not
		/// when ClearPanel is called.
		/// </summary>
		private void ClearPanel()
		{
			_uiFactory.StartNew(() =>
			{
				buttonRdpConnect.Visible = false;

				switch (_mode)
				{
					case Mode.Dc:
						listViewDcAlarms.Items.Clear();
						// Series[0] is read only after Series.Any(), because indexing an empty
						// series collection would throw.
						if (chartControlDcHostsHealth.Series.Any())
							chartControlDcHostsHealth.Series[0].Points.Clear();
						if (chartControlDcClustersHealth.Series.Any())
							chartControlDcClustersHealth.Series[0].Points.Clear();
						if (chartControlDcVmsHealth.Series.Any())
							chartControlDcVmsHealth.Series[0].Points.Clear();
						break;

					case Mode.Cluster:
						listViewClusterAlarms.Items.Clear();
						if (chartControlClusterNodesHealth.Series.Any())
							chartControlClusterNodesHealth.Series[0].Points.Clear();
						if (chartControlClusterVmsHealth.Series.Any())
							chartControlClusterVmsHealth.Series[0].Points.Clear();
						listViewClusterGeneralInfo.Items.Clear();
						listClusterDisks.Items.Clear();
						listClusterDiskVolumes.Items.Clear();
						break;

					case Mode.Host:
						labelIsVm.Text = labelPartOfDomain.Text = labelHypervisorPresent.Text = string.Empty;
						// The IP label shows the loading text until the host details are filled in
						// again.
						labelIPAddresses.Text = Properties.Resources.Loading;
						toolTipIpAddresses.RemoveAll();
						listViewHostAlarms.Items.Clear();
						if (chartControlHostVmsHealth.Series.Any())
							chartControlHostVmsHealth.Series[0].Points.Clear();
						listViewHostGeneralInfo.Items.Clear();
						listViewHostDisks.Items.Clear();
						listViewHostDetailed.Items.Clear();
						break;

					case Mode.Vm:
						// VM lists get a placeholder row instead of being left empty, and the
						// command buttons are torn down.
						InvalidateVmCommandPanel();
						SetLoadingState(listViewVmGeneralInfo);
						SetLoadingState(listViewVmDataStorageInfo);
						SetLoadingState(listViewVmConfigStorageInfo);
						SetLoadingState(listViewVmNetworkInfo);
						break;
				}
			});
		}

		/// <summary>
		/// Must run on the UI thread because it removes and disposes controls.
		/// </summary>
		private void InvalidateVmCommandPanel()
		{
			textBoxNotes.Text = string.Empty;

			// Keeps the first three controls of the panel in collection order. Controls.Add
			// appends, so the buttons added by UpdateVmCommandsPanel come after them. ToList takes
			// a copy so the collection is not changed while it is being enumerated.
			var otherControls = panelVmCommands.Controls.Cast<Control>().Skip(3).ToList();
			otherControls.ForEach(c =>
															{
																panelVmCommands.Controls.Remove(c);
																c.Dispose();
															});

			// The notes label and box stay hidden until UpdateVmCommandsPanel places and shows
			// them again.
			labelNotes.Visible = false;
			textBoxNotes.Visible = false;
			panelVmCommands.Invalidate();
		}

		/// <summary>
		/// Rebuilds one button per available VM action, copying the look of the template
		/// buttonVmCommand and stacking the buttons 25 px apart from its position. It reads
		/// _vmSummaryInfo and _vm; if either is null, the exception is caught and logged, and the
		/// panel is left cleared.
		/// </summary>
		private void UpdateVmCommandsPanel()
		{
			try
			{
				InvalidateVmCommandPanel();
				textBoxNotes.Text = _vmSummaryInfo.Notes;
				var count = 0;

				foreach (VmAction action in VmSummaryInfo.GetVmActions(_vm))
				{
					// count++ places the first action at the template's Y and the third (count 2)
					// at Y+50.
					var newButton = new Button
					{
						Text = action.AsString(),
						Tag = action,
						Location = new Point(buttonVmCommand.Location.X, buttonVmCommand.Location.Y + count++ * 25),
						Image = Images.GetToolbarImage(VmCommandState.GetImageKey(action)),
						ImageAlign = ContentAlignment.MiddleLeft,
						FlatStyle = FlatStyle.Flat,
						TextImageRelation = TextImageRelation.ImageBeforeText,
						TextAlign = ContentAlignment.MiddleLeft,
						AutoSize = false,
						Size = buttonVmCommand.Size,
						Anchor = buttonVmCommand.Anchor,
						Font = buttonVmCommand.Font,
						ForeColor = buttonVmCommand.ForeColor,
						Cursor = buttonVmCommand.Cursor
					};
					newButton.FlatAppearance.BorderSize = 0;

					// Every generated button shares one click handler; the VmAction stored in Tag
					// tells the handler which command to run.
					newButton.Click += ButtonVmCommandClick;

					panelVmCommands.Controls.Add(newButton);
				}

				// The notes label goes just below the last button: with three actions it sits at
				// the template Y+75, and the text box is 15 px below that at Y+90.
				labelNotes.Location = new Point(buttonVmCommand.Location.X, buttonVmCommand.Location.Y + count * 25);
				textBoxNotes.Location = new Point(buttonVmCommand.Location.X, labelNotes.Location.Y + 15);
				// The height is the panel's bottom edge minus a 30 px margin minus the text box
				// top. For example, a panel at Y 10 with height 300 gives 280, and a box at 90
				// gives 190. A result of zero or less leaves the height unchanged.
				var newHeight = panelVmCommands.Location.Y + panelVmCommands.Height - 30 - textBoxNotes.Location.Y;
				if (newHeight > 0)
					textBoxNotes.Height = newHeight;
				labelNotes.Visible = true;
				textBoxNotes.Visible = true;
			}
			catch (Exception ex)
			{
				Log.Error($"{nameof(UpdateVmCommandsPanel)} failed", ex);
			}
		}

		/// <summary>
		/// Replaces all rows with a single placeholder row that has one text for each of the two
		/// columns.
		/// </summary>
		private static void SetLoadingState(ListView listView)
		{
			listView.Items.Clear();
			listView.Items.Add(new ListViewItem(new[] { "Loading", "..." }));
		}
	}
}
