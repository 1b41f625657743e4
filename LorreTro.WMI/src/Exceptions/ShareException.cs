/*
 * Defines an exception holding a message and a numeric error code, saving and restoring the code
 * under the key ErrorCode.
 */
using System;
using System.Runtime.Serialization;

namespace LorreTro.WMI.Exceptions
{
	[Serializable]
	public class ShareException : Exception
	{
		public uint ErrorCode { get; }
		public ShareException(string message, uint errorCode) : base(message)
		{
			ErrorCode = errorCode;
		}

		protected ShareException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The cast expects the stored value to be a uint, as GetObjectData writes it.
			ErrorCode = (uint)info.GetValue("ErrorCode", typeof (uint));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ErrorCode", ErrorCode);
		}
	}
}
