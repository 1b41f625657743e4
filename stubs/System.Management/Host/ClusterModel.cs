// Stands in for the Windows WMI service with a Hyper-V host behind it: the failover cluster
// model of root\MSCluster that the cluster methods share, as the host answering for the cluster
// keeps it. A node (MSCluster_Node) is a host of the folder by its name; a group
// (MSCluster_ResourceGroup) is on the node its OwnerNode names, and so are its resources
// (through MSCluster_ResourceGroupToResource). A virtual machine role has a "Virtual Machine"
// resource whose VmID private property is the machine's id in the Hyper-V model of the node it
// is on; moving the role moves the machine into the other node's model. Each change of a node,
// group or resource is also a cluster event (MSCluster_Event) for the watchers of those.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.Management
{
	internal static class ClusterModel
	{
		public const string V2 = @"root\virtualization\v2";

		// MSCluster_Node.State, MSCluster_ResourceGroup.State, MSCluster_Resource.State
		public const uint NodeUp = 0, NodeDown = 1, NodePaused = 2;
		public const uint GroupOnline = 0, GroupOffline = 1, GroupPending = 4;
		public const uint ResourceOnline = 2, ResourceOffline = 3;
		public const uint VirtualMachineGroup = 111;

		// The Win32 errors the provider answers with.
		public const uint InvalidParameter = 87, ServiceMissing = 1060, NotFound = 1168, ServerUnavailable = 1722, NoNodeAvailable = 5005,
			AlreadyExists = 5010, InvalidState = 5023, NodeExists = 5040, NodeNotFound = 5042, NodeDownError = 5050, NodeNotPaused = 5058, NodePausedError = 5070;

		// MSCluster_Resource private properties of a virtual machine: MigrationState
		public const uint MigrationNone = 0, MigrationStarting = 1, MigrationInProgress = 2;

		/// <summary>The groups a drain took off each node (host file and node name), for a failback.</summary>
		private static readonly ConcurrentDictionary<string, List<string>> Drained = new ConcurrentDictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

		public static List<CimData> Nodes(CimRepository repo, CimNamespace ns) => repo.InstancesOf(ns, "MSCluster_Node");

		public static CimData Node(CimRepository repo, CimNamespace ns, string name) =>
			Nodes(repo, ns).FirstOrDefault(n => CimValue.SameValue(n.Get("Name"), name));

		public static uint State(CimData instance) => Convert.ToUInt32(instance?.Get("State") ?? 0u);

		public static CimData Group(CimRepository repo, CimNamespace ns, string name) =>
			repo.InstancesOf(ns, "MSCluster_ResourceGroup").FirstOrDefault(g => CimValue.SameValue(g.Get("Name"), name));

		public static List<CimData> ResourcesOf(CimRepository repo, CimNamespace ns, CimData group) =>
			repo.Associators(ns, group, "MSCluster_ResourceGroupToResource", "MSCluster_Resource", null, null);

		/// <summary>The "Virtual Machine" resource of a group; null for a group of no virtual machine.</summary>
		public static CimData VirtualMachineOf(CimRepository repo, CimNamespace ns, CimData group) =>
			ResourcesOf(repo, ns, group).FirstOrDefault(r => CimValue.SameValue(r.Get("Type"), "Virtual Machine"));

		public static object Private(CimData resource, string name) => (resource?.Get("PrivateProperties") as CimData)?.Get(name);

		/// <summary>Sets private properties of a resource (one change of the resource).</summary>
		public static void SetPrivate(CimRepository repo, CimData resource, IDictionary<string, object> values)
		{
			repo.Modify(resource, r =>
			{
				var all = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				if (r.Get("PrivateProperties") is CimData current)
					foreach (var kv in current.Values) all[kv.Key] = kv.Value;
				foreach (var kv in values) all[kv.Key] = kv.Value;
				r.Values["PrivateProperties"] = PrivateProperties(all);
			});
		}

		/// <summary>The private properties of a resource: an instance of no declared class, typed by its values.</summary>
		public static CimData PrivateProperties(IDictionary<string, object> values)
		{
			var cls = new CimClass { Name = "MSCluster_Property" };
			foreach (var kv in values)
				cls.Properties.Add(new CimPropertyDecl { Name = kv.Key, Type = CimValue.TypeOf(kv.Value, out bool isArray), IsArray = isArray, Origin = cls.Name });
			cls.Resolve(null);
			var data = new CimData(cls);
			foreach (var decl in cls.AllProperties) data.Values[decl.Name] = CimValue.Coerce(values[decl.Name], decl.Type, decl.IsArray);
			return data;
		}

		/// <summary>The Hyper-V model of a node; null for a node that does not answer or has no Hyper-V.</summary>
		public static CimRepository NodeHost(string nodeName, out CimNamespace v2)
		{
			v2 = null;
			try
			{
				var repo = HostDirectory.Get(nodeName);
				v2 = repo.FindNamespace(V2);
				return v2 == null ? null : repo;
			}
			catch (COMException)
			{
				return null;
			}
		}

		/// <summary>The virtual machine with that id (or name) on the node; null when the node has none.</summary>
		public static CimData FindVirtualMachine(string nodeName, string idOrName, out CimRepository host, out CimNamespace v2)
		{
			host = NodeHost(nodeName, out v2);
			var ns = v2;
			return host?.InstancesOf(ns, "Msvm_ComputerSystem").FirstOrDefault(s => CimValue.SameValue(s.Get("Caption"), "Virtual Machine")
				&& (CimValue.SameValue(s.Get("Name"), idOrName) || CimValue.SameValue(s.Get("ElementName"), idOrName)));
		}

		/// <summary>An Up node other than <paramref name="except"/>; null when there is none.</summary>
		public static CimData OtherUpNode(CimRepository repo, CimNamespace ns, string except) =>
			Nodes(repo, ns).FirstOrDefault(n => State(n) == NodeUp && !CimValue.SameValue(n.Get("Name"), except));

		/// <summary>The roles on a node (the core groups of the cluster stay where they are).</summary>
		public static List<CimData> RolesOn(CimRepository repo, CimNamespace ns, string nodeName) =>
			repo.InstancesOf(ns, "MSCluster_ResourceGroup").Where(g => CimValue.SameValue(g.Get("OwnerNode"), nodeName) && !Equals(g.Get("IsCore"), true)).ToList();

		/// <summary>
		/// Moves the group and its resources to the node; a virtual machine leaves the Hyper-V
		/// model of the node it was on for the new node's (its ports stay unconnected where that
		/// node has no switch of the same name).
		/// </summary>
		public static void MoveGroup(CimRepository repo, CimNamespace ns, CimData group, string nodeName)
		{
			string from = group.Get("OwnerNode") as string;
			var vmResource = VirtualMachineOf(repo, ns, group);
			if (vmResource != null && Private(vmResource, "VmID") is string vmId)
			{
				var vm = FindVirtualMachine(from, vmId, out var source, out var sourceNs);
				var destination = NodeHost(nodeName, out _);
				if (vm != null && destination != null && !ReferenceEquals(source, destination))
				{
					var parts = VirtualSystemCopy.Collect(source, sourceNs, vm, true);
					VirtualSystemCopy.CopyTo(parts, destination, null, name => null);
					VirtualSystemCopy.Remove(parts);
				}
			}
			// The group first: a watcher that sees a resource change reads the group's owner.
			repo.Set(group, new Dictionary<string, object> { ["OwnerNode"] = nodeName });
			foreach (var resource in ResourcesOf(repo, ns, group))
				repo.Set(resource, new Dictionary<string, object> { ["OwnerNode"] = nodeName });
		}

		public static void NoteDrained(CimRepository repo, string nodeName, IEnumerable<string> groups) =>
			Drained[repo.FilePath + "|" + nodeName] = groups.ToList();

		public static List<string> TakeDrained(CimRepository repo, string nodeName) =>
			Drained.TryRemove(repo.FilePath + "|" + nodeName, out var groups) ? groups : new List<string>();

		/// <summary>
		/// The cluster event a change of a node, group or resource is (null for a change of
		/// anything else): MSCluster_EventObjectAdd/ObjectRemove, MSCluster_EventStateChange when
		/// State changed, else MSCluster_EventPropertyChange.
		/// </summary>
		public static CimData ClusterEvent(CimNamespace ns, CimChange change)
		{
			var target = change.Target;
			uint type;
			if (target.Class.IsA("MSCluster_Cluster")) type = 1;
			else if (target.Class.IsA("MSCluster_Node")) type = 2;
			else if (target.Class.IsA("MSCluster_ResourceGroup")) type = 3;
			else if (target.Class.IsA("MSCluster_Resource")) type = 4;
			else return null;
			bool stateChanged = change.Previous != null && !CimValue.SameValue(change.Previous.Get("State"), target.Get("State"));
			string className = change.Kind == "__InstanceCreationEvent" ? "MSCluster_EventObjectAdd"
				: change.Kind == "__InstanceDeletionEvent" ? "MSCluster_EventObjectRemove"
				: stateChanged ? "MSCluster_EventStateChange" : "MSCluster_EventPropertyChange";
			var cls = ns.FindClass(className);
			if (cls == null) return null;
			var e = new CimData(cls);
			e.Values["EventObjectType"] = type;
			e.Values["EventObjectName"] = type == 2 ? @"Nodes\" + target.Get("Id") : target.Get("Name");
			e.Values["EventObjectPath"] = target.RelPath;
			e.Values["EventObjectId"] = type >= 3 ? target.Get("Id") : null;
			e.Values["EventNode"] = type == 2 ? target.Get("Name") : target.Get("OwnerNode");
			if (stateChanged) e.Values["EventNewState"] = Convert.ToUInt32(target.Get("State"));
			if (cls.FindProperty("TIME_CREATED") != null) e.Values["TIME_CREATED"] = (ulong)DateTime.UtcNow.ToFileTimeUtc();
			return e;
		}
	}
}
