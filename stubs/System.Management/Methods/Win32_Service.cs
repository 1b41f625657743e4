// Stands in for the Windows WMI service with a Hyper-V host behind it: the start and stop
// methods of Win32_Service (root\cimv2), applied to the service's State and Started. The
// Virtual Machine Management service (vmms) is what answers for root\virtualization\v2: its
// Msvm_VirtualSystemManagementService starts and stops with it.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static class Win32_Service
	{
		// Win32_Service return codes: 6 the service is not active, 10 already running, 14 disabled.
		private const uint NotActive = 6, AlreadyRunning = 10, Disabled = 14;

		[CimMethod("Win32_Service", "StartService")]
		private static void StartService(MethodCall call)
		{
			if (Equals(call.Target.Get("Started"), true))
				call.ReturnValue = AlreadyRunning;
			else if (string.Equals(call.Target.Get("StartMode") as string, "Disabled", StringComparison.OrdinalIgnoreCase))
				call.ReturnValue = Disabled;
			else
				Set(call, true);
		}

		[CimMethod("Win32_Service", "StopService")]
		private static void StopService(MethodCall call)
		{
			if (!Equals(call.Target.Get("Started"), true))
				call.ReturnValue = NotActive;
			else
				Set(call, false);
		}

		private static void Set(MethodCall call, bool running)
		{
			var repo = call.Repository;
			repo.Set(call.Target, new Dictionary<string, object> { ["Started"] = running, ["State"] = running ? "Running" : "Stopped" });
			if (!string.Equals(call.Target.Get("Name") as string, "vmms", StringComparison.OrdinalIgnoreCase))
				return;
			var v2 = repo.FindNamespace(@"root\virtualization\v2");
			if (v2 == null)
				return;
			foreach (var service in repo.InstancesOf(v2, "Msvm_VirtualSystemManagementService").ToList())
				repo.Set(service, new Dictionary<string, object> { ["Started"] = running, ["EnabledState"] = (ushort)(running ? 2 : 3) });
		}
	}
}
