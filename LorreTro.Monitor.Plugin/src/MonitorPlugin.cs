/*
 * Shows performance charts for a host and its virtual machines, draws warning and critical
 * threshold lines on them, fits a straight-line trend to each host series and raises throttled
 * trend alarms when a trend's end point crosses a threshold. Init reads the options, queues the
 * chart and tab setup on the UI thread, subscribes to the manager's alarm and settings events and
 * starts a five-second timer. Each tick copies the host's samples under SyncMonitorData and posts
 * FillCharts to the UI thread. FillCharts fills the host series and groups samples per VM, and
 * AddTotalTrend fits each trend and may call GenerateTrendAlarm. Trend alarms compare against the
 * thresholds that UpdateConstantLines caches in _trendWarnings; until that has run, every cached
 * threshold is zero and no trend alarm is raised.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;

using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using LorreTro.Helpers;
using LorreTro.Helpers.Storage;
using LorreTro.HyperVManager;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Plugins;
using LorreTro.UI;
using LorreTro.Virtualization.Performance;
using DevExpress.Charts.Native;
using DevExpress.XtraCharts.Designer.Native;
using DevExpress.XtraEditors.ViewInfo;
using Timer = System.Threading.Timer;

namespace LorreTro.Monitor.Plugin
{
	[PluginAppliesTo(typeof(Host), typeof(VMInfo))]
	public partial class MonitorPlugin : EmptyPlugin
    {
        private const string NotEnoughVmData = "Not enough data to build a chart. Please wait...";
        private const string InvalidDateTime = "Invalid date time range.";
        /// <summary>
        /// Counter-type part of a tab tag for the summary pages; those pages get no extra range
        /// items and no threshold lines.
        /// </summary>
        private const string TotalCounterType = "Total";
        private const string TagAll = "All";
        private const string TagHost = "Host";
        private const string TagVm = "Vm";

        private const string HostOffline = "The Host is offline.";
        private const string VmOffline = "The Virtual Machine is offline.";
        private const string NoVmDataAvailable = "No data available for this Virtual Machine";

        private const int ImageButtonCount = 5;

        private static readonly ILog Log = LogManager.GetLogger(typeof(MonitorPlugin));

        /// <summary>
        /// How often the live charts take the engine's newest samples of the host.
        /// </summary>
        private static readonly TimeSpan LiveDataInterval = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Runs FillLiveCharts on a thread-pool thread, so the callback must not touch controls
        /// directly.
        /// </summary>
        private Timer _liveDataTimer;

        /// <summary>
        /// Host charts by counter; FillCharts fills only these from host samples, and AddTotalTrend
        /// treats any chart in here as a host chart.
        /// </summary>
        private readonly Dictionary<CounterType, ChartControl> _chartDict = new Dictionary<CounterType, ChartControl>();
        private readonly Dictionary<CounterType, ChartControl> _chartDictVm = new Dictionary<CounterType, ChartControl>();

        /// <summary>
        /// Cached thresholds written by UpdateConstantLines: row 0 host critical, 1 host warning, 2
        /// VM critical, 3 VM warning. Columns are the counter's value, with column 5 shared by
        /// Total and every later counter. A zero entry means no threshold.
        /// </summary>
        private readonly float[][] _trendWarnings = new float[4][];

        // trend alarm
        public Dictionary<CounterType, DateTime> LastHostAlarmTime = new Dictionary<CounterType, DateTime>();
        // trend alarm
        public Dictionary<Guid, Dictionary<CounterType, DateTime>> LastVmAlarmTime = new Dictionary<Guid, Dictionary<CounterType, DateTime>>();
        /// <summary>
        /// Per-VM sample lists, keyed by VmId; FillCharts only fills VMs that already have a key,
        /// and empties a list unless its VM appeared in every sample.
        /// </summary>
        private Dictionary<Guid, List<VmMonitorDataContainer>> _vmPerformance;

        private MonitoringSettings _monitoringSettings;
        /// <summary>
        /// Volatile because UpdateOptions can run on event threads while AddTotalTrend reads it on
        /// the UI thread.
        /// </summary>
        private volatile bool _generateTrendAlarms;
        /// <summary>
        /// Minimum gap between two trend alarms for the same host or VM counter.
        /// </summary>
        private TimeSpan _alarmFreq = Globals.AlarmFrequencyDefault;
        private readonly List<VMInfo> _vmList = new List<VMInfo>();
        private VMInfo _selectedVm;
        private readonly object _syncOptions = new object();
        /// <summary>
        /// Selected host: its id (Guid.Empty while none is selected, which makes FillLiveCharts do
        /// nothing) and the name used as the alarm source.
        /// </summary>
        private KeyValuePair<Guid, string> _hostId = new KeyValuePair<Guid, string>(Guid.Empty, string.Empty);
        /// <summary>
        /// Its token is captured with each posted chart refill, so cancelling it drops refills that
        /// are queued or still running.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Runs work on the synchronization context current at construction, so the plugin must be
        /// created on the UI thread.
        /// </summary>
        private readonly TaskFactory _uiFactory;
        private readonly bool[,] _imageButtonState = new bool[2, 5];
        /// <summary>
        /// Counter that orders the VM top list and picks the value it shows.
        /// </summary>
        private CounterType _vmSorting;
        /// <summary>
        /// Last monitoring data. Must be read or modified only in UI thread.
        /// </summary>
        private MonitorData _lastData;

        /// <summary>
        /// Degree of the least-squares fit; 1 gives a straight line, so two end points are enough
        /// to draw it.
        /// </summary>
        const int ApproxDegree = 1;

        /// <summary>
        /// Every tab page with the two parts of its Tag, "type:tag", kept here because Init removes
        /// the pages from tabControl1.
        /// </summary>
        private readonly List<Tuple<TabPage /*page*/, string /*type*/, string /*tag*/>> _pages = new List<Tuple<TabPage, string, string>>();

        #region Controls
        private IContainer components = null;
        private SplitContainer splitContainerHorizontal;
        private TableLayoutPanel tableLayoutPanel1;
        private WizardPages wizardPages1;
        private TabPage TabPageInfo;
        private Label label1;
        private ChartControl chartControlMemory;
        private ChartControl chartControlDisk;
        private ChartControl chartControlNetwork;
        private ChartControl chartControlCpu;
        private ComboBox comboBox1;
        private ListView listViewVmTop;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ListView listViewAlerts;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private Label label2;
        private ImageList imageList2;
        private TabPage TabPageError;
        private Label labelError;
        private ImageList imageList1;
        private TabControl tabControl1;
        private TabPage TotalHost;
        private TabPage CpuAll;
        private TabPage MemoryHost;
        private TabPage DiskHost;
        private TabPage NetworkAll;
        private Button button1;
        private Label label4;
        private Label label5;
        private DateEdit dateEdit1;
        private DateEdit dateEdit2;
        private ChartControl chartControl1;
        private ChartControl chartControl2;
        private Button button2;
        private Label label6;
        private Label label7;
        private DateEdit dateEdit3;
        private DateEdit dateEdit4;
        private ChartControl chartControl3;
        private Button button3;
        private Label label8;
        private Label label9;
        private DateEdit dateEdit5;
        private DateEdit dateEdit6;
        private ChartControl chartControl4;
        private Button button4;
        private Label label10;
        private Label label11;
        private DateEdit dateEdit7;
        private DateEdit dateEdit8;
        private ImageList imageListButtons;
        private PictureBox pictureBox1;
        private PictureBox pictureBox5;
        private PictureBox pictureBox4;
        private PictureBox pictureBox3;
        private PictureBox pictureBox2;
        private ComboBox comboBox2;
        private ComboBox comboBox3;
        private ComboBox comboBox4;
        private ComboBox comboBox5;
        private PictureBox pictureBox6;
        private ToolTip toolTipFilterButton;
        private ColumnHeader columnHeader11;
        private TabPage TotalVm;
        private Label labelVmStatus;
        private PictureBox pictureBox7;
        private PictureBox pictureBox8;
        private PictureBox pictureBox9;
        private Label label3;
        private ListView listViewVmAlarms;
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader8;
        private ColumnHeader columnHeader9;
        private ColumnHeader columnHeader10;
        private ColumnHeader columnHeader12;
        private TableLayoutPanel tableLayoutPanel2;
        private ChartControl chartControlVmDisk;
        private ChartControl chartControlVmNetwork;
        private ChartControl chartControlVmMemory;
        private ChartControl chartControlVmCpu;
        private TabPage MemoryVm;
        private ChartControl chartControl5;
        private ComboBox comboBox6;
        private Button button5;
        private Label label12;
        private Label label13;
        private DateEdit dateEdit9;
        private DateEdit dateEdit10;
        private TabPage DiskVm;
        private ChartControl chartControl6;
        private ComboBox comboBox7;
        private Button button6;
        private Label label14;
        private Label label15;
        private DateEdit dateEdit11;
        private DateEdit dateEdit12;
        #endregion

        #region Constructor
        public MonitorPlugin()
        {
            // FromCurrentSynchronizationContext throws when the current thread has no
            // synchronization context.
            _uiFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
            // Four rows of six columns, matching the layout described on _trendWarnings.
            for (int i = 0; i < _trendWarnings.Length; i++) _trendWarnings[i] = new float[6];
            InitializeComponent();
        }
        #endregion

        #region Old Code
        public override void Init(IObjectView view, IHyperVManager hyper, IVmUpdateManager vmUpdateManager)
        {
            base.Init(view, hyper, vmUpdateManager);
            // Loads the alarm options and monitoring settings before any chart code can read them.
            UpdateOptions();

			bool isSqlite = DatabaseOperator.IsSqlite(LorreTro.HyperVManager.HyperVManager.MonitorDatabase);

			// Control setup is queued to the UI thread; Init returns without waiting for it, so
			// the chart dictionaries are filled only once this runs.
			_uiFactory.StartNew(
				delegate
				{
					try
					{
						foreach (TabPage tabPage in tabControl1.TabPages.Cast<TabPage>())
						{
							// Every page Tag must hold a colon, otherwise vals[1] throws and the
							// setup stops here.
							string[] vals = tabPage.Tag.ToString().Split(':');
							_pages.Add(new Tuple<TabPage, string, string>(tabPage, vals[0], vals[1]));
						}

						// The longer ranges are offered only when the monitor database is not
						// SQLite.
						if (!isSqlite)
						{
							foreach (var comboBox in _pages
								.Where(p => p.Item2 != TotalCounterType)
								.SelectMany(p => p.Item1.Controls.Cast<Control>())
								.OfType<ComboBox>())
							{
								comboBox.Items.Add("Last year");
								comboBox.Items.Add("Show all data");
							}
						}

						// Pages stay reachable only through _pages after this, so later code sees
						// just the pages added back to the control.
						tabControl1.TabPages.Clear();
						// Detaching the handler keeps the initial selection from running the
						// selection-change logic.
						comboBox1.SelectedIndexChanged -= comboBox1_SelectedIndexChanged;
						comboBox1.SelectedIndex = 0;
						comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;

						_chartDict.Add(CounterType.CPU, chartControlCpu);
						_chartDict.Add(CounterType.Memory, chartControlMemory);
						_chartDict.Add(CounterType.Disk, chartControlDisk);
						_chartDict.Add(CounterType.Network, chartControlNetwork);

						_chartDictVm.Add(CounterType.CPU, chartControlVmCpu);
						_chartDictVm.Add(CounterType.Memory, chartControlVmMemory);
						_chartDictVm.Add(CounterType.Disk, chartControlVmDisk);
						_chartDictVm.Add(CounterType.Network, chartControlVmNetwork);

						// Set pictures for buttons
						foreach (var p in new[] { pictureBox1, pictureBox2, pictureBox3, pictureBox4, pictureBox5, pictureBox7, pictureBox8, pictureBox9 })
						{
							// Each picture box Tag holds the decimal index of its image in
							// imageListButtons.
							p.Image = imageListButtons.Images[int.Parse((string)p.Tag)];
						}
					}
					catch (Exception ex)
					{
						Log.Error("Initializing monitor plugin failed", ex);
						// The rethrow ends in the queued task; Init has already returned by then.
						throw;
					}
				});

			HyperVManager.MonitorAlarm += HyperVManager_MonitorAlarm;
			HyperVManager.OptimizerSettingsChanged += HyperVManager_OptimizerSettingsChanged;
			// Asked after subscribing to MonitorAlarm, so alarms found by this call reach the
			// handler.
			HyperVManager.SeekForAlarms();
			// The first tick comes one interval after start, not at once.
			_liveDataTimer = new Timer(p => FillLiveCharts(), null, LiveDataInterval, LiveDataInterval);
        }

        /// <summary>
        /// The live feed: the engine's newest samples of the selected host (MonitorData, read under
        /// SyncMonitorData) drawn by FillCharts on the UI thread.
        /// </summary>
        private void FillLiveCharts()
        {
            // The id is read once so the lookup and the later UI-thread comparison refer to the
            // same host.
            var hostUuid = _hostId.Key;
            if (hostUuid == Guid.Empty || _vmPerformance == null)
                return;

            List<MonitorData> data;
            lock (HyperVManager.SyncMonitorData)
            {
                if (!HyperVManager.MonitorData.TryGetValue(hostUuid, out var samples))
                    return;
                // The copy lets the UI thread walk the samples after the lock is released.
                data = samples.ToList();
            }

            // Capturing the token now ties this refill to the current _cts.
            var ct = _cts.Token;
            _uiFactory.StartNew(() =>
            {
                try
                {
                    // Drops the refill if another host was selected while it waited in the queue.
                    if (hostUuid == _hostId.Key)
                        FillCharts(data, ct);
                }
                catch (OperationCanceledException)
                {
                }
            }, ct);
        }

        private void UpdateOptions()
        {
            // Serializes calls from Init, OnOptionsChanged and the settings event, which may run
            // on different threads.
            lock (_syncOptions)
            {
                ApplicationDataContainer options = ApplicationData.Current.RoamingSettings;
                _generateTrendAlarms = options.GetValueOrDefault("GenerateTrendAlarms", true);
                _alarmFreq =
                    TimeSpan.FromSeconds(options.GetValueOrDefault("AlarmFrequency", (int) Globals.AlarmFrequencyDefault.TotalSeconds));
                _monitoringSettings = HyperVManager.GetMonitoringSettings();
            }
        }

        public override void OnOptionsChanged()
        {
            UpdateOptions();
            // Redraws the lines and refreshes _trendWarnings so trend alarms use the new
            // thresholds.
            UpdateConstantLines();
        }

        private void HyperVManager_OptimizerSettingsChanged(object sender, EventArgs e)
        {
            UpdateOptions();
        }

        private static ConstantLine GetConstantLine(bool isCritical, float value)
        {
            // Critical lines are red and warning lines dark orange, both dashed with no title and
            // no legend entry.
            ConstantLine cl = new ConstantLine(isCritical ? "Critical" : "Warning", value)
            {
                ShowInLegend = false,
                Color = isCritical ? Color.Red : Color.DarkOrange
            };
            cl.LineStyle.DashStyle = DashStyle.Dash;
            cl.Title.Visible = false;
            return cl;
        }

        internal void UpdateConstantLines(CounterType counterType, ChartControl chartControl)
        {
            // BeginInit and EndInit batch the line changes into one redraw, and the finally keeps
            // the chart from staying in init mode on failure.
            chartControl.BeginInit();

            try
            {
                // VM or host thresholds are picked by whether a VM is selected, not by which chart
                // is passed in.
                bool isVm = _selectedVm != null;
                ConstantLineCollection cls = ((XYDiagram)chartControl.Diagram).AxisY.ConstantLines;
                cls.Clear();

                //need this because counter type total have some values bigger than 100
                CounterType normalizedCounterType = counterType > CounterType.Total ? CounterType.Total : counterType;
                // Counter values below Total map to their own column; Total and any later counter
                // share column 5.
                int normalizedValue = counterType >= CounterType.Total ? 5 : (int)counterType;

                float crit = isVm ? _monitoringSettings.CriticalVmLoad[normalizedCounterType] : _monitoringSettings.CriticalLoad[normalizedCounterType];
                _trendWarnings[isVm ? 2 : 0][normalizedValue] = crit;
                // A threshold of 0 is cached but gets no line, and AddTotalTrend treats it as no
                // threshold.
                if (crit != 0) cls.Add(GetConstantLine(true, crit));
                float warn = isVm ? _monitoringSettings.WarningVmLoad[normalizedCounterType] : _monitoringSettings.WarningLoad[normalizedCounterType];
                _trendWarnings[1/*Warning*/ + (isVm ? 2 : 0)][normalizedValue] = warn;
                if (warn != 0) cls.Add(GetConstantLine(false, warn));
            }
            finally
            {
                chartControl.EndInit();
            }
        }

        private void UpdateConstantLines()
        {
            // Only the set of charts on screen is updated: the VM charts while a VM is selected,
            // otherwise the host charts.
            foreach (var chart in _selectedVm != null ? _chartDictVm : _chartDict)
                UpdateConstantLines(chart.Key, chart.Value);

            foreach (TabPage tabPage in tabControl1.TabPages.Cast<TabPage>())
            {
                string counterType = GetCounterTypeFromTabPage(tabPage);
                if (!string.IsNullOrEmpty(counterType) && counterType != TotalCounterType)
                {
                    // The counter part of the tag must be the exact name of a CounterType member,
                    // or Enum.Parse throws.
                    var ct = (CounterType)Enum.Parse(typeof(CounterType), counterType);
                    ChartControl chartControl = tabPage.Controls.OfType<ChartControl>().FirstOrDefault();
                    if (chartControl != null) UpdateConstantLines(ct, chartControl);
                    ChartTabPageControl userControl = tabPage.Controls.OfType<ChartTabPageControl>().FirstOrDefault();
                    userControl?.UpdateConstantLines();
                }
            }
        }

        /// <summary>
        /// Generates trend alarm if does not generated before
        /// </summary>
        /// <param name="counter">Counter type</param>
        /// <param name="isCritical">Alarm level (Warning is 0)</param>
        /// <param name="threshold">Threshold</param>
        /// <param name="isVm">The trend is of the selected VM's data, not of the host's</param>
        private void GenerateTrendAlarm(CounterType counter, bool isCritical, float threshold, bool isVm)
        {
            // Host alarms use LastHostAlarmTime; VM alarms use a separate per-VM map created on
            // first use.
            var vm = isVm ? _selectedVm : null;
            if (vm != null)
            {
                Dictionary<CounterType, DateTime> vmAlarmTime;
                if (!LastVmAlarmTime.TryGetValue(vm.VmId, out vmAlarmTime))
                {
                    vmAlarmTime = new Dictionary<CounterType, DateTime>();
                    LastVmAlarmTime.Add(vm.VmId, vmAlarmTime);
                }

                DateTime alarmTime;
                if (vmAlarmTime.TryGetValue(counter, out alarmTime))
                {
                    // Throttle, inclusive: with a 300-second frequency, a repeat 300 seconds after
                    // the last alarm is dropped, one at 301 seconds is sent.
                    if (DateTime.Now - alarmTime <= _alarmFreq) return;
                }
                // The time is recorded before the notification is sent.
                vmAlarmTime[counter] = DateTime.Now;
            }
            else
            {
                DateTime alarmTime;
                if (LastHostAlarmTime.TryGetValue(counter, out alarmTime))
                {
                    if (DateTime.Now - alarmTime <= _alarmFreq) return;
                }
                LastHostAlarmTime[counter] = DateTime.Now;
            }

            string counterTypeSuffix = MonitorNotification.GetHostCounterTypeSuffix(counter);
            // Host alarms carry Guid.Empty and the host name; VM alarms carry the VM id and a
            // quoted VM name.
            var n = new MonitorNotification(DateTime.Now)
            {
                HostUuid = _hostId.Key,
                CustomAlarm = new CustomAlarmInfo(
                    isCritical ? EventLevels.Critical : EventLevels.Warning,
                    vm?.VmId ?? Guid.Empty,
                    vm == null ? _hostId.Value : $"VM '{vm.VmName}'",
                    counter, threshold, counterTypeSuffix)
            };

            HyperVManager.NotifyMonitoring(new[] { n });
        }
        #endregion

        /// <summary>
        /// Raised on whatever thread delivered samples or an alarm to the manager, so the list
        /// refresh is posted to the UI thread.
        /// </summary>
        private void HyperVManager_MonitorAlarm(object sender, EventArgs e)
        {
            // Raised on the thread that brought the samples (or the alarm) to the engine.
            _uiFactory.StartNew(UpdateAlerts);
        }

        public override string GetName()
        {
			return "Monitor";
        }

		/// <summary>
		/// Lists the VMs of the newest sample, highest value of the sorting counter first; VMs
		/// missing from _vmList are skipped.
		/// </summary>
		private void UpdateVmTop()
		{
			// Clearing and refilling inside BeginUpdate avoids a repaint per item.
			listViewVmTop.BeginUpdate();
			try
			{
				listViewVmTop.Items.Clear();
				if (_lastData?.VmData != null)
				{
					var vms = _lastData.VmData.OrderByDescending(p => p.Performance[(int)_vmSorting]);
					foreach (var monitorData in vms)
					{
						var vm = _vmList.FirstOrDefault(o => o.VmId == monitorData.VmId);
						if (vm != null)
						{
							listViewVmTop.Items.Add(new ListViewItem(new[]
							{
								vm.VmName,
								monitorData.Performance[(int)_vmSorting].ToString(CultureInfo.CurrentCulture) + 
								MonitorNotification.GetVmCounterTypeSuffix(_vmSorting)
							}));
						}
					}
				}
			}
			finally
			{
				listViewVmTop.EndUpdate();
			}
		}

		private static void ClearChart(ChartControl chart)
		{
			try
			{
				// Only points are removed; series, diagram and threshold lines stay.
				chart.BeginInit();
				foreach (Series s in chart.Series.Cast<Series>())
					s.Points.Clear();
			}
			finally
			{
				chart.EndInit();
			}
		}

        /// <summary>
        /// Runs on the UI thread; a cancellation thrown part-way leaves the charts partly filled.
        /// </summary>
        private void FillCharts(IReadOnlyList<MonitorData> data, CancellationToken ct)
        {
            // Checked before anything is cleared, so a cancelled refill leaves the previous
            // picture on screen.
            ct.ThrowIfCancellationRequested();

            // The host charts are always cleared because the refill below always writes to them;
            // the VM charts are cleared too when a VM is selected.
            foreach (ChartControl chartControl in _selectedVm != null ? _chartDictVm.Values.Concat(_chartDict.Values) : _chartDict.Values)
                ClearChart(chartControl);

            try
            {
                // The last element is taken as the newest sample for the VM top list; with null
                // data the list ends up empty.
                _lastData = data?.LastOrDefault();
                UpdateVmTop();

                if (data == null) return;

                // Lists are emptied but their keys kept, so the set of tracked VMs does not change
                // here.
                foreach (var list in _vmPerformance.Values)
                    list.Clear();

                foreach (ChartControl chartControl in _chartDict.Values)
                    chartControl.BeginInit();

                foreach (MonitorData monitorData in data)
                {
                    foreach (var chart in _chartDict)
                    {
                        if (chart.Value.Series.Any())
                            chart.Value.Series[0].Points.Add(new SeriesPoint(monitorData.Timestamp, monitorData.PerformanceData[(int)chart.Key]));
                    }

                    if (monitorData.VmData != null)
                    {
                        foreach (var vmMonitorData in monitorData.VmData)
                        {
                            List<VmMonitorDataContainer> list;
                            if (_vmPerformance.TryGetValue(vmMonitorData.VmId, out list))
                                list.Add(new VmMonitorDataContainer(monitorData.Timestamp, vmMonitorData));
                        }
                    }
                }

                // Trends are fitted only after every point has been added, so each fit uses the
                // full series.
                foreach (var chartItem in _chartDict)
                {
                    ct.ThrowIfCancellationRequested();
                    AddTotalTrend(chartItem.Key, chartItem.Value);
                }

                // remove vm containers which does not have enough values
                foreach (var vmKvp in _vmPerformance.Where(p => p.Value.Count != data.Count))
                    vmKvp.Value.Clear();

                UpdateVmChart(ct);
            }
            finally
            {
                // Pairs with the BeginInit calls above, so the host charts redraw once even when
                // cancellation interrupts the refill.
                foreach (ChartControl chartControl in _chartDict.Values)
                    chartControl.EndInit();
            }
        }

        /// <summary>
        /// Fits a straight line by least squares to series 0 and draws it in series 1 from the
        /// first to the last timestamp, then checks its end point against the cached thresholds.
        /// </summary>
        internal void AddTotalTrend(CounterType counterType, ChartControl chartControl)
        {
            if (!chartControl.Series.Any()) return;

            var seriesPoints = chartControl.Series[0].Points;
            var previousPoints = seriesPoints
                .Cast<SeriesPoint>()
                .Select(p => new PerformanceCounterValue(p.DateTimeArgument, p.Values[0], 1))
                .ToList();
            // A fit needs at least two points; with fewer the trend series stays empty.
            if (previousPoints.Count > 1)
            {
                // A chart counts as a VM chart only while a VM is selected and the chart is not
                // one of the host charts.
                bool isVm = _selectedVm != null && !_chartDict.ContainsValue(chartControl);
                double[,] mArray = ApproxHelpers.GetApproxMatrix(previousPoints, ApproxDegree);
                double[,] triangleMatrix = ApproxHelpers.ToTriangleMatrix(mArray, false);
                double determinator = ApproxHelpers.GetTriangleMatrixDeterminator(triangleMatrix);
                // A zero determinant means the fitted equations have no unique solution, so no
                // trend and no alarm are produced.
                if (determinator != 0)
                {
                    double[] ratios = ApproxHelpers.GaussResolve(triangleMatrix);
                    Func<PerformanceCounterValue, PerformanceCounterValue> convert =
                        p => new PerformanceCounterValue(p.DateTime, HistoryPointContainer.ValidatePerfValue(
                            ApproxHelpers.GetApproximatedValue(ratios, p.DateTimeStamp), counterType, isVm), 1);
                    PerformanceCounterValue[] newPoints =
                    {
                        convert(previousPoints.First()),
                        convert(previousPoints.Last())
                    };
                    seriesPoints = chartControl.Series[1].Points;
                    seriesPoints.Add(new SeriesPoint(newPoints[0].DateTime, newPoints[0].PerfValue));
                    seriesPoints.Add(new SeriesPoint(newPoints[1].DateTime, newPoints[1].PerfValue));

                    // Only counters below Total can alarm, so the Total column of _trendWarnings
                    // is only ever drawn, never tested.
                    if (_generateTrendAlarms && counterType < CounterType.Total)
                    {
                        // Only the trend's value at the newest timestamp is tested, not the raw
                        // samples.
                        double val = newPoints[1].PerfValue;
                        float threshold = _trendWarnings[isVm ? 2 : 0][(int)counterType];
                        // Critical is tested first and warning only if it does not fire: with
                        // critical 90, warning 75 and an end value of 80, a warning alarm with
                        // threshold 75 is raised.
                        if (val > threshold && threshold != 0)
                            GenerateTrendAlarm(counterType, true, threshold, isVm);
                        else
                        {
                            threshold = _trendWarnings[1 + (isVm ? 2 : 0)][(int)counterType];
                            if (val > threshold && threshold != 0)
                                GenerateTrendAlarm(counterType, false, threshold, isVm);
                        }
                    }
                }
            }
        }
    }
}
