// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// Msvm_ReplicationService (root\virtualization\v2, Hyper-V Replica), applied to the hosts'
// models. Every VM has a replication relationship \0 (and a replica one to extend, \1): a
// Msvm_ReplicationSettingData and a Msvm_ReplicationRelationship with InstanceID
// Microsoft:<VM id>\HVR\<n>. Enabling replication fills them on the primary and gives the Replica
// server (the host file the RecoveryConnectionPoint names) its replica VM, off and without
// checkpoints, its disks under the replica storage location; a Replica server with no host
// file, or one not configured to accept the primary, fails the job as on Windows. The initial
// replication copies the real disk files there are; the replica keeps a recovery point when
// additional recovery points are asked for. A replica fails over (Recovered), and the failover is
// committed or reverted, tested on a test VM beside it, or reversed back to the former primary.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System.Management
{
	internal static class Msvm_ReplicationService
	{
		private const uint InvalidParameter = 32773, InvalidState = 32775;
		private const ushort Failed = 32768;

		// Msvm_ComputerSystem.ReplicationMode
		internal const ushort ModeNone = 0, ModePrimary = 1, ModeReplica = 2, ModeTestReplica = 3, ModeExtendedReplica = 4;

		// ReplicationState (Msvm_ComputerSystem, Msvm_ReplicationRelationship)
		internal const ushort Disabled = 0, ReadyForInitialReplication = 1, WaitingForInitialReplication = 2, Replicating = 3,
			SyncedReplicationComplete = 4, Recovered = 5, Committed = 6, Suspended = 7, WaitingForResynchronization = 9, Resynchronizing = 10, ResynchronizationSuspended = 11;

		// ReplicationHealth
		internal const ushort HealthNotApplicable = 0, HealthOk = 1, HealthWarning = 2, HealthCritical = 3;

		// LastReplicationType
		internal const ushort TypeNone = 0, TypeRegular = 1, TypePlanned = 3;

		internal const string SettingClass = "Msvm_ReplicationSettingData", RelationshipClass = "Msvm_ReplicationRelationship";
		private const string ServerSettingClass = "Msvm_ReplicationServiceSettingData";

		// What the values of the settings are filled by the host, not taken from the caller.
		private static readonly string[] HostValues = { "VirtualSystemIdentifier", "PrimaryConnectionPoint", "PrimaryHostSystem", "RecoveryHostSystem" };

		/// <summary>The counts GetReplicationStatistics reports, per relationship, since replication was enabled.</summary>
		private sealed class Statistics
		{
			public DateTime Start = DateTime.Now;
			public uint Successes;
			public ulong Size, MaxSize;
		}

		private static readonly ConditionalWeakTable<CimData, Statistics> Counters = new ConditionalWeakTable<CimData, Statistics>();

		internal static string InstanceId(string vmId, int n) => $@"Microsoft:{vmId}\HVR\{n}";

		/// <summary>Which relationship of the VM an embedded setting data or relationship names: 0 for none, -1 for another VM's.</summary>
		internal static int Relationship(CimData given, string vmId)
		{
			if (!(given?.Get("InstanceID") is string iid) || iid.Length == 0) return 0;
			for (int n = 0; n <= 1; n++)
				if (iid.Equals(InstanceId(vmId, n), StringComparison.OrdinalIgnoreCase)) return n;
			return -1;
		}

		internal static CimData Find(CimRepository repo, CimNamespace ns, string className, string vmId, int n) =>
			repo.InstancesOf(ns, className).FirstOrDefault(i => CimValue.SameValue(i.Get("InstanceID"), InstanceId(vmId, n)));

		/// <summary>The setting data or relationship n of a VM; made (not replicating) where the model has none yet.</summary>
		internal static CimData Ensure(CimRepository repo, CimNamespace ns, string className, string vmId, int n, string vmName)
		{
			var found = Find(repo, ns, className, vmId, n);
			if (found != null) return found;
			var values = new Dictionary<string, object> { ["InstanceID"] = InstanceId(vmId, n), ["ElementName"] = vmName };
			if (className == SettingClass) values["VirtualSystemIdentifier"] = vmId;
			return repo.Create(ns, className, values);
		}

		/// <summary>
		/// The replication setting data and relationship \0 Hyper-V gives every VM (for a VM defined on a host);
		/// the setting data is the VM's through Msvm_ElementSettingData.
		/// </summary>
		internal static void AddDefaults(CimRepository repo, CimNamespace ns, CimData vm)
		{
			var settings = Ensure(repo, ns, SettingClass, vm.Get("Name") as string, 0, vm.Get("ElementName") as string);
			Ensure(repo, ns, RelationshipClass, vm.Get("Name") as string, 0, vm.Get("ElementName") as string);
			if (!repo.Associators(ns, vm, "Msvm_ElementSettingData", SettingClass, null, null).Any())
				HyperVModel.Associate(repo, ns, "Msvm_ElementSettingData", "ManagedElement", vm, "SettingData", settings);
		}

		internal static ushort U16(CimData d, string name) => Convert.ToUInt16(d?.Get(name) ?? (ushort)0, CultureInfo.InvariantCulture);

		internal static CimData Embedded(MethodCall call, string parameter, string className)
		{
			try
			{
				var given = call.EmbeddedArg(parameter);
				return given != null && given.Class.IsA(className) ? given : null;
			}
			catch (ManagementException)
			{
				return null;
			}
		}

		/// <summary>The values the caller gives (declared, not keys, not null), without <paramref name="except"/>.</summary>
		private static Dictionary<string, object> Values(CimData given, CimClass of, params string[] except)
		{
			var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (var decl in of.AllProperties)
				if (!decl.IsKey && !except.Contains(decl.Name, StringComparer.OrdinalIgnoreCase) && given.FindProperty(decl.Name) != null && given.Get(decl.Name) != null)
					values[decl.Name] = given.Get(decl.Name);
			return values;
		}

		/// <summary>Back to the class defaults (not replicating), keeping the keys, the name and the VM id.</summary>
		private static void Clear(CimData settings)
		{
			foreach (var decl in settings.Class.AllProperties)
				if (!decl.IsKey && decl.Name != "ElementName" && decl.Name != "VirtualSystemIdentifier")
					settings.Values[decl.Name] = CimValue.Copy(decl.Default);
		}

		internal static void SetState(CimRepository repo, CimData relationship, ushort state, ushort health, CimData vm = null)
		{
			repo.Set(relationship, new Dictionary<string, object>
			{
				["ReplicationState"] = state,
				["ReplicationHealth"] = health,
				["TimeOfLastStateChange"] = VirtualSystemCopy.Now()
			});
			if (vm != null) repo.Set(vm, new Dictionary<string, object> { ["ReplicationState"] = state, ["ReplicationHealth"] = health });
		}

		/// <summary>
		/// CreateReplicationRelationship(ComputerSystem, ReplicationSettingData): relationship \0 of
		/// a VM that does not replicate (the VM becomes the primary), or \1 of a replica VM (an
		/// extended replica). The job checks the Replica server and makes the replica VM there.
		/// </summary>
		[CimMethod("Msvm_ReplicationService", "CreateReplicationRelationship")]
		private static void CreateReplicationRelationship(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var vm = VirtualSystemCopy.FindVirtualMachine(call, call["ComputerSystem"] as string);
			var given = Embedded(call, "ReplicationSettingData", SettingClass);
			string id = vm?.Get("Name") as string;
			int n = vm == null ? -1 : Relationship(given, id);
			string recovery = given?.Get("RecoveryConnectionPoint") as string;
			ushort auth = U16(given, "AuthenticationType");
			if (vm == null || given == null || n < 0 || string.IsNullOrWhiteSpace(recovery) || (auth != 1 && auth != 2))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			ushort mode = U16(vm, "ReplicationMode");
			if (n == 0 ? mode != ModeNone : mode != ModeReplica || U16(Find(repo, ns, RelationshipClass, id, 1), "ReplicationState") != Disabled)
			{
				call.ReturnValue = InvalidState;
				return;
			}
			string name = vm.Get("ElementName") as string;
			var values = Values(given, ns.FindClass(SettingClass), HostValues);
			Jobs.Start(call, $"Enabling replication for virtual machine {name}", () =>
			{
				string at = $"Hyper-V failed to enable replication for virtual machine '{name}'.";
				var replica = AcceptingServer(repo, ns, given, at, out var replicaNs, out string storage);
				if (VirtualSystemCopy.FindVirtualMachine(replica, replicaNs, id) != null)
					throw new JobFailedException(Failed, $"{at} The Replica server '{recovery}' already has a virtual machine with ID {id}.");
				string primary = VirtualSystemCopy.Fqdn(repo);

				values["VirtualSystemIdentifier"] = id;
				values["PrimaryConnectionPoint"] = primary;
				values["PrimaryHostSystem"] = primary;
				values["RecoveryHostSystem"] = VirtualSystemCopy.Fqdn(replica);
				AddDefaults(repo, ns, vm);
				var settings = Ensure(repo, ns, SettingClass, id, n, name);
				repo.Modify(settings, s =>
				{
					Clear(s);
					foreach (var kv in values) s.Values[kv.Key] = CimValue.Copy(kv.Value);
				});
				var relationship = Ensure(repo, ns, RelationshipClass, id, n, name);
				Counters.Remove(relationship);
				Counters.Add(relationship, new Statistics());
				if (n == 0) repo.Set(vm, new Dictionary<string, object> { ["ReplicationMode"] = ModePrimary });
				SetState(repo, relationship, ReadyForInitialReplication, HealthOk, n == 0 ? vm : null);

				// The replica's relationship \0 is the one made here (from this host to the Replica server).
				var parts = VirtualSystemCopy.Collect(repo, ns, vm, false);
				VirtualSystemCopy.CopyTo(parts, replica, c =>
				{
					MakeReplica(c, id, n == 0 ? ModeReplica : ModeExtendedReplica, storage);
					if (c.Class.IsA(SettingClass) && CimValue.SameValue(c.Get("InstanceID"), InstanceId(id, 0)))
					{
						foreach (var kv in settings.Values) c.Values[kv.Key] = CimValue.Copy(kv.Value);
						c.Values["InstanceID"] = InstanceId(id, 0);
					}
				}, switchName => null);
				Ensure(replica, replicaNs, SettingClass, id, 1, name);
				Ensure(replica, replicaNs, RelationshipClass, id, 1, name);
				var replicaRelationship = Find(replica, replicaNs, RelationshipClass, id, 0);
				Counters.Remove(replicaRelationship);
				Counters.Add(replicaRelationship, new Statistics());
			});
		}

		/// <summary>
		/// The Replica server the settings name, as it accepts this host's replication (a job fails
		/// as on Windows when it cannot be reached, is this host, is no Replica server, refuses the
		/// authentication, port or primary): its model, namespace and where it keeps replicas.
		/// </summary>
		private static CimRepository AcceptingServer(CimRepository repo, CimNamespace ns, CimData given, string at, out CimNamespace replicaNs, out string storage)
		{
			string recovery = given.Get("RecoveryConnectionPoint") as string;
			ushort auth = U16(given, "AuthenticationType");
			var replica = VirtualSystemCopy.Connect(recovery, $"{at} Hyper-V cannot connect to the specified Replica server '{recovery}'.");
			if (ReferenceEquals(replica, repo))
				throw new JobFailedException(Failed, $"{at} The Replica server '{recovery}' is the primary server itself.");
			replicaNs = replica.FindNamespace(ns.Name);
			var service = replicaNs == null ? null : replica.InstancesOf(replicaNs, "Msvm_ReplicationService").FirstOrDefault();
			var server = service == null ? null : VirtualSystemCopy.ServiceSettings(replica, replicaNs, service, ServerSettingClass);
			if (server == null || !Equals(server.Get("RecoveryServerEnabled"), true))
				throw new JobFailedException(Failed, $"{at} The server '{recovery}' is not enabled as a Replica server.");
			if ((U16(server, "AllowedAuthenticationType") & auth) == 0)
				throw new JobFailedException(Failed, $"{at} The Replica server '{recovery}' does not accept {(auth == 1 ? "Kerberos (HTTP)" : "certificate-based (HTTPS)")} authentication.");
			ushort port = U16(given, "RecoveryServerPortNumber"), listening = U16(server, auth == 1 ? "HttpPort" : "HttpsPort");
			if (port != 0 && port != listening)
				throw new JobFailedException(Failed, $"{at} Hyper-V cannot connect to the Replica server '{recovery}' on port {port}: it listens on port {listening}.");
			string primary = VirtualSystemCopy.Fqdn(repo);
			var entry = Authorization(replica, replicaNs, primary)
				?? throw new JobFailedException(Failed, $"{at} The Replica server '{recovery}' is not authorized to accept replication from '{primary}'.");
			storage = (entry.Get("ReplicaStorageLocation") as string ?? server.Get("DefaultStorageLocation") as string ?? @"C:\Hyper-V Replica").TrimEnd('\\');
			return replica;
		}

		/// <summary>A copy of a VM part as its replica has it: off, checkpoints and replica relationship \1 cleared, disks under the storage location.</summary>
		private static void MakeReplica(CimData c, string id, ushort mode, string storage)
		{
			string root = storage + @"\Hyper-V Replica";
			if (c.Class.IsA("Msvm_ComputerSystem"))
			{
				c.Values["EnabledState"] = (ushort)3;
				c.Values["RequestedState"] = (ushort)3;
				c.Values["OnTimeInMilliseconds"] = 0UL;
				c.Values["ProcessID"] = null;
				c.Values["TimeOfLastStateChange"] = VirtualSystemCopy.Now();
				c.Values["ReplicationMode"] = mode;
				c.Values["ReplicationState"] = ReadyForInitialReplication;
				c.Values["ReplicationHealth"] = HealthOk;
				c.Values["LastReplicationTime"] = null;
				c.Values["LastReplicationType"] = TypeNone;
			}
			else if (c.Class.IsA("CIM_LogicalDevice") && c.Get("EnabledState") != null)
				c.Values["EnabledState"] = (ushort)3;
			else if (c.Class.IsA("Msvm_VirtualSystemSettingData"))
			{
				foreach (var folder in new[] { "ConfigurationDataRoot", "SnapshotDataRoot", "SwapFileDataRoot", "SuspendDataRoot", "LogDataRoot" })
					if (c.Get(folder) != null) c.Values[folder] = root;
				c.Values["ConfigurationFile"] = root + @"\Virtual Machines\" + id + ".vmcx";
				c.Values["Parent"] = null;
				c.Values["IsSaved"] = false;
			}
			else if (c.Class.IsA("CIM_ResourceAllocationSettingData") && IsDisk(c))
				c.Values["HostResource"] = ((string[])c.Get("HostResource")).Select(p => ReplicaDisk(root, id, p)).ToArray();
			else if (c.Class.IsA(SettingClass))
				Clear(c);
			else if (c.Class.IsA(RelationshipClass))
			{
				Clear(c);
				if (CimValue.SameValue(c.Get("InstanceID"), InstanceId(id, 0)))
				{
					c.Values["ReplicationState"] = ReadyForInitialReplication;
					c.Values["ReplicationHealth"] = HealthOk;
					c.Values["TimeOfLastStateChange"] = VirtualSystemCopy.Now();
				}
			}
		}

		private static bool IsDisk(CimData rasd) =>
			rasd.Get("HostResource") is string[] && string.Equals(rasd.Get("ResourceSubType") as string, "Microsoft:Hyper-V:Virtual Hard Disk", StringComparison.OrdinalIgnoreCase);

		private static string ReplicaDisk(string root, string id, string path) => $@"{root}\Virtual hard disks\{id}\{VirtualSystemCopy.FileName(path)}";

		/// <summary>The authorization entry of the Replica server that accepts the primary (* , *.domain or its name).</summary>
		private static CimData Authorization(CimRepository replica, CimNamespace ns, string primary)
		{
			string shortName = primary.Split('.')[0];
			return replica.InstancesOf(ns, "Msvm_ReplicationAuthorizationSettingData").FirstOrDefault(a =>
			{
				string allowed = (a.Get("AllowedPrimaryHostSystem") as string ?? "").Trim();
				return allowed == "*"
					|| (allowed.StartsWith("*.", StringComparison.Ordinal) && primary.EndsWith(allowed.Substring(1), StringComparison.OrdinalIgnoreCase))
					|| allowed.Equals(primary, StringComparison.OrdinalIgnoreCase) || allowed.Equals(shortName, StringComparison.OrdinalIgnoreCase);
			});
		}

		/// <summary>
		/// StartReplication(ComputerSystem, InitialReplicationType, InitialReplicationExportLocation,
		/// StartTime): the initial replication of the relationship ready for it. Over the network
		/// (1) now: the disks are copied to the replica and both sides replicate; scheduled for
		/// later, or by export/backup (2, 3): both wait for the initial replication to complete.
		/// </summary>
		[CimMethod("Msvm_ReplicationService", "StartReplication")]
		private static void StartReplication(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var vm = VirtualSystemCopy.FindVirtualMachine(call, call["ComputerSystem"] as string);
			ushort type = call.Arg<ushort>("InitialReplicationType", 1);
			DateTime? when = null;
			try
			{
				if (call["StartTime"] is string start && start.Length > 0) when = ManagementDateTimeConverter.ToDateTime(start);
			}
			catch (ArgumentException)
			{
				vm = null;
			}
			if (vm == null || type < 1 || type > 3)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			string id = vm.Get("Name") as string, name = vm.Get("ElementName") as string;
			// The relationship this host is the primary of that waits for its initial replication.
			string here = VirtualSystemCopy.Fqdn(repo);
			int n = Enumerable.Range(0, 2).Where(k => U16(Find(repo, ns, RelationshipClass, id, k), "ReplicationState") == ReadyForInitialReplication
				&& string.Equals(Find(repo, ns, SettingClass, id, k)?.Get("PrimaryConnectionPoint") as string, here, StringComparison.OrdinalIgnoreCase)).DefaultIfEmpty(-1).First();
			if (n < 0)
			{
				call.ReturnValue = InvalidState;
				return;
			}
			var relationship = Find(repo, ns, RelationshipClass, id, n);
			bool later = type != 1 || (when.HasValue && when.Value > DateTime.Now.AddSeconds(1));
			Jobs.Start(call, $"Starting initial replication for virtual machine {name}", () =>
			{
				if (later)
				{
					SetState(repo, relationship, WaitingForInitialReplication, HealthOk, n == 0 ? vm : null);
					return;
				}
				string recovery = Find(repo, ns, SettingClass, id, n)?.Get("RecoveryConnectionPoint") as string;
				var replica = VirtualSystemCopy.Connect(recovery, $"Initial replication of virtual machine '{name}' failed. Hyper-V cannot connect to the Replica server '{recovery}'.");
				var replicaNs = replica.Namespace(ns.Name);
				var replicaVm = VirtualSystemCopy.FindVirtualMachine(replica, replicaNs, id)
					?? throw new JobFailedException(Failed, $"Initial replication of virtual machine '{name}' failed. The virtual machine was not found on the Replica server '{recovery}'.");
				var replicaParts = VirtualSystemCopy.Collect(replica, replicaNs, replicaVm, false);
				ulong size = 0;
				foreach (var disk in VirtualSystemCopy.Collect(repo, ns, vm, false).Owned.Where(IsDisk))
				{
					var target = replicaParts.Owned.FirstOrDefault(r => CimValue.SameValue(r.Get("InstanceID"), disk.Get("InstanceID")));
					var from = (string[])disk.Get("HostResource");
					var to = target?.Get("HostResource") as string[] ?? new string[0];
					for (int k = 0; k < Math.Min(from.Length, to.Length); k++)
					{
						string file = VirtualSystemCopy.HostFile(repo, from[k]);
						if (file != null && File.Exists(file)) size += (ulong)new FileInfo(file).Length;
						VirtualSystemCopy.CopyHostFile(repo, from[k], replica, to[k], true);
					}
				}
				string now = VirtualSystemCopy.Now();
				Replicated(repo, relationship, n == 0 ? vm : null, now, size);
				Replicated(replica, Ensure(replica, replicaNs, RelationshipClass, id, 0, name), replicaVm, now, size);
				if (U16(Find(repo, ns, SettingClass, id, n), "RecoveryHistory") > 0)
					AddRecoveryPoint(replica, replicaNs, replicaVm);
			});
		}

		private static void Replicated(CimRepository repo, CimData relationship, CimData vm, string now, ulong size)
		{
			var values = new Dictionary<string, object>
			{
				["ReplicationState"] = Replicating,
				["ReplicationHealth"] = HealthOk,
				["LastReplicationType"] = TypeRegular,
				["LastReplicationTime"] = now
			};
			repo.Set(relationship, values);
			repo.Set(relationship, new Dictionary<string, object> { ["TimeOfLastStateChange"] = now });
			if (vm != null) repo.Set(vm, values);
			var counts = Counters.GetValue(relationship, r => new Statistics());
			counts.Successes++;
			counts.Size += size;
			counts.MaxSize = Math.Max(counts.MaxSize, size);
		}

		/// <summary>A recovery point of a replica VM: a checkpoint of type Microsoft:Hyper-V:Snapshot:Replica:Standard.</summary>
		private static void AddRecoveryPoint(CimRepository repo, CimNamespace ns, CimData vm)
		{
			string point = Guid.NewGuid().ToString().ToUpperInvariant();
			var now = DateTime.Now;
			var settings = repo.Create(ns, "Msvm_VirtualSystemSettingData", new Dictionary<string, object>
			{
				["InstanceID"] = "Microsoft:" + point,
				["VirtualSystemIdentifier"] = point,
				["ConfigurationID"] = point,
				["ElementName"] = $"{vm.Get("ElementName")} - Standard Replica - ({now.ToString("MM/dd/yyyy - HH:mm:ss", CultureInfo.InvariantCulture)})",
				["Caption"] = "Snapshot Settings",
				["VirtualSystemType"] = "Microsoft:Hyper-V:Snapshot:Replica:Standard",
				["CreationTime"] = ManagementDateTimeConverter.ToDmtfDateTime(now)
			});
			repo.Create(ns, "Msvm_SnapshotOfVirtualSystem", new Dictionary<string, object>
			{
				["Antecedent"] = vm.FullPath,
				["Dependent"] = settings.FullPath
			});
		}

		private const string RecoveryPointType = "Microsoft:Hyper-V:Snapshot:Replica:";

		/// <summary>
		/// The relationship \0 of the VM the call names (null and the return code set otherwise:
		/// 32773 for no VM or for a SnapshotSettingData that is none of its recovery points, 32775
		/// unless the VM is in one of the <paramref name="modes"/> and the relationship in one of the <paramref name="states"/>).
		/// </summary>
		private static CimData Relationship0(MethodCall call, out CimData vm, ushort[] modes, params ushort[] states)
		{
			vm = VirtualSystemCopy.FindVirtualMachine(call, call["ComputerSystem"] as string);
			string pointPath = call["SnapshotSettingData"] as string;
			var point = HyperVModel.Find(call.Repository, call.Namespace, pointPath);
			if (vm == null || (!string.IsNullOrEmpty(pointPath) && (point == null || !IsRecoveryPoint(point)
				|| !ReferenceEquals(HyperVModel.SystemOf(call.Repository, call.Namespace, point), vm))))
			{
				call.ReturnValue = InvalidParameter;
				return null;
			}
			var relationship = Find(call.Repository, call.Namespace, RelationshipClass, vm.Get("Name") as string, 0);
			if (!modes.Contains(U16(vm, "ReplicationMode")) || !states.Contains(U16(relationship, "ReplicationState")))
			{
				call.ReturnValue = InvalidState;
				return null;
			}
			return relationship;
		}

		private static readonly ushort[] Replicas = { ModeReplica, ModeExtendedReplica };

		private static bool IsRecoveryPoint(CimData settings) =>
			(settings.Get("VirtualSystemType") as string ?? "").StartsWith(RecoveryPointType, StringComparison.OrdinalIgnoreCase);

		private static void RemoveRecoveryPoints(CimRepository repo, CimNamespace ns, CimData vm)
		{
			foreach (var point in HyperVModel.SnapshotsOf(repo, ns, vm).Where(IsRecoveryPoint))
				HyperVModel.RemoveSettings(repo, ns, point);
		}

		/// <summary>
		/// InitiateFailover(ComputerSystem, SnapshotSettingData): a replica VM that is replicating
		/// fails over (to the recovery point named, else the latest): its relationship is Recovered,
		/// waiting for the failover to be committed or reverted.
		/// </summary>
		[CimMethod("Msvm_ReplicationService", "InitiateFailover")]
		private static void InitiateFailover(MethodCall call)
		{
			var repo = call.Repository;
			var relationship = Relationship0(call, out var vm, Replicas, Replicating);
			if (relationship == null) return;
			Jobs.Start(call, $"Failing over virtual machine {vm.Get("ElementName")}", () =>
			{
				repo.Set(relationship, new Dictionary<string, object> { ["FailedOverTime"] = VirtualSystemCopy.Now() });
				SetState(repo, relationship, Recovered, HealthOk, vm);
			});
		}

		/// <summary>CommitFailover(ComputerSystem): a failed-over replica keeps the failover (Committed); its recovery points go.</summary>
		[CimMethod("Msvm_ReplicationService", "CommitFailover")]
		private static void CommitFailover(MethodCall call)
		{
			var repo = call.Repository;
			var relationship = Relationship0(call, out var vm, Replicas, Recovered);
			if (relationship == null) return;
			Jobs.Start(call, $"Committing the failover of virtual machine {vm.Get("ElementName")}", () =>
			{
				RemoveRecoveryPoints(repo, call.Namespace, vm);
				SetState(repo, relationship, Committed, HealthOk, vm);
			});
		}

		/// <summary>
		/// RevertFailover(ComputerSystem): a failed-over replica, turned off, goes back to
		/// replicating; so does a primary prepared for a planned failover.
		/// </summary>
		[CimMethod("Msvm_ReplicationService", "RevertFailover")]
		private static void RevertFailover(MethodCall call)
		{
			var repo = call.Repository;
			var relationship = Relationship0(call, out var vm, new[] { ModePrimary, ModeReplica, ModeExtendedReplica }, Recovered, SyncedReplicationComplete);
			if (relationship == null) return;
			bool primary = U16(vm, "ReplicationMode") == ModePrimary;
			if (primary != (U16(relationship, "ReplicationState") == SyncedReplicationComplete) || (!primary && HyperVModel.State(vm) != HyperVModel.Off))
			{
				call.ReturnValue = InvalidState;
				return;
			}
			Jobs.Start(call, $"Reverting the failover of virtual machine {vm.Get("ElementName")}", () => SetState(repo, relationship, Replicating, HealthOk, vm));
		}

		/// <summary>
		/// TestReplicaSystem(ComputerSystem, SnapshotSettingData): beside a replicating replica VM,
		/// its test VM "&lt;name&gt; - Test" (ResultingSystem; Msvm_ReplicaSystemDependency links the two):
		/// a copy under a new id, off, not replicating, with copies of its disks, its network
		/// adapters on the switch each names for test failover (else on none). One at a time.
		/// </summary>
		[CimMethod("Msvm_ReplicationService", "TestReplicaSystem")]
		private static void TestReplicaSystem(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var relationship = Relationship0(call, out var vm, Replicas, Replicating);
			if (relationship == null) return;
			if (repo.Associators(ns, vm, "Msvm_ReplicaSystemDependency", "Msvm_ComputerSystem", "Antecedent", "Dependent").Any())
			{
				call.ReturnValue = InvalidState;
				return;
			}
			string id = vm.Get("Name") as string, testId = HyperVModel.NewId(), name = vm.Get("ElementName") + " - Test";
			var disks = new List<Tuple<string, string>>();
			string Renamed(string text) => text?.Replace(id, testId);
			var test = VirtualSystemCopy.CopyTo(VirtualSystemCopy.Collect(repo, ns, vm, false), repo, c =>
			{
				foreach (var key in c.Values.Keys.ToList())
				{
					if (c.Values[key] is string text) c.Values[key] = Renamed(text);
					else if (c.Values[key] is string[] texts) c.Values[key] = texts.Select(Renamed).ToArray();
				}
				if (c.Class.IsA("Msvm_ComputerSystem"))
				{
					foreach (var kv in new Dictionary<string, object>
					{
						["ElementName"] = name, ["EnabledState"] = HyperVModel.Off, ["RequestedState"] = HyperVModel.Off, ["OnTimeInMilliseconds"] = 0UL,
						["ProcessID"] = null, ["TimeOfLastStateChange"] = VirtualSystemCopy.Now(), ["ReplicationMode"] = ModeTestReplica,
						["ReplicationState"] = Disabled, ["ReplicationHealth"] = HealthNotApplicable, ["LastReplicationTime"] = null, ["LastReplicationType"] = TypeNone
					})
						c.Values[kv.Key] = CimValue.Coerce(kv.Value, c.FindProperty(kv.Key).Type, false);
				}
				else if (c.Class.IsA("Msvm_VirtualSystemSettingData"))
					c.Values["ElementName"] = name;
				else if (c.Class.IsA(SettingClass) || c.Class.IsA(RelationshipClass))
					Clear(c);
				else if (c.Class.IsA("Msvm_EthernetPortAllocationSettingData"))
				{
					var sw = repo.InstancesOf(ns, "Msvm_VirtualEthernetSwitch").FirstOrDefault(x => !string.IsNullOrEmpty(c.Get("TestReplicaSwitchName") as string)
						&& CimValue.SameValue(x.Get("ElementName"), c.Get("TestReplicaSwitchName")));
					c.Values["HostResource"] = sw == null ? new string[0] : new[] { sw.FullPath };
				}
				else if (c.Class.IsA("CIM_ResourceAllocationSettingData") && IsDisk(c))
					disks.AddRange(((string[])c.Get("HostResource")).Select(p => Tuple.Create(p.Replace(testId, id), p)));
			}, switchName => null);
			HyperVModel.Associate(repo, ns, "Msvm_ReplicaSystemDependency", "Antecedent", vm, "Dependent", test);
			call.SetOut("ResultingSystem", test.FullPath);
			Jobs.Start(call, $"Creating the test virtual machine {name}", () =>
			{
				foreach (var disk in disks) VirtualSystemCopy.CopyHostFile(repo, disk.Item1, repo, disk.Item2, true);
			});
		}

		/// <summary>
		/// ReverseReplicationRelationship(ComputerSystem, ReplicationSettingData): a failed-over
		/// replica becomes the primary and replicates, with the settings given, to the server it
		/// failed over from, whose VM (turned off) becomes its replica. After a planned failover
		/// both replicate on; else the initial replication is to be started. The recovery points go.
		/// </summary>
		[CimMethod("Msvm_ReplicationService", "ReverseReplicationRelationship")]
		private static void ReverseReplicationRelationship(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var given = Embedded(call, "ReplicationSettingData", SettingClass);
			ushort auth = U16(given, "AuthenticationType");
			if (given == null || string.IsNullOrWhiteSpace(given.Get("RecoveryConnectionPoint") as string) || (auth != 1 && auth != 2))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var relationship = Relationship0(call, out var vm, Replicas, Recovered, Committed);
			if (relationship == null) return;
			string id = vm.Get("Name") as string, name = vm.Get("ElementName") as string, recovery = given.Get("RecoveryConnectionPoint") as string;
			if (Relationship(given, id) != 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var values = Values(given, ns.FindClass(SettingClass), HostValues);
			Jobs.Start(call, $"Reversing replication for virtual machine {name}", () =>
			{
				string at = $"Hyper-V failed to reverse replication for virtual machine '{name}'.";
				var replica = AcceptingServer(repo, ns, given, at, out var replicaNs, out _);
				var former = VirtualSystemCopy.FindVirtualMachine(replica, replicaNs, id)
					?? throw new JobFailedException(Failed, $"{at} The virtual machine was not found on the Replica server '{recovery}'.");
				if (HyperVModel.State(former) != HyperVModel.Off)
					throw new JobFailedException(Failed, $"{at} The virtual machine on the Replica server '{recovery}' must be turned off.");
				var formerRelationship = Ensure(replica, replicaNs, RelationshipClass, id, 0, name);
				ushort state = U16(formerRelationship, "ReplicationState") == SyncedReplicationComplete ? Replicating : ReadyForInitialReplication;
				values["VirtualSystemIdentifier"] = id;
				values["PrimaryConnectionPoint"] = values["PrimaryHostSystem"] = VirtualSystemCopy.Fqdn(repo);
				values["RecoveryHostSystem"] = VirtualSystemCopy.Fqdn(replica);
				RemoveRecoveryPoints(repo, ns, vm);
				foreach (var side in new[] { Tuple.Create(repo, ns, vm, relationship, ModePrimary), Tuple.Create(replica, replicaNs, former, formerRelationship, ModeReplica) })
				{
					side.Item1.Modify(Ensure(side.Item1, side.Item2, SettingClass, id, 0, name), s =>
					{
						Clear(s);
						foreach (var kv in values) s.Values[kv.Key] = CimValue.Copy(kv.Value);
					});
					side.Item1.Set(side.Item3, new Dictionary<string, object> { ["ReplicationMode"] = side.Item5 });
					Counters.Remove(side.Item4);
					Counters.Add(side.Item4, new Statistics());
					SetState(side.Item1, side.Item4, state, HealthOk, side.Item3);
				}
			});
		}

		/// <summary>RemoveReplicationRelationship(ComputerSystem): replication \0 of the VM stops here (the other side keeps its VM).</summary>
		[CimMethod("Msvm_ReplicationService", "RemoveReplicationRelationship")]
		private static void RemoveReplicationRelationship(MethodCall call) => Remove(call, 0);

		/// <summary>RemoveReplicationRelationshipEx(ComputerSystem, ReplicationRelationship): the relationship the embedded instance names.</summary>
		[CimMethod("Msvm_ReplicationService", "RemoveReplicationRelationshipEx")]
		private static void RemoveReplicationRelationshipEx(MethodCall call)
		{
			var vm = VirtualSystemCopy.FindVirtualMachine(call, call["ComputerSystem"] as string);
			var given = Embedded(call, "ReplicationRelationship", RelationshipClass);
			Remove(call, vm == null || (given == null && call["ReplicationRelationship"] != null) ? -1 : Relationship(given, vm.Get("Name") as string));
		}

		private static void Remove(MethodCall call, int n)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var vm = VirtualSystemCopy.FindVirtualMachine(call, call["ComputerSystem"] as string);
			if (vm == null || n < 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			string id = vm.Get("Name") as string;
			var settings = Find(repo, ns, SettingClass, id, n);
			var relationship = Find(repo, ns, RelationshipClass, id, n);
			if (U16(settings, "AuthenticationType") == 0 && U16(relationship, "ReplicationState") == Disabled)
			{
				call.ReturnValue = InvalidState;
				return;
			}
			Jobs.Start(call, $"Removing replication for virtual machine {vm.Get("ElementName")}", () =>
			{
				if (settings != null) repo.Modify(settings, Clear);
				if (relationship != null)
				{
					repo.Modify(relationship, Clear);
					Counters.Remove(relationship);
				}
				if (n == 0)
					repo.Set(vm, new Dictionary<string, object>
					{
						["ReplicationMode"] = ModeNone,
						["ReplicationState"] = Disabled,
						["ReplicationHealth"] = HealthNotApplicable
					});
			});
		}

		/// <summary>
		/// ModifyReplicationSettings(ComputerSystem, ReplicationSettingData): the values given replace
		/// those of the replicating relationship (the servers stay); the replica takes them too.
		/// </summary>
		[CimMethod("Msvm_ReplicationService", "ModifyReplicationSettings")]
		private static void ModifyReplicationSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var vm = VirtualSystemCopy.FindVirtualMachine(call, call["ComputerSystem"] as string);
			var given = Embedded(call, "ReplicationSettingData", SettingClass);
			string id = vm?.Get("Name") as string;
			int n = vm == null ? -1 : Relationship(given, id);
			if (given == null || n < 0 || (given.Get("AuthenticationType") != null && U16(given, "AuthenticationType") != 1 && U16(given, "AuthenticationType") != 2))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var settings = Find(repo, ns, SettingClass, id, n);
			if (U16(settings, "AuthenticationType") == 0)
			{
				call.ReturnValue = InvalidState;
				return;
			}
			var changes = Values(given, settings.Class, HostValues.Concat(new[] { "RecoveryConnectionPoint" }).ToArray());
			Jobs.Start(call, $"Modifying replication settings for virtual machine {vm.Get("ElementName")}", () =>
			{
				repo.Set(settings, changes);
				if (!string.Equals(settings.Get("PrimaryConnectionPoint") as string, VirtualSystemCopy.Fqdn(repo), StringComparison.OrdinalIgnoreCase)) return;
				try
				{
					var replica = HostDirectory.Get(settings.Get("RecoveryConnectionPoint") as string);
					var replicaNs = replica.FindNamespace(ns.Name);
					var replicaSettings = replicaNs == null ? null : Find(replica, replicaNs, SettingClass, id, 0);
					if (replicaSettings != null) replica.Set(replicaSettings, changes);
				}
				catch (COMException)
				{
					// The Replica server does not answer: it takes the settings with the next replication.
				}
			});
		}

		/// <summary>
		/// GetReplicationStatistics(ComputerSystem): one Msvm_ReplicationStatistics (CIM-XML text)
		/// of relationship \0, and a CIM_Error per health issue. 32775 for a VM that does not replicate.
		/// </summary>
		[CimMethod("Msvm_ReplicationService", "GetReplicationStatistics")]
		private static void GetReplicationStatistics(MethodCall call) => Report(call, 0);

		/// <summary>GetReplicationStatisticsEx(ComputerSystem, ReplicationRelationship): those of the relationship the embedded instance names.</summary>
		[CimMethod("Msvm_ReplicationService", "GetReplicationStatisticsEx")]
		private static void GetReplicationStatisticsEx(MethodCall call)
		{
			var vm = VirtualSystemCopy.FindVirtualMachine(call, call["ComputerSystem"] as string);
			var given = Embedded(call, "ReplicationRelationship", RelationshipClass);
			Report(call, vm == null || (given == null && call["ReplicationRelationship"] != null) ? -1 : Relationship(given, vm.Get("Name") as string));
		}

		private static void Report(MethodCall call, int n)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var vm = VirtualSystemCopy.FindVirtualMachine(call, call["ComputerSystem"] as string);
			if (vm == null || n < 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var relationship = Find(repo, ns, RelationshipClass, vm.Get("Name") as string, n);
			ushort state = U16(relationship, "ReplicationState"), health = U16(relationship, "ReplicationHealth");
			if (state == Disabled)
			{
				call.ReturnValue = InvalidState;
				return;
			}
			var counts = Counters.GetValue(relationship, r => new Statistics());
			var statistics = new CimData(ns.FindClass("Msvm_ReplicationStatistics"));
			var values = new Dictionary<string, object>
			{
				["InstanceID"] = relationship.Get("InstanceID"),
				["ElementName"] = vm.Get("ElementName"),
				["StartStatisticTime"] = ManagementDateTimeConverter.ToDmtfDateTime(counts.Start),
				["EndStatisticTime"] = VirtualSystemCopy.Now(),
				["ReplicationHealth"] = health,
				["ReplicationSuccessCount"] = counts.Successes,
				["ReplicationFailureCount"] = 0u,
				["ReplicationMissCount"] = 0u,
				["NetworkFailureCount"] = 0u,
				["ApplicationConsistentSnapshotFailureCount"] = 0u,
				["ReplicationLatency"] = 0u,
				["MaxReplicationLatency"] = 0u,
				["ReplicationSize"] = counts.Size,
				["MaxReplicationSize"] = counts.MaxSize,
				["PendingReplicationSize"] = 0UL,
				// No test failover yet: the FILETIME 0 Windows writes.
				["LastTestFailoverTime"] = "16010101000000.000000+000"
			};
			foreach (var kv in values)
			{
				var decl = statistics.FindProperty(kv.Key);
				statistics.Values[decl.Name] = CimValue.Coerce(kv.Value, decl.Type, decl.IsArray);
			}
			var issues = new List<string>();
			if (health == HealthWarning || health == HealthCritical)
			{
				var error = new CimData(ns.FindClass("CIM_Error"));
				error.Values["ErrorType"] = (ushort)4;
				error.Values["OwningEntity"] = "Microsoft-Windows-Hyper-V-VMMS";
				error.Values["PerceivedSeverity"] = health == HealthWarning ? (ushort)3 : (ushort)6;
				error.Values["Message"] = state == Suspended
					? $"Replication is paused for virtual machine '{vm.Get("ElementName")}'."
					: $"Replication for virtual machine '{vm.Get("ElementName")}' needs resynchronization.";
				error.Values["ErrorSource"] = vm.FullPath;
				error.Values["ErrorSourceFormat"] = (ushort)2;
				issues.Add(CimXml.InstanceText(error, TextFormat.CimDtd20));
			}
			call.SetOut("ReplicationStatistics", new[] { CimXml.InstanceText(statistics, TextFormat.CimDtd20) });
			call.SetOut("ReplicationHealthIssues", issues.ToArray());
			call.ReturnValue = 0;
		}

		/// <summary>
		/// SetFailoverNetworkAdapterSettings(ComputerSystem, NetworkAdapterSettingData[]): the TCP/IP
		/// settings a VM's adapters take on failover, each embedded instance naming one of the VM's
		/// Msvm_FailoverNetworkAdapterSettingData by InstanceID.
		/// </summary>
		[CimMethod("Msvm_ReplicationService", "SetFailoverNetworkAdapterSettings")]
		private static void SetFailoverNetworkAdapterSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var vm = VirtualSystemCopy.FindVirtualMachine(call, call["ComputerSystem"] as string);
			CimData[] items;
			try
			{
				items = call.EmbeddedArgs("NetworkAdapterSettingData");
			}
			catch (ManagementException)
			{
				items = null;
			}
			var changes = new List<KeyValuePair<CimData, Dictionary<string, object>>>();
			string prefix = "Microsoft:" + vm?.Get("Name") + "\\";
			foreach (var item in items ?? new CimData[0])
			{
				var target = item.Class.IsA("Msvm_FailoverNetworkAdapterSettingData") && item.Get("InstanceID") is string iid && iid.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
					? repo.InstancesOf(ns, "Msvm_FailoverNetworkAdapterSettingData").FirstOrDefault(f => CimValue.SameValue(f.Get("InstanceID"), iid))
					: null;
				ushort protocol = U16(item, "ProtocolIFType");
				if (target == null || (protocol != 0 && (protocol < 4096 || protocol > 4098)))
				{
					items = null;
					break;
				}
				changes.Add(new KeyValuePair<CimData, Dictionary<string, object>>(target, Values(item, target.Class)));
			}
			if (vm == null || items == null || items.Length == 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, $"Setting failover network adapter settings of virtual machine {vm.Get("ElementName")}", () =>
			{
				foreach (var change in changes) repo.Set(change.Key, change.Value);
			});
		}

		/// <summary>ModifyServiceSettings(SettingData): the Replica server settings of the host (Msvm_ReplicationServiceSettingData).</summary>
		[CimMethod("Msvm_ReplicationService", "ModifyServiceSettings")]
		private static void ModifyServiceSettings(MethodCall call)
		{
			var repo = call.Repository;
			var current = VirtualSystemCopy.ServiceSettings(repo, call.Namespace, call.Target, ServerSettingClass);
			var given = Embedded(call, "SettingData", ServerSettingClass);
			if (current == null || given == null || U16(given, "AllowedAuthenticationType") > 3
				|| (given.Get("InstanceID") != null && !CimValue.SameValue(given.Get("InstanceID"), current.Get("InstanceID"))))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var changes = Values(given, current.Class);
			Jobs.Start(call, "Modifying Replica server settings", () => repo.Set(current, changes));
		}
	}
}
