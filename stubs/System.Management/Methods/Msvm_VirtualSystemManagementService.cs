// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// Msvm_VirtualSystemManagementService (root\virtualization\v2), applied to the host's model.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static class Msvm_VirtualSystemManagementService
	{
		private const uint InvalidParameter = 32773;

		/// <summary>
		/// ModifySystemSettings(SystemSettings): the embedded Msvm_VirtualSystemSettingData (CIM-XML
		/// text) names the settings by InstanceID; its values replace theirs (unset ones are kept).
		/// A new ElementName of the realized settings is the VM's new name.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "ModifySystemSettings")]
		private static void ModifySystemSettings(MethodCall call)
		{
			var given = call.EmbeddedArg("SystemSettings");
			var repo = call.Repository;
			var settings = given == null ? null
				: repo.InstancesOf(call.Namespace, "Msvm_VirtualSystemSettingData")
					.FirstOrDefault(s => CimValue.SameValue(s.Get("InstanceID"), given.Get("InstanceID")));
			if (settings == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var changes = new Dictionary<string, object>();
			foreach (var decl in settings.Class.AllProperties)
			{
				if (decl.IsKey || given.FindProperty(decl.Name) == null) continue;
				object v = given.Get(decl.Name);
				if (v != null) changes[decl.Name] = v;
			}
			repo.Set(settings, changes);
			if (changes.TryGetValue("ElementName", out object name) &&
				string.Equals(settings.Get("VirtualSystemType") as string, "Microsoft:Hyper-V:System:Realized", StringComparison.OrdinalIgnoreCase))
				foreach (var vm in repo.Associators(call.Namespace, settings, "Msvm_SettingsDefineState", "Msvm_ComputerSystem", null, null))
					repo.Set(vm, new Dictionary<string, object> { ["ElementName"] = name });
			call.ReturnValue = 0;
		}
	}
}
