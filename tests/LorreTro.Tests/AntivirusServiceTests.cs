using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using DiscUtils;
using DiscUtils.Ntfs;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.Watchers;
using LorreTro.RulesManagement;
using vFWAVService;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The antivirus service started (OnStart) on a copy of the stand-in host whose VM disks, as the
    /// host makes them, are written here: test01.vhd (saved) and web01.vhdx (running) hold the EICAR
    /// test string, db01 (off) has a clean system disk and the EICAR test string on its data disk
    /// db01-data.vhdx, and the host's drive C holds one infected and one clean program. The
    /// manager's end of the log pipe collects the scans' AV log records.
    /// </summary>
    public sealed class AntivirusServiceHost : IDisposable
    {
        public static readonly Guid Test01 = new Guid("9C0E5D4A-6B7F-4A8C-9DAE-3F4A5B6C7D8E");
        public static readonly Guid Web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C");
        public static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D");
        public static readonly Guid Host = new Guid("4C4C4544-0058-4B10-8033-B7C04F503432");
        public static readonly byte[] Eicar = Encoding.ASCII.GetBytes(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");

        public readonly string Hosts = Path.Combine(Path.GetTempPath(), "avservice-" + Guid.NewGuid().ToString("N"));
        public readonly BlockingCollection<PipeMessageData> Records = new BlockingCollection<PipeMessageData>();
        private readonly PipeWatcher<PipeMessageData> manager;
        private readonly Service service = new Service();

        private class Service : AVService
        {
            public void Begin() => OnStart(null);
            public void End() => OnStop();
        }

        public AntivirusServiceHost()
        {
            string bin = Path.GetDirectoryName(new Uri(typeof(AVService).Assembly.CodeBase).LocalPath);
            Directory.CreateDirectory(Hosts);
            foreach (var f in Directory.GetFiles(Path.Combine(bin, "wmi-hosts"), "*.xml"))
                File.Copy(f, Path.Combine(Hosts, Path.GetFileName(f)));
            Environment.SetEnvironmentVariable("LORRETRO_WMI_HOSTS", Hosts);
            HostDisks.Format("test01.vhd", fs => { HostDisks.Write(fs, @"Users\guest\setup.exe", Eicar); HostDisks.Write(fs, @"Users\guest\notes.txt", new byte[] { 1 }); });
            HostDisks.Format("web01.vhdx", fs => HostDisks.Write(fs, @"Windows\evil.exe", Eicar));
            HostDisks.Format("db01.vhdx", fs => HostDisks.Write(fs, @"app.exe", new byte[] { 0x4D, 0x5A }));
            HostDisks.Format("db01-data.vhdx", fs => HostDisks.Write(fs, @"Backup\restore.exe", Eicar));
            string drive = Path.Combine(Hosts, "localhost.files", "C");
            Directory.CreateDirectory(Path.Combine(drive, "Users", "admin"));
            File.WriteAllBytes(Path.Combine(drive, "Users", "admin", "tool.exe"), Eicar);
            File.WriteAllBytes(Path.Combine(drive, "Users", "admin", "clean.exe"), new byte[] { 0x4D, 0x5A });

            manager = new PipeWatcher<PipeMessageData>(PipeNames.AVResponsePipeNameTemplate, data => Records.Add((PipeMessageData)data));
            manager.StartWatcher();
            service.Begin();
        }

        /// <summary>The AV log record of the object's scan that ends it ("completed"), waiting for it.</summary>
        public string Completed(Guid id)
        {
            var until = DateTime.Now.AddMinutes(2);
            while (Records.TryTake(out var record, until - DateTime.Now))
                if (record.VMId == id && record.LogRecordData.Contains("completed")) return record.LogRecordData;
            return null;
        }

        public void OpenVolume(string vhd, Action<NtfsFileSystem> read)
        {
            using (var disk = VirtualDisk.OpenDisk(HostDisks.Path(vhd), FileAccess.Read))
            using (var fs = new NtfsFileSystem(new VolumeManager(disk).GetLogicalVolumes()[0].Open()))
                read(fs);
        }

        public void Dispose()
        {
            service.End();
            manager.StopWatcher();
            Environment.SetEnvironmentVariable("LORRETRO_WMI_HOSTS", null);
            Directory.Delete(Hosts, true);
        }
    }

    [CollectionDefinition("AntivirusService", DisableParallelization = true)]
    public class AntivirusServiceCollection : ICollectionFixture<AntivirusServiceHost>
    {
    }

    [Collection("AntivirusService")]
    public class AntivirusServiceTests
    {
        private readonly AntivirusServiceHost av;

        // The scheduler's settings with ScanAll: no extensions, keep the checkpoint.
        private static readonly string[] ScanAll = { "", "False", "False", "True" };

        public AntivirusServiceTests(AntivirusServiceHost av)
        {
            this.av = av;
        }

        [Fact]
        public void VmScanOfAllFilesQuarantinesTheInfectedFile()
        {
            Assert.Contains(RulesManagementAPI.PerformAVAction(AntivirusServiceHost.Test01, "Start", ScanAll), new[] { "Running", "Completed" });
            string infected = av.Completed(AntivirusServiceHost.Test01);

            Assert.Matches("^Anti-Malware Scan completed. [0-9]+ files scanned, 1 threats found.", infected);
            Assert.Contains(@"Threat EICAR-Test-File (not a virus) found in \Users\guest\setup.exe.", infected.Replace('/', '\\'));
            Assert.Contains(@"moved to quarantine: galtavex.QAR\Users\guest\setup.exe", infected.Replace('/', '\\'));
            av.OpenVolume("test01.vhd", fs =>
            {
                Assert.False(fs.FileExists(@"Users\guest\setup.exe"));
                Assert.True(fs.FileExists(@"Users\guest\notes.txt"));
                Assert.Equal(AntivirusServiceHost.Eicar.Length, fs.GetFileLength(@"galtavex.QAR\Users\guest\setup.exe"));
            });
        }

        [Fact]
        public void VmScanFindsTheThreatOnItsVhdxDataDiskAndNoneOnItsCleanSystemDisk()
        {
            Assert.Contains(RulesManagementAPI.PerformAVAction(AntivirusServiceHost.Db01, "Start", ScanAll), new[] { "Running", "Completed" });
            string record = av.Completed(AntivirusServiceHost.Db01);

            Assert.Matches("^Anti-Malware Scan completed. [0-9]+ files scanned, 1 threats found.", record);
            Assert.Contains(@"found in \Backup\restore.exe.", record.Replace('/', '\\'));
            av.OpenVolume("db01-data.vhdx", fs => Assert.Equal(AntivirusServiceHost.Eicar.Length, fs.GetFileLength(@"galtavex.QAR\Backup\restore.exe")));
        }

        [Fact]
        public void RunningVmIsScannedFromACheckpointAndLeftAsItIs()
        {
            Assert.Contains(RulesManagementAPI.PerformAVAction(AntivirusServiceHost.Web01, "Start", new[] { "exe", "True", "False", "True" }), new[] { "Running", "Completed" });
            string record = av.Completed(AntivirusServiceHost.Web01);

            Assert.Matches("^Anti-Malware Scan completed. 1 files scanned, 1 threats found.", record);
            Assert.Contains("left in place: the disk is in use", record);
            av.OpenVolume("web01.vhdx", fs => Assert.True(fs.FileExists(@"Windows\evil.exe")));
        }

        [Fact]
        public void QueryAnswersTheCurrentStateOfVmAndHost()
        {
            // The host's default query ("Query||True|True|False") starts with an empty field.
            Assert.Equal("Ready", RulesManagementAPI.PerformHostAVAction(AntivirusServiceHost.Host, "Query", null));
            Assert.Equal("Ready", RulesManagementAPI.PerformAVAction(AntivirusServiceHost.Db01, "Query", null));
        }

        [Fact]
        public void HostScanRunsToCompletedAndQuarantinesOnItsDrive()
        {
            string drive = Path.Combine(av.Hosts, "localhost.files", "C");

            Assert.Contains(RulesManagementAPI.PerformHostAVAction(AntivirusServiceHost.Host, "Start", new[] { "exe", "True", "False", "True" }), new[] { "Running", "Completed" });
            string record = av.Completed(AntivirusServiceHost.Host);

            Assert.StartsWith("Anti-Malware Host Scan completed. 2 files scanned, 1 threats found.", record);
            Assert.False(File.Exists(Path.Combine(drive, "Users", "admin", "tool.exe")));
            Assert.True(File.Exists(Path.Combine(drive, "galtavex.QAR", "Users", "admin", "tool.exe")));
            Assert.True(File.Exists(Path.Combine(drive, "Users", "admin", "clean.exe")));
        }
    }
}
