using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using DiscUtils;
using DiscUtils.Ntfs;
using DiscUtils.Partitions;
using LorreTro.WMI;
using LorreTro.WMI.Exceptions;
using Xunit;

namespace LorreTro.Tests
{
    // The hosts folder of the WMI stand-in is one process-wide setting, so the WMI tests run
    // alone, after the others.
    [CollectionDefinition("WMI host", DisableParallelization = true)]
    public class WmiHostCollection
    {
    }

    /// <summary>
    /// A private copy of the shipped host files for a test that changes the host, chosen through
    /// LORRETRO_WMI_HOSTS while the test runs.
    /// </summary>
    internal sealed class PrivateWmiHosts : IDisposable
    {
        private const string Variable = "LORRETRO_WMI_HOSTS";
        private readonly string _previous = Environment.GetEnvironmentVariable(Variable);

        public PrivateWmiHosts()
        {
            Folder = Path.Combine(Path.GetTempPath(), "p030-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            var shipped = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ManagementScope).Assembly.CodeBase).LocalPath), "wmi-hosts");
            foreach (var file in Directory.GetFiles(shipped, "*.xml"))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            Environment.SetEnvironmentVariable(Variable, Folder);
        }

        public string Folder { get; }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Variable, _previous);
            // The suite's unawaited work (a cluster's per-node VMMS update) can still be loading a
            // host, making its files here: a temporary folder it fills meanwhile is left behind.
            try { Directory.Delete(Folder, true); }
            catch (IOException) { }
        }
    }

    /// <summary>
    /// The VM disks of localhost in the hosts folder LORRETRO_WMI_HOSTS names, empty VHD and VHDX
    /// files that the WMI stand-in makes when it loads the host, written through DiscUtils. Each
    /// format's disk is opened by its class: registering the formats is the programs' own job.
    /// </summary>
    internal static class HostDisks
    {
        /// <summary>The file of the disk in the host's D:\Hyper-V\Virtual Hard Disks, the host loaded.</summary>
        public static string Path(string name)
        {
            Load();
            return System.IO.Path.Combine(Environment.GetEnvironmentVariable("LORRETRO_WMI_HOSTS"), "localhost.files", "D", "Hyper-V", "Virtual Hard Disks", name);
        }

        /// <summary>Opens a disk file of the host, the host loaded.</summary>
        public static VirtualDisk Open(string file)
        {
            Load();
            return file.EndsWith(".vhdx") ? new DiscUtils.Vhdx.Disk(file, FileAccess.ReadWrite) : (VirtualDisk)new DiscUtils.Vhd.Disk(file, FileAccess.ReadWrite);
        }

        // A query loads the host, which makes its disks.
        private static void Load() => WmiHelper.GetLocalScope().GetWmiObjects("Win32_OperatingSystem").Dispose();

        /// <summary>Gives the disk one NTFS volume over all of it (an MBR partition) and fills it.</summary>
        public static void Format(string name, Action<NtfsFileSystem> fill)
        {
            using (var disk = Open(Path(name)))
            {
                BiosPartitionTable.Initialize(disk, WellKnownPartitionType.WindowsNtfs);
                using (var fs = NtfsFileSystem.Format(new VolumeManager(disk).GetLogicalVolumes()[0], "VM", new NtfsFormatOptions()))
                    fill(fs);
            }
        }

        public static void Write(NtfsFileSystem fs, string path, byte[] data)
        {
            int slash = path.LastIndexOf('\\');
            if (slash > 0) fs.CreateDirectory(path.Substring(0, slash));
            using (var s = fs.OpenFile(path, FileMode.Create))
                s.Write(data, 0, data.Length);
        }
    }

    [Collection("WMI host")]
    public class WmiTests
    {
        private const string Db01 = "8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D";

        [Fact]
        public void OperatingSystemFactsComeFromTheHost()
        {
            var scope = WmiHelper.GetLocalScope();
            var os = new WmiOperatingSystem(scope);

            Assert.Equal(new Version(10, 0, 14393), os.Version);
            Assert.Equal(OperatingSystemSKU.DatacenterServer, os.OperatingSystemSku);
            Assert.True(os.IsServer);
            Assert.True(os.IsFullGui);
            Assert.False(os.IsServerCore);
            Assert.False(os.IsNanoServer);
            Assert.True(SystemHelpers.IsFullGui(scope));
            Assert.Equal("hvhost01", SystemHelpers.GetDnsHostName(scope));
            Assert.Equal(new Version(10, 0, 14393), scope.GetVersion());
        }

        [Fact]
        public void HostInfoCountsProcessorsVmsAndLicences()
        {
            var hostInfo = new HostInfo(WmiHelper.GetLocalScope(WmiConnectionType.VirtV2));
            var licences = new LicenseInfo(hostInfo);

            Assert.Equal("hvhost01.lab.local", hostInfo.FqdnName);
            Assert.Equal("4C4C4544-0058-4B10-8033-B7C04F503432", hostInfo.HostUid);
            Assert.Equal(2u, hostInfo.NumberOfProcessors);
            Assert.Equal(16u, hostInfo.NumberOfCores);
            Assert.True(hostInfo.HasVirtualization);
            Assert.Equal(3, hostInfo.VmCount);
            Assert.Equal(LicenseType.Datacenter, licences.LicenseType);
            Assert.Equal(8, licences.NumberOf2CorePacks);
        }

        [Fact]
        public void ServiceStateIsReadAndAMissingServiceIsReported()
        {
            var services = new WmiService(WmiHelper.GetLocalScope());

            Assert.Equal(WmiService.ServiceState.Running, services.GetState("vmms"));
            Assert.Throws<ServiceNotFoundException>(() => services.GetState("NoSuchService"));
        }

        [Fact]
        public void RebootRequestReachesTheOperatingSystem()
        {
            using (new PrivateWmiHosts())
            {
                var scope = WmiHelper.GetLocalScope();

                Assert.Equal(0u, SystemHelpers.Reboot(scope));

                using (var logged = scope.GetFirstWmiObject("Win32_NTLogEvent", "EventCode = 1074"))
                    Assert.Contains("restart", logged.TryGetPropertyValue<string[]>("InsertionStrings"));
            }
        }

        [Fact]
        public async Task VmStateChangeIsQueriedAndRaisesAnEvent()
        {
            using (new PrivateWmiHosts())
            {
                var scope = WmiHelper.GetLocalScope(WmiConnectionType.VirtV2);
                var changes = new BlockingCollection<WmiChangeInfo>();
                using (var watcher = new WmiManagementEventWatcher(scope,
                           new WqlEventQuery("__InstanceOperationEvent", TimeSpan.FromSeconds(1), "TargetInstance ISA 'Msvm_ComputerSystem'")))
                {
                    watcher.EventArrived += (sender, e) => changes.Add(new WmiChangeInfo(e.NewEvent));
                    watcher.Start();

                    InvokeResult result;
                    using (var vm = scope.GetFirstWmiObject("Msvm_ComputerSystem", $"Name = '{Db01}'"))
                    using (var inParams = vm.RetryGetMethodParameters("RequestStateChange"))
                    {
                        inParams["RequestedState"] = (ushort)2;
                        result = await vm.InvokeMethodResultAsync("RequestStateChange", inParams);
                    }

                    using (var job = new Job(await WmiJob.GetJobInstance(scope, result.JobMO.Path)))
                        await job.WaitForJobIsCompletedSuccessfullyAsync();

                    Assert.Equal(WmiReturnCode.Completed, result.WmiReturnCode);
                    using (var vm = scope.GetFirstWmiObject("Msvm_ComputerSystem", $"Name = '{Db01}'"))
                        Assert.Equal((ushort)2, vm.TryGetPropertyValue<ushort>("EnabledState"));

                    WmiChangeInfo change;
                    do
                    {
                        Assert.True(changes.TryTake(out change, TimeSpan.FromSeconds(10)), "no event for the VM");
                    } while ((string)change.TargetInstance["Name"] != Db01 || change.TargetInstance.TryGetPropertyValue<ushort>("EnabledState") != 2);
                    Assert.Equal(WmiOperation.Modified, change.Operation);
                }
            }
        }

        [Fact]
        public async Task CancelledWaitForAJobThrows()
        {
            using (new PrivateWmiHosts())
            {
                var scope = WmiHelper.GetLocalScope(WmiConnectionType.VirtV2);
                using (var vm = scope.GetFirstWmiObject("Msvm_ComputerSystem", $"Name = '{Db01}'"))
                using (var inParams = vm.RetryGetMethodParameters("RequestStateChange"))
                {
                    inParams["RequestedState"] = (ushort)2;
                    var result = await vm.InvokeMethodResultAsync("RequestStateChange", inParams);

                    using (var job = new Job(await WmiJob.GetJobInstance(scope, result.JobMO.Path)))
                        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => job.WaitForJobIsCompletedSuccessfullyAsync(new CancellationToken(true)));
                }
            }
        }

        [Fact]
        public async Task RefusedStateChangeKeepsItsCodeAndErrorText()
        {
            var scope = WmiHelper.GetLocalScope(WmiConnectionType.VirtV2);
            using (var vm = scope.GetFirstWmiObject("Msvm_ComputerSystem", $"Name = '{Db01}'"))
            using (var inParams = vm.RetryGetMethodParameters("RequestStateChange"))
            {
                // db01 is off: it can't be paused.
                inParams["RequestedState"] = (ushort)9;
                var result = await vm.InvokeMethodResultAsync("RequestStateChange", inParams);

                Assert.Equal(WmiReturnCode.InvalidState, result.WmiReturnCode);
                Assert.Equal("Error: Invalid state for this operation - when calling RequestStateChange",
                             vm.GetWmiErrorMessage((int)result.WmiReturnCode, "RequestStateChange"));
            }
        }

        // The late-bound wrappers of LorreTro.WMI and of the firewall helpers, their methods called
        // by name.
        private sealed class WmiElement : ManagedElement
        {
            public WmiElement(ManagementObject wmiInstance) : base(wmiInstance) { }
            public dynamic Methods => Dmo;
        }

        private sealed class FirewallElement : LorreTro.VirtualFirewall.CommonHelper.ManagedElement
        {
            public FirewallElement(ManagementObject wmiInstance) : base(wmiInstance) { }
            public dynamic Methods => Dmo;
        }

        [Fact]
        public async Task MethodCalledByNameGivesItsCodeAndTheJobItStarted()
        {
            using (new PrivateWmiHosts())
            {
                var scope = WmiHelper.GetLocalScope(WmiConnectionType.VirtV2);
                using (var vm = scope.GetFirstWmiObject("Msvm_ComputerSystem", $"Name = '{Db01}'"))
                {
                    InvokeResult started = new WmiElement(vm).Methods.RequestStateChange((ushort)2, null);
                    Assert.Equal(WmiReturnCode.Started, started.WmiReturnCode);
                    await started.Job.WaitForJobIsCompletedSuccessfullyAsync();

                    InvokeResult stopped = new FirewallElement(vm).Methods.RequestStateChange((ushort)3, null);
                    Assert.Equal(WmiReturnCode.Started, stopped.WmiReturnCode);
                    await stopped.Job.WaitForJobIsCompletedSuccessfullyAsync();
                }
                using (var vm = scope.GetFirstWmiObject("Msvm_ComputerSystem", $"Name = '{Db01}'"))
                    Assert.Equal((ushort)3, vm.TryGetPropertyValue<ushort>("EnabledState"));
            }
        }

        [Fact]
        public void MissingClassAndInstanceFailAsWindowsDoes()
        {
            var scope = WmiHelper.GetLocalScope();

            var query = Assert.Throws<ManagementException>(() => scope.GetFirstWmiObject("Win32_NoSuchClass"));
            Assert.Equal(ManagementStatus.InvalidClass, query.ErrorCode);
            Assert.False(scope.ClassExists("Win32_NoSuchClass"));
            Assert.True(scope.ClassExists("Win32_Service"));

            // The retrying wrapper keeps the status and names the operation, object and scope.
            var get = Assert.Throws<ManagementException>(() => scope.CreateManagementObject("Win32_Service.Name='NoSuchService'").RetryGet());
            Assert.Equal(ManagementStatus.NotFound, get.ErrorCode);
            Assert.StartsWith("Get failed for object: 'Win32_Service.Name=\"NoSuchService\"' on scope: 'root\\cimv2' on 'localhost'. Error code: NotFound", get.Message);
        }

        [Fact]
        public void NamespaceTheHostLacksIsAWmiManagementException()
        {
            var ex = Assert.Throws<WmiManagementException>(() => WmiHelper.GetScope((string)null, WmiConnectionType.Cluster));

            Assert.Equal(ManagementStatus.InvalidNamespace, ex.ErrorCode);
            Assert.False(WmiHelper.GetLocalScope().IsClusterNode());
        }

        [Fact]
        public void HostWithoutAnswerIsAComException()
        {
            var connect = Assert.Throws<COMException>(() => WmiHelper.GetScope("nohost01", WmiConnectionType.CimV2));
            Assert.StartsWith("Host is not reachable. Failed to connect to host: 'nohost01' (WMI namespace: 'root\\cimv2')", connect.Message);
            Assert.Equal(unchecked((int)0x800706BA), ((COMException)connect.InnerException).ErrorCode);

            // An object of that host fails the same way after the retry, with its own context.
            var get = Assert.Throws<COMException>(() => new ManagementObject(new ManagementScope(@"\\nohost01\root\cimv2"),
                                                                              new ManagementPath("Win32_OperatingSystem=@"), null).RetryGet());
            Assert.StartsWith("Get failed for object: 'Win32_OperatingSystem=@' on scope: 'root\\cimv2' on 'nohost01'. Error: Host is not reachable", get.Message);
        }

        [Fact]
        public void DiscoveryOfAnAddressPrefixScansItsAddresses()
        {
            // The host is checked on its RPC endpoint mapper port first; a listener stands in.
            var rpc = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 135);
            rpc.Start();
            try
            {
                var discovery = new LorreTro.WMI.Discovery.IPBandDiscovery(
                    LorreTro.WMI.Discovery.IPAddressEndpoint.ParseAddresses("127.0.0.1/32")[0], null, null);
                var done = new ManualResetEventSlim();
                discovery.DiscoveryComplete += _ => done.Set();
                discovery.StartScan();

                Assert.True(done.Wait(120000));
                Assert.Equal("127.0.0.1", discovery.ScanResult.Single().AccessName);
            }
            finally
            {
                rpc.Stop();
            }
        }

        [Theory]
        [InlineData(WmiConnectionType.Wmi2, @"root\virtualization\v2")]
        [InlineData(WmiConnectionType.ForVirtualization, @"root\virtualization\v2")]
        [InlineData(WmiConnectionType.ForFileSystem, @"root\cimv2")]
        [InlineData(WmiConnectionType.None, @"root\virtualization\v2")]
        public async Task CloneScopeConnectsTheNamespaceTheAliasMeans(WmiConnectionType type, string expected)
        {
            var virtScope = WmiHelper.GetLocalScope(WmiConnectionType.RootVirtualV2);

            var clone = await virtScope.CloneScopeAsync(type);

            Assert.NotSame(virtScope, clone);
            Assert.True(clone.IsConnected);
            Assert.Equal(expected, clone.Path.NamespacePath);
        }

        [Fact]
        public void DefaultEnumerationOptionsAreNotSharedBetweenCallers()
        {
            WmiHelper.DefaultEnumerationOptions.Rewindable = true;

            Assert.False(WmiHelper.DefaultEnumerationOptions.Rewindable);
        }

        [Theory]
        [InlineData(HealthState.Ok, false, false, false)]
        [InlineData(HealthState.Warning, true, false, false)]
        [InlineData(HealthState.NonCriticalFailure, false, true, false)]
        [InlineData(HealthState.MajorFailure, false, true, false)]
        [InlineData(HealthState.CriticalFailure, false, false, true)]
        [InlineData(HealthState.NonRecoverableError, false, false, true)]
        public void HealthStateIsRankedByItsOrder(HealthState state, bool warning, bool nonCritical, bool critical)
        {
            Assert.Equal(warning, state.IsWarning());
            Assert.Equal(nonCritical, state.IsNonCriticalFailure());
            Assert.Equal(critical, state.IsCriticalFailure());
            Assert.Equal(nonCritical || critical, state.IsFailure());
        }

        [Theory]
        [InlineData(unchecked((int)0x800706BA), "Host is not reachable. Failed to connect to hv1 using account: 'LAB\\admin'. Error: boom")]
        [InlineData(unchecked((int)0x80070005), "COM/RPC error occured during access to hv1 using account: 'LAB\\admin'. Error: boom")]
        public void ComErrorMessageTellsAnUnreachableHostApart(int hresult, string expected)
        {
            var detailed = new COMException("boom", hresult).CreateDetailedException("hv1", @"LAB\admin");

            Assert.Equal(expected, detailed.Message);
        }

        [Theory]
        [InlineData("disk.vhdx", @"D:\VMs\", false, @"D:\VMs\disk.vhdx")]
        [InlineData(@"E:\Other\disk.vhdx", @"D:\VMs", true, @"E:\Other\disk.vhdx")]
        [InlineData(@"\\srv\share\disk.vhdx", @"D:\VMs", true, @"\\srv\share\disk.vhdx")]
        [InlineData("Virtual Hard Disks", @"D:\VMs\web01", true, @"D:\VMs\web01\Virtual Hard Disks")]
        [InlineData(@"D:\VMs\web01", null, true, @"D:\VMs\web01")]
        public void PathRootCombineBuildsHostPaths(string name, string root, bool keepRootedName, string expected)
        {
            Assert.Equal(expected, PathHelpers.PathRootCombine(name, root, keepRootedName));
        }
    }
}
