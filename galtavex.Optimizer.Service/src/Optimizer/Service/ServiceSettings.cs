using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization.Performance;
using LorreTro.WMI;
using log4net;

namespace LorreTro.Optimizer.Service
{
    /// <summary>
    /// Class for working with a Host (such as reloading, stoping and so on).
    /// </summary>
    internal class ServiceSettings
    {
        #region Private Static fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(2);

        #endregion

        #region Instance fields

        public readonly HostSettings HostSettings;

        public Dictionary<CounterType, DateTime> LastHostAlarmTime = new Dictionary<CounterType, DateTime>();
        public Dictionary<Guid, Dictionary<CounterType, DateTime>> LastVmAlarmTime = new Dictionary<Guid, Dictionary<CounterType, DateTime>>();

        #endregion

        #region Constructor

        internal ServiceSettings(HostSettings hostSettings, ConcurrentQueue<MonitorData> queue, AutoResetEvent addedToQueue)
        {
            HostSettings = hostSettings;
            _are = new AutoResetEvent(false);
            _monitoringHistory = new List<MonitorData>();
            _queue = queue;
            _addedToQueue = addedToQueue;
        }

        #endregion

        #region Instance methods

        /// <summary>
        /// Determines whether it's a time to start processing.
        /// </summary>
        internal bool IsReadyForProcessing(int historyCount)
        {
            return _monitoringHistory.Count >= historyCount;
        }

        internal AverageContainer[] GetAverages(int count, params CounterType[] exclude)
        {
            var ds = HostSettings.CustomSettings.FirstOrDefault(p => p.Type == SettingsType.OptimizerHost) as DynamicOptimizationSettings;
            if (ds != null)
            {
                var averagesArray = new float[5];
                for (int i = 0; i < averagesArray.Length; i++)
                    averagesArray[i] = 0;
                
                foreach (var data in _monitoringHistory.Skip(_monitoringHistory.Count - count))
                    for (int i = 0; i < data.PerformanceData.Length; i++)
                    {
                        if (exclude.Contains((CounterType)i))
                            continue;
                        averagesArray[i] += data.PerformanceData[i];
                    }
                var averages = new AverageContainer[5 - exclude.Length];
                int res = 0;
                for (int i = 0; i < averagesArray.Length; i++)
                {
                    var ct = (CounterType)i;
                    if (exclude.Contains(ct))
                        continue;
                    averages[res++] = new AverageContainer(averagesArray[i]/count, ds.MaxLoad[ct], ct);
                }
                return averages;
            }
            return null;
        }

        internal float[] GetSimpleAverages(int count)
        {
            var averagesArray = new float[5];
            for (int i = 0; i < averagesArray.Length; i++)
                averagesArray[i] = 0;
            foreach (var data in _monitoringHistory.Skip(_monitoringHistory.Count - count))
                for (int i = 0; i < data.PerformanceData.Length; i++)
                {
                    averagesArray[i] += data.PerformanceData[i];
                }
            for (int i = 0; i < averagesArray.Length; i++)
                averagesArray[i] /= count;
            return averagesArray;
        }

        internal Dictionary<Guid, VmMonitorData> GetVmPerfDataAverages(int historyCount)
        {
            return _monitoringHistory.Skip(_monitoringHistory.Count - historyCount)
                .Where(p => p.VmData != null)
                .SelectMany(p => p.VmData)
                .GroupBy(p => p.VmId)
                .Where(p => p.Count() == historyCount)
                .Select(p =>
                {
                    var result = new VmMonitorData(p.Key, new double[5]);
                    for (var i = 0; i < result.Performance.Length; i++)
                        result.Performance[i] = p.Average(o => o.Performance[i]);
                    return result;
                })
                .ToDictionary(p => p.VmId, p => p);
        }

        internal void UpdateSettings(HostSettings newSettings)
        {
            HostSettings.UpdateSettings(newSettings);
        }

        #endregion

        #region Instance properties

        internal Guid HostUuid
        {
            get { return HostSettings.HostUuid; }
        }

        #endregion

        #region History

        internal void AddToHistory(MonitorData data)
        {
            _monitoringHistory.Add(data);
        }

        #endregion

        #region MonitoringThread

        private readonly AutoResetEvent _are;

        private Thread _monitoringThread;
        private readonly List<MonitorData> _monitoringHistory;
        private readonly ConcurrentQueue<MonitorData> _queue;
        private CancellationTokenSource _cts;
        private readonly AutoResetEvent _addedToQueue;
        private Host _host;

        /// <summary>
        /// Check for monitoringThread or application cancellation.
        /// </summary>
        private bool CheckEvent()
        {
            var token = _cts.Token;
            WaitHandle.WaitAny(new[] { token.WaitHandle, _are });
            return token.IsCancellationRequested;
        }

        private HostInfoContainer ReloadHost(IDCInfo info, bool skipWaiting = false)
        {
            _host = null;
            while (true)
            {
                if (!skipWaiting)
                {
                    if (CheckEvent())
                        return null;
                    EnqueueEmpty();
                }
                skipWaiting = false;

                try
                {
                    var foundHost = info.GetHosts().SingleOrDefault(p => p.Uuid == HostUuid);
                    if (foundHost == null)
                    {
                        continue;
                    }
                    if (!foundHost.IsUp())
                    {
                        continue;
                    }

                    var scope = foundHost.GetScope(WmiConnectionType.HyperVScope, TimeSpan.Zero);
                    _host = foundHost;
                    return new HostInfoContainer(foundHost, scope);
                }
                catch (Exception ex)
                {
                    Log.DebugFormat("ReloadHost failed. Error: {0}", ex.Message);
                }
            }
        }

        internal void StartMonitoring(IHyperVManager manager, CancellationToken ct)
        {
            _cts = new CancellationTokenSource();
            var mre = new ManualResetEventSlim();
            _are.Reset();

            var monitoringThreadName = string.Format("Monitoring thread for host '{0}'", HostUuid);
            _monitoringThread = new Thread(() =>
            {
                try
                {
                    mre.Set();
                    var dcInfo = manager == null
                                     ? DCInfoHelper.Create(true)
                                     : manager.Info;
                    var containter = ReloadHost(dcInfo, true);
                    if (containter == null)
                        return;

                    var host = containter.Host;
                    while (true)
                    {
                        bool loopEntered = false;
                        if (_cts.Token.IsCancellationRequested || ct.IsCancellationRequested)
                        {
                            break;
                        }

                        try
                        {
                            var virtScope = containter.Scope;
                            AsyncPump.Run(async () =>
                            {
                                var cimV2Scope = virtScope.GetScope(WmiConnectionType.BackupScope);

                                using (var wmiCred = new WmiCredentials(virtScope))
                                {
                                    using (wmiCred.Impersonate(LogonHelper.LogonType.NewCredentials))
                                    {
                                        using (PerformanceReader Perf = new PerformanceReader(virtScope, ct))
                                        {
                                            Perf.InitializeFields();

                                            Log.InfoFormat("Monitor started on host '{0}'", host);

                                            loopEntered = true;
                                            while (true)
                                            {
                                                if (CheckEvent())
                                                {
                                                    break;
                                                }
                                                var perfData = Perf.GetData();
                                                var taskDiskData = DiskHelper.GetFixedServerLogicalDisksAsync(cimV2Scope, ct);
                                                var taskCsvData = DiskHelper.GetCsvDisksAsync(cimV2Scope, ct);
                                                var tasks = new Task[] { taskDiskData, taskCsvData };
                                                await Task.WhenAll(tasks).WithTimeout(Timeout, ct).IgnoreUnobservedExceptions();
                                                var diskData = taskDiskData.Result.Values.Union(taskCsvData.Result.Values).ToList();
                                                _queue.Enqueue(new MonitorData(HostUuid, perfData.HostData, perfData.VmData, diskData));
                                                _addedToQueue.Set();
                                            }
                                        }
                                    }
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            var available = host.IsAvailable();
                            if (ex is AggregateException)
                                ex = ((AggregateException)ex).GetFirstNonAggregateInnerException().CreatePreserveStackTraceException();
                            if (ex is OperationCanceledException && ct.IsCancellationRequested)
                            {
                                break;
                            }
                            if (_cts.Token.IsCancellationRequested)
                                return;
                            var message = string.Format("Monitor failed on host '{0}'", host);
                            if (ex is Win32Exception
                                || ex is InvalidOperationException
                                || ex is TimeoutException
                                || ex is UnauthorizedAccessException
                                // By name: Mono's System.Core lacks InstanceNotFoundException, and a
                                // method naming the type could not be compiled there.
                                || ex.GetType().FullName == "System.Management.Instrumentation.InstanceNotFoundException"
                                || ex is IOException
                                || ex is COMException
                                || ex.IsShuttingDown())
                            {
                                var logEntry = string.Format("{0}. Error: {1}", message, ex.Message);
                                if (available)
                                    Log.Warn(logEntry);
                                else
                                    Log.Debug(logEntry);
                            }
                            else
                                Log.Warn(message, ex);
                            if (loopEntered)
                                EnqueueEmpty();
                            if (ex is TimeoutException)
                            {
                                if (available)
                                    Log.InfoFormat("Getting monitor data on host '{0}' takes too long. Consider adding the host to the exclusion list", host);
                                // decreasing monitoring frequency
                                for (int i = 0; i < 10; i++)
                                {
                                    if (CheckEvent())
                                        return;
                                    EnqueueEmpty();
                                }
                            }
                            containter = ReloadHost(dcInfo);
                            if (containter == null)
                            {
                                // Application was canceled
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!(ex is ThreadAbortException))
                        Log.Error(string.Format("{0} interrupted.", monitoringThreadName), ex);
                }
            })
            {Name = monitoringThreadName, IsBackground = true};
            _monitoringThread.Start();
            mre.Wait();
        }

        private void EnqueueEmpty()
        {
            _queue.Enqueue(new MonitorData(HostUuid));
            _addedToQueue.Set();
        }

        internal void PrepareForNextIteration(int historyCount)
        {
            while (IsReadyForProcessing(historyCount) && _monitoringHistory.Count > 0)
                _monitoringHistory.RemoveAt(0);
            _are.Set();
        }

        internal void ClearHistory()
        {
            _monitoringHistory.Clear();
        }

        internal void StopMonitoring()
        {
            _cts.Cancel();
            _are.Set();
            if (_monitoringThread != null && _monitoringThread.IsAlive)
            {
               var hostString =  _host?.ToString() ?? string.Format("Unknown host with UID: '{0:B}'", HostSettings.HostUuid);
                Log.DebugFormat("Try to stop monitoring for: '{0}'", hostString);
                _monitoringThread.Join();
                Log.DebugFormat("Monitoring stopped for: '{0}'", hostString);
            }
        }

        #endregion
    }
}
