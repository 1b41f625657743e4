/*
 * Handlers for Hyper-V VM actions: moving VMs, moving a VM's disks between cluster shared volumes,
 * and adding, removing or updating a VM in its cluster. Each action resolves the sender into VM
 * infos, goes on only when exactly one VM results, checks a licence feature gate, and throws
 * NotSupportedException unless ClusterIsWindows2012 accepts the VM's cluster. The work is then
 * awaited on HyperVManager. Failures of that call are logged and reported in a message box.
 */
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using log4net;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LorreTro.HyperVManager.Plugin
{
	public partial class DevxHyperVManagerPlugin : EmptyPlugin
	{
		/// <summary>
		/// Event-handler wrapper whose signature fits EventArgs handlers; the work is in
		/// MoveVmsAsync.
		/// </summary>
		async void MoveVms(object sender, EventArgs e)
		{
			await MoveVmsAsync(sender).ConfigureAwait(false);
		}

		async void MigrateStorage(object sender, EventArgs e)
		{
			await MoveStorageAsync(sender).ConfigureAwait(false);
		}

		/// <summary>
		/// Unlike the other actions, the licence gate here runs before the sender is resolved. The
		/// method finds the volume holding the VM's disks, offers every other volume in a dialog,
		/// and migrates from the current volume to the chosen one.
		/// </summary>
		async Task MoveStorageAsync(object sender)
		{
			if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.VmStorageMigration))
				return;

			IReadOnlyList<VMInfo> info = GetVmInfosFromSender(sender);
			if ((info == null) || (info.Count != 1))
				return;

			VMInfo vm = info.Single(); 
			string firstClusterStorage = null;

			if (!HyperVManager.ClusterIsWindows2012(vm.Host.Cluster.Id))
				throw new NotSupportedException();

			IReadOnlyList<CsvInfo> clusterVolumes;
			using (new WaitCursor())
			{
				clusterVolumes = HyperVManager.GetCsvInfo(vm.Host.Cluster);

				// Both disk paths and volume names are lower-cased, so the prefix test below
				// ignores case.
				var vmVhdDisks = HyperVManager.GetVirtualDiskPaths(vm.Host, vm.VmId).Select(vhdDisk => vhdDisk.ToLower());

				var csvVolumeNames = clusterVolumes.Select(v => v.FriendlyName).ToList();
				foreach (var disk in vmVhdDisks)
				{
					// The break only ends this inner loop, so the check below ends the outer one.
					// The first disk in path order that matches any volume decides the current
					// storage, even when the disks span several volumes.
					foreach (var csvVolumeName in csvVolumeNames.Where(csvVolumeName => disk.StartsWith(csvVolumeName.ToLower())))
					{
						firstClusterStorage = csvVolumeName;
						break;
					}
					if (!string.IsNullOrEmpty(firstClusterStorage))
						break;
				}
			}

			if (null == firstClusterStorage)
			{
				ShowMessageBox("Nothing to migrate, current VM does not have disk(s) on clustered storage", "Information", MessageBoxButtons.OK,
					MessageBoxIcon.Information);
				return; 
			}

			// Looks the volume up again by friendly name; with duplicate names the first entry
			// wins.
			var currentStorage = clusterVolumes.FirstOrDefault(v => v.FriendlyName == firstClusterStorage);
			if (null == currentStorage)
				throw new NoNullAllowedException("Current storage should be not empty");

			// Except removes the current volume and also collapses any duplicate entries among the
			// rest.
			var availableStorages = clusterVolumes.Except(new[] { currentStorage}).ToList();
			if (!availableStorages.Any())
			{
				ShowMessageBox(string.Format("There is not available storage(s) for migration of storage: '{0}'", currentStorage), "Information",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			var selectStorage = new SelectStorage(availableStorages);
			// Any dialog result other than OK cancels without a message.
			if (selectStorage.ShowDialog() == DialogResult.OK)
			{
				try
				{ 
					// Only errors from the migration itself reach the catch below; the
					// NotSupportedException above propagates.
					await HyperVManager.MigrateStorageAsync(vm, currentStorage.FriendlyName, selectStorage.SelectedStorage.FriendlyName).ConfigureAwait(false);
				}
				catch (Exception exception)
				{
					Log.Error(exception);
					ShowMessageBox("Storage migration failed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			 
		}

		/// <summary>
		/// Here the VM is resolved before the licence gate, so an invalid selection returns without
		/// a licence prompt.
		/// </summary>
		async Task AddVmToCluster(object sender)
		{
			IReadOnlyList<VMInfo> info = GetVmInfosFromSender(sender);
			if ((info == null) || (info.Count != 1))
				return;
			VMInfo vm = info.Single();
			if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Clustering))
				return;
			if (!HyperVManager.ClusterIsWindows2012(vm.Host.Cluster.Id))
				throw new NotSupportedException();

			try
			{
				// The wait cursor spans the whole awaited call, because the using block encloses
				// the await.
				using (new WaitCursor())
					await HyperVManager.AddVmToClusterAsync(vm.VmId, vm.Host).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				Log.Error(exception);
				ProductInfo.MsgBoxErrorDetailsInLog("Add VM to cluster failed.");
			}
		}

		async Task RemoveVmFromCluster(object sender)
		{
			IReadOnlyList<VMInfo> info = GetVmInfosFromSender(sender);
			if ((info == null) || (info.Count != 1))
				return;
			VMInfo vm = info.Single();
			if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.RemoveVmFromCluster))
				return;
			if (!HyperVManager.ClusterIsWindows2012(vm.Host.Cluster.Id))
				throw new NotSupportedException();

			try
			{
				using (new WaitCursor())
					await HyperVManager.RemoveVmFromClusterAsync(vm).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				Log.Error(exception);
				ProductInfo.MsgBoxErrorDetailsInLog("Remove VM from cluster failed.");
			}
		}

		/// <summary>
		/// Same pattern as adding or removing, but async void, so callers cannot await it or
		/// observe its exceptions.
		/// </summary>
		async void UpdateVmFromCluster(object sender)
		{
			IReadOnlyList<VMInfo> info = GetVmInfosFromSender(sender);
			if ((info == null) || (info.Count != 1))
				return;

			VMInfo vm = info.Single();
			if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.LiveClusterMerge))
				return;
			if (!HyperVManager.ClusterIsWindows2012(vm.Host.Cluster.Id))
				throw new NotSupportedException();
			
			try
			{
				using (new WaitCursor())
					await HyperVManager.UpdateVmFromClusterAsync(vm).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				Log.Error(exception);
				ProductInfo.MsgBoxErrorDetailsInLog("Update VM from cluster failed.");
			}
		}

		/// <summary>
		/// Runs the same MoveVmsAsync path as the MoveVms handler.
		/// </summary>
		async void StopMove(object sender)
		{
			await MoveVmsAsync(sender).ConfigureAwait(false);
		}
	}
}
