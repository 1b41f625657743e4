using log4net;
using System;
using System.Threading.Tasks;

namespace LorreTro.Helpers
{
    /// <summary>
    /// Created (not started yet) and InProgress are the states that are not final; the other
    /// three describe how a task ended. The task list shows these names.
    /// </summary>
    public enum BackgroundTaskStatus
    {
        InProgress,
        Completed,
        Failed,
        Cancelled,
        Created
    }

    public interface IBackgroundTask
    {
        event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        event EventHandler TaskFinished;

        /// <summary>
        /// Lets callers await the finish instead of subscribing to TaskFinished.
        /// </summary>
        Task FinishEventTask { get; }

        string HostFqdn { get; }
        string Description { get; }
        DateTime StartTime { get; }

        BackgroundTaskStatus GeneralStatus { get; }
        string Status { get; }
        /// <summary>
        /// Each step is a pair of two strings.
        /// </summary>
        Tuple<string, string>[] TaskSteps { get; }
        string FormattedDetails { get; }
        string FormattedExceptionDetails { get; }
        string FormattedTaskSteps { get; }
        string FormattedGeneralInfo { get; }

        /// <summary>
        /// Check this before calling CancelTask.
        /// </summary>
        bool CanBeCancelled { get; }

        void StartSynchronousTask(Action action);
        Task ReportProgress(int percentage, string status);
        void CancelTask();
    }
}
