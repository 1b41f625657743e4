// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// Msvm_ComputerSystem (root\virtualization\v2), applied to the host's model.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static class Msvm_ComputerSystem
	{
		// EnabledState / RequestedState values of Hyper-V (v2).
		private const ushort Running = 2, Off = 3, ShutDown = 4, Saved = 6, Paused = 9, Reboot = 10, Reset = 11, NotApplicable = 12;
		// The v1 requests Paused and Suspended, still sent by some callers; they mean pause and save.
		private const ushort V1Paused = 32768, V1Suspended = 32769;

		private const uint NotSupported = 32770, InvalidParameter = 32773, InvalidState = 32775;

		/// <summary>
		/// RequestStateChange(RequestedState, TimeoutPeriod): 4096 and a job; when the job is done
		/// EnabledState is the requested state (reboot and reset leave the VM running).
		/// A request that does not fit the current state, or comes while another change is under
		/// way, gives 32775; an unknown one 32773.
		/// </summary>
		[CimMethod("Msvm_ComputerSystem", "RequestStateChange")]
		private static void RequestStateChange(MethodCall call)
		{
			var vm = call.Target;
			if ((vm.Get("Caption") as string) == "Hosting Computer System")
			{
				call.ReturnValue = NotSupported;
				return;
			}
			ushort requested = call.Arg<ushort>("RequestedState");
			// One change at a time: while a job moves the VM, TransitioningToState names its target.
			object transitioning = vm.Get("TransitioningToState");
			if (transitioning != null && Convert.ToUInt16(transitioning) != NotApplicable)
			{
				call.ReturnValue = InvalidState;
				return;
			}
			ushort current = Convert.ToUInt16(vm.Get("EnabledState") ?? (ushort)0);
			if (requested == V1Paused) requested = Paused;
			if (requested == V1Suspended) requested = Saved;

			ushort? next;
			switch (requested)
			{
				case Running:
					next = current == Off || current == Saved || current == Paused ? Running : (ushort?)null;
					break;
				case Off:
					next = current == Running || current == Paused || current == Saved ? Off : (ushort?)null;
					break;
				case ShutDown:
					next = current == Running ? Off : (ushort?)null;
					break;
				case Saved:
					next = current == Running || current == Paused ? Saved : (ushort?)null;
					break;
				case Paused:
					next = current == Running ? Paused : (ushort?)null;
					break;
				case Reboot:
				case Reset:
					next = current == Running || current == Paused ? Running : (ushort?)null;
					break;
				default:
					call.ReturnValue = InvalidParameter;
					return;
			}
			if (next == null)
			{
				call.ReturnValue = InvalidState;
				return;
			}

			var repo = call.Repository;
			var ns = call.Namespace;
			ushort target = next.Value;
			repo.Set(vm, new Dictionary<string, object> { ["TransitioningToState"] = target });
			Jobs.Start(call, "Changing the state of virtual machine " + vm.Get("ElementName"), () =>
			{
				// A machine that was off or saved starts now; a reboot or reset starts it again.
				if (current == Off || current == Saved || requested == Reboot || requested == Reset) HyperVModel.Started(vm);
				repo.Set(vm, new Dictionary<string, object>
				{
					["EnabledState"] = target,
					["TransitioningToState"] = NotApplicable,
					["RequestedState"] = requested,
					["TimeOfLastStateChange"] = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now),
					["OnTimeInMilliseconds"] = target == Running || target == Paused ? HyperVModel.SinceStart(vm) : 0UL
				});
				// The guest's shutdown and data exchange services answer only while the guest runs.
				foreach (var component in repo.Associators(ns, vm, "Msvm_SystemDevice", "Msvm_ShutdownComponent", null, null)
					.Concat(repo.Associators(ns, vm, "Msvm_SystemDevice", "Msvm_KvpExchangeComponent", null, null)))
					repo.Set(component, new Dictionary<string, object> { ["EnabledState"] = target == Running ? Running : Off });
			}, jobType: 2);
		}
	}
}
