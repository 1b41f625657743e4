using System;
using System.Globalization;

namespace LorreTro.VirtualFirewall.CommonDataTypes {
    public static class DateExtensions {
        public static int GetDayOfMonth(this DateTime date) {
            return GetDayOfMonth(date, CultureInfo.InvariantCulture);
        }

        public static int GetWeekNumber(this DateTime date) {
            return GetWeekNumber(date, CultureInfo.InvariantCulture);
        }

        public static int GetWeekNumberOfMonth(this DateTime date) {
            return GetWeekNumberOfMonth(date, CultureInfo.InvariantCulture);
        }

        public static int GetDayOfMonth(this DateTime date, CultureInfo culture) {
            return culture.Calendar.GetDayOfMonth(date);
        }

        public static int GetWeekNumber(this DateTime date, CultureInfo culture) {
            return culture.Calendar.GetWeekOfYear(date, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek);
        }

        public static int GetWeekNumberOfMonth(this DateTime date, CultureInfo culture) {
            // Week index within the month, counted from 1: the date's week of year minus the week
            // of the 1st, plus one. The 1st is looked up with the same culture passed in.
            return GetWeekNumber(date, culture) - GetWeekNumber(new DateTime(date.Year, date.Month, 1), culture) + 1;
        }

        public static DateTime GetLastDayOfMonth(this DateTime date) {
            // Go to the 1st, add a month and step back a day, so month lengths and leap years come
            // from DateTime; for any day in February 2024 this gives February 29.
            return new DateTime(date.Year, date.Month, 1).AddMonths(1).AddDays(-1);
        }
    }
}
