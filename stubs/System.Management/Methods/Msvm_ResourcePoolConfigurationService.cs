// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// Msvm_ResourcePoolConfigurationService (root\virtualization\v2), by which virtual SANs (Fibre
// Channel connection pools) are made from the host's pool of virtual Fibre Channel switches,
// and the Fibre Channel methods of Msvm_VirtualSystemManagementService (the WWPN generator and
// its range). A pool made here has its Msvm_ResourcePoolSettingData, the settings of the host
// resources it holds (Msvm_ElementSettingData), its parents (Msvm_ElementAllocatedFromPool) and
// allocation capabilities whose default settings are its parent's with the pool's PoolID.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using static System.Management.Msvm_VirtualEthernetSwitchManagementService;

namespace System.Management
{
	internal static class Msvm_ResourcePoolConfigurationService
	{
		private const uint InvalidParameter = 32773;
		private const ushort Failed = 32768;

		/// <summary>CreatePool(PoolSettings, ParentPools[], AllocationSettings[]): a pool of the settings' PoolID holding the given host resources; Pool is its path.</summary>
		[CimMethod("Msvm_ResourcePoolConfigurationService", "CreatePool")]
		private static void CreatePool(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var settings = call.EmbeddedArg("PoolSettings");
			var parents = (call["ParentPools"] as string[] ?? new string[0]).Select(p => Find(repo, ns, p)).ToArray();
			var allocations = call.EmbeddedArgs("AllocationSettings");
			string poolId = settings?.Get("PoolID") as string;
			if (string.IsNullOrEmpty(poolId) || parents.Length == 0 || parents.Any(p => p == null || !p.Class.IsA("Msvm_ResourcePool")))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			ushort type = Convert.ToUInt16(settings.Get("ResourceType") ?? (ushort)0);
			string subType = settings.Get("ResourceSubType") as string;
			string instanceId = "Microsoft:" + Guid.NewGuid().ToString().ToUpperInvariant();
			call.SetOut("Pool", @"\\" + repo.HostName + @"\" + ns.Name + ":Msvm_ResourcePool.InstanceID=" + ManagementPath.FormatKeyValue(instanceId));
			Jobs.Start(call, "Creating resource pool " + poolId, () =>
			{
				if (Pools(repo, ns, type).Any(p => string.Equals(p.Get("PoolID") as string, poolId, StringComparison.OrdinalIgnoreCase)))
					throw new JobFailedException(Failed, $"A resource pool named '{poolId}' already exists.");
				var pool = repo.Create(ns, "Msvm_ResourcePool", new Dictionary<string, object>
				{
					["InstanceID"] = instanceId, ["PoolID"] = poolId, ["Primordial"] = false, ["ResourceType"] = type,
					["ResourceSubType"] = subType, ["OtherResourceType"] = settings.Get("OtherResourceType") ?? "",
					["ElementName"] = settings.Get("ElementName") ?? poolId, ["AllocationUnits"] = "count",
					["HealthState"] = (ushort)5, ["OperationalStatus"] = new ushort[] { 2 }
				});
				var values = settings.Values.Where(kv => kv.Value != null && ns.FindClass("Msvm_ResourcePoolSettingData").FindProperty(kv.Key) != null)
					.ToDictionary(kv => kv.Key, kv => kv.Value);
				values["InstanceID"] = instanceId + "\\Settings";
				Associate(repo, ns, "Msvm_ElementSettingData", "ManagedElement", pool, "SettingData", repo.Create(ns, "Msvm_ResourcePoolSettingData", values));
				foreach (var parent in parents)
					Associate(repo, ns, "Msvm_ElementAllocatedFromPool", "Antecedent", parent, "Dependent", pool);
				var parentDefaults = Defaults(repo, ns, parents[0]);
				var caps = repo.Create(ns, "Msvm_AllocationCapabilities", new Dictionary<string, object>
				{
					["InstanceID"] = instanceId + "\\Capabilities", ["ElementName"] = settings.Get("ElementName") ?? poolId,
					["ResourceType"] = type, ["ResourceSubType"] = subType, ["SharingMode"] = (ushort)3, ["RequestTypesSupported"] = (ushort)3
				});
				Associate(repo, ns, "Msvm_ElementCapabilities", "ManagedElement", pool, "Capabilities", caps);
				if (parentDefaults != null)
				{
					var copy = parentDefaults.Values.ToDictionary(kv => kv.Key, kv => CimValue.Copy(kv.Value));
					copy["InstanceID"] = "Microsoft:Definition\\" + Guid.NewGuid().ToString().ToUpperInvariant() + "\\Default";
					copy["PoolID"] = poolId;
					var defaults = repo.Create(ns, parentDefaults.ClassName, copy);
					repo.Create(ns, "Msvm_SettingsDefineCapabilities", new Dictionary<string, object>
					{
						["GroupComponent"] = caps.FullPath, ["PartComponent"] = defaults.FullPath,
						["ValueRole"] = (ushort)0, ["ValueRange"] = (ushort)0, ["PropertyPolicy"] = (ushort)0
					});
				}
				SetAllocations(repo, ns, pool, allocations, parentDefaults?.ClassName);
			});
		}

		/// <summary>DeletePool(Pool): a pool made by CreatePool goes, with its settings and capabilities.</summary>
		[CimMethod("Msvm_ResourcePoolConfigurationService", "DeletePool")]
		private static void DeletePool(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var pool = Find(repo, ns, call["Pool"]);
			if (pool == null || !pool.Class.IsA("Msvm_ResourcePool") || pool.Get("Primordial") is bool p && p)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Deleting resource pool " + pool.Get("PoolID"), () =>
			{
				foreach (var settings in repo.Associators(ns, pool, "Msvm_ElementSettingData", null, null, null))
					RemoveWithAssociations(repo, ns, settings);
				foreach (var caps in repo.Associators(ns, pool, "Msvm_ElementCapabilities", null, null, null))
				{
					foreach (var defaults in repo.Associators(ns, caps, "Msvm_SettingsDefineCapabilities", null, null, null))
						RemoveWithAssociations(repo, ns, defaults);
					RemoveWithAssociations(repo, ns, caps);
				}
				RemoveWithAssociations(repo, ns, pool);
			});
		}

		/// <summary>
		/// ModifyPoolSettings(ChildPool, PoolSettings): the pool's settings take the given values; a
		/// new PoolID renames the pool (and what is allocated from it).
		/// </summary>
		[CimMethod("Msvm_ResourcePoolConfigurationService", "ModifyPoolSettings")]
		private static void ModifyPoolSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var pool = Find(repo, ns, call["ChildPool"]);
			var given = call.EmbeddedArg("PoolSettings");
			var settings = pool == null ? null : repo.Associators(ns, pool, "Msvm_ElementSettingData", "Msvm_ResourcePoolSettingData", null, null).FirstOrDefault();
			if (settings == null || given == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Modifying resource pool " + pool.Get("PoolID"), () =>
			{
				string oldId = pool.Get("PoolID") as string;
				repo.Set(settings, Changes(settings, given));
				var poolChanges = new Dictionary<string, object>();
				if (given.Get("ElementName") != null) poolChanges["ElementName"] = given.Get("ElementName");
				if (given.Get("PoolID") is string newId && !string.Equals(newId, oldId, StringComparison.Ordinal))
				{
					poolChanges["PoolID"] = newId;
					var type = pool.Get("ResourceType");
					foreach (var rasd in repo.InstancesOf(ns, "CIM_ResourceAllocationSettingData")
						.Where(r => string.Equals(r.Get("PoolID") as string, oldId, StringComparison.OrdinalIgnoreCase) && CimValue.SameValue(r.Get("ResourceType"), type)))
						repo.Set(rasd, new Dictionary<string, object> { ["PoolID"] = newId });
				}
				repo.Set(pool, poolChanges);
			});
		}

		/// <summary>ModifyPoolResources(ChildPool, ParentPools[], AllocationSettings[]): the pool holds the given host resources instead of its former ones.</summary>
		[CimMethod("Msvm_ResourcePoolConfigurationService", "ModifyPoolResources")]
		private static void ModifyPoolResources(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var pool = Find(repo, ns, call["ChildPool"]);
			var allocations = call.EmbeddedArgs("AllocationSettings");
			if (pool == null || !pool.Class.IsA("Msvm_ResourcePool") || allocations.Length == 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Modifying the resources of pool " + pool.Get("PoolID"), () =>
			{
				var old = repo.Associators(ns, pool, "Msvm_ElementSettingData", "CIM_ResourceAllocationSettingData", null, null);
				string cls = old.FirstOrDefault()?.ClassName;
				foreach (var rasd in old) RemoveWithAssociations(repo, ns, rasd);
				SetAllocations(repo, ns, pool, allocations, cls);
			});
		}

		/// <summary>Stores the host resources a pool holds, each as settings of the pool's own class of allocation.</summary>
		private static void SetAllocations(CimRepository repo, CimNamespace ns, CimData pool, CimData[] allocations, string className)
		{
			var cls = ns.FindClass(className ?? "Msvm_ResourceAllocationSettingData");
			foreach (var given in allocations)
			{
				var values = given.Values.Where(kv => kv.Value != null && cls.FindProperty(kv.Key) != null).ToDictionary(kv => kv.Key, kv => kv.Value);
				values["InstanceID"] = pool.Get("InstanceID") + "\\" + Guid.NewGuid().ToString().ToUpperInvariant();
				values["PoolID"] = pool.Get("PoolID");
				Associate(repo, ns, "Msvm_ElementSettingData", "ManagedElement", pool, "SettingData", repo.Create(ns, cls.Name, values));
			}
		}

		private static IEnumerable<CimData> Pools(CimRepository repo, CimNamespace ns, ushort type) =>
			repo.InstancesOf(ns, "Msvm_ResourcePool").Where(p => CimValue.SameValue(p.Get("ResourceType"), type));

		/// <summary>The default settings of a pool (its capabilities' Msvm_SettingsDefineCapabilities of ValueRole 0).</summary>
		private static CimData Defaults(CimRepository repo, CimNamespace ns, CimData pool)
		{
			foreach (var caps in repo.Associators(ns, pool, "Msvm_ElementCapabilities", "Msvm_AllocationCapabilities", null, null))
				foreach (var sdc in repo.References(ns, caps, "Msvm_SettingsDefineCapabilities", "GroupComponent"))
					if (CimValue.SameValue(sdc.Get("ValueRole"), (ushort)0))
						return Find(repo, ns, sdc.Get("PartComponent"));
			return null;
		}
	}

	/// <summary>The Fibre Channel methods of Msvm_VirtualSystemManagementService.</summary>
	internal static class Msvm_VirtualSystemManagementServiceFibreChannel
	{
		private const uint InvalidParameter = 32773;

		/// <summary>The WWPNs handed out by GenerateWwpn, per host, that no adapter holds yet.</summary>
		private static readonly ConditionalWeakTable<CimRepository, HashSet<ulong>> Generated = new ConditionalWeakTable<CimRepository, HashSet<ulong>>();

		/// <summary>
		/// GenerateWwpn(NumberOfWwpns): GeneratedWwpn, the lowest port names of the host's range
		/// (Msvm_VirtualSystemManagementServiceSettingData Minimum/MaximumWWPNAddress) that no Fibre
		/// Channel adapter holds and none handed out before.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "GenerateWwpn")]
		private static void GenerateWwpn(MethodCall call)
		{
			uint count = call.Arg<uint>("NumberOfWwpns");
			var repo = call.Repository;
			var ns = call.Namespace;
			var settings = repo.InstancesOf(ns, "Msvm_VirtualSystemManagementServiceSettingData").FirstOrDefault();
			if (count == 0 || settings == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			ulong min = Hex(settings.Get("MinimumWWPNAddress")), max = Hex(settings.Get("MaximumWWPNAddress"));
			var generated = Generated.GetOrCreateValue(repo);
			var result = new List<string>();
			lock (generated)
			{
				var used = new HashSet<ulong>(generated);
				foreach (var port in repo.InstancesOf(ns, "Msvm_SyntheticFcPortSettingData"))
					foreach (string p in new[] { "VirtualPortWWPN", "SecondaryWWPN" })
						if (port.Get(p) is string s && s.Length > 0) used.Add(Hex(s));
				for (ulong w = min; w <= max && result.Count < count; w++)
					if (!used.Contains(w))
					{
						generated.Add(w);
						result.Add(w.ToString("X16", CultureInfo.InvariantCulture));
					}
			}
			if (result.Count < count)
			{
				call.ReturnValue = 32768;
				return;
			}
			call.SetOut("GeneratedWwpn", result.ToArray());
			call.ReturnValue = 0;
		}

		/// <summary>ModifyServiceSettings(SettingData): the service's settings (WWPN range, WWNN, default paths...) take the given values.</summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "ModifyServiceSettings")]
		private static void ModifyServiceSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var given = call.EmbeddedArg("SettingData");
			var settings = given == null ? null : ById(repo, ns, "Msvm_VirtualSystemManagementServiceSettingData", given.Get("InstanceID"));
			if (settings == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Modifying the virtual system management service settings", () => repo.Set(settings, Changes(settings, given)));
		}

		private static ulong Hex(object text) => ulong.Parse(text as string ?? "0", NumberStyles.HexNumber, CultureInfo.InvariantCulture);
	}
}
