using System;
using System.Collections.Generic;
using System.Globalization;

namespace LorreTro.Virtualization.Exceptions
{
	public class ErrorInfo
	{
		private ErrorInfo()
		{
			Code = ErrorCode.Success;
			ErrorMessage = string.Empty;
			MessageParameters = new Dictionary<string, string>();
		}

		public ErrorInfo(ErrorCode errorCode, Exception exception = null) : this()
		{
			Code = errorCode;
			ErrorMessage = errorCode.ToString();
			Exception = exception;
		}

		/// <summary>
		/// Values are read as key, value pairs; with an odd count the last key is dropped.
		/// </summary>
		public ErrorInfo(ErrorCode errorCode, params string[] values) : this(errorCode, (Exception)null)
		{
			AddMessageParameters(values);
		}

		/// <summary>
		/// Takes an exception and key, value pairs; the pairs are added after the Code and
		/// ErrorMessage set by the chained constructor.
		/// </summary>
		public ErrorInfo(ErrorCode errorCode, Exception exception = null, params string[] values) : this(errorCode,
			exception)
		{
			AddMessageParameters(values);
		}

		/// <summary>
		/// Unlike the public constructors, this one leaves ErrorMessage null, so ToString returns
		/// null for errors built through it.
		/// </summary>
		private ErrorInfo(ErrorCode errorCode, Exception exception, int detailedCode,
			DetailedErrorSource detailedSource,
			IDictionary<string, string> messageParams, CultureInfo culture, string exceptionDetails)
		{
			Code = errorCode;
			Exception = exception;
			Culture = culture;
			DetailedCode = detailedCode;
			DetailedSource = detailedSource;
			ExceptionDetails = exceptionDetails;
			MessageParameters = new Dictionary<string, string>(messageParams);
		}

		/// <param name="detailedCode">A error code that is provided by external system.</param>
		/// <param name="detailedSource">External system that provides error code information.</param>
		public ErrorInfo(ErrorCode errorCode, Exception exception, int detailedCode,
			DetailedErrorSource detailedSource)
			: this(errorCode, exception, detailedCode, detailedSource,
				new Dictionary<string, string>(),  null, string.Empty)
		{
		}

		/// <param name="detailedCode">A error code that is provided by external system.</param>
		/// <param name="detailedSource">External system that provides error code information.</param>
		public ErrorInfo(ErrorCode errorCode, int detailedCode, DetailedErrorSource detailedSource, string firstKey,
			string firstValue, params string[] values)
			: this(errorCode, null, detailedCode, detailedSource)
		{
			// Dictionary.Add throws ArgumentException on a duplicate key, including a later pair
			// reusing firstKey.
			MessageParameters.Add(firstKey, firstValue);
			AddMessageParameters(values);
		}

		public override string ToString()
		{
			return ErrorMessage;
		}


		/// <summary>
		/// Even positions are keys and odd positions their values: ("vm", "a", "host", "b") adds
		/// vm=a and host=b. A duplicate key throws ArgumentException.
		/// </summary>
		private void AddMessageParameters(params string[] values)
		{
			if (values != null)
			{
				var keyFlag = true;
				var key = string.Empty;
				foreach (var str in values)
				{
					if (keyFlag)
					{
						key = str;
					}
					else
					{
						MessageParameters.Add(key, str);
					}
					keyFlag = !keyFlag;
				}
			}
		}

		public ErrorCode Code { get; }

		public string ErrorMessage { get; }

		public Exception Exception { get; }

		public Dictionary<string, string> MessageParameters { get; }

		/// <summary>
		/// A error code that is provided by external system (for example, Win32 API last error).
		/// </summary>
		public int DetailedCode { get; }
		
		/// <summary>
		/// External system that provides error code information.
		/// </summary>
		public DetailedErrorSource DetailedSource { get; }

		public string ExceptionDetails { get; }

		/// <summary>
		/// Never assigned here, so it stays null unless set elsewhere.
		/// </summary>
		public static ErrorInfo ErrorSuccess;

		public CultureInfo Culture { get; }
	}
}
