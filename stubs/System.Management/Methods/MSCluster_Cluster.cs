// Stands in for the Windows WMI service with a failover cluster behind it: joining and evicting
// nodes, MSCluster_Cluster.AddNode / EvictNode (root\MSCluster of the node that answers for the
// cluster). A node joins when it is a host that answers (a host file of its name) and is not a
// node yet; it joins Up. An evicted node leaves with its MSCluster_ClusterToNode link.
using System.Linq;
using System.Runtime.InteropServices;

namespace System.Management
{
	internal static class MSCluster_Cluster
	{
		// Win32 codes the cluster service gives: RPC_S_SERVER_UNAVAILABLE, ERROR_CLUSTER_NODE_EXISTS,
		// ERROR_CLUSTER_NODE_NOT_FOUND.
		private const uint ServerUnavailable = 1722, NodeExists = 5040, NodeNotFound = 5042;

		[CimMethod("MSCluster_Cluster", "AddNode")]
		private static void AddNode(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var name = (call.Arg<string>("NodeName") ?? string.Empty).Trim().Split('.')[0].ToUpperInvariant();
			if (Node(call, name) != null)
			{
				call.ReturnValue = NodeExists;
				return;
			}
			try
			{
				HostDirectory.Get(name);
			}
			catch (COMException)
			{
				call.ReturnValue = ServerUnavailable;
				return;
			}
			var ids = repo.InstancesOf(ns, "MSCluster_Node").Select(n => uint.TryParse(n.Get("Id") as string, out uint id) ? id : 0u);
			var node = repo.Create(ns, "MSCluster_Node", new Collections.Generic.Dictionary<string, object>
			{
				["Name"] = name, ["Id"] = (ids.DefaultIfEmpty(0u).Max() + 1).ToString(), ["State"] = 0u,
				["NodeWeight"] = 1u, ["DynamicWeight"] = 1u, ["NodeDrainStatus"] = 0u
			});
			HyperVModel.Associate(repo, ns, "MSCluster_ClusterToNode", "Antecedent", call.Target, "Dependent", node);
		}

		[CimMethod("MSCluster_Cluster", "EvictNode")]
		private static void EvictNode(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var node = Node(call, (call.Arg<string>("NodeName") ?? string.Empty).Trim().Split('.')[0]);
			if (node == null)
			{
				call.ReturnValue = NodeNotFound;
				return;
			}
			foreach (var link in repo.References(ns, node, "MSCluster_ClusterToNode", null))
				repo.Delete(link);
			repo.Delete(node);
		}

		private static CimData Node(MethodCall call, string name) =>
			call.Repository.InstancesOf(call.Namespace, "MSCluster_Node")
				.FirstOrDefault(n => string.Equals(n.Get("Name") as string, name, StringComparison.OrdinalIgnoreCase));
	}
}
