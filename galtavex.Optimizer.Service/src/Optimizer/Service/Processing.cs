using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization.Performance;
using LorreTro.WMI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorreTro.Optimizer.Service
{
    /// <summary>
    /// The Dynamic Optimizer: samples each host it has settings for (a ServiceSettings thread per
    /// host, one sample every Interval seconds), passes the samples to the Hyper-V manager's
    /// monitoring (history and alarms) while dumping, and, once a host's load averaged over History
    /// samples goes over the maximum its settings allow, moves its busiest VMs to the least loaded
    /// host of its group (its cluster, else its datacenter) through the manager, one move a group at
    /// a time. Its settings come over the main pipe (the action members, indexed by ActionType).
    /// </summary>
    internal static class Processing
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new Newtonsoft.Json.Converters.StringEnumConverter(), new HostSettingsConverter() }
        };

        private static readonly object Sync = new object();
        private static readonly Dictionary<Guid, ServiceSettings> Hosts = new Dictionary<Guid, ServiceSettings>();
        private static readonly ConcurrentQueue<MonitorData> Queue = new ConcurrentQueue<MonitorData>();
        private static readonly AutoResetEvent AddedToQueue = new AutoResetEvent(false);
        /// <summary>
        /// Ends the wait for the samples early: new options or a new host take effect at once.
        /// </summary>
        private static readonly AutoResetEvent Wake = new AutoResetEvent(false);
        private static readonly HashSet<Host> Connecting = new HashSet<Host>();
        private static List<MigrationRule> _rules = new List<MigrationRule>();
        private static OptimizerSettings _options = new OptimizerSettings();
        private static IHyperVManager _manager;
        private static HyperVManager.HyperVManager _ownManager;
        private static volatile bool _dumping;
        private static CancellationTokenSource _cts;
        private static Thread _thread;

        /// <summary>
        /// The manager of the program that hosts the Optimizer; null when it runs as a service,
        /// which then makes a manager of its own over the inventory.
        /// </summary>
        public static void SetManager(IHyperVManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Starts sampling the hosts; with <paramref name="autoDump"/> the samples go to the
        /// manager's monitoring at once, else from StartDumping on.
        /// </summary>
        public static void StartMonitoring(bool autoDump)
        {
            lock (Sync)
            {
                if (_thread != null)
                    return;
                if (_manager == null)
                {
                    _ownManager = new HyperVManager.HyperVManager(DCInfoHelper.Create(true),
                        new ProductInfo.LicenseStatusHelper(ProductInfo.GetProductName(), ProductInfo.GetManagerPlusProductName(), ProductInfo.GetProductConstants()))
                    {
                        LoadVmTemplates = false
                    };
                    _ownManager.Initialize();
                    _manager = _ownManager;
                }

                _dumping = autoDump;
                _cts = new CancellationTokenSource();
                _manager.StartPointWriterThread();
                foreach (var host in Hosts.Values)
                    host.StartMonitoring(_manager, _cts.Token);
                _thread = new Thread(Run) { Name = "Optimizer processing", IsBackground = true };
                _thread.Start();
            }
        }

        /// <summary>
        /// Stops sampling, passes the samples still queued and writes the history gathered. The
        /// settings are dropped: a client gives them again after the next start.
        /// </summary>
        public static void StopMonitoring()
        {
            Thread thread;
            ServiceSettings[] hosts;
            lock (Sync)
            {
                thread = _thread;
                _thread = null;
                _cts?.Cancel();
                hosts = Hosts.Values.ToArray();
            }
            if (thread == null)
                return;

            thread.Join();
            foreach (var host in hosts)
                host.StopMonitoring();
            ProcessQueue();
            _manager.FinalizeHistory();
            lock (Sync)
            {
                Hosts.Clear();
                _rules = new List<MigrationRule>();
                _options = new OptimizerSettings();
                _dumping = false;
            }
            if (_ownManager != null)
            {
                _ownManager.Dispose();
                _ownManager = null;
                _manager = null;
            }
        }

        #region Pipe actions

        /// <summary>
        /// Takes a host's settings (HostSettings as JSON: HostUuid and CustomSettings, each with its
        /// Type) in place of those of the same kind; a new host is sampled from now on.
        /// </summary>
        public static string SetHost(string data)
        {
            var settings = JsonConvert.DeserializeObject<HostSettings>(data, JsonSettings) ?? throw new JsonSerializationException("No host settings");
            lock (Sync)
            {
                if (Hosts.TryGetValue(settings.HostUuid, out var host))
                    host.UpdateSettings(settings);
                else
                {
                    host = new ServiceSettings(settings, Queue, AddedToQueue);
                    Hosts.Add(settings.HostUuid, host);
                    if (_thread != null)
                        host.StartMonitoring(_manager, _cts.Token);
                }
            }
            Wake.Set();
            return null;
        }

        /// <summary>
        /// From now on the samples go to the manager's monitoring.
        /// </summary>
        public static string StartDumping(string data)
        {
            _dumping = true;
            return null;
        }

        /// <summary>
        /// Takes the placement rules (a JSON array of MigrationRule) in place of the rules held.
        /// </summary>
        public static string SetRule(string data)
        {
            var rules = JsonConvert.DeserializeObject<List<MigrationRule>>(data, JsonSettings) ?? throw new JsonSerializationException("No rules");
            lock (Sync)
                _rules = rules;
            return null;
        }

        /// <summary>
        /// The settings held, as JSON: Options, Hosts, Rules and Dumping.
        /// </summary>
        public static string GetSettings(string data)
        {
            lock (Sync)
                return JsonConvert.SerializeObject(new
                {
                    Options = _options,
                    Hosts = Hosts.Values.Select(p => p.HostSettings).ToList(),
                    Rules = _rules,
                    Dumping = _dumping
                }, JsonSettings);
        }

        /// <summary>
        /// Takes the Optimizer's options (OptimizerSettings as JSON).
        /// </summary>
        public static string SetOptions(string data)
        {
            var options = JsonConvert.DeserializeObject<OptimizerSettings>(data, JsonSettings) ?? throw new JsonSerializationException("No options");
            if (options.Interval < 1 || options.History < 1)
                throw new ArgumentException("The interval and the history must be at least 1");
            _options = options;
            Wake.Set();
            return null;
        }

        #endregion

        private static void Run()
        {
            var ct = _cts.Token;
            while (!ct.IsCancellationRequested)
            {
                var options = _options;
                ServiceSettings[] hosts;
                lock (Sync)
                    hosts = Hosts.Values.ToArray();
                try
                {
                    if (_ownManager != null)
                        ConnectHosts();
                    foreach (var host in hosts)
                        host.PrepareForNextIteration(options.History);
                    if (WaitHandle.WaitAny(new[] { ct.WaitHandle, Wake }, TimeSpan.FromSeconds(options.Interval)) == 0)
                        break;
                    ProcessQueue();
                    Optimize(options.History);
                }
                catch (Exception ex)
                {
                    Log.Error("Optimizer processing failed", ex);
                }
            }
        }

        /// <summary>
        /// Adds the samples taken to their hosts' history (a host that could not be read starts its
        /// history anew) and, while dumping, passes them to the manager's monitoring.
        /// </summary>
        private static void ProcessQueue()
        {
            var batch = new List<MonitorData>();
            while (Queue.TryDequeue(out var data))
            {
                ServiceSettings host;
                lock (Sync)
                    Hosts.TryGetValue(data.HostUuid, out host);
                if (host == null)
                    continue;
                if (data.PerformanceData == null)
                    host.ClearHistory();
                else
                {
                    host.AddToHistory(data);
                    batch.Add(data);
                }
            }

            if (_dumping && batch.Count > 0)
                _manager.ProcessMonitorData(batch);
        }

        /// <summary>
        /// Running as a service, nothing else watches the hosts: a host not up is connected and
        /// marked up, so its sampling thread can reach it.
        /// </summary>
        private static void ConnectHosts()
        {
            foreach (var host in _manager.Info.GetHosts().Where(p => !p.IsUp()))
            {
                lock (Connecting)
                    if (!Connecting.Add(host))
                        continue;
                host.GetScopeAsync(WmiConnectionType.CimV2).ContinueWith(t =>
                {
                    lock (Connecting)
                        Connecting.Remove(host);
                    if (t.Status == TaskStatus.RanToCompletion)
                        _manager?.UpdateHostState(host, true);
                    else
                        Log.DebugFormat("Connect to host '{0}' failed: {1}", host, t.Exception?.GetBaseException().Message);
                });
            }
        }

        #region Moves

        /// <summary>
        /// For each group of hosts: the move running is awaited (the source host's history then
        /// starts anew); else the first host whose averages exceed its maximum has its busiest VMs
        /// moved to the hosts of the group that stay within theirs, least loaded first.
        /// </summary>
        private static void Optimize(int history)
        {
            lock (Sync)
            {
                var hosts = _manager.Info.GetHosts();
                var groups = Hosts.Values
                    .Select(p => new { Settings = p, Host = hosts.FirstOrDefault(h => h.Uuid == p.HostUuid) })
                    .Where(p => p.Host != null)
                    .GroupBy(p => GetGroupName(p.Host));
                foreach (var group in groups)
                {
                    if (_manager.IsMoving(group.Key))
                    {
                        var moved = _manager.CheckMove(group.Key);
                        if (moved != Guid.Empty && Hosts.TryGetValue(moved, out var source))
                            source.ClearHistory();
                        continue;
                    }

                    var members = group.Select(p => p.Settings).Where(p => p.IsReadyForProcessing(history) && GetMaxLoad(p) != null).ToList();
                    foreach (var overloaded in members)
                    {
                        var averages = overloaded.GetAverages(history, GetExcluded(overloaded));
                        if (averages == null || !averages.Any(p => p.ExceedsMax))
                            continue;

                        var targets = members.Where(p => p != overloaded)
                            .Select(p => new { Target = p, Averages = p.GetAverages(history, GetExcluded(overloaded, p)) })
                            .Where(p => !p.Averages.Any(a => a.ExceedsMax))
                            .OrderByDescending(p => overloaded.GetAverages(history, GetExcluded(overloaded, p.Target)).Sum(a => a.CalculateDifference(p.Averages)))
                            .Select(p => group.First(g => g.Settings == p.Target).Host)
                            .ToList();
                        if (targets.Count == 0)
                            continue;

                        // The VMs go in the order of their share of the counter most over its maximum.
                        var counter = averages.Where(p => p.ExceedsMax).OrderByDescending(p => p.Delta / (p.Average - p.Delta)).First().Counter;
                        var vms = overloaded.GetVmPerfDataAverages(history).Values
                            .OrderByDescending(p => p.Performance[(int)counter]).Select(p => p.VmId).ToArray();
                        if (vms.Length == 0)
                            continue;

                        Log.InfoFormat("Host '{0}' is over its maximum {1} load; moving its VMs within '{2}'", overloaded.HostUuid, counter, group.Key);
                        _manager.StartMove(overloaded.HostUuid, group.Key, vms, targets.ToDictionary(p => p.Uuid, GetStoragePath), _rules.ToList());
                        break;
                    }
                }
            }
        }

        private static string GetGroupName(Host host)
        {
            return (host.ClusterId ?? host.DatacenterId ?? Guid.Empty).ToString();
        }

        private static DynamicOptimizationSettings GetMaxLoad(ServiceSettings host)
        {
            return host.HostSettings.CustomSettings.OfType<DynamicOptimizationSettings>().FirstOrDefault();
        }

        /// <summary>
        /// The counters without a maximum in the settings of any of the hosts.
        /// </summary>
        private static CounterType[] GetExcluded(params ServiceSettings[] hosts)
        {
            return Enumerable.Range(0, (int)CounterType.Length).Cast<CounterType>()
                .Where(c => hosts.Any(h => GetMaxLoad(h)?.MaxLoad.ContainsKey(c) != true)).ToArray();
        }

        /// <summary>
        /// Where the VMs moved to a host go: its folder for VMs (a cluster shared volume on a node).
        /// </summary>
        private static string GetStoragePath(Host host)
        {
            try
            {
                return _manager.GetOurDefaultPath(host).Item2;
            }
            catch (Exception ex)
            {
                Log.Warn($"The VM folder of host '{host}' can't be read", ex);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Reads a host setting by its Type (IHostSettings are DynamicOptimizationSettings or
        /// MonitoringSettings).
        /// </summary>
        private sealed class HostSettingsConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => objectType == typeof(IHostSettings);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var item = JObject.Load(reader);
                IHostSettings settings;
                switch (item["Type"]?.ToObject<SettingsType>(serializer))
                {
                    case SettingsType.DynamicOptimization:
                        settings = new DynamicOptimizationSettings();
                        break;
                    case SettingsType.Monitoring:
                        settings = new MonitoringSettings();
                        break;
                    default:
                        throw new JsonSerializationException($"Unknown host settings type '{item["Type"]}'");
                }
                serializer.Populate(item.CreateReader(), settings);
                return settings;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
