using System;
using System.Linq;
using System.Runtime.Serialization;

namespace LorreTro.Virtualization.Exceptions
{
	/// <summary>
	/// An error of the suite's own operations, described by an <see cref="ErrorInfo"/> (a code and
	/// key, value parameters) that callers read back through <see cref="Error"/>.
	/// </summary>
	[Serializable]
	public class LorreTroException : Exception
	{
		public LorreTroException(ErrorInfo error, Exception innerException = null, string message = null)
			: base(message ?? FormatMessage(error), innerException ?? error?.Exception)
		{
			Error = error;
		}

		/// <summary>
		/// ErrorInfo is not serializable, so a deserialized exception keeps only its message.
		/// </summary>
		protected LorreTroException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ErrorInfo Error { get; }

		/// <summary>
		/// The code of the error (what a helper process returns as its exit code).
		/// </summary>
		public ErrorCode LorreTroError => Error?.Code ?? ErrorCode.UnknownError;

		public string ErrorMessage => Message;

		/// <summary>
		/// The code with its parameters, e.g. "ObjectNotFound (Path: C:\t)".
		/// </summary>
		private static string FormatMessage(ErrorInfo error)
		{
			if (error == null) return null;
			var code = error.ErrorMessage ?? error.Code.ToString();
			return error.MessageParameters.Count == 0
				? code
				: $"{code} ({string.Join(", ", error.MessageParameters.Select(p => $"{p.Key}: {p.Value}"))})";
		}
	}
}
