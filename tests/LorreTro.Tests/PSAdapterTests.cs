using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.PSAdapter;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// galtavex.PSAdapter as its callers use it (Host's connector, galtavex.Manager's cluster dialogs),
    /// on the PowerShell stand-in over the WMI host model: localhost (standalone) and the cluster HVCLU01.
    /// </summary>
    [Collection("WMI host")]
    public class PSAdapterTests
    {
        private const string SwitchId = "3E4F5A6B-7C8D-4E9F-A0B1-C2D3E4F5A6B7";

        /// <summary>The credential Host.GetCredential gives for a host.</summary>
        private static Credential HostCredential(string address)
        {
            var password = new SecureString();
            foreach (char c in "P@ssw0rd") password.AppendChar(c);
            return new Credential(address, @"LAB\Administrator", password, CredentialType.UserNamePassword);
        }

        [Fact]
        public async Task ListsTheHostsSwitches()
        {
            using (new PrivateWmiHosts())
            using (var connector = new PowerShellConnector(true))
            {
                var switches = await connector.GetVmSwitchesAsync(HostCredential("localhost"));

                var sw = Assert.Single(switches);
                Assert.Equal("External", sw.Name);
                Assert.Equal(new Guid(SwitchId), sw.Id);
                Assert.Equal(SwitchConnectionType.External, sw.SwitchType);
                Assert.True(sw.AllowManagementOS);
                Assert.Equal("Intel(R) Ethernet 10G 2P X520 Adapter", sw.NetAdapterInterfaceDescription);
                Assert.Equal(VmSwitchBandwidthMode.Absolute, sw.BandwidthReservationMode);
            }
        }

        [Fact]
        public async Task ListsTheManagementOsAdaptersWithTheirBandwidth()
        {
            using (new PrivateWmiHosts())
            using (var connector = new PowerShellConnector((Credential)null))
            {
                var adapter = Assert.Single(await connector.GetVmManagementNetworkConnection(null));
                Assert.Equal("External", adapter.Name);
                Assert.True(adapter.IsManagementOs);
                Assert.Equal(new Guid(SwitchId), adapter.SwitchId);
                Assert.Equal("00155D010A00", adapter.MacAddress);
                Assert.Null(adapter.MaximumBandwidth);

                await connector.SetVmManagementNetworkConnection(null, "External", maximumBandwidth: 1000000000);

                adapter = Assert.Single(await connector.GetVmManagementNetworkConnection(null));
                Assert.Equal(1000000000L, adapter.MaximumBandwidth);
                Assert.Equal(0L, adapter.MinimumBandwidthWeight);
            }
        }

        [Fact]
        public async Task ListsTheClusterValidationTestsAndRunsOneWithItsReport()
        {
            using (var hosts = new PrivateWmiHosts())
            using (var clusterHelper = new ClusterHelper(useLocal: true))
            {
                var tests = await clusterHelper.TestClusterListTests("HVCLU01");
                Assert.Contains(tests, t => t.Item1 == "System Configuration" && t.Item2 == "Validate Active Directory Configuration");

                int progress = 0;
                clusterHelper.ProgressEventHandler = (o, record) => Interlocked.Increment(ref progress);
                string report = await clusterHelper.TestCluster("HVCLU01", "\"Validate Active Directory Configuration\"", null,
                    Path.Combine(hosts.Folder, "validation"));

                Assert.Equal(Path.Combine(hosts.Folder, "validation.mht"), report);
                string text = File.ReadAllText(report);
                Assert.Contains("Validate Active Directory Configuration</td><td>Success", text);
                Assert.DoesNotContain("Validate IP Configuration", text);
                Assert.True(File.Exists(Path.Combine(hosts.Folder, "validation.xml")));
                Assert.True(progress > 0);
            }
        }

        [Fact]
        public async Task AddsAHyperVReplicaBrokerToTheCluster()
        {
            using (new PrivateWmiHosts())
            using (var clusterHelper = new ClusterHelper(AuthenticationMechanismDefault, true))
            {
                await clusterHelper.AddHyperVReplicaBroker("HVCLU01", "HVR-Broker", "192.0.2.50", CancellationToken.None);

                var scope = new ManagementScope(@"\\HVCLU01\root\MSCluster");
                var group = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM MSCluster_ResourceGroup WHERE GroupType = 115")).Get()
                    .Cast<ManagementObject>().Single();
                Assert.Equal("HVR-Broker", group["Name"]);
                Assert.Equal(0u, group["State"]);
                var broker = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM MSCluster_Resource WHERE Type = 'Virtual Machine Replication Broker'")).Get()
                    .Cast<ManagementObject>().Single();
                Assert.Equal("HVR-Broker", broker["OwnerGroup"]);
                Assert.Equal(2u, broker["State"]);
            }
        }

        private const System.Management.Automation.Runspaces.AuthenticationMechanism AuthenticationMechanismDefault =
            System.Management.Automation.Runspaces.AuthenticationMechanism.Default;

        public static TheoryData<Func<Task>, string> FailingCommands => new TheoryData<Func<Task>, string>
        {
            {
                () => Use(new PowerShellConnector(true), c => c.RemoveVmSwitchAsync(null, "3E4F5A6B-7C8D-4E9F-A0B1-000000000000")),
                "Hyper-V was unable to find a virtual switch with id \"3E4F5A6B-7C8D-4E9F-A0B1-000000000000\"."
            },
            {
                () => Use(new ClusterHelper(useLocal: true), c => c.AddHyperVReplicaBroker("HVCLU01", "HVR-Broker", "10.0.0.5", CancellationToken.None)),
                "Static address '10.0.0.5' was not found on any cluster network."
            },
            {
                () => Use(new ClusterHelper(useLocal: true), c => c.TestClusterListTests("localhost")),
                "The cluster service is not running.  Make sure that the service is running on all nodes in the cluster."
            }
        };

        private static async Task Use<T>(T helper, Func<T, Task> call) where T : IDisposable
        {
            using (helper) await call(helper);
        }

        [Theory]
        [MemberData(nameof(FailingCommands))]
        public async Task AFailedCommandSurfacesAsPowerShellExceptionWithPowerShellsMessage(Func<Task> call, string message)
        {
            using (new PrivateWmiHosts())
            {
                var e = await Assert.ThrowsAsync<PowerShellException>(call);
                Assert.StartsWith(message, e.Message);
            }
        }

        [Fact]
        public void ARemoteConnectionOverSslGoesToTheHttpsPort()
        {
            using (new PrivateWmiHosts())
            using (var connector = new PowerShellConnector("hvhost01", null, null) { UseSsl = true })
            {
                var connection = (System.Management.Automation.Runspaces.WSManConnectionInfo)connector.Runspace.ConnectionInfo;
                Assert.True(connection.UseSsl);
                Assert.Equal(5986, connection.Port);
            }
        }

        [Fact]
        public async Task AnUnknownCommandIsReportedToTheErrorHandlerAndSurfacesAsPowerShellException()
        {
            using (new PrivateWmiHosts())
            using (var connector = new PowerShellConnector())
            {
                ErrorRecord seen = null;
                connector.ErrorEventHandler = (o, r) => seen = r;

                var e = await Assert.ThrowsAsync<PowerShellException>(() => connector.InvokeScriptAsync("Get-ClusterSharedVolumeState"));

                Assert.StartsWith("The term 'Get-ClusterSharedVolumeState' is not recognized as the name of a cmdlet", e.Message);
                Assert.IsType<CommandNotFoundException>(seen.Exception);
            }
        }

        [Fact]
        public async Task AScriptRunsOnlyOnceWhenTheConnectorRunsAnother()
        {
            using (new PrivateWmiHosts())
            using (var connector = new PowerShellConnector())
            {
                await connector.InvokeScriptAsync("$runs = $runs + 1");

                var result = await connector.InvokeScriptAsync("$runs");

                Assert.Equal(1, Convert.ToInt32(Assert.Single(result).BaseObject));
            }
        }
    }
}
