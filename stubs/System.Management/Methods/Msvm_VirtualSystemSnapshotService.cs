// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// Msvm_VirtualSystemSnapshotService (root\virtualization\v2), applied to the host's model
// (see Host/HyperVModel.cs). A checkpoint is a copy of the virtual machine's settings and
// resources (VirtualSystemType Microsoft:Hyper-V:Snapshot:Realized) tied to the machine by
// Msvm_SnapshotOfVirtualSystem; the tree runs through each settings object's Parent (and
// Msvm_ParentChildSettingData), and Msvm_MostCurrentSnapshotInBranch names the checkpoint the
// machine's current settings follow. Each method works in a job.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace System.Management
{
	internal static class Msvm_VirtualSystemSnapshotService
	{
		private const uint InvalidParameter = 32773, InvalidState = 32775;
		private const ushort FullSnapshot = 2, CheckpointsDisabled = 2, StandardCheckpoints = 5;

		/// <summary>
		/// CreateSnapshot(AffectedSystem, SnapshotSettings, SnapshotType): a full checkpoint of the
		/// machine's current settings. It holds the machine's saved state when the machine runs
		/// and takes standard checkpoints. The job is associated with the new checkpoint.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemSnapshotService", "CreateSnapshot")]
		private static void CreateSnapshot(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var vm = HyperVModel.Find(repo, ns, call["AffectedSystem"]);
			var settings = vm == null || !vm.Class.IsA("Msvm_ComputerSystem") ? null : HyperVModel.SettingsOf(repo, ns, vm);
			if (settings == null || call.Arg<ushort>("SnapshotType", FullSnapshot) != FullSnapshot)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			if (HyperVModel.IsTransitioning(vm) || Convert.ToUInt16(settings.Get("UserSnapshotType") ?? (ushort)0) == CheckpointsDisabled)
			{
				call.ReturnValue = InvalidState;
				return;
			}
			var jobReady = new TaskCompletionSource<CimData>();
			jobReady.SetResult(Jobs.Start(call, "Creating checkpoint of " + vm.Get("ElementName"), () =>
			{
				var snapshot = Create(repo, ns, vm);
				HyperVModel.Associate(repo, ns, "Msvm_AffectedJobElement", "AffectedElement", snapshot, "AffectingElement", jobReady.Task.Result);
			}));
		}

		private static CimData Create(CimRepository repo, CimNamespace ns, CimData vm)
		{
			var current = HyperVModel.SettingsOf(repo, ns, vm);
			var parent = MostCurrent(repo, ns, vm);
			string id = HyperVModel.NewId();
			bool withState = HyperVModel.IsActive(vm) && Convert.ToUInt16(current.Get("UserSnapshotType") ?? (ushort)0) == StandardCheckpoints;
			CimData snapshot;
			lock (repo.Sync) current = current.Clone();
			snapshot = HyperVModel.CopySettings(repo, ns, current, id, HyperVModel.SnapshotRealized, s =>
			{
				s.Values["VirtualSystemIdentifier"] = id;
				s.Values["ElementName"] = vm.Get("ElementName") + " - (" + DateTime.Now.ToString("MM'/'dd'/'yyyy - HH':'mm':'ss", CultureInfo.InvariantCulture) + ")";
				s.Values["Caption"] = "Snapshot Settings";
				s.Values["CreationTime"] = HyperVModel.Now();
				s.Values["Parent"] = parent?.FullPath;
				s.Values["IsSaved"] = withState;
			});
			HyperVModel.Associate(repo, ns, "Msvm_SnapshotOfVirtualSystem", "Antecedent", vm, "Dependent", snapshot);
			if (parent != null) HyperVModel.Associate(repo, ns, "Msvm_ParentChildSettingData", "Antecedent", parent, "Dependent", snapshot);
			Follow(repo, ns, vm, HyperVModel.SettingsOf(repo, ns, vm), snapshot);
			return snapshot;
		}

		private static CimData MostCurrent(CimRepository repo, CimNamespace ns, CimData vm) =>
			repo.Associators(ns, vm, "Msvm_MostCurrentSnapshotInBranch", "Msvm_VirtualSystemSettingData", null, null).FirstOrDefault();

		/// <summary>Makes the machine's current settings follow the checkpoint (or no checkpoint).</summary>
		private static void Follow(CimRepository repo, CimNamespace ns, CimData vm, CimData current, CimData snapshot)
		{
			foreach (var link in repo.References(ns, current, "Msvm_ParentChildSettingData", "Dependent")) repo.Delete(link);
			foreach (var link in repo.References(ns, vm, "Msvm_MostCurrentSnapshotInBranch", "Antecedent")) repo.Delete(link);
			repo.Set(current, new Dictionary<string, object> { ["Parent"] = snapshot?.FullPath });
			if (snapshot == null) return;
			HyperVModel.Associate(repo, ns, "Msvm_ParentChildSettingData", "Antecedent", snapshot, "Dependent", current);
			HyperVModel.Associate(repo, ns, "Msvm_MostCurrentSnapshotInBranch", "Antecedent", vm, "Dependent", snapshot);
		}

		/// <summary>The checkpoint of a reference; null unless it names a realized checkpoint.</summary>
		private static CimData Snapshot(MethodCall call, string parameter)
		{
			var snapshot = HyperVModel.Find(call.Repository, call.Namespace, call[parameter]);
			return snapshot != null && snapshot.Class.IsA("Msvm_VirtualSystemSettingData") && HyperVModel.Type(snapshot) == HyperVModel.SnapshotRealized
				? snapshot : null;
		}

		/// <summary>
		/// ApplySnapshot(Snapshot): the machine (off or saved; 32775 else) takes the checkpoint's
		/// settings and resources and follows it; it is saved when the checkpoint holds a saved
		/// state, else off.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemSnapshotService", "ApplySnapshot")]
		private static void ApplySnapshot(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var snapshot = Snapshot(call, "Snapshot");
			var vm = snapshot == null ? null : HyperVModel.SystemOf(repo, ns, snapshot);
			if (vm == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			if (HyperVModel.IsActive(vm) || HyperVModel.IsTransitioning(vm))
			{
				call.ReturnValue = InvalidState;
				return;
			}
			Jobs.Start(call, "Applying checkpoint " + snapshot.Get("ElementName"), () => Apply(repo, ns, vm, snapshot));
		}

		// Settings that stay the machine's own when a checkpoint is applied.
		private static readonly string[] OwnSettings =
			{ "InstanceID", "VirtualSystemIdentifier", "VirtualSystemType", "ElementName", "Caption", "Description", "Parent", "ConfigurationID", "CreationTime", "IsSaved" };

		private static void Apply(CimRepository repo, CimNamespace ns, CimData vm, CimData snapshot)
		{
			var current = HyperVModel.SettingsOf(repo, ns, vm);
			string id = HyperVModel.SystemId(current);
			var changes = new Dictionary<string, object>();
			lock (repo.Sync)
				foreach (var decl in current.Class.AllProperties.Where(p => !OwnSettings.Contains(p.Name)))
					changes[decl.Name] = CimValue.Copy(snapshot.Get(decl.Name));
			repo.Set(current, changes);

			var resources = HyperVModel.ResourcesOf(repo, ns, current);
			foreach (var r in resources) HyperVModel.RemoveResource(repo, ns, r, resources);
			var copies = HyperVModel.ResourcesOf(repo, ns, snapshot).Select(r => Tuple.Create(r, HyperVModel.FeaturesOf(repo, ns, r))).ToList();
			HyperVModel.AddResources(repo, ns, current, copies, id);
			HyperVModel.AddGuestNetworkConfigurations(repo, ns, current);
			Follow(repo, ns, vm, current, snapshot);

			bool saved = snapshot.Get("IsSaved") as bool? ?? false;
			repo.Set(vm, new Dictionary<string, object>
			{
				["EnabledState"] = saved ? HyperVModel.Saved : HyperVModel.Off,
				["OnTimeInMilliseconds"] = 0UL,
				["TimeOfLastStateChange"] = HyperVModel.Now()
			});
			foreach (var component in repo.Associators(ns, vm, "Msvm_SystemDevice", "Msvm_ShutdownComponent", null, null))
				repo.Set(component, new Dictionary<string, object> { ["EnabledState"] = HyperVModel.Off });
		}

		/// <summary>DestroySnapshot(AffectedSnapshot): the checkpoint goes; what followed it follows its parent.</summary>
		[CimMethod("Msvm_VirtualSystemSnapshotService", "DestroySnapshot")]
		private static void DestroySnapshot(MethodCall call)
		{
			var snapshot = Snapshot(call, "AffectedSnapshot");
			if (snapshot == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Deleting checkpoint " + snapshot.Get("ElementName"), () => Destroy(call.Repository, call.Namespace, snapshot, false));
		}

		/// <summary>DestroySnapshotTree(SnapshotSettingData): the checkpoint and every checkpoint below it go.</summary>
		[CimMethod("Msvm_VirtualSystemSnapshotService", "DestroySnapshotTree")]
		private static void DestroySnapshotTree(MethodCall call)
		{
			var snapshot = Snapshot(call, "SnapshotSettingData");
			if (snapshot == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Deleting checkpoint subtree " + snapshot.Get("ElementName"), () => Destroy(call.Repository, call.Namespace, snapshot, true));
		}

		private static void Destroy(CimRepository repo, CimNamespace ns, CimData snapshot, bool tree)
		{
			var vm = HyperVModel.SystemOf(repo, ns, snapshot);
			var parent = HyperVModel.Find(repo, ns, snapshot.Get("Parent"));
			var all = HyperVModel.SnapshotsOf(repo, ns, vm);
			var doomed = new List<CimData> { snapshot };
			if (tree)
				for (int i = 0; i < doomed.Count; i++)
					doomed.AddRange(all.Where(s => !doomed.Contains(s) && HyperVModel.IsParent(doomed[i], s)));
			var current = HyperVModel.SettingsOf(repo, ns, vm);
			var mostCurrent = MostCurrent(repo, ns, vm);

			// What followed a checkpoint that goes follows its parent now.
			foreach (var child in all.Concat(new[] { current }).Where(s => s != null && !doomed.Contains(s) && doomed.Any(d => HyperVModel.IsParent(d, s))).ToList())
			{
				if (ReferenceEquals(child, current)) continue;
				repo.Set(child, new Dictionary<string, object> { ["Parent"] = parent?.FullPath });
				if (parent != null) HyperVModel.Associate(repo, ns, "Msvm_ParentChildSettingData", "Antecedent", parent, "Dependent", child);
			}
			bool currentFollows = current != null && doomed.Any(d => HyperVModel.IsParent(d, current));
			foreach (var s in doomed) HyperVModel.RemoveSettings(repo, ns, s);
			if (currentFollows || (mostCurrent != null && doomed.Contains(mostCurrent)))
				Follow(repo, ns, vm, current, parent);
		}
	}
}
