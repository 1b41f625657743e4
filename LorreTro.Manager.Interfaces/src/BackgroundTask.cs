using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// A long operation shown in the task list: where it runs, what it does, its progress and
    /// steps, and how it ended. It enters the task list when started (StartTask or
    /// StartSynchronousTask); ProgressChanged and TaskFinished are raised on the scheduler given
    /// (the UI's, for a form that shows the task), else on the reporting thread. It can be
    /// cancelled when it was made with a CancellationTokenSource.
    /// </summary>
    public class BackgroundTask : IBackgroundTask
    {
        private const string StepInProgress = "In progress";
        private const string StepCompleted = "Completed";

        private readonly ITaskList _taskList;
        private readonly TaskScheduler _scheduler;
        private readonly CancellationTokenSource _cts;
        private readonly TaskCompletionSource<bool> _finished = new TaskCompletionSource<bool>();
        private readonly object _syncSteps = new object();
        private readonly List<Tuple<string, string>> _steps = new List<Tuple<string, string>>();
        private Exception _exception;

        public BackgroundTask(ITaskList taskList, string hostFqdn, string description,
            TaskScheduler scheduler = null, CancellationTokenSource cts = null)
        {
            _taskList = taskList;
            _scheduler = scheduler;
            _cts = cts;
            HostFqdn = hostFqdn;
            Description = description;
            StartTime = DateTime.Now;
            GeneralStatus = BackgroundTaskStatus.Created;
            Status = string.Empty;
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler TaskFinished;

        public Task FinishEventTask => _finished.Task;

        public string HostFqdn { get; }
        public string Description { get; }
        public DateTime StartTime { get; private set; }
        public DateTime FinishTime { get; private set; }

        public BackgroundTaskStatus GeneralStatus { get; private set; }
        public string Status { get; private set; }
        public int Percentage { get; private set; }

        /// <summary>
        /// Options of the task shown beside it (template name, VM, ...).
        /// </summary>
        public List<TaskDetail> TaskDetails { get; } = new List<TaskDetail>();

        public IEnumerable<KeyValuePair<string, string>> Details =>
            TaskDetails.Select(d => new KeyValuePair<string, string>(d.Option, d.Description)).ToList();

        /// <summary>
        /// One entry per status reported: the status text and the state of that step.
        /// </summary>
        public Tuple<string, string>[] TaskSteps
        {
            get
            {
                lock (_syncSteps)
                    return _steps.ToArray();
            }
        }

        public bool CanBeCancelled => _cts != null;

        public string FormattedGeneralInfo =>
            $"Host: {HostFqdn}{Environment.NewLine}Task: {Description}{Environment.NewLine}" +
            $"Started: {StartTime}{Environment.NewLine}Status: {GeneralStatus}{Environment.NewLine}";

        public string FormattedDetails =>
            string.Concat(TaskDetails.Select(d => d + Environment.NewLine));

        public string FormattedTaskSteps =>
            string.Concat(TaskSteps.Select(s => $"{s.Item1}: {s.Item2}{Environment.NewLine}"));

        public string FormattedExceptionDetails =>
            _exception == null ? string.Empty : ErrorHelper.GetDetailedErrorMessage(_exception);

        /// <summary>
        /// Enters the task list and waits for the operation; the outcome (completed, cancelled or
        /// failed) is kept and the operation's exception rethrown.
        /// </summary>
        public async Task StartTask(Task task)
        {
            Begin();
            try
            {
                await task.ConfigureAwait(false);
                Finish(BackgroundTaskStatus.Completed, null);
            }
            catch (OperationCanceledException ex)
            {
                Finish(BackgroundTaskStatus.Cancelled, ex);
                throw;
            }
            catch (Exception ex)
            {
                Finish(BackgroundTaskStatus.Failed, ex);
                throw;
            }
        }

        public void StartSynchronousTask(Action action)
        {
            StartTask(Task.Run(action)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Records the progress; a new status text starts a new step.
        /// </summary>
        public Task ReportProgress(int percentage, string status)
        {
            Percentage = percentage;
            lock (_syncSteps)
            {
                if (!string.IsNullOrEmpty(status) && status != Status)
                {
                    CompleteLastStep(StepCompleted);
                    _steps.Add(Tuple.Create(status, StepInProgress));
                }
            }

            Status = status;
            return Raise(() => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percentage, status)));
        }

        public void CancelTask()
        {
            _cts?.Cancel();
        }

        private void Begin()
        {
            StartTime = DateTime.Now;
            GeneralStatus = BackgroundTaskStatus.InProgress;
            _taskList?.AddToTaskList(this);
        }

        private void Finish(BackgroundTaskStatus status, Exception exception)
        {
            _exception = exception;
            FinishTime = DateTime.Now;
            if (status == BackgroundTaskStatus.Completed)
                Percentage = 100;
            lock (_syncSteps)
                CompleteLastStep(status.ToString());
            GeneralStatus = status;

            Raise(() => TaskFinished?.Invoke(this, EventArgs.Empty)).Forget();
            _finished.TrySetResult(true);
        }

        private void CompleteLastStep(string state)
        {
            var last = _steps.Count - 1;
            if (last >= 0 && _steps[last].Item2 == StepInProgress)
                _steps[last] = Tuple.Create(_steps[last].Item1, state);
        }

        private Task Raise(Action raise)
        {
            if (_scheduler == null)
            {
                raise();
                return Task.CompletedTask;
            }

            return Task.Factory.StartNew(raise, CancellationToken.None, TaskCreationOptions.None, _scheduler);
        }
    }
}
