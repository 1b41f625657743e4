using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Security;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.CommonHelpers.Watchers;
using Xunit;
using DiagnosticLogger = LorreTro.VirtualFirewall.Diagnostic.Logging.Logger;
using Port = LorreTro.VirtualFirewall.CommonDataTypes.Port;

namespace LorreTro.Tests
{
    [Collection("WMI host")]
    public class CommonHelpersTests
    {
        [Fact]
        public void HostListsItsVirtualMachines()
        {
            // HyperVInformation first checks the host's RPC endpoint mapper port, which Windows
            // answers on; here a listener stands in for it.
            using (new PrivateWmiHosts())
            {
                var rpc = new TcpListener(IPAddress.Loopback, 135);
                rpc.Start();
                try
                {
                    var host = new HyperVInformation(new HostConnectionSettings("localhost"));
                    var vms = host.GetVMList(5000);

                    Assert.True(host.IsAccessible);
                    Assert.Equal(new[] { "db01", "test01", "web01" }, vms.Select(vm => vm.Name).OrderBy(n => n));
                    var db01 = vms.Single(vm => vm.Name == "db01");
                    Assert.Equal(new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D"), db01.Id);
                    Assert.Same(host, db01.HVInfo);
                    // The MAC addresses of a running machine's adapters; one that is off has none.
                    Assert.Equal("00155D010A01", vms.Single(vm => vm.Name == "web01").LanEndpointInformation.Single().MACAddress);
                    Assert.Null(db01.LanEndpointInformation);
                }
                finally
                {
                    rpc.Stop();
                }
            }
        }

        [Fact]
        public void ALocalScopeWithALoginFindsItsVirtualMachine()
        {
            // Windows refuses a login on a local connection; the scope connects as this user.
            using (new PrivateWmiHosts())
            {
                var scope = new ManagementScope(@"\\localhost\root\virtualization\v2",
                    WMIHelper.CreateConnectionOptions(@"LAB\Administrator", new SecureString()));

                using (var vm = WMIHelper.GetVM(scope, new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D")))
                    Assert.Equal("db01", vm["ElementName"]);
            }
        }

        [Fact]
        public void PipeMessageReachesTheWatcher()
        {
            var pipeName = "vFW_Test_" + Guid.NewGuid().ToString("N");
            var received = new BlockingCollection<PipeMessageData>();
            var vmId = Guid.NewGuid();
            using (var watcher = new PipeWatcher<PipeMessageData>(pipeName, data => received.Add((PipeMessageData)data)))
            {
                watcher.StartWatcher();
                PipeHelper<PipeMessageData>.SendMessage(pipeName,
                    new PipeMessageData(PipeMessageData.TypeOfData.RulesModification) { VMId = vmId, Information = "rules changed" });

                PipeMessageData message;
                Assert.True(received.TryTake(out message, 30000));
                Assert.Equal(PipeMessageData.TypeOfData.RulesModification, message.DataType);
                Assert.Equal(vmId, message.VMId);
                Assert.Equal("rules changed", message.Information);
                watcher.StopWatcher();
            }
        }

        private sealed class Collector : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { Lines.Add(message); }
        }

        [Fact]
        public void MessageToAMissingPipeIsLoggedNotThrown()
        {
            // The installer collects diagnostics the same way: a trace source named after the
            // category, added to the log writer.
            var source = new TraceSource("Diagnostic", SourceLevels.Warning);
            var collector = new Collector();
            source.Listeners.Clear();
            source.Listeners.Add(collector);
            DiagnosticLogger.Writer.AddSource(source);
            try
            {
                PipeHelper<PipeMessageData>.SendMessage("vFW_Test_" + Guid.NewGuid().ToString("N"),
                    new PipeMessageData(PipeMessageData.TypeOfData.VMSettings), 300);
            }
            finally
            {
                DiagnosticLogger.Writer.ResetSources();
            }

            Assert.Contains(collector.Lines, line => line.Contains("Unable to open named pipe"));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void SettingsBackupKeepsRulesSettingsAndState(byte version)
        {
            // What the host service saves in the VM and the rules database restores after a
            // migration. Version 1 backups carry no state.
            var rule = new Rule(Guid.NewGuid())
            {
                Name = "Web",
                Description = "office",
                Priority = 7,
                TypeOfRule = RuleTypeName.IP,
                Direction = TrafficDirection.Inbound,
                Action = RuleAction.Allow,
                Protocol = CommonNames.ProtocolName.TCP,
                LocalPorts = Port.ParsePorts("80, 443"),
                RemotePorts = Port.ParsePorts("1000-2000")
            };
            rule.SetRemoteIP(IPAddressEndpoint.ParseAddresses("10.0.0.1 - 10.0.0.9, 192.168.1.0/255.255.255.0"));
            rule.SetRemoteMAC(MACAddressEndpoint.ParseMACAddresses("00:1A:2B:3C:4D:5E, 00:1A:2B:00:00:00 - 00:1A:2B:FF:FF:FF"));
            rule.RemoteVMs.Add(Guid.NewGuid());
            var settings = new VMSettings { LogLevel = LogLevel.Allowed, LogRetentionDays = 30, LogRecordsCount = 500, Description = "web front" };
            var state = new VMState { IsMonitored = true, AVCheckEnabled = true };
            var backup = new VMSettingsBackup(new List<Rule> { rule }, settings, state);

            var data = Convert.FromBase64String(backup.SerializeToString());
            if (version == 1)
            {
                int stateAt = 1 + settings.GetSerializedSize();
                data = data.Take(stateAt).Concat(data.Skip(stateAt + state.GetSerializedSize())).ToArray();
                data[0] = 1;
            }
            var decoded = VMSettingsBackup.Deserialize(Convert.ToBase64String(data));

            Assert.True(decoded.Settings == settings);
            Assert.Equal(version == 2, decoded.VMState.IsMonitored);
            Assert.Equal(version == 2, decoded.VMState.AVCheckEnabled);
            var back = decoded.RulesList.Single();
            Assert.Equal(rule.Id, back.Id);
            Assert.Equal(7, back.Priority);
            Assert.Equal(RuleTypeName.IP, back.TypeOfRule);
            Assert.Equal(TrafficDirection.Inbound, back.Direction);
            Assert.Equal(RuleAction.Allow, back.Action);
            Assert.Equal(CommonNames.ProtocolName.TCP, back.Protocol);
            Assert.Equal(rule.RemoteIPs, back.RemoteIPs);
            Assert.Equal(rule.RemoteMACString, back.RemoteMACString);
            Assert.Equal(rule.RemoteVMs, back.RemoteVMs);
            Assert.Equal(rule.LocalPortsString, back.LocalPortsString);
            Assert.Equal(rule.RemotePortsString, back.RemotePortsString);
            Assert.Equal("Web", back.Name);
            Assert.Equal("office", back.Description);
        }

        [Fact]
        public void ConfigurationFileSettingsAndTemplateRules()
        {
            var path = Path.Combine(Path.GetTempPath(), "p036-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path,
                "<configuration><settings><setting key=\"ScanAll\" value=\"False\" /></settings>" +
                "<TemplateRules><Rule Name=\"RDP\" Description=\"remote desktop\" Protocol=\"6\" LocalPorts=\"3389\" Priority=\"3\" /></TemplateRules>" +
                "</configuration>");
            try
            {
                using (var configuration = ConfigHelper.GetSecurityManagerConfiguration(path))
                {
                    Assert.Equal("False", configuration["scanall"]);
                    Assert.Null(configuration["ExtensionsForScan"]);
                    configuration["ExtensionsForScan"] = "exe;dll";
                    var template = configuration.GetTemplateRules().Single();
                    Assert.Equal("RDP", template.Name);
                    Assert.Equal(CommonNames.ProtocolName.TCP, template.Protocol);
                    Assert.Equal("3389", template.LocalPortsString);
                    Assert.Equal(3, template.Priority);
                }
                using (var reread = ConfigHelper.GetSecurityManagerConfiguration(path))
                {
                    Assert.Equal("exe;dll", reread["ExtensionsForScan"]);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
