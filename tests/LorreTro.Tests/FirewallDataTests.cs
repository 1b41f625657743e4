using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using LorreTro.VirtualFirewall.CommonDataTypes;
using Xunit;

namespace LorreTro.Tests
{
    public class FirewallDataTests
    {
        // A Wednesday, ahead of the clock, so CalculateNextTime counts from it and not from now.
        private static readonly DateTime Start = new DateTime(2101, 6, 1, 10, 0, 0);

        private static Rule SampleRule()
        {
            var rule = new Rule(Guid.NewGuid())
            {
                VMId = Guid.NewGuid(),
                Name = "Web from office",
                Description = "office only",
                TypeOfRule = RuleTypeName.IP,
                Direction = TrafficDirection.Inbound,
                Action = RuleAction.Allow,
                Protocol = Protocol.TCP,
                LocalPorts = Port.ParsePorts("80, 443"),
                RemotePorts = Port.ParsePorts("1000-2000"),
                TargetAddressType = TargetAddressType.Broadcast
            };
            rule.SetRemoteIP(IPAddressEndpoint.ParseAddresses("10.0.0.1 - 10.0.0.9, 192.168.1.0/24, fe80::1"));
            rule.SetRemoteMAC(MACAddressEndpoint.ParseMACAddresses("00:1A:2B:3C:4D:5E"));
            rule.RemoteVMs.Add(Guid.NewGuid());
            return rule;
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void RuleDecodesFromEveryBinaryVersion(byte version)
        {
            var rule = SampleRule();
            Rule decoded;
            if (version == 3)
            {
                decoded = Rule.Deserialize(rule.SerializeToString());
            }
            else
            {
                // Versions 1 and 2 carry an Int32 priority after the Id; version 1 has no target
                // byte and says broadcast through the rule type instead.
                var data = rule.SerializeToBinary().ToList();
                data.InsertRange(21, BitConverter.GetBytes(7));
                data[4] = version;
                if (version == 1)
                    data[25] = (byte)(((int)RuleTypeName.BroadcastIP << 4) | (int)rule.Direction);
                decoded = Rule.Deserialize(data.ToArray());
            }

            Assert.Equal(rule.Id, decoded.Id);
            Assert.Equal(RuleTypeName.IP, decoded.TypeOfRule);
            Assert.Equal(TargetAddressType.Broadcast, decoded.TargetAddressType);
            Assert.Equal(rule.Direction, decoded.Direction);
            Assert.Equal(rule.Action, decoded.Action);
            Assert.Equal(rule.Protocol, decoded.Protocol);
            Assert.Equal("10.0.0.1 - 10.0.0.9, 192.168.1.0/24, fe80::1", decoded.RemoteIPs);
            Assert.Equal("00:1A:2B:3C:4D:5E", decoded.RemoteMACString);
            Assert.Equal(rule.RemoteVMs, decoded.RemoteVMs);
            Assert.Equal("80, 443", decoded.LocalPortsString);
            Assert.Equal("1000-2000", decoded.RemotePortsString);
            Assert.Equal(rule.Name, decoded.Name);
            Assert.Equal(rule.Description, decoded.Description);
        }

        [Fact]
        public void RuleOfUnknownVersionIsRefused()
        {
            var data = SampleRule().SerializeToBinary();
            data[4] = 4;
            Assert.Throws<InvalidCastException>(() => Rule.Deserialize(data));
        }

        [Fact]
        public void VMSettingsEncodeAndDecode()
        {
            var settings = new VMSettings
            {
                LogLevel = LogLevel.Allowed,
                LogRetentionDays = 30,
                LogRecordsCount = 500,
                ReceiveBandwidth = 1000000,
                SendBandwidth = 2000000,
                IDSLogRetentionDays = 5,
                IDSLogRecordsCount = 50,
                Description = "web front",
                IPAddressesDefined = true,
                IPAddresses = new List<IPAddress> { IPAddress.Parse("10.0.0.5"), IPAddress.Parse("fe80::5") }
            };

            var decoded = VMSettings.DeserializeOrNew(settings.SerializeToString());

            Assert.True(decoded == settings);
            Assert.Equal(settings.IPAddressesString, decoded.IPAddressesString);
            // The address lists compare as sets.
            decoded.IPAddresses.Reverse();
            Assert.True(decoded == settings);
            decoded.IPAddresses.RemoveAt(0);
            Assert.False(decoded == settings);
        }

        private static string ParseTyped(string kind, string text)
        {
            switch (kind)
            {
                case "ip": return string.Join(", ", IPAddressEndpoint.ParseAddresses(text));
                case "port": return string.Join(", ", Port.ParsePorts(text));
                default: return string.Join(", ", MACAddressEndpoint.ParseMACAddresses(text));
            }
        }

        [Theory]
        [InlineData("ip", "10.0.0.1,10.0.0.1-10.0.0.9", "10.0.0.1, 10.0.0.1 - 10.0.0.9")]
        [InlineData("ip", "192.168.1.0/24, 192.168.1.0/255.255.255.0", "192.168.1.0/24, 192.168.1.0/255.255.255.0")]
        [InlineData("ip", "any", "")]
        [InlineData("port", "80, 2000 - 1000", "80, 1000-2000")]
        [InlineData("port", "All", "0-65535")]
        [InlineData("mac", "00:1a:2b:3c:4d:5e, 001A2B3C4D5F", "00:1A:2B:3C:4D:5E, 00:1A:2B:3C:4D:5F")]
        [InlineData("mac", "00:1A:2B:3C:4D:00 - 00:1A:2B:3C:4D:FF", "00:1A:2B:3C:4D:00 - 00:1A:2B:3C:4D:FF")]
        public void TypedAddressesAndPortsParse(string kind, string text, string shown)
        {
            Assert.Equal(shown, ParseTyped(kind, text));
        }

        [Theory]
        [InlineData("ip", "10.0.0.1, 10.0.0.300", typeof(ArgumentException))]
        [InlineData("ip", "10.0.0.1 - ", typeof(ArgumentException))]
        [InlineData("ip", "10.0.0.0/abc", typeof(ArgumentException))]
        [InlineData("port", "80, http", typeof(FormatException))]
        [InlineData("port", "70000", typeof(OverflowException))]
        [InlineData("mac", "00-1A-2B-3C-4D-5E", typeof(ArgumentException))]
        [InlineData("mac", "00:1A:2B:3C:4D", typeof(ArgumentException))]
        public void BadTypedEntryIsRefused(string kind, string text, Type error)
        {
            Assert.Throws(error, () => ParseTyped(kind, text));
        }

        [Fact]
        public void AddressesWithOtherPrefixesDiffer()
        {
            var endpoints = IPAddressEndpoint.ParseAddresses("10.0.0.0/24, 10.0.0.0/24, 10.0.0.0/16");
            Assert.Equal(endpoints[0], endpoints[1]);
            Assert.NotEqual(endpoints[0], endpoints[2]);
        }

        private static Schedule PackedAndUnpacked(RecurrencePattern pattern, DateTime? end = null)
        {
            var schedule = new Schedule("scan", "weekly scan")
            {
                StartDateTime = Start,
                EndDateTime = end,
                Definition = new ScheduleDefinition { Item = pattern }
            };
            return Schedule.Unpack(schedule.Pack());
        }

        private static DaysOfWeekSelector Days(DayOfWeek day)
        {
            return new DaysOfWeekSelector { Monday = day == DayOfWeek.Monday, Friday = day == DayOfWeek.Friday };
        }

        public static IEnumerable<object[]> Recurrences()
        {
            yield return new object[] { new WeeklyRecurrence { WeeksInterval = 1, DaysOfWeek = Days(DayOfWeek.Friday) }, new DateTime(2101, 6, 3, 10, 0, 0) };
            yield return new object[] { new WeeklyRecurrence { WeeksInterval = 2, DaysOfWeek = Days(DayOfWeek.Monday) }, new DateTime(2101, 6, 13, 10, 0, 0) };
            yield return new object[] { new MonthlyRecurrence { Days = "15", MonthsOfYear = new MonthsOfYearSelector { June = true } }, new DateTime(2101, 6, 15, 10, 0, 0) };
            yield return new object[] { new MonthlyRecurrence { Days = "1-2", MonthsOfYear = new MonthsOfYearSelector { Jule = true } }, new DateTime(2101, 7, 1, 10, 0, 0) };
            yield return new object[] { new MonthlyDOWRecurrence { WhichWeek = WeekNumber.Second, WhichWeekSpecified = true, DaysOfWeek = Days(DayOfWeek.Friday), MonthsOfYear = new MonthsOfYearSelector { June = true } }, new DateTime(2101, 6, 10, 10, 0, 0) };
        }

        [Theory]
        [MemberData(nameof(Recurrences))]
        public void ScheduleComputesItsNextRun(RecurrencePattern pattern, DateTime expected)
        {
            var schedule = PackedAndUnpacked(pattern);
            Assert.Equal(expected, schedule.CalculateNextTime());
            Assert.Equal(expected, schedule.NextRunTime);
        }

        public static IEnumerable<object[]> SchedulesWithoutRun()
        {
            yield return new object[] { new WeeklyRecurrence { WeeksInterval = 1, DaysOfWeek = new DaysOfWeekSelector() }, null };
            yield return new object[] { new MonthlyRecurrence { Days = "15", MonthsOfYear = new MonthsOfYearSelector { June = true } }, new DateTime(2101, 6, 10) };
        }

        [Theory]
        [MemberData(nameof(SchedulesWithoutRun))]
        public void ScheduleWithoutARunExpires(RecurrencePattern pattern, DateTime? end)
        {
            var schedule = PackedAndUnpacked(pattern, end);
            Assert.Equal(DateTime.MaxValue, schedule.CalculateNextTime());
            Assert.Equal(SchedulingState.Expired, schedule.State);
        }

        public static IEnumerable<object[]> RecurrencesThatNeverAdvance()
        {
            yield return new object[] { new MinuteRecurrence() };
            yield return new object[] { new DailyRecurrence() };
            yield return new object[] { new WeeklyRecurrence { DaysOfWeek = new DaysOfWeekSelector() } };
        }

        [Theory]
        [MemberData(nameof(RecurrencesThatNeverAdvance))]
        public void ScheduleWithAZeroIntervalAfterARunExpires(RecurrencePattern pattern)
        {
            var schedule = PackedAndUnpacked(pattern);
            schedule.LastRunTime = Start.AddDays(-1);

            // Computed aside, so a calculation that never ends fails this test and not the run.
            var next = Task.Run(() => schedule.CalculateNextTime());
            Assert.True(next.Wait(TimeSpan.FromSeconds(10)), "the next run was still being computed");
            Assert.Equal(DateTime.MaxValue, next.Result);
            Assert.Equal(SchedulingState.Expired, schedule.State);
        }

        [Fact]
        public void ManagementServerIsFoundInTheConfiguration()
        {
            // App.config of the tests names it in its managementService section.
            Assert.Equal("mgmt-server", HostConnectionSettings.GetManagementHostConnectionSettings().HostName);
        }

        [Fact]
        public void ProductDataFolderIsNamedAfterTheProduct()
        {
            Assert.Equal(ProductConstants.CommonProductFolder, ProductInfo.ProgramDataPath);
        }

        [Fact]
        public void RuleReadsBackFromTheBytesItWrote()
        {
            var rule = SampleRule();
            var buffer = new byte[4096];
            int written = rule.SerializeToBinary(buffer, 0);

            var decoded = Rule.Deserialize(buffer.Take(written).ToArray());

            Assert.Equal(rule.Id, decoded.Id);
            Assert.Equal(rule.Description, decoded.Description);
            Assert.Equal(TargetAddressType.Broadcast, decoded.TargetAddressType);
        }
    }
}
