// Stands in for the Windows WMI service with a Hyper-V host behind it: the job model of the
// Hyper-V provider. A method that works in the background returns 4096 and a reference to a
// Msvm_ConcreteJob; the job is Running (4) while the work is done on the thread pool, then
// Completed (7, PercentComplete 100), or Exception (10) with ErrorCode and ErrorDescription.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace System.Management
{
	internal sealed class JobFailedException : Exception
	{
		public JobFailedException(ushort errorCode, string description) : base(description)
		{
			ErrorCode = errorCode;
		}

		public ushort ErrorCode { get; }
	}

	internal static class Jobs
	{
		public const uint Started = 4096;
		public const ushort Running = 4, Completed = 7, Exception = 10;

		/// <summary>How long a job stays Running before its work is applied.</summary>
		public static TimeSpan RunTime = TimeSpan.FromMilliseconds(100);

		/// <summary>
		/// Creates the job (class Msvm_ConcreteJob unless given), sets the call's Job out-parameter
		/// and ReturnValue 4096, and does <paramref name="work"/> in the background. The work
		/// throws JobFailedException to fail the job.
		/// </summary>
		public static CimData Start(MethodCall call, string description, Action work, string jobClass = "Msvm_ConcreteJob", ushort jobType = 0)
		{
			string now = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);
			var job = call.Repository.Create(call.Namespace, jobClass, new Dictionary<string, object>
			{
				["InstanceID"] = Guid.NewGuid().ToString().ToUpperInvariant(),
				["Caption"] = description,
				["Description"] = description,
				["ElementName"] = description,
				["JobState"] = Running,
				["JobStatus"] = "Job is running",
				["PercentComplete"] = (ushort)0,
				["ErrorCode"] = (ushort)0,
				["JobType"] = jobType,
				["TimeSubmitted"] = now,
				["StartTime"] = now,
				["Cancellable"] = false,
				["DeleteOnCompletion"] = false
			});
			if (call.Target != null && call.Namespace.FindClass("Msvm_AffectedJobElement") != null)
				call.Repository.Create(call.Namespace, "Msvm_AffectedJobElement", new Dictionary<string, object>
				{
					["AffectedElement"] = call.Target.FullPath,
					["AffectingElement"] = job.FullPath
				});
			call.SetOut("Job", job.FullPath);
			call.ReturnValue = Started;

			var repo = call.Repository;
			Task.Run(() =>
			{
				Thread.Sleep(RunTime);
				// A job terminated meanwhile (Msvm_ConcreteJob.RequestStateChange) does no work.
				lock (repo.Sync)
					if (Convert.ToUInt16(job.Get("JobState")) != Running) return;
				ushort state = Completed, code = 0;
				string status = "Job completed successfully", error = null;
				try
				{
					work();
				}
				catch (System.Exception e)
				{
					state = Exception;
					code = e is JobFailedException jf ? jf.ErrorCode : (ushort)32768;
					status = "Job failed";
					error = e.Message;
				}
				repo.Set(job, new Dictionary<string, object>
				{
					["JobState"] = state,
					["JobStatus"] = status,
					["PercentComplete"] = state == Completed ? (ushort)100 : (ushort)0,
					["ErrorCode"] = code,
					["ErrorDescription"] = error,
					["ElapsedTime"] = ManagementDateTimeConverter.ToDmtfTimeInterval(RunTime)
				});
			});
			return job;
		}
	}
}
