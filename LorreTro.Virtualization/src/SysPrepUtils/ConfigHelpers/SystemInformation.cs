#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using LorreTro.Helpers;
using LorreTro.ImageTools;
using LorreTro.ImageTools.Fat;
using LorreTro.ImageTools.Ntfs;
using LorreTro.ImageTools.Partitions;
using LorreTro.Virtualization.SysPrepUtils.BCD;
using Log = log4net.ILog;
using LogManager = log4net.LogManager;

namespace LorreTro.Virtualization.SysPrepUtils.ConfigHelpers
{
	/// <summary>
	/// Provides high level representation of system information.
	/// </summary>
	public class SystemInformation
	{
		/// <summary>
		/// Type string written for GPT basic-data partitions in place of the library's type text;
		/// PopulatePartition compares against this exact value to find the Windows data volume, so
		/// both sides must keep using this constant.
		/// </summary>
		private const string GuidPartitionTableTag = "GPT: Basic Data";
		#region fields

		private static readonly Log Log = LogManager.GetLogger(global::System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// System Information.
		/// </summary>
		public System CoreSystem;

		/// <summary>
		/// Network connectivity of the source NIC as reported by VMM.
		/// </summary>
		public VMMNetworkConnectivity NICConnectedToVMM;

		/// <summary>
		/// IDE controllers in the source box indexed by PNPDeviceID.
		/// </summary>
		public Dictionary<string, Controller> IDEControllers = new Dictionary<string, Controller>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// SCSI controllers in the source box indexed by PNPDeviceID.
		/// </summary>
		public Dictionary<string, Controller> SCSIControllers = new Dictionary<string, Controller>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// NetworkAdaptersMaxIndex
		/// </summary>
		public int NetworkAdaptersMaxIndex = -1;

		/// <summary>
		/// NetworkAdapters indexed by MAC Address.
		/// </summary>
		public Dictionary<string, NetworkAdapter> NetworkAdapters = new Dictionary<string, NetworkAdapter>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// CDRoms indexed by drive letter.
		/// </summary>
		public Dictionary<string, CDRom> CDRoms = new Dictionary<string, CDRom>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Run sections indexed by name.
		/// </summary>
		public Dictionary<string, RunSection> RunSections = new Dictionary<string, RunSection>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Services in the source box indexed by service name.
		/// </summary>
		public Dictionary<string, Service> Services = new Dictionary<string, Service>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Drivers in the source box indexed by driver name.
		/// </summary>
		public Dictionary<string, Service> Drivers = new Dictionary<string, Service>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// System service file files in the source box indexed by file name.
		/// </summary>
		public Dictionary<string, File> SystemFiles = new Dictionary<string, File>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Drivers files in the source box indexed by file name.
		/// </summary>
		public Dictionary<string, File> DriverFiles = new Dictionary<string, File>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Drivers cache files in the source box indexed by file name.
		/// </summary>
		public Dictionary<string, File> DriverCacheFiles = new Dictionary<string, File>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Physical disks in source box (sorted by DeviceID)
		/// </summary>
		public SortedList<int, Disk> Disks = new SortedList<int, Disk>();

		/// <summary>
		/// Logical disk indexed by VolumeGuid.
		/// </summary>
		public Dictionary<string, LogicalDrive> RemovableDrives = new Dictionary<string, LogicalDrive>();

		/// <summary>
		/// Logical disk indexed by VolumeGuid.
		/// </summary>
		public Dictionary<string, LogicalDrive> LogicalDrives = new Dictionary<string, LogicalDrive>();

		/// <summary>
		/// Mounted devices, typically '\??\Volume{GUID}' or '\DosDevices\C:'
		/// </summary>
		public Dictionary<string, MountedDevice> MountedDevices = new Dictionary<string, MountedDevice>();

		internal readonly FancyDictionary rawOS = new FancyDictionary();
		internal readonly FancyDictionary rawHALType = new FancyDictionary();
		internal readonly FancyDictionary rawHALVersion = new FancyDictionary();
		internal readonly FancyDictionary rawComputer = new FancyDictionary();
		internal readonly FancyDictionary rawProcessor = new FancyDictionary();
		internal readonly FancyDictionary rawBIOS = new FancyDictionary();
		internal readonly List<FancyDictionary> rawDriverFile = new List<FancyDictionary>();
		internal readonly List<FancyDictionary> rawSystemFile = new List<FancyDictionary>();
		internal readonly List<FancyDictionary> rawDriverCacheFile = new List<FancyDictionary>();
		internal readonly List<FancyDictionary> rawVideo = new List<FancyDictionary>();
		internal readonly List<FancyDictionary> rawParallelPort = new List<FancyDictionary>();
		internal readonly List<FancyDictionary> rawSerialPort = new List<FancyDictionary>();
		internal readonly List<FancyDictionary> rawSound = new List<FancyDictionary>();
		internal readonly List<FancyDictionary> rawCDRom = new List<FancyDictionary>();
		internal readonly List<FancyDictionary> rawService = new List<FancyDictionary>();
		internal readonly List<FancyDictionary> rawDriver = new List<FancyDictionary>();
		internal readonly List<List<FancyDictionary>> rawQuickFixSection = new List<List<FancyDictionary>>();
		internal readonly List<List<FancyDictionary>> rawIDEController = new List<List<FancyDictionary>>();
		internal readonly List<List<FancyDictionary>> rawSCSIController = new List<List<FancyDictionary>>();
		internal readonly List<List<AggregateList>> rawDisk = new List<List<AggregateList>>();
		internal readonly List<FancyDictionary> rawRunSection = new List<FancyDictionary>();
		internal readonly List<FancyDictionary> rawLogicalDrive = new List<FancyDictionary>();
		internal readonly List<FancyDictionary> rawNetworkAdapter = new List<FancyDictionary>();

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemInformation" /> class.
		/// </summary>
		/// <param name="root">The _MachineInfo.Root reference.</param>
		public SystemInformation(Root root)
		{
			// Any non-empty encoding name from the root makes every raw section be populated with
			// encoding applied.
			bool hasEncoding = !String.IsNullOrEmpty(root.GetEncoding());
			Utils.Populate(root.OS, rawOS, hasEncoding);
			Utils.Populate(root.HALType, rawHALType, hasEncoding);
			Utils.Populate(root.HALVersion, rawHALVersion, hasEncoding);
			Utils.Populate(root.Computer, rawComputer, hasEncoding);
			Utils.Populate(root.Processor, rawProcessor, hasEncoding);
			Utils.Populate(root.BIOS, rawBIOS, hasEncoding);
			Utils.Populate(root.DriverFiles, rawDriverFile, hasEncoding);
			Utils.Populate(root.SystemFiles, rawSystemFile, hasEncoding);
			Utils.Populate(root.DriverCacheFiles, rawDriverCacheFile, hasEncoding);
			Utils.Populate(root.Video, rawVideo, hasEncoding);
			Utils.Populate(root.ParallelPort, rawParallelPort, hasEncoding);
			Utils.Populate(root.SerialPort, rawSerialPort, hasEncoding);
			Utils.Populate(root.Sound, rawSound, hasEncoding);
			Utils.Populate(root.CDRom, rawCDRom, hasEncoding);
			Utils.Populate(root.Service, rawService, hasEncoding);
			Utils.Populate(root.Driver, rawDriver, hasEncoding);
			Utils.Populate(root.QuickFixSection, rawQuickFixSection, hasEncoding);
			Utils.Populate(root.IDEController, rawIDEController, hasEncoding);
			Utils.Populate(root.SCSIController, rawSCSIController, hasEncoding);
			Utils.Populate(root.Disk, rawDisk, hasEncoding);
			Utils.Populate(root.RunSection, rawRunSection, hasEncoding);
			Utils.Populate(root.LogicalDrive, rawLogicalDrive, hasEncoding);
			Utils.Populate(root.NetworkAdapter, rawNetworkAdapter, hasEncoding);

			// System reads the raw dictionaries, so it must come after all Populate calls.
			CoreSystem = new System(this);
			PopulateControllers(rawIDEController, IDEControllers);
			PopulateControllers(rawSCSIController, SCSIControllers);
			PopulateCDRoms();
			PopulateNetworkAdapters();
			NICConnectedToVMM = (null != root.OfflineConnectivityInfo)
								? new VMMNetworkConnectivity(root.OfflineConnectivityInfo)
								: null;
			// Logical drives before disks, as PopulatePartition looks volumes up in LogicalDrives.
			PopulateLogicalDrives();
			PopulateDisks();
			PopulateFiles();
			PopulateServices();
			PopulateDrivers();
			PopulateRunSection();
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		public SystemInformation(IEnumerable<string> vhdDisks)
		{
			// reset all
			IDEControllers = new Dictionary<string, Controller>(StringComparer.InvariantCultureIgnoreCase);
			SCSIControllers = new Dictionary<string, Controller>(StringComparer.InvariantCultureIgnoreCase);
			NetworkAdaptersMaxIndex = -1;
			NetworkAdapters = new Dictionary<string, NetworkAdapter>(StringComparer.InvariantCultureIgnoreCase);
			CDRoms = new Dictionary<string, CDRom>(StringComparer.InvariantCultureIgnoreCase);
			RunSections = new Dictionary<string, RunSection>(StringComparer.InvariantCultureIgnoreCase);
			Services = new Dictionary<string, Service>(StringComparer.InvariantCultureIgnoreCase);
			Drivers = new Dictionary<string, Service>(StringComparer.InvariantCultureIgnoreCase);
			SystemFiles = new Dictionary<string, File>(StringComparer.InvariantCultureIgnoreCase);
			DriverFiles = new Dictionary<string, File>(StringComparer.InvariantCultureIgnoreCase);
			DriverCacheFiles = new Dictionary<string, File>(StringComparer.InvariantCultureIgnoreCase);
			Disks = new SortedList<int, Disk>();
			RemovableDrives = new Dictionary<string, LogicalDrive>();
			LogicalDrives = new Dictionary<string, LogicalDrive>();
			MountedDevices = new Dictionary<string, MountedDevice>();

			rawOS = new FancyDictionary();
			rawHALType = new FancyDictionary();
			rawHALVersion = new FancyDictionary();
			rawComputer = new FancyDictionary();
			rawProcessor = new FancyDictionary();
			rawBIOS = new FancyDictionary();
			rawDriverFile = new List<FancyDictionary>();
			rawSystemFile = new List<FancyDictionary>();
			rawDriverCacheFile = new List<FancyDictionary>();
			rawVideo = new List<FancyDictionary>();
			rawParallelPort = new List<FancyDictionary>();
			rawSerialPort = new List<FancyDictionary>();
			rawSound = new List<FancyDictionary>();
			rawCDRom = new List<FancyDictionary>();
			rawService = new List<FancyDictionary>();
			rawDriver = new List<FancyDictionary>();
			rawQuickFixSection = new List<List<FancyDictionary>>();
			rawIDEController = new List<List<FancyDictionary>>();
			rawSCSIController = new List<List<FancyDictionary>>();
			rawDisk = new List<List<AggregateList>>();
			rawRunSection = new List<FancyDictionary>();
			rawLogicalDrive = new List<FancyDictionary>();
			rawNetworkAdapter = new List<FancyDictionary>();

			// The index advances for every path, even unpartitioned disks that add nothing, so a
			// disk's Index is its position in the input list.
			int diskIndex = 0;

			foreach (string vhdDisk in vhdDisks)
			{
				FancyDictionary disk = new FancyDictionary();

				Log.DebugFormat("Try to open vhd(x) disk: '{0}'", vhdDisk);
				using (VirtualDisk vDisk = VirtualDisk.OpenDisk(vhdDisk, FileAccess.Read))
				{
					// disk properties
					disk.Add("Index", diskIndex.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
					disk.Add("Signature", vDisk.Signature.ToString(global::System.Globalization.CultureInfo.InvariantCulture));

					if (vDisk.IsPartitioned)
					{
						int partitionIndex = 0;
						PartitionTable partitionTable = vDisk.Partitions;
						Log.DebugFormat("Opened partitioned disk with signature: '{0}'", vDisk.Signature.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
						MyGuid diskGuid = new MyGuid(partitionTable.DiskGuid, MyGuid.ToGuid(vDisk.Signature));
						disk.Add("GUID", diskGuid.ToString("B"));

						// Only MBR and GPT tables are handled; any other table type stops the
						// whole scan.
						if (!(partitionTable is BiosPartitionTable) && !(partitionTable is GuidPartitionTable))
							throw new NotSupportedException("Not supported partition table type");

						// this is outer collection of all partitions. In this collection we store partition property dictionaries and their leaves
						Dictionary<PartitionInfo, KeyValuePair<FancyDictionary, List<FancyDictionary>>> partitionWithLeaves =
							new Dictionary<PartitionInfo, KeyValuePair<FancyDictionary, List<FancyDictionary>>>();
						List<FancyDictionary> partitionList = new List<FancyDictionary>();

						foreach (PartitionInfo partition in partitionTable.Partitions)
						{
							// try to mimic MBR and GPT structure, which are differ slightly. Although WMI disk report boot sector type in partition property.
							BiosPartitionInfo biosPartition = partition as BiosPartitionInfo;
							GuidPartitionInfo guidPartition = partition as GuidPartitionInfo;
							FancyDictionary part = new FancyDictionary();
							bool efiSystem = guidPartition != null && guidPartition.GuidType == GuidPartitionTypes.EfiSystem;
							bool basicData = guidPartition != null && guidPartition.GuidType == GuidPartitionTypes.WindowsBasicData;
							part.Add("Index", partitionIndex.ToString(global::System.Globalization.CultureInfo.InvariantCulture));

							// MBR disk has only index of disk it resides, whereas GPT partition has its guid and disk index in the fields below
							part.Add("DiskIndex", diskIndex.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
							// Partition GUID uses the same product of disk Data1 and byte offset
							// as the volume GUID, e.g. Data1 = 3, FirstSector = 2048, SectorSize =
							// 512 gives 3145728.
							MyGuid partitionGuid = new MyGuid(partition.GuidType, MyGuid.ToGuid((ulong)diskGuid.Data1 * ((ulong)partition.FirstSector * (ulong)vDisk.SectorSize)));
							part.Add("Guid", partitionGuid.ToGuid().ToString("B"));
							part.Add("DiskGuid", diskGuid.ToGuid().ToString("B"));
							part.Add("Type", (basicData) ? GuidPartitionTableTag : partition.TypeAsString);
							// Size in bytes, e.g. 204800 sectors of 512 bytes gives 104857600.
							part.Add("Size", ((ulong)partition.SectorCount * (ulong)vDisk.Geometry.BytesPerSector).ToString(global::System.Globalization.CultureInfo.InvariantCulture));
							part.Add("StartingOffset", ((ulong)partition.FirstSector * (ulong)vDisk.Geometry.BytesPerSector).ToString(global::System.Globalization.CultureInfo.InvariantCulture));
							// A partition counts as bootable when it is an EFI system partition on
							// GPT or the active entry on MBR.
							bool boot = (efiSystem || (biosPartition != null && biosPartition.IsActive));
							part.Add("Bootable", boot.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
							partitionList.Add(part);

							// try to determine the type of the bootloader
							BootLoaderType bootLoaderType = BootLoaderType.Unknown;

							if (boot)
							{
								if (efiSystem)
								{
									bootLoaderType = BootLoaderType.Uefi;
								}
								else
								{
									using (SparseStream s = partition.Open())
									{
										int bytesPerSector = vDisk.Geometry.BytesPerSector;
										byte[] buffer = new byte[bytesPerSector];
										// Reads the partition's first sector and searches it as
										// ASCII for the loader name in upper case, since the name
										// appears in upper case in the boot sector. A match for
										// bootmgr wins over NTLDR.
										s.Read(buffer, 0, bytesPerSector);

										// In NT serie, MBR is not protected by overlapping first partition/volume...
										string mbrString = global::System.Text.Encoding.ASCII.GetString(buffer);

										// UPPER is important here !
										if (mbrString.Contains("bootmgr".ToUpper()))
										{
											bootLoaderType = BootLoaderType.Bootmgr;
										}
										else if (mbrString.Contains("NTLDR".ToUpper()))
										{
											bootLoaderType = BootLoaderType.Ntldr;
										}
									}
								}

								Log.DebugFormat("Partition loader type: '{0}'", bootLoaderType);
							}

							// never mind if that's bootable partition (there is may be none, but it doesn't break anything)
							part.Add("BootSectorType", bootLoaderType.ToString());

							partitionWithLeaves.Add(partition, new KeyValuePair<FancyDictionary, List<FancyDictionary>>(part, new List<FancyDictionary>()));

							// just increment counter
							++partitionIndex;
						}

						bool efiExists = false;
						VolumeManager volumeManager = new VolumeManager(vDisk);

						foreach (PhysicalVolumeInfo vol in volumeManager.GetPhysicalVolumes())
						{
							// try to mimic VolumeGuid, which is used in MountedDevices registry hive
							MyGuid volumeGuid = new MyGuid(vol.PartitionIdentity, MyGuid.ToGuid((ulong)diskGuid.Data1 * ((ulong)vol.Partition.FirstSector * (ulong)vDisk.SectorSize)));
							// Unlike the volume GUID, this one uses only the byte offset, without
							// the disk's Data1 factor.
							MyGuid partitionGuid = new MyGuid(vol.PartitionIdentity, MyGuid.ToGuid((ulong)vol.Partition.FirstSector * (ulong)vDisk.SectorSize));
							FancyDictionary volume = new FancyDictionary();
							bool efiSystem = vol.Partition.GuidType == GuidPartitionTypes.EfiSystem;
							bool basicData = vol.Partition.GuidType == GuidPartitionTypes.WindowsBasicData;
							bool windowsExists = false;
							bool bcdExists = false;
							TempFile bcdFile = new TempFile();
							string bootIni = null;

							using (SparseStream stream = vol.Open())
							{
								NtfsFileSystem ntFileSystem = null;
								FatFileSystem fatFileSystem = null;

								if (NtfsFileSystem.Detect(stream))
								{
									ntFileSystem = new NtfsFileSystem(stream);
								}
								else if (FatFileSystem.Detect(stream))
								{
									fatFileSystem = new FatFileSystem(stream);
								}

								DiscFileSystem fileSystem;
								// An EFI system partition is always opened as FAT, whatever
								// detection found; if it does not hold a readable FAT, this
								// constructor decides what happens.
								if (efiSystem)
								{
									fatFileSystem = new FatFileSystem(stream);
									fileSystem = fatFileSystem;
								}
								else
									fileSystem = ntFileSystem ?? (DiscFileSystem)fatFileSystem;

								// expand system and boot volumes to get systemroot directory position
								if (null != fileSystem )
								{
									using (fileSystem)
									{
										// set volume properties
										string filesystem = fileSystem.FriendlyName;
										// The library's friendly name is replaced with the short
										// names that LogicalDrive.IsNtfs and IsWindowsFS compare
										// against.
										if (null != ntFileSystem)
											filesystem = "NTFS";
										if (null != fatFileSystem)
											filesystem = (fatFileSystem.FatVariant == FatType.Fat32) ? "FAT32" : "FAT";
										volume.Add("FileSystem", filesystem);
										volume.Add("VolumeName", fileSystem.VolumeLabel);
										Log.DebugFormat("Opened volume with label '{0}' and file system: '{1}'", fileSystem.VolumeLabel, filesystem);

										// determine the presence of EFI and Windows folders
										if (efiSystem)
											efiExists = fileSystem.DirectoryExists(BCD.Constants.EfiMicrosoft)
												&& fileSystem.DirectoryExists(BCD.Constants.EfiBoot);
										if (basicData)
											windowsExists = fileSystem.DirectoryExists(@"\Windows");

										// efiExists is declared outside the volume loop, so once
										// an EFI system volume with both Microsoft and Boot
										// folders has been seen, every later volume on this disk
										// is probed for the EFI boot manager path instead of the
										// BIOS BCD path. This makes the result depend on volume
										// order.
										string path = (efiExists) ? BCD.Constants.EfiBootMgr : BCD.Constants.BootBcd;
										bcdExists = fileSystem.FileExists(path);
										if (bcdExists)
										{
											using (FileStream fds = global::System.IO.File.Open(bcdFile.Path, FileMode.OpenOrCreate, FileAccess.Write))
											using (SparseStream s = fileSystem.OpenFile(path, FileMode.Open, FileAccess.Read))
											{
												s.CopyTo(fds);
											}
										}

										// NT drives also may contain boot.ini file. If present it must be parsed
										bool bootIniExists = fileSystem.FileExists(Path.Combine(@"\", "boot.ini"));
										if (bootIniExists)
										{
											// Neither FAT, nor NTFS_X engines are fully capable of case match; it's Ok here as Windows users tend to
											// avoid considering case while writing paths
											if (null != ntFileSystem)
											{
												// Hidden and system files must be visible, or
												// Root.GetFiles may leave out boot.ini on NTFS.
												ntFileSystem.NtfsOptions.HideHiddenFiles = false;
												ntFileSystem.NtfsOptions.HideSystemFiles = false;
											}

											// The file is searched by case-insensitive name,
											// because the lookup by exact path can differ in case
											// from the name stored on disk.
											DiscFileInfo bootIniFile = fileSystem.Root.GetFiles().FirstOrDefault(f => 0 == string.Compare(f.Name, "boot.ini", StringComparison.OrdinalIgnoreCase));

											if (null != bootIniFile)
											{
												using (StreamReader r = bootIniFile.OpenText())
												{
													bootIni = r.ReadToEnd();
												}
											}
										}
									}
								}
							}

							// Every VHD volume is reported as a fixed drive, which is what makes
							// LogicalDrive read its volume details.
							volume.Add("DriveType", ((int)DriveType.Fixed).ToString(global::System.Globalization.CultureInfo.InvariantCulture));
							volume.Add("VolumeSerialNumber", vol.Identity);
							volume.Add("BytesPerSector", vDisk.Geometry.BytesPerSector.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
							volume.Add("Size", vol.Length.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
							// A volume counts as a Windows drive exactly when its partition is GPT
							// basic data.
							volume.Add("WindowsDrive", basicData.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
							if (basicData)
								volume.Add("WindowsExists", windowsExists.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
							volume.Add("EFIExists", efiExists.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
							volume.Add("BCDExists", bcdExists.ToString(global::System.Globalization.CultureInfo.InvariantCulture));

							// The temp file is kept only when the BCD was copied into it, and its
							// path moves on through BCDPath; otherwise it is released here.
							if (bcdExists)
								volume.Add("BCDPath", bcdFile.Path);
							else
								bcdFile.Dispose();

							if (!string.IsNullOrEmpty(bootIni))
								volume.Add("BootINI", bootIni);

							rawLogicalDrive.Add(volume);

							PartitionInfo partitionInfo = FindPartitionInfo(partitionWithLeaves.Keys, vol);
							// The boot sector type found for the owning partition is copied onto
							// each of its volumes.
							volume.Add("BootSectorType", partitionWithLeaves[partitionInfo].Key.GetEnum("BootSectorType", BootLoaderType.Unknown).ToString());

							// add relevant fields that are usualy sent to rawPartitionDrive
							volumeGuid.Data1 += partitionWithLeaves[partitionInfo].Value.Count;
							volume.Add("VolumeGuid", MountedDevice.FormatAsQuestionGuid(volumeGuid.ToGuid()));
							volume.Add("PartitionGuid", partitionGuid.ToString("B"));
							volume.Add("DiskGuid", diskGuid.ToString("B"));

							partitionWithLeaves[partitionInfo].Value.Add(volume);
						}

						// add the resulting aggregated list to disks collection
						List<AggregateList> diskContent = partitionWithLeaves.Select(pi => new AggregateList { Head = pi.Value.Key, Leaves = pi.Value.Value }).ToList();
						// The disk's own property dictionary goes last, after every partition
						// entry; PopulateDisks reads the last element as the disk head and treats
						// every earlier element as a partition, in order.
						diskContent.Add(new AggregateList { Head = disk });
						rawDisk.Add(diskContent);
					}
				}

				++diskIndex;
			}

			// Logical drives must be built before disks, because PopulatePartition looks each
			// volume up in LogicalDrives by VolumeGuid and skips any volume it cannot find.
			PopulateLogicalDrives();
			PopulateDisks();
		}

		/// <summary>
		/// GPT volumes carry a non-empty partition identity and are matched by it; MBR volumes have
		/// none and are matched by first sector, last sector and sector count. First throws if no
		/// partition matches.
		/// </summary>
		private static PartitionInfo FindPartitionInfo(IEnumerable<PartitionInfo> partitions, PhysicalVolumeInfo volume)
		{
			// some trick to find original partition entry to get its PartitionGuid
			return (Guid.Empty != volume.PartitionIdentity)
						? partitions.Cast<GuidPartitionInfo>().First(part => part.Identity == volume.PartitionIdentity)
						: partitions.First(part => part.FirstSector == volume.Partition.FirstSector
													&& part.LastSector == volume.Partition.LastSector
													&& part.SectorCount == volume.Partition.SectorCount);
		}

		internal static void PerformActionOnVolume(IEnumerable<string> vhdList, Guid searchDiskGuid, Guid searchVolumeGuid, Action<IFileSystem, string> action)
		{
			foreach (string vhdPath in vhdList)
			{
				// Opened for writing because the action may change the file system it is given.
				using (VirtualDisk vDisk = VirtualDisk.OpenDisk(vhdPath, FileAccess.ReadWrite))
				{
					if (vDisk.IsPartitioned)
					{
						PartitionTable partitionTable = vDisk.Partitions;
						MyGuid diskGuid = new MyGuid(partitionTable.DiskGuid, MyGuid.ToGuid(vDisk.Signature));

						// Disks whose derived GUID differs from the one searched for are skipped
						// without looking at their volumes.
						if (diskGuid.ToGuid() != searchDiskGuid)
						{
							continue;
						}

						Dictionary<PartitionInfo, List<PhysicalVolumeInfo>> tree = new Dictionary<PartitionInfo, List<PhysicalVolumeInfo>>();

						foreach (PartitionInfo partition in partitionTable.Partitions)
							tree[partition] = new List<PhysicalVolumeInfo>();

						VolumeManager volumeManager = new VolumeManager(vDisk);

						foreach (PhysicalVolumeInfo volume in volumeManager.GetPhysicalVolumes())
						{
							// to find guid, first we have to find partition type, then calculate guid based on its data
							MyGuid volumeGuid = new MyGuid(volume.PartitionIdentity, MyGuid.ToGuid((ulong)diskGuid.Data1 * ((ulong)volume.Partition.FirstSector * (ulong)vDisk.SectorSize)));

							PartitionInfo partition = FindPartitionInfo(tree.Keys, volume);
							// Same bump as in the VHD constructor; the count is taken before this
							// volume is added, so the first volume on a partition keeps the plain
							// derived GUID.
							volumeGuid.Data1 += tree[partition].Count;
							tree[partition].Add(volume);

							if (volumeGuid.ToGuid() == searchVolumeGuid)
							{
								DiscFileSystem fileSystem = null;

								using (SparseStream stream = volume.Open())
								{
									if (NtfsFileSystem.Detect(stream))
									{
										fileSystem = new NtfsFileSystem(stream);
									}
									else if (FatFileSystem.Detect(stream))
									{
										fileSystem = new FatFileSystem(stream);
									}

									if (null != fileSystem)
										action(fileSystem, vhdPath);
									else
										Log.WarnFormat("Unknown file system on found volume: {0}", volumeGuid);

									// Stops at the first matching volume; the stream is closed
									// right after the action, so the action must not keep the file
									// system it received.
									break;
								}
							}
						}
					}
				}
			}
		}

		private static void PopulateControllers(IEnumerable<List<FancyDictionary>> rawController, Dictionary<string, Controller> controllers)
		{
			if (null != rawController)
			{
				foreach (List<FancyDictionary> _controller in rawController)
				{
					// The last dictionary in each group holds the controller's own properties and
					// all earlier ones are its devices. An empty group makes this index -1 and
					// throws.
					FancyDictionary controllerProps = _controller[_controller.Count - 1];
					Controller controller = new Controller(controllerProps) { ControllerDevices = new ControllerDevice[_controller.Count - 1] };
					// Add throws when two controllers share a DeviceID.
					controllers.Add(controller.DeviceID, controller);
					Log.DebugFormat("CONTROLLER: {0}, #devices {1}", controller.DeviceID, controller.ControllerDevices.Length);

					for (int _device = 0; _device < _controller.Count - 1; _device++)
					{
						FancyDictionary deviceProps = _controller[_device];
						ControllerDevice device = new ControllerDevice(deviceProps);
						controller.ControllerDevices[_device] = device;
						Log.DebugFormat("\tDEVICE: {0}", device.DeviceID);
					}
				}
			}
		}

		private void PopulateNetworkAdapters()
		{
			if (null != rawNetworkAdapter)
			{
				foreach (FancyDictionary _networkAdapter in rawNetworkAdapter)
				{
					var networkAdapter = new NetworkAdapter(_networkAdapter);
					// The highest index is taken over every adapter, including ones that are not
					// supported and not stored.
					NetworkAdaptersMaxIndex = Math.Max(NetworkAdaptersMaxIndex, networkAdapter.Index);

					if (NetworkAdapter.IsSupported(networkAdapter))
					{
						Log.DebugFormat("NETWORKADAPTER: MAC[{0}] '{1}' ({2})", networkAdapter.MACAddress, networkAdapter.ServiceName, networkAdapter.PNPDeviceID);

						// The dictionary ignores case, so this check also catches a MAC address
						// stored earlier in upper case.
						if (!NetworkAdapters.ContainsKey(networkAdapter.MACAddress))
						{
							// Only the first adapter seen with a given MAC address is kept.
							NetworkAdapters.Add(networkAdapter.MACAddress.ToUpperInvariant(), networkAdapter);
						}
					}
				}
			}
		}

		private void PopulateCDRoms()
		{
			if (null != rawCDRom)
			{
				foreach (FancyDictionary _CDRom in rawCDRom)
				{
					var cdRom = new CDRom(_CDRom);
					// Add throws on a repeated drive, and CDRom shortens "D:" to "D" first, so
					// "D:" and "D" collide.
					CDRoms.Add(cdRom.Drive, cdRom);
					Log.DebugFormat("CDROM: [{0}] '{1}' Controller: {2}/{3}/{4}/{5}",
						cdRom.Drive,
						cdRom.PNPDeviceID,
						cdRom.SCSIBus, cdRom.SCSILogicalUnit, cdRom.SCSIPort, cdRom.SCSITargetId);
				}
			}
		}

		private void PopulateRunSection()
		{
			if (null != rawRunSection)
			{
				foreach (FancyDictionary _runSection in rawRunSection)
				{
					var runSection = new RunSection(_runSection);
					RunSections.Add(runSection.Name, runSection);
					Log.DebugFormat("RUNSECTION: {0}", runSection.Name);
				}
			}
		}

		private void PopulateServices()
		{
			if (null != rawService)
			{
				foreach (FancyDictionary _service in rawService)
				{
					// A missing Start value is treated as Boot.
					var startMode = _service.GetEnumFromInt("Start", Service.StartMode.Boot);
					var service = new Service(_service, startMode);
					Services.Add(service.Name, service);
				}
			}
		}

		private void PopulateDrivers()
		{
			if (null != rawDriver)
			{
				foreach (FancyDictionary _driver in rawDriver)
				{
					var startMode = _driver.GetEnumFromInt("Start", Service.StartMode.Boot);
					var driver = new Service(_driver, startMode);
					Drivers.Add(driver.Name, driver);
				}
			}
		}

		private void PopulateFiles()
		{
			if (null != rawSystemFile)
			{
				foreach (FancyDictionary _file in rawSystemFile)
				{
					var file = new File(_file);
					// A renamed system file is keyed by its internal name, so it can be found
					// under the name it normally has.
					SystemFiles.Add(Utils.IsRenamedSysFile(file.Name, file.InternalName) ? file.InternalName.ToLowerInvariant() : file.Name.ToLowerInvariant(), file);
				}
			}

			if (null != rawDriverFile)
			{
				foreach (FancyDictionary _file in rawDriverFile)
				{
					var file = new File(_file);
					DriverFiles.Add(file.Name.ToLowerInvariant(), file);
				}
			}

			if (null != rawDriverCacheFile)
			{
				foreach (FancyDictionary _file in rawDriverCacheFile)
				{
					var file = new File(_file);
					DriverCacheFiles.Add(file.Name.ToLowerInvariant(), file);
				}
			}
		}

		private void PopulateDisks()
		{
			foreach (List<AggregateList> _disk in rawDisk)
			{
				// The last aggregate is the disk head; partitions fill the array in their stored
				// order, not by their Index field.
				Disk disk = new Disk(_disk[_disk.Count - 1].Head) {Partitions = new Partition[_disk.Count - 1]};
				// Add throws when two disks report the same Index.
				Disks.Add(disk.Index, disk);

				for (int i = 0; i < _disk.Count - 1; i++)
				{
					Partition partition = PopulatePartition(_disk[i]);
					partition.Disk = disk;
					disk.Partitions[i] = partition;
				}

				Log.DebugFormat("DISK: {0}, signature={1,0:x8} #partitions {2}", disk.Index, disk.Signature, disk.Partitions.Length);

				foreach (var part in disk.Partitions)
				{
					var partition = part;
					Log.DebugFormat("\tPARTITION: {0}.{1} Bootable={2}, #LDs {3}",
						partition.DiskIndex, partition.Index, partition.Bootable, partition.LogicalDrives.Count);

					// Partition in ProdCap (so in VMM) is volume or a volume set
					// LogicalDrive associated with partition is Volume in ProdCap
					// LogicalDrive is what we get in Win32_LogicalDrive
					foreach (PartitionLogicalDrive pld in partition.LogicalDrives.Values)
					{
						// Every extent here was kept by PopulatePartition only after its
						// VolumeGuid was found in LogicalDrives.
						LogicalDrive logicalDrive = LogicalDrives[pld.VolumeGuid];
						// Two extents with the same index on one volume mean inconsistent input
						// and stop the whole load.
						if (logicalDrive.Extents.ContainsKey(pld.Index))
							throw new InvalidOperationException(String.Format("Partition with index {0} already exists on volume '{1}'", pld.Index, pld.VolumeGuid));
						logicalDrive.Extents.Add(pld.Index, pld);

						Log.DebugFormat("\t\tLOGICALDRIVE: {0}({1}-{2}), WindowsDrive={3}, IsBoot={4}, BootSectorType={5}, FullSize={6}, [{7}-{8}]",
							logicalDrive.DeviceID, logicalDrive.DiskGuid, logicalDrive.VolumeGuid,
							logicalDrive.WindowsDrive, logicalDrive.IsBoot, logicalDrive.BootLoader, logicalDrive.FullSize,
							pld.StartingAddress, pld.EndingAddress);
					}
				}
			}
		}

		private Partition PopulatePartition(AggregateList partitionProp)
		{
			// Only the first volume on a bootable partition that meets the boot rule is marked
			// IsBoot; later ones are not checked.
			bool foundBoot = false;
			Partition partition = new Partition(partitionProp.Head);
			// A partition without leaves keeps the empty LogicalDrives list it was created with.
			if (null == partitionProp.Leaves)
				return partition;

			partition.LogicalDrives = new SortedList<ulong, PartitionLogicalDrive>(partitionProp.Leaves.Count);

			foreach (FancyDictionary dmpPLD in partitionProp.Leaves)
			{
				PartitionLogicalDrive partitionLogicalDrive = new PartitionLogicalDrive(dmpPLD);
				LogicalDrive logicalDrive;

				if (!LogicalDrives.TryGetValue(partitionLogicalDrive.VolumeGuid, out logicalDrive))
				{
					// known issues here with mounted points and offline volumes
					Log.DebugFormat("Didn't associate logical drive {0}", partitionLogicalDrive.VolumeGuid);
					continue;
				}

				// BCD, boot.ini and boot sector data are read only for volumes on bootable
				// partitions; non-bootable GPT basic-data volumes get the Windows and EFI flags
				// instead.
				if (partition.Bootable)
				{
					// this is set to dmpPLD only if dmpPLD is in system partition
					logicalDrive.BCDExists = dmpPLD.GetBoolean("BCDExists", false);
					if (logicalDrive.BCDExists)
						logicalDrive.BCDFilePath = dmpPLD.GetString("BCDPath", null);

					string bootIni = null;
					dmpPLD.TryGetValue("BootINI", ref bootIni);
					if (!string.IsNullOrEmpty(bootIni))
						logicalDrive.BootINI = bootIni;
					// on simple systems this reads boot sector type of the boot partition
					logicalDrive.BootLoader = dmpPLD.GetEnum("BootSectorType", BootLoaderType.Unknown);
					//This drive is boot if it has no drive letter
					//AND contains boot manager AND boot sector is of bootmgr type
					if (!foundBoot)
					{
						logicalDrive.IsBoot = logicalDrive.BCDExists
												&& logicalDrive.BootLoader == BootLoaderType.Bootmgr
												&& string.IsNullOrEmpty(logicalDrive.DriveLetter);
						foundBoot = logicalDrive.IsBoot;
					}
				}
				else
				{
					//this shall be system drive
					if (partition.Type.Equals(GuidPartitionTableTag, StringComparison.OrdinalIgnoreCase))
					{
						logicalDrive.WindowsDrive = dmpPLD.GetBoolean("WindowsDrive", false);
						logicalDrive.WindowsExists = dmpPLD.GetBoolean("WindowsExists", false);
						logicalDrive.EFIExists = dmpPLD.GetBoolean("EFIExists", false);
						// Windows data volumes on GPT disks are marked as UEFI-booted whatever
						// their own boot sector held.
						logicalDrive.BootLoader = BootLoaderType.Uefi;
					}
				}

				partitionLogicalDrive.Partition = partition;
				// Add throws if two volumes on one partition share a StartingAddress.
				partition.LogicalDrives.Add(partitionLogicalDrive.StartingAddress, partitionLogicalDrive);
				// Ending address is inclusive, so start 0 and end 1023 give a full size of 1024.
				if (logicalDrive.FullSize == 0)
					logicalDrive.FullSize = 1 + partitionLogicalDrive.EndingAddress - partitionLogicalDrive.StartingAddress;
			}

			return partition;
		}

		private void PopulateLogicalDrives()
		{
			if (null != rawLogicalDrive)
			{
				foreach (FancyDictionary _logicalDrive in rawLogicalDrive)
				{
					LogicalDrive logicalDrive = new LogicalDrive(_logicalDrive);

					if (!LogicalDrives.ContainsKey(logicalDrive.VolumeGuid))
						LogicalDrives.Add(logicalDrive.VolumeGuid, logicalDrive);
				}
			}
		}

		/// <summary>
		/// Represents system level information.
		/// </summary>
		public class System
		{
			/// <summary>
			/// Operating System name.
			/// </summary>
			public string Name = String.Empty;

			/// <summary>
			/// Service Pack name.
			/// </summary>
			public string CSDVersion = String.Empty;

			/// <summary>
			/// Actual Operating System name, e.g. Windows 10 Enterprise
			/// </summary>
			public string OperatingSystemName = String.Empty;

			public int Locale;
			public int OSLanguage;
			public bool Is64s;
			public int ServicePackMajorVersion;
			public int ServicePackMinorVersion;

			/// <summary>
			/// DriveLetter of the Windows Drive.
			/// </summary>
			public string WinDrive = String.Empty;

			/// <summary>
			/// Windows Directory.
			/// </summary>
			public string WinDir = String.Empty;

			/// <summary>
			/// System Directory.
			/// </summary>
			public string SystemDir = String.Empty;

			/// <summary>
			/// Build version.
			/// </summary>
			public Version Version = new Version();

			/// <summary>
			/// Friendly name of the operating system.
			/// </summary>
			public string Caption = String.Empty;

			/// <summary>
			/// Boot Device name.
			/// </summary>
			public string BootDevice = String.Empty;

			/// <summary>
			/// HAL File name. e.g. 'halaacpi.dll' 
			/// </summary>
			public string HALType = String.Empty;

			/// <summary>
			/// HAL Version.
			/// </summary>
			public string HALVersion = String.Empty;

			/// <summary>
			/// Total Physical Memory (in MB).
			/// </summary>
			public uint MemoryInMB;

			/// <summary>
			/// Number of logical processors.
			/// </summary>
			public uint NumberOfProcessors;

			/// <summary>
			/// Computer DNS Hostname.
			/// </summary>
			public string DNSHostName = String.Empty;

			public string Domain = String.Empty;

			public string ProcessorManufacturer = String.Empty;

			/// <summary>
			/// e.g. 6 for Intel Pentium Family
			/// </summary>
			public ushort ProcessorFamily;

			/// <summary>
			/// MHz of the Processor.
			/// </summary>
			public uint ProcessorSpeed;

			/// <summary>
			/// MHz of the external clock
			/// </summary>
			public uint BusSpeed;

			/// <summary>
			/// Physical processor count
			/// </summary>
			public uint PhysicalProcessorCount;

			/// <summary>
			/// Size of L2 cache in KB.
			/// </summary>
			public uint L2CacheSize;

			/// <summary>
			/// Size of L3 cache in KB.
			/// </summary>
			public uint L3CacheSize;
			public int SuiteMask;
			public LorreTro.Helpers.NativeMethods.ProductType ProductType = LorreTro.Helpers.NativeMethods.ProductType.VER_NT_SERVER;
			public int UpdateExeVolatile;
			public bool DoesPendingFileRenameApply;

			/// <summary>
			/// Initializes a new instance of the <see cref="System" /> class.
			/// </summary>
			/// <param name="sysInfo"></param>
			public System(SystemInformation sysInfo)
			{
				readOS(sysInfo.rawOS);
				sysInfo.rawHALType.TryGetValue("HALType", ref HALType);
				sysInfo.rawHALVersion.TryGetValue("Version", ref HALVersion);

				// When the total is missing, 1 MB is assumed.
				ulong totalPhysicalMemory = sysInfo.rawComputer.GetUInt64("TotalPhysicalMemory", 1024 * 1024);
				MemoryInMB = (uint)Utils.GetSizeInMB(totalPhysicalMemory, 0.5M);
				NumberOfProcessors = sysInfo.rawComputer.GetUInt32("NumberOfProcessors", 1);
				sysInfo.rawComputer.TryGetValue("DNSHostName", ref DNSHostName);
				sysInfo.rawComputer.TryGetValue("Domain", ref Domain);

				sysInfo.rawProcessor.TryGetValue("Manufacturer", ref ProcessorManufacturer);
				ProcessorFamily = sysInfo.rawProcessor.GetUInt16("Family");
				ProcessorSpeed = sysInfo.rawProcessor.GetUInt32("MaxClockSpeed");
				BusSpeed = sysInfo.rawProcessor.GetUInt32("ExtClock");
				// With no physical count given, the logical processor count is used.
				PhysicalProcessorCount = sysInfo.rawProcessor.GetUInt32("PhysicalProcessorCount", NumberOfProcessors);

				L2CacheSize = sysInfo.rawProcessor.GetUInt32("L2CacheSize");
				L3CacheSize = sysInfo.rawProcessor.GetUInt32("L3CacheSize");

				Log.DebugFormat("SYSTEM: {0}:\\{1} Version={2} HALType={3}  Memory={4}MB, Procs={5} Is64s={6} {7}.{8} OSLanguage={9}",
				WinDrive, WinDir, Version, HALType, MemoryInMB, NumberOfProcessors, Is64s, DNSHostName, Domain, OSLanguage); 
			}

			public string GetRegistryPath(string regFileName)
			{
				return GetRootedPath(SystemDir, @"Config", regFileName);
			}

			public string GetDriversPath(string fileName)
			{
				return GetRootedPath(SystemDir, @"Drivers", fileName);
			}

			private static string GetRootedPath(string root, string dir, string fileName)
			{
				string dirName = Path.Combine( root, dir);
				// A null file name returns only the directory.
				return (null == fileName) ? dirName : Path.Combine(dirName, fileName);
			}

			private void readOS(FancyDictionary props)
			{
				props.TryGetValue("Name", ref Name);
				props.TryGetValue("CSDVersion", ref CSDVersion);

				// normalize the name
				// e.g. Windows 10 Enterprise|C:\WINDOWS|\Device\Harddisk0\Partition1
				if (!String.IsNullOrEmpty(Name))
					OperatingSystemName = Name.Split('|')[0];

				string windowsDirectory = String.Empty;
				if (props.TryGetValue("WindowsDirectory", ref windowsDirectory))
				{
					// "C:\WINDOWS" gives drive "C" and directory "WINDOWS"; the value must be at
					// least three characters long.
					WinDrive = windowsDirectory.Substring(0, 1);
					WinDir = windowsDirectory.Substring(3);
				}

				string systemDirectory = String.Empty;
				if (props.TryGetValue("SystemDirectory", ref systemDirectory))
					SystemDir = systemDirectory.Substring(3);

				Version = props.GetVersion("Version");
				props.TryGetValue("Caption", ref Caption);
				props.TryGetValue("BootDevice", ref BootDevice);
				ServicePackMajorVersion = props.GetInt32("ServicePackMajorVersion");
				ServicePackMinorVersion = props.GetInt32("ServicePackMinorVersion");
				Locale = props.GetInt32("Locale");
				OSLanguage = props.GetInt32("OSLanguage");
				Is64s = props.GetBoolean("Is64s");

				SuiteMask = props.GetInt32("SuiteMask");
				// Only the low byte of the value is kept, e.g. 259 becomes 3.
				ProductType = (LorreTro.Helpers.NativeMethods.ProductType)(byte)props.GetInt32("ProductType", (int)LorreTro.Helpers.NativeMethods.ProductType.VER_NT_SERVER);
				UpdateExeVolatile = props.GetInt32("UpdateExeVolatile");
				DoesPendingFileRenameApply = props.GetBoolean("DoesPendingFileRenameApply");
			}

			public bool IsRebootPending()
			{
				// A reboot is pending if update files are marked volatile or pending file renames
				// apply.
				return UpdateExeVolatile > 0 || DoesPendingFileRenameApply;
			}
		}

		/// <summary>
		/// Common interface for items that has plug n play device
		/// </summary>
		public interface IDevice
		{
			string GetPnpDeviceId();
			String[] GetHardwareIds();
			String[] GetCompatibleIds();
			string GetDescription();
			string GetManufacturer();
		}

		/// <summary>
		/// Represents an Ide Controller.
		/// </summary>
		public class Controller : IDevice
		{
			/// <summary>
			/// Caption of the controller.
			/// </summary>
			public string Caption = String.Empty;

			/// <summary>
			/// Device id of the controller.
			/// </summary>
			public string DeviceID = String.Empty;

			/// <summary>
			/// PNP Device id of the controller.
			/// </summary>
			public string PNPDeviceID = String.Empty;

			/// <summary>
			/// Array of devices associated with the controller.
			/// </summary>
			public ControllerDevice[] ControllerDevices = new ControllerDevice[0];

			/// <summary>
			/// Array of HardwareIDs.
			/// </summary>
			public String[] HardwareIDs = new String[0];

			///<summary>
			///Array of CompatibleIDs.
			///</summary>
			public String[] CompatibleIDs = new String[0];

			public string Manufacturer = String.Empty;
			public string Name = String.Empty;

			/// <summary>
			/// Initializes a new instance of the <see cref="Controller" /> class.
			/// </summary>
			/// <param name="props">Controller dump.</param>
			public Controller(FancyDictionary props)
			{
				props.TryGetValue("Caption", ref Caption);
				props.TryGetValue("DeviceID", ref DeviceID);
				props.TryGetValue("PNPDeviceID", ref PNPDeviceID);
				HardwareIDs = props.GetStringArray("HardwareIDs");
				CompatibleIDs = props.GetStringArray("CompatibleIDs");
				props.TryGetValue("Manufacturer", ref Manufacturer);
				props.TryGetValue("Name", ref Name);
			}

			public string GetPnpDeviceId()
			{
				return PNPDeviceID;
			}

			public String[] GetHardwareIds()
			{
				return HardwareIDs;
			}

			public String[] GetCompatibleIds()
			{
				return CompatibleIDs;
			}

			public string GetDescription()
			{
				return Name;
			}

			public string GetManufacturer()
			{
				return Manufacturer;
			}
		}

		/// <summary>
		/// Represents information about an IDE or SCSI device.
		/// </summary>
		public class ControllerDevice
		{
			public string DeviceID = string.Empty;

			/// <summary>
			/// Initializes a new instance of the <see cref="ControllerDevice" /> class.
			/// </summary>
			/// <param name="props">ControllerDevice dump.</param>
			public ControllerDevice(FancyDictionary props)
			{
				props.TryGetValue("DeviceID", ref DeviceID);
			}
		}

		/// <summary>
		/// Represents an NetworkAdapter.
		/// </summary>
		public class NetworkAdapter : IDevice
		{
			/// <summary>
			/// Hyper-V specific PNPDeviceID tag
			/// </summary>
			const string PNPDeviceID_HyperVAdapter = @"ROOT\VMS_MP\";

			/// <summary>
			/// Virtual Server specific PNPDeviceID tag
			/// </summary>
			const string PNPDeviceID_VSAdapter = @"ROOT\CNTX_VPCNETS2_MP\";

			public short AdapterTypeID;
			public bool DHCPEnabled;
			public short NetConnectionStatus;
			public bool IPEnabled;
			public bool PhysicalAdapter;

			// consider only well known 802.3 and ethernet version 2 adapters,
			// exclude wifi and noip adapters, so exclude most of virtual adapters.
			// look for native Hyper-V and Virtual Server adapters (the second has all
			// virual attributes from emulated rtl _certified_ adapter)
			public static bool IsSupported(short adapterTypeID
										, string PNPDeviceID
										, string MACAddress
										, bool IPEnabled
										, bool PhysicalAdapter)
			{
				// Only adapter types 0 and 1 with a device ID and a MAC address, that are
				// IP-enabled or physical, and are not Hyper-V or Virtual Server adapters, count.
				return (0 == adapterTypeID || 1 == adapterTypeID)
							&& !string.IsNullOrEmpty(PNPDeviceID) && !string.IsNullOrEmpty(MACAddress)
							&& (IPEnabled || PhysicalAdapter)
							&& !PNPDeviceID.StartsWith(PNPDeviceID_HyperVAdapter, StringComparison.InvariantCultureIgnoreCase)
							&& !PNPDeviceID.StartsWith(PNPDeviceID_VSAdapter, StringComparison.InvariantCultureIgnoreCase);
			}

			public static bool IsSupported(NetworkAdapter nic)
			{
				return IsSupported(nic.AdapterTypeID
							, nic.PNPDeviceID
							, nic.MACAddress
							, nic.IPEnabled
							, nic.PhysicalAdapter);
			}

			/// <summary>
			/// NetCfgInstanceId of the network adapter mapping to a registry key containing network adapter configuration.
			/// </summary>
			public string NetCfgInstanceId = String.Empty;

			/// <summary>
			/// Service name of the network adapter mapping to a service config in HKLM\System\CCS\Services key containing network adapter configuration.
			/// </summary>
			public string ServiceName = String.Empty;

			/// <summary>
			/// MAC Address of the Network Adapter.
			/// </summary>
			public string MACAddress = String.Empty;

			/// <summary>
			/// PNPDevicedID of the Network Adapter.
			/// </summary>
			public string PNPDeviceID = String.Empty;

			/// <summary>
			/// Array of HardwareIDs.
			/// </summary>
			public String[] HardwareIDs = new String[0];
            
			/// <summary>
			/// Array of CompatibleIDs.
			/// </summary>
			public String[] CompatibleIDs = new String[0];

			/// <summary>
			/// ProductName.
			/// </summary>
			public string ProductName = String.Empty;

			/// <summary>
			/// IPAddress of the adapter.
			/// </summary>
			public string[] IPAddress = new String[0];

			/// <summary>
			/// SubnetMask of the adapter.
			/// </summary>
			public string[] IPSubnet = new String[0];

			/// <summary>
			/// Gateway of the adapter.
			/// </summary>
			public string[] IPGateway = new String[0];

			/// <summary>
			/// Domain of the adapter.
			/// </summary>
			public string DNSDomain = String.Empty;

			/// <summary>
			/// Location of the Network.
			/// </summary>
			public string NetworkLocation = String.Empty;

			/// <summary>
			/// DNSServerSearchOrder.
			/// </summary>
			public string[] DNSServer = new String[0];
			public string[] DNSDomainSuffix = new String[0];
			public string WINSPrimaryServer = String.Empty;
			public string WINSSecondaryServer = String.Empty;

			/// <summary>
			/// The index of the network adapter configuration.
			/// </summary>
			public int Index = -1;

			public string NetConnectionID = String.Empty;
			public string Manufacturer = String.Empty;
			public string Name = String.Empty;

			/// <summary>
			/// Initializes a new instance of the <see cref="NetworkAdapter" /> class.
			/// </summary>
			/// <param name="props">NetworkAdapter dump.</param>
			public NetworkAdapter(FancyDictionary props)
			{
				AdapterTypeID = props.GetInt16("AdapterTypeID", -1);

				props.TryGetValue("PNPDeviceID", ref PNPDeviceID);
				HardwareIDs = props.GetStringArray("HardwareIDs");
				CompatibleIDs = props.GetStringArray("CompatibleIDs");
				MACAddress = props.GetMACAddress("MACAddress");
				props.TryGetValue("NetConnectionID", ref NetConnectionID);
				props.TryGetValue("Manufacturer", ref Manufacturer);
				props.TryGetValue("Name", ref Name);
				IPEnabled = props.GetBoolean("IPEnabled");
				PhysicalAdapter = props.GetBoolean("PhysicalAdapter");
				Index = props.GetInt32("Index", -1);

				// we cover both HyperV and VirtualServer adapter types.
				if (IsSupported(AdapterTypeID
							, PNPDeviceID
							, MACAddress
							, IPEnabled
							, PhysicalAdapter))
				{
					props.TryGetValue("SettingID", ref NetCfgInstanceId);
					props.TryGetValue("ServiceName", ref ServiceName);
					props.TryGetValue("ProductName", ref ProductName);
					IPAddress = props.GetStringArray("IPAddress");
					IPSubnet = props.GetStringArray("IPSubnet");
					DHCPEnabled = props.GetBoolean("DHCPEnabled");
					IPGateway = props.GetStringArray("DefaultIPGateway");
					props.TryGetValue("DNSDomain", ref DNSDomain);
					props.TryGetValue("NetworkLocation", ref NetworkLocation);
					DNSServer = props.GetStringArray("DNSServerSearchOrder");
					DNSDomainSuffix = props.GetStringArray("DNSDomainSuffixSearchOrder");
					props.TryGetValue("WINSPrimaryServer", ref WINSPrimaryServer);
					props.TryGetValue("WINSSecondaryServer", ref WINSSecondaryServer);
					NetConnectionStatus = props.GetInt16("NetConnectionStatus", 2); // 2 is unconnected
				}
			}

			public string GetPnpDeviceId()
			{
				return PNPDeviceID;
			}

			public String[] GetHardwareIds()
			{
				return HardwareIDs;
			}

			public String[] GetCompatibleIds()
			{
				return CompatibleIDs;
			}

			public string GetDescription()
			{
				return Name;
			}

			public string GetManufacturer()
			{
				return Manufacturer;
			}
		}

		public class VMMNetworkConnectivity
		{
			public VMMNetworkConnectivity(Data[] vmm2SourceNICInfo)
			{
				if (null == vmm2SourceNICInfo)
				{
					DHCPEnabled = true;
					MACAddress = null;
					IPAddress = null;
					IPGateway = null;
					SubnetMaskOrPrefixLength = null;
				}
				else
				{
					int index = 0;
					// The first entry holds the IPv4 method; one more entry means exactly four
					// more follow, MAC, addresses, gateways and subnet masks in that order, or
					// indexing throws.
					Data entry = vmm2SourceNICInfo[index++];
					int IPv4Method = Int32.Parse(entry.Value);
					DHCPEnabled = (IPv4Method == 1); // 0 - manually, 1 - DHCP

					if (vmm2SourceNICInfo.Length > index)
					{
						entry = vmm2SourceNICInfo[index++]; // if present MACAddress entry MUST be present
						MACAddress = entry.Value;
						entry = vmm2SourceNICInfo[index++]; // if present IPAddresses entry MUST be present
						IPAddress = entry.Value;
						entry = vmm2SourceNICInfo[index++]; // if present IPGateways MUST be present
						IPGateway = entry.Value;
						entry = vmm2SourceNICInfo[index]; // if present IPSubnetMasks MUST be present
						SubnetMaskOrPrefixLength = entry.Value;
					}
				}
			}

			public string MACAddress;
			public string IPAddress;
			public string IPGateway;
			public string SubnetMaskOrPrefixLength;
			public bool DHCPEnabled;
		}

		/// <summary>
		/// Represents a CDRom drive.
		/// </summary>
		public class CDRom
		{
			/// <summary>
			/// Scsi Bus number of the PCI controller.
			/// </summary>
			public uint SCSIBus;

			/// <summary>
			/// SCSILogicalUnit address on the SCSI bus.
			/// </summary>
			public ushort SCSILogicalUnit;

			/// <summary>
			/// SCSIPort number of the Scsi Controller.
			/// </summary>
			public ushort SCSIPort;

			/// <summary>
			/// SCSITargetID address on the SCSI bus.
			/// </summary>
			public ushort SCSITargetId;

			/// <summary>
			/// Drive letter of the CDRom.
			/// </summary>
			public string Drive = String.Empty;

			/// <summary>
			/// PNPDevice Id of the CDRom.
			/// </summary>
			public string PNPDeviceID = String.Empty;

			/// <summary>
			/// Initializes a new instance of the <see cref="CDRom" /> class.
			/// </summary>
			/// <param name="props">CD-Rom dump.</param>
			public CDRom(FancyDictionary props)
			{
				props.TryGetValue("Drive", ref Drive);

				// "D:" is shortened to "D"; values of any other form are left as they are.
				if (!string.IsNullOrEmpty(Drive) && Drive.Length == "C:".Length && Drive[1] == ':' && Char.IsLetter(Drive[0]))
					Drive = Drive.Substring(0, 1);

				props.TryGetValue("PNPDeviceID", ref PNPDeviceID);
				SCSIBus = props.GetUInt32("SCSIBus");
				SCSILogicalUnit = props.GetUInt16("SCSILogicalUnit");
				SCSIPort = props.GetUInt16("SCSIPort");
				SCSITargetId = props.GetUInt16("SCSITargetId");
			}
		}

		/// <summary>
		/// Represents a RunOnce and Run entries from the registry
		/// </summary>
		public class RunSection
		{
			/// <summary>
			/// key name
			/// </summary>
			public string Name = String.Empty;

			/// <summary>
			/// key value
			/// </summary>
			public string Path = String.Empty;

			/// <summary>
			/// Initializes a new instance of the <see cref="RunSection" /> class.
			/// </summary>
			/// <param name="props">RunSection dump.</param>
			public RunSection(FancyDictionary props)
			{
				props.TryGetValue("Name", ref Name);
				props.TryGetValue("Path", ref Path);
			}
		}

		/// <summary>
		/// Represents a service.
		/// </summary>
		public class Service
		{
			/// <summary>
			/// Start mode
			/// </summary>
			public enum StartMode {
				Boot = 0,
				System = 1,
				Auto = 2,
				Manual = 3,
				Disabled = 4,
			}

			/// <summary>
			/// Start mode of the service.
			/// </summary>
			public StartMode Start;

			/// <summary>
			/// Name of the service.
			/// </summary>
			public string Name = String.Empty;

			/// <summary>
			/// Initializes a new instance of the <see cref="Service" /> class.
			/// </summary>
			/// <param name="props">Service dump.</param>
			public Service(FancyDictionary props, StartMode start)
			{
				props.TryGetValue("Name", ref Name);
				Start = start;
			}
		}

		/// <summary>
		/// Represents a system file.
		/// </summary>
		public class File
		{
			public int Language;

			/// <summary>
			/// File name of the system file.
			/// </summary>
			public string Name = String.Empty;

			/// <summary>
			/// The Version of the file.
			/// </summary>
			public Version Version = new Version();

			/// <summary>
			/// The physical file name of the system file.
			/// </summary>
			public string InternalName = String.Empty;

			/// <summary>
			/// FileVersion string.
			/// </summary>
			public string FileVersion = String.Empty;

			/// <summary>
			/// Initializes a new instance of the <see cref="File" /> class.
			/// </summary>
			/// <param name="name">Name of the file.</param>
			public File(string name)
			{
				Name = name;
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="File" /> class.
			/// </summary>
			/// <param name="props">File dump.</param>
			public File(FancyDictionary props)
			{
				props.TryGetValue("Name", ref Name);
				props.TryGetValue("InternalName", ref InternalName);
				Version = props.GetVersion("Version");
				props.TryGetValue("FileVersion", ref FileVersion);
				Language = props.GetInt32("Language");
			}
		}

		/// <summary>
		/// Represents a physical disk.
		/// </summary>
		public class Disk : IDevice
		{
			public int Index;
			public uint Signature;
			public bool IsNativeVhd;

			/// <summary>
			/// Array of partitions (indexed by positional order in the partition table, rather than the Index field).
			/// </summary>
			public Partition[] Partitions = new Partition[0];

			/// <summary>
			/// pnpdevice id of the physical disk.
			/// </summary>
			public string PNPDeviceID = String.Empty;

			/// <summary>
			/// Array of hardwareids.
			/// </summary>
			public String[] HardwareIDs = new String[0];

			///<summary>
			///Array of CompatibleIDs.
			///</summary>
			public String[] CompatibleIDs = new String[0];

			/// <summary>
			/// Description of the physical disk.
			/// </summary>
			public string Description = String.Empty;

			/// <summary>
			/// Friendly name for the physical disk.
			/// </summary>
			public string Caption = String.Empty;

			/// <summary>
			/// Manufacturer of the physical disk.
			/// </summary>
			public string Manufacturer = String.Empty;

			/// <summary>
			/// Initializes a new instance of the <see cref="Disk" /> class.
			/// </summary>
			/// <param name="props">Disk properties.</param>
			public Disk(FancyDictionary props)
			{
				Index = props.GetInt32("Index");
				Signature = props.GetUInt32("Signature");
				props.TryGetValue("PNPDeviceID", ref PNPDeviceID);
				HardwareIDs = props.GetStringArray("HardwareIDs");
				CompatibleIDs = props.GetStringArray("CompatibleIDs");
				props.TryGetValue("Description", ref Description);
				props.TryGetValue("Caption", ref Caption);
				props.TryGetValue("Manufacturer", ref Manufacturer);

				IsNativeVhd = props.GetBoolean("IsNativeVhd");
			}

			public string GetPnpDeviceId()
			{
				return PNPDeviceID;
			}

			public String[] GetHardwareIds()
			{
				return HardwareIDs;
			}

			public String[] GetCompatibleIds()
			{
				return CompatibleIDs;
			}

			public string GetDescription()
			{
				return Caption;
			}

			public string GetManufacturer()
			{
				return Manufacturer;
			}
		}

		public enum BootLoaderType
		{
			Unknown,
			Ntldr,
			Bootmgr,
			Uefi
		};

		/// <summary>
		/// Represents a partition on a disk.
		/// </summary>
			public class Partition
			{
				public int Index;
				public int DiskIndex;
				public Guid Guid;
				public ulong Size;
				public ulong StartingOffset;
				public bool Bootable;
				public string Type;
				public SystemInformation.Disk Disk;

				/// <summary>
				/// Collection of logical volumes/volume-sets/stripesets on this partition.
				/// </summary>
				public SortedList<ulong, PartitionLogicalDrive> LogicalDrives = new SortedList<ulong, PartitionLogicalDrive>();

				/// <summary>
				/// Initializes a new instance of the <see cref="Partition" /> class.
				/// </summary>
				/// <param name="props">Partition property dump.</param>
				public Partition(FancyDictionary props)
				{
					Index = props.GetInt32("Index");
					DiskIndex = props.GetInt32("DiskIndex");
					string guidStr = props.GetString("Guid");
					// A missing GUID string gives Guid.Empty; a malformed one throws.
					Guid = (String.IsNullOrEmpty(guidStr)) ? Guid.Empty : new Guid(guidStr);
					Size = props.GetUInt64("Size");
					StartingOffset = props.GetUInt64("StartingOffset");
					Bootable = props.GetBoolean("Bootable");
					props.TryGetValue("Type", ref Type);
				}
			}

		public class PartitionLogicalDrive
		{
			public ulong StartingAddress;
			public ulong EndingAddress;
			public int Index;
			public SystemInformation.Partition Partition;

			public string VolumeGuid = String.Empty;
			public string DosDeviceName = String.Empty;

			public string DosDeviceNameDetailed = String.Empty;

			/// <summary>
			/// Initializes a new instance of the <see cref="PartitionLogicalDrive" /> class.
			/// </summary>
			/// <param name="props">PartitionLogicalDrive property dump.</param>
			public PartitionLogicalDrive(FancyDictionary props)
			{
				props.TryGetValue("VolumeGuid", ref VolumeGuid);
				StartingAddress = props.GetUInt64("StartingAddress");
				EndingAddress = props.GetUInt64("EndingAddress");
				Index = props.GetInt32("Index");
				props.TryGetValue("DosDeviceName", ref DosDeviceName);
				props.TryGetValue("DosDeviceNameDetailed", ref DosDeviceNameDetailed);
			}
		}

		/// <summary>
		/// Represents a logical drive in the system.
		/// </summary>
			public class LogicalDrive
			{
				internal const string Ntfs = "NTFS";
				internal const string FAT = "FAT";
				internal const string FAT32 = "FAT32";
				internal const string RawFs = "RAW";

				public string DeviceID;
				public int DriveType;
				public string Description;
				public bool WindowsDrive;
				public ulong FullSize;
				public bool IsBoot;
				public BootLoaderType BootLoader;
				public string BootINI;
				public bool BCDExists;
				public string BCDFilePath;
				public bool EFIExists;
				public bool WindowsExists;

				/// <summary>
				/// This logical drive is NTFS formated.
				/// </summary>
				/// <returns>true if file system is NTFS</returns>
				public bool IsNtfs()
				{
					return string.Equals(FileSystem, Ntfs, StringComparison.InvariantCultureIgnoreCase);
				}

				/// <summary>
				/// This logical drive is what Windows OS can boot from.
				/// </summary>
				/// <returns>true if file system is one of Windows boot file systems</returns>
				public bool IsWindowsFS()
				{
					return IsNtfs()
								|| string.Equals(FileSystem, FAT, StringComparison.InvariantCultureIgnoreCase)
								|| string.Equals(FileSystem, FAT32, StringComparison.InvariantCultureIgnoreCase);
				}

				/// <summary>
				/// The file system on the drive.
				/// </summary>
				public string FileSystem = RawFs;

				public string VolumeName = string.Empty;
				public string VolumeSerialNumber = string.Empty;
				public string VolumeGuid = String.Empty;
				public Guid DiskGuid = Guid.Empty; // physical drive this volume sits on
				public Guid Guid = Guid.Empty;
				public Guid PartitionGuid = Guid.Empty;

				public string DriveLetter = null;
				public ulong Size;
				public ulong FreeSpace;
				public string MountedDeviceValue = string.Empty;
				public uint SectorsPerCluster = 1;

				/// <summary>
				/// List of extent of this logical drive (that is single allocation that consists of chunks allocated at differnt disks)
				/// </summary>
				public SortedList<int, PartitionLogicalDrive> Extents = new SortedList<int, PartitionLogicalDrive>();

				public LogicalDrive( FancyDictionary props)
				{
					props.TryGetValue("DeviceID", ref DeviceID);

					// used to find logical drives that has no drive letter
					DeviceID = (DeviceID.EndsWith(":")) ? DeviceID.Substring(0, 1) : DeviceID;
					DriveType = props.GetInt32("DriveType", -1);
					props.TryGetValue("Description", ref Description);

					// Only fixed drives read letter, size, file system and GUID data; others keep
					// their defaults.
					if (DriveType == (int)global::System.IO.DriveType.Fixed)
					{
						props.TryGetValue("DriveLetter", ref DriveLetter);
						if (!string.IsNullOrEmpty(DriveLetter))
							DriveLetter = DriveLetter.Substring(0, 1);
					 	FreeSpace = props.GetUInt64("FreeSpace");
						Size = props.GetUInt64("Size");
						// FullSize falls back to Size when not given.
						FullSize = props.GetUInt64("FullSize", Size);
						
						props.TryGetValue("VolumeName", ref VolumeName);
						props.TryGetValue("VolumeSerialNumber", ref VolumeSerialNumber);
						props.TryGetValue("FileSystem", ref FileSystem);
						props.TryGetValue("VolumeGuid", ref VolumeGuid);
						Guid = LorreTro.Helpers.Utils.GetVolumeIDFromVolumeName(VolumeGuid);
						string diskGuid = null;
						props.TryGetValue("DiskGuid", ref diskGuid);
						if (!String.IsNullOrEmpty(diskGuid))
							DiskGuid = new Guid(diskGuid);
                        string _partitionGuid = null;
						props.TryGetValue("PartitionGuid", ref _partitionGuid);
						if (!String.IsNullOrEmpty(_partitionGuid))
							PartitionGuid = new Guid(_partitionGuid);

						uint bytesPerSector = props.GetUInt32("BytesPerSector");
						uint bytesPerCluster = props.GetUInt32("BytesPerCluster");
						// E.g. 4096 bytes per cluster over 512 bytes per sector gives 8; with
						// either value zero the default of 1 stays.
						if (bytesPerCluster > 0 && bytesPerSector > 0)
							SectorsPerCluster = bytesPerCluster / bytesPerSector;
					}
				}
			}

		/// <summary>
		/// MountedDevice registry hive.
		/// </summary>
		public class MountedDevice
		{
			public string Name = String.Empty;
			public string Value = string.Empty;

			public MountedDevice(FancyDictionary props)
			{
				props.TryGetValue("Name", ref Name);
				props.TryGetValue("Value", ref Value);
			}

			#region GUID formatting for mounted device hive

			public static string FormatAsQuestionGuid(Guid guid)
			{
				// E.g. a GUID gives "\??\Volume{...}" in braced form, matching MountedDevices
				// value names.
				return string.Format(@"\??\Volume{0}", guid.ToString("B"));
			}

			public static string FormatAsHashGuid(Guid guid)
			{
				return string.Format(@"#{0}", guid.ToString("B"));
			}

			public static string FormatAsDosDevice(string volumeLetter)
			{
				return string.Format(@"\DosDevices\{0}:", volumeLetter);
			}
			#endregion
		}
	}
}
