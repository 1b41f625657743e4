/*
 * Defines the recurrence settings that make up a schedule: a base pattern carrying a ScanHost
 * flag, subclasses that add an interval, and selectors with one flag per day or month. The
 * XmlInclude and KnownType lists let both the XML serializer and the data contract serializer
 * write and read a subclass held in a RecurrencePattern field. Scalar fields are written as XML
 * attributes of the pattern's element.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LorreTro.CommonHelpers
{
	/// <summary>
	/// RecurrencePattern
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(MonthlyRecurrence))]
	[XmlInclude(typeof(WeeklyRecurrence))]
	[XmlInclude(typeof(MinuteRecurrence))]
	[DataContract]
	[XmlInclude(typeof(DailyRecurrence))]
	[XmlInclude(typeof(MonthlyDOWRecurrence))]
	// The same patterns for the data contract serializer (schedules over WCF).
	[KnownType(typeof(MonthlyRecurrence))]
	[KnownType(typeof(WeeklyRecurrence))]
	[KnownType(typeof(MinuteRecurrence))]
	[KnownType(typeof(DailyRecurrence))]
	[KnownType(typeof(MonthlyDOWRecurrence))]
	public class RecurrencePattern
	{
		/// <summary>
		/// Declared on the base class, so every pattern subclass carries this flag and serializes
		/// it with its own fields.
		/// </summary>
		[XmlAttribute]
		[DataMember]
		public bool ScanHost   = false;
	}

	[Serializable]
	[DataContract]
	public class MinuteRecurrence : RecurrencePattern
	{
		/// <summary>
		/// No range check is made here; an attribute or member absent from the input leaves the
		/// interval at 0.
		/// </summary>
		[XmlAttribute]
		[DataMember]
		public int  MinutesInterval;
	}

	[Serializable]
	[DataContract]
	public class DailyRecurrence : RecurrencePattern
	{
		[XmlAttribute]
		[DataMember]
		public int DaysInterval;
	}

	[Serializable]
	[DataContract]
	public class DaysOfWeekSelector
	{
		/// <summary>
		/// Every day starts false, so a selector built without setting any day selects none.
		/// </summary>
		[XmlAttribute]
		[DataMember]
		public bool     Monday = false ;
		[XmlAttribute]
		[DataMember]
		public bool     Tuesday = false ;
		[XmlAttribute]
		[DataMember]
		public bool     Wednesday = false ;
		[XmlAttribute]
		[DataMember]
		public bool     Thursday = false ;
		[XmlAttribute]
		[DataMember]
		public bool     Friday = false ;
		[XmlAttribute]
		[DataMember]
		public bool     Saturday = false ;
		[XmlAttribute]
		[DataMember]
		public bool     Sunday = false ;
	}

	[Serializable]
	[DataContract]
	public class WeeklyRecurrence : RecurrencePattern
	{
		[XmlAttribute]
		[DataMember]
		public int  WeeksInterval;
		/// <summary>
		/// Written as a child element rather than an attribute, because XML attributes hold only
		/// simple values; a null selector is left out.
		/// </summary>
		[XmlElement]
		[DataMember]
		public DaysOfWeekSelector DaysOfWeek;
	}

	[Serializable]
	[DataContract]
	public class MonthsOfYearSelector
	{
		/// <summary>
		/// As with the days, every month starts false.
		/// </summary>
		[XmlAttribute]
		[DataMember]
		public bool January = false;
		[XmlAttribute]
		[DataMember]
		public bool February = false;
		[XmlAttribute]
		[DataMember]
		public bool March = false;
		[XmlAttribute]
		[DataMember]
		public bool April = false;
		[XmlAttribute]
		[DataMember]
		public bool May = false;
		[XmlAttribute]
		[DataMember]
		public bool June = false;
		/// <summary>
		/// The name is spelled "Jule" and is used as the XML attribute name, so renaming it would
		/// change the format of stored schedules.
		/// </summary>
		[XmlAttribute]
		[DataMember]
		public bool Jule = false;
		[XmlAttribute]
		[DataMember]
		public bool August = false;
		[XmlAttribute]
		[DataMember]
		public bool September = false;
		[XmlAttribute]
		[DataMember]
		public bool October = false;
		[XmlAttribute]
		[DataMember]
		public bool November = false;
		[XmlAttribute]
		[DataMember]
		public bool December = false;
	}
}
