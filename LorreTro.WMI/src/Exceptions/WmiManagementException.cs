using System;
using System.Management;
using System.Runtime.Serialization;

namespace LorreTro.WMI.Exceptions
{
	/// <summary>
	/// A WMI namespace could not be connected (WmiHelper.GetScope); the ManagementException WMI
	/// gave is the inner exception and its status is ErrorCode.
	/// </summary>
	[Serializable]
	public class WmiManagementException : Exception
	{
		public WmiManagementException(string message, ManagementException innerException) : base(message, innerException)
		{
			ErrorCode = innerException?.ErrorCode ?? ManagementStatus.Failed;
		}

		public ManagementStatus ErrorCode { get; }

		protected WmiManagementException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			ErrorCode = (ManagementStatus)info.GetValue("ErrorCode", typeof(ManagementStatus));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ErrorCode", ErrorCode);
		}
	}
}
