/*
 * Drives the monitor plugin's reload cycle, alarm lists and history charts. When the selection
 * changes, Reload checks the monitor database and swaps in the host or VM tab set. When the host
 * differs from the cached _hostId, it also cancels the shared _cts, rebuilds _vmList and
 * _vmPerformance on a worker thread, then selects the VM and refreshes alarms through _uiFactory.
 * History tabs take their range from a combo and two date editors, keep the combo index in roaming
 * settings, and LoadHistoryData samples approximated server data into the tab's chart. Alarm lists
 * are filtered through the _imageButtonState grid, which the filter buttons toggle under the
 * notification lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using LorreTro.Helpers;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Plugins;
using LorreTro.UI;
using LorreTro.Virtualization.Performance;
using log4net;

namespace LorreTro.Monitor.Plugin
{
    public partial class MonitorPlugin : EmptyPlugin
    {
        #region BusinessLogic
        /// <summary>
        /// Redraws every VM chart from the samples gathered for the selected VM in _vmPerformance;
        /// does nothing when no VM is selected.
        /// </summary>
        private void UpdateVmChart(CancellationToken ct)
        {
            if (_selectedVm == null) return;

            // Each chart stays in BeginInit until the finally block, so clearing and refilling all
            // series does not repaint point by point, even when cancellation throws midway.
            foreach (var chart in _chartDictVm.Values) chart.BeginInit();
            try
            {
                // Clears every series of every chart, not just the first, so no old points remain
                // from a previous VM.
                foreach (Series s in _chartDictVm.SelectMany(p => p.Value.Series).Cast<Series>()) s.Points.Clear();
                ct.ThrowIfCancellationRequested();
                labelVmStatus.Text = string.Empty;


                if (_selectedVm != null && _vmPerformance != null)
                {
                    // A VM with no entry in _vmPerformance (for example one dropped by
                    // UpdateVmList because it was stopped) gives null here, which ends in the
                    // not-enough-data message.
                    List<VmMonitorDataContainer> performance = !_vmPerformance.ContainsKey(_selectedVm.VmId) 
                        ? null 
                        : _vmPerformance[_selectedVm.VmId];
                    if (performance != null && performance.Any())
                    {
                        labelVmStatus.Text = string.Empty;
                        foreach (var chart in _chartDictVm)
                        {
                            ct.ThrowIfCancellationRequested();

                            // chart.Key is a CounterType whose integer value indexes the sample's
                            // Performance array, so each chart plots one counter column of the
                            // same time series on its first series.
                            chart.Value.Series[0].Points.AddRange(
                                performance.Select(
                                    p => 
                                        new SeriesPoint(p.Time, new[] {p.Data.Performance[(int) chart.Key]}))
                                            .ToArray());
                            // Called after the points are added, so the trend is built from the
                            // freshly loaded data.
                            AddTotalTrend(chart.Key, chart.Value);
                        }
                    }
                    else labelVmStatus.Text = NotEnoughVmData;
                }
            }
            finally
            {
                foreach (var chart in _chartDictVm.Values) chart.EndInit();
            }
        }
        #endregion

        #region Startup/Exit
        public override void OnUnload()
        {
            // Cancelling first stops any Reload, VM list rebuild or history load still holding the
            // shared token before the timer and settings are torn down.
            _cts.Cancel();
            _liveDataTimer?.Dispose();
            base.OnUnload();

            var localSettings = ApplicationData.Current.RoamingSettings;
            // Rewrites the stored history range index and saves the roaming settings only when an
            // index has been stored; a missing value (-1 default) leaves the settings untouched.
            var val = localSettings.GetValueOrDefault("MonitorHistoryRangeIndex", -1);
            if (val >= 0)
            {
                localSettings.Values["MonitorHistoryRangeIndex"] = val;
                localSettings.Save();
            }

            // Unsubscribes the handlers so the manager no longer calls into an unloaded plugin.
            if (HyperVManager != null)
            {
                HyperVManager.MonitorAlarm -= HyperVManager_MonitorAlarm;
                HyperVManager.OptimizerSettingsChanged -= HyperVManager_OptimizerSettingsChanged;
            }
        }
        #endregion

        #region UI Logic
        /// <summary>
        /// Selects vmInfo only if a VM with the same VmId is in the current _vmList; otherwise
        /// _selectedVm becomes null.
        /// </summary>
        private void SelectVm(VMInfo vmInfo)
        {
            // Three outcomes: null input gives null, an id absent from _vmList gives null, a match
            // keeps the passed vmInfo object rather than the list entry.
            _selectedVm = vmInfo == null ? null : _vmList.FirstOrDefault(p => p.VmId == vmInfo.VmId) == null ? null : vmInfo;
            // A VM that was asked for but not found shows an error: offline if it is not running,
            // otherwise no data. A null request (host view) goes straight to the info page.
            if (_selectedVm == null && vmInfo != null) SelectErrorPage(!vmInfo.IsRunning ? VmOffline : NoVmDataAvailable);
            else wizardPages1.SelectTab(TabPageInfo);
        }

        /// <summary>
        /// Rebuilds both alarm lists from the manager's notifications for the current host,
        /// applying the host-view filter row to the host list and the VM-view row to the VM list.
        /// </summary>
        private void UpdateAlerts()
        {
            listViewAlerts.BeginUpdate();
            listViewVmAlarms.BeginUpdate();

            try
            {
                listViewAlerts.Items.Clear();
                listViewVmAlarms.Items.Clear();

                // Holding SyncNotificationList keeps the notification list and the filter grid,
                // which pictureBox1_Click toggles under the same lock, consistent during the scan.
                lock (HyperVManager.SyncNotificationList)
                {
                    foreach (AlarmContainer container in
                        HyperVManager.NotificationList
                            .Where(p => p.Notification.Source != null && p.Notification.Source.Uuid == _hostId.Key))
                    {
                        // _imageButtonState row 0 holds the host view's filters and row 1 the VM
                        // view's; true means hidden. Columns 0 and 1 toggle host and VM sources,
                        // columns 2-4 the levels: alerts (critical and error), warnings and
                        // information. The host list needs both the level and the source kind to
                        // be shown.
                        var levelColumn = Math.Max(2, (int)container.Level);
                        if (!_imageButtonState[0, levelColumn] && 
                            (!_imageButtonState[0, 0] && !container.IsVm || !_imageButtonState[0, 1] && container.IsVm))
                                listViewAlerts.Items.Add(container.ToListViewItem(false));

                        // The VM list takes only alarms of the selected VM, filtered by level
                        // alone; the source toggles in row 1 are not checked here.
                        if (_selectedVm != null && 
                            container.IsVm && container.VmId == _selectedVm.VmId && !_imageButtonState[1, levelColumn]) 
                                listViewVmAlarms.Items.Add(container.ToListViewItem(false));
                    }
                }

            }
            finally
            {
                listViewAlerts.EndUpdate();
                listViewVmAlarms.EndUpdate();
            }
        }

        private void SelectErrorPage(string message)
        {
            labelError.Text = message;
            wizardPages1.SelectTab(TabPageError);
        }

        /// <summary>
        /// Replaces the tab pages with those in _pages whose Item3 tag is in tabPages, keeping
        /// _pages order.
        /// </summary>
        private void AddTabControlPages(string[] tabPages)
        {
            // Detaching the handler keeps the clear and AddRange from firing a history load for
            // each page change.
            tabControl1.SelectedIndexChanged -= tabControl1_SelectedIndexChanged;
            tabControl1.TabPages.Clear();
            tabControl1.TabPages.AddRange(_pages.Where(p => tabPages.Contains(p.Item3)).Select(p => p.Item1).ToArray());
            tabControl1.SelectedIndexChanged += tabControl1_SelectedIndexChanged;
        }
        #endregion
         
        #region Handlers
        /// <summary>
        /// Runs on the UI thread via BeforeObjectChanged; any OperationCanceledException, from a
        /// token check or the cancelled worker task, ends the reload silently in the catch.
        /// </summary>
        private async void Reload()
        {
            try
            {
                // Token of the current _cts; it is replaced below only when the host changes.
                CancellationToken ct = _cts.Token;

                if (!await HyperVManager.CheckMonitorDatabaseConnectionAsync(GetName()))
                {
                    SelectErrorPage(HyperVManager.LastMonitorDatabaseConnectionError);
                    return;
                }

                var host = View.GetSelected<Host>();
                VMInfo vmInfo;
                // No host selected means a VM is selected: the VM tab set is shown and its host
                // becomes the host to compare with _hostId.
                if (host == null)
                {
                    vmInfo = View.GetSelected<VMInfo>();
                    if (vmInfo == null) return;
                    if (!vmInfo.IsRunning)
                    {
                        SelectErrorPage(VmOffline);
                        return;
                    }

                    _selectedVm = vmInfo;
                    host = vmInfo.Host;

                    ct.ThrowIfCancellationRequested();
                    wizardPages1.SelectTab(TabPageInfo);
                    AddTabControlPages(new[] { TagAll, TagVm });

                    ct.ThrowIfCancellationRequested();
                    ResetCharts();
                }
                else
                {
                    // Host view: clears the VM selection and adds one chart tab per disk counter
                    // reported for the host.
                    if (!host.IsAvailable())
                    {
                        SelectErrorPage(HostOffline);
                        return;
                    }

                    _selectedVm = null;
                    vmInfo = null;

                    ct.ThrowIfCancellationRequested();
                    wizardPages1.SelectTab(TabPageInfo);
                    AddTabControlPages(new[] { TagAll, TagHost });

                    ct.ThrowIfCancellationRequested();
                    ResetCharts();

                    Dictionary<CounterType, string> hostDiskCounterInfo = HyperVManager.GetDiskCounterInfo(host.Uuid);

                    ct.ThrowIfCancellationRequested();
                    IEnumerable<KeyValuePair<string, ChartTabPageControl>> diskPageChartControlsInfo = hostDiskCounterInfo
                        .Select(
                            di =>
                                new KeyValuePair<string, ChartTabPageControl>(
                                    string.Format("Disk '{0}'", di.Value),
                                    new ChartTabPageControl
                                    {
                                        Dock = DockStyle.Fill,
                                        ChartTitle = "Disk Allocated Space (%)",
                                        Plugin = this,
                                        CounterType = di.Key,
                                    }));
                    foreach (var diskPageControlInfo in diskPageChartControlsInfo)
                    {
                        TabPage tabPage = new TabPage(diskPageControlInfo.Key.Replace(Environment.NewLine, " "))
                        {
                            Tag = diskPageControlInfo.Value.CounterType + ":Host", 
                        };
                        tabPage.Controls.Add(diskPageControlInfo.Value);
                        tabControl1.TabPages.Add(tabPage);
                    }
                }
                if (host != null && host.Uuid == Guid.Empty)
                {
                    SelectErrorPage("Invalid data.");
                    return;
                }

                // Same host as last time: the cached VM list and performance data are reused, and
                // only the VM selection, chart and alarms are refreshed.
                if (host != null && host.Uuid == _hostId.Key)
                {
                    SelectVm(vmInfo);
                    if (vmInfo != null) {
                        UpdateVmChart(_cts.Token); 
                        UpdateAlerts();
                    }

                    return;
                }

                // New host: cancels work tied to the old token before replacing the source, so a
                // late result from the previous host cannot overwrite the new state.
                _cts.Cancel();
                _cts = new CancellationTokenSource();
                ct = _cts.Token;
                _hostId = new KeyValuePair<Guid, string>(host.Uuid, host.ToString());

                // The VM list is fetched off the UI thread; awaiting returns here on the UI
                // context, and cancellation surfaces as OperationCanceledException.
                await Task.Run(() => UpdateVmList(host, ct), ct);
                ct.ThrowIfCancellationRequested();

                // SelectVm needs the rebuilt _vmList, so it is queued only after the worker task
                // finished.
                _uiFactory.StartNew(() =>
                {
                    SelectVm(vmInfo);
                    UpdateAlerts();
                }, ct);
                FillLiveCharts();
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Runs on a worker thread. Replaces _vmList and gives each non-stopped VM an empty
        /// performance list keyed by VmId; a repeated VmId would make Dictionary.Add throw.
        /// </summary>
        private void UpdateVmList(Host host, CancellationToken ct)
        {
            VmList vmInfos = HyperVManager.ListAllVmInfo(host);
            ct.ThrowIfCancellationRequested();

            _vmList.Clear();
            // A new dictionary rather than Clear, so code still holding the old one keeps its
            // contents.
            _vmPerformance = new Dictionary<Guid, List<VmMonitorDataContainer>>();
            if (vmInfos.VmInfoList != null)
            {
                foreach (var vmInfo in vmInfos.VmInfoList.Where(p => !p.IsStopped))
                {
                    ct.ThrowIfCancellationRequested();
                    _vmList.Add(vmInfo);
                    _vmPerformance.Add(vmInfo.VmId, new List<VmMonitorDataContainer>());
                }
            }
        }

        public async override void BeforeObjectChanged(bool isActive)
        {
            if (!isActive) return;
            // Reload is async void, so the task from StartNew completes when Reload reaches its
            // first pending await, not when the reload is done.
            await _uiFactory.StartNew(Reload);
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo's index is cast straight to CounterType, so its item order must follow the
            // enum's values.
            _vmSorting = (CounterType)comboBox1.SelectedIndex;
            UpdateVmTop();
        }
        #endregion

        #region UI logic
        /// <summary>
        /// Editors tagged "From" get fromDateTime; every other editor, whatever its tag, gets
        /// toDateTime.
        /// </summary>
        internal static void SetDateEditControls(IEnumerable<DateEdit> dateEditControls, DateTime fromDateTime, DateTime toDateTime)
        {
            foreach (var ctrl in dateEditControls)
                ctrl.DateTime = ctrl.Tag.ToString() == "From" ? fromDateTime : toDateTime;
        }

        /// <summary>
        /// Puts the charts back to a default state after a selection change: first tab selected,
        /// history charts cleared, range combos set to the stored index, dates set to the last 24
        /// hours.
        /// </summary>
        private void ResetCharts()
        {
            FillCharts(null, CancellationToken.None);
            UpdateConstantLines();
            tabControl1.SelectTab(0);

            // Collects the controls of pages whose TabIndex is above zero, which are the pages
            // reset here.
            var ctrls =
                tabControl1.TabPages.Cast<TabPage>().Where(p => p.TabIndex > 0).SelectMany(p => p.Controls.Cast<Control>()).ToArray();

            foreach (var chart in ctrls.OfType<ChartControl>()) ClearChart(chart);

            // Defaults to index 1, the one-day range in GetValueFromCombo.
            var val = ApplicationData.Current.RoamingSettings.GetValueOrDefault("MonitorHistoryRangeIndex", 1);

            foreach (var combo in ctrls.OfType<ComboBox>()) SilentChangeComboSelectedIndex(combo, val);

            var toDateTime = DateTime.Now;
            var fromDateTime = toDateTime - TimeSpan.FromDays(1);
            // Dates always cover the last day here, even when the stored combo index is a
            // different range.
            SetDateEditControls(ctrls.OfType<DateEdit>(), fromDateTime, toDateTime);
        }

        /// <summary>
        /// Sets the index without running comboBox_SelectedIndexChanged, which would store the
        /// index and start a history load.
        /// </summary>
        internal void SilentChangeComboSelectedIndex(ComboBox combo, int newSelectedIndex)
        {
            combo.SelectedIndexChanged -= comboBox_SelectedIndexChanged;
            combo.SelectedIndex = newSelectedIndex;
            combo.SelectedIndexChanged += comboBox_SelectedIndexChanged;
        }

        #endregion

        #region Performance Load Logic

        /// <summary>
        /// Maps combo indexes 0-5 to one hour, one day, 7 days, 31 days, 365 days and
        /// TimeSpan.MaxValue, which callers treat as the whole history from DateTime.MinValue; any
        /// other index, including -1, gives one day.
        /// </summary>
        internal static TimeSpan GetValueFromCombo(ComboBox combo)
        {
            switch (combo.SelectedIndex)
            {
                case 0: return TimeSpan.FromHours(1);
                case 1: return TimeSpan.FromDays(1);
                case 2: return TimeSpan.FromDays(7);
                case 3: return TimeSpan.FromDays(31);
                case 4: return TimeSpan.FromDays(365);
                case 5: return TimeSpan.MaxValue;
                default: return TimeSpan.FromDays(1);
            }
        }

        /// <summary>
        /// Finds the tab's "From" and "To" date editors and its first chart; First throws if any is
        /// missing.
        /// </summary>
        private void LoadHistoryData(TabPage tabPage, string counterType)
        {
            DateEdit fromControl = tabPage.Controls.OfType<DateEdit>().First(p => p.Tag.ToString() == "From");
            DateEdit toControl = tabPage.Controls.OfType<DateEdit>().First(p => p.Tag.ToString() == "To");
            ChartControl chart = tabPage.Controls.OfType<ChartControl>().First();

            LoadHistoryData(fromControl, toControl, chart, counterType);
        }

        /// <summary>
        /// Loads approximated history for one counter of the current host, or of the selected VM
        /// when one is set (Guid.Empty otherwise), and plots it on the chart's first series.
        /// </summary>
        internal void LoadHistoryData(DateEdit fromControl, DateEdit toControl, ChartControl chart, string counterType)
        {
            CancellationToken ct = _cts.Token;

            var fromTime = fromControl.DateTime;
            var toTime = toControl.DateTime;

            // An empty or reversed range shows a message and leaves the chart as it was.
            if (fromTime >= toTime)
            {
                MessageBox.Show(InvalidDateTime);
                return;
            }

            // counterType must be a CounterType member name; Enum.Parse throws otherwise.
            var counter = (CounterType)Enum.Parse(typeof(CounterType), counterType);

            List<HostMonitorHistoryContainer.ApproxContainer> performance = HyperVManager.GetMonitorHistoryData(fromTime, toTime,
                counter, _hostId.Key, _selectedVm?.VmId ?? Guid.Empty);

            // Stays true only while every plotted value is zero; it then fixes the Y axis to 0-100
            // instead of auto-scaling.
            var isServerHistoric = true;

            chart.BeginInit();
            try
            {
                chart.Series[0].Points.Clear();
                chart.Series[1].Points.Clear();
                var isInsideVm = _selectedVm != null;

                // With zero or one container there is no next point to measure an interval, so
                // each is plotted once at its own From time and the flag is not cleared.
                if (performance.Count < 2)
                {
                    foreach (var p in performance)
                        chart.Series[0].Points.Add(new SeriesPoint(p.From, HistoryPointContainer.ValidatePerfValue(p.Ratios.GetApproximatedValue(p.From.ToOADate()), counter, isInsideVm)));
                }
                else
                {
                    // The last container only marks the end of the previous interval and is not
                    // plotted itself.
                    for (var i = 0; i < performance.Count - 1; i++)
                    {
                        ct.ThrowIfCancellationRequested();
                        var cur = performance[i];
                        var interval = (performance[i + 1].From - cur.From).TotalSeconds;
                        // Each interval is sampled at its start and midpoint: containers at 10:00
                        // and 10:10 give 600 s, step 300 s, so points at 10:00 and 10:05.
                        var step = interval / 2;
                        for (var k = 0; k < 2; k++)
                        {
                            var from = cur.From + TimeSpan.FromSeconds(k * step);
                            var xVal = from.ToOADate();
                            var val = HistoryPointContainer.ValidatePerfValue(cur.Ratios.GetApproximatedValue(xVal), counter, isInsideVm);
                            isServerHistoric &= val == 0;
                            chart.Series[0].Points.Add(new SeriesPoint(from, new[] { val }));
                        }
                    }
                }
            }
            finally
            {
                chart.EndInit();
            }
            ct.ThrowIfCancellationRequested();

            AddTotalTrend(counter, chart);

            // Fixed 0-100 range for all-zero or single-point data; otherwise the axis scales to
            // the data.
            var range = ((XYDiagram)chart.Diagram).AxisY.VisualRange;
            if (isServerHistoric) range.SetMinMaxValues(0, 100);
            else range.Auto = true;
        }

        private void buttonLoad_Click(object sender, EventArgs e)
        {
            // Finds the _pages entry whose TabPage is the sender's parent; the combo handler also
            // passes itself as sender, which works because it sits on the same page.
            Tuple<TabPage, string, string> page = _pages.First(p => p.Item1 == (TabPage)((Control)sender).Parent);
            LoadHistoryData(page.Item1, page.Item2);
        }

        /// <summary>
        /// The box's Tag is the filter column 0-4; the row is 0 in the host view and 1 when a VM is
        /// selected.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            var box = (PictureBox) sender;
            var imageButtonId = int.Parse(box.Tag.ToString());
            int sel = _selectedVm == null ? 0 : 1;

            lock (HyperVManager.SyncNotificationList)
            {
                var state = _imageButtonState[sel, imageButtonId];
                // Image index is the column for a filter that was hidden and is now shown, or
                // column + 5 for one that is now hidden.
                box.Image = imageListButtons.Images[imageButtonId + (state ? 0 : 5)];
                _imageButtonState[sel, imageButtonId] = !state;
            }

            UpdateAlerts();
        }


        /// <summary>
        /// Runs when the user changes a range combo: stores the index, recomputes the page's dates
        /// and reloads through buttonLoad_Click.
        /// </summary>
        private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {

            Control[] ctrls = ((Control)sender).Parent.Controls.Cast<Control>().ToArray();

            var toDateTime = DateTime.Now;
            var comboBox = ctrls.OfType<ComboBox>().First();
            // Only changes the in-memory settings value; saving happens in OnUnload.
            ApplicationData.Current.RoamingSettings.Values["MonitorHistoryRangeIndex"] = comboBox.SelectedIndex;
            var interval = GetValueFromCombo(comboBox);
            // The TimeSpan.MaxValue "all" range starts at DateTime.MinValue, since subtracting
            // MaxValue from now would overflow.
            var fromDateTime = interval == TimeSpan.MaxValue ? DateTime.MinValue : toDateTime - interval;
            ctrls.OfType<DateEdit>().First(p => p.Tag.ToString() == "From").DateTime = fromDateTime;
            ctrls.OfType<DateEdit>().First(p => p.Tag.ToString() == "To").DateTime = toDateTime;
            buttonLoad_Click(sender, new EventArgs());
        }

        private void FilterButtonMouseEnter(object sender, EventArgs e)
        {
            var b = (PictureBox)sender;
            toolTipFilterButton.SetToolTip(b, GetTooltipText(int.Parse((string)b.Tag)));
        }

        private void FilterButtonMouseLeave(object sender, EventArgs e)
        {
            toolTipFilterButton.Hide(((Control)sender));
        }

        /// <summary>
        /// Tags 0-4 match the filter columns of _imageButtonState; any other tag gets no tooltip.
        /// </summary>
        private static string GetTooltipText(int tag)
        {
            switch (tag)
            {
                case 0: return "Show host alarms";
                case 1: return "Show VM alarms";
                case 2: return "Show alerts";
                case 3: return "Show warnings";
                case 4: return "Show information";
                default: return string.Empty;
            }
        }

        

        /// <summary>
        /// Returns the part of the page Tag before the first ':', the whole Tag if it has none, or
        /// null if the Tag is missing or empty.
        /// </summary>
        private string GetCounterTypeFromTabPage(TabPage tabPage)
        {
            if (string.IsNullOrEmpty(tabPage.Tag?.ToString())) return null;
            string[] tagInfo = tabPage.Tag.ToString().Split(':');
            return tagInfo[0];
        }

        /// <summary>
        /// Loads data for the newly selected tab: the total tab is skipped, disk chart tabs do
        /// their own initial load, and any other tab gets the stored range applied before its
        /// history is loaded.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            TabPage tabPage = tabControl1.SelectedTab;
            string counterType = GetCounterTypeFromTabPage(tabPage);

            if (counterType == TotalCounterType) return;

            var existedChartControl = tabPage.Controls.OfType<ChartTabPageControl>().FirstOrDefault();
            if (existedChartControl != null)
            {
                existedChartControl.InitialLoad();
                return;
            }

            ComboBox comboBox = tabPage.Controls.OfType<ComboBox>().First();

            var val = ApplicationData.Current.RoamingSettings.GetValueOrDefault("MonitorHistoryRangeIndex", 1);
            // Set silently so the combo handler does not start a second load before the one below.
            SilentChangeComboSelectedIndex(comboBox, val);

            var toDateTime = DateTime.Now;
            var interval = GetValueFromCombo(comboBox);
            var fromDateTime = interval == TimeSpan.MaxValue ? DateTime.MinValue : toDateTime - interval;

            SetDateEditControls(tabPage.Controls.OfType<DateEdit>(), fromDateTime, toDateTime);
            LoadHistoryData(tabPage, counterType);
        }
        #endregion

        /// <summary>
        /// Disposes the designer's component container when disposing is true, then defers to the
        /// base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
