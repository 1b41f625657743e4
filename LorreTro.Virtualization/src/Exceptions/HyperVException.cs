using System;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;
using LorreTro.WMI;
using Job = LorreTro.WMI.Job;

namespace LorreTro.Virtualization.Exceptions
{
	/// <summary>
	/// A Hyper-V job or operation that failed; built from a job it carries the job's error
	/// description and the CIM_Error instances the job reports (Msvm_ConcreteJob.GetErrorEx).
	/// </summary>
	[Serializable]
	public class HyperVException : ApplicationException
	{
		public HyperVException(string message) : base(message)
		{
			Errors = new CimError[0];
		}

		public HyperVException(string message, Exception innerException)
			: base(message, innerException)
		{
			Errors = new CimError[0];
		}

		/// <summary>
		/// The message is the job's ErrorDescription, else the messages of its errors.
		/// </summary>
		public HyperVException(Job sourceJob)
			: this(sourceJob, GetErrors(sourceJob.RawJob))
		{
		}

		private HyperVException(Job sourceJob, CimError[] errors)
			: base(GetMessage(sourceJob.RawJob, errors))
		{
			Errors = errors;
		}

		protected HyperVException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			Errors = new CimError[0];
		}

		public CimError[] Errors { get; }

		private static string GetMessage(ManagementObject job, CimError[] errors)
		{
			var description = job?.TryGetPropertyValue<string>("ErrorDescription");
			if (!string.IsNullOrEmpty(description)) return description;
			return string.Join(Environment.NewLine, errors.Select(e => e.Message).Where(m => !string.IsNullOrEmpty(m)));
		}

		/// <summary>
		/// The errors the job reports; none for no job or a job class without GetErrorEx.
		/// </summary>
		private static CimError[] GetErrors(ManagementObject job)
		{
			if (string.IsNullOrEmpty(job?.Path?.Path)) return new CimError[0];
			try
			{
				using (var outParams = job.RetryInvokeMethod("GetErrorEx", (ManagementBaseObject)null))
				{
					return CimError.GetErrors(outParams?["Errors"] as string[]);
				}
			}
			catch (ManagementException)
			{
				return new CimError[0];
			}
		}
	}
}
