// Stands in for the Windows WMI service with a Hyper-V host behind it: the guest shutdown
// service of a virtual machine, Msvm_ShutdownComponent (root\virtualization\v2). It answers
// only while the machine runs and the component is enabled.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace System.Management
{
	internal static class Msvm_ShutdownComponent
	{
		private const uint InvalidParameter = 32773, InvalidState = 32775;

		/// <summary>
		/// InitiateShutdown(Force, Reason): 0, and the guest shuts down: the machine is Shutting
		/// Down (4) for a moment, then off (3). A machine that does not run, or is already
		/// changing state, gives 32775.
		/// </summary>
		[CimMethod("Msvm_ShutdownComponent", "InitiateShutdown")]
		private static void InitiateShutdown(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var component = call.Target;
			var vm = repo.Associators(ns, component, "Msvm_SystemDevice", "Msvm_ComputerSystem", "PartComponent", "GroupComponent").FirstOrDefault();
			if (vm == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			if (HyperVModel.State(vm) != HyperVModel.Running || HyperVModel.IsTransitioning(vm) || HyperVModel.State(component) != HyperVModel.Running)
			{
				call.ReturnValue = InvalidState;
				return;
			}
			repo.Set(vm, new Dictionary<string, object> { ["EnabledState"] = HyperVModel.ShuttingDown, ["TransitioningToState"] = HyperVModel.Off });
			// The method declares no job: the guest shuts down after the call has returned 0.
			Task.Run(() =>
			{
				Thread.Sleep(Jobs.RunTime);
				repo.Set(vm, new Dictionary<string, object>
				{
					["EnabledState"] = HyperVModel.Off,
					["TransitioningToState"] = HyperVModel.NotApplicable,
					["RequestedState"] = HyperVModel.Off,
					["TimeOfLastStateChange"] = HyperVModel.Now(),
					["OnTimeInMilliseconds"] = 0UL
				});
				repo.Set(component, new Dictionary<string, object> { ["EnabledState"] = HyperVModel.Off });
				foreach (var kvp in repo.Associators(ns, vm, "Msvm_SystemDevice", "Msvm_KvpExchangeComponent", null, null))
					repo.Set(kvp, new Dictionary<string, object> { ["EnabledState"] = HyperVModel.Off });
			});
		}
	}
}
