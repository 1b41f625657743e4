/*
 * Defines an exception that adds a numeric error code to its message and keeps that code across
 * serialization under the key ErrorCode.
 */
using System;
using System.Runtime.Serialization;

namespace LorreTro.WMI.Exceptions
{
	[Serializable]
	public class RemoteInstallException : Exception
	{
		public uint ErrorCode { get; }
		public RemoteInstallException(string message, uint errorCode) : base(message)
		{
			ErrorCode = errorCode;
		}

		protected RemoteInstallException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Reads the value back as uint, matching the type GetObjectData stores.
			ErrorCode = (uint) info.GetValue("ErrorCode", typeof (uint));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ErrorCode", ErrorCode);
		}
	}
}
