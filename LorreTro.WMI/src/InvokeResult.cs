using System;
using System.Management;

namespace LorreTro.WMI
{
    /// <summary>
    /// The outcome of a WMI method call: its return code, out-parameters and the job it started.
    /// While a started job runs, WmiReturnCode reads the job, so after the job ends it tells
    /// Completed or Failed.
    /// </summary>
    public class InvokeResult : IDisposable
    {
        private WmiReturnCode _wmiReturnCode;

        public WmiReturnCode WmiReturnCode
        {
            get
            {
                if (_wmiReturnCode != WmiReturnCode.Started || string.IsNullOrEmpty(JobMO?.Path?.Path))
                    return _wmiReturnCode;

                JobMO.RetryGet();
                var state = JobMO.TryGetPropertyValue<ushort>("JobState");
                if (Job.IsCompleted(state))
                    return WmiReturnCode.Completed;
                return Job.IsRunning(state) ? WmiReturnCode.Started : WmiReturnCode.Failed;
            }
            set { _wmiReturnCode = value; }
        }

        public PropertyDataCollection OutParameters { get; set; }

        /// <summary>
        /// The job object the call started; an object without a path when it started none.
        /// </summary>
        public ManagementObject JobMO { get; private set; } = new ManagementObject();

        public Job Job { get; set; }

        /// <summary>
        /// The path of the element the started job acted on (CIM_AffectedJobElement, e.g. an
        /// imported system); null when the call started no job or the job names none.
        /// </summary>
        public string AffectedElement
        {
            get
            {
                if (string.IsNullOrEmpty(JobMO?.Path?.Path))
                    return null;

                using (var element = JobMO.RetryGetFirstOrDefaultRelated(null, "CIM_AffectedJobElement"))
                {
                    return element?.Path.Path;
                }
            }
        }

        /// <summary>
        /// Takes the return code, out-parameters and job reference of a call of
        /// <paramref name="methodName"/> on <paramref name="invoker"/>.
        /// </summary>
        public void RefreshResult(ManagementBaseObject returnObject, Job job, ManagementObject invoker, string methodName)
        {
            OutParameters = returnObject?.Properties;
            _wmiReturnCode = returnObject?.GetWmiReturnCode() ?? WmiReturnCode.Failed;

            var jobPath = returnObject != null && returnObject.ContainProperty("Job") ? returnObject["Job"] as string : null;
            JobMO?.Dispose();
            JobMO = string.IsNullOrEmpty(jobPath) ? new ManagementObject() : invoker.Scope.CreateManagementObject(jobPath);

            if (null != job)
                Job = job;
        }

        public override string ToString()
        {
            return WmiReturnCode.ToString();
        }

        public void Dispose()
        {
            JobMO?.Dispose();
            Job?.Dispose();
        }
    }
}
