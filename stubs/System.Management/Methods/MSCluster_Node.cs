// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// MSCluster_Node (root\MSCluster), applied to the cluster model (ClusterModel).
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static class MSCluster_Node
	{
		/// <summary>
		/// Pause(DrainType, TargetNode): the node is Paused (2). With DrainType 1 (or 2, forced)
		/// its roles move first to TargetNode, or another Up node when it is empty (5042 no such
		/// node, 5070/5050 a paused or down one, 87 the node itself, 5005 none is Up);
		/// NodeDrainStatus is 1 while they move, then 2. A down node gives 5050; a paused one is
		/// left as it is.
		/// </summary>
		[CimMethod("MSCluster_Node", "Pause")]
		private static void Pause(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var node = call.Target;
			string name = (string)node.Get("Name");
			uint state = ClusterModel.State(node);
			if (state == ClusterModel.NodeDown)
			{
				call.ReturnValue = ClusterModel.NodeDownError;
				return;
			}
			if (state == ClusterModel.NodePaused) return;
			bool drain = call.Arg<uint>("DrainType") != 0;
			var roles = drain ? ClusterModel.RolesOn(repo, ns, name) : new List<CimData>();
			CimData target = null;
			if (roles.Count > 0)
			{
				string targetName = call["TargetNode"] as string;
				if (string.IsNullOrEmpty(targetName))
					target = ClusterModel.OtherUpNode(repo, ns, name);
				else
				{
					target = ClusterModel.Node(repo, ns, targetName);
					uint? error = target == null ? ClusterModel.NodeNotFound
						: CimValue.SameValue(target.Get("Name"), name) ? ClusterModel.InvalidParameter
						: ClusterModel.State(target) == ClusterModel.NodePaused ? ClusterModel.NodePausedError
						: ClusterModel.State(target) != ClusterModel.NodeUp ? ClusterModel.NodeDownError : (uint?)null;
					if (error != null)
					{
						call.ReturnValue = error.Value;
						return;
					}
				}
				if (target == null)
				{
					call.ReturnValue = ClusterModel.NoNodeAvailable;
					return;
				}
			}
			repo.Set(node, new Dictionary<string, object> { ["State"] = ClusterModel.NodePaused, ["NodeDrainStatus"] = drain ? 1u : 0u });
			foreach (var role in roles) ClusterModel.MoveGroup(repo, ns, role, (string)target.Get("Name"));
			if (!drain) return;
			ClusterModel.NoteDrained(repo, name, roles.Select(r => (string)r.Get("Name")));
			repo.Set(node, new Dictionary<string, object> { ["NodeDrainStatus"] = 2u });
		}

		/// <summary>
		/// Resume(FailbackType): the paused node is Up again (5058 when it is not paused); with
		/// FailbackType 1 the roles drained from it come back at once (0 and 2, by policy, leave
		/// them where they are).
		/// </summary>
		[CimMethod("MSCluster_Node", "Resume")]
		private static void Resume(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var node = call.Target;
			string name = (string)node.Get("Name");
			if (ClusterModel.State(node) != ClusterModel.NodePaused)
			{
				call.ReturnValue = ClusterModel.NodeNotPaused;
				return;
			}
			repo.Set(node, new Dictionary<string, object> { ["State"] = ClusterModel.NodeUp, ["NodeDrainStatus"] = 0u });
			var drained = ClusterModel.TakeDrained(repo, name);
			if (call.Arg<uint>("FailbackType") != 1) return;
			foreach (var group in drained.Select(g => ClusterModel.Group(repo, ns, g)).Where(g => g != null && !CimValue.SameValue(g.Get("OwnerNode"), name)))
				ClusterModel.MoveGroup(repo, ns, group, name);
		}
	}
}
