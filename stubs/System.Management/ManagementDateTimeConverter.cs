// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// DMTF date-time (yyyymmddHHMMSS.mmmmmmsUUU) and interval (ddddddddHHMMSS.mmmmmm:000) strings.
using System.Globalization;

namespace System.Management
{
	public sealed class ManagementDateTimeConverter
	{
		private ManagementDateTimeConverter()
		{
		}

		public static DateTime ToDateTime(string dmtfDate)
		{
			if (dmtfDate == null) throw new ArgumentNullException(nameof(dmtfDate));
			if (dmtfDate.Length != 25) throw new ArgumentOutOfRangeException(nameof(dmtfDate));
			try
			{
				int year = Part(dmtfDate, 0, 4, DateTime.MinValue.Year);
				int month = Part(dmtfDate, 4, 2, 1);
				int day = Part(dmtfDate, 6, 2, 1);
				int hour = Part(dmtfDate, 8, 2, 0);
				int minute = Part(dmtfDate, 10, 2, 0);
				int second = Part(dmtfDate, 12, 2, 0);
				int micro = Part(dmtfDate, 15, 6, 0);
				string offsetText = dmtfDate.Substring(22, 3);
				var local = new DateTime(year, month, day, hour, minute, second).AddTicks(micro * 10L);
				if (offsetText == "***") return local;
				int offset = int.Parse(offsetText, CultureInfo.InvariantCulture) * (dmtfDate[21] == '-' ? -1 : 1);
				// The text is in its own offset; the result is local time, as on Windows.
				var utc = local.AddMinutes(-offset);
				return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
			}
			catch (FormatException)
			{
				throw new ArgumentOutOfRangeException(nameof(dmtfDate));
			}
		}

		private static int Part(string s, int start, int length, int otherwise)
		{
			string p = s.Substring(start, length);
			return p.Trim('*').Length == 0 ? otherwise : int.Parse(p, CultureInfo.InvariantCulture);
		}

		public static string ToDmtfDateTime(DateTime date)
		{
			var local = date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
			int offset = (int)TimeZone.CurrentTimeZone.GetUtcOffset(local).TotalMinutes;
			long micro = (local.Ticks % TimeSpan.TicksPerSecond) / 10;
			return local.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "." + micro.ToString("D6", CultureInfo.InvariantCulture)
				+ (offset < 0 ? "-" : "+") + Math.Abs(offset).ToString("D3", CultureInfo.InvariantCulture);
		}

		public static TimeSpan ToTimeSpan(string dmtfTimespan)
		{
			if (dmtfTimespan == null) throw new ArgumentNullException(nameof(dmtfTimespan));
			if (dmtfTimespan.Length != 25 || dmtfTimespan.Substring(21) != ":000") throw new ArgumentOutOfRangeException(nameof(dmtfTimespan));
			try
			{
				int days = int.Parse(dmtfTimespan.Substring(0, 8), CultureInfo.InvariantCulture);
				int hours = int.Parse(dmtfTimespan.Substring(8, 2), CultureInfo.InvariantCulture);
				int minutes = int.Parse(dmtfTimespan.Substring(10, 2), CultureInfo.InvariantCulture);
				int seconds = int.Parse(dmtfTimespan.Substring(12, 2), CultureInfo.InvariantCulture);
				int micro = int.Parse(dmtfTimespan.Substring(15, 6), CultureInfo.InvariantCulture);
				return new TimeSpan(days, hours, minutes, seconds) + TimeSpan.FromTicks(micro * 10L);
			}
			catch (FormatException)
			{
				throw new ArgumentOutOfRangeException(nameof(dmtfTimespan));
			}
		}

		public static string ToDmtfTimeInterval(TimeSpan timespan)
		{
			if (timespan < TimeSpan.Zero || timespan.Days > 99999999) throw new ArgumentOutOfRangeException(nameof(timespan));
			long micro = (timespan.Ticks % TimeSpan.TicksPerSecond) / 10;
			return timespan.Days.ToString("D8", CultureInfo.InvariantCulture) + timespan.Hours.ToString("D2", CultureInfo.InvariantCulture)
				+ timespan.Minutes.ToString("D2", CultureInfo.InvariantCulture) + timespan.Seconds.ToString("D2", CultureInfo.InvariantCulture)
				+ "." + micro.ToString("D6", CultureInfo.InvariantCulture) + ":000";
		}
	}
}
