// Stands in for the Windows WMI service with a Hyper-V host behind it: the keyboard of a virtual
// machine, Msvm_Keyboard (root\virtualization\v2). TypeText types into the guest only while the
// machine runs; the keys the guest received are kept in the keyboard's TypedText.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static class Msvm_Keyboard
	{
		private const uint Success = 0, InvalidParameter = 32773, InvalidState = 32775;

		/// <summary>
		/// TypeText(asciiText): 0, and the guest receives the text's keys. Text with characters
		/// outside ASCII gives 32773; a machine that does not run (or is changing state) gives 32775.
		/// </summary>
		[CimMethod("Msvm_Keyboard", "TypeText")]
		private static void TypeText(MethodCall call)
		{
			var repo = call.Repository;
			var keyboard = call.Target;
			var vm = repo.Associators(call.Namespace, keyboard, "Msvm_SystemDevice", "Msvm_ComputerSystem", "PartComponent", "GroupComponent").FirstOrDefault();
			var text = call["asciiText"] as string;
			if (vm == null || text == null || text.Any(c => c > 127))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			if (HyperVModel.State(vm) != HyperVModel.Running || HyperVModel.IsTransitioning(vm))
			{
				call.ReturnValue = InvalidState;
				return;
			}
			repo.Set(keyboard, new Dictionary<string, object> { ["TypedText"] = (keyboard.Get("TypedText") as string) + text });
			call.ReturnValue = Success;
		}
	}
}
