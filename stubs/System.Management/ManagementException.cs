// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// the error WMI reports. The private fields keep the names the suite reaches by reflection.
using System.Runtime.Serialization;

namespace System.Management
{
	[Serializable]
	public class ManagementException : SystemException
	{
		private ManagementBaseObject errorObject;
		private ManagementStatus errorCode;

		public ManagementException() : this(ManagementStatus.Failed, "", null)
		{
		}

		public ManagementException(string message) : this(ManagementStatus.Failed, message, null)
		{
		}

		public ManagementException(string message, Exception innerException) : base(message, innerException)
		{
			errorCode = innerException is ManagementException inner ? inner.ErrorCode : ManagementStatus.Failed;
			HResult = (int)errorCode;
		}

		protected ManagementException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			errorCode = (ManagementStatus)info.GetInt32("errorCode");
		}

		internal ManagementException(ManagementStatus status, string message, ManagementBaseObject errorInformation)
			: base(string.IsNullOrEmpty(message) ? GetMessage(status) : message)
		{
			errorCode = status;
			errorObject = errorInformation;
			HResult = (int)status;
		}

		/// <summary>Throws the error Windows gives for <paramref name="status"/>.</summary>
		internal static ManagementException For(ManagementStatus status)
		{
			return new ManagementException(status, null, null);
		}

		public ManagementStatus ErrorCode => errorCode;

		public ManagementBaseObject ErrorInformation => errorObject;

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("errorCode", (int)errorCode);
		}

		/// <summary>The short text WMI gives each status (it ends with a space, as on Windows).</summary>
		private static string GetMessage(ManagementStatus status)
		{
			switch (status)
			{
				case ManagementStatus.NotFound: return "Not found ";
				case ManagementStatus.InvalidNamespace: return "Invalid namespace ";
				case ManagementStatus.InvalidClass: return "Invalid class ";
				case ManagementStatus.InvalidQuery: return "Invalid query ";
				case ManagementStatus.InvalidMethod: return "Invalid method ";
				case ManagementStatus.InvalidMethodParameters: return "Invalid method Parameter(s) ";
				case ManagementStatus.InvalidParameter: return "Invalid parameter ";
				case ManagementStatus.InvalidObjectPath: return "Invalid object path ";
				case ManagementStatus.InvalidObject: return "Invalid object ";
				case ManagementStatus.MethodNotImplemented: return "This method is not implemented in any class ";
				case ManagementStatus.NotSupported: return "Not supported ";
				case ManagementStatus.AccessDenied: return "Access denied ";
				case ManagementStatus.LocalCredentials: return "User credentials cannot be used for local connections ";
				case ManagementStatus.TypeMismatch: return "Type mismatch ";
				case ManagementStatus.Timedout: return "Timed out ";
				case ManagementStatus.CallCanceled: return "Call cancelled ";
				case ManagementStatus.AlreadyExists: return "Already exists ";
				case ManagementStatus.ProviderFailure: return "Provider failure ";
				case ManagementStatus.ProviderLoadFailure: return "Provider load failure ";
				case ManagementStatus.ProviderNotCapable: return "Provider is not capable of the attempted operation ";
				case ManagementStatus.ShuttingDown: return "Shutting down ";
				case ManagementStatus.ReadOnly: return "Read-only ";
				default: return "Generic failure ";
			}
		}
	}
}
