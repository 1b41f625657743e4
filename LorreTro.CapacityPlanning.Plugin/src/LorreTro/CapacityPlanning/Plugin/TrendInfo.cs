/*
 * Describes the utilization trend of one performance counter on a host, and optionally on a VM or
 * disk resource, and renders it as an icon and a line of text. The public constructor turns a
 * numeric difference into a TrendLevel and keeps a two-element utilization array, with the current
 * value first and the forecast second. TimeToAlert, the trend image and the text from
 * GetTrendInfoText are all worked out on read from those stored values rather than stored
 * themselves.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using static LorreTro.Manager.Tools.Images;
using LorreTro.Virtualization.Performance;

namespace LorreTro.CapacityPlanning.Plugin
{
    enum CounterTime
    {
        Current,
        Forecast,
    }

    enum TrendLevel
    {
        Unknown,
        Stable,
        Up,
        Down,
        Count
    }

    class TrendInfo
    {
        /// <summary>
        /// Index 0 holds the current value and index 1 the forecast; when this is null, both
        /// utilization properties return null.
        /// </summary>
        private readonly PerformanceCounterValue[] _utilization;

        /// <summary>
        /// Chains to the private constructor first, so TrendLevel is derived from diff before the
        /// array and alert level are stored; an omitted vmId becomes Guid.Empty.
        /// </summary>
        public TrendInfo(Guid hostUid, CounterType counterType, PerformanceCounterValue[] utilization, double diff, EventLevels alertLevel, string diskResourceDescription = null, Guid vmId = new Guid())
            : this(hostUid, counterType, GetTrendLevel(diff), diskResourceDescription, vmId)
        {
            _utilization = utilization;
            AlertLevel = alertLevel;
        }

        private TrendInfo(Guid hostUid, CounterType counterType, TrendLevel trendLevel, string diskResourceDescription = null, Guid vmId = new Guid())
        {
            HostUid = hostUid;
            CounterType = counterType;
            TrendLevel = trendLevel;
            DiskResourceDescription = diskResourceDescription;
            VmId = vmId;
        }
        public Guid HostUid { get; }
        public CounterType CounterType { get; }
        public PerformanceCounterValue CurrentUtilization { get { return _utilization?[0]; } }
        public PerformanceCounterValue ForeCastUtilization { get { return _utilization?[1]; } }
        /// <summary>
        /// Gives zero unless the alert level is not Normal, a forecast exists and its time is still
        /// ahead; a forecast dated three hours from now yields about three hours.
        /// </summary>
        public TimeSpan TimeToAlert
        {
            get
            {
                return AlertLevel != EventLevels.Normal && ForeCastUtilization != null && ForeCastUtilization.DateTime > DateTime.Now
                    ? (ForeCastUtilization.DateTime - DateTime.Now)
                    : new TimeSpan();
            }
        }
        /// <summary>
        /// Counter types numbered below 100 show their enum name, while higher ones show the disk
        /// resource description, which may be null.
        /// </summary>
        public string CounterTypeText { get { return (int)CounterType < 100 ? CounterType.ToString() : DiskResourceDescription; } }
        public TrendLevel TrendLevel { get; }
        public EventLevels AlertLevel { get; }
        public Guid VmId { get; private set; }
        public string DiskResourceDescription { get; }

        public Image Trend { get { return GetTrendImage(TrendLevel); } }

        private static Image GetTrendImage(TrendLevel trendLevel)
        {
            // Unknown and Count match no case, so they keep this default icon value.
            IconTrends icon = default(IconTrends);
            switch (trendLevel)
            {
                case TrendLevel.Stable: icon = IconTrends.Stable; break;
                case TrendLevel.Up: icon = IconTrends.Up; break;
                case TrendLevel.Down: icon = IconTrends.Down; break;
            }
            return Images.GetTrendsImage(icon);
        }

        private static TrendLevel GetTrendLevel(double diff)
        {
            // A diff within double.Epsilon of zero counts as Stable, -0.5 gives Down and 2.0 gives
            // Up; NaN fails every comparison and ends as Unknown.
            if (Math.Abs(0 - diff) < double.Epsilon || (Math.Abs(diff) < double.Epsilon))
                return TrendLevel.Stable;
            if (diff < 0)
                return TrendLevel.Down;
            if (diff > 0)
                return TrendLevel.Up;
            return TrendLevel.Unknown;
        }


        public static string GetTrendInfoText(IDCInfo info, TrendInfo trendInfo)
        {
            var sb = new StringBuilder();

            // One line is written per host whose Uuid matches, so a host uid with no match yields
            // an empty string.
            var hosts = info.GetAllHosts().Where(h => h.Uuid == trendInfo.HostUid);

            foreach (var host in hosts)
            {
                // Without utilization data or a known trend, the short format is used, which never
                // reads the current or forecast values.
                if (trendInfo._utilization == null || trendInfo.TrendLevel == TrendLevel.Unknown)
                {
                    sb.AppendFormat("Host: {0} (Id: {1}) Counter: {2} Trend: {3}", host.TextName,
                        trendInfo.HostUid, trendInfo.CounterTypeText,
                        trendInfo.TrendLevel);
                }
                else
                {
                    // F0 rounds both values to whole numbers, so 73.6 prints as 74.
                    sb.AppendFormat("Host: {0} (Id: {1}) Counter: {2} Trend: {3}, Current: {4:F0} Forecast: {5:F0} TimeToAlert: {6} AlertLevel: {7}",
                        host.TextName, trendInfo.HostUid, trendInfo.CounterTypeText,
                        trendInfo.TrendLevel, trendInfo.CurrentUtilization.PerfValue, trendInfo.ForeCastUtilization.PerfValue, 
                        trendInfo.TimeToAlert, trendInfo.AlertLevel);
                }

                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
