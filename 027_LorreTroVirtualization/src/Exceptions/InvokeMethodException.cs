using System;
using System.Management;
using LorreTro.WMI;

namespace LorreTro.Virtualization.Exceptions
{
	/// <summary>
	/// A WMI method that returned a code other than Completed.
	/// </summary>
	[Serializable]
	public class InvokeMethodException : Exception
	{
		public InvokeMethodException(string methodName, ManagementScope scope, WmiReturnCode returnCode)
			: base($"Invoke method {methodName} failed on '{scope?.GetServer()}' with code {returnCode}")
		{
			MethodName = methodName;
			ReturnCode = returnCode;
		}

		public string MethodName { get; }

		public WmiReturnCode ReturnCode { get; }
	}
}
