/*
 * Shared data contracts for rule groups, schedules, syslog settings, tenants, traffic statistics
 * and threat records, plus fixed folder paths under the machine-wide application data folder. Most
 * types carry DataContract attributes for DataContractSerializer. The schedule types also carry
 * XmlSerializer attributes, so Schedule.Pack and Unpack can turn a schedule into an XML string and
 * back. A Schedule holds a ScheduleDefinition whose Item is one RecurrencePattern subclass.
 * CalculateNextTime branches on that subclass, steps forward from the last run or start time, and
 * uses the static Check helpers to test days, weeks and months against the selector objects, then
 * writes NextRunTime and may set State to Expired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.IO;
using System.Text.RegularExpressions;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class ProductConstants
    {
        /// <summary>
        /// Static fields initialize in textual order, so this must stay above the fields built from
        /// it; moved below them, Path.Combine would receive null and the type initializer would
        /// throw.
        /// </summary>
        public static string CommonProductFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "galtavex", "galtavex Cloud Security for Hyper-V");
        public static string APSettingsFolder = Path.Combine(CommonProductFolder, "APSettings");
        public static string VMPolicies = Path.Combine(CommonProductFolder, "VMPolicies");
        public static string ThreatDbFolder = Path.Combine(CommonProductFolder, "ThreatDb");
        /// <summary>
        /// The verbatim backslash nests two folder levels using the Windows separator.
        /// </summary>
        public static string DefinitionsFolder = Path.Combine(CommonProductFolder, @"GFI\Definitions");

        /// <summary>
        /// File-name mask that matches the names ThreatUpdateFormat produces, whatever fills its
        /// two placeholders.
        /// </summary>
        public static string ThreatUpdateMask = "ThreatUpdate_*.iso";
        /// <summary>
        /// Full path template with two composite-format placeholders for string.Format; the file
        /// lands directly in APSettingsFolder.
        /// </summary>
        public static string ThreatUpdateFormat = Path.Combine(APSettingsFolder, "ThreatUpdate_{0}_{1}.iso");

        public static string ThreatSignatureMask = "*.sbr.sgn";
    }

    /// <summary>
    /// IsReference makes DataContractSerializer keep object identity, so a group referenced twice
    /// in one graph is written once and comes back as one instance.
    /// </summary>
    [DataContract(IsReference = true)]
    public class RuleGroup
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid OwnerId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public RuleGroupType GroupType { get; set; }

        [DataMember]
        public DateTime ModificationDate { get; set; }

        /// <summary>
        /// String conversion shows the group's name; a null Name yields null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public enum RuleGroupType
        {
            Template,
            VMGroup
        }
    }

    /// <summary>
    /// Base of the recurrence kinds; the XmlInclude attributes let XmlSerializer write and read
    /// each derived type where a RecurrencePattern is declared. CalculateNextTime never reads
    /// ScanHost.
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlInclude(typeof(DailyRecurrence))]
    [XmlInclude(typeof(MinuteRecurrence))]
    [XmlInclude(typeof(WeeklyRecurrence))]
    [XmlInclude(typeof(MonthlyDOWRecurrence))]
    [XmlInclude(typeof(MonthlyRecurrence))]
    public class RecurrencePattern
    {
        [XmlAttribute]
        [DataMember]
        public bool ScanHost = false;
    }

    [Serializable]
    [DataContract]
    public class MinuteRecurrence : RecurrencePattern
    {
        /// <summary>
        /// Step in minutes between runs; CalculateNextTime expires the schedule when it is zero or
        /// less.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int MinutesInterval;
    }

    [Serializable]
    [DataContract]
    public class DailyRecurrence : RecurrencePattern
    {
        /// <summary>
        /// Step in days between runs; zero or less expires the schedule in CalculateNextTime.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public int DaysInterval;
    }

    /// <summary>
    /// Each flag selects one weekday. CheckDayOfWeek maps DateTime.DayOfWeek onto these fields, so
    /// a selector with every flag false matches no day.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DaysOfWeekSelector
    {
        [XmlAttribute]
        [DataMember]
        public bool Monday;

        [DataMember]
        [XmlAttribute]
        public bool Tuesday;

        [XmlAttribute]
        [DataMember]
        public bool Wednesday;

        [DataMember]
        [XmlAttribute]
        public bool Thursday;

        [DataMember]
        [XmlAttribute]
        public bool Friday;

        [XmlAttribute]
        [DataMember]
        public bool Saturday;

        [XmlAttribute]
        [DataMember]
        public bool Sunday;
    }

    [Serializable]
    [DataContract]
    public class WeeklyRecurrence : RecurrencePattern
    {
        /// <summary>
        /// Number of weeks between checked weeks, counted from the week holding the start or last
        /// run.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public int WeeksInterval;

        [XmlElement]
        [DataMember]
        public DaysOfWeekSelector DaysOfWeek;
    }

    /// <summary>
    /// One flag per month, read by CheckMonthOfYear; month 7 maps to Jule.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MonthsOfYearSelector
    {
        [DataMember]
        [XmlAttribute]
        public bool January;
        [DataMember]
        [XmlAttribute]
        public bool February;
        [DataMember]
        [XmlAttribute]
        public bool March;
        [DataMember]
        [XmlAttribute]
        public bool April;
        [DataMember]
        [XmlAttribute]
        public bool May;
        [DataMember]
        [XmlAttribute]
        public bool June;
        [DataMember]
        [XmlAttribute]
        public bool Jule;
        [DataMember]
        [XmlAttribute]
        public bool August;
        [DataMember]
        [XmlAttribute]
        public bool September;
        [DataMember]
        [XmlAttribute]
        public bool October;
        [DataMember]
        [XmlAttribute]
        public bool November;
        [DataMember]
        [XmlAttribute]
        public bool December;
    }

    [Serializable]
    [DataContract]
    public class MonthlyRecurrence : RecurrencePattern
    {
        /// <summary>
        /// Comma- or semicolon-separated day numbers and ranges such as "1,15-20", the form
        /// TryParseDays accepts and CheckDaysRange matches against the day of the month.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string Days;

        [XmlElement]
        [DataMember]
        public MonthsOfYearSelector MonthsOfYear;
    }

    [Serializable]
    [DataContract]
    public class MonthlyDOWRecurrence : RecurrencePattern
    {
        [XmlAttribute]
        [DataMember]
        public WeekNumber WhichWeek;

        /// <summary>
        /// When false, CalculateNextTime ignores WhichWeek and accepts every selected weekday in
        /// the selected months.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public bool WhichWeekSpecified;

        [XmlElement]
        [DataMember]
        public DaysOfWeekSelector DaysOfWeek;

        [XmlElement]
        [DataMember]
        public MonthsOfYearSelector MonthsOfYear;
    }

    [Serializable]
    [DataContract]
    public class ScheduleDefinition
    {
        /// <summary>
        /// Each XmlElement pairs an element name with a concrete recurrence type, so the element
        /// name records which subclass Item holds and selects it again on read.
        /// </summary>
        [XmlElement("MinuteRecurrence", typeof(MinuteRecurrence))]
        [XmlElement("DailyRecurrence", typeof(DailyRecurrence))]
        [XmlElement("WeeklyRecurrence", typeof(WeeklyRecurrence))]
        [XmlElement("MonthlyRecurrence", typeof(MonthlyRecurrence))]
        [XmlElement("MonthlyDOWRecurrence", typeof(MonthlyDOWRecurrence))]
        [DataMember]
        public RecurrencePattern Item;
    }

    [Serializable]
    [DataContract]
    public class Schedule
    {
        [XmlAttribute]
        [DataMember]
        public Guid Id;

        [XmlAttribute]
        [DataMember]
        public string Name;

        [XmlAttribute]
        [DataMember]
        public string Description;

        /// <summary>
        /// When set, CalculateNextTime counts forward from this rather than from StartDateTime.
        /// </summary>
        [XmlElement]
        [DataMember]
        public DateTime? LastRunTime = null;

        [XmlElement]
        [DataMember]
        public DateTime? NextRunTime = null;

        [XmlElement]
        [DataMember]
        public ScheduleDefinition Definition;

        /// <summary>
        /// Starts Ready; CalculateNextTime can move it to Expired but never sets it back.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public SchedulingState State = SchedulingState.Ready;

        [DataMember]
        [XmlElement]
        public DateTime? StartDateTime = null;

        /// <summary>
        /// Caps the search bound and expires the schedule when the next run would fall after it;
        /// null means no end.
        /// </summary>
        [DataMember]
        [XmlElement]
        public DateTime? EndDateTime = null;

        /// <summary>
        /// Serializes this schedule to an XML string; StringWriter reports UTF-16, so the XML
        /// declaration names that encoding.
        /// </summary>
        public string Pack()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Schedule));
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            serializer.Serialize(sw, this);
            return sb.ToString();
        }

        /// <summary>
        /// Reverses Pack. XmlSerializer runs the parameterless constructor first, so a fresh Id is
        /// generated and then replaced by the Id attribute when the XML has one; malformed XML
        /// makes Deserialize throw.
        /// </summary>
        public static Schedule Unpack(string s)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Schedule));
            StringReader sr = new StringReader(s);
            return (serializer.Deserialize(sr) as Schedule);
        }

        /// <summary>
        /// Every new schedule gets a unique Id.
        /// </summary>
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

        /// <summary>
        /// Finds the first run time not before now (strictly after now for weekly) that fits the
        /// recurrence, stores it in NextRunTime and returns it. The anchor is LastRunTime, else
        /// StartDateTime, else now; each branch steps forward from it, keeping its time of day.
        /// Every InvalidOperationException from the branches or the Check helpers marks the
        /// schedule Expired and yields DateTime.MaxValue; other exceptions, such as from a null
        /// Definition, propagate.
        /// </summary>
        public DateTime CalculateNextTime()
        {
            DateTime nextRun;

            try
            {
                DateTime dtNow = DateTime.Now;
                // A start in the future moves the reference point to the start, so no run is
                // produced before it.
                if (StartDateTime != null && StartDateTime > dtNow)
                    dtNow = (DateTime) StartDateTime;

                // Example: no last run, start yesterday at 09:00 and a daily interval of 1;
                // nextRun begins at yesterday 09:00 and the daily loop moves it to today 09:00, or
                // to tomorrow 09:00 if now is already past today 09:00.
                nextRun = LastRunTime ?? StartDateTime ?? dtNow;

                // Upper bound for the stepping loops: 1 January five years after the current year,
                // or EndDateTime if that is earlier; the minute and daily loops do not consult it.
                DateTime dtExp = new DateTime(dtNow.Year + 5, 1, 1);

                if (EndDateTime != null && EndDateTime < dtExp)
                    dtExp = (DateTime) EndDateTime;

                // The is test is false for a null Item, so a missing recurrence falls to the final
                // else and expires the schedule.
                if (Definition.Item is MinuteRecurrence)
                {
                    MinuteRecurrence rec = Definition.Item as MinuteRecurrence;
                    // A MinutesInterval of zero or less keeps nextRun from reaching dtNow, so such a
                    // schedule has no next run.
                    if (rec.MinutesInterval <= 0)
                        throw new InvalidOperationException("Invalid MinuteRecurrence specified");
                    while (nextRun < dtNow)
                        nextRun = nextRun.AddMinutes(rec.MinutesInterval);
                }
                else if (Definition.Item is DailyRecurrence)
                {
                    DailyRecurrence rec = Definition.Item as DailyRecurrence;
                    if (rec.DaysInterval <= 0)
                        throw new InvalidOperationException("Invalid DailyRecurrence specified");
                    while (nextRun < dtNow)
                        nextRun = nextRun.AddDays(rec.DaysInterval);
                }
                else if (Definition.Item is WeeklyRecurrence)
                {
                    WeeklyRecurrence rec = Definition.Item as WeeklyRecurrence;
                    Boolean bCheckPassed = false;

                    DateTime dtCheckWeek = nextRun.Date;
                    int wn = nextRun.GetWeekNumber();
                    dtCheckWeek = nextRun.Date;
                    // GetWeekNumber decides where weeks begin; walking back until its value
                    // changes and then forward one day lands on that week's first day.
                    while (dtCheckWeek.GetWeekNumber() == wn)
                        dtCheckWeek = dtCheckWeek.AddDays(-1);
                    // here is the first day of the week of the schedule start or last run date
                    dtCheckWeek = dtCheckWeek.AddDays(1);

                    // Tests each day of a candidate week at nextRun's time of day and takes the
                    // first one strictly after now whose weekday is selected. Example: if the
                    // anchor week's only selected day has already passed and WeeksInterval is 2,
                    // the next try starts 14 days after the anchor week's first day.
                    do
                    {
                        bCheckPassed = false;

                        DateTime dtCheckWeekEnd = dtCheckWeek + new TimeSpan(7, 0, 0, 0);
                        DateTime dtCheckTime = dtCheckWeek + nextRun.TimeOfDay;

                        while (dtCheckTime < dtCheckWeekEnd)
                        {
                            if (dtCheckTime > dtNow && CheckDayOfWeek(dtCheckTime, rec.DaysOfWeek))
                            {
                                bCheckPassed = true;
                                nextRun = dtCheckTime;
                                break;
                            }

                            dtCheckTime = dtCheckTime.AddDays(1);
                        }

                        // Jumps whole intervals from the anchor week, so a two-week interval skips
                        // every other week; an interval of zero or less checks the anchor week only.
                        dtCheckWeek = dtCheckWeek.AddDays(rec.WeeksInterval * 7);
                    } while (!bCheckPassed && dtCheckWeek < dtExp && rec.WeeksInterval > 0);

                    // Reached when no selected day fits before the bound, for example when every
                    // weekday flag is false.
                    if (!bCheckPassed)
                        throw new InvalidOperationException("Invalid WeeklyRecurrence specified");
                }
                else if (Definition.Item is MonthlyRecurrence)
                {
                    MonthlyRecurrence rec = Definition.Item as MonthlyRecurrence;

                    Boolean bCheckPassed = false;
                    // Adds one day before each test, so a run at the anchor, such as LastRunTime,
                    // is not returned again. Example: Days "1,15-20", March selected, anchor 10
                    // March 08:00 and now 12 March: days 11 to 14 fail the range, and 15 March
                    // 08:00 matches and is not before now. If nextRun already starts at or past
                    // the bound, the body never runs and the schedule expires.
                    while ((!bCheckPassed || nextRun < dtNow) && nextRun < dtExp)
                    {
                        bCheckPassed = false;
                        nextRun = nextRun.AddDays(1);

                        if (CheckMonthOfYear(nextRun, rec.MonthsOfYear) &&
                            CheckDaysRange(nextRun, rec.Days))
                        {
                            bCheckPassed = true;
                        }
                    }

                    if (!bCheckPassed)
                        throw new InvalidOperationException("Invalid MonthlyRecurrence specified");
                }
                else if (Definition.Item is MonthlyDOWRecurrence)
                {
                    MonthlyDOWRecurrence rec = Definition.Item as MonthlyDOWRecurrence;
                    Boolean bCheckPassed = false;

                    // Same day-by-day search as the monthly branch, but a day matches by weekday
                    // and, when WhichWeekSpecified is set, by its week of the month as
                    // CheckWeekNum defines it.
                    while ((!bCheckPassed || nextRun < dtNow) && nextRun < dtExp)
                    {
                        bCheckPassed = false;
                        nextRun = nextRun.AddDays(1);

                        if (CheckMonthOfYear(nextRun, rec.MonthsOfYear) &&
                            CheckDayOfWeek(nextRun, rec.DaysOfWeek))
                        {
                            bCheckPassed = rec.WhichWeekSpecified ? CheckWeekNum(nextRun, rec.WhichWeek) : true;
                        }
                    }

                    if (!bCheckPassed)
                        throw new InvalidOperationException("Invalid MonthlyDOWRecurrence specified");
                }
                else
                {
                    throw new InvalidOperationException("Invalid reccurence specified");
                }
            }
            catch (InvalidOperationException)
            {
                State = SchedulingState.Expired;
                nextRun = DateTime.MaxValue;
            }

            // check that we are all right with not Expired schedule
            if (nextRun > EndDateTime)
            {
                // A next run after EndDateTime expires the schedule and clears NextRunTime.
                State = SchedulingState.Expired;
                nextRun = DateTime.MaxValue;
                NextRunTime = null;
            }
            else
            {
                // Also reached when EndDateTime is null, since a lifted comparison with null is
                // false; after a caught exception this stores DateTime.MaxValue.
                NextRunTime = nextRun;
            }

            return nextRun;
        }

        /// <summary>
        /// Week indices come from GetWeekNumberOfMonth; Last compares against the index of the
        /// month's final day, so it matches that final week whatever its number. Unknown enum
        /// values return false.
        /// </summary>
        static Boolean CheckWeekNum(DateTime dtCheck, WeekNumber weekNumberEnum)
        {
            int wmCheck = dtCheck.GetWeekNumberOfMonth();
            int wmMaxAll = dtCheck.GetLastDayOfMonth().GetWeekNumberOfMonth();

            switch (weekNumberEnum)
            {
                case WeekNumber.First:
                    return (wmCheck == 1);
                case WeekNumber.Second:
                    return (wmCheck == 2);
                case WeekNumber.Third:
                    return (wmCheck == 3);
                case WeekNumber.Fourth:
                    return (wmCheck == 4);
                case WeekNumber.Last:
                    return (wmCheck == wmMaxAll);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Validates a day list without a date: every entry, split on ';' or ',' and trimmed, must
        /// be a number from 1 to 31 or a range "a-b" with both ends in 1..31 and at most one
        /// whitespace character on each side of the hyphen. Example: "1, 5-10;20" gives true, while
        /// "0" and "5-40" give false. A null string throws inside the try and gives false.
        /// </summary>
        public static Boolean TryParseDays(String daysRange)
        {
            Boolean bResult;

            try
            {
                String[] sep = new String[] { ";", "," };

                String[] singleDaysStr = daysRange.Split(sep, StringSplitOptions.RemoveEmptyEntries);

                foreach (String rawDay in singleDaysStr)
                {
                    String day = rawDay.Trim();
                    if (day.Contains("-"))
                    {
                        MatchCollection mc = Regex.Matches(day, @"^(\d+)\s?-\s?(\d+)$");
                        if (mc.Count == 1 && mc[0].Groups.Count == 3)
                        {
                            byte startDay;
                            byte endDay;

                            if (!(byte.TryParse(mc[0].Groups[1].Value, out startDay) &&
                                byte.TryParse(mc[0].Groups[2].Value, out endDay) &&
                                startDay >= 1 && startDay <= 31 &&
                                endDay >= 1 && endDay <= 31))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        byte dayFromStr;

                        if (!byte.TryParse(day, out dayFromStr) ||
                            dayFromStr < 1 || dayFromStr > 31)
                        {
                            return false;
                        }
                    }
                }

                // Only reached when every entry passed; the length check turns an empty or
                // separator-only string into false.
                bResult = (singleDaysStr.Length > 0);
            }
            catch
            {
                return false;
            }

            return bResult;
        }

        /// <summary>
        /// Returns true on the first entry that contains the day of the month; entries that do not
        /// parse are skipped rather than rejected, and the 1..31 bounds are not checked here. A
        /// null daysRange throws NullReferenceException, which CalculateNextTime does not catch.
        /// </summary>
        static Boolean CheckDaysRange(DateTime dtCheck, String daysRange)
        {
            int dayCheck = dtCheck.GetDayOfMonth();

            String[] sep = new String[] { ";", "," };

            String[] singleDaysStr = daysRange.Split(sep, StringSplitOptions.RemoveEmptyEntries);

            foreach (String rawDay in singleDaysStr)
            {
                String day = rawDay.Trim();
                if (day.Contains("-"))
                {
                    // The regex needs the whole entry to be two digit runs joined by a hyphen; an
                    // entry such as "5-" or "1-2-3" has no match and is ignored.
                    MatchCollection mc = Regex.Matches(day, @"^(\d+)\s?-\s?(\d+)$");
                    if (mc.Count == 1 && mc[0].Groups.Count == 3)
                    {
                        byte startDay;
                        byte endDay;

                        if (byte.TryParse(mc[0].Groups[1].Value, out startDay) &&
                            byte.TryParse(mc[0].Groups[2].Value, out endDay) &&
                            (dayCheck >= startDay && dayCheck <= endDay))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    byte dayFromStr;

                    // byte.TryParse fails above 255, so such an entry never matches.
                    if (byte.TryParse(day, out dayFromStr) && dayFromStr == dayCheck)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The default branch cannot be hit by a valid DateTime; a null selector throws
        /// NullReferenceException.
        /// </summary>
        static Boolean CheckMonthOfYear(DateTime dtCheck, MonthsOfYearSelector monthsOfYear)
        {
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

        /// <summary>
        /// Maps the weekday onto its selector flag; the default branch cannot be hit by a valid
        /// DateTime.
        /// </summary>
        static Boolean CheckDayOfWeek(DateTime dtCheck, DaysOfWeekSelector daysOfWeek)
        {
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

    [DataContract]
    public class SyslogSettings
    {
        public const UInt16 DefaultPort = 514;

        /// <summary>
        /// DataContractSerializer does not run constructors when it deserializes, so this default
        /// applies only to objects created in code; a deserialized object with no Port in its data
        /// holds 0.
        /// </summary>
        public SyslogSettings()
        {
            Port = DefaultPort;
        }

        [DataMember]
        public String ServerAddress { get; set; }

        [DataMember]
        public Boolean IsRFC5424 { get; set; }

        [DataMember]
        public ushort Port { get; set; }
    }

    [DataContract(IsReference = true)]
    public class TenantInfo: ICloneable
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<Guid> VirtualMachines { get; set; }

        /// <summary>
        /// Starts with an empty name and list so machines can be appended without null checks;
        /// deserialization skips this constructor.
        /// </summary>
        public TenantInfo()
        {
            Name = string.Empty;            
            VirtualMachines = new List<Guid>();
        }

        /// <summary>
        /// Copies the machine ids into a new list, so adding or removing machines on the clone
        /// leaves the original untouched; a null Name makes string.Copy throw.
        /// </summary>
        public object Clone()
        {
            TenantInfo clone = new TenantInfo();
            clone.Name = string.Copy(Name);
            clone.Id = Id;
            clone.VirtualMachines.AddRange(VirtualMachines);
            return clone;
        }

        public const string GlobalTenantName = "Global Group";

        /// <summary>
        /// Builds a new instance on each read, so changing the result does not affect later reads;
        /// its Id and sole machine entry are both Constants.AllMachinesId.
        /// </summary>
        public static TenantInfo GlobalTenant
        {
            get
            {
                return new TenantInfo {Id = Constants.AllMachinesId, Name = GlobalTenantName, VirtualMachines = new List<Guid> {Constants.AllMachinesId}};
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Traffic counters for one VMId over the span from DtFrom to DtTo, per direction, with
    /// separate counters for blocked traffic.
    /// </summary>
    [DataContract]
    public class StatsEvent
    {
        [DataMember]
        public Guid VMId { get; set; }

        [DataMember]
        public DateTime DtFrom { get; set; }

        [DataMember]
        public DateTime DtTo { get; set; }

        [DataMember]
        public long BytesIn { get; set; }

        [DataMember]
        public long BytesOut { get; set; }

        [DataMember]
        public long BytesBlockedIn { get; set; }

        [DataMember]
        public long BytesBlockedOut { get; set; }

        [DataMember]
        public long PacketsIn { get; set; }

        [DataMember]
        public long PacketsOut { get; set; }

        [DataMember]
        public long PacketsBlockedIn { get; set; }

        [DataMember]
        public long PacketsBlockedOut { get; set; }
    }

    public class ThreatInformation
    {
        public List<TraceInfo> TraceList;
        public string VirusName;
        public DateTime DateTime;

        public uint ThreatId;
    }

    public class TraceInfo
    {
        public string OriginalPath;
        public Guid CurrentPath;
    }

}
