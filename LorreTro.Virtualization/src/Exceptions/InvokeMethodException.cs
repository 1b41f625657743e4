using System;
using System.Management;
using LorreTro.WMI;

namespace LorreTro.Virtualization.Exceptions
{
	/// <summary>
	/// A WMI method that returned a code other than Completed: a Hyper-V operation the host
	/// refused, caught where callers take a HyperVException.
	/// </summary>
	[Serializable]
	public class InvokeMethodException : HyperVException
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
