// Stands in for the Windows WMI service with a Hyper-V host behind it: the Hyper-V Replica
// methods of Msvm_ComputerSystem (root\virtualization\v2), applied to the host's model. The
// requested state is the replication state the relationship (and, for relationship \0, the VM)
// goes to: resume (Replicating), prepare a planned failover (SyncedReplicationComplete, the VM
// off), pause (Suspended), cancel a resynchronization (WaitingForResynchronization).
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static class Msvm_ComputerSystemReplication
	{
		private const uint NotSupported = 32770, InvalidParameter = 32773, InvalidState = 32775;

		// The states a request may come from, by the state it asks for.
		private static readonly Dictionary<ushort, ushort[]> From = new Dictionary<ushort, ushort[]>
		{
			[Msvm_ReplicationService.WaitingForInitialReplication] = new[] { Msvm_ReplicationService.ReadyForInitialReplication },
			[Msvm_ReplicationService.Replicating] = new[]
			{
				Msvm_ReplicationService.Suspended, Msvm_ReplicationService.SyncedReplicationComplete,
				Msvm_ReplicationService.WaitingForResynchronization, Msvm_ReplicationService.ResynchronizationSuspended
			},
			[Msvm_ReplicationService.SyncedReplicationComplete] = new[] { Msvm_ReplicationService.Replicating },
			[Msvm_ReplicationService.Suspended] = new[]
			{
				Msvm_ReplicationService.Replicating, Msvm_ReplicationService.WaitingForInitialReplication,
				Msvm_ReplicationService.Resynchronizing, Msvm_ReplicationService.WaitingForResynchronization
			},
			[Msvm_ReplicationService.WaitingForResynchronization] = new[] { Msvm_ReplicationService.Resynchronizing, Msvm_ReplicationService.ResynchronizationSuspended }
		};

		/// <summary>RequestReplicationStateChange(RequestedState, TimeoutPeriod): relationship \0 of the VM.</summary>
		[CimMethod("Msvm_ComputerSystem", "RequestReplicationStateChange")]
		private static void RequestReplicationStateChange(MethodCall call) => Change(call, 0);

		/// <summary>RequestReplicationStateChangeEx(ReplicationRelationship, RequestedState, TimeoutPeriod): the relationship named (\0 when none).</summary>
		[CimMethod("Msvm_ComputerSystem", "RequestReplicationStateChangeEx")]
		private static void RequestReplicationStateChangeEx(MethodCall call)
		{
			var given = Msvm_ReplicationService.Embedded(call, "ReplicationRelationship", Msvm_ReplicationService.RelationshipClass);
			Change(call, given == null && call["ReplicationRelationship"] != null ? -1 : Msvm_ReplicationService.Relationship(given, call.Target.Get("Name") as string));
		}

		private static void Change(MethodCall call, int n)
		{
			var repo = call.Repository;
			var vm = call.Target;
			if (VirtualSystemCopy.IsHost(repo, vm))
			{
				call.ReturnValue = NotSupported;
				return;
			}
			ushort requested = call.Arg<ushort>("RequestedState");
			if (n < 0 || !From.ContainsKey(requested))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			string id = vm.Get("Name") as string;
			var relationship = Msvm_ReplicationService.Find(repo, call.Namespace, Msvm_ReplicationService.RelationshipClass, id, n);
			ushort current = Msvm_ReplicationService.U16(relationship, "ReplicationState");
			// A planned failover is prepared on the primary, shut down.
			bool fits = current != Msvm_ReplicationService.Disabled && From[requested].Contains(current)
				&& (requested != Msvm_ReplicationService.SyncedReplicationComplete
					|| (Msvm_ReplicationService.U16(vm, "ReplicationMode") == Msvm_ReplicationService.ModePrimary && Msvm_ReplicationService.U16(vm, "EnabledState") == 3));
			if (!fits)
			{
				call.ReturnValue = InvalidState;
				return;
			}
			ushort health = requested == Msvm_ReplicationService.Suspended ? Msvm_ReplicationService.HealthWarning
				: requested == Msvm_ReplicationService.WaitingForResynchronization ? Msvm_ReplicationService.HealthCritical
				: Msvm_ReplicationService.HealthOk;
			Jobs.Start(call, $"Changing the replication state of virtual machine {vm.Get("ElementName")}", () =>
			{
				if (requested == Msvm_ReplicationService.SyncedReplicationComplete)
				{
					var last = new Dictionary<string, object>
					{
						["LastReplicationType"] = Msvm_ReplicationService.TypePlanned,
						["LastReplicationTime"] = VirtualSystemCopy.Now()
					};
					repo.Set(relationship, last);
					if (n == 0) repo.Set(vm, last);
				}
				Msvm_ReplicationService.SetState(repo, relationship, requested, health, n == 0 ? vm : null);
			});
		}
	}
}
