using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LorreTro.Metro;
using LorreTro.Metro.Controls;
using LorreTro.Scanner;
using LorreTro.Scanner.Data;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// One scan of the stand-in host as the Scanner runs it (MainForm, Start Scan), on a copy of the
    /// host with a second switch named Lab[1] (a wildcard pattern to PowerShell) and its four VM
    /// disks as the host makes them, written here: test01.vhd holds the EICAR test string under
    /// Users, web01.vhdx is a clean NTFS disk, db01.vhdx has no file system, and db01's data disk
    /// db01-data.vhdx holds the EICAR test string. The anti-virus engine installs its definitions
    /// under the common application data folder (MONO_IOMAP=all, as .ci/run sets, makes its Windows
    /// paths work); folders made there are removed afterwards.
    /// </summary>
    public sealed class ScannerScan : IDisposable
    {
        private readonly string hosts = Path.Combine(Path.GetTempPath(), "scanner-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> madeFolders = new List<string>();

        public readonly MainForm Form;
        public readonly List<KeyValuePair<int, string>> Progress = new List<KeyValuePair<int, string>>();
        public readonly string NewLogText;

        // A second switch, whose filtering extension (enabled on the shipped host's switch External)
        // is disabled.
        private const string LabSwitch =
            "<INSTANCE CLASSNAME=\"Msvm_VirtualEthernetSwitch\"><PROPERTY NAME=\"Name\"><VALUE>5B6C7D8E-9F0A-4B1C-8D2E-3F4A5B6C7D8E</VALUE></PROPERTY>" +
            "<PROPERTY NAME=\"ElementName\"><VALUE>Lab[1]</VALUE></PROPERTY></INSTANCE>\n" +
            "<INSTANCE CLASSNAME=\"Msvm_EthernetSwitchExtension\"><PROPERTY NAME=\"SystemName\"><VALUE>5B6C7D8E-9F0A-4B1C-8D2E-3F4A5B6C7D8E</VALUE></PROPERTY>" +
            "<PROPERTY NAME=\"Name\"><VALUE>6D5C4B3A-2F1E-4D0C-9B8A-7F6E5D4C3B2A</VALUE></PROPERTY>" +
            "<PROPERTY NAME=\"ElementName\"><VALUE>galtavex Virtual Switch Filtering Extension</VALUE></PROPERTY>" +
            "<PROPERTY NAME=\"EnabledState\"><VALUE>3</VALUE></PROPERTY></INSTANCE>\n" +
            "<INSTANCE CLASSNAME=\"Msvm_HostedEthernetSwitchExtension\">" +
            "<PROPERTY.REFERENCE NAME=\"Antecedent\"><VALUE.REFERENCE>Msvm_VirtualEthernetSwitch.Name=\"5B6C7D8E-9F0A-4B1C-8D2E-3F4A5B6C7D8E\"</VALUE.REFERENCE></PROPERTY.REFERENCE>" +
            "<PROPERTY.REFERENCE NAME=\"Dependent\"><VALUE.REFERENCE>Msvm_EthernetSwitchExtension.SystemName=\"5B6C7D8E-9F0A-4B1C-8D2E-3F4A5B6C7D8E\"," +
            "Name=\"6D5C4B3A-2F1E-4D0C-9B8A-7F6E5D4C3B2A\"</VALUE.REFERENCE></PROPERTY.REFERENCE></INSTANCE>\n";

        public ScannerScan()
        {
            // The model: the shipped host with the second switch.
            string bin = Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath);
            Directory.CreateDirectory(hosts);
            foreach (var f in Directory.GetFiles(Path.Combine(bin, "wmi-hosts"), "*.xml"))
                File.WriteAllText(Path.Combine(hosts, Path.GetFileName(f)), File.ReadAllText(f)
                    .Replace("    <!-- ===== VM web01", LabSwitch + "    <!-- ===== VM web01"));
            Environment.SetEnvironmentVariable("LORRETRO_WMI_HOSTS", hosts);
            byte[] eicar = Encoding.ASCII.GetBytes(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");
            HostDisks.Format("test01.vhd", fs => HostDisks.Write(fs, @"Users\guest\Downloads\setup.exe", eicar));
            HostDisks.Format("web01.vhdx", fs => { HostDisks.Write(fs, @"Users\admin\tool.exe", new byte[] { 0x4D, 0x5A, 1, 2 }); HostDisks.Write(fs, @"Windows\notepad.exe", new byte[] { 0x4D, 0x5A }); });
            HostDisks.Format("db01-data.vhdx", fs => HostDisks.Write(fs, @"Backup\restore.exe", eicar));

            string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            foreach (var f in new[] { @"Gfi\GfiDefinitions", @"Gfi\GfiQuarantine", @"Gfi\GfiLogs", "Gfi" })
                if (!Directory.Exists(Path.Combine(appData, f))) madeFolders.Add(Path.Combine(appData, f));

            string log = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "galtavex.Scanner.Exceptions.log");
            long logLength = File.Exists(log) ? new FileInfo(log).Length : 0;

            Form = new MainForm();
            Form.Show();
            var label = Get<MetroLabel>(Form, "lblScanProgress");
            var bar = Get<MetroProgressBar>(Form, "pbScanProgress");
            label.TextChanged += (s, e) => Progress.Add(new KeyValuePair<int, string>(bar.Value, label.Text));
            Get<MetroButton>(Form, "btnStartStopScan").PerformClick();
            var worker = Get<Thread>(Form, "_workingThread");
            var until = DateTime.Now.AddMinutes(3);
            while (worker.IsAlive && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Application.DoEvents();

            using (var s = new FileStream(log, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                s.Position = logLength;
                NewLogText = new StreamReader(s).ReadToEnd();
            }
        }

        public static T Get<T>(object o, string field) =>
            (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        public void Dispose()
        {
            Form.Dispose();
            Environment.SetEnvironmentVariable("LORRETRO_WMI_HOSTS", null);
            Directory.Delete(hosts, true);
            foreach (var f in madeFolders.Where(Directory.Exists))
                Directory.Delete(f, true);
        }
    }

    [CollectionDefinition("Scanner", DisableParallelization = true)]
    public class ScannerCollection : ICollectionFixture<ScannerScan>
    {
    }

    [Collection("Scanner")]
    public class ScannerTests
    {
        private readonly ScannerScan scan;

        public ScannerTests(ScannerScan scan)
        {
            this.scan = scan;
        }

        private T Get<T>(string field) => ScannerScan.Get<T>(scan.Form, field);

        [Fact]
        public void WindowShowsTheHostsOsWithItsHyperVRole()
        {
            string line = Get<MetroLabel>("lblWindowsVersion").Text;

            Assert.Contains("running Microsoft Windows Server 2016 Datacenter", line);
            Assert.EndsWith(", Hyper-V Role is enabled", line);
        }

        [Fact]
        public void ScanRunsToItsEndAndKeepsTheBarBelow100Before()
        {
            var last = scan.Progress.Last();

            Assert.StartsWith("Scan finished!", last.Value);
            Assert.All(scan.Progress.Where(p => p.Key >= 100), p => Assert.StartsWith("Scan finished!", p.Value));
            Assert.Contains(scan.Progress, p => p.Value.StartsWith("Scanning virtual disk") && p.Key > 32);
        }

        [Fact]
        public void FirewallTileCountsTheSwitchWithoutTheEnabledExtension()
        {
            var rows = Get<ScannerReport.FirewallingDataTable>("_dtFirewalling").Rows.Cast<DataRow>()
                .ToDictionary(r => (string)r["switch"], r => (string)r["state"]);

            // No edition of the vendor's product is installed here: one issue, not protected.
            Assert.Equal(1, Get<MetroTile>("mtVMFirewalling").TileCount);
            Assert.Equal(MetroColorStyle.Magenta, Get<MetroTile>("mtVMFirewalling").Style);
            Assert.Equal("Secured", rows["External"]);
            Assert.Equal("Disabled", rows["Lab[1]"]);
        }

        [Fact]
        public void StopDuringAScanEndsItWithinSecondsWithoutAbortingTheWorker()
        {
            using (var form = new MainForm())
            {
                form.Show();
                var label = ScannerScan.Get<MetroLabel>(form, "lblScanProgress");
                var texts = new List<string>();
                label.TextChanged += (s, e) => texts.Add(label.Text);
                var button = ScannerScan.Get<MetroButton>(form, "btnStartStopScan");
                button.PerformClick();
                var worker = ScannerScan.Get<Thread>(form, "_workingThread");
                var until = DateTime.Now.AddMinutes(1);
                while (!texts.Contains("Analyzing if VMs are firewalled and protected") && DateTime.Now < until)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                var stop = System.Diagnostics.Stopwatch.StartNew();
                button.PerformClick();
                stop.Stop();
                while (worker.IsAlive && DateTime.Now < until)
                    Application.DoEvents();
                Application.DoEvents();

                Assert.True(stop.Elapsed < TimeSpan.FromSeconds(5), "Stop took " + stop.Elapsed);
                Assert.DoesNotContain("System scan was interrupted...", texts);
                Assert.Equal("Interrupted ...", texts.Last());
                Assert.Equal("Start Scan", button.Text);
            }
        }

        [Fact]
        public void CommandErrorIsThrownWithItsMessage()
        {
            using (var shell = new ShellAdapter(null, null, null))
                Assert.Equal("Hyper-V was unable to find a virtual switch with name \"Lab1\".", Assert.Throws<Exception>(() => shell.GetExtensions("Lab1")).Message);
        }

        [Fact]
        public void VmDiskHoldingEicarIsInfectedOnceAndCleanOnesAreNot()
        {
            string av = Get<string>("avState");
            string statistics = av.Substring(av.IndexOf("Scan statistics:", StringComparison.Ordinal));

            Assert.Contains("Overall found 2 viruses", statistics);
            Assert.Contains("test01.vhd", statistics);
            Assert.Contains(@"Users\guest\Downloads\setup.exe", statistics.Replace('/', '\\'));
            Assert.DoesNotContain("web01.vhdx", statistics);
            Assert.DoesNotContain("db01.vhdx", statistics);
            // One issue as no edition is installed, one per infection.
            Assert.Equal(3, Get<MetroTile>("mtVirusProtection").TileCount);
        }

        [Fact]
        public void EicarOnDb01sVhdxDataDiskIsFoundAndTheDiskNamed()
        {
            string av = Get<string>("avState");
            string statistics = av.Substring(av.IndexOf("Scan statistics:", StringComparison.Ordinal)).Replace('/', '\\');

            Assert.Matches(@"Virtual disk: .*\\db01-data\.vhdx\s+=+\s+Volume: .*\s+File: .*Backup\\restore\.exe", statistics);
        }

        [Fact]
        public void UnreadableVmVolumeIsLoggedAndTheScanGoesOn()
        {
            Assert.Contains("DiscUtils.Ntfs.NtfsFileSystem", scan.NewLogText);
            Assert.Contains("test01.vhd", Get<string>("avState"));
        }

        [Fact]
        public void ReportHoldsTheScansRowsInTheTilesColours()
        {
            var report = Get<ScannerReport>("_scannerReport");
            var globals = report.ReportGlobals.Rows.Cast<ScannerReport.ReportGlobalsRow>().Single();

            Assert.Equal("#d11141", globals.FWColor);
            Assert.Equal("#d11141", globals.AVColor);
            Assert.Equal(Get<MetroTile>("mtPerformance").Style == MetroColorStyle.Green ? "#8ebc00" : "#ffc425", globals.PerfColor);
            Assert.Equal("3", globals.AVIssues);
            Assert.Contains("Overall found 2 viruses", globals.AVSummary);
            Assert.Equal(2, report.Firewalling.Rows.Count);
            Assert.Single(report.Performance.Rows);
            Assert.All(report.NetworkPerformance.Rows.Cast<ScannerReport.UnitPerformanceRow>(), r => Assert.EndsWith("%", r.Usage));
        }
    }
}
