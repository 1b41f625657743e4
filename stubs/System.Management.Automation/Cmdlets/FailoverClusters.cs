// Stands in for the FailoverClusters PowerShell module (Get-Cluster, Get-ClusterNode,
// Get-ClusterGroup, Get-ClusterResource, Test-Cluster, New-Cluster, Add-ClusterServerRole,
// Add-ClusterResource, Add-ClusterResourceDependency, Start-ClusterGroup,
// Add-ClusterVirtualMachineRole) in their plainest form, over the cluster model a node's host
// file holds (root\MSCluster: MSCluster_Cluster, MSCluster_Node, MSCluster_ResourceGroup,
// MSCluster_Resource and their associations). A cluster is reached through the name of one of
// its nodes or the cluster's own name (an alias of the node that answers for it). Test-Cluster
// runs the validation tests below on the nodes' models and writes its report (.mht, with the
// results also as .xml beside it).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation.Engine;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace System.Management.Automation.Cmdlets
{
	internal static class FailoverClusters
	{
		private const string Ns = Machine.Cluster;
		public const uint GroupTypeVirtualMachine = 111, GroupTypeReplicaBroker = 115, GroupTypeUnknown = 9999;
		private const uint ResourceOnline = 2, ResourceOffline = 3, GroupOnline = 0, GroupOffline = 1;

		private static readonly string[] NodeStates = { "Up", "Down", "Paused", "Joining" };

		/// <summary>Resource types a cluster of Windows Server 2016 with Hyper-V has, and the role their group becomes.</summary>
		private static readonly Dictionary<string, uint?> ResourceTypes = new Dictionary<string, uint?>(StringComparer.OrdinalIgnoreCase)
		{
			["IP Address"] = null, ["IPv6 Address"] = null, ["Network Name"] = null, ["Physical Disk"] = null, ["Generic Service"] = null,
			["Generic Application"] = null, ["File Share Witness"] = null, ["Virtual Machine"] = GroupTypeVirtualMachine,
			["Virtual Machine Configuration"] = GroupTypeVirtualMachine, ["Virtual Machine Replication Broker"] = GroupTypeReplicaBroker
		};

		private const string NotRunning = "The cluster service is not running.  Make sure that the service is running on all nodes in the cluster.";

		/// <summary>The computer that answers for the cluster named (-Cluster, else this computer's cluster).</summary>
		private static string ClusterHost(Cmdlet c, string name = null)
		{
			name = name ?? c.Str("Cluster") ?? c.Computer;
			if (!Machine.Reachable(name))
				throw c.Fail($"Failed to access cluster '{name}'. The RPC server is unavailable.", "ClusterAccessDenied", ErrorCategory.ConnectionError, name);
			if (!Machine.HasNamespace(name, Ns) || Machine.First(name, Ns, "SELECT * FROM MSCluster_Cluster") == null)
				throw c.Fail(NotRunning, "ClusterServiceNotRunning", ErrorCategory.ConnectionError, name);
			return name;
		}

		private static ManagementObject ClusterObject(string host) => Machine.First(host, Ns, "SELECT * FROM MSCluster_Cluster");

		private static PSObject Cluster(ManagementObject cluster) => Cmdlet.Object(
			"Name", (string)cluster["Name"], "Domain", (string)cluster["Domain"], "Id", (string)cluster["Id"], "Fqdn", (string)cluster["Fqdn"],
			"SharedVolumesRoot", (string)cluster["SharedVolumesRoot"], "Description", (string)cluster["Description"]);

		private static PSObject Node(ManagementObject node, string cluster) => Cmdlet.Object(
			"Name", (string)node["Name"], "State", NodeStates.ElementAtOrDefault((int)Convert.ToUInt32(node["State"] ?? 0u)) ?? "Unknown",
			"Id", (string)node["Id"], "NodeWeight", Convert.ToUInt32(node["NodeWeight"] ?? 1u), "DynamicWeight", Convert.ToUInt32(node["DynamicWeight"] ?? 1u),
			"Cluster", cluster);

		private static string GroupState(object state)
		{
			switch (Convert.ToUInt32(state ?? 0u))
			{
				case 0: return "Online";
				case 1: return "Offline";
				case 2: return "Failed";
				case 3: return "PartialOnline";
				default: return "Pending";
			}
		}

		private static string ResourceState(object state)
		{
			switch (Convert.ToUInt32(state ?? 0u))
			{
				case 2: return "Online";
				case 3: return "Offline";
				case 4: return "Failed";
				default: return "Pending";
			}
		}

		private static string GroupTypeName(uint type)
		{
			switch (type)
			{
				case 1: return "Cluster";
				case 2: return "AvailableStorage";
				case GroupTypeVirtualMachine: return "VirtualMachine";
				case GroupTypeReplicaBroker: return "VMReplicaBroker";
				default: return "Unknown";
			}
		}

		private static PSObject Group(ManagementObject g, string cluster) => Cmdlet.Object(
			"Name", (string)g["Name"], "OwnerNode", (string)g["OwnerNode"], "State", GroupState(g["State"]),
			"GroupType", GroupTypeName(Convert.ToUInt32(g["GroupType"] ?? 0u)), "Id", (string)g["Id"], "Cluster", cluster);

		private static PSObject Resource(ManagementObject r, string cluster) => Cmdlet.Object(
			"Name", (string)r["Name"], "State", ResourceState(r["State"]), "OwnerGroup", (string)r["OwnerGroup"], "ResourceType", (string)r["Type"],
			"OwnerNode", (string)r["OwnerNode"], "Id", (string)r["Id"], "Cluster", cluster);

		private static ManagementObject FindGroup(string host, string name) =>
			Machine.First(host, Ns, $"SELECT * FROM MSCluster_ResourceGroup WHERE Name = '{Machine.Quote(name)}'");

		private static ManagementObject FindResource(string host, string name) =>
			Machine.First(host, Ns, $"SELECT * FROM MSCluster_Resource WHERE Name = '{Machine.Quote(name)}'");

		[Cmdlet("Get-Cluster", "FailoverClusters", "Name:0", "Domain")]
		private static void GetCluster(Cmdlet c)
		{
			if (c.Has("Domain"))
				throw c.Fail("Finding clusters by domain needs Active Directory, which the host model does not have.", "NotSupported", ErrorCategory.NotImplemented, c.Str("Domain"));
			c.Write(Cluster(ClusterObject(ClusterHost(c, c.Str("Name")))));
		}

		[Cmdlet("Get-ClusterNode", "FailoverClusters", "Name:0", "Cluster")]
		private static void GetClusterNode(Cmdlet c)
		{
			string host = ClusterHost(c);
			string cluster = (string)ClusterObject(host)["Name"];
			var names = c.Strs("Name");
			foreach (var node in Machine.Query(host, Ns, "SELECT * FROM MSCluster_Node"))
				if (names == null || names.Any(n => Values.Like(node["Name"], n)))
					c.Write(Node(node, cluster));
		}

		[Cmdlet("Get-ClusterGroup", "FailoverClusters", "Name:0", "Cluster")]
		private static void GetClusterGroup(Cmdlet c)
		{
			string host = ClusterHost(c);
			string cluster = (string)ClusterObject(host)["Name"];
			foreach (var g in Machine.Query(host, Ns, "SELECT * FROM MSCluster_ResourceGroup"))
				if (!c.Has("Name") || Values.Like(g["Name"], c.Str("Name")))
					c.Write(Group(g, cluster));
		}

		[Cmdlet("Get-ClusterResource", "FailoverClusters", "Name:0", "Cluster")]
		private static void GetClusterResource(Cmdlet c)
		{
			string host = ClusterHost(c);
			string cluster = (string)ClusterObject(host)["Name"];
			foreach (var r in Machine.Query(host, Ns, "SELECT * FROM MSCluster_Resource"))
				if (!c.Has("Name") || Values.Like(r["Name"], c.Str("Name")))
					c.Write(Resource(r, cluster));
		}

		#region Roles and resources

		private static string OwnerNode(string host) => (string)Machine.First(host, Ns, "SELECT * FROM MSCluster_ResourceGroup WHERE GroupType = 1")?["OwnerNode"] ?? Machine.Name(host);

		private static Exception AlreadyExists(Cmdlet c, string what, string name) =>
			c.Fail($"An error occurred while creating the {what} '{name}'.\r\n    The object already exists.", "ClusterObjectExists", ErrorCategory.ResourceExists, name);

		private static ManagementObject CreateGroup(string host, string name, uint type)
		{
			return Machine.Create(host, Ns, "MSCluster_ResourceGroup", new Dictionary<string, object>
			{
				["Name"] = name, ["Id"] = Guid.NewGuid().ToString(), ["GroupType"] = type, ["State"] = GroupOffline, ["OwnerNode"] = OwnerNode(host), ["IsCore"] = false
			});
		}

		private static ManagementObject CreateResource(string host, ManagementObject group, string name, string type)
		{
			var r = Machine.Create(host, Ns, "MSCluster_Resource", new Dictionary<string, object>
			{
				["Name"] = name, ["Id"] = Guid.NewGuid().ToString(), ["Type"] = type, ["State"] = ResourceOffline,
				["OwnerGroup"] = (string)group["Name"], ["OwnerNode"] = (string)group["OwnerNode"], ["IsCoreResource"] = false
			});
			Machine.Create(host, Ns, "MSCluster_ResourceGroupToResource", new Dictionary<string, object> { ["GroupComponent"] = group.Path.Path, ["PartComponent"] = r.Path.Path });
			return r;
		}

		private static void AddDependency(string host, ManagementObject dependent, ManagementObject provider) =>
			Machine.Create(host, Ns, "MSCluster_ResourceToDependentResource", new Dictionary<string, object> { ["Antecedent"] = provider.Path.Path, ["Dependent"] = dependent.Path.Path });

		/// <summary>Whether the address lies in the IPv4 subnet of a network adapter of a node of the cluster.</summary>
		private static bool OnClusterNetwork(string host, IPAddress address)
		{
			foreach (var node in Machine.Query(host, Ns, "SELECT * FROM MSCluster_Node"))
			{
				string name = (string)node["Name"];
				if (!Machine.Reachable(name)) continue;
				foreach (var config in Machine.Query(name, Machine.CimV2, "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE"))
				{
					var ips = config["IPAddress"] as string[] ?? new string[0];
					var masks = config["IPSubnet"] as string[] ?? new string[0];
					for (int i = 0; i < ips.Length && i < masks.Length; i++)
						if (IPAddress.TryParse(ips[i], out var ip) && IPAddress.TryParse(masks[i], out var mask) && ip.AddressFamily == address.AddressFamily
							&& SameSubnet(ip, address, mask))
							return true;
				}
			}
			return false;
		}

		private static bool SameSubnet(IPAddress a, IPAddress b, IPAddress mask)
		{
			var x = a.GetAddressBytes();
			var y = b.GetAddressBytes();
			var m = mask.GetAddressBytes();
			return x.Length == m.Length && y.Length == m.Length && Enumerable.Range(0, m.Length).All(i => (x[i] & m[i]) == (y[i] & m[i]));
		}

		[Cmdlet("Add-ClusterServerRole", "FailoverClusters", "Name:0", "StaticAddress", "IgnoreNetwork", "Storage", "Cluster", "Wait")]
		private static void AddClusterServerRole(Cmdlet c)
		{
			string host = ClusterHost(c);
			string cluster = (string)ClusterObject(host)["Name"];
			string name = c.Str("Name") ?? throw c.Fail("Cannot bind argument to parameter 'Name' because it is null.", "ParameterArgumentValidationErrorNullNotAllowed", ErrorCategory.InvalidData);
			if (FindGroup(host, name) != null || FindResource(host, name) != null) throw AlreadyExists(c, "role", name);
			var addresses = new List<IPAddress>();
			foreach (var text in c.Strs("StaticAddress") ?? new string[0])
			{
				if (!IPAddress.TryParse(text, out var ip))
					throw c.Fail($"Cannot convert value \"{text}\" to type \"System.Net.IPAddress\". Error: \"An invalid IP address was specified.\"", "CannotConvertArgumentNoMessage", ErrorCategory.InvalidArgument, text);
				if (!OnClusterNetwork(host, ip))
					throw c.Fail($"Static address '{text}' was not found on any cluster network.", "StaticAddressNotFound", ErrorCategory.InvalidArgument, text);
				if (FindResource(host, "IP Address " + text) != null) throw AlreadyExists(c, "resource", "IP Address " + text);
				addresses.Add(ip);
			}
			var group = CreateGroup(host, name, GroupTypeUnknown);
			var netName = CreateResource(host, group, name, "Network Name");
			foreach (var ip in addresses) AddDependency(host, netName, CreateResource(host, group, "IP Address " + ip, "IP Address"));
			StartGroup(host, group);
			c.Write(Group(FindGroup(host, name), cluster));
		}

		[Cmdlet("Add-ClusterResource", "FailoverClusters", "Name:0", "ResourceType|Type:1", "Group:2", "Cluster", "InputObject")]
		private static void AddClusterResource(Cmdlet c)
		{
			string host = ClusterHost(c);
			string cluster = (string)ClusterObject(host)["Name"];
			string name = c.Str("Name");
			string type = c.Str("ResourceType");
			string groupName = c.Str("Group") ?? (c.Input.Count > 0 ? Values.ToText(Values.GetMember(c.Input[0], "Name")) : null);
			if (type == null || !ResourceTypes.TryGetValue(type, out var role))
				throw c.Fail($"An error occurred creating resource '{name}'.\r\n    The specified resource type was not found.", "ResourceTypeNotFound", ErrorCategory.ObjectNotFound, type);
			var group = groupName == null ? null : FindGroup(host, groupName);
			if (group == null)
				throw c.Fail($"An error occurred opening cluster group '{groupName}'.\r\n    The cluster group could not be found.", "GroupNotFound", ErrorCategory.ObjectNotFound, groupName);
			if (FindResource(host, name) != null) throw AlreadyExists(c, "resource", name);
			var resource = CreateResource(host, group, type.Equals("Virtual Machine Replication Broker", StringComparison.OrdinalIgnoreCase) ? name : name, ResourceTypes.Keys.First(k => k.Equals(type, StringComparison.OrdinalIgnoreCase)));
			if (role != null) Machine.Set(group, new Dictionary<string, object> { ["GroupType"] = role.Value });
			c.Write(Resource(FindResource(host, name), cluster));
		}

		[Cmdlet("Add-ClusterResourceDependency", "FailoverClusters", "Resource:0", "Provider:1", "Cluster", "InputObject")]
		private static void AddClusterResourceDependency(Cmdlet c)
		{
			string host = ClusterHost(c);
			string cluster = (string)ClusterObject(host)["Name"];
			string resourceName = c.Str("Resource"), providerName = c.Str("Provider");
			var resource = FindResource(host, resourceName);
			var provider = FindResource(host, providerName);
			var missing = resource == null ? resourceName : provider == null ? providerName : null;
			if (missing != null)
				throw c.Fail($"An error occurred opening resource '{missing}'.\r\n    The cluster resource could not be found.", "ResourceNotFound", ErrorCategory.ObjectNotFound, missing);
			AddDependency(host, resource, provider);
			c.Write(Resource(resource, cluster));
		}

		/// <summary>Brings the group online: its resources go online once what they depend on is online.</summary>
		private static void StartGroup(string host, ManagementObject group)
		{
			var resources = Machine.Related(group, "MSCluster_Resource", "MSCluster_ResourceGroupToResource");
			foreach (var r in resources)
			{
				var providers = Machine.Related(r, "MSCluster_Resource", "MSCluster_ResourceToDependentResource")
					.Where(p => !string.Equals((string)p["Name"], (string)r["Name"], StringComparison.OrdinalIgnoreCase));
				bool ready = providers.All(p => resources.Any(x => (string)x["Name"] == (string)p["Name"]) || Convert.ToUInt32(p["State"] ?? 0u) == ResourceOnline);
				Machine.Set(r, new Dictionary<string, object> { ["State"] = ready ? ResourceOnline : 4u });
			}
			bool allOnline = Machine.Related(group, "MSCluster_Resource", "MSCluster_ResourceGroupToResource").All(r => Convert.ToUInt32(r["State"] ?? 0u) == ResourceOnline);
			Machine.Set(group, new Dictionary<string, object> { ["State"] = allOnline ? GroupOnline : 3u });
		}

		[Cmdlet("Start-ClusterGroup", "FailoverClusters", "Name:0", "Cluster", "InputObject", "Wait")]
		private static void StartClusterGroup(Cmdlet c)
		{
			string host = ClusterHost(c);
			string cluster = (string)ClusterObject(host)["Name"];
			var names = c.Strs("Name") ?? c.Input.Select(i => Values.ToText(Values.GetMember(i, "Name"))).ToArray();
			foreach (var name in names)
			{
				var group = FindGroup(host, name);
				if (group == null)
				{
					c.WriteError($"An error occurred opening cluster group '{name}'.\r\n    The cluster group could not be found.", "GroupNotFound", ErrorCategory.ObjectNotFound, name);
					continue;
				}
				StartGroup(host, group);
				c.Write(Group(FindGroup(host, name), cluster));
			}
		}

		[Cmdlet("Add-ClusterVirtualMachineRole", "FailoverClusters", "VMName|VirtualMachine:0", "Name", "VMId", "Cluster", "Storage")]
		private static void AddClusterVirtualMachineRole(Cmdlet c)
		{
			string host = ClusterHost(c);
			string cluster = (string)ClusterObject(host)["Name"];
			string vmName = c.Str("VMName");
			string ownerNode = null;
			ManagementObject vm = null;
			foreach (var node in Machine.Query(host, Ns, "SELECT * FROM MSCluster_Node"))
			{
				string n = (string)node["Name"];
				if (!Machine.Reachable(n) || !Machine.HasNamespace(n, Machine.Virtualization)) continue;
				vm = Machine.Query(n, Machine.Virtualization, "SELECT * FROM Msvm_ComputerSystem WHERE Caption = 'Virtual Machine'")
					.FirstOrDefault(v => vmName != null ? Values.AreEqual(v["ElementName"], vmName) : Values.AreEqual(v["Name"], c.Str("VMId")));
				if (vm != null)
				{
					ownerNode = n;
					break;
				}
			}
			if (vm == null)
				throw c.Fail($"There is no virtual machine named '{vmName ?? c.Str("VMId")}' on any node of the cluster '{cluster}'.", "VMNotFound", ErrorCategory.ObjectNotFound, vmName);
			string roleName = c.Str("Name") ?? (string)vm["ElementName"];
			if (FindGroup(host, roleName) != null) throw AlreadyExists(c, "role", roleName);
			var group = CreateGroup(host, roleName, GroupTypeVirtualMachine);
			Machine.Set(group, new Dictionary<string, object> { ["OwnerNode"] = ownerNode });
			group = FindGroup(host, roleName);
			var config = CreateResource(host, group, "Virtual Machine Configuration " + vm["ElementName"], "Virtual Machine Configuration");
			var machine = CreateResource(host, group, "Virtual Machine " + vm["ElementName"], "Virtual Machine");
			AddDependency(host, machine, config);
			bool running = Convert.ToUInt16(vm["EnabledState"] ?? (ushort)0) == 2;
			if (running) StartGroup(host, group);
			else Machine.Set(config, new Dictionary<string, object> { ["State"] = ResourceOnline });
			c.Write(Group(FindGroup(host, roleName), cluster));
		}

		#endregion

		#region New-Cluster

		[Cmdlet("New-Cluster", "FailoverClusters", "Name:0", "Node", "StaticAddress", "IgnoreNetwork", "NoStorage!", "AdministrativeAccessPoint", "Force!")]
		private static void NewCluster(Cmdlet c)
		{
			string name = c.Str("Name");
			var nodes = c.Strs("Node") ?? new[] { c.Computer };
			string domain = null;
			foreach (var node in nodes)
			{
				if (!Machine.Reachable(node))
					throw c.Fail($"There was an error validating the node '{node}'. The RPC server is unavailable.", "NodeNotReachable", ErrorCategory.ConnectionError, node);
				if (!Machine.HasFeature(node, "Failover Clustering") || !Machine.HasNamespace(node, Ns))
					throw c.Fail($"There was an error validating the node '{node}'. The Failover Clustering feature is not installed on it.", "FeatureNotInstalled", ErrorCategory.NotInstalled, node);
				if (ClusterObject(node) != null)
					throw c.Fail($"There was an error validating the node '{node}'. It is already a member of a cluster.", "NodeInCluster", ErrorCategory.InvalidOperation, node);
				string d = Machine.Domain(node);
				if (d == null || domain != null && !d.Equals(domain, StringComparison.OrdinalIgnoreCase))
					throw c.Fail($"There was an error validating the node '{node}'. All nodes must be members of the same Active Directory domain.", "DomainMismatch", ErrorCategory.InvalidOperation, node);
				domain = d;
			}
			string host = nodes[0];
			string owner = Machine.Name(host);
			var cluster = Machine.Create(host, Ns, "MSCluster_Cluster", new Dictionary<string, object>
			{
				["Name"] = name, ["Id"] = Guid.NewGuid().ToString(), ["Domain"] = domain, ["Fqdn"] = name + "." + domain, ["SharedVolumesRoot"] = @"C:\ClusterStorage"
			});
			for (int i = 0; i < nodes.Length; i++)
			{
				var node = Machine.Create(host, Ns, "MSCluster_Node", new Dictionary<string, object>
				{
					["Name"] = Machine.Name(nodes[i]), ["Id"] = (i + 1).ToString(CultureInfo.InvariantCulture), ["State"] = 0u, ["NodeWeight"] = 1u, ["DynamicWeight"] = 1u
				});
				Machine.Create(host, Ns, "MSCluster_ClusterToNode", new Dictionary<string, object> { ["Antecedent"] = cluster.Path.Path, ["Dependent"] = node.Path.Path });
				foreach (var svc in Machine.Query(nodes[i], Machine.CimV2, "SELECT * FROM Win32_Service WHERE Name = 'ClusSvc'"))
					Machine.Set(svc, new Dictionary<string, object> { ["State"] = "Running", ["Started"] = true, ["StartMode"] = "Auto" });
			}
			var core = Machine.Create(host, Ns, "MSCluster_ResourceGroup", new Dictionary<string, object>
			{
				["Name"] = "Cluster Group", ["Id"] = Guid.NewGuid().ToString(), ["GroupType"] = 1u, ["State"] = GroupOffline, ["OwnerNode"] = owner, ["IsCore"] = true
			});
			var netName = CreateResource(host, core, "Cluster Name", "Network Name");
			foreach (var text in c.Strs("StaticAddress") ?? new string[0])
				AddDependency(host, netName, CreateResource(host, core, "Cluster IP Address " + text, "IP Address"));
			StartGroup(host, core);
			if (!c.Switch("NoStorage"))
				Machine.Create(host, Ns, "MSCluster_ResourceGroup", new Dictionary<string, object>
				{
					["Name"] = "Available Storage", ["Id"] = Guid.NewGuid().ToString(), ["GroupType"] = 2u, ["State"] = GroupOffline, ["OwnerNode"] = owner, ["IsCore"] = true
				});
			c.Write(Cluster(ClusterObject(host)));
		}

		#endregion

		#region Test-Cluster

		private sealed class NodeData
		{
			public string Name;
			public ManagementObject OS, System;
			public List<ManagementObject> Configs, Features, Disks;

			public bool HasFeature(string displayName) => Features.Any(f => string.Equals((string)f["Name"], displayName, StringComparison.OrdinalIgnoreCase));

			public IEnumerable<string> IPv4 => Configs.SelectMany(c => (c["IPAddress"] as string[] ?? new string[0]))
				.Where(ip => IPAddress.TryParse(ip, out var a) && a.AddressFamily == AddressFamily.InterNetwork);
		}

		private sealed class Result
		{
			public string Status = "Success";
			public readonly List<string> Lines = new List<string>();

			public void Add(string status, string line)
			{
				Lines.Add(line);
				if (status == "Failed" || status == "Warning" && Status == "Success") Status = status;
			}
		}

		private sealed class ValidationTest
		{
			public string Category, DisplayName, Description;
			public Action<List<NodeData>, Result> Run;
		}

		private static readonly ValidationTest[] Tests =
		{
			new ValidationTest
			{
				Category = "Inventory", DisplayName = "List Operating System Information",
				Description = "List the operating system information for the nodes.",
				Run = (nodes, r) => nodes.ForEach(n => r.Add("Success", $"{n.Name}: {n.OS["Caption"]}, version {n.OS["Version"]}, {n.OS["OSArchitecture"]}"))
			},
			new ValidationTest
			{
				Category = "Inventory", DisplayName = "List System Information",
				Description = "List system information for the nodes, such as the manufacturer, model and physical memory.",
				Run = (nodes, r) => nodes.ForEach(n => r.Add("Success", $"{n.Name}: {n.System["Manufacturer"]} {n.System["Model"]}, {n.System["NumberOfProcessors"]} processors, {Convert.ToUInt64(n.System["TotalPhysicalMemory"] ?? 0UL) / (1024 * 1024)} MB"))
			},
			new ValidationTest
			{
				Category = "Network", DisplayName = "Validate IP Configuration",
				Description = "Validate that IP addresses are unique and subnets configured correctly.",
				Run = (nodes, r) =>
				{
					var all = nodes.SelectMany(n => n.IPv4.Select(ip => new { n.Name, ip })).ToList();
					foreach (var n in nodes)
					{
						if (!n.IPv4.Any()) r.Add("Failed", $"Node {n.Name} has no IPv4 address on an enabled network adapter.");
						else if (n.Configs.Any(c => c["DHCPEnabled"] is bool d && d)) r.Add("Warning", $"Node {n.Name} has an address assigned by DHCP: {string.Join(", ", n.IPv4)}.");
						else r.Add("Success", $"Node {n.Name}: {string.Join(", ", n.IPv4)}.");
					}
					foreach (var dup in all.GroupBy(x => x.ip).Where(g => g.Select(x => x.Name).Distinct().Count() > 1))
						r.Add("Failed", $"The IP address {dup.Key} is used by more than one node: {string.Join(", ", dup.Select(x => x.Name).Distinct())}.");
				}
			},
			new ValidationTest
			{
				Category = "Network", DisplayName = "Validate Network Communication",
				Description = "Validate that servers can communicate, with acceptable latency, on all networks.",
				Run = (nodes, r) =>
				{
					foreach (var a in nodes)
						foreach (var b in nodes.Where(b => b != a))
						{
							bool shared = a.Configs.Any(ca => b.Configs.Any(cb => SharesSubnet(ca, cb)));
							r.Add(shared ? "Success" : "Failed", shared
								? $"Node {a.Name} is reachable from node {b.Name} on a common network."
								: $"Node {a.Name} and node {b.Name} have no network in common.");
						}
					if (nodes.Count == 1) r.Add("Success", $"Node {nodes[0].Name} is the only node tested.");
				}
			},
			new ValidationTest
			{
				Category = "System Configuration", DisplayName = "Validate Active Directory Configuration",
				Description = "Validate that all the tested servers are in the same domain and organizational unit.",
				Run = (nodes, r) =>
				{
					string first = null;
					foreach (var n in nodes)
					{
						bool joined = n.System["PartOfDomain"] is bool j && j;
						string domain = joined ? (string)n.System["Domain"] : null;
						if (!joined) r.Add("Failed", $"Node {n.Name} is not a member of a domain.");
						else if (first != null && !first.Equals(domain, StringComparison.OrdinalIgnoreCase)) r.Add("Failed", $"Node {n.Name} is a member of the domain {domain}, not of {first}.");
						else r.Add("Success", $"Node {n.Name} is a member of the domain {domain}.");
						first = first ?? domain;
					}
				}
			},
			new ValidationTest
			{
				Category = "System Configuration", DisplayName = "Validate Same Processor Architecture",
				Description = "Validate that all servers have the same architecture.",
				Run = (nodes, r) =>
				{
					var kinds = nodes.Select(n => (string)n.OS["OSArchitecture"]).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
					nodes.ForEach(n => r.Add(kinds.Count == 1 ? "Success" : "Failed", $"Node {n.Name}: {n.OS["OSArchitecture"]}."));
				}
			},
			new ValidationTest
			{
				Category = "System Configuration", DisplayName = "Validate Software Update Levels",
				Description = "Validate that the tested servers have the same software updates.",
				Run = (nodes, r) =>
				{
					var builds = nodes.Select(n => (string)n.OS["BuildNumber"]).Distinct().ToList();
					nodes.ForEach(n => r.Add(builds.Count == 1 ? "Success" : "Warning", $"Node {n.Name}: build {n.OS["BuildNumber"]}."));
				}
			},
			new ValidationTest
			{
				Category = "System Configuration", DisplayName = "Validate Required Services",
				Description = "Validate that services required for failover clustering are installed and running or set to start automatically.",
				Run = (nodes, r) => nodes.ForEach(n => r.Add(n.HasFeature("Failover Clustering") ? "Success" : "Failed",
					n.HasFeature("Failover Clustering") ? $"The Failover Clustering feature is installed on node {n.Name}." : $"The Failover Clustering feature is not installed on node {n.Name}."))
			},
			new ValidationTest
			{
				Category = "Hyper-V Configuration", DisplayName = "Validate Hyper-V Role Installed",
				Description = "Validate that the Hyper-V role is installed on all the servers.",
				Run = (nodes, r) => nodes.ForEach(n => r.Add(n.HasFeature("Hyper-V") ? "Success" : "Failed",
					n.HasFeature("Hyper-V") ? $"The Hyper-V role is installed on node {n.Name}." : $"The Hyper-V role is not installed on node {n.Name}."))
			},
			new ValidationTest
			{
				Category = "Storage", DisplayName = "List Disks",
				Description = "List all disks visible to one or more nodes.",
				Run = (nodes, r) => nodes.ForEach(n => n.Disks.ForEach(d => r.Add("Success", $"Node {n.Name}: disk {d["DeviceID"]} ({d["VolumeName"]}), {Convert.ToUInt64(d["Size"] ?? 0UL) / (1024 * 1024 * 1024)} GB.")))
			}
		};

		private static bool SharesSubnet(ManagementObject a, ManagementObject b)
		{
			var ipsA = a["IPAddress"] as string[] ?? new string[0];
			var masks = a["IPSubnet"] as string[] ?? new string[0];
			var ipsB = b["IPAddress"] as string[] ?? new string[0];
			for (int i = 0; i < ipsA.Length && i < masks.Length; i++)
				if (IPAddress.TryParse(ipsA[i], out var ip) && IPAddress.TryParse(masks[i], out var mask))
					foreach (var other in ipsB)
						if (IPAddress.TryParse(other, out var o) && o.AddressFamily == ip.AddressFamily && !o.Equals(ip) && SameSubnet(ip, o, mask))
							return true;
			return false;
		}

		/// <summary>The tests -Include picks (categories or test names), less those -Ignore names.</summary>
		private static List<ValidationTest> Selected(Cmdlet c)
		{
			bool Matches(ValidationTest t, string n) => t.Category.Equals(n, StringComparison.OrdinalIgnoreCase) || t.DisplayName.Equals(n, StringComparison.OrdinalIgnoreCase);
			foreach (var n in (c.Strs("Include") ?? new string[0]).Concat(c.Strs("Ignore") ?? new string[0]))
				if (!Tests.Any(t => Matches(t, n)))
					throw c.Fail($"The test or category '{n}' was not found. Run Test-Cluster -List to see the tests.", "TestNotFound", ErrorCategory.ObjectNotFound, n);
			var include = c.Strs("Include");
			var ignore = c.Strs("Ignore") ?? new string[0];
			return Tests.Where(t => (include == null || include.Any(n => Matches(t, n))) && !ignore.Any(n => Matches(t, n))).ToList();
		}

		[Cmdlet("Test-Cluster", "FailoverClusters", "Node", "Cluster", "List!", "Include", "Ignore", "ReportName", "Force!", "Disk", "Pool")]
		private static void TestCluster(Cmdlet c)
		{
			string[] nodeNames = c.Strs("Node");
			string clusterName = null;
			if (nodeNames == null && (!c.Switch("List") || c.Has("Cluster")))
			{
				string host = ClusterHost(c);
				clusterName = (string)ClusterObject(host)["Name"];
				nodeNames = Machine.Query(host, Ns, "SELECT * FROM MSCluster_Node").Select(n => (string)n["Name"]).ToArray();
			}
			var tests = Selected(c);
			if (c.Switch("List"))
			{
				foreach (var t in tests) c.Write(Cmdlet.Object("Category", t.Category, "DisplayName", t.DisplayName, "Description", t.Description));
				return;
			}
			var nodes = new List<NodeData>();
			foreach (var name in nodeNames)
			{
				if (!Machine.Reachable(name))
					throw c.Fail($"Failed to access remote registry on '{name}'. Ensure that the remote registry service is running, and have remote administration enabled.", "RemoteRegistryAccess", ErrorCategory.ConnectionError, name);
				nodes.Add(new NodeData
				{
					Name = Machine.Name(name),
					OS = Machine.First(name, Machine.CimV2, "SELECT * FROM Win32_OperatingSystem"),
					System = Machine.First(name, Machine.CimV2, "SELECT * FROM Win32_ComputerSystem"),
					Configs = Machine.Query(name, Machine.CimV2, "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE"),
					Features = Machine.Query(name, Machine.CimV2, "SELECT * FROM Win32_ServerFeature"),
					Disks = Machine.Query(name, Machine.CimV2, "SELECT * FROM Win32_LogicalDisk WHERE DriveType = 3")
				});
			}
			var started = DateTime.Now;
			var results = new List<KeyValuePair<ValidationTest, Result>>();
			for (int i = 0; i < tests.Count; i++)
			{
				c.CheckStop();
				c.Progress(0, "Test-Cluster", $"Validating: {tests[i].DisplayName}", i * 100 / tests.Count);
				var result = new Result();
				tests[i].Run(nodes, result);
				results.Add(new KeyValuePair<ValidationTest, Result>(tests[i], result));
				c.Verbose($"{tests[i].DisplayName}: {result.Status}");
			}
			c.Progress(0, "Test-Cluster", "Validation complete", 100, true);
			string report = WriteReport(c, clusterName, nodes, results, started);
			var worst = results.Select(r => r.Value.Status).ToList();
			if (worst.Contains("Failed"))
				c.Warning($"Test Result:\r\nClusterConditionallyApproved\r\nTesting has completed for the tests you selected. Some tests failed. Review the validation report in {report}.");
			else if (worst.Contains("Warning"))
				c.Warning($"Test Result:\r\nClusterConditionallyApproved\r\nTesting has completed for the tests you selected. You should review the warnings in the Report. A cluster solution is supported by Microsoft only if you run all cluster validation tests, and all tests succeed (with or without warnings).");
			c.Write(new FileInfo(report));
		}

		/// <summary>Writes the report (MIME HTML) and its results as XML beside it; gives the report's path.</summary>
		private static string WriteReport(Cmdlet c, string clusterName, List<NodeData> nodes, List<KeyValuePair<ValidationTest, Result>> results, DateTime started)
		{
			string name = c.Str("ReportName");
			string basePath = string.IsNullOrEmpty(name)
				? Path.Combine(Path.GetTempPath(), "Validation Report " + started.ToString("yyyy.MM.dd 'At' HH.mm.ss", CultureInfo.InvariantCulture))
				: Path.IsPathRooted(name) ? name : Path.Combine(Path.GetTempPath(), name);
			foreach (var ext in new[] { ".mht", ".htm", ".xml" })
				if (basePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) basePath = basePath.Substring(0, basePath.Length - ext.Length);
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(basePath)));

			string Html(string s) => WebUtility.HtmlEncode(s ?? "");
			var html = new StringBuilder();
			html.Append("<html><head><title>Failover Cluster Validation Report</title></head><body>");
			html.Append("<h1>Failover Cluster Validation Report</h1>");
			if (clusterName != null) html.Append($"<p>Cluster: {Html(clusterName)}</p>");
			html.Append($"<p>Nodes: {Html(string.Join(", ", nodes.Select(n => n.Name)))}</p>");
			html.Append($"<p>Started: {started:G}<br/>Completed: {DateTime.Now:G}</p>");
			html.Append("<table border=\"1\"><tr><th>Category</th><th>Test</th><th>Result</th></tr>");
			foreach (var r in results)
				html.Append($"<tr><td>{Html(r.Key.Category)}</td><td>{Html(r.Key.DisplayName)}</td><td>{Html(r.Value.Status)}</td></tr>");
			html.Append("</table>");
			foreach (var r in results)
			{
				html.Append($"<h2>{Html(r.Key.DisplayName)}</h2><p>{Html(r.Key.Description)}</p><ul>");
				foreach (var line in r.Value.Lines) html.Append($"<li>{Html(line)}</li>");
				html.Append("</ul>");
			}
			html.Append("</body></html>");

			string mht = basePath + ".mht";
			File.WriteAllText(mht, "MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"----=_NextPart_Validation\"\r\n\r\n"
				+ "------=_NextPart_Validation\r\nContent-Type: text/html; charset=\"utf-8\"\r\nContent-Transfer-Encoding: 8bit\r\nContent-Location: Validation Report.htm\r\n\r\n"
				+ html + "\r\n------=_NextPart_Validation--\r\n", Encoding.UTF8);
			new XDocument(new XElement("ValidationReport",
				new XAttribute("Cluster", clusterName ?? ""), new XAttribute("Started", started.ToString("s", CultureInfo.InvariantCulture)),
				nodes.Select(n => new XElement("Node", new XAttribute("Name", n.Name))),
				results.Select(r => new XElement("Test",
					new XAttribute("Category", r.Key.Category), new XAttribute("Name", r.Key.DisplayName), new XAttribute("Result", r.Value.Status),
					r.Value.Lines.Select(l => new XElement("Message", l)))))).Save(basePath + ".xml");
			return Path.GetFullPath(mht);
		}

		#endregion
	}
}
