// Stands in for the Windows WMI service with a Hyper-V host behind it: the shutdown methods of
// Win32_OperatingSystem (root\cimv2). The host records each request in its System event log
// (event 1074, as Windows writes it); a restart also moves LastBootUpTime to now.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static class Win32_OperatingSystem
	{
		// Win32Shutdown flags: 0 log off, 1 shut down, 2 reboot, 8 power off; +4 forces.
		private const int LogOff = 0, Shutdown = 1, RebootFlag = 2, PowerOff = 8, Forced = 4;

		[CimMethod("Win32_OperatingSystem", "Reboot")]
		private static void Reboot(MethodCall call) => Record(call, RebootFlag, null);

		[CimMethod("Win32_OperatingSystem", "Shutdown")]
		private static void ShutdownMethod(MethodCall call) => Record(call, Shutdown, null);

		[CimMethod("Win32_OperatingSystem", "Win32Shutdown")]
		private static void Win32Shutdown(MethodCall call) => Record(call, call.Arg<int>("Flags"), null);

		[CimMethod("Win32_OperatingSystem", "Win32ShutdownTracker")]
		private static void Win32ShutdownTracker(MethodCall call) =>
			Record(call, call.Arg<int>("Flags"), call["Comment"] as string, call.Arg<uint>("ReasonCode"));

		private static void Record(MethodCall call, int flags, string comment, uint reasonCode = 0x80070015)
		{
			int kind = flags & ~Forced;
			if (kind != LogOff && kind != Shutdown && kind != RebootFlag && kind != PowerOff)
			{
				call.ReturnValue = 87; // ERROR_INVALID_PARAMETER
				return;
			}
			var repo = call.Repository;
			var os = call.Target;
			string host = repo.HostName;
			string now = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);
			if (kind != LogOff)
			{
				string type = kind == RebootFlag ? "restart" : "power off";
				string verb = kind == RebootFlag ? "restart" : "power off";
				var log = repo.InstancesOf(call.Namespace, "Win32_NTLogEvent");
				uint record = log.Where(e => string.Equals(e.Get("Logfile") as string, "System", StringComparison.OrdinalIgnoreCase))
					.Select(e => Convert.ToUInt32(e.Get("RecordNumber") ?? 0u)).DefaultIfEmpty(0u).Max() + 1;
				string process = @"C:\Windows\system32\wbem\wmiprvse.exe (" + host + ")";
				string reason = "0x" + reasonCode.ToString("X8");
				repo.Create(call.Namespace, "Win32_NTLogEvent", new Dictionary<string, object>
				{
					["Logfile"] = "System",
					["RecordNumber"] = record,
					["EventCode"] = (ushort)1074,
					["EventIdentifier"] = 0x8000042Au,
					["EventType"] = (byte)4,
					["Type"] = "Information",
					["Category"] = (ushort)0,
					["ComputerName"] = host,
					["SourceName"] = "User32",
					["TimeGenerated"] = now,
					["TimeWritten"] = now,
					["InsertionStrings"] = new[] { process, host, "No title for this reason could be found", reason, type, comment ?? "" },
					["Message"] = $"The process {process} has initiated the {verb} of computer {host} for the following reason: " +
						$"No title for this reason could be found\r\n Reason Code: {reason}\r\n Shutdown Type: {type}\r\n Comment: {comment}"
				});
			}
			if (kind == RebootFlag)
				repo.Set(os, new Dictionary<string, object> { ["LastBootUpTime"] = now });
			call.ReturnValue = 0;
		}
	}
}
