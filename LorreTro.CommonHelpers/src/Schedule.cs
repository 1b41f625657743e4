/*
 * Defines serializable schedule data and computes when a schedule runs next. A Schedule holds
 * optional start, end, last-run and next-run times and one recurrence pattern in
 * ScheduleDefinition.Item. Pack and Unpack turn a Schedule into XML text and back, and the
 * DataContract attributes let the same types go through data-contract serialization.
 * CalculateNextTime takes a starting point from LastRunTime, StartDateTime or the current time and
 * moves it forward by the pattern until it passes the current time. It writes NextRunTime, and
 * sets State to Expired when no time is found or the result falls after EndDateTime. Private
 * helpers test the month, day of week, week of month and day list; TryParseDays validates the same
 * day-list syntax that CheckDaysRange reads.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using LorreTro.CommonHelpers;
using DateExtensions = LorreTro.VirtualFirewall.CommonDataTypes.DateExtensions;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;


namespace LorreTro.CommonHelpers
{
    [Serializable()]
    [DataContract]
    public class MonthlyRecurrence : RecurrencePattern
    {
        /// <summary>
        /// Day-of-month list read by CheckDaysRange, with items separated by semicolons or commas,
        /// each a single day or a range such as "1-5;15,20".
        /// </summary>
        [DataMember]
        [XmlAttribute()]
        public string Days;

        [DataMember]
        [XmlElement()]
        public MonthsOfYearSelector MonthsOfYear;
    }

    [Serializable()]
    [DataContract]
    public class MonthlyDOWRecurrence : RecurrencePattern
    {
        [DataMember]
        [XmlElement()]
        public DaysOfWeekSelector DaysOfWeek;

        [DataMember]
        [XmlElement()]
        public MonthsOfYearSelector MonthsOfYear;

        [DataMember]
        [XmlAttribute()]
        public WeekNumber WhichWeek;

        /// <summary>
        /// Follows the XmlSerializer convention for a member named with the suffix Specified: it
        /// decides whether WhichWeek is written and records whether it was present.
        /// CalculateNextTime applies WhichWeek only when this is true.
        /// </summary>
        [DataMember]
        [XmlAttribute()]
        public bool WhichWeekSpecified;
    }

    [Serializable()]
    [DataContract]
    public class ScheduleDefinition
    {
        /// <summary>
        /// The XML element name decides which concrete pattern is read back, and the runtime type
        /// decides which name is written. A RecurrencePattern subclass not listed here has no
        /// mapping.
        /// </summary>
        [DataMember]
        [XmlElement("DailyRecurrence", typeof(DailyRecurrence))]
        [XmlElement("WeeklyRecurrence", typeof(WeeklyRecurrence))]
        [XmlElement("MonthlyDOWRecurrence", typeof(MonthlyDOWRecurrence))]
        [XmlElement("MinuteRecurrence", typeof(MinuteRecurrence))]
        [XmlElement("MonthlyRecurrence", typeof(MonthlyRecurrence))]
        public RecurrencePattern Item;
    }

    [Serializable()]
    [DataContract]
    public class Schedule
    {
        /// <summary>
        /// The parameterless constructor gives each new Schedule a fresh Guid. Unpack runs that
        /// constructor first and then replaces Id with the stored attribute when one is present.
        /// </summary>
        [DataMember]
        [XmlAttribute()]
        public Guid Id;

        [DataMember]
        [XmlAttribute()]
        public string Name;

        [DataMember]
        [XmlAttribute()]
        public string Description;

        [DataMember]
        [XmlElement()]
        public DateTime? LastRunTime;

        [DataMember]
        [XmlElement()]
        public DateTime? NextRunTime;

        [DataMember]
        [XmlElement()]
        public ScheduleDefinition Definition;

        [DataMember]
        [XmlAttribute()]
        public SchedulingState State;

        [DataMember]
        [XmlElement()]
        public DateTime? StartDateTime;

        [DataMember]
        [XmlElement()]
        public DateTime? EndDateTime;

        /// <summary>
        /// Builds a new serializer on each call. Because the text goes through a StringWriter, the
        /// XML declaration names UTF-16 as the encoding.
        /// </summary>
        public string Pack()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Schedule));
            StringBuilder sb = new StringBuilder();
            StringWriter writer = new StringWriter(sb);
            xmlSerializer.Serialize(writer, this);

            return sb.ToString();
        }

        /// <summary>
        /// Deserialize reports malformed XML by throwing InvalidOperationException.
        /// </summary>
        public static Schedule Unpack(string s)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Schedule));
            StringReader reader = new StringReader(s);
            return xmlSerializer.Deserialize(reader) as Schedule;
        }


        #region Public members

        public Schedule()
        {
            Id = Guid.NewGuid();
        }


        public Schedule(string name, string description)
            : this()
        {
            Name = name;
            Description = description;
        }

        #endregion

        /// <summary>
        /// Returns the next run time and stores it in NextRunTime, or returns DateTime.MaxValue
        /// with State set to Expired. Definition and its Item must be set: only
        /// InvalidOperationException is caught below.
        /// </summary>
        public DateTime CalculateNextTime()
        {
            DateTime scheduleTime;
            DateTime now;
            DateTime nowPlus5;

            try
            {
                now = DateTime.Now;
                // Moving now up to StartDateTime keeps any time before the schedule starts from
                // being chosen.
                if (StartDateTime != null && StartDateTime > now)
                    now = StartDateTime.Value;

                // Counting from the last run, or else from the start, keeps the results on the
                // schedule's own grid instead of drifting to whatever the current time is.
                scheduleTime = LastRunTime ?? StartDateTime ?? now;
                // Search horizon for the weekly and monthly scans: January 1 of the current year
                // plus five, or EndDateTime if that is earlier. The minute and daily loops do not
                // use it.
                nowPlus5 = new DateTime(now.Year + 5, 1, 1);
                if (EndDateTime != null && EndDateTime < nowPlus5)
                    nowPlus5 = EndDateTime.Value;

                if (Definition.Item is MinuteRecurrence)
                {
                    MinuteRecurrence mr = Definition.Item as MinuteRecurrence;
                        
                    // A MinutesInterval of zero or less never advances, so such a schedule has no
                    // next run.
                    if (mr.MinutesInterval <= 0)
                        throw new InvalidOperationException("Invalid MinuteRecurrence specified");
                    // For example, last run 10:00, interval 15 and now 10:40 step through 10:15
                    // and 10:30 to 10:45. A time exactly equal to now ends the loop and is
                    // returned.
                    while (scheduleTime < now)
                        scheduleTime = scheduleTime.AddMinutes(mr.MinutesInterval);
                }
                else if (Definition.Item is DailyRecurrence)
                {
                    DailyRecurrence dr = Definition.Item as DailyRecurrence;

                    // A DaysInterval of zero or less never advances, so such a schedule has no next
                    // run.
                    if (dr.DaysInterval <= 0)
                        throw new InvalidOperationException("Invalid DailyRecurrence specified");
                    // Whole-day steps keep the time of day of the starting point.
                    while (scheduleTime < now)
                        scheduleTime = scheduleTime.AddDays(dr.DaysInterval);
                }
                else if (Definition.Item is WeeklyRecurrence)
                {
                    WeeklyRecurrence wr = Definition.Item as WeeklyRecurrence;
                    bool ok = false;

                    // Finds the first day of the week that contains scheduleTime. It walks back
                    // one day at a time until GetWeekNumber changes, then steps forward one day.
                    DateTime periodStart = scheduleTime.Date;

                    Int32 weekNum = DateExtensions.GetWeekNumber(scheduleTime);
                    periodStart = scheduleTime.Date;

                    while (DateExtensions.GetWeekNumber(periodStart) == weekNum)
                        periodStart = periodStart.AddDays(-1);

                    periodStart = periodStart.AddDays(1);

                    do
                    {
                        ok = false;

                        DateTime l_dtNext7 = periodStart + new TimeSpan(7, 0, 0, 0);
                        // Tries each of the seven days at scheduleTime's time of day. The first
                        // one strictly after now that falls on a selected weekday wins.
                        for (DateTime dt = periodStart + scheduleTime.TimeOfDay; dt < l_dtNext7; dt = dt.AddDays(1))
                        {
                            if (dt > now && CheckDayOfWeek(dt, wr.DaysOfWeek))
                            {
                                ok = true;
                                scheduleTime = dt;
                                break;
                            }
                        }

                        // Jumps whole week periods, e.g. WeeksInterval 2 checks every other week.
                        // Zero or less checks the first week only.
                        periodStart = periodStart.AddDays(wr.WeeksInterval * 7);
                    }
                    while (!ok && periodStart < nowPlus5 && wr.WeeksInterval > 0);

                    // Reached when no selected day exists, or when none appears before the
                    // horizon.
                    if (!ok)
                        throw new InvalidOperationException("Invalid WeeklyRecurrence specified");
                }
                else if (Definition.Item is MonthlyRecurrence)
                {
                    MonthlyRecurrence mr = Definition.Item as MonthlyRecurrence;

                    bool ok = false;
                    // Scans one day at a time, keeping the time of day, until a matching day at or
                    // after now is found or the horizon is reached. The first candidate is always
                    // the day after the starting point, so the starting day itself is never
                    // returned.
                    while ((!ok || scheduleTime < now) && scheduleTime < nowPlus5)
                    {
                        ok = false;
                        scheduleTime = scheduleTime.AddDays(1);

                        // A day matches only if its month is selected and its day of month is in
                        // Days.
                        if (CheckMonthOfYear(scheduleTime, mr.MonthsOfYear)
                            && CheckDaysRange(scheduleTime, mr.Days))
                        {
                            ok = true;
                        }
                    }

                    if (!ok)
                        throw new InvalidOperationException("Invalid MonthlyRecurrence specified");
                }
                else if (Definition.Item is MonthlyDOWRecurrence)
                {
                    MonthlyDOWRecurrence mdr = Definition.Item as MonthlyDOWRecurrence;

                    bool ok = false;
                    while ((!ok || scheduleTime < now) && scheduleTime < nowPlus5)
                    {
                        ok = false;
                        scheduleTime = scheduleTime.AddDays(1);

                        if (CheckMonthOfYear(scheduleTime, mdr.MonthsOfYear)
                            && CheckDayOfWeek(scheduleTime, mdr.DaysOfWeek))
                        {
                            // Without WhichWeek, every selected weekday in a selected month
                            // matches. With it, only those in the chosen week of the month match.
                            if (mdr.WhichWeekSpecified)
                            {
                                ok = CheckWeekNum(scheduleTime, mdr.WhichWeek);
                            }
                            else
                            {
                                ok = true;
                            }
                        }
                    }

                    if (!ok)
                        throw new InvalidOperationException("Invalid MonthlyDOWRecurrence specified");
                }
                else
                {
                    throw new InvalidOperationException("Invalid reccurence specified");
                }
            }
            catch (InvalidOperationException)
            {
                // An invalid or unmatched pattern ends up here. If EndDateTime is set, MaxValue is
                // later than it, so the next block clears NextRunTime. If EndDateTime is null,
                // NextRunTime becomes MaxValue.
                State = SchedulingState.Expired;
                scheduleTime = DateTime.MaxValue;
            }

            // Comparing against a null EndDateTime yields false, so a schedule with no end date
            // never expires on this branch.
            if (scheduleTime > EndDateTime)
            {
                State = SchedulingState.Expired;
                scheduleTime = DateTime.MaxValue;
                NextRunTime = null;
            }
            else
            {
                NextRunTime = scheduleTime;
            }

            return scheduleTime;
        }

        /// <summary>
        /// First through Fourth compare against fixed positions. Last compares against the week
        /// number of the month's final day, so it follows how many weeks GetWeekNumberOfMonth
        /// counts in that month.
        /// </summary>
        private static bool CheckWeekNum(DateTime dtCheck, WeekNumber weekNumberEnum)
        {
            Int32 weekNumberToCheck = DateExtensions.GetWeekNumberOfMonth(dtCheck);
            Int32 weekNumberOfMonth = DateExtensions.GetWeekNumberOfMonth(DateExtensions.GetLastDayOfMonth(dtCheck));

            switch (weekNumberEnum)
            {
                case WeekNumber.First:
                    return weekNumberToCheck == 1;
                case WeekNumber.Second:
                    return weekNumberToCheck == 2;
                case WeekNumber.Third:
                    return weekNumberToCheck == 3;
                case WeekNumber.Fourth:
                    return weekNumberToCheck == 4;
                case WeekNumber.Last:
                    return weekNumberToCheck == weekNumberOfMonth;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true when the list has at least one item and every single day and every
        /// well-formed range bound is between 1 and 31. A hyphenated item that fails the pattern is
        /// skipped instead of rejected. Null input throws inside the try and yields false.
        /// </summary>
        public static bool TryParseDays(string daysRange)
        {
            try
            {
                string[] parts = daysRange.Split(new string[] { ";", "," }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string rawPart in parts)
                {
                    string part = rawPart.Trim();

                    if (part.Contains("-"))
                    {
                        // Accepts digits, a hyphen and digits, with at most one whitespace
                        // character on each side of the hyphen, so "3 - 7" matches and "3  -  7"
                        // does not.
                        MatchCollection matches = Regex.Matches(part, @"^(\d+)\s?-\s?(\d+)$");
                        if (matches.Count != 1)
                            continue;

                        if (matches[0].Groups.Count != 3)
                            continue;

                        Byte startDay;
                        // Byte.TryParse refuses negatives and values over 255, which ends
                        // validation before the range check.
                        if (!Byte.TryParse(matches[0].Groups[1].Value, out startDay))
                            return false;

                        Byte endDay;
                        if (!Byte.TryParse(matches[0].Groups[2].Value, out endDay))
                            return false;

                        if (startDay < 1 || startDay > 31)
                            return false;

                        if (endDay < 1 || endDay > 31)
                            return false;
                    }
                    else
                    {
                        Byte day;
                        if (!Byte.TryParse(part, out day))
                            return false;

                        if (day < 1 || day > 31)
                            return false;
                    }
                }

                return parts.Length > 0;
            }
            catch
            { }

            return false;
        }

        /// <summary>
        /// Returns true at the first item that contains the day of the month, and skips malformed
        /// items without failing. For example, "1-5;15" with day 15 misses the range and matches
        /// the single 15.
        /// </summary>
        private static bool CheckDaysRange(DateTime dtCheck, string daysRange)
        {
            Int32 dayToCheck = DateExtensions.GetDayOfMonth(dtCheck);
            string[] parts = daysRange.Split(new string[] { ";", "," }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string rawPart in parts)
            {
                string part = rawPart.Trim();

                if (part.Contains("-"))
                {
                    MatchCollection matches = Regex.Matches(part, @"^(\d+)\s?-\s?(\d+)$");
                    if (matches.Count != 1)
                        continue;

                    if (matches[0].Groups.Count != 3)
                        continue;

                    Byte startDay;
                    if (!Byte.TryParse(matches[0].Groups[1].Value, out startDay))
                        continue;

                    Byte endDay;
                    if (!Byte.TryParse(matches[0].Groups[2].Value, out endDay))
                        continue;

                    // Both ends are inclusive: for "10-12", days 10, 11 and 12 match.
                    if (dayToCheck < startDay || dayToCheck > endDay)
                        continue;

                    return true;
                }
                else
                {
                    Byte day;
                    if (Byte.TryParse(part, out day) && day == dayToCheck)
                        return true;
                }
            }

            return false;
        }

        private static bool CheckMonthOfYear(DateTime dtCheck, MonthsOfYearSelector monthsOfYear)
        {
            // DateTime.Month is always between 1 and 12, so the default branch is never taken for
            // a valid DateTime.
            switch (dtCheck.Month)
            {
                case 1:
                    return monthsOfYear.January;
                case 2:
                    return monthsOfYear.February;
                case 3:
                    return monthsOfYear.March;
                case 4:
                    return monthsOfYear.April;
                case 5:
                    return monthsOfYear.May;
                case 6:
                    return monthsOfYear.June;
                case 7:
                    return monthsOfYear.Jule;
                case 8:
                    return monthsOfYear.August;
                case 9:
                    return monthsOfYear.September;
                case 10:
                    return monthsOfYear.October;
                case 11:
                    return monthsOfYear.November;
                case 12:
                    return monthsOfYear.December;
                default:
                    throw new InvalidOperationException("Incorrect month of year");
            }
        }

        private static bool CheckDayOfWeek(DateTime dtCheck, DaysOfWeekSelector daysOfWeek)
        {
            // Every DayOfWeek value has a case, so the default branch is taken only for a value
            // cast outside the enum.
            switch (dtCheck.DayOfWeek)
            {

                case DayOfWeek.Sunday:
                    return daysOfWeek.Sunday;
                case DayOfWeek.Monday:
                    return daysOfWeek.Monday;
                case DayOfWeek.Tuesday:
                    return daysOfWeek.Tuesday;
                case DayOfWeek.Wednesday:
                    return daysOfWeek.Wednesday;
                case DayOfWeek.Thursday:
                    return daysOfWeek.Thursday;
                case DayOfWeek.Friday:
                    return daysOfWeek.Friday;
                case DayOfWeek.Saturday:
                    return daysOfWeek.Saturday;
                default:
                    throw new InvalidOperationException("Incorrect day of week");
            }
        }
    }
}
