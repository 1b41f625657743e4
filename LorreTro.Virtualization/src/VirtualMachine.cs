using LorreTro.Helpers;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;
using log4net;
using System;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace LorreTro.Virtualization
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
	public class VirtualMachine : ComputerSystem, IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly ManagementObject _vm;

		public VirtualMachine(ManagementObject vm) : base(vm)
		{
			_vm = vm;
		}

		/// <summary>
		/// Re-reads the WMI object first so the base properties are refreshed from current data.
		/// </summary>
		public void Refresh()
		{
			_vm.RetryGet();
			Refresh(_vm);
		}

		/// <summary>
		/// Starts virtual machine.
		/// </summary>
		/// <returns>Task with result of the operation - whether RequestStateChange was successfull.</returns>
		public Task<bool> StartVmAsync()
		{
			return TryChangeStateVmAsync(EnabledState.Enabled);
		}

		/// <summary>
		/// Stops virtual machine.
		/// </summary>
		/// <returns>Task with result of the operation - whether RequestStateChange was successfull.</returns>
		public Task<bool> StopVmAsync()
		{
			return TryChangeStateVmAsync(EnabledState.Disabled);
		}

		/// <summary>
		/// Saves virtual machine state.
		/// </summary>
		/// <returns>Task with result of the operation - whether RequestStateChange was successfull.</returns>
		public Task<bool> SaveVmAsync()
		{
			return TryChangeStateVmAsync(EnabledState.Suspended);
		}

		/// <summary>
		/// Pauses virtual machine.
		/// </summary>
		/// <returns>Task with result of the operation - whether RequestStateChange was successfull.</returns>
		public Task<bool> PauseVmAsync()
		{
			return TryChangeStateVmAsync(EnabledState.Paused);
		}

		/// <summary>
		/// Resets virtual machine.
		/// </summary>
		/// <returns>Task with result of the operation - whether RequestStateChange was successfull.</returns>
		public Task<bool> ResetVmAsync()
		{
			// StartingUp is the v1 request for a reset; on v2 it is mapped to Reset.
			return TryChangeStateVmAsync(EnabledState.StartingUp);
		}

		/// <summary>
		/// Revert a virtual machine to the snapshot state.
		/// </summary>
		/// <returns>Task with result of the operation - whether Snapshot was successfull.</returns>
		public async Task<bool> RevertVmAsync(Guid snapshotId)
		{
			using (var vsms = new VirtualSystemManagementService(Scope))
			{
				return await vsms.ApplyVirtualSystemSnapshotAsync(Path.Path, snapshotId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Snapshots a virtual machine's current state.
		/// </summary>
		/// <returns>Task with Id of a newly created snapshot.</returns>
		public async Task<Guid> SnapshotVmAsync()
		{
			using (var vsms = new VirtualSystemManagementService(Scope))
			{
				// Unlike the other calls this await has no ConfigureAwait(false), so it resumes on
				// the caller's context.
				return await vsms.CreateVirtualSystemSnapshotAsync(Path.Path);
			}
		}

		/// <summary>
		/// Deletes a virtual machine snapshot's state.
		/// </summary>
		public async Task DeleteSnapshotAsync(Guid snapshotId)
		{
			using (var vsms = new VirtualSystemManagementService(Scope))
			{
				await vsms.RemoveVirtualSystemSnapshotAsync(Path.Path, snapshotId, false).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Recursively deletes a virtual machine snapshot's state.
		/// </summary>
		public async Task DeleteSnapshotTreeAsync(Guid snapshotId)
		{
			using (var vsms = new VirtualSystemManagementService(Scope))
			{
				await vsms.RemoveVirtualSystemSnapshotAsync(Path.Path, snapshotId, true).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Initiates the shutdown of a virtual machine's guest operating system.
		/// </summary>
		/// <param name="reason">Text reason for why the shutdown is occurring. This is viewable by using the guest's event log. The reason should be non-null. But it is fine for it to be empty.</param>
		/// <param name="timeout">Timespan for waiting for shutdown. If default, the host's shutdown timeout is used.</param>
		/// <param name="ct">Cancellation token for the shutdown.</param>
		/// <param name="progress">Reporting progress for the shutdown.</param>
		/// <returns>Task with result of the operation - whether Shutdown was successfull.</returns>
		public async Task<bool> ShutdownVmAsync(string reason, TimeSpan timeout = default(TimeSpan), CancellationToken ct = default(CancellationToken), IProgress<int> progress = null)
		{
			// Cancelled only after a successful wait, to stop the progress and delay task that is
			// still running.
			var cts = new CancellationTokenSource();
			var smallTimeout = TimeSpan.FromMinutes(1);
			// A default timeout means the host's shutdown timeout is used.
			var shutdownTimeout = default(TimeSpan) == timeout ? VirtCommonHelper.GetShutdownTimeout(_vm.Scope) : timeout;

			try
			{
				var resShutdown = await VirtualSystemManagementService.ShutdownVmAsync(_vm, reason ?? string.Empty, ct).ConfigureAwait(false);
				// False means the shutdown request itself was declined, so there is nothing to
				// wait for.
				if (!resShutdown) return false;
			}
			catch (VirtualizationComponentException e)
			{
				throw new InvalidOperationException(
					$@"Can't initiate shutdown for VM Id: '{VmId}' on {Scope.GetServer()}. Error: {e.Message}",
					e);
			}

			var res = await RunActionAndWaitForState(Task.Run(async () =>
			{
				var resWait = true;
				try
				{
					progress?.Report(1);

					// Progress ticks are spread over at most one minute, or over the whole timeout
					// if it is shorter.
					if (shutdownTimeout < smallTimeout) smallTimeout = shutdownTimeout;
					// 89 steps take progress from 1 to 90; e.g. one minute gives ceil(60/89) = 1
					// second per step.
					var progressTimeSpan = TimeSpan.FromSeconds(Math.Ceiling(smallTimeout.TotalSeconds / 89));
					if (progressTimeSpan.TotalSeconds < 1) progressTimeSpan = TimeSpan.FromSeconds(1);
					await Task.Run(async () =>
					{
						for (var step = 0; step <= 89; step++)
						{
							progress?.Report(1 + step);
							await Task.Delay(progressTimeSpan, ct).WithCancellation(cts.Token).ConfigureAwait(false);
						}
						// After the progress steps, keeps waiting until WithTimeout ends the task
						// at shutdownTimeout.
						await Task.Delay(shutdownTimeout, ct).WithCancellation(cts.Token).ConfigureAwait(false);
					}, ct)
						.WithCancellation(cts.Token)
						.WithTimeout(shutdownTimeout).ConfigureAwait(false);
				}
				catch (TimeoutException)
				{
					Log.WarnFormat(
						@"Timeout occured during waiting for shutdown of VM Id: '{0}' on '{1}",
						VmId,
						Scope.GetServer());
					// A timeout means the VM did not reach the power-off state in time, so the
					// result is false.
					resWait = false;
				}
				catch (OperationCanceledException)
				{
					//Swallow only if token is not cancelled
					if (ct.IsCancellationRequested) throw;
				}

				if (resWait) progress?.Report(100);
				return resWait;
			}, ct)
			, state => state.IsPowerOff(), ct);

			if (res) cts.Cancel();
			return res;
		}

		/// <summary>
		/// Runs the task while watching Msvm_ComputerSystem events; returns true as soon as this VM
		/// reaches a state matching checkState, else the task's own result.
		/// </summary>
		public async Task<bool> RunActionAndWaitForState(Task<bool> task, Predicate<VmComputerSystemState> checkState, CancellationToken ct = default(CancellationToken))
		{
			var cts = new CancellationTokenSource();
			var ctsWaitTerminated = new CancellationTokenSource();

			NewEventArrivedEventHandler updatedVmInfoReceived = (sender, eventArgs) =>
			{
				try
				{
					using (var ci = new WmiChangeInfo(eventArgs.NewEvent))
					{
						if (ci.Operation == WmiOperation.Modified || ci.Operation == WmiOperation.Deleted)
						{
							using (var ti = ci.TargetInstance)
							{
								// A deleted instance ends the wait without success; the event is
								// still checked against the state.
								if (ci.Operation == WmiOperation.Deleted) ctsWaitTerminated.Cancel();

								var cs = new ComputerSystem(eventArgs.Scope, ti);
								// Events for every VM arrive here, so only this VmId is
								// considered.
								if (cs.VmId == VmId && checkState(cs.State)) cts.Cancel();
							}
						}
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
			};

			// If the watcher stops, no more state events can come, so the wait ends.
			EventStoppedEventHandler stopHandler = (sender, eventArgs) => ctsWaitTerminated.Cancel();

			const string classForWmiEvents = "Msvm_ComputerSystem";
			using (var managementWatcher =
				new WmiManagementEventWatcher(Scope,
					new WqlEventQuery("__InstanceOperationEvent", new TimeSpan(0, 0, 0, 1),
						$@"TargetInstance ISA '{classForWmiEvents}'")))
			{
				managementWatcher.Stopped += stopHandler;
				managementWatcher.EventArrived += updatedVmInfoReceived;
				// The watcher starts before awaiting so a state change during the task is not
				// missed.
				managementWatcher.Start();
				try{
					await task.WithCancellation(ct).WithCancellation(cts.Token).WithCancellation(ctsWaitTerminated.Token).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
					//Swallow only if token is not cancelled
					if (ct.IsCancellationRequested) throw;
					// True only if the awaited state was seen; a watcher stop or deletion gives
					// false.
					return cts.Token.IsCancellationRequested;
				}
				return task.Result;
			}
		}

		/// <summary>
		/// Tries to change state of VM. If state can't be changed, returns <code>false</code>. Throws when VMMS call fails.
		/// </summary>
		/// <param name="state">Firs attempt to change VM to specified state.</param>
		/// <returns>Returns <code>true</code> is state change was successfull, <code>false</code> if it wasn't (state change request was declined by server).</returns>
		private async Task<bool> TryChangeStateVmAsync(EnabledState state)
		{
			// v2 uses different EnabledState values for reset, save and pause, so the v1 values
			// are mapped here.
			if (IsV2)
			{
				switch (state)
				{
					case EnabledState.StartingUp:
						state = EnabledState.Reset;
						break;
					case EnabledState.Suspended:
						state = EnabledState.EnabledButOffline;
						break;
					case EnabledState.Paused:
						state = EnabledState.Quiesce;
						break;
				}
			}
			return await VirtualSystemManagementService.RequestStateChangeAsync(_vm, state).ConfigureAwait(false);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
		public void Dispose()
		{
			_vm.Dispose();
		}
	}
}
