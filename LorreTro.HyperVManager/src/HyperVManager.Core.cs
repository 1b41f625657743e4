using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using LorreTro.Helpers;
using LorreTro.Helpers.Notifications;
using LorreTro.Manager.Interfaces;
using static LorreTro.Manager.Tools.ProductInfo;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// The manager's plumbing: what it is made with, its start and stop, and the background task
    /// list every long operation enters through ProcessTask. Each area file may take part in
    /// Initialize, Refresh and Close by implementing its hook below.
    /// </summary>
    public partial class HyperVManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HyperVManager));

        private readonly object _syncTaskList = new object();
        /// <summary>
        /// Optimizer moves in progress, by host group name (StartMove, IsMoving, CheckMove).
        /// </summary>
        private readonly Dictionary<string, Task<Guid>> _groupMigration = new Dictionary<string, Task<Guid>>();
        private INotifier _notifier = new NullNotifier();
        /// <summary>
        /// The failover cluster API; made by the cluster area's InitializeCluster.
        /// </summary>
        private IClusterManager _clusterManager;
        private bool _loadVmTemplates = true;

        public HyperVManager(IDCInfo info, LicenseStatusHelper licenseHelper)
        {
            Info = info;
            LicenseHelper = licenseHelper;
        }

        public IDCInfo Info { get; }

        public LicenseStatusHelper LicenseHelper { get; }

        /// <summary>
        /// False skips the VM templates at Initialize (the guest console sets it).
        /// </summary>
        public bool LoadVmTemplates
        {
            set { _loadVmTemplates = value; }
        }

        public INotifier Notifier
        {
            set { _notifier = value ?? new NullNotifier(); }
        }

        // Hooks of the area files (a hook no file implements is left out by the compiler).
        partial void InitializeCluster();
        partial void InitializeTemplates();
        partial void InitializeMonitoring();
        partial void RefreshVms();
        partial void CloseVms();
        partial void CloseMonitoring();

        public void Initialize()
        {
            InitializeCluster();
            if (_loadVmTemplates)
                InitializeTemplates();
            InitializeMonitoring();
        }

        public void Refresh()
        {
            _clusterManager?.Refresh();
            RefreshVms();
        }

        public void Close()
        {
            CloseVms();
            CloseMonitoring();
            _clusterManager?.Close();
        }

        public void Dispose()
        {
            Close();
            _clusterManager?.Dispose();
            _clusterManager = null;
        }

        #region Background task list

        public event EventHandler<TaskAddedToListEventArgs> TaskAddedToList;

        public ObservableCollection<BackgroundTask> TaskList { get; } = new ObservableCollection<BackgroundTask>();

        /// <summary>
        /// Called by a BackgroundTask when it starts.
        /// </summary>
        public void AddToTaskList(BackgroundTask task)
        {
            lock (_syncTaskList)
                TaskList.Add(task);
            TaskAddedToList?.Invoke(this, new TaskAddedToListEventArgs(task));
        }

        /// <summary>
        /// Cancels every running task that can be cancelled and waits until they have ended.
        /// </summary>
        public Task CancelAllTasks()
        {
            BackgroundTask[] running;
            lock (_syncTaskList)
                running = TaskList.Where(p => p.GeneralStatus == BackgroundTaskStatus.InProgress && p.CanBeCancelled).ToArray();

            foreach (var task in running)
                task.CancelTask();

            return Task.WhenAll(running.Select(p => p.FinishEventTask));
        }

        /// <summary>
        /// Runs an operation as a task of the task list: the VM and the details given are shown
        /// with it, and its outcome (completed, cancelled or failed) is kept there. A task made
        /// with a CancellationTokenSource can be cancelled from the list.
        /// </summary>
        private async Task<T> ProcessTask<T>(Func<Task<T>> action, Guid vmId, string vmName, string hostFqdn,
            string description, CancellationTokenSource cts = null, List<TaskDetail> details = null)
        {
            var backgroundTask = new BackgroundTask(this, hostFqdn, description, null, cts);
            if (vmName != null)
                backgroundTask.TaskDetails.Add(new TaskDetail("VM Name", vmName));
            if (vmId != Guid.Empty)
                backgroundTask.TaskDetails.Add(new TaskDetail("VM Id", vmId.ToString()));
            if (details != null)
                backgroundTask.TaskDetails.AddRange(details);

            Task<T> operation;
            try
            {
                operation = action();
            }
            catch (Exception ex)
            {
                // An operation that fails before its first await still ends in the list.
                operation = Task.FromException<T>(ex);
            }

            await backgroundTask.StartTask(operation).ConfigureAwait(false);
            return await operation.ConfigureAwait(false);
        }

        private Task ProcessTask(Func<Task> action, Guid vmId, string vmName, string hostFqdn,
            string description, CancellationTokenSource cts = null, List<TaskDetail> details = null)
        {
            return ProcessTask(async () =>
            {
                await action().ConfigureAwait(false);
                return true;
            }, vmId, vmName, hostFqdn, description, cts, details);
        }

        #endregion
    }
}
