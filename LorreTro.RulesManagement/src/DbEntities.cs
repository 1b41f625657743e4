namespace LorreTro.RulesManagement
{
	using System.Data.Linq.Mapping;
	using System;

	/// <summary>
	/// One firewall rule of one machine; the rule itself is kept serialised, its priority orders
	/// the machine's rules 1..n.
	/// </summary>
	[Table(Name="Rules")]
	internal class DbRule
	{
		private Guid _RuleId;
		private Guid _VMId;
		private string _Name;
		private string _Description;
		private string _RuleSerialized;
		private int _Priority;

		[Column(Storage="_RuleId", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public Guid RuleId { get { return _RuleId; } set { _RuleId = value; } }

		[Column(Storage="_VMId", DbType="UniqueIdentifier NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public Guid VMId { get { return _VMId; } set { _VMId = value; } }

		[Column(Storage="_Name", DbType="nvarchar(260)", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public string Name { get { return _Name; } set { _Name = value; } }

		[Column(Storage="_Description", DbType="nvarchar(1024)", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public string Description { get { return _Description; } set { _Description = value; } }

		[Column(Storage="_RuleSerialized", DbType="NText NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string RuleSerialized { get { return _RuleSerialized; } set { _RuleSerialized = value; } }

		[Column(Storage="_Priority", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Priority { get { return _Priority; } set { _Priority = value; } }
	}

	/// <summary>
	/// One firewall event; LogModel trims this table by raw SQL under the name EventLog.
	/// </summary>
	[Table(Name="EventLog")]
	internal class DbVFWEvent
	{
		private Guid _Id;
		private Guid _VMId;
		private string _EventSerialized;
		private DateTime _EventTime;

		[Column(Storage="_Id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public Guid Id { get { return _Id; } set { _Id = value; } }

		[Column(Storage="_VMId", DbType="UniqueIdentifier NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public Guid VMId { get { return _VMId; } set { _VMId = value; } }

		[Column(Storage="_EventSerialized", DbType="NText NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string EventSerialized { get { return _EventSerialized; } set { _EventSerialized = value; } }

		[Column(Storage="_EventTime", DbType="datetime NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public DateTime EventTime { get { return _EventTime; } set { _EventTime = value; } }
	}

	[Table(Name="AVLog")]
	internal class DbAVLogRecord
	{
		private Guid _Id;
		private Guid _VMId;
		private string _RecordBody;
		private DateTime _EventTime;

		[Column(Storage="_Id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public Guid Id { get { return _Id; } set { _Id = value; } }

		[Column(Storage="_VMId", DbType="UniqueIdentifier NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public Guid VMId { get { return _VMId; } set { _VMId = value; } }

		[Column(Storage="_RecordBody", DbType="NText", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public string RecordBody { get { return _RecordBody; } set { _RecordBody = value; } }

		[Column(Storage="_EventTime", DbType="datetime NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public DateTime EventTime { get { return _EventTime; } set { _EventTime = value; } }
	}

	/// <summary>
	/// VMStates flag bits of one machine.
	/// </summary>
	[Table(Name="VMState")]
	internal class DbVMState
	{
		private Guid _VMId;
		private int _State;

		[Column(Storage="_VMId", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public Guid VMId { get { return _VMId; } set { _VMId = value; } }

		[Column(Storage="_State", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int State { get { return _State; } set { _State = value; } }
	}

	/// <summary>
	/// Serialised VMSettings of one machine.
	/// </summary>
	[Table(Name="VMSettings")]
	internal class DbVMSettings
	{
		private Guid _VMId;
		private string _Settings;

		[Column(Storage="_VMId", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public Guid VMId { get { return _VMId; } set { _VMId = value; } }

		[Column(Storage="_Settings", DbType="NText", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public string Settings { get { return _Settings; } set { _Settings = value; } }
	}

	/// <summary>
	/// One run of a schedule for one machine (AllMachinesId for the host); State is a
	/// VMSchedulingState.
	/// </summary>
	[Table(Name="VMScheduleActivity")]
	internal class DbVMScheduleActivity
	{
		private Guid _id;
		private Guid _VMId;
		private Guid _ScheduleId;
		private string _Name;
		private int _State;
		private DateTime _InitDate;
		private DateTime _StatusDate;

		[Column(Storage="_id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public Guid id { get { return _id; } set { _id = value; } }

		[Column(Storage="_VMId", DbType="UniqueIdentifier NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public Guid VMId { get { return _VMId; } set { _VMId = value; } }

		[Column(Storage="_ScheduleId", DbType="UniqueIdentifier NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public Guid ScheduleId { get { return _ScheduleId; } set { _ScheduleId = value; } }

		[Column(Storage="_Name", DbType="nvarchar(260)", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public string Name { get { return _Name; } set { _Name = value; } }

		[Column(Storage="_State", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int State { get { return _State; } set { _State = value; } }

		[Column(Storage="_InitDate", DbType="datetime NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public DateTime InitDate { get { return _InitDate; } set { _InitDate = value; } }

		[Column(Storage="_StatusDate", DbType="datetime NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public DateTime StatusDate { get { return _StatusDate; } set { _StatusDate = value; } }
	}
}
