// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// MSCluster_ResourceGroup (root\MSCluster), applied to the cluster model (ClusterModel): virtual
// machine roles made, renamed, destroyed, brought online or offline, and groups moved.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.Management
{
	internal static class MSCluster_ResourceGroup
	{
		// Msvm_ComputerSystem.EnabledState
		private const ushort Running = 2, Off = 3, Saved = 6, Paused = 9;
		// The move types of a virtual machine (the "Virtual Machine" value of MoveToNewNodeParams).
		private const uint Quick = 1, Live = 4;

		/// <summary>
		/// AddVirtualMachine(VirtualMachine): the virtual machine of that id or name, on whichever
		/// node has it (1168 none), becomes a role named after it on that node: the group (online
		/// when the machine runs) with a "Virtual Machine Configuration" and a "Virtual Machine"
		/// resource (private property VmID). 5010 when it already is a role or the name is taken.
		/// </summary>
		[CimMethod("MSCluster_ResourceGroup", "AddVirtualMachine")]
		private static void AddVirtualMachine(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			string wanted = call["VirtualMachine"] as string;
			if (string.IsNullOrEmpty(wanted))
			{
				call.ReturnValue = ClusterModel.InvalidParameter;
				return;
			}
			CimData vm = null;
			string ownerNode = null;
			foreach (var node in ClusterModel.Nodes(repo, ns))
			{
				ownerNode = (string)node.Get("Name");
				vm = ClusterModel.FindVirtualMachine(ownerNode, wanted, out _, out _);
				if (vm != null) break;
			}
			if (vm == null)
			{
				call.ReturnValue = ClusterModel.NotFound;
				return;
			}
			string vmId = (string)vm.Get("Name"), name = (string)vm.Get("ElementName");
			if (ClusterModel.Group(repo, ns, name) != null
				|| repo.InstancesOf(ns, "MSCluster_Resource").Any(r => CimValue.SameValue(ClusterModel.Private(r, "VmID"), vmId)))
			{
				call.ReturnValue = ClusterModel.AlreadyExists;
				return;
			}
			bool running = HyperVModel.State(vm) == Running;
			// The resources first: the role is complete when its group appears.
			var configuration = CreateResource(repo, ns, "Virtual Machine Configuration " + name, "Virtual Machine Configuration", name, ownerNode,
				ClusterModel.ResourceOnline, new Dictionary<string, object> { ["VmID"] = vmId });
			var machine = CreateResource(repo, ns, "Virtual Machine " + name, "Virtual Machine", name, ownerNode,
				running ? ClusterModel.ResourceOnline : ClusterModel.ResourceOffline, new Dictionary<string, object>
				{
					["VmID"] = vmId, ["OfflineAction"] = 1u, ["MigrationState"] = ClusterModel.MigrationNone, ["MigrationProgress"] = 0u
				});
			var group = repo.Create(ns, "MSCluster_ResourceGroup", new Dictionary<string, object>
			{
				["Name"] = name, ["Id"] = Guid.NewGuid().ToString(), ["GroupType"] = ClusterModel.VirtualMachineGroup,
				["State"] = running ? ClusterModel.GroupOnline : ClusterModel.GroupOffline, ["OwnerNode"] = ownerNode, ["IsCore"] = false, ["Priority"] = 2000u
			});
			foreach (var resource in new[] { configuration, machine })
				repo.Create(ns, "MSCluster_ResourceGroupToResource", new Dictionary<string, object> { ["GroupComponent"] = group.FullPath, ["PartComponent"] = resource.FullPath });
			repo.Create(ns, "MSCluster_ResourceToDependentResource", new Dictionary<string, object> { ["Antecedent"] = configuration.FullPath, ["Dependent"] = machine.FullPath });
		}

		private static CimData CreateResource(CimRepository repo, CimNamespace ns, string name, string type, string group, string node, uint state, IDictionary<string, object> privateProperties)
		{
			return repo.Create(ns, "MSCluster_Resource", new Dictionary<string, object>
			{
				["Name"] = name, ["Id"] = Guid.NewGuid().ToString(), ["Type"] = type, ["State"] = state, ["OwnerGroup"] = group,
				["OwnerNode"] = node, ["IsCoreResource"] = false, ["PrivateProperties"] = ClusterModel.PrivateProperties(privateProperties)
			});
		}

		/// <summary>Rename(NewName): the group's name (and its resources' OwnerGroup); 5010 when the name is taken.</summary>
		[CimMethod("MSCluster_ResourceGroup", "Rename")]
		private static void Rename(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var group = call.Target;
			string newName = call["NewName"] as string;
			if (string.IsNullOrEmpty(newName))
			{
				call.ReturnValue = ClusterModel.InvalidParameter;
				return;
			}
			if (ClusterModel.Group(repo, ns, newName) != null)
			{
				call.ReturnValue = ClusterModel.AlreadyExists;
				return;
			}
			string oldPath = group.FullPath;
			var links = repo.References(ns, group, null, null);
			var resources = ClusterModel.ResourcesOf(repo, ns, group);
			repo.Set(group, new Dictionary<string, object> { ["Name"] = newName });
			foreach (var link in links)
				repo.Modify(link, l =>
				{
					foreach (var decl in l.Class.AllProperties.Where(p => p.Type == CimType.Reference && CimValue.SameValue(l.Get(p.Name), oldPath)))
						l.Values[decl.Name] = group.FullPath;
				});
			foreach (var resource in resources)
				repo.Set(resource, new Dictionary<string, object> { ["OwnerGroup"] = newName });
		}

		/// <summary>DestroyGroup(): the group and its resources leave the cluster (a virtual machine stays on its node).</summary>
		[CimMethod("MSCluster_ResourceGroup", "DestroyGroup")]
		private static void DestroyGroup(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			foreach (var resource in ClusterModel.ResourcesOf(repo, ns, call.Target))
			{
				foreach (var link in repo.References(ns, resource, null, null)) repo.Delete(link);
				repo.Delete(resource);
			}
			foreach (var link in repo.References(ns, call.Target, null, null)) repo.Delete(link);
			repo.Delete(call.Target);
		}

		/// <summary>BringOnline(): the resources and the group are online; a virtual machine runs on its node.</summary>
		[CimMethod("MSCluster_ResourceGroup", "BringOnline")]
		private static void BringOnline(MethodCall call) => SetOnline(call.Repository, call.Namespace, call.Target, true);

		/// <summary>
		/// TakeOffline(): the resources and the group are offline; a running virtual machine is
		/// saved (OfflineAction 1, the default) or turned off (0).
		/// </summary>
		[CimMethod("MSCluster_ResourceGroup", "TakeOffline")]
		private static void TakeOffline(MethodCall call) => SetOnline(call.Repository, call.Namespace, call.Target, false);

		private static void SetOnline(CimRepository repo, CimNamespace ns, CimData group, bool online)
		{
			var machine = ClusterModel.VirtualMachineOf(repo, ns, group);
			if (machine != null && ClusterModel.Private(machine, "VmID") is string vmId)
			{
				var vm = ClusterModel.FindVirtualMachine(group.Get("OwnerNode") as string, vmId, out var host, out _);
				ushort state = HyperVModel.State(vm);
				ushort? next = online ? (state != Running ? Running : (ushort?)null)
					: state == Running || state == Paused ? (Convert.ToUInt32(ClusterModel.Private(machine, "OfflineAction") ?? 1u) == 0 ? Off : Saved) : (ushort?)null;
				if (vm != null && next != null)
					host.Set(vm, new Dictionary<string, object> { ["EnabledState"] = next.Value });
			}
			foreach (var resource in ClusterModel.ResourcesOf(repo, ns, group))
				repo.Set(resource, new Dictionary<string, object> { ["State"] = online ? ClusterModel.ResourceOnline : ClusterModel.ResourceOffline });
			repo.Set(group, new Dictionary<string, object> { ["State"] = online ? ClusterModel.GroupOnline : ClusterModel.GroupOffline });
		}

		/// <summary>
		/// MoveToNewNodeParams(NodeName, Flags, Parameters): moves the group to the node (another
		/// Up node when NodeName is empty; 5042 no such node, 5070/5050 a paused or down one,
		/// 5023 the node it is on or a move already going on, 5005 none Up). For a virtual
		/// machine the cluster property list Parameters gives the move ("Virtual Machine": 1
		/// quick, 4 live; 87 without it). The move is done in the background: MigrationState of
		/// the "Virtual Machine" resource goes 1 Starting, 2 InProgress (a quick move saves the
		/// machine meanwhile), then back to 0 None once the group is on the node.
		/// </summary>
		[CimMethod("MSCluster_ResourceGroup", "MoveToNewNodeParams")]
		private static void MoveToNewNodeParams(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var group = call.Target;
			string owner = group.Get("OwnerNode") as string;
			var machine = ClusterModel.VirtualMachineOf(repo, ns, group);
			uint? type = MoveType(call["Parameters"] as byte[]);
			if (machine != null && type != Quick && type != Live)
			{
				call.ReturnValue = ClusterModel.InvalidParameter;
				return;
			}
			string nodeName = call["NodeName"] as string;
			CimData target = string.IsNullOrEmpty(nodeName) ? ClusterModel.OtherUpNode(repo, ns, owner) : ClusterModel.Node(repo, ns, nodeName);
			uint? error = target == null ? (string.IsNullOrEmpty(nodeName) ? ClusterModel.NoNodeAvailable : ClusterModel.NodeNotFound)
				: ClusterModel.State(target) == ClusterModel.NodePaused ? ClusterModel.NodePausedError
				: ClusterModel.State(target) != ClusterModel.NodeUp ? ClusterModel.NodeDownError
				: CimValue.SameValue(target.Get("Name"), owner) || Convert.ToUInt32(ClusterModel.Private(machine, "MigrationState") ?? 0u) != ClusterModel.MigrationNone
					? ClusterModel.InvalidState : (uint?)null;
			if (error != null)
			{
				call.ReturnValue = error.Value;
				return;
			}
			string to = (string)target.Get("Name");
			if (machine != null)
				ClusterModel.SetPrivate(repo, machine, new Dictionary<string, object> { ["MigrationState"] = ClusterModel.MigrationStarting, ["MigrationProgress"] = 0u });
			Task.Run(() =>
			{
				Thread.Sleep(Jobs.RunTime);
				if (machine == null)
				{
					ClusterModel.MoveGroup(repo, ns, group, to);
					return;
				}
				bool quick = type == Quick && ClusterModel.State(group) == ClusterModel.GroupOnline;
				ClusterModel.SetPrivate(repo, machine, new Dictionary<string, object> { ["MigrationState"] = ClusterModel.MigrationInProgress, ["MigrationProgress"] = 50u });
				if (quick) SetVirtualMachineState(repo, ns, group, Saved);
				Thread.Sleep(Jobs.RunTime);
				ClusterModel.MoveGroup(repo, ns, group, to);
				if (quick) SetVirtualMachineState(repo, ns, group, Running);
				ClusterModel.SetPrivate(repo, machine, new Dictionary<string, object> { ["MigrationState"] = ClusterModel.MigrationNone, ["MigrationProgress"] = 100u });
			});
		}

		private static void SetVirtualMachineState(CimRepository repo, CimNamespace ns, CimData group, ushort state)
		{
			var vm = ClusterModel.FindVirtualMachine(group.Get("OwnerNode") as string, ClusterModel.Private(ClusterModel.VirtualMachineOf(repo, ns, group), "VmID") as string, out var host, out _);
			if (vm != null) host.Set(vm, new Dictionary<string, object> { ["EnabledState"] = state });
		}

		/// <summary>
		/// The "Virtual Machine" value of a cluster property list (a count, then per property its
		/// name, a DWORD value and an end mark, each part a whole number of 4-byte words); null
		/// when the list has none or is not one.
		/// </summary>
		private static uint? MoveType(byte[] list)
		{
			if (list == null || list.Length < 4) return null;
			int count = BitConverter.ToInt32(list, 0), at = 4;
			for (int n = 0; n < count; n++)
			{
				if (at + 8 > list.Length) return null;
				int nameSize = BitConverter.ToInt32(list, at + 4);
				at += 8;
				if (nameSize < 0 || at + nameSize + 12 > list.Length) return null;
				string name = Encoding.Unicode.GetString(list, at, nameSize).TrimEnd('\0');
				at += (nameSize + 3) & ~3;
				int valueSize = BitConverter.ToInt32(list, at + 4);
				uint value = BitConverter.ToUInt32(list, at + 8);
				at += 8 + ((valueSize + 3) & ~3) + 4;
				if (name == "Virtual Machine") return value;
			}
			return null;
		}
	}
}
