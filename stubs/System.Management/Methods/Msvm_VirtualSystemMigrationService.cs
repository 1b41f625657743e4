// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// Msvm_VirtualSystemMigrationService (root\virtualization\v2), applied to the host's model.
// A live migration moves the virtual machine (with its checkpoints and settings) from this
// host's model into the destination host's; a storage migration changes its paths (and moves
// the real files behind them, where there are any). Migrations run as Msvm_MigrationJob; a
// destination with no host file fails the job as a host that cannot be reached does. The staged
// migration through a planned VM (MigrationType 32770) gives 32770 Not supported.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace System.Management
{
	internal static class Msvm_VirtualSystemMigrationService
	{
		private const uint NotSupported = 32770, InvalidParameter = 32773, InvalidState = 32775;
		private const ushort Failed = 32768;

		// Msvm_VirtualSystemMigrationSettingData.MigrationType
		private const ushort VirtualSystem = 32768, Storage = 32769, PlannedVirtualSystem = 32770, VirtualSystemAndStorage = 32771, StorageDeepCheck = 32772;

		// Msvm_ComputerSystem.EnabledState of a VM that can move: running, off, saved, paused.
		private static readonly ushort[] MovableStates = { 2, 3, 6, 9 };

		private const string SettingClass = "Msvm_VirtualSystemMigrationServiceSettingData";
		private const string NetworkClass = "Msvm_VirtualSystemMigrationNetworkSettingData";

		/// <summary>The virtual machines a migration job is under way for (one at a time each).</summary>
		private static readonly ConcurrentDictionary<CimData, bool> Migrating = new ConcurrentDictionary<CimData, bool>();

		private sealed class Migration
		{
			public CimRepository Source;
			public CimNamespace Namespace;
			public CimData Vm;
			public string Id, Name;
			public ushort Type;
			public string DestinationHost;
			public CimData NewSystem;
			public CimData[] NewResources;
			public bool RetainSource;

			public bool MovesSystem => Type == VirtualSystem || Type == VirtualSystemAndStorage;
		}

		[CimMethod("Msvm_VirtualSystemMigrationService", "MigrateVirtualSystemToHost")]
		private static void MigrateVirtualSystemToHost(MethodCall call) => Start(call, call["DestinationHost"] as string, false);

		/// <summary>MigrateVirtualSystemToSystem: the destination is the host computer system DestinationSystem names.</summary>
		[CimMethod("Msvm_VirtualSystemMigrationService", "MigrateVirtualSystemToSystem")]
		private static void MigrateVirtualSystemToSystem(MethodCall call)
		{
			string destination = call["DestinationSystem"] as string;
			string host = null;
			try
			{
				if (!string.IsNullOrEmpty(destination)) host = new ManagementPath(destination).Server;
			}
			catch (ArgumentException)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var migration = Start(call, host, false);
			if (migration != null && migration.MovesSystem)
				call.SetOut("NewComputerSystem", $@"\\{host}\{migration.Namespace.Name}:{migration.Vm.RelPath}");
		}

		/// <summary>
		/// CheckVirtualSystemIsMigratable: the checks of a migration without the move. IsMigratable
		/// tells the answer; the job fails with the reason when the VM cannot move.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemMigrationService", "CheckVirtualSystemIsMigratable")]
		private static void CheckVirtualSystemIsMigratable(MethodCall call)
		{
			var migration = Start(call, call["DestinationHost"] as string, true);
			if (migration != null)
			{
				string problem = null;
				try
				{
					Check(migration);
				}
				catch (JobFailedException e)
				{
					problem = e.Message;
				}
				call.SetOut("IsMigratable", problem == null);
			}
		}

		/// <summary>
		/// Checks the parameters (32773 for a VM, setting data or migration type it cannot take,
		/// 32775 for a VM that is changing state or already moving) and starts the migration job.
		/// </summary>
		private static Migration Start(MethodCall call, string destinationHost, bool checkOnly)
		{
			var m = new Migration { Source = call.Repository, Namespace = call.Namespace, DestinationHost = destinationHost };
			m.Vm = VirtualSystemCopy.FindVirtualMachine(call, call["ComputerSystem"] as string);
			CimData settings;
			try
			{
				settings = call.EmbeddedArg("MigrationSettingData");
				m.NewSystem = call.EmbeddedArg("NewSystemSettingData");
				m.NewResources = call.EmbeddedArgs("NewResourceSettingData");
			}
			catch (ManagementException)
			{
				call.ReturnValue = InvalidParameter;
				return null;
			}
			if (m.Vm == null || settings == null || !settings.Class.IsA("Msvm_VirtualSystemMigrationSettingData"))
			{
				call.ReturnValue = InvalidParameter;
				return null;
			}
			m.Type = Convert.ToUInt16(settings.Get("MigrationType") ?? (ushort)0);
			m.RetainSource = Equals(settings.Get("RetainVhdCopiesOnSource"), true);
			m.Id = m.Vm.Get("Name") as string;
			m.Name = m.Vm.Get("ElementName") as string;
			if (m.Type == StorageDeepCheck) m.Type = Storage;
			bool sameHost = VirtualSystemCopy.SameHost(m.Source, destinationHost);
			// The staged move through a planned VM on the destination is not carried out here.
			if (m.Type == PlannedVirtualSystem)
			{
				call.ReturnValue = NotSupported;
				return null;
			}
			// A storage move stays on its host.
			if (m.Type != VirtualSystem && m.Type != Storage && m.Type != VirtualSystemAndStorage
				|| (m.Type == Storage && !sameHost)
				|| m.NewResources.Any(r => !OwnedBy(r, m.Id)))
			{
				call.ReturnValue = InvalidParameter;
				return null;
			}
			ushort state = Convert.ToUInt16(m.Vm.Get("EnabledState") ?? (ushort)0);
			object transitioning = m.Vm.Get("TransitioningToState");
			if ((m.MovesSystem && !MovableStates.Contains(state)) || (transitioning != null && Convert.ToUInt16(transitioning) != 12)
				|| Migrating.ContainsKey(m.Vm))
			{
				call.ReturnValue = InvalidState;
				return null;
			}

			string what = checkOnly ? "Checking migration" : m.Type == Storage ? "Moving the storage" : "Migrating";
			if (!checkOnly) Migrating[m.Vm] = true;
			var service = call.Target;
			var job = Jobs.Start(call, $"{what} of virtual machine {m.Name}", () =>
			{
				try
				{
					Check(m);
					if (checkOnly) return;
					Count(m, service, +1);
					try
					{
						if (m.MovesSystem) Move(m);
						else MoveStorage(m);
					}
					finally
					{
						Count(m, service, -1);
					}
				}
				finally
				{
					if (!checkOnly) Migrating.TryRemove(m.Vm, out _);
				}
			}, "Msvm_MigrationJob");
			call.Repository.Set(job, new Dictionary<string, object>
			{
				["VirtualSystemName"] = m.Id,
				["DestinationHost"] = destinationHost,
				["MigrationType"] = m.Type,
				["Cancellable"] = true
			});
			return m;
		}

		private static bool OwnedBy(CimData resource, string id) =>
			resource.Get("InstanceID") is string iid && iid.StartsWith("Microsoft:" + id + "\\", StringComparison.OrdinalIgnoreCase);

		private static void Count(Migration m, CimData service, int change)
		{
			string counter = m.MovesSystem ? "ActiveVirtualSystemMigrationCount" : "ActiveStorageMigrationCount";
			m.Source.Modify(service, s => s.Values[counter] = (uint)Math.Max(0, Convert.ToInt64(s.Get(counter) ?? 0u) + change));
		}

		/// <summary>What stops the migration, as the job error Windows gives (JobFailedException).</summary>
		private static void Check(Migration m)
		{
			string at = $"Virtual machine migration operation for '{m.Name}' failed at migration source '{m.Source.HostName}'. (Virtual machine ID {m.Id})";
			if (!m.MovesSystem) return;

			var sourceSettings = MigrationSettings(m.Source, m.Namespace);
			if (!Equals(sourceSettings?.Get("EnableVirtualSystemMigration"), true))
				throw new JobFailedException(Failed, $"{at} The Virtual Machine Management Service on host '{m.Source.HostName}' is not configured to send live migrations.");
			if (string.IsNullOrEmpty(m.DestinationHost) || VirtualSystemCopy.SameHost(m.Source, m.DestinationHost))
				throw new JobFailedException(Failed, $"{at} The source and the destination of the migration are the same host.");
			var destination = VirtualSystemCopy.Connect(m.DestinationHost,
				$"{at} The Virtual Machine Management Service failed to establish a connection for a virtual machine migration with host '{m.DestinationHost}':");
			var dstNs = destination.FindNamespace(m.Namespace.Name)
				?? throw new JobFailedException(Failed, $"{at} Host '{m.DestinationHost}' has no Hyper-V.");
			if (!Equals(MigrationSettings(destination, dstNs)?.Get("EnableVirtualSystemMigration"), true))
				throw new JobFailedException(Failed, $"{at} The Virtual Machine Management Service on host '{destination.HostName}' is not configured to receive live migrations.");
			if (VirtualSystemCopy.FindVirtualMachine(destination, dstNs, m.Id) != null)
				throw new JobFailedException(Failed, $"{at} A virtual machine with the same identifier already exists on host '{destination.HostName}'.");

			var parts = VirtualSystemCopy.Collect(m.Source, m.Namespace, m.Vm, true);
			foreach (var port in parts.Owned.Where(i => i.Class.IsA("Msvm_EthernetPortAllocationSettingData")))
				foreach (var switchPath in port.Get("HostResource") as string[] ?? new string[0])
				{
					string name = m.Source.Find(m.Namespace, switchPath)?.Get("ElementName") as string;
					if (name != null && !destination.InstancesOf(dstNs, "Msvm_VirtualEthernetSwitch").Any(s => CimValue.SameValue(s.Get("ElementName"), name)))
						throw new JobFailedException(Failed, $"{at} Could not find Ethernet switch '{name}' on host '{destination.HostName}'.");
				}
			// Without a storage move the disks must be where the destination finds them.
			if (m.Type == VirtualSystem)
				foreach (var disk in Disks(parts))
					foreach (var path in disk.Get("HostResource") as string[] ?? new string[0])
					{
						string here = VirtualSystemCopy.HostFile(m.Source, path), there = VirtualSystemCopy.HostFile(destination, path);
						if (here != null && IO.File.Exists(here) && !IO.File.Exists(there))
							throw new JobFailedException(Failed, $"{at} The virtual hard disk '{path}' cannot be found on host '{destination.HostName}'.");
					}
		}

		private static IEnumerable<CimData> Disks(VirtualSystemParts parts) =>
			parts.Owned.Where(i => i.Class.IsA("CIM_ResourceAllocationSettingData") && i.Get("HostResource") is string[] && Convert.ToUInt16(i.Get("ResourceType") ?? (ushort)0) == 31);

		/// <summary>The VM leaves this host's model and enters the destination's (new paths applied for a move with storage).</summary>
		private static void Move(Migration m)
		{
			var destination = VirtualSystemCopy.Connect(m.DestinationHost, "");
			var parts = VirtualSystemCopy.Collect(m.Source, m.Namespace, m.Vm, true);
			var moves = new List<KeyValuePair<string, string>>();
			VirtualSystemCopy.CopyTo(parts, destination, copy => ApplyNewSettings(m, copy, moves),
				name => throw new JobFailedException(Failed, $"Could not find Ethernet switch '{name}'."));
			foreach (var move in moves) VirtualSystemCopy.CopyHostFile(m.Source, move.Key, destination, move.Value, m.RetainSource);
			VirtualSystemCopy.Remove(parts);
		}

		/// <summary>The VM stays; its folders and disk paths change to the new ones, the files behind them move.</summary>
		private static void MoveStorage(Migration m)
		{
			var parts = VirtualSystemCopy.Collect(m.Source, m.Namespace, m.Vm, true);
			var moves = new List<KeyValuePair<string, string>>();
			foreach (var i in parts.Owned)
			{
				CimData changed;
				lock (m.Source.Sync) changed = i.Clone();
				ApplyNewSettings(m, changed, moves);
				m.Source.Modify(i, x =>
				{
					foreach (var kv in changed.Values) x.Values[kv.Key] = kv.Value;
				});
			}
			foreach (var move in moves) VirtualSystemCopy.CopyHostFile(m.Source, move.Key, m.Source, move.Value, m.RetainSource);
		}

		/// <summary>
		/// Applies NewSystemSettingData (data roots of the realized settings) and
		/// NewResourceSettingData (HostResource and pool of the resource with that InstanceID) to
		/// one instance of the VM; a changed disk path is noted as a file to move.
		/// </summary>
		private static void ApplyNewSettings(Migration m, CimData i, List<KeyValuePair<string, string>> moves)
		{
			if (m.NewSystem != null && i.Class.IsA("Msvm_VirtualSystemSettingData") && !VirtualSystemCopy.IsSnapshot(i)
				&& CimValue.SameValue(i.Get("VirtualSystemIdentifier"), m.Id))
			{
				foreach (var name in new[] { "ConfigurationDataRoot", "SnapshotDataRoot", "SwapFileDataRoot", "SuspendDataRoot", "LogDataRoot" })
					if (m.NewSystem.FindProperty(name) != null && m.NewSystem.Get(name) is string root && root.Length > 0)
						i.Values[name] = root;
				if (i.Get("ConfigurationDataRoot") is string config)
					i.Values["ConfigurationFile"] = config.TrimEnd('\\') + @"\Virtual Machines\" + m.Id + ".vmcx";
			}
			var given = m.NewResources.FirstOrDefault(r => CimValue.SameValue(r.Get("InstanceID"), i.Get("InstanceID")));
			if (given == null || !i.Class.IsA("CIM_ResourceAllocationSettingData")) return;
			if (given.Get("HostResource") is string[] paths)
			{
				var old = i.Get("HostResource") as string[] ?? new string[0];
				for (int n = 0; n < Math.Min(old.Length, paths.Length); n++)
					if (!string.Equals(old[n], paths[n], StringComparison.OrdinalIgnoreCase))
						moves.Add(new KeyValuePair<string, string>(old[n], paths[n]));
				i.Values["HostResource"] = paths.Clone();
			}
			if (given.FindProperty("PoolID") != null && given.Get("PoolID") != null) i.Values["PoolID"] = given.Get("PoolID");
		}

		private static CimData MigrationSettings(CimRepository repo, CimNamespace ns)
		{
			var service = repo.InstancesOf(ns, "Msvm_VirtualSystemMigrationService").FirstOrDefault();
			return service == null ? null : VirtualSystemCopy.ServiceSettings(repo, ns, service, SettingClass);
		}

		#region Service and network settings

		/// <summary>
		/// ModifyServiceSettings(ServiceSettingData): the embedded
		/// Msvm_VirtualSystemMigrationServiceSettingData replaces the values of the service's
		/// settings (unset ones are kept). 32773 for other settings, a limit of 0 or an unknown
		/// authentication type.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemMigrationService", "ModifyServiceSettings")]
		private static void ModifyServiceSettings(MethodCall call)
		{
			var repo = call.Repository;
			var current = VirtualSystemCopy.ServiceSettings(repo, call.Namespace, call.Target, SettingClass);
			CimData given;
			try
			{
				given = call.EmbeddedArg("ServiceSettingData");
			}
			catch (ManagementException)
			{
				given = null;
			}
			if (current == null || given == null || !given.Class.IsA(SettingClass)
				|| (given.Get("InstanceID") != null && !CimValue.SameValue(given.Get("InstanceID"), current.Get("InstanceID")))
				|| Equals(given.Get("MaximumActiveVirtualSystemMigration"), 0u) || Equals(given.Get("MaximumActiveStorageMigration"), 0u)
				|| (given.Get("AuthenticationType") is uint auth && auth > 1))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var changes = new Dictionary<string, object>();
			foreach (var decl in current.Class.AllProperties)
				if (!decl.IsKey && given.FindProperty(decl.Name) != null && given.Get(decl.Name) != null)
					changes[decl.Name] = given.Get(decl.Name);
			Jobs.Start(call, "Modifying virtual system migration service settings", () => repo.Set(current, changes));
		}

		/// <summary>
		/// AddNetworkSettings(NetworkSettings[]): each embedded
		/// Msvm_VirtualSystemMigrationNetworkSettingData becomes a network of the service's
		/// settings (subnet as Windows writes it; Metric and Tags as given). 32773 for a subnet
		/// that is no IP subnet or is there already.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemMigrationService", "AddNetworkSettings")]
		private static void AddNetworkSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var settings = VirtualSystemCopy.ServiceSettings(repo, ns, call.Target, SettingClass);
			var items = EmbeddedNetworks(call);
			var existing = Networks(repo, ns, settings).Select(n => Key(n.Get("SubnetNumber") as string, n.Get("PrefixLength"))).ToList();
			var adding = new List<Dictionary<string, object>>();
			foreach (var item in items ?? new CimData[0])
			{
				string subnet = Normalize(item.Get("SubnetNumber") as string, item.Get("PrefixLength"));
				string key = subnet == null ? null : Key(subnet, item.Get("PrefixLength"));
				if (key == null || existing.Contains(key)) items = null;
				else
				{
					existing.Add(key);
					adding.Add(new Dictionary<string, object>
					{
						["InstanceID"] = @"Microsoft:MigrationNetwork\" + key,
						["ElementName"] = key,
						["SubnetNumber"] = subnet,
						["PrefixLength"] = item.Get("PrefixLength"),
						["Metric"] = item.Get("Metric") ?? (uint)(existing.Count - 1),
						["Tags"] = item.Get("Tags") ?? new string[0]
					});
				}
			}
			if (settings == null || items == null || items.Length == 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Adding virtual system migration networks", () =>
			{
				foreach (var values in adding)
				{
					var network = repo.Create(ns, NetworkClass, values);
					repo.Create(ns, "Msvm_VirtualSystemMigrationServiceSettingDataComponent", new Dictionary<string, object>
					{
						["GroupComponent"] = settings.FullPath,
						["PartComponent"] = network.FullPath
					});
				}
				UpdateListeners(repo, ns, call.Target, settings);
			});
		}

		/// <summary>ModifyNetworkSettings(NetworkSettings[]): Metric and Tags of the networks the embedded instances name (by InstanceID, else by subnet).</summary>
		[CimMethod("Msvm_VirtualSystemMigrationService", "ModifyNetworkSettings")]
		private static void ModifyNetworkSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var networks = Networks(repo, ns, VirtualSystemCopy.ServiceSettings(repo, ns, call.Target, SettingClass));
			var changes = new List<KeyValuePair<CimData, Dictionary<string, object>>>();
			var items = EmbeddedNetworks(call);
			foreach (var item in items ?? new CimData[0])
			{
				var target = networks.FirstOrDefault(n => item.Get("InstanceID") != null
					? CimValue.SameValue(n.Get("InstanceID"), item.Get("InstanceID"))
					: Key(n.Get("SubnetNumber") as string, n.Get("PrefixLength")) == Key(Normalize(item.Get("SubnetNumber") as string, item.Get("PrefixLength")), item.Get("PrefixLength")));
				if (target == null)
				{
					items = null;
					break;
				}
				var values = new Dictionary<string, object>();
				if (item.Get("Metric") != null) values["Metric"] = item.Get("Metric");
				if (item.Get("Tags") != null) values["Tags"] = item.Get("Tags");
				changes.Add(new KeyValuePair<CimData, Dictionary<string, object>>(target, values));
			}
			if (items == null || items.Length == 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Modifying virtual system migration networks", () =>
			{
				foreach (var change in changes) repo.Set(change.Key, change.Value);
			});
		}

		/// <summary>RemoveNetworkSettings(NetworkSettings[]): the networks named by path (or embedded instance) leave the service's settings.</summary>
		[CimMethod("Msvm_VirtualSystemMigrationService", "RemoveNetworkSettings")]
		private static void RemoveNetworkSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var settings = VirtualSystemCopy.ServiceSettings(repo, ns, call.Target, SettingClass);
			var networks = Networks(repo, ns, settings);
			var removing = new List<CimData>();
			foreach (var text in call["NetworkSettings"] as string[] ?? new string[0])
			{
				CimData target;
				try
				{
					target = text.TrimStart().StartsWith("<", StringComparison.Ordinal)
						? networks.FirstOrDefault(n => CimValue.SameValue(n.Get("InstanceID"), CimXml.ParseInstance(text, ns.FindClass).Get("InstanceID")))
						: networks.FirstOrDefault(n => ReferenceEquals(n, repo.Find(ns, new ManagementPath(text))));
				}
				catch (Exception e) when (e is ManagementException || e is ArgumentException)
				{
					target = null;
				}
				if (target == null)
				{
					call.ReturnValue = InvalidParameter;
					return;
				}
				removing.Add(target);
			}
			if (settings == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Removing virtual system migration networks", () =>
			{
				foreach (var network in removing)
				{
					foreach (var link in repo.References(ns, network, null, null)) repo.Delete(link);
					repo.Delete(network);
				}
				UpdateListeners(repo, ns, call.Target, settings);
			});
		}

		private static CimData[] EmbeddedNetworks(MethodCall call)
		{
			try
			{
				var items = call.EmbeddedArgs("NetworkSettings");
				return items.All(i => i != null && i.Class.IsA(NetworkClass)) ? items : null;
			}
			catch (ManagementException)
			{
				return null;
			}
		}

		private static List<CimData> Networks(CimRepository repo, CimNamespace ns, CimData settings) =>
			settings == null ? new List<CimData>()
				: repo.Associators(ns, settings, "Msvm_VirtualSystemMigrationServiceSettingDataComponent", NetworkClass, null, null);

		/// <summary>The subnet address as Windows writes it (::0 as ::); null when it is no address or the prefix is too long.</summary>
		private static string Normalize(string subnet, object prefixLength)
		{
			if (subnet == null || prefixLength == null || !IPAddress.TryParse(subnet.Trim(), out var address)) return null;
			int max = address.AddressFamily == Net.Sockets.AddressFamily.InterNetwork ? 32 : 128;
			return Convert.ToInt32(prefixLength, CultureInfo.InvariantCulture) <= max ? address.ToString() : null;
		}

		private static string Key(string subnet, object prefixLength) =>
			subnet == null ? null : subnet + "/" + Convert.ToString(prefixLength, CultureInfo.InvariantCulture);

		/// <summary>
		/// MigrationServiceListenerIPAddressList: the host's addresses (Win32_NetworkAdapterConfiguration)
		/// that lie in one of the migration networks.
		/// </summary>
		private static void UpdateListeners(CimRepository repo, CimNamespace ns, CimData service, CimData settings)
		{
			var cimv2 = repo.FindNamespace(@"root\cimv2");
			var addresses = cimv2 == null ? new List<string>()
				: repo.InstancesOf(cimv2, "Win32_NetworkAdapterConfiguration").Where(c => Equals(c.Get("IPEnabled"), true))
					.SelectMany(c => c.Get("IPAddress") as string[] ?? new string[0]).ToList();
			var networks = Networks(repo, ns, settings);
			var listening = addresses.Where(a => networks.Any(n => InSubnet(a, n.Get("SubnetNumber") as string, Convert.ToInt32(n.Get("PrefixLength") ?? (byte)0)))).ToArray();
			repo.Set(service, new Dictionary<string, object> { ["MigrationServiceListenerIPAddressList"] = listening });
		}

		private static bool InSubnet(string address, string subnet, int prefix)
		{
			if (!IPAddress.TryParse(address, out var a) || subnet == null || !IPAddress.TryParse(subnet, out var s) || a.AddressFamily != s.AddressFamily) return false;
			byte[] x = a.GetAddressBytes(), y = s.GetAddressBytes();
			for (int bit = 0; bit < prefix && bit < x.Length * 8; bit++)
			{
				int mask = 0x80 >> (bit % 8);
				if ((x[bit / 8] & mask) != (y[bit / 8] & mask)) return false;
			}
			return true;
		}

		#endregion
	}
}
