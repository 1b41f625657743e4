// Stands in for Windows PowerShell 5 (System.Management.Automation): the records of the error,
// progress, verbose, warning and debug streams, and the exceptions PowerShell throws.
using System.Runtime.Serialization;

namespace System.Management.Automation
{
	public enum ErrorCategory
	{
		NotSpecified = 0,
		OpenError = 1,
		CloseError = 2,
		DeviceError = 3,
		DeadlockDetected = 4,
		InvalidArgument = 5,
		InvalidData = 6,
		InvalidOperation = 7,
		InvalidResult = 8,
		InvalidType = 9,
		MetadataError = 10,
		NotImplemented = 11,
		NotInstalled = 12,
		ObjectNotFound = 13,
		OperationStopped = 14,
		OperationTimeout = 15,
		SyntaxError = 16,
		ParserError = 17,
		PermissionDenied = 18,
		ResourceBusy = 19,
		ResourceExists = 20,
		ResourceUnavailable = 21,
		ReadError = 22,
		WriteError = 23,
		FromStdErr = 24,
		SecurityError = 25,
		ProtocolError = 26,
		ConnectionError = 27,
		AuthenticationError = 28,
		LimitsExceeded = 29,
		QuotaExceeded = 30,
		NotEnabled = 31
	}

	public class ErrorCategoryInfo
	{
		internal ErrorCategoryInfo(ErrorRecord record)
		{
			Category = record.category;
			Reason = record.Exception.GetType().Name;
			TargetName = record.TargetObject?.ToString() ?? "";
		}

		public ErrorCategory Category { get; }

		public string Reason { get; }

		public string TargetName { get; }

		public override string ToString() => $"{Category}: ({TargetName}:) [], {Reason}";
	}

	public class ErrorDetails
	{
		public ErrorDetails(string message)
		{
			Message = message;
		}

		public string Message { get; }

		public override string ToString() => Message;
	}

	public class ErrorRecord
	{
		internal readonly ErrorCategory category;

		public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
		{
			Exception = exception ?? throw new ArgumentNullException(nameof(exception));
			FullyQualifiedErrorId = errorId ?? "";
			category = errorCategory;
			TargetObject = targetObject;
		}

		public Exception Exception { get; }

		public string FullyQualifiedErrorId { get; internal set; }

		public object TargetObject { get; }

		public ErrorCategoryInfo CategoryInfo => new ErrorCategoryInfo(this);

		public ErrorDetails ErrorDetails { get; set; }

		/// <summary>The message: the error details where set, else the exception's.</summary>
		public override string ToString() => ErrorDetails?.Message ?? Exception.Message;
	}

	public enum ProgressRecordType
	{
		Processing = 0,
		Completed = 1
	}

	public class ProgressRecord
	{
		public ProgressRecord(int activityId, string activity, string statusDescription)
		{
			ActivityId = activityId;
			Activity = activity;
			StatusDescription = statusDescription;
		}

		public int ActivityId { get; }

		public string Activity { get; set; }

		public string StatusDescription { get; set; }

		public string CurrentOperation { get; set; }

		public int ParentActivityId { get; set; } = -1;

		public int PercentComplete { get; set; } = -1;

		public int SecondsRemaining { get; set; } = -1;

		public ProgressRecordType RecordType { get; set; }

		public override string ToString() => $"parent = {ParentActivityId} id = {ActivityId} act = {Activity} stat = {StatusDescription} cur = {CurrentOperation} pct = {PercentComplete} sec = {SecondsRemaining} type = {RecordType}";
	}

	public class InformationalRecord
	{
		internal InformationalRecord(string message)
		{
			Message = message;
		}

		public string Message { get; set; }

		public override string ToString() => Message;
	}

	public class VerboseRecord : InformationalRecord
	{
		public VerboseRecord(string message) : base(message)
		{
		}
	}

	public class WarningRecord : InformationalRecord
	{
		public WarningRecord(string message) : base(message)
		{
		}
	}

	public class DebugRecord : InformationalRecord
	{
		public DebugRecord(string message) : base(message)
		{
		}
	}

	/// <summary>The base of PowerShell's errors; ErrorRecord is the record the error stream holds.</summary>
	[Serializable]
	public class RuntimeException : SystemException
	{
		private ErrorRecord errorRecord;

		public RuntimeException() : this("") { }

		public RuntimeException(string message) : base(message) { }

		public RuntimeException(string message, Exception innerException) : base(message, innerException) { }

		public RuntimeException(string message, Exception innerException, ErrorRecord errorRecord) : base(message, innerException)
		{
			this.errorRecord = errorRecord;
		}

		protected RuntimeException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public virtual ErrorRecord ErrorRecord
		{
			get => errorRecord ?? (errorRecord = new ErrorRecord(this, ErrorId, Category, null));
			internal set => errorRecord = value;
		}

		/// <summary>Raised by a throw statement: it ends the whole script, not just the statement.</summary>
		internal bool Thrown { get; set; }

		internal virtual string ErrorId => "RuntimeException";

		internal virtual ErrorCategory Category => ErrorCategory.NotSpecified;
	}

	/// <summary>A command failed with an exception of its own; ErrorRecord.Exception is that exception.</summary>
	[Serializable]
	public class CmdletInvocationException : RuntimeException
	{
		public CmdletInvocationException() { }

		public CmdletInvocationException(string message) : base(message) { }

		public CmdletInvocationException(string message, Exception innerException) : base(message, innerException) { }

		internal CmdletInvocationException(ErrorRecord errorRecord)
			: base(errorRecord.ToString(), errorRecord.Exception, errorRecord) { }

		protected CmdletInvocationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class CommandNotFoundException : RuntimeException
	{
		public CommandNotFoundException() { }

		public CommandNotFoundException(string message) : base(message) { }

		public CommandNotFoundException(string message, Exception innerException) : base(message, innerException) { }

		protected CommandNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public string CommandName { get; set; }

		internal override string ErrorId => "CommandNotFoundException";

		internal override ErrorCategory Category => ErrorCategory.ObjectNotFound;
	}

	[Serializable]
	public class ParameterBindingException : RuntimeException
	{
		public ParameterBindingException() { }

		public ParameterBindingException(string message) : base(message) { }

		public ParameterBindingException(string message, Exception innerException) : base(message, innerException) { }

		protected ParameterBindingException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		internal override string ErrorId => "NamedParameterNotFound";

		internal override ErrorCategory Category => ErrorCategory.InvalidArgument;
	}

	[Serializable]
	public class ParseException : RuntimeException
	{
		public ParseException() { }

		public ParseException(string message) : base(message) { }

		public ParseException(string message, Exception innerException) : base(message, innerException) { }

		protected ParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		internal override string ErrorId => "ParseException";

		internal override ErrorCategory Category => ErrorCategory.ParserError;
	}

	/// <summary>The pipeline was stopped (PowerShell.Stop, Pipeline.Stop).</summary>
	[Serializable]
	public class PipelineStoppedException : RuntimeException
	{
		public PipelineStoppedException() : base("The pipeline has been stopped.") { }

		public PipelineStoppedException(string message) : base(message) { }

		public PipelineStoppedException(string message, Exception innerException) : base(message, innerException) { }

		protected PipelineStoppedException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		internal override ErrorCategory Category => ErrorCategory.OperationStopped;
	}

	/// <summary>An error made terminating by -ErrorAction Stop ($ErrorActionPreference = 'Stop').</summary>
	[Serializable]
	public class ActionPreferenceStopException : RuntimeException
	{
		public ActionPreferenceStopException() { }

		public ActionPreferenceStopException(string message) : base(message) { }

		public ActionPreferenceStopException(string message, Exception innerException) : base(message, innerException) { }

		internal ActionPreferenceStopException(ErrorRecord errorRecord)
			: base(errorRecord.ToString(), errorRecord.Exception, errorRecord) { }

		protected ActionPreferenceStopException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class PSInvalidOperationException : InvalidOperationException
	{
		public PSInvalidOperationException() { }

		public PSInvalidOperationException(string message) : base(message) { }

		public PSInvalidOperationException(string message, Exception innerException) : base(message, innerException) { }

		protected PSInvalidOperationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

namespace System.Management.Automation.Remoting
{
	/// <summary>Connecting to a remote computer over WinRM failed; ErrorCode is WinRM's.</summary>
	[Serializable]
	public class PSRemotingTransportException : RuntimeException
	{
		public PSRemotingTransportException() { }

		public PSRemotingTransportException(string message) : base(message) { }

		public PSRemotingTransportException(string message, Exception innerException) : base(message, innerException) { }

		internal PSRemotingTransportException(int errorCode, string message) : base(message)
		{
			ErrorCode = errorCode;
		}

		protected PSRemotingTransportException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public int ErrorCode { get; set; }

		internal override string ErrorId => "PSSessionStateBroken";

		internal override ErrorCategory Category => ErrorCategory.OpenError;
	}
}
