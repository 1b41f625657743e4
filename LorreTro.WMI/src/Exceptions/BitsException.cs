/*
 * Defines an exception that carries a BitsError along with a description. It keeps both across
 * serialization by writing the error's code, description and context, plus the description, under
 * named keys that the protected constructor reads back.
 */
using System;
using System.Runtime.Serialization;
using LorreTro.WMI.Bits;

namespace LorreTro.WMI.Exceptions
{
	[Serializable]
	public class BitsException : Exception
	{
		public BitsException(BitsError bitsError, string descirption) : base($"{descirption} Error: {bitsError}")
		{
			BitsError = bitsError;
			Description = descirption;
		}
		public BitsError BitsError { get; }
		public string Description { get; }

		protected BitsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// These key names and value types must match what GetObjectData writes, or
			// deserialization fails.
			BitsError = new BitsError((uint)info.GetValue("ErrorCode", typeof(uint)), 
				(string)info.GetValue("ErrorDescription", typeof(string)), 
				(string)info.GetValue("ErrorContext", typeof(string)));
			Description = (string)info.GetValue("Description", typeof(string));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ErrorCode", BitsError.ErrorCode);
			info.AddValue("ErrorDescription", BitsError.ErrorDescription);
			info.AddValue("ErrorContext", BitsError.ErrorContext);
			info.AddValue("Description", Description);
		}
	}
}
