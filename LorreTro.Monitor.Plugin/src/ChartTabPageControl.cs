using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using LorreTro.Helpers.Storage;
using LorreTro.HyperVManager;
using LorreTro.Virtualization.Performance;

namespace LorreTro.Monitor.Plugin
{
    /// <summary>
    /// A history page of its own for one counter (a host disk's allocated space): a range combo,
    /// From/To dates, a Load button and a chart with the trend, drawn by the plug-in's history
    /// loader.
    /// </summary>
    internal class ChartTabPageControl : UserControl
    {
        private const string RangeIndexSetting = "MonitorHistoryRangeIndex";

        private readonly Label labelTitle;
        private readonly Label labelFrom;
        private readonly Label labelTo;
        private readonly DateEdit dateEditFrom;
        private readonly DateEdit dateEditTo;
        private readonly ComboBox comboBoxRange;
        private readonly Button buttonLoad;
        private readonly ChartControl chartControl;
        private bool _loaded;

        public ChartTabPageControl()
        {
            labelTitle = new Label { Location = new Point(6, 8), AutoSize = true };
            comboBoxRange = new ComboBox { Location = new Point(6, 30), Size = new Size(120, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            comboBoxRange.Items.AddRange(new object[] { "Last hour", "Last day", "Last week", "Last month" });
            if (!DatabaseOperator.IsSqlite(LorreTro.HyperVManager.HyperVManager.MonitorDatabase))
                comboBoxRange.Items.AddRange(new object[] { "Last year", "Show all data" });
            labelFrom = new Label { Location = new Point(136, 33), AutoSize = true, Text = "From:" };
            dateEditFrom = new DateEdit { Location = new Point(176, 30), Size = new Size(160, 21), Tag = "From" };
            labelTo = new Label { Location = new Point(346, 33), AutoSize = true, Text = "To:" };
            dateEditTo = new DateEdit { Location = new Point(376, 30), Size = new Size(160, 21), Tag = "To" };
            buttonLoad = new Button { Location = new Point(546, 29), Size = new Size(75, 23), Text = "Load" };
            chartControl = new ChartControl
            {
                Location = new Point(6, 58),
                Size = new Size(615, 300),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            chartControl.Series.Add(new Series("Allocated space", ViewType.Line));
            chartControl.Series.Add(new Series("Trend", ViewType.Line));

            comboBoxRange.SelectedIndexChanged += comboBoxRange_SelectedIndexChanged;
            buttonLoad.Click += (s, e) => LoadHistory();

            Controls.AddRange(new Control[] { labelTitle, comboBoxRange, labelFrom, dateEditFrom, labelTo, dateEditTo, buttonLoad, chartControl });
            Size = new Size(627, 364);
        }

        public string ChartTitle
        {
            get => labelTitle.Text;
            set => labelTitle.Text = value;
        }

        public MonitorPlugin Plugin { get; set; }

        public CounterType CounterType { get; set; }

        public void UpdateConstantLines()
        {
            Plugin.UpdateConstantLines(CounterType, chartControl);
        }

        /// <summary>
        /// The first time the page shows: the stored range, its thresholds and its history.
        /// </summary>
        public void InitialLoad()
        {
            if (_loaded)
                return;
            _loaded = true;

            comboBoxRange.SelectedIndexChanged -= comboBoxRange_SelectedIndexChanged;
            comboBoxRange.SelectedIndex = ApplicationData.Current.RoamingSettings.GetValueOrDefault(RangeIndexSetting, 1);
            comboBoxRange.SelectedIndexChanged += comboBoxRange_SelectedIndexChanged;
            SetRange();
            UpdateConstantLines();
            LoadHistory();
        }

        private void SetRange()
        {
            var toDateTime = DateTime.Now;
            var interval = MonitorPlugin.GetValueFromCombo(comboBoxRange);
            MonitorPlugin.SetDateEditControls(new[] { dateEditFrom, dateEditTo },
                interval == TimeSpan.MaxValue ? DateTime.MinValue : toDateTime - interval, toDateTime);
        }

        private void LoadHistory()
        {
            Plugin.LoadHistoryData(dateEditFrom, dateEditTo, chartControl, CounterType.ToString());
        }

        private void comboBoxRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Kept in memory like the plug-in's own ranges; the plug-in saves it on unload.
            ApplicationData.Current.RoamingSettings.Values[RangeIndexSetting] = comboBoxRange.SelectedIndex;
            SetRange();
            LoadHistory();
        }
    }
}
