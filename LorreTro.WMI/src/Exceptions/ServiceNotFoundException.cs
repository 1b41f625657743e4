using System;
using System.Runtime.Serialization;

namespace LorreTro.WMI.Exceptions
{
	/// <summary>
	/// The host has no Windows service of the name asked for (WmiService).
	/// </summary>
	[Serializable]
	public class ServiceNotFoundException : Exception
	{
		public string ServiceName { get; }

		public ServiceNotFoundException(string serviceName) : base($"Service '{serviceName}' not found")
		{
			ServiceName = serviceName;
		}

		protected ServiceNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			ServiceName = info.GetString("ServiceName");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ServiceName", ServiceName);
		}
	}
}
