// Stands in for the Windows WMI service with a Hyper-V host behind it: a virtual machine as the
// instances of a host's model that make it up (its computer system, devices, settings, resources,
// checkpoints, replication settings and the associations among them), copied into another host's
// model (a migration, a replica) or taken out of its own (the source of a migration). Used by
// the migration and replication providers.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.Management
{
	internal sealed class VirtualSystemParts
	{
		public CimRepository Repository;
		public CimNamespace Namespace;
		public CimData System;
		/// <summary>The instances of the virtual machine, its computer system first.</summary>
		public readonly List<CimData> Owned = new List<CimData>();
		/// <summary>The associations whose ends are all instances of the virtual machine.</summary>
		public readonly List<CimData> Links = new List<CimData>();
		/// <summary>The associations with an end at an instance of the virtual machine (Links among them).</summary>
		public readonly List<CimData> Touching = new List<CimData>();

		public T Find<T>(Func<CimData, T> pick) where T : class => Owned.Select(pick).FirstOrDefault(x => x != null);
	}

	internal static class VirtualSystemCopy
	{
		public const string V2 = @"root\virtualization\v2";

		// The end of an association that owns the other ends (the VM owns its devices, settings, checkpoints).
		private static readonly string[] OwnerRoles = { "GroupComponent", "Antecedent", "ManagedElement" };

		/// <summary>
		/// The instances that make up <paramref name="vm"/>: its devices (SystemName), settings and
		/// resources (InstanceID Microsoft:&lt;id&gt;...), whatever these own through associations
		/// (checkpoints only when <paramref name="withSnapshots"/>), and the associations touching them.
		/// </summary>
		public static VirtualSystemParts Collect(CimRepository repo, CimNamespace ns, CimData vm, bool withSnapshots)
		{
			var parts = new VirtualSystemParts { Repository = repo, Namespace = ns, System = vm };
			string id = vm.Get("Name") as string;
			string prefix = "Microsoft:" + id;
			lock (repo.Sync)
			{
				var owned = new HashSet<CimData> { vm };
				foreach (var i in ns.Instances)
				{
					if (i.Class.IsAssociation || i.Class.IsA("CIM_Job") || ReferenceEquals(i, vm)) continue;
					if ((i.Class.IsA("CIM_LogicalDevice") && CimValue.SameValue(i.Get("SystemName"), id))
						|| (i.Get("InstanceID") is string iid && (iid.Equals(prefix, StringComparison.OrdinalIgnoreCase) || iid.StartsWith(prefix + "\\", StringComparison.OrdinalIgnoreCase))))
						if (withSnapshots || !IsSnapshot(i)) owned.Add(i);
				}
				var associations = ns.Instances.Where(i => i.Class.IsAssociation).ToList();
				for (bool grown = true; grown;)
				{
					grown = false;
					foreach (var assoc in associations)
					{
						var ends = Ends(repo, ns, assoc);
						if (!ends.Any(e => e.Value != null && owned.Contains(e.Value) && OwnerRoles.Contains(e.Key, StringComparer.OrdinalIgnoreCase))) continue;
						foreach (var e in ends)
						{
							var target = e.Value;
							if (target == null || owned.Contains(target) || OwnerRoles.Contains(e.Key, StringComparer.OrdinalIgnoreCase)) continue;
							if (target.Class.IsA("CIM_System") || target.Class.IsA("CIM_Service") || target.Class.IsA("CIM_Job")) continue;
							if (!withSnapshots && IsSnapshot(target)) continue;
							owned.Add(target);
							grown = true;
						}
					}
				}
				parts.Owned.Add(vm);
				parts.Owned.AddRange(ns.Instances.Where(i => owned.Contains(i) && !ReferenceEquals(i, vm)));
				foreach (var assoc in associations)
				{
					var ends = Ends(repo, ns, assoc);
					if (!ends.Any(e => e.Value != null && owned.Contains(e.Value))) continue;
					parts.Touching.Add(assoc);
					if (ends.All(e => e.Value != null && owned.Contains(e.Value))) parts.Links.Add(assoc);
				}
			}
			return parts;
		}

		public static bool IsSnapshot(CimData i) =>
			i.Class.IsA("CIM_VirtualSystemSettingData") && (i.Get("VirtualSystemType") as string ?? "").IndexOf(":Snapshot:", StringComparison.OrdinalIgnoreCase) >= 0;

		private static List<KeyValuePair<string, CimData>> Ends(CimRepository repo, CimNamespace ns, CimData assoc)
		{
			var ends = new List<KeyValuePair<string, CimData>>();
			foreach (var decl in assoc.Class.AllProperties.Where(p => p.Type == CimType.Reference && !p.IsArray))
				if (assoc.Get(decl.Name) is string path)
					ends.Add(new KeyValuePair<string, CimData>(decl.Name, TryFind(repo, ns, path)));
			return ends;
		}

		private static CimData TryFind(CimRepository repo, CimNamespace ns, string pathText)
		{
			try
			{
				var path = new ManagementPath(pathText);
				if (path.Server.Length > 0 && !SameHost(repo, path.Server)) return null;
				return repo.Find(ns, path);
			}
			catch (Exception e) when (e is ManagementException || e is ArgumentException)
			{
				return null;
			}
		}

		/// <summary>
		/// Adds copies of the parts to <paramref name="dst"/>: references and object paths in values
		/// that name instances of the VM are moved to the destination host, a switch is taken by
		/// name (<paramref name="missingSwitch"/> decides when the destination has none: throw, or
		/// null to leave the port unconnected), other host objects by the same path when the
		/// destination has them. <paramref name="adjust"/> changes each copy before it is added.
		/// </summary>
		public static CimData CopyTo(VirtualSystemParts parts, CimRepository dst, Action<CimData> adjust, Func<string, string> missingSwitch)
		{
			var dstNs = dst.Namespace(parts.Namespace.Name);
			var owned = new HashSet<CimData>(parts.Owned);
			var copies = new List<CimData>();
			lock (parts.Repository.Sync)
				foreach (var i in parts.Owned.Concat(parts.Links))
				{
					var copy = new CimData(dstNs.FindClass(i.ClassName) ?? throw new JobFailedException(32768, $"The class {i.ClassName} is not supported on host '{dst.HostName}'."));
					foreach (var kv in i.Values) copy.Values[kv.Key] = CimValue.Copy(kv.Value);
					copies.Add(copy);
				}
			foreach (var copy in copies)
			{
				foreach (var name in copy.Values.Keys.ToList())
					copy.Values[name] = MapValue(parts, owned, dst, dstNs, copy.Values[name], missingSwitch);
				adjust?.Invoke(copy);
			}
			foreach (var copy in copies) dst.Add(dstNs, copy);
			return copies[0];
		}

		private static object MapValue(VirtualSystemParts parts, HashSet<CimData> owned, CimRepository dst, CimNamespace dstNs, object value, Func<string, string> missingSwitch)
		{
			switch (value)
			{
				case string s:
					return MapPath(parts, owned, dst, dstNs, s, missingSwitch);
				case string[] arr:
					return arr.Select(s => MapPath(parts, owned, dst, dstNs, s, missingSwitch)).Where(s => s != null).ToArray();
				default:
					return value;
			}
		}

		private static string MapPath(VirtualSystemParts parts, HashSet<CimData> owned, CimRepository dst, CimNamespace dstNs, string text, Func<string, string> missingSwitch)
		{
			if (text == null || !text.StartsWith(@"\\", StringComparison.Ordinal) || text.IndexOf(':') < 0) return text;
			var target = TryFind(parts.Repository, parts.Namespace, text);
			if (target == null) return text;
			if (owned.Contains(target)) return @"\\" + dst.HostName + @"\" + dstNs.Name + ":" + target.RelPath;
			if (target.Class.IsA("Msvm_VirtualEthernetSwitch"))
			{
				string name = target.Get("ElementName") as string;
				var same = dst.InstancesOf(dstNs, "Msvm_VirtualEthernetSwitch").FirstOrDefault(s => CimValue.SameValue(s.Get("ElementName"), name));
				return same != null ? same.FullPath : missingSwitch(name);
			}
			return dst.Find(dstNs, target.RelPath)?.FullPath ?? text;
		}

		/// <summary>Takes the parts out of their host: the associations first, the computer system last.</summary>
		public static void Remove(VirtualSystemParts parts)
		{
			foreach (var assoc in parts.Touching) parts.Repository.Delete(assoc);
			foreach (var i in parts.Owned.Skip(1).Reverse()) parts.Repository.Delete(i);
			parts.Repository.Delete(parts.System);
		}

		#region Hosts

		/// <summary>Whether <paramref name="server"/> names the host of <paramref name="repo"/>.</summary>
		public static bool SameHost(CimRepository repo, string server)
		{
			if (string.IsNullOrEmpty(server) || server.Equals(repo.HostName, StringComparison.OrdinalIgnoreCase)) return true;
			try
			{
				return ReferenceEquals(HostDirectory.Get(server), repo);
			}
			catch (COMException)
			{
				return false;
			}
		}

		/// <summary>The host of that name, or JobFailedException as a host that does not answer fails a job.</summary>
		public static CimRepository Connect(string server, string failure)
		{
			try
			{
				return HostDirectory.Get(server);
			}
			catch (COMException)
			{
				throw new JobFailedException(32768, failure + " No such host is known. (0x80072AF9)");
			}
		}

		/// <summary>The virtual machine (not the host) the path names on the host of the call; null otherwise.</summary>
		public static CimData FindVirtualMachine(MethodCall call, string pathText)
		{
			if (string.IsNullOrEmpty(pathText)) return null;
			var vm = TryFind(call.Repository, call.Namespace, pathText);
			return vm != null && vm.Class.IsA("Msvm_ComputerSystem") && !IsHost(call.Repository, vm) ? vm : null;
		}

		public static bool IsHost(CimRepository repo, CimData system) => CimValue.SameValue(system.Get("Name"), repo.HostName);

		public static CimData FindVirtualMachine(CimRepository repo, CimNamespace ns, string id) =>
			repo.InstancesOf(ns, "Msvm_ComputerSystem").FirstOrDefault(s => CimValue.SameValue(s.Get("Name"), id));

		/// <summary>The host's DNS name as Windows gives it (name.domain when it is part of a domain).</summary>
		public static string Fqdn(CimRepository repo)
		{
			var cimv2 = repo.FindNamespace(@"root\cimv2");
			var cs = cimv2 == null ? null : repo.InstancesOf(cimv2, "Win32_ComputerSystem").FirstOrDefault();
			string name = cs?.Get("DNSHostName") as string ?? repo.HostName;
			string domain = cs?.Get("Domain") as string;
			return cs != null && Equals(cs.Get("PartOfDomain"), true) && !string.IsNullOrEmpty(domain) ? name + "." + domain : name;
		}

		/// <summary>The setting data a service is linked to through Msvm_ElementSettingData.</summary>
		public static CimData ServiceSettings(CimRepository repo, CimNamespace ns, CimData service, string settingClass) =>
			repo.Associators(ns, service, "Msvm_ElementSettingData", settingClass, null, null).FirstOrDefault();

		public static string Now() => ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);

		/// <summary>The real file a Windows path of a host is (HostDirectory.MapHostPath); null for other paths.</summary>
		public static string HostFile(CimRepository repo, string windowsPath) => HyperVModel.LocalFile(repo, windowsPath);

		/// <summary>Copies (or moves) the real file behind a host path to another host path, where there is one.</summary>
		public static void CopyHostFile(CimRepository from, string fromPath, CimRepository to, string toPath, bool keepSource)
		{
			string source = HostFile(from, fromPath), target = HostFile(to, toPath);
			if (source == null || target == null || !File.Exists(source) || source == target) return;
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(source, target, true);
			if (!keepSource) File.Delete(source);
		}

		/// <summary>The file name of a Windows path.</summary>
		public static string FileName(string windowsPath) => windowsPath?.Substring(windowsPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);

		#endregion
	}
}
