using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace LorreTro.WMI
{
    /// <summary>
    /// A WMI job (CIM_ConcreteJob) a method started. A Job without a job object stands for a
    /// method that completed at once.
    /// </summary>
    public class Job : IDisposable
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);

        private const ushort JobStateCompleted = 7;
        private const ushort JobStateCompletedWithWarnings = 32768;
        private const ushort RequestedStateTerminate = 4;

        private readonly IProgress<int> _progress;

        public Job(ManagementObject job, IProgress<int> progress = null)
        {
            RawJob = job;
            _progress = progress;
        }

        public ManagementObject RawJob { get; }

        /// <summary>
        /// Whether the JobState value means the job still runs (New, Starting, Running, Suspended,
        /// Shutting Down, Service).
        /// </summary>
        internal static bool IsRunning(ushort jobState)
        {
            return (jobState >= 2 && jobState <= 6) || jobState == 11;
        }

        internal static bool IsCompleted(ushort jobState)
        {
            return jobState == JobStateCompleted || jobState == JobStateCompletedWithWarnings;
        }

        /// <summary>
        /// Polls the job until it ends, reporting PercentComplete. A cancel asks the host to
        /// terminate the job and throws OperationCanceledException; a job that ends other than
        /// completed throws COMException with its error code and description.
        /// </summary>
        public async Task WaitForJobIsCompletedSuccessfullyAsync(CancellationToken ct = default(CancellationToken))
        {
            if (null == RawJob)
                return;

            ushort state;
            while (true)
            {
                RawJob.RetryGet();
                state = RawJob.TryGetPropertyValue<ushort>("JobState");
                _progress?.Report(RawJob.TryGetPropertyValue<ushort>("PercentComplete"));

                if (!IsRunning(state))
                    break;

                try
                {
                    await Task.Delay(PollInterval, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    Terminate();
                    throw;
                }
            }

            if (!IsCompleted(state))
                throw new COMException($"Job '{RawJob.TryGetPropertyValue<string>("Caption")}' on '{RawJob.GetServer()}' failed. " +
                                       $"Error code: {RawJob.TryGetPropertyValue<ushort>("ErrorCode")}. Error: {RawJob.TryGetPropertyValue<string>("ErrorDescription")}");
        }

        private void Terminate()
        {
            try
            {
                using (var inParams = RawJob.RetryGetMethodParameters("RequestStateChange"))
                {
                    inParams["RequestedState"] = RequestedStateTerminate;
                    using (RawJob.RetryInvokeMethod("RequestStateChange", inParams))
                    {
                    }
                }
            }
            catch (Exception)
            {
                // The job may have ended meanwhile or may not be stoppable; the cancel stands.
            }
        }

        public void Dispose()
        {
            RawJob?.Dispose();
        }
    }

    public static class WmiJob
    {
        /// <summary>
        /// The job object at the path, read from the host; null for no path (a method that
        /// started no job).
        /// </summary>
        public static Task<ManagementObject> GetJobInstance(ManagementScope scope, ManagementPath jobPath)
        {
            if (string.IsNullOrEmpty(jobPath?.Path))
                return Task.FromResult<ManagementObject>(null);

            return Task.Run(() =>
            {
                var job = new ManagementObject(scope, jobPath, null);
                job.RetryGet();
                return job;
            });
        }
    }
}
