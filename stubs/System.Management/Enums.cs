// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// the enumerations the suite uses, with the values Windows gives them.
namespace System.Management
{
	/// <summary>WMI status codes (WBEMSTATUS); the numbers are the HRESULTs Windows returns.</summary>
	public enum ManagementStatus
	{
		NoError = 0,
		False = 1,
		ResetToDefault = 0x40002,
		Different = 0x40003,
		Timedout = 0x40004,
		NoMoreData = 0x40005,
		OperationCanceled = 0x40006,
		Pending = 0x40007,
		DuplicateObjects = 0x40008,
		PartialResults = 0x40010,
		Failed = unchecked((int)0x80041001),
		NotFound = unchecked((int)0x80041002),
		AccessDenied = unchecked((int)0x80041003),
		ProviderFailure = unchecked((int)0x80041004),
		TypeMismatch = unchecked((int)0x80041005),
		OutOfMemory = unchecked((int)0x80041006),
		InvalidContext = unchecked((int)0x80041007),
		InvalidParameter = unchecked((int)0x80041008),
		NotAvailable = unchecked((int)0x80041009),
		CriticalError = unchecked((int)0x8004100A),
		InvalidStream = unchecked((int)0x8004100B),
		NotSupported = unchecked((int)0x8004100C),
		InvalidSuperclass = unchecked((int)0x8004100D),
		InvalidNamespace = unchecked((int)0x8004100E),
		InvalidObject = unchecked((int)0x8004100F),
		InvalidClass = unchecked((int)0x80041010),
		ProviderNotFound = unchecked((int)0x80041011),
		InvalidProviderRegistration = unchecked((int)0x80041012),
		ProviderLoadFailure = unchecked((int)0x80041013),
		InitializationFailure = unchecked((int)0x80041014),
		TransportFailure = unchecked((int)0x80041015),
		InvalidOperation = unchecked((int)0x80041016),
		InvalidQuery = unchecked((int)0x80041017),
		InvalidQueryType = unchecked((int)0x80041018),
		AlreadyExists = unchecked((int)0x80041019),
		OverrideNotAllowed = unchecked((int)0x8004101A),
		PropagatedQualifier = unchecked((int)0x8004101B),
		PropagatedProperty = unchecked((int)0x8004101C),
		Unexpected = unchecked((int)0x8004101D),
		IllegalOperation = unchecked((int)0x8004101E),
		CannotBeKey = unchecked((int)0x8004101F),
		IncompleteClass = unchecked((int)0x80041020),
		InvalidSyntax = unchecked((int)0x80041021),
		NondecoratedObject = unchecked((int)0x80041022),
		ReadOnly = unchecked((int)0x80041023),
		ProviderNotCapable = unchecked((int)0x80041024),
		ClassHasChildren = unchecked((int)0x80041025),
		ClassHasInstances = unchecked((int)0x80041026),
		QueryNotImplemented = unchecked((int)0x80041027),
		IllegalNull = unchecked((int)0x80041028),
		InvalidQualifierType = unchecked((int)0x80041029),
		InvalidPropertyType = unchecked((int)0x8004102A),
		ValueOutOfRange = unchecked((int)0x8004102B),
		CannotBeSingleton = unchecked((int)0x8004102C),
		InvalidCimType = unchecked((int)0x8004102D),
		InvalidMethod = unchecked((int)0x8004102E),
		InvalidMethodParameters = unchecked((int)0x8004102F),
		SystemProperty = unchecked((int)0x80041030),
		InvalidProperty = unchecked((int)0x80041031),
		CallCanceled = unchecked((int)0x80041032),
		ShuttingDown = unchecked((int)0x80041033),
		PropagatedMethod = unchecked((int)0x80041034),
		UnsupportedParameter = unchecked((int)0x80041035),
		MissingParameterID = unchecked((int)0x80041036),
		InvalidParameterID = unchecked((int)0x80041037),
		NonconsecutiveParameterIDs = unchecked((int)0x80041038),
		ParameterIDOnRetval = unchecked((int)0x80041039),
		InvalidObjectPath = unchecked((int)0x8004103A),
		OutOfDiskSpace = unchecked((int)0x8004103B),
		BufferTooSmall = unchecked((int)0x8004103C),
		UnsupportedPutExtension = unchecked((int)0x8004103D),
		UnknownObjectType = unchecked((int)0x8004103E),
		UnknownPacketType = unchecked((int)0x8004103F),
		MarshalVersionMismatch = unchecked((int)0x80041040),
		MarshalInvalidSignature = unchecked((int)0x80041041),
		InvalidQualifier = unchecked((int)0x80041042),
		InvalidDuplicateParameter = unchecked((int)0x80041043),
		TooMuchData = unchecked((int)0x80041044),
		ServerTooBusy = unchecked((int)0x80041045),
		InvalidFlavor = unchecked((int)0x80041046),
		CircularReference = unchecked((int)0x80041047),
		UnsupportedClassUpdate = unchecked((int)0x80041048),
		CannotChangeKeyInheritance = unchecked((int)0x80041049),
		CannotChangeIndexInheritance = unchecked((int)0x80041050),
		TooManyProperties = unchecked((int)0x80041051),
		UpdateTypeMismatch = unchecked((int)0x80041052),
		UpdateOverrideNotAllowed = unchecked((int)0x80041053),
		UpdatePropagatedMethod = unchecked((int)0x80041054),
		MethodNotImplemented = unchecked((int)0x80041055),
		MethodDisabled = unchecked((int)0x80041056),
		RefresherBusy = unchecked((int)0x80041057),
		UnparsableQuery = unchecked((int)0x80041058),
		NotEventClass = unchecked((int)0x80041059),
		MissingGroupWithin = unchecked((int)0x8004105A),
		MissingAggregationList = unchecked((int)0x8004105B),
		PropertyNotAnObject = unchecked((int)0x8004105C),
		AggregatingByObject = unchecked((int)0x8004105D),
		UninterpretableProviderQuery = unchecked((int)0x8004105F),
		BackupRestoreWinmgmtRunning = unchecked((int)0x80041060),
		QueueOverflow = unchecked((int)0x80041061),
		PrivilegeNotHeld = unchecked((int)0x80041062),
		InvalidOperator = unchecked((int)0x80041063),
		LocalCredentials = unchecked((int)0x80041064),
		CannotBeAbstract = unchecked((int)0x80041065),
		AmendedObject = unchecked((int)0x80041066),
		ClientTooSlow = unchecked((int)0x80041067),
		RegistrationTooBroad = unchecked((int)0x80042001),
		RegistrationTooPrecise = unchecked((int)0x80042002)
	}

	public enum TextFormat
	{
		Mof = 0,
		CimDtd20 = 1,
		WmiDtd20 = 2
	}

	public enum CimType
	{
		None = 0,
		SInt8 = 16,
		UInt8 = 17,
		SInt16 = 2,
		UInt16 = 18,
		SInt32 = 3,
		UInt32 = 19,
		SInt64 = 20,
		UInt64 = 21,
		Real32 = 4,
		Real64 = 5,
		Boolean = 11,
		String = 8,
		DateTime = 101,
		Reference = 102,
		Char16 = 103,
		Object = 13
	}

	public enum AuthenticationLevel
	{
		Default = 0,
		None = 1,
		Connect = 2,
		Call = 3,
		Packet = 4,
		PacketIntegrity = 5,
		PacketPrivacy = 6,
		Unchanged = -1
	}

	public enum ImpersonationLevel
	{
		Default = 0,
		Anonymous = 1,
		Identify = 2,
		Impersonate = 3,
		Delegate = 4
	}

	public enum PutType
	{
		None = 0,
		UpdateOnly = 1,
		CreateOnly = 2,
		UpdateOrCreate = 3
	}
}
