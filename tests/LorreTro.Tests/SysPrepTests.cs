using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using DiscUtils;
using DiscUtils.Fat;
using DiscUtils.Ntfs;
using DiscUtils.Partitions;
using DiscUtils.Streams;
using LorreTro.SysPrepHelper;
using LorreTro.SysPrepUtils;
using LorreTro.SysPrepUtils.ConfigHelpers;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// galtavex.SysPrepHelper run as the Manager starts it (its Main with a command line, the exit code
    /// read back), and galtavex.SysPrepUtils' inventory of a VM disk made here.
    /// </summary>
    [Collection("WMI host")]
    public class SysPrepTests : IDisposable
    {
        private const string Web01 = "6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p021-" + Guid.NewGuid().ToString("N"));
        private readonly string _uid = Guid.NewGuid().ToString();

        public SysPrepTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("P021_SOURCE", null);
            Directory.Delete(_dir, true);
            File.Delete(SysPrepPrepare.GetUidProgressFileName(new Guid(_uid)));
        }

        private static int Run(params string[] args) =>
            (int)typeof(VmPrepareImage).Assembly.EntryPoint.Invoke(null, new object[] { args });

        private static int Failed(ErrorCode code) => SysPrepPrepare.ExitCodeHelper.GetFailedExitCode(code);

        [Theory]
        [InlineData("file.txt", false, 0)]
        [InlineData("new folder", true, 0)]
        [InlineData("missing.txt", false, (int)ErrorCode.SysprepCheckAccessObjectNotFoundButParentDirExists)]
        [InlineData("missing/file.txt", false, (int)ErrorCode.SysprepCheckAccessObjectNotFound)]
        public void CheckAccessFindsTheObjectOrItsParent(string name, bool createDir, int exitCode)
        {
            File.WriteAllText(Path.Combine(_dir, "file.txt"), "x");
            var path = Path.Combine(_dir, name);

            var args = new[] { "/CheckAccess", _uid, path }.Concat(createDir ? new[] { "/createDir" } : new string[0]).ToArray();

            Assert.Equal(exitCode, Run(args));
            Assert.Equal(createDir, Directory.Exists(path));
        }

        [Theory]
        [InlineData(new[] { "/CheckAccess", "{0}" }, (int)ErrorCode.SysprepInvalidCmdLineArgumentsCount)]
        [InlineData(new[] { "/CopyFile", "{0}", "source" }, (int)ErrorCode.SysprepInvalidCmdLineArgumentsCount)]
        [InlineData(new[] { "/CheckAccess", "not-a-session-id", "x" }, (int)ErrorCode.UnknownError)]
        public void BadCommandLineFails(string[] args, int exitCode)
        {
            Assert.Equal(exitCode, Run(args.Select(a => string.Format(a, _uid)).ToArray()));
        }

        [Fact]
        public void CopyFileChecksTheExpandedSourceThenCopiesThroughTheWindowsCall()
        {
            File.WriteAllText(Path.Combine(_dir, "source.bin"), "data");
            Environment.SetEnvironmentVariable("P021_SOURCE", _dir);
            var destination = Path.Combine(_dir, "copy", "target.bin");

            Assert.Equal(Failed(ErrorCode.SourceFileNotFound), Run("/CopyFile", _uid, Path.Combine(_dir, "none.bin"), destination));
            // The source is found; CopyFileEx (kernel32) is not on this machine, so the copy fails
            // with the helper's copy error, and the progress channel is reset.
            Assert.Equal(Failed(ErrorCode.CopyFilesFailed), Run("/CopyFile", _uid, Path.Combine("%P021_SOURCE%", "source.bin"), destination));
            Assert.Equal("0", File.ReadAllText(SysPrepPrepare.GetUidProgressFileName(new Guid(_uid))));
        }

        [Fact]
        public void ClusterNodeIsEvictedAndAddedAgain()
        {
            using (var hosts = new PrivateWmiHosts())
            {
                // This machine is HVNODE01, the node that answers for the cluster HVCLU01.
                File.Delete(Path.Combine(hosts.Folder, "localhost.xml"));
                var node = Path.Combine(hosts.Folder, "hvnode01.xml");
                File.WriteAllText(node, File.ReadAllText(node).Replace("ALIASES=\"", "ALIASES=\"localhost,"));

                Assert.Equal(0, Run("/RemoveNode", _uid, "HVNODE02"));
                Assert.DoesNotContain("HVNODE02", Nodes());
                Assert.Equal(Failed(ErrorCode.RemoveNodeFailed), Run("/RemoveNode", _uid, "HVNODE02"));

                Assert.Equal(0, Run("/AddNode", _uid, "hvnode02.lab.local"));
                Assert.Contains("HVNODE02", Nodes());
                Assert.Equal(Failed(ErrorCode.AddNodeFailed), Run("/AddNode", _uid, "HVNODE02"));
                Assert.Equal(Failed(ErrorCode.AddNodeFailed), Run("/AddNode", _uid, "NOSUCHHOST"));
            }
        }

        private static string[] Nodes()
        {
            using (var nodes = WmiHelper.GetLocalScope(WmiConnectionType.Cluster).GetWmiObjects("MSCluster_Node"))
                return nodes.Cast<ManagementObject>().Select(n => (string)n["Name"]).ToArray();
        }

        [Fact]
        public void InventoryFindsTheWindowsVolumeAndTheUefiBootLoader()
        {
            var vhd = Path.Combine(_dir, "gen2.vhd");
            var diskGuid = MakeDisk(vhd, true);

            var sysInfo = new SystemInformation(new[] { vhd });
            var efi = sysInfo.LogicalDrives.Values.Single(ld => ld.FileSystem != "NTFS");
            var windows = sysInfo.LogicalDrives.Values.Single(ld => ld.FileSystem == "NTFS");
            File.Delete(efi.BCDFilePath);

            Assert.Equal(SystemInformation.BootLoaderType.Uefi, efi.BootLoader);
            Assert.True(efi.BCDExists);
            Assert.True(windows.WindowsExists && windows.EFIExists);

            var system = new VmSystem(new VmDiskList(null, new[] { vhd }));
            system.DiscoverWindows(true);
            Assert.True(system.IsWindowsDetected);
            Assert.Equal(diskGuid, system.WindowsDiskGuid);
            Assert.Equal(windows.VolumeGuid, system.WindowsVolumeGuid);
            Assert.Equal("Windows", system.WindowsDir);
        }

        [Fact]
        public void DisksWithoutWindowsAreReported()
        {
            var vhd = Path.Combine(_dir, "data.vhd");
            MakeDisk(vhd, false);

            var system = new VmSystem(new VmDiskList(null, new[] { vhd }));
            Assert.Throws<BootOrSystemVolumeNotFoundException>(() => system.DiscoverWindows(true));
            system.DiscoverWindows(false);
            Assert.False(system.IsWindowsDetected);
        }

        [Fact]
        public void VmImagePrepStopsTheVmFindsWindowsOnItsVhdxAndStopsWhereTheHiveCannotBeLoaded()
        {
            using (var hosts = new PrivateWmiHosts())
            {
                // web01's system disk (VHDX) at a path of this machine, where the helper opens it
                // (no drive D: here), made by the host when it loads and written with Windows.
                var vhdx = Path.Combine(_dir, "web01.vhdx");
                var host = Path.Combine(hosts.Folder, "localhost.xml");
                File.WriteAllText(host, File.ReadAllText(host).Replace(@"D:\Hyper-V\Virtual Hard Disks\web01.vhdx", vhdx));
                MakeDisk(vhdx, true);

                // Sysprep only, no template folder. Offline hives load through advapi32
                // RegLoadKey, which this machine lacks: the run ends with the code's own error.
                Assert.Equal(Failed(ErrorCode.RegistryFileNotMounted), Run(Web01, _uid, Path.Combine(_dir, "templates"), "/SysPrepOnly"));

                using (var vm = WmiHelper.GetLocalVirtualizationScope().GetFirstWmiObject("Msvm_ComputerSystem", $"Name = '{Web01}'"))
                    Assert.Equal((ushort)3, (ushort)vm["EnabledState"]);
                // Windows was found and its hives were downloaded before the load was tried.
                Assert.True(int.Parse(File.ReadAllText(SysPrepPrepare.GetUidProgressFileName(new Guid(_uid)))) > (int)SysPrepPrepare.SysPrepareProgress.WindowsDetected);
            }
        }

        [Fact]
        public void HiveThatNoLongerFitsOnTheImageFailsTheUpload()
        {
            // The edited hive is larger than the image's free space.
            var local = Path.Combine(_dir, "SYSTEM");
            File.WriteAllBytes(local, new byte[2 * 1024 * 1024]);
            using (var fs = FatFileSystem.FormatFloppy(new MemoryStream(), FloppyDiskType.HighDensity, "IMAGE"))
            {
                Write(fs, "SYSTEM", "regf");

                Assert.ThrowsAny<IOException>(() => fs.UploadRegistryFiles(new[] { new ImageFileInfo(local, "SYSTEM") }));
            }
        }

        /// <summary>
        /// A GPT disk with an EFI system partition holding the boot configuration and a Windows data
        /// volume (withWindows), or one empty data volume; returns the disk's id. A VHD is made here,
        /// a VHDX is one the host made.
        /// </summary>
        private static Guid MakeDisk(string path, bool withWindows)
        {
            using (var disk = path.EndsWith(".vhdx") ? HostDisks.Open(path)
                : DiscUtils.Vhd.Disk.InitializeDynamic(File.Create(path), Ownership.Dispose, 32 * 1024 * 1024))
            {
                var gpt = GuidPartitionTable.Initialize(disk);
                if (withWindows)
                {
                    gpt.Create(gpt.FirstUsableSector, gpt.FirstUsableSector + 8 * 2048 - 1, GuidPartitionTypes.EfiSystem, 0, "EFI system partition");
                    using (var efi = FatFileSystem.FormatPartition(disk, 0, "SYSTEM"))
                    {
                        efi.CreateDirectory(@"EFI\Microsoft\Boot");
                        efi.CreateDirectory(@"EFI\Boot");
                        Write(efi, @"EFI\Microsoft\Boot\BCD", "regf");
                    }
                }
                gpt.Create(WellKnownPartitionType.WindowsNtfs, false);
                var data = new VolumeManager(disk).GetPhysicalVolumes().Last();
                using (var ntfs = NtfsFileSystem.Format(data, "Windows", new NtfsFormatOptions()))
                    if (withWindows)
                    {
                        ntfs.CreateDirectory(@"Windows\System32\config");
                        ntfs.CreateDirectory(@"Windows\System32\Sysprep");
                        Write(ntfs, @"Windows\System32\config\SYSTEM", "regf");
                        Write(ntfs, @"Windows\System32\config\SOFTWARE", "regf");
                        Write(ntfs, @"Windows\System32\Sysprep\sysprep.exe", "MZ");
                    }
                return gpt.DiskGuid;
            }
        }

        private static void Write(DiscFileSystem fs, string path, string text)
        {
            using (var s = fs.OpenFile(path, FileMode.Create))
            {
                var bytes = Encoding.ASCII.GetBytes(text);
                s.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
