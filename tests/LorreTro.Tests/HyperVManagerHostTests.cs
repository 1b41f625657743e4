using System;
using System.Linq;
using System.Threading.Tasks;
using LorreTro.License.Tools;
using LorreTro.Manager.Interfaces;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The engine's host jobs as the Manager and its plug-ins call them, on the stand-in host
    /// HVHOST01 (web01, db01, test01) of the datacenter Lab.
    /// </summary>
    [Collection("WMI host")]
    public class HyperVManagerHostTests
    {
        private static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D");

        [Fact]
        public async Task HostIsRebooted()
        {
            using (var fixture = new ManagerOnStandIn())
            {
                Assert.Equal(0u, await fixture.Manager.RebootAsync(fixture.Host));

                using (var restart = WmiHelper.GetScope("hvhost01", WmiConnectionType.CimV2).GetFirstOrDefaultWmiObject("Win32_NTLogEvent", "Logfile = 'System' AND EventCode = 1074"))
                    Assert.NotNull(restart);
            }
        }

        [Fact]
        public async Task RebootOfAnUnreachableHostFails()
        {
            using (var fixture = new ManagerOnStandIn("nohost"))
                await Assert.ThrowsAsync<System.Runtime.InteropServices.COMException>(() => fixture.Manager.RebootAsync(fixture.Host));
        }

        [Fact]
        public async Task ShutdownOfAnUnreachableHostFails()
        {
            using (var fixture = new ManagerOnStandIn("nohost"))
                await Assert.ThrowsAsync<System.Runtime.InteropServices.COMException>(() => fixture.Manager.ShutdownAsync(fixture.Host));
        }

        [Fact]
        public void ScanPathsNameTheDatacenterAndTheMachine()
        {
            using (var fixture = new ManagerOnStandIn())
            {
                var all = fixture.Manager.GetScanObject("Lab", out var error);

                Assert.Empty(error.InnerExceptions);
                Assert.Equal("Lab", all.DCList.Single().Name);
                Assert.Same(fixture.Host, all.HostList.Single());
                Assert.Equal(new[] { "db01", "test01", "web01" }, all.VmList.Select(v => v.VmName).OrderBy(n => n));

                var one = fixture.Manager.GetScanObject($@"Lab\hvhost01\db01[{Db01}]", out error);
                Assert.Empty(error.InnerExceptions);
                Assert.Equal(Db01, one.VmList.Single().VmId);
                Assert.Same(fixture.Host, one.HostList.Single());
            }
        }

        [Fact]
        public void FreeEditionScansOneHost()
        {
            using (var fixture = new ManagerOnStandIn())
            {
                fixture.Info.AddHost(new Host("hvhost02", "hvhost02") { DatacenterId = fixture.Host.DatacenterId });

                var scanned = fixture.Manager.GetScanObject("Lab", out var error);

                Assert.Same(fixture.Host, scanned.HostList.Single());
                Assert.Contains(error.InnerExceptions, e => e.InnerException is HostLimitExceededLicenseException);
            }
        }
    }
}
