// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// MSCluster_Cluster (root\MSCluster), applied to the cluster model (ClusterModel).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.Management
{
	internal static class MSCluster_Cluster
	{
		/// <summary>
		/// AddNode(NodeName): the host of that name becomes a node (Up, the next number) when it
		/// answers (else 1722) and has the Failover Clustering feature (else 1060); 5040 when it
		/// already is one.
		/// </summary>
		[CimMethod("MSCluster_Cluster", "AddNode")]
		private static void AddNode(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			string name = call["NodeName"] as string;
			if (string.IsNullOrEmpty(name))
			{
				call.ReturnValue = ClusterModel.InvalidParameter;
				return;
			}
			CimRepository host;
			try
			{
				host = HostDirectory.Get(name);
			}
			catch (COMException)
			{
				call.ReturnValue = ClusterModel.ServerUnavailable;
				return;
			}
			if (ClusterModel.Node(repo, ns, name) != null || ClusterModel.Node(repo, ns, host.HostName) != null)
			{
				call.ReturnValue = ClusterModel.NodeExists;
				return;
			}
			var cimv2 = host.FindNamespace(@"root\cimv2");
			if (cimv2 == null || !host.InstancesOf(cimv2, "Win32_ServerFeature").Any(f => CimValue.SameValue(f.Get("Name"), "Failover Clustering")))
			{
				call.ReturnValue = ClusterModel.ServiceMissing;
				return;
			}
			var version = (host.InstancesOf(cimv2, "Win32_OperatingSystem").FirstOrDefault()?.Get("Version") as string ?? "0.0.0").Split('.')
				.Select(p => uint.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint n) ? n : 0u).Concat(new uint[3]).ToArray();
			int number = ClusterModel.Nodes(repo, ns).Select(n => int.TryParse(n.Get("Id") as string, out int i) ? i : 0).DefaultIfEmpty(0).Max() + 1;
			var node = repo.Create(ns, "MSCluster_Node", new Dictionary<string, object>
			{
				["Name"] = host.HostName, ["Id"] = number.ToString(CultureInfo.InvariantCulture), ["State"] = ClusterModel.NodeUp,
				["NodeWeight"] = 1u, ["DynamicWeight"] = 1u, ["NodeDrainStatus"] = 0u,
				["MajorVersion"] = version[0], ["MinorVersion"] = version[1], ["BuildNumber"] = version[2]
			});
			repo.Create(ns, "MSCluster_ClusterToNode", new Dictionary<string, object> { ["Antecedent"] = call.Target.FullPath, ["Dependent"] = node.FullPath });
		}

		/// <summary>
		/// EvictNode(NodeName): the node leaves the cluster; the groups on it move to another Up
		/// node first (5005 when there is none). 5042 for a name that is no node.
		/// </summary>
		[CimMethod("MSCluster_Cluster", "EvictNode")]
		private static void EvictNode(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var node = ClusterModel.Node(repo, ns, call["NodeName"] as string);
			if (node == null)
			{
				call.ReturnValue = ClusterModel.NodeNotFound;
				return;
			}
			string name = (string)node.Get("Name");
			var groups = repo.InstancesOf(ns, "MSCluster_ResourceGroup").Where(g => CimValue.SameValue(g.Get("OwnerNode"), name)).ToList();
			if (groups.Count > 0)
			{
				var target = ClusterModel.OtherUpNode(repo, ns, name);
				if (target == null)
				{
					call.ReturnValue = ClusterModel.NoNodeAvailable;
					return;
				}
				foreach (var group in groups) ClusterModel.MoveGroup(repo, ns, group, (string)target.Get("Name"));
			}
			ClusterModel.TakeDrained(repo, name);
			foreach (var link in repo.References(ns, node, null, null)) repo.Delete(link);
			repo.Delete(node);
		}
	}
}
