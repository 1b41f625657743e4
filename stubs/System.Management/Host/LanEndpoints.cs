// Stands in for the Windows WMI service with a Hyper-V host behind it: the LAN endpoints
// (Msvm_LANEndpoint, root\virtualization\v2) of the virtual machines' network adapters, made
// afresh from the host's model each time a query or path names them. A running (or paused)
// machine has one for each network adapter of its settings, named by the adapter's instance,
// with the adapter's MAC address; a machine that does not run has none.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static class LanEndpoints
	{
		private const string ClassName = "Msvm_LANEndpoint";

		/// <summary>Puts the endpoints of the model in the place of those the namespace had, when <paramref name="cls"/> is theirs.</summary>
		internal static void Refresh(CimRepository repo, CimNamespace ns, CimClass cls)
		{
			var endpointClass = ns.FindClass(ClassName);
			if (cls == null || endpointClass == null || !endpointClass.IsA(cls.Name)) return;
			List<CimData> running;
			lock (repo.Sync)
				running = ns.Instances.Where(i => i.Class.IsA("Msvm_ComputerSystem") && (i.Get("Caption") as string) == "Virtual Machine" && HyperVModel.IsActive(i)).ToList();
			var found = new List<CimData>();
			foreach (var vm in running)
			{
				var settings = HyperVModel.SettingsOf(repo, ns, vm);
				if (settings == null) continue;
				foreach (var adapter in HyperVModel.ResourcesOf(repo, ns, settings)
					.Where(r => r.Class.IsA("Msvm_SyntheticEthernetPortSettingData") || r.Class.IsA("Msvm_EmulatedEthernetPortSettingData")))
				{
					var endpoint = new CimData(endpointClass) { Server = repo.HostName, Namespace = ns.Name };
					foreach (var decl in endpointClass.AllProperties)
						if (decl.Default != null) endpoint.Values[decl.Name] = CimValue.Copy(decl.Default);
					endpoint.Values["SystemName"] = vm.Get("Name");
					endpoint.Values["Name"] = adapter.Get("InstanceID");
					endpoint.Values["ElementName"] = adapter.Get("ElementName");
					endpoint.Values["MACAddress"] = adapter.Get("Address");
					endpoint.Values["EnabledState"] = HyperVModel.Running;
					found.Add(endpoint);
				}
			}
			lock (repo.Sync)
			{
				ns.Instances.RemoveAll(i => i.Class.IsA(ClassName));
				ns.Instances.AddRange(found);
			}
		}
	}
}
