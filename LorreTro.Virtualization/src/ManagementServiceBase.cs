/*
 * Wraps a WMI service object and runs its methods as WMI jobs. The constructor keeps the instance,
 * a clone of its scope and a v2-namespace flag. CreateManagementObject and
 * GetManagementObjectByInstanceId build objects in that scope and point them at the service's
 * SystemName. Every InvokeMethodAsync overload funnels into the static overload, which calls the
 * method, fills an InvokeResult, and then awaits the job through WaitJobComplete. Dispose releases
 * the wrapped instance, and Refresh re-reads it to update Started.
 */
using System;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Virtualization.CIMObjects;
using LorreTro.WMI;
using log4net;

namespace LorreTro.Virtualization
{
	/// <summary>
	/// Represents a base class for management services.
	/// </summary>
	public abstract class ManagementServiceBase : CIM_Service, IDisposable
	{
		/// <summary>
		/// One logger per declaring type, shared by all instances.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// One minute, available to derived services.
		/// </summary>
		protected static readonly TimeSpan DefaultTimeout = new TimeSpan(0, 1, 0);
		private static readonly TimeSpan JobTerminateTimeout = new TimeSpan(0, 1, 0);
		private bool _disposed;

		/// <summary>
		/// Gets the management service instance object.
		/// </summary>
		/// <value>
		/// The management service instance.
		/// </value>
		protected ManagementObject ManagementServiceInstance { get; }

		/// <summary>
		/// Gets a copy of the WMI scope of the management service instance.
		/// </summary>
		/// <value>
		/// The WMI scope.
		/// </value>
		public ManagementScope Scope { get; }

		/// <summary>
		/// Computed once in the constructor and not updated by Refresh.
		/// </summary>
		public bool IsV2 { get; }

		protected ManagementServiceBase(ManagementObject managementServiceInstance)
			: base(managementServiceInstance)
		{
			ManagementServiceInstance = managementServiceInstance;
			// The clone lets changes made through Scope leave the wrapped instance's own scope
			// untouched.
			Scope = ManagementServiceInstance.Scope.Clone();
			IsV2 = ManagementServiceInstance.IsVirtualizationV2NamespaceObject();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// A call from the finalizer passes false, so the managed instance is not touched there.
		/// The _disposed flag turns repeated calls into no-ops.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing)
			{
				ManagementServiceInstance?.Dispose();
			}

			_disposed = true;
		}

		~ManagementServiceBase()
		{
			Dispose(false);
		}

		/// <summary>
		/// Reads the service again, Started with it.
		/// </summary>
		public void Refresh()
		{
			// The reload runs before the property read, so Started reflects the current WMI state.
			ManagementServiceInstance.RetryGet();
			Started = ManagementServiceInstance.TryGetPropertyValue<bool>("Started");
		}

		/// <summary>
		/// A null or empty path returns null without contacting WMI. Otherwise the object is built
		/// in the cloned scope, and its path's server is set to SystemName so it addresses the
		/// service's host.
		/// </summary>
		public ManagementObject CreateManagementObject(string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;

			// Create ManagementObject by local wmi connection
			ManagementObject moByPath = WmiHelper.CreateManagementObject(Scope, path, null, null);

			// Specify remote host name
			moByPath.Path.Server = SystemName;

			return moByPath;
		}

		/// <summary>
		/// No null or empty check is made here, and the lookup result is used directly when setting
		/// the server.
		/// </summary>
		public ManagementObject GetManagementObjectByInstanceId(string wmiClassName, string instanceId)
		{
			ManagementObject moByInstanceId = WmiHelper.GetManagementObjectByInstanceId(Scope, wmiClassName, instanceId);

			// Specify remote host name
			moByInstanceId.Path.Server = SystemName;

			return moByInstanceId;
		}

		#region Invoke Methods Asynchronously

		/// <summary>
		/// Loads the job instance at the path held in invokeResult.JobMO and waits until it
		/// completes successfully. Timeout, cancellation and COM errors are logged, then rethrown
		/// as the same type with the original as the inner exception. The job is disposed in every
		/// case, and the same invokeResult is returned.
		/// </summary>
		private static async Task<InvokeResult> WaitJobComplete(ManagementScope scope, InvokeResult invokeResult, CancellationToken ct, IProgress<int> progress)
		{
			ManagementObject jobState = await WmiJob.GetJobInstance(scope, invokeResult.JobMO.Path).ConfigureAwait(false);

			Job job = new Job(jobState, progress);

			try
			{
				await job.WaitForJobIsCompletedSuccessfullyAsync(ct).ConfigureAwait(false);
			}
			catch (TimeoutException te)
			{
				Log.Error("Job WMI operation is terminated due to timeout after trying stop the job", te);
				throw new TimeoutException("Job WMI operation is terminated due to timeout after trying stop the job", te);
			}
			catch (OperationCanceledException oe)
			{
				Log.Warn("Job WMI operation is cancelled by user after trying to stop the job", oe);

				throw new OperationCanceledException("Job WMI operation is cancelled by user after trying to stop the job", oe);
			}
			catch (COMException ce)
			{
				Log.Error("Job WMI operation is failed due to error after trying to stop the job", ce);

				throw new COMException("Job WMI operation is failed due to error after trying to stop the job", ce);
			}
			finally
			{
				job.Dispose();
			}

			return invokeResult;
		}

		/// <summary>
		/// This and the next overloads pass this service's instance to the static overload. Omitted
		/// arguments become a zero TimeSpan, no progress and an uncancelable token.
		/// </summary>
		public Task<InvokeResult> InvokeMethodAsync(string methodName, ManagementBaseObject inParams, IProgress<int> progress)
		{
			return InvokeMethodAsync(ManagementServiceInstance, methodName, inParams, progress: progress);
		}

		public Task<InvokeResult> InvokeMethodAsync(string methodName, ManagementBaseObject inParams, IProgress<int> progress, CancellationToken ct)
		{
			return InvokeMethodAsync(ManagementServiceInstance, methodName, inParams, progress: progress, ct: ct);
		}

		public Task<InvokeResult> InvokeMethodAsync(string methodName, ManagementBaseObject inParams, TimeSpan invokeTimeout = new TimeSpan(), IProgress<int> progress = null,
			CancellationToken ct = new CancellationToken())
		{
			return InvokeMethodAsync(ManagementServiceInstance, methodName, inParams, invokeTimeout, progress, ct);
		}

		/// <summary>
		/// Returns true only when the return code is Success; exceptions from the invocation
		/// propagate to the caller.
		/// </summary>
		public async Task<bool> InvokeMethodAsyncCheckResult(string methodName, ManagementBaseObject inParams, TimeSpan invokeTimeout = new TimeSpan(), IProgress<int> progress = null,
			CancellationToken ct = new CancellationToken())
		{
			InvokeResult result = await InvokeMethodAsync(ManagementServiceInstance, methodName, inParams, invokeTimeout, progress, ct).ConfigureAwait(false);
			return result.WmiReturnCode == WmiReturnCode.Success;
		}

		internal static async Task<InvokeResult> InvokeMethodAsync(ManagementObject managementObject, string methodName, ManagementBaseObject inParams,
			TimeSpan invokeTimeout = new TimeSpan(), IProgress<int> progress = null, CancellationToken ct = new CancellationToken())
		{
			try
			{
				var invokeResult = new InvokeResult();

				// The await sits inside the using block, so moResult is disposed only after the
				// job wait has finished.
				using (var moResult = await managementObject.InvokeMethodAsync(methodName, inParams, ct, invokeTimeout).ConfigureAwait(false))
				{
					invokeResult.RefreshResult(moResult, null, managementObject, methodName);
					return await WaitJobComplete(managementObject.Scope, invokeResult, ct, progress).ConfigureAwait(false);
				}
			}
			catch (OperationCanceledException ex)
			{
				// This also wraps cancellations that WaitJobComplete has already wrapped, adding
				// the method name and server. A TimeoutException passes through unwrapped.
				throw new OperationCanceledException($"Invoke method {methodName} canceled on '{managementObject.GetServer()}'", ex);
			}
			catch (COMException ex)
			{
				throw new COMException($"Invoke method {methodName} failed on '{managementObject.GetServer()}'. Error: {ex.Message}", ex);
			}
		}
		#endregion
	}
}
