using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.Enums;
using LorreTro.HyperVManager;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Tools;
using LorreTro.Optimizer.Service;
using LorreTro.Virtualization.Performance;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// galtavex.Optimizer.Service's Optimizer hosted in-process as OptimizerService.StartServer
    /// does it, over the engine on the stand-in host (HVHOST01, running web01: 2 processors of 32,
    /// 4096 MB), driven through its main pipe as a client would.
    /// </summary>
    [Collection("WMI host")]
    public class OptimizerServiceTests
    {
        private const string Web01 = "6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C";

        /// <summary>
        /// The engine with a SQLite monitor database and its host connected and up (as the
        /// Manager's host watcher has it), and the Optimizer serving its pipe.
        /// </summary>
        private sealed class OptimizerOnStandIn : IDisposable
        {
            public OptimizerOnStandIn()
            {
                var path = Path.Combine(ProductInfo.ProgramDataPath, "galtavex.Manager.exe.config");
                File.WriteAllText(path, "<configuration><dbConfiguration><connection provider=\"System.Data.SQLite\" /></dbConfiguration></configuration>");
                ProductInfo.ManagerConfigurationPath = path;
                // The Manager makes the monitor database's tables at its start.
                DatabaseOperator.CreateDatabaseTables(HyperVManager.HyperVManager.MonitorDatabase, false);
                Engine.Host.GetScopeAsync().GetAwaiter().GetResult();
                Engine.Host.State = NodeState.Up;
                Service.StartServer(Engine.Manager, true);
            }

            public ManagerOnStandIn Engine { get; } = new ManagerOnStandIn();

            public OptimizerService Service { get; } = new OptimizerService();

            public void Dispose()
            {
                Service.StopServer();
                ProductInfo.ManagerConfigurationPath = null;
                Engine.Dispose();
            }
        }

        /// <summary>
        /// Sends each line as a request of one session and gives the replies.
        /// </summary>
        private static string[] Ask(params string[] requests)
        {
            using (var pipe = new NamedPipeClientStream(".", ProductInfo.OptimizerMainPipeName, PipeDirection.InOut))
            {
                pipe.Connect(30000);
                var reader = new StreamReader(pipe);
                var writer = new StreamWriter(pipe) { AutoFlush = true };
                return requests.Select(p =>
                {
                    writer.WriteLine(p);
                    return reader.ReadLine();
                }).ToArray();
            }
        }

        private static string Query(ActionType action, object data)
        {
            return new JObject { ["Action"] = action.ToString(), ["Data"] = data == null ? null : JToken.FromObject(data).ToString() }.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(60);
            while (!condition() && DateTime.Now < deadline)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void OptimizerSamplesTheHostAndTheSamplesReachTheEnginesHistory()
        {
            using (var optimizer = new OptimizerOnStandIn())
            {
                var manager = optimizer.Engine.Manager;
                var host = optimizer.Engine.Host.Uuid;
                var replies = Ask(Query(ActionType.SetOptions, new { Interval = 1, History = 2 }),
                    Query(ActionType.SetHost, new { HostUuid = host, CustomSettings = new object[0] }));
                Assert.All(replies, p => Assert.Equal("Success", (string)JObject.Parse(p)["Result"]));

                WaitFor(() =>
                {
                    lock (manager.SyncMonitorData)
                        return manager.MonitorData.TryGetValue(host, out var samples) && samples.Count >= 2;
                });
                MonitorData sample;
                lock (manager.SyncMonitorData)
                    sample = manager.MonitorData[host].Last();
                // web01's two processors at the load its guest puts on them, of HVHOST01's 32.
                Assert.Equal(2 * 23 / 32, sample.PerformanceData[(int)CounterType.CPU]);
                var web01 = Assert.Single(sample.VmData);
                Assert.Equal(Guid.Parse(Web01), web01.VmId);
                Assert.Equal(4096, web01.Performance[(int)CounterType.Memory]);

                optimizer.Service.StopServer();
                var history = manager.GetMonitorHistoryData(DateTime.Now.AddHours(-1), DateTime.Now, CounterType.Memory, host, web01.VmId);
                Assert.Equal(4096, history.Last().Ratios.GetApproximatedValue(DateTime.Now.ToOADate()), 3);
            }
        }

        [Fact]
        public void ServiceWritesItsSamplesToTheMonitorDatabaseAndLogsItsWork()
        {
            // An instance of its own keeps the service's data folder apart from the product's.
            string instance = Guid.NewGuid().ToString("N"), previous = ProductInfo.ProgramDataPath;
            string folder = ProductInfo.GetProductFolderName() + "_" + instance;
            ProductInfo.ProgramDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "galtavex", folder);
            try
            {
                // As the Manager leaves them: the host in the inventory, the monitor database made.
                var info = DCInfoHelper.Create();
                var dc = new Datacenter { Id = Guid.NewGuid(), Name = "Lab" };
                info.AddDatacenter(dc);
                var host = new Host("localhost", "localhost") { DatacenterId = dc.Id };
                host.GetScopeAsync().GetAwaiter().GetResult();
                info.AddHost(host);
                DatabaseOperator.CreateDatabaseTables(HyperVManager.HyperVManager.MonitorDatabase, false);
                string log = Path.Combine(ProductInfo.ProgramDataPath, "Logs", "galtavex.Optimizer.Service.txt");

                using (var service = new ServiceProcess("galtavex.Optimizer.Service.exe", ServiceProcess.Bin, "/instance:" + instance))
                {
                    Ask(Query(ActionType.SetOptions, new { Interval = 1, History = 1 }),
                        Query(ActionType.SetHost, new { HostUuid = host.Uuid, CustomSettings = new object[0] }), Query(ActionType.StartDumping, null));
                    WaitFor(() =>
                    {
                        using (var reader = File.Exists(log) ? new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) : null)
                            return reader?.ReadToEnd().Contains("Monitor started on host") == true;
                    });
                    Thread.Sleep(3000);
                    // On stop the history gathered so far is written.
                    Assert.True(service.Stop());
                }
                using (var db = new SqliteConnection("Data Source=" + Path.Combine(ProductInfo.ProgramDataPath, "Monitor.sqlite")))
                using (var command = new SqliteCommand("SELECT COUNT(*) FROM MonitorHistory WHERE HostUuid = @host", db))
                {
                    db.Open();
                    command.Parameters.AddWithValue("@host", host.Uuid.ToString());
                    Assert.NotEqual(0L, (long)command.ExecuteScalar());
                }
            }
            finally
            {
                Directory.Delete(ProductInfo.ProgramDataPath, true);
                ProductInfo.ProgramDataPath = previous;
                string roaming = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folder);
                if (Directory.Exists(roaming))
                    Directory.Delete(roaming, true);
            }
        }

        [Fact]
        public void OptimizerMovesTheBusiestVmOffAHostOverItsMaximumLoad()
        {
            using (var optimizer = new OptimizerOnStandIn())
            {
                var engine = optimizer.Engine;
                var destination = new Host("hvhost02", "hvhost02") { DatacenterId = engine.Host.DatacenterId };
                engine.Info.AddHost(destination);
                destination.GetScopeAsync().GetAwaiter().GetResult();
                destination.State = NodeState.Up;

                // HVHOST01's processors are 1% busy with web01: over its maximum, within HVHOST02's.
                object MaxCpu(Host host, int load) => new
                {
                    HostUuid = host.Uuid,
                    CustomSettings = new object[] { new { Type = "DynamicOptimization", MaxLoad = new { CPU = load } } }
                };
                Ask(Query(ActionType.SetOptions, new { Interval = 1, History = 1 }),
                    Query(ActionType.SetHost, MaxCpu(engine.Host, 0)), Query(ActionType.SetHost, MaxCpu(destination, 90)));

                WaitFor(() => engine.Manager.ListAllVmInfo(destination).VmInfoList.Any(p => p.VmId == Guid.Parse(Web01)));
            }
        }

        [Fact]
        public void PipeAnswersSetHostAndGetSettings()
        {
            using (var optimizer = new OptimizerOnStandIn())
            {
                var host = Guid.NewGuid();
                var settings = new
                {
                    HostUuid = host,
                    CustomSettings = new object[] { new { Type = "DynamicOptimization", MaxLoad = new { CPU = 80, Memory = 90 } } }
                };
                var replies = Ask(Query(ActionType.SetHost, settings), Query(ActionType.GetSettings, null));

                Assert.Equal("Success", (string)JObject.Parse(replies[0])["Result"]);
                var reply = JObject.Parse(replies[1]);
                Assert.Equal("Success", (string)reply["Result"]);
                var held = JObject.Parse((string)reply["Data"]);
                Assert.True((bool)held["Dumping"]);
                var hostSettings = Assert.Single(held["Hosts"]);
                Assert.Equal(host, (Guid)hostSettings["HostUuid"]);
                Assert.Equal(80, (float)hostSettings["CustomSettings"][0]["MaxLoad"]["CPU"]);
            }
        }

        [Theory]
        [InlineData("not a query", "NotRecognized")]
        [InlineData("{\"Action\":\"Reboot\"}", "NotRecognized")]
        [InlineData("{\"Action\":\"SetHost\",\"Data\":\"{\\\"HostUuid\\\":\"}", "NotRecognized")]
        [InlineData("{\"Action\":\"SetOptions\",\"Data\":\"{\\\"Interval\\\":0}\"}", "Failed")]
        public void BadRequestGetsItsReply(string request, string result)
        {
            using (new OptimizerOnStandIn())
            {
                var reply = JObject.Parse(Ask(request).Single());
                Assert.Equal(result, (string)reply["Result"]);
            }
        }
    }
}
