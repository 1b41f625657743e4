using System;
using System.Linq;
using System.Threading.Tasks;
using LorreTro.PSAdapter;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// LorreTro.HyperVManager's network area (virtual switches, management-OS network connections)
    /// through HyperVManager as LorreTro.VmConsole.Plugin creates it, on the stand-in host HVHOST01
    /// and the PowerShell stand-in.
    /// </summary>
    [Collection("WMI host")]
    public class HyperVManagerNetworkTests
    {
        [Fact]
        public async Task SwitchIsCreatedAndDeleted()
        {
            using (var engine = new ManagerOnStandIn())
            {
                var created = await engine.Manager.CreateInternalSwitchAsync(engine.Host, "Lab", "Lab");

                Assert.Contains(created, await engine.Manager.GetVirtualNetworkSwitchesAsync(engine.Host));
                var info = engine.Manager.GetSwitchInfo(await engine.Host.GetVirtualSwitchManagementServiceAsync(), created);
                Assert.Equal("Lab", engine.Manager.GetSwitchName(info.SwitchId));
                Assert.Equal(SwitchConnectionType.Internal, info.Type);

                await engine.Manager.DeleteSwitchAsync(engine.Host, info);

                Assert.DoesNotContain(created, await engine.Manager.GetVirtualNetworkSwitchesAsync(engine.Host));
            }
        }

        [Fact]
        public async Task ManagementOsConnectionIsAddedAndRemoved()
        {
            using (var engine = new ManagerOnStandIn())
            using (var connector = new PowerShellConnector(true))
            {
                await engine.Manager.AddNetworkConnectionAsync(engine.Host, "Backup", "External", 0, 1000000000);

                var backup = Assert.Single(await connector.GetVmManagementNetworkConnection(null), a => a.Name == "Backup");
                Assert.Equal("External", backup.SwitchName);
                Assert.Equal(1000000000L, backup.MaximumBandwidth);

                await engine.Manager.RemoveNetworkConnectionAsync(engine.Host, "Backup");

                Assert.DoesNotContain(await connector.GetVmManagementNetworkConnection(null), a => a.Name == "Backup");
            }
        }
    }
}
