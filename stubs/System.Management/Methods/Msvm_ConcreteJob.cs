// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of a
// Hyper-V job, Msvm_ConcreteJob (root\virtualization\v2). GetErrorEx gives the job's errors as
// embedded Msvm_Error instances (CIM-XML text): the problems a method recorded for it
// (SetErrors), else, for a job that failed, one error of its ErrorCode and ErrorDescription.
// RequestStateChange terminates a cancellable job while it runs.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static class Msvm_ConcreteJob
	{
		private const ushort Terminate = 4, Kill = 5, Terminated = 8;
		private const uint NotSupported = 1, InvalidStateTransition = 4097;

		/// <summary>The errors recorded for jobs (by InstanceID): MessageID and Message.</summary>
		private static readonly ConcurrentDictionary<string, List<Tuple<string, string>>> Recorded =
			new ConcurrentDictionary<string, List<Tuple<string, string>>>(StringComparer.OrdinalIgnoreCase);

		public static void SetErrors(CimData job, List<Tuple<string, string>> errors) =>
			Recorded[job.Get("InstanceID") as string] = errors;

		[CimMethod("Msvm_ConcreteJob", "GetErrorEx")]
		private static void GetErrorEx(MethodCall call)
		{
			var job = call.Target;
			List<Tuple<string, string>> errors;
			lock (call.Repository.Sync)
			{
				if (!Recorded.TryGetValue(job.Get("InstanceID") as string, out errors))
				{
					ushort state = Convert.ToUInt16(job.Get("JobState") ?? (ushort)0);
					errors = state == Jobs.Exception || state == Terminated
						? new List<Tuple<string, string>> { Tuple.Create(Convert.ToString(job.Get("ErrorCode") ?? (ushort)0), job.Get("ErrorDescription") as string ?? job.Get("JobStatus") as string) }
						: new List<Tuple<string, string>>();
				}
			}
			var cls = call.Namespace.FindClass("Msvm_Error");
			call.SetOut("Errors", errors.Select(e =>
			{
				var error = new CimData(cls);
				foreach (var kv in new Dictionary<string, object>
				{
					["ErrorType"] = (ushort)0, ["OwningEntity"] = "Microsoft-Windows-Hyper-V-VMMS", ["MessageID"] = e.Item1,
					["Message"] = e.Item2, ["MessageArguments"] = new string[0], ["PerceivedSeverity"] = (ushort)5,
					["ProbableCause"] = (ushort)0, ["ErrorSource"] = job.FullPath, ["ErrorSourceFormat"] = (ushort)2,
					["CIMStatusCode"] = 1u, ["CIMStatusCodeDescription"] = "CIM_ERR_FAILED"
				})
					error.Values[kv.Key] = CimValue.Coerce(kv.Value, cls.FindProperty(kv.Key).Type, cls.FindProperty(kv.Key).IsArray);
				return CimXml.InstanceText(error, TextFormat.CimDtd20);
			}).ToArray());
		}

		[CimMethod("Msvm_ConcreteJob", "RequestStateChange")]
		private static void RequestStateChange(MethodCall call)
		{
			var job = call.Target;
			ushort requested = call.Arg<ushort>("RequestedState");
			if (requested != Terminate && requested != Kill)
			{
				call.ReturnValue = NotSupported;
				return;
			}
			if (Convert.ToUInt16(job.Get("JobState") ?? (ushort)0) != Jobs.Running || !(job.Get("Cancellable") as bool? ?? false))
			{
				call.ReturnValue = InvalidStateTransition;
				return;
			}
			call.Repository.Set(job, new Dictionary<string, object>
			{
				["JobState"] = Terminated,
				["JobStatus"] = "Job was cancelled",
				["ErrorCode"] = (ushort)32768,
				["ErrorDescription"] = "The operation was cancelled.",
				["TimeOfLastStateChange"] = HyperVModel.Now()
			});
		}
	}
}
