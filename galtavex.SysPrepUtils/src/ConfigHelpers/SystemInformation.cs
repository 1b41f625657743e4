/*
 * Builds an in-memory inventory of a Windows machine, either from a captured description (a Root)
 * or straight from VHD and VHDX disk images, and turns loosely typed property bags into typed
 * records. The main constructor first copies each node of the Root into an internal raw field. It
 * then builds CoreSystem from the OS, HAL, computer and processor bags, and runs the Populate
 * methods that fill the keyed public collections. The image-reading constructor opens each image
 * with DiscUtils and writes the same raw bag shapes a captured description would carry, then
 * reuses PopulateLogicalDrives and PopulateDisks. Logical drives are keyed by a VolumeGuid string
 * and partitions reach their drives through it, so drives are always loaded before disks.
 * PerformActionOnVolume rebuilds the same disk and volume ids to find one volume again and run an
 * action on its file system.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using LorreTro.Helpers;
using DiscUtils;
using DiscUtils.Fat;
using DiscUtils.Ntfs;
using DiscUtils.Partitions;
using LorreTro.SysPrepUtils.BCD;

namespace LorreTro.SysPrepUtils.ConfigHelpers
{
    /// <summary>
    /// Holds two layers of the same inventory: internal raw property bags copied from the input,
    /// and public typed collections built from them. The raw fields are internal so that the nested
    /// System constructor and the Populate methods can read them. Callers use the typed collections
    /// afterwards.
    /// </summary>
    public class SystemInformation
    {
        /// <summary>
        /// Typed summary of the operating system, HAL, memory and processor. It has no
        /// parameterless constructor and must be built from a SystemInformation whose rawOS,
        /// rawHALType, rawHALVersion, rawComputer and rawProcessor bags are already filled. The
        /// main constructor ensures this by running Populate first. Inside SystemInformation this
        /// name hides the System namespace, so code here that needs that namespace writes
        /// global::System.
        /// </summary>
        public class System
        {
            public string Name = String.Empty;
            public string CSDVersion = String.Empty;
            public string OperatingSystemName = String.Empty;
            /// <summary>
            /// Holds only the drive letter, such as "C", with no colon or backslash. WinDir holds
            /// the rest of WindowsDirectory, such as "Windows". Both keep their empty defaults when
            /// WindowsDirectory is absent.
            /// </summary>
            public string WinDrive = String.Empty;
            public string WinDir = String.Empty;
            /// <summary>
            /// Relative to the drive, for example "Windows\System32". The paths that
            /// GetRegistryPath and GetDriversPath return are therefore relative too, and the caller
            /// has to join them to a drive or mount point.
            /// </summary>
            public string SystemDir = String.Empty;
            public Version Version = new Version();
            public int Locale;
            public int OSLanguage;
            public string Caption = String.Empty;
            public string BootDevice = String.Empty;
            public bool Is64s;
            /// <summary>
            /// Server is both the initial value and the fallback ReadOS passes when ProductType is
            /// absent, so a missing value reads as a server.
            /// </summary>
            public LorreTro.WMI.ProductType ProductType = LorreTro.WMI.ProductType.Server;
            public uint MemoryInMB;
            public uint NumberOfProcessors;
            public int ServicePackMajorVersion;
            public int ServicePackMinorVersion;
            public string HALType = String.Empty;
            public string HALVersion = String.Empty;
            public string DNSHostName = String.Empty;
            public string Domain = String.Empty;

            /// <summary>
            /// Read as a 16-bit value with 0 as fallback, like the other processor numbers except
            /// PhysicalProcessorCount.
            /// </summary>
            public ushort ProcessorFamily;
            public uint ProcessorSpeed;
            public uint BusSpeed;
            public uint PhysicalProcessorCount;
            public uint L2CacheSize;
            public uint L3CacheSize;
            public string ProcessorManufacturer = String.Empty;

            public int SuiteMask;
            /// <summary>
            /// Only its sign matters in the shown code: any value above zero makes IsRebootPending
            /// return true.
            /// </summary>
            public int UpdateExeVolatile;
            public bool DoesPendingFileRenameApply;

            /// <summary>
            /// With SystemDir "Windows\System32" and "SYSTEM" this gives
            /// "Windows\System32\Config\SYSTEM". With null it gives the Config folder itself. An
            /// empty SystemDir yields just "Config\SYSTEM".
            /// </summary>
            public string GetRegistryPath(string regFileName)
            {
                return GetRootedPath(SystemDir, "Config", regFileName);
            }

            /// <summary>
            /// Same shape as GetRegistryPath, under the Drivers folder: "Windows\System32" with
            /// "disk.sys" gives "Windows\System32\Drivers\disk.sys".
            /// </summary>
            public string GetDriversPath(string fileName)
            {
                return GetRootedPath(SystemDir, "Drivers", fileName);
            }

            /// <summary>
            /// Path.Combine returns its second argument alone when that argument is rooted. A
            /// fileName such as "\x.sys" therefore drops both root and dir from the result.
            /// </summary>
            private static string GetRootedPath(string root, string dir, string fileName)
            {
                string p = Path.Combine(root, dir);
                // A null file name returns the directory itself.
                return fileName == null ? p : Path.Combine(p, fileName);
            }

            /// <summary>
            /// ReadOS runs first so the OS fields are set before the log line at the end. The
            /// remaining values come from the computer and processor bags, and each read names its
            /// own fallback for a missing key.
            /// </summary>
            public System(SystemInformation sysInfo)
            {
                ReadOS(sysInfo.rawOS);
                sysInfo.rawHALType.TryGetValue("HALType", out HALType);
                sysInfo.rawHALVersion.TryGetValue("Version", out HALVersion);
                // When no value is given, 1048576 bytes (1 MB) is used. The conversion to MB takes
                // 0.5 as a parameter.
                ulong totskSizeInBytes = sysInfo.rawComputer.GetUInt64("TotalPhysicalMemory", 1048576UL);
                MemoryInMB = (uint) Utils.GetSizeInMB(totskSizeInBytes, 0.5m);
                // Must be read before PhysicalProcessorCount, whose fallback is this value. With
                // neither key present the machine reports one logical and one physical processor.
                NumberOfProcessors = sysInfo.rawComputer.GetUInt32("NumberOfProcessors", 1);
                sysInfo.rawComputer.TryGetValue("DNSHostName", out DNSHostName);
                sysInfo.rawComputer.TryGetValue("Domain", out Domain);

                sysInfo.rawProcessor.TryGetValue("Manufacturer", out ProcessorManufacturer);
                ProcessorFamily = sysInfo.rawProcessor.GetUInt16("Family", 0);
                ProcessorSpeed = sysInfo.rawProcessor.GetUInt32("MaxClockSpeed", 0);
                // ExtClock is stored as BusSpeed, and MaxClockSpeed above as ProcessorSpeed. Both
                // fall back to 0 when absent.
                BusSpeed = sysInfo.rawProcessor.GetUInt32("ExtClock", 0);
                // When no count is given, the number of logical processors is used.
                PhysicalProcessorCount = sysInfo.rawProcessor.GetUInt32("PhysicalProcessorCount", NumberOfProcessors);
                L2CacheSize = sysInfo.rawProcessor.GetUInt32("L2CacheSize", 0);
                L3CacheSize = sysInfo.rawProcessor.GetUInt32("L3CacheSize", 0);


                // Only this log line uses WinDrive and WinDir here. Nothing else in the
                // constructor depends on them.
                Log.DebugFormat(
                    "SYSTEM: {0}:\\{1} Version={2} HALType={3}  Memory={4}MB, Procs={5} Is64s={6} {7}.{8} OSLanguage={9}",
                    WinDrive, WinDir, Version, HALType, MemoryInMB, NumberOfProcessors, Is64s,
                    DNSHostName, Domain, OSLanguage);
            }

            /// <summary>
            /// Fills the OS fields from one property bag. Text comes through TryGetValue, numbers
            /// through GetInt32 with 0 as fallback, and the two flags through GetBoolean with
            /// false. Absent keys therefore leave numbers at 0 and flags off.
            /// </summary>
            private void ReadOS(FancyDictionary props)
            {
                props.TryGetValue("Name", out Name);
                props.TryGetValue("CSDVersion", out CSDVersion);

                // Only the part before the first '|' is used as the name.
                if (!string.IsNullOrEmpty(Name))
                    OperatingSystemName = Name.Split('|')[0];

                // The empty initial value only satisfies the declaration. TryGetValue supplies the
                // value used inside the branch.
                string windDir = String.Empty;
                if (props.TryGetValue("WindowsDirectory", out windDir))
                {
                    // This expects a path such as "C:\Windows": the drive letter comes from the
                    // first character and the directory is everything from the fourth on. A string
                    // shorter than three characters throws.
                    WinDrive = windDir.Substring(0, 1);
                    // For "C:\Windows" WinDrive becomes "C" and WinDir "Windows". For exactly
                    // "C:\" WinDir is empty.
                    WinDir = windDir.Substring(3);
                }

                string sysDir = String.Empty;
                if (props.TryGetValue("SystemDirectory", out sysDir))
                {
                    // The drive and ":\" are dropped, so SystemDir is relative to the drive.
                    // "C:\Windows\System32" becomes "Windows\System32".
                    SystemDir = sysDir.Substring(3);
                }

                Version = props.GetVersion("Version");
                props.TryGetValue("Caption", out Caption);
                props.TryGetValue("BootDevice", out BootDevice);
                ServicePackMajorVersion = props.GetInt32("ServicePackMajorVersion", 0);
                ServicePackMinorVersion = props.GetInt32("ServicePackMinorVersion", 0);
                Locale = props.GetInt32("Locale", 0);
                OSLanguage = props.GetInt32("OSLanguage", 0);
                Is64s = props.GetBoolean("Is64s", false);
                SuiteMask = props.GetInt32("SuiteMask", 0);
                // Casting an int to an enum does not check the value, so any number in ProductType
                // is kept even when no enum member has it.
                ProductType = (LorreTro.WMI.ProductType) props.GetInt32("ProductType", (int) LorreTro.WMI.ProductType.Server);
                UpdateExeVolatile = props.GetInt32("UpdateExeVolatile", 0);
                DoesPendingFileRenameApply = props.GetBoolean("DoesPendingFileRenameApply", false);
            }

            /// <summary>
            /// Reads the two fields set in ReadOS. With UpdateExeVolatile 0 and
            /// DoesPendingFileRenameApply false the result is false. UpdateExeVolatile 1 alone is
            /// enough for true.
            /// </summary>
            public bool IsRebootPending()
            {
                // A reboot counts as pending if either signal is set.
                return (UpdateExeVolatile > 0) || DoesPendingFileRenameApply;
            }
        }

        /// <summary>
        /// Common view over devices with plug-and-play identity, implemented by Controller,
        /// NetworkAdapter and Disk. GetDescription is backed by different fields: Controller and
        /// NetworkAdapter return Name, while Disk returns Caption.
        /// </summary>
        public interface IDevice
        {
            string GetPnpDeviceId();
            string[] GetHardwareIds();
            string[] GetCompatibleIds();
            string GetDescription();
            string GetManufacturer();
        }

        /// <summary>
        /// One IDE or SCSI controller and its attached devices. The constructor fills only the
        /// controller's own properties, and PopulateControllers attaches the devices afterwards.
        /// </summary>
        public class Controller : IDevice
        {
            public string Caption = String.Empty;
            public string DeviceID = String.Empty;
            public string PNPDeviceID = String.Empty;
            /// <summary>
            /// Starts empty and is replaced by PopulateControllers with one slot per device entry.
            /// A controller with no devices keeps a zero-length array.
            /// </summary>
            public ControllerDevice[] ControllerDevices = new ControllerDevice[0];
            /// <summary>
            /// Has no initializer, so these hold whatever GetStringArray returns for the key.
            /// </summary>
            public string[] HardwareIDs;
            public string[] CompatibleIDs;
            public string Manufacturer = String.Empty;
            public string Name = String.Empty;
        

            /// <summary>
            /// Each field is read straight from the bag and none depends on another, so the order
            /// of reads has no effect.
            /// </summary>
            public Controller(FancyDictionary props)
            {
                props.TryGetValue("Caption", out Caption);
                props.TryGetValue("DeviceID", out DeviceID);
                props.TryGetValue("PNPDeviceID", out PNPDeviceID);
                HardwareIDs = props.GetStringArray("HardwareIDs");
                CompatibleIDs = props.GetStringArray("CompatibleIDs");
                props.TryGetValue("Manufacturer", out Manufacturer);
                props.TryGetValue("Name", out Name);
            }

            public string GetPnpDeviceId()
            {
                return PNPDeviceID;
            }

            public string[] GetHardwareIds()
            {
                return HardwareIDs;
            }

            public string[] GetCompatibleIds()
            {
                return CompatibleIDs;
            }

            public string GetDescription()
            {
                // A controller reports Name rather than Caption as its description.
                return Name;
            }

            public string GetManufacturer()
            {
                return Manufacturer;
            }
        }

        /// <summary>
        /// One device on a controller. Only its DeviceID is kept, and PopulateControllers logs it.
        /// </summary>
        public class ControllerDevice
        {
            public string DeviceID = String.Empty;

            public ControllerDevice(FancyDictionary props)
            {
                props.TryGetValue("DeviceID", out DeviceID);
            }
        }

        /// <summary>
        /// One network adapter. The constructor always reads the identity and the fields
        /// IsSupported checks. It reads the IP, DNS and WINS settings only when the adapter passes
        /// that check.
        /// </summary>
        public class NetworkAdapter : IDevice
        {
            /// <summary>
            /// Matched with StartsWith ignoring case, so an id such as "ROOT\VMS_MP\0000" is
            /// rejected by IsSupported. The trailing backslash keeps an enumerator whose name
            /// merely begins with the same letters from matching.
            /// </summary>
            private const string PNPDeviceID_HyperVAdapter = @"ROOT\VMS_MP\";
            private const string PNPDeviceID_VSAdapter = @"ROOT\CNTX_VPCNETS2_MP\";

            public string NetCfgInstanceId = String.Empty;
            public string MACAddress;
            public string ServiceName = String.Empty;
            public string PNPDeviceID = String.Empty;
            public string ProductName = String.Empty;
            public string[] IPAddress = new string[0];
            public string[] IPSubnet = new string[0];
            public string[] IPGateway = new string[0];
            public string DNSDomain = String.Empty;
            public string NetworkLocation = String.Empty;
            public string[] DNSServer = new string[0];
            public string[] DNSDomainSuffix = new string[0];
            public string WINSPrimaryServer = String.Empty;
            public string WINSSecondaryServer = String.Empty;
            public string NetConnectionID = String.Empty;
            public string[] HardwareIDs;
            public string[] CompatibleIDs;
            public string Manufacturer = String.Empty;
            public string Name = String.Empty;
            /// <summary>
            /// Set to -1 when the key is absent. IsSupported rejects that value, so an adapter with
            /// no type is never supported.
            /// </summary>
            public short AdapterTypeID;

            public bool DHCPEnabled;
            public int Index;
            public short NetConnectionStatus;
            public bool IPEnabled;
            public bool PhysicalAdapter;

            /// <summary>
            /// The checks stop at the first failure. For example, type 1, a non-empty PnP id under
            /// "PCI\", a MAC, IPEnabled false and PhysicalAdapter true pass every test and return
            /// true. The same adapter with type 2 fails at the first check.
            /// </summary>
            public static bool IsSupported(short adapterTypeID, string PNPDeviceID, string MACAddress, bool IPEnabled,
                                    bool PhysicalAdapter)
            {
                // Only adapter types 0 and 1 are kept. The adapter also needs a PnP id and a MAC,
                // and must have IP enabled or be physical. The two virtual adapter prefixes are
                // rejected.
                if (!(adapterTypeID == (short) 0 || adapterTypeID == (short) 1)) return false;
                if (string.IsNullOrEmpty(PNPDeviceID)) return false;
                if (string.IsNullOrEmpty(MACAddress)) return false;
                if (!(IPEnabled || PhysicalAdapter)) return false;
                if (PNPDeviceID.StartsWith(PNPDeviceID_HyperVAdapter, StringComparison.InvariantCultureIgnoreCase))
                    return false;
                if (PNPDeviceID.StartsWith(PNPDeviceID_VSAdapter, StringComparison.InvariantCultureIgnoreCase))
                    return false;
                return true;
            }

            /// <summary>
            /// Applies the same checks to the fields of an already built adapter.
            /// PopulateNetworkAdapters uses this form.
            /// </summary>
            public static bool IsSupported(NetworkAdapter nic)
            {
                return IsSupported(nic.AdapterTypeID, nic.PNPDeviceID, nic.MACAddress, nic.IPEnabled, nic.PhysicalAdapter);
            }

            /// <summary>
            /// The five fields IsSupported takes are read before the check, because the check
            /// decides whether the rest of the bag is read at all.
            /// </summary>
            public NetworkAdapter(FancyDictionary props)
            {
                AdapterTypeID = props.GetInt16("AdapterTypeID", -1);
                props.TryGetValue("PNPDeviceID", out PNPDeviceID);
                HardwareIDs = props.GetStringArray("HardwareIDs");
                CompatibleIDs = props.GetStringArray("CompatibleIDs");
                MACAddress = props.GetMACAddress("MACAddress");
                props.TryGetValue("NetConnectionID", out NetConnectionID);
                props.TryGetValue("Manufacturer", out Manufacturer);
                props.TryGetValue("Name", out Name);
                IPEnabled = props.GetBoolean("IPEnabled", false);
                PhysicalAdapter = props.GetBoolean("PhysicalAdapter", false);
                // Set to -1 when absent. PopulateNetworkAdapters folds each adapter's Index into
                // NetworkAdaptersMaxIndex.
                Index = props.GetInt32("Index", -1);

                // The IP and DNS details are read only for supported adapters. The others keep
                // their empty defaults.
                if (IsSupported(AdapterTypeID, PNPDeviceID, MACAddress, IPEnabled, PhysicalAdapter))
                {
                    // The SettingID key is stored as NetCfgInstanceId.
                    props.TryGetValue("SettingID", out NetCfgInstanceId);
                    props.TryGetValue("ServiceName", out ServiceName);
                    props.TryGetValue("ProductName", out ProductName);
                    IPAddress = props.GetStringArray("IPAddress");
                    IPSubnet = props.GetStringArray("IPSubnet");
                    DHCPEnabled = props.GetBoolean("DHCPEnabled", false);
                    // Read from DefaultIPGateway. DNSServer and DNSDomainSuffix below likewise
                    // come from the two search-order keys.
                    IPGateway = props.GetStringArray("DefaultIPGateway");
                    props.TryGetValue("DNSDomain", out DNSDomain);
                    props.TryGetValue("NetworkLocation", out NetworkLocation);
                    DNSServer = props.GetStringArray("DNSServerSearchOrder");
                    DNSDomainSuffix = props.GetStringArray("DNSDomainSuffixSearchOrder");
                    props.TryGetValue("WINSPrimaryServer", out WINSPrimaryServer);
                    props.TryGetValue("WINSSecondaryServer", out WINSSecondaryServer);
                    // A missing status defaults to 2.
                    NetConnectionStatus = props.GetInt16("NetConnectionStatus", 2);
                }
            }

            public string GetPnpDeviceId()
            {
                return PNPDeviceID;
            }

            public string[] GetHardwareIds()
            {
                return HardwareIDs;
            }

            public string[] GetCompatibleIds()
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
        /// Address settings of one adapter, handed over as an ordered Data array rather than a
        /// property bag, so each value's meaning comes only from its position.
        /// </summary>
        public class VMMNetworkConnectivity
        {
            public string MACAddress;
            public string IPAddress;
            public string IPGateway;
            public string SubnetMaskOrPrefixLength;
            public bool DHCPEnabled;

            /// <summary>
            /// Accepts null, a single item, or at least five items. The main constructor calls this
            /// only when root.OfflineConnectivityInfo is not null.
            /// </summary>
            public VMMNetworkConnectivity(Data[] vmm2SourceNICInfo)
            {
                // Without data the connection is treated as DHCP and every address is left null.
                if (vmm2SourceNICInfo == null)
                {
                    DHCPEnabled = true;
                    MACAddress = null;
                    IPAddress = null;
                    IPGateway = null;
                    SubnetMaskOrPrefixLength = null;
                    return;
                }

                int dataIndex = 0;
                // The first item is the DHCP flag, where 1 means on. A non-number throws. When
                // more items follow, exactly four more are expected, in the order MAC, IP address,
                // gateway, subnet mask or prefix length. Fewer than that throws.
                var dataItem = vmm2SourceNICInfo[dataIndex++];
                // Int32.Parse uses the current culture and throws on empty or non-numeric text.
                // "1" gives DHCPEnabled true, while "0" and "2" both give false.
                int useDHCP = Int32.Parse(dataItem.Value);
                DHCPEnabled = useDHCP == 1;
                // With a single item only DHCPEnabled is set, and the four strings keep their
                // default null. Items after the fifth are never read.
                if (vmm2SourceNICInfo.Length > dataIndex)
                {
                    dataItem = vmm2SourceNICInfo[dataIndex++];
                    MACAddress = dataItem.Value;
                    dataItem = vmm2SourceNICInfo[dataIndex++];
                    IPAddress = dataItem.Value;
                    dataItem = vmm2SourceNICInfo[dataIndex++];
                    IPGateway = dataItem.Value;
                    // The index is not advanced after the fifth item because nothing further is
                    // read.
                    dataItem = vmm2SourceNICInfo[dataIndex];
                    SubnetMaskOrPrefixLength = dataItem.Value;
                }
            }
        }

        /// <summary>
        /// One optical drive with its SCSI address. The drive letter is shortened to one character
        /// so that PopulateCDRoms can key CDRoms by letter.
        /// </summary>
        public class CDRom
        {
            public uint SCSIBus;
            public ushort SCSILogicalUnit;
            public ushort SCSIPort;
            public ushort SCSITargetId;
            public string Drive = String.Empty;
            public string PNPDeviceID = String.Empty;

            public CDRom(FancyDictionary props)
            {
                props.TryGetValue("Drive", out Drive);
                // Only a single letter followed by a colon is cut down to the letter, so "D:"
                // becomes "D". Any other form is kept as it is.
                if (!string.IsNullOrEmpty(Drive) && Drive.Length == "D:".Length && Drive[1] == ':' && Char.IsLetter(Drive[0]))
                {
                    Drive = Drive.Substring(0, 1);
                }
                props.TryGetValue("PNPDeviceID", out PNPDeviceID);
                // Each SCSI coordinate falls back to 0 when absent. In the shown code they are
                // only logged.
                SCSIBus = props.GetUInt32("SCSIBus", 0);
                SCSILogicalUnit = props.GetUInt16("SCSILogicalUnit", 0);
                SCSIPort = props.GetUInt16("SCSIPort", 0);
                SCSITargetId = props.GetUInt16("SCSITargetId", 0);
            }
        }

        /// <summary>
        /// One named entry with a path. PopulateRunSection keys these by Name in a case-insensitive
        /// dictionary.
        /// </summary>
        public class RunSection
        {
            public string Name = String.Empty;
            public string Path = String.Empty;

            public RunSection(FancyDictionary props)
            {
                props.TryGetValue("Name", out Name);
                props.TryGetValue("Path", out Path);
            }
        }

        /// <summary>
        /// Used for both services and drivers. PopulateServices and PopulateDrivers build it the
        /// same way and store it in different dictionaries.
        /// </summary>
        public class Service
        {
            /// <summary>
            /// The members take the values 0 to 4 in the listed order, so Boot is 0 and Disabled is
            /// 4. PopulateServices and PopulateDrivers turn the integer Start value into this enum,
            /// with Boot as fallback.
            /// </summary>
            public enum StartMode
            {
                Boot,
                System,
                Auto,
                Manual,
                Disabled
            }

            public string Name = String.Empty;
            public StartMode Start;

            /// <summary>
            /// The start mode is passed in rather than read from props, so the caller decides how
            /// Start is converted.
            /// </summary>
            public Service(FancyDictionary props, StartMode start)
            {
                props.TryGetValue("Name", out Name);
                Start = start;
            }
        }

        /// <summary>
        /// Name, version and language of one file. PopulateFiles builds these for system, driver
        /// and driver cache files.
        /// </summary>
        public class File
        {
            public string Name = String.Empty;
            public string InternalName = String.Empty;
            public Version Version = new Version();
            public string FileVersion = String.Empty;
            public int Language;

            /// <summary>
            /// Leaves every other field at its initializer: empty strings, a Version of 0.0 and
            /// Language 0.
            /// </summary>
            public File(string name)
            {
                Name = name;
            }

            /// <summary>
            /// Reads the name, the version data and the language. A missing Language becomes 0.
            /// </summary>
            public File(FancyDictionary props)
            {
                props.TryGetValue("Name", out Name);
                props.TryGetValue("InternalName", out InternalName);
                Version = props.GetVersion("Version");
                props.TryGetValue("FileVersion", out FileVersion);
                Language = props.GetInt32("Language", 0);
            }
        }

        /// <summary>
        /// One physical or virtual disk. PopulateDisks fills Partitions and links each partition
        /// back to it.
        /// </summary>
        public class Disk : IDevice
        {
            public int Index;
            public uint Signature;
            public string[] HardwareIDs;
            public string[] CompatibleIDs;
            public string PNPDeviceID = String.Empty;
            public string Description = String.Empty;
            public string Caption = String.Empty;
            public string Manufacturer = String.Empty;
            /// <summary>
            /// Empty until PopulateDisks replaces it with one slot per partition entry.
            /// </summary>
            public Partition[] Partitions = new Partition[0];
            /// <summary>
            /// The image-reading constructor writes no IsNativeVhd key, so for disks built that way
            /// this read uses its false fallback.
            /// </summary>
            public bool IsNativeVhd;

            public Disk(FancyDictionary props)
            {
                Index = props.GetInt32("Index", 0);
                Signature = props.GetUInt32("Signature", 0);
                props.TryGetValue("PNPDeviceID", out PNPDeviceID);
                HardwareIDs = props.GetStringArray("HardwareIDs");
                CompatibleIDs = props.GetStringArray("CompatibleIDs");
                props.TryGetValue("Description", out Description);
                props.TryGetValue("Caption", out Caption);
                props.TryGetValue("Manufacturer", out Manufacturer);
                IsNativeVhd = props.GetBoolean("IsNativeVhd", false);
            }

            public string GetPnpDeviceId()
            {
                return PNPDeviceID;
            }

            public string[] GetHardwareIds()
            {
                return HardwareIDs;
            }

            public string[] GetCompatibleIds()
            {
                return CompatibleIDs;
            }

            /// <summary>
            /// Unlike Controller and NetworkAdapter, a disk reports Caption as its description. The
            /// Description field is not used here.
            /// </summary>
            public string GetDescription()
            {
                return Caption;
            }

            public string GetManufacturer()
            {
                return Manufacturer;
            }
        }

        /// <summary>
        /// One partition on a disk. PopulatePartition builds it and links its volumes, and
        /// PopulateDisks sets Disk afterwards.
        /// </summary>
        public class Partition
        {
            public int Index;
            public int DiskIndex;
            public Guid Guid;
            public ulong Size;
            public ulong StartingOffset;
            public bool Bootable;
            /// <summary>
            /// Compared with GuidPartitionTableTag in PopulatePartition to recognise GPT basic data
            /// partitions. The image-reading constructor writes that tag for those partitions and
            /// the table's type text for all others.
            /// </summary>
            public string Type;
            /// <summary>
            /// Back reference set by PopulateDisks after PopulatePartition returns, so it is still
            /// null while PopulatePartition runs.
            /// </summary>
            public Disk Disk;
            /// <summary>
            /// Volumes on this partition, keyed and sorted by StartingAddress. PopulatePartition
            /// replaces this list when the partition has leaves.
            /// </summary>
            public SortedList<ulong, PartitionLogicalDrive> LogicalDrives = new SortedList<ulong, PartitionLogicalDrive>();

            public Partition(FancyDictionary props)
            {
                Index = props.GetInt32("Index", 0);
                DiskIndex = props.GetInt32("DiskIndex", 0);
                var diskGuid = props.GetString("Guid", null);
                // A missing or empty GUID becomes Guid.Empty. A text that is not a GUID throws.
                Guid = string.IsNullOrEmpty(diskGuid) ? Guid.Empty : new Guid(diskGuid);
                Size = props.GetUInt64("Size", 0);
                StartingOffset = props.GetUInt64("StartingOffset", 0);
                Bootable = props.GetBoolean("Bootable", false);
                props.TryGetValue("Type", out Type);
            }
        }

        /// <summary>
        /// One extent of a logical drive on a partition. Its VolumeGuid links it to an entry in
        /// LogicalDrives, its Index keys it in that drive's Extents, and its addresses give the
        /// fallback FullSize.
        /// </summary>
        public class PartitionLogicalDrive
        {
            public ulong StartingAddress;
            public ulong EndingAddress;
            public int Index;
            public Partition Partition;
            public string VolumeGuid = String.Empty;
            public string DosDeviceName = String.Empty;
            public string DosDeviceNameDetailed = String.Empty;

            public PartitionLogicalDrive(FancyDictionary props)
            {
                props.TryGetValue("VolumeGuid", out VolumeGuid);
                StartingAddress = props.GetUInt64("StartingAddress", 0);
                EndingAddress = props.GetUInt64("EndingAddress", 0);
                Index = props.GetInt32("Index", 0);
                props.TryGetValue("DosDeviceName", out DosDeviceName);
                props.TryGetValue("DosDeviceNameDetailed", out DosDeviceNameDetailed);
            }
        }

        /// <summary>
        /// Kind of boot loader found for a volume. The image-reading constructor sets Uefi for EFI
        /// system partitions and picks Bootmgr or Ntldr from the boot sector text of active MBR
        /// partitions. Anything else stays Unknown.
        /// </summary>
        public enum BootLoaderType
        {
            Unknown,
            Ntldr,
            Bootmgr,
            Uefi
        }

        /// <summary>
        /// One volume as the rest of the code sees it. The constructor fills identity, sizes and
        /// file system. PopulatePartition later adds the boot and Windows flags, and PopulateDisks
        /// fills Extents.
        /// </summary>
        public class LogicalDrive
        {
            /// <summary>
            /// Compared ignoring case by IsNtfs and IsWindowsFS. The image-reading constructor
            /// writes exactly "NTFS", "FAT" or "FAT32".
            /// </summary>
            internal const string Ntfs = "NTFS";
            internal const string FAT = "FAT";
            internal const string FAT32 = "FAT32";
            internal const string RawFs = "RAW";

           
            public string DeviceID;
            /// <summary>
            /// The value 3 means a fixed disk, and only then are the detailed fields read. It is -1
            /// when absent. The image-reading constructor writes the value of DriveType.Fixed,
            /// which is 3.
            /// </summary>
            public int DriveType;
            public string Description;
            public string DriveLetter;
            public ulong Size;
            public ulong FreeSpace;
            /// <summary>
            /// RAW stays for drives that are not fixed disks. For fixed disks it is replaced by
            /// what TryGetValue returns for FileSystem.
            /// </summary>
            public string FileSystem = RawFs;
            public string VolumeName = String.Empty;
            public string VolumeSerialNumber = String.Empty;
            public string VolumeGuid = String.Empty;
            public Guid DiskGuid = Guid.Empty;
            public Guid Guid = Guid.Empty;
            public Guid PartitionGuid = Guid.Empty;
            public string MountedDeviceValue = String.Empty;
            /// <summary>
            /// Stays 1 unless both BytesPerSector and BytesPerCluster are given. The image-reading
            /// constructor writes only BytesPerSector, so its drives keep 1.
            /// </summary>
            public uint SectorsPerCluster = 1;
            /// <summary>
            /// Set only by PopulatePartition, for volumes on GPT basic data partitions.
            /// </summary>
            public bool WindowsDrive;

            /// <summary>
            /// Read from FullSize, or from Size, in the constructor. PopulatePartition derives it
            /// from the extent addresses only while it is still 0.
            /// </summary>
            public ulong FullSize;
            /// <summary>
            /// Set by PopulatePartition for at most one drive per bootable partition; the rule is
            /// given there.
            /// </summary>
            public bool IsBoot;
            public BootLoaderType BootLoader;
            public string BootINI;
            public bool BCDExists;
            public string BCDFilePath;
            public bool EFIExists;
            public bool WindowsExists;

            public bool IsNtfs()
            {
                return String.Equals(FileSystem, Ntfs, StringComparison.InvariantCultureIgnoreCase);
            }

            /// <summary>
            /// True for NTFS, FAT and FAT32 in any letter case. RAW or any other name gives false.
            /// </summary>
            public bool IsWindowsFS()
            {
                return IsNtfs() || String.Equals(FileSystem, FAT, StringComparison.InvariantCultureIgnoreCase) ||
                    String.Equals(FileSystem, FAT32, StringComparison.InvariantCultureIgnoreCase);
            }

            /// <summary>
            /// Keyed by the extent's Index. PopulateDisks adds one entry per partition the drive
            /// appears on and throws if an index repeats.
            /// </summary>
            public SortedList<int, PartitionLogicalDrive> Extents = new SortedList<int, PartitionLogicalDrive>();

            public LogicalDrive(FancyDictionary props)
            {
                props.TryGetValue("DeviceID", out DeviceID);
                // "C:" becomes "C". A missing DeviceID throws.
                DeviceID = DeviceID.EndsWith(":") ? DeviceID.Substring(0, 1) : DeviceID;

                DriveType = props.GetInt32("DriveType", -1);
                props.TryGetValue("Description", out Description);

                // The detailed fields are read only for fixed disks. Other drive types keep their
                // defaults.
                if (DriveType == 3 /*Hard disk*/)
                {
                    props.TryGetValue("DriveLetter", out DriveLetter);
                    if (!string.IsNullOrEmpty(DriveLetter))
                    {
                        // Only the first character is kept, so "E:" and "E:\" both become "E".
                        DriveLetter = DriveLetter.Substring(0, 1);
                    }
                    FreeSpace = props.GetUInt64("FreeSpace", 0);
                    Size = props.GetUInt64("Size", 0);
                    // When FullSize is not given it defaults to Size.
                    FullSize = props.GetUInt64("FullSize", Size);
                    props.TryGetValue("VolumeName", out VolumeName);
                    props.TryGetValue("VolumeSerialNumber", out VolumeSerialNumber);
                    props.TryGetValue("FileSystem", out FileSystem);
                    props.TryGetValue("VolumeGuid", out VolumeGuid);
                    // Derived from the VolumeGuid text by the helper, not read from a key of its
                    // own.
                    Guid = LorreTro.Helpers.Utils.GetVolumeIDFromVolumeName(VolumeGuid);

                    string diskGuid = null;
                    props.TryGetValue("DiskGuid", out diskGuid);
                    if (!string.IsNullOrEmpty(diskGuid))
                    {
                        // new Guid throws FormatException on text that is not a GUID, and
                        // PartitionGuid below behaves the same way. An empty or absent value
                        // leaves Guid.Empty.
                        DiskGuid = new Guid(diskGuid);
                    }

                    string partitionGuid = null;
                    props.TryGetValue("PartitionGuid", out partitionGuid);
                    if (!string.IsNullOrEmpty(partitionGuid))
                    {
                        PartitionGuid = new Guid(partitionGuid);
                    }

                    // Both default to 0, and a 0 in either one skips the division, so no divide by
                    // zero can happen.
                    uint bytesPerSector = props.GetUInt32("BytesPerSector", 0);
                    uint bytesPerCluster = props.GetUInt32("BytesPerCluster", 0);
                    if ((bytesPerCluster > 0) && (bytesPerSector > 0))
                    {
                        // With 4096 bytes per cluster and 512 bytes per sector this gives 8. It
                        // stays 1 when either value is missing.
                        SectorsPerCluster = bytesPerCluster/bytesPerSector;
                    }
                }
            }
        }

        /// <summary>
        /// A name and value pair, plus static helpers that build the text forms used as keys.
        /// FormatAsQuestionGuid produces the VolumeGuid strings that LogicalDrives is keyed by.
        /// </summary>
        public class MountedDevice
        {
            public string Name = String.Empty;
            public string Value = String.Empty;

            public MountedDevice(FancyDictionary props)
            {
                props.TryGetValue("Name", out Name);
                props.TryGetValue("Value", out Value);
            }

            public static string FormatAsQuestionGuid(Guid guid)
            {
                // This gives the form "\??\Volume{...}", with braces from format B. Logical drives
                // are keyed by VolumeGuid in this form.
                return String.Format(@"\??\Volume{0:B}", guid);
            }

            /// <summary>
            /// Gives "#" followed by the braced GUID in the same lower-case format B form.
            /// </summary>
            public static string FormatAsHashGuid(Guid guid)
            {
                return String.Format("#{0:B}", guid);
            }

            /// <summary>
            /// "E" gives "\DosDevices\E:". The argument is inserted as given, so it is expected
            /// without a colon.
            /// </summary>
            public static string FormatAsDosDevice(string volumeLetter)
            {
                return String.Format(@"\DosDevices\{0}:", volumeLetter);
            }
        }

        #region ctor
        /// <summary>
        /// Logger named after this class, shared by all instances and by the static methods.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs once, before the first instance of either constructor is made and before the first
        /// call to PerformActionOnVolume, so both image paths can rely on the registration.
        /// </summary>
        static SystemInformation()
        {
            // The VHD and VHDX formats are assemblies of their own, which VirtualDisk.OpenDisk finds
            // only once registered.
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhd.Disk).Assembly);
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhdx.Disk).Assembly);
        }

        /// <summary>
        /// The image-reading constructor writes this as the Type of GPT basic data partitions, and
        /// PopulatePartition matches it ignoring case. The two uses must stay identical.
        /// </summary>
        private const string GuidPartitionTableTag = "GPT: Basic Data";

        /// <summary>
        /// Built only by the main constructor. The image-reading constructor leaves it null.
        /// </summary>
        public System CoreSystem;
        public Dictionary<string, Controller> IDEControllers = new Dictionary<string, Controller>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<string, Controller> SCSIControllers = new Dictionary<string, Controller>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Stays -1 when there are no adapters. Otherwise it is the highest Index seen, whether the
        /// adapter was supported or not.
        /// </summary>
        public int NetworkAdaptersMaxIndex = -1;
        /// <summary>
        /// Keyed by upper-case MAC with a case-insensitive comparer. Only adapters that pass
        /// IsSupported are stored, and for a repeated MAC the first one wins.
        /// </summary>
        public Dictionary<string,NetworkAdapter> NetworkAdapters = new Dictionary<string,NetworkAdapter>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Keyed by the shortened drive letter, ignoring case.
        /// </summary>
        public Dictionary<string,CDRom> CDRoms = new Dictionary<string,CDRom>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<string, RunSection> RunSections = new Dictionary<string, RunSection>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<string, Service> Services = new Dictionary<string, Service>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<string, Service> Drivers = new Dictionary<string, Service>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// readonly still allows assignment inside a constructor, which the image-reading
        /// constructor uses when it replaces these bags.
        /// </summary>
        internal readonly FancyDictionary rawOS = new FancyDictionary();
        internal readonly FancyDictionary rawHALType = new FancyDictionary();
        internal readonly FancyDictionary rawHALVersion = new FancyDictionary();
        internal readonly FancyDictionary rawComputer = new FancyDictionary();
        internal readonly FancyDictionary rawProcessor = new FancyDictionary();
        internal readonly FancyDictionary rawBIOS = new FancyDictionary();

        public Dictionary<string, File> SystemFiles = new Dictionary<string, File>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<string, File> DriverFiles = new Dictionary<string, File>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<string, File> DriverCacheFiles = new Dictionary<string, File>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Sorted by disk Index. A repeated Index throws in PopulateDisks.
        /// </summary>
        public SortedList<int, Disk> Disks = new SortedList<int, Disk>();
        public Dictionary<string, LogicalDrive> RemovableDrives = new Dictionary<string, LogicalDrive>();
        /// <summary>
        /// Keyed by VolumeGuid with the default comparer, so lookups are case-sensitive. The
        /// image-reading constructor formats every VolumeGuid through FormatAsQuestionGuid, and
        /// format B gives lower-case hex digits, so drive bags and partition leaves carry the same
        /// text.
        /// </summary>
        public Dictionary<string,LogicalDrive> LogicalDrives = new Dictionary<string, LogicalDrive>();
        public Dictionary<string, MountedDevice> MountedDevices = new Dictionary<string, MountedDevice>();
        public VMMNetworkConnectivity NICConnectedToVMM;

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

        /// <summary>
        /// Each inner list is one controller: its device entries first and the controller's own
        /// entry last, which is the order PopulateControllers reads.
        /// </summary>
        internal readonly List<List<FancyDictionary>> rawQuickFixSection = new List<List<FancyDictionary>>();
        internal readonly List<List<FancyDictionary>> rawIDEController = new List<List<FancyDictionary>>();
        internal readonly List<List<FancyDictionary>> rawSCSIController = new List<List<FancyDictionary>>();
        internal readonly List<List<FancyDictionary>> rawNetworkAdapterConf = new List<List<FancyDictionary>>();

        /// <summary>
        /// Each inner list is one disk. It holds one AggregateList per partition, whose Head is the
        /// partition bag and whose Leaves are its volume bags, followed by a final entry whose Head
        /// is the disk bag.
        /// </summary>
        internal readonly List<List<AggregateList>> rawDisk = new List<List<AggregateList>>();
        internal readonly List<FancyDictionary> rawRunSection = new List<FancyDictionary>();
        internal readonly List<FancyDictionary> rawLogicalDrive = new List<FancyDictionary>();
        internal readonly List<FancyDictionary> rawNetworkAdapter = new List<FancyDictionary>();

        /// <summary>
        /// Runs in two phases. Each Populate call copies one node of root into its raw field, and
        /// then the typed objects are built from those fields. The Populate calls have no order
        /// among themselves, but the steps after them do.
        /// </summary>
        public SystemInformation(Root root)
        {
            // Missing nodes only throw when the root declares an encoding. Otherwise they are left
            // empty.
            var throwOnMissingNode = !string.IsNullOrEmpty(root.GetEncoding());

            Utils.Populate(root.OS, rawOS, throwOnMissingNode);
            Utils.Populate(root.HALType, rawHALType, throwOnMissingNode);
            Utils.Populate(root.HALVersion, rawHALVersion, throwOnMissingNode);
            Utils.Populate(root.Computer, rawComputer, throwOnMissingNode);
            Utils.Populate(root.Processor, rawProcessor, throwOnMissingNode);
            Utils.Populate(root.BIOS, rawBIOS, throwOnMissingNode);
            Utils.Populate(root.DriverFiles, rawDriverFile, throwOnMissingNode);
            Utils.Populate(root.SystemFiles, rawSystemFile, throwOnMissingNode);
            Utils.Populate(root.DriverCacheFiles, rawDriverCacheFile, throwOnMissingNode);
            Utils.Populate(root.Video, rawVideo, throwOnMissingNode);
            Utils.Populate(root.ParallelPort, rawParallelPort, throwOnMissingNode);
            Utils.Populate(root.SerialPort, rawSerialPort, throwOnMissingNode);
            Utils.Populate(root.Sound, rawSound, throwOnMissingNode);
            Utils.Populate(root.CDRom, rawCDRom, throwOnMissingNode);
            Utils.Populate(root.Service, rawService, throwOnMissingNode);
            Utils.Populate(root.Driver, rawDriver, throwOnMissingNode);
            Utils.Populate(root.QuickFixSection, rawQuickFixSection, throwOnMissingNode);
            Utils.Populate(root.IDEController, rawIDEController, throwOnMissingNode);
            Utils.Populate(root.SCSIController, rawSCSIController, throwOnMissingNode);
            Utils.Populate(root.Disk, rawDisk, throwOnMissingNode);
            Utils.Populate(root.RunSection, rawRunSection, throwOnMissingNode);
            Utils.Populate(root.LogicalDrive, rawLogicalDrive, throwOnMissingNode);
            Utils.Populate(root.NetworkAdapter, rawNetworkAdapter, throwOnMissingNode);

            // CoreSystem reads from the raw dictionaries, so it must come after Populate.
            CoreSystem = new System(this);
            PopulateControllers(rawIDEController, IDEControllers);
            PopulateControllers(rawSCSIController, SCSIControllers);
            PopulateCDRoms();
            PopulateNetworkAdapters();
            // Because root.OfflineConnectivityInfo is checked for null here, the null branch
            // inside VMMNetworkConnectivity is never reached from this constructor, and
            // NICConnectedToVMM is null instead.
            NICConnectedToVMM = root.OfflineConnectivityInfo != null
                                    ? new VMMNetworkConnectivity(root.OfflineConnectivityInfo)
                                    : null;

            // Logical drives must be loaded before disks, because partitions link to drives by
            // VolumeGuid and PopulateDisks indexes LogicalDrives directly.
            PopulateLogicalDrives();
            PopulateDisks();
            // Files, services, drivers and run sections depend on nothing built earlier, so they
            // can come last.
            PopulateFiles();
            PopulateServices();
            PopulateDrivers();
            PopulateRunSection();
        }
        #endregion

        #region Support for cleanupvolume
        /// <summary>
        /// This builds the inventory straight from virtual disk images instead of a captured
        /// description. Only disks and logical drives are filled in. Everything else stays empty
        /// and CoreSystem stays null.
        /// </summary>
        public SystemInformation(IEnumerable<string> vhdDisks)
        {
            // These new instances replace the ones made by the field initializers, so every
            // collection starts empty.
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
            RemovableDrives = new Dictionary<string,LogicalDrive>();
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

            // Disk index for the current image. It counts every path in vhdDisks, so disk indexes
            // follow the order of the sequence.
            var i = 0;
            // Each image is handled to the end, volumes included, before the next one is opened.
            // An exception from any image ends the constructor.
            foreach (var file in vhdDisks)
            {
                var diskProps =  new FancyDictionary();
                Log.DebugFormat("Try to open vhd(x) disk: '{0}'", file);
                // Each image is opened read-only. Disks without partitions add nothing to rawDisk,
                // but they still use up an index through i.
                using (var vd = VirtualDisk.OpenDisk(file, FileAccess.Read))
                {
                    // Stored as invariant text because the disk is later built through the same
                    // bag reader as captured input. Disk reads it back as Index.
                    diskProps.Add("Index", i.ToString(CultureInfo.InvariantCulture));
                    diskProps.Add("Signature", vd.Signature.ToString(CultureInfo.InvariantCulture));

                    if (vd.IsPartitioned)
                    {
                        var diskPartIndex = 0;
                        var pt = vd.Partitions;
                        Log.DebugFormat("Opened partitioned disk with signature: '{0}'", vd.Signature.ToString(CultureInfo.InvariantCulture));

                        // The same expression is used in PerformActionOnVolume. Both must produce
                        // the same disk id, or a volume listed here can never be found there.
                        var diskGuid = new MyGuid(pt.DiskGuid, MyGuid.ToGuid(vd.Signature));
                        // Stored under "GUID" in braced form. The volumes below carry the same id
                        // as their DiskGuid.
                        diskProps.Add("GUID", diskGuid.ToString("B"));

                        // Only BIOS (MBR) and GPT tables are handled. Any other table stops the
                        // whole constructor.
                        if (!(pt is BiosPartitionTable) && !(pt is GuidPartitionTable))
                        {
                            throw new NotSupportedException("Not supported partition table type");
                        }

                        // Maps each partition to its own property bag and to a list that collects
                        // the bags of the volumes found on it. The current count of that list is
                        // what makes each volume id unique further down.
                        var parts = new Dictionary<PartitionInfo, KeyValuePair<FancyDictionary, List<FancyDictionary>>>();
                        var diskParts = new List<FancyDictionary>();

                        foreach (var partitionInfo in pt.Partitions)
                        {
                            var biosPartitionInfo = partitionInfo as BiosPartitionInfo;
                            var gptPartitionInfo = partitionInfo as GuidPartitionInfo;

                            var partProps = new FancyDictionary();
                            // Only GPT entries can be EFI or basic data. For MBR entries both
                            // flags are false.
                            var isEfiPart = gptPartitionInfo != null && gptPartitionInfo.GuidType == GuidPartitionTypes.EfiSystem;
                            var isWindowsBasicData = gptPartitionInfo != null && gptPartitionInfo.GuidType == GuidPartitionTypes.WindowsBasicData;

                            // Position of the partition in the table's list, starting at 0. It is
                            // separate from the disk Index i.
                            partProps.Add("Index", diskPartIndex.ToString(CultureInfo.InvariantCulture));
                            partProps.Add("DiskIndex", i.ToString(CultureInfo.InvariantCulture));
                            // The fallback id is seeded with Data1 of the disk id times the byte
                            // offset of the partition. Partitions at different offsets on one disk
                            // then differ. With Data1 = 3 and FirstSector 2048 at 512 bytes, the
                            // seed is 3 * 1048576 = 3145728. This ulong product can overflow on
                            // very large values.
                            var partGuid = new MyGuid(partitionInfo.GuidType, MyGuid.ToGuid((ulong)diskGuid.Data1 * ((ulong)partitionInfo.FirstSector * (ulong)vd.SectorSize)));
                            partProps.Add("Guid", partGuid.ToGuid().ToString("B"));
                            partProps.Add("DiskGuid", diskGuid.ToGuid().ToString("B"));
                            // GPT basic data partitions get the fixed tag that PopulatePartition
                            // looks for. Every other partition keeps its table type text.
                            partProps.Add("Type", isWindowsBasicData ? GuidPartitionTableTag : partitionInfo.TypeAsString);
                            // Sizes are sector counts times sector size, computed in ulong: 204800
                            // sectors of 512 bytes give 104857600.
                            partProps.Add("Size", ((ulong)partitionInfo.SectorCount * (ulong)vd.SectorSize).ToString(CultureInfo.InvariantCulture));
                            partProps.Add("StartingOffset", ((ulong)partitionInfo.FirstSector * (ulong)vd.SectorSize).ToString(CultureInfo.InvariantCulture));

                            // EFI system partitions, and MBR partitions marked active, count as
                            // bootable. A GPT partition that is not EFI is never bootable.
                            var isBootable = isEfiPart || (biosPartitionInfo != null && biosPartitionInfo.IsActive);
                            partProps.Add("Bootable", isBootable.ToString(CultureInfo.InvariantCulture));
                            diskParts.Add(partProps);
                            var type = BootLoaderType.Unknown;

                            if (isBootable)
                            {
                                if (isEfiPart)
                                {
                                    type = BootLoaderType.Uefi;
                                }
                                else
                                {
                                    // Only active MBR partitions reach this branch, because a
                                    // bootable GPT partition is always an EFI partition.
                                    using(var stream = partitionInfo.Open())
                                    {
                                        var bytesPerSector = (int)vd.SectorSize;
                                        var bootSector = new byte[bytesPerSector];
                                        // Only the first sector is read, and the result of Read is
                                        // not checked. A short read leaves the rest of the buffer
                                        // as zeros, so nothing is matched there.
                                        stream.Read(bootSector, 0, bytesPerSector);
                                        var content = Encoding.ASCII.GetString(bootSector);
                                        // The boot sector text is searched for the loader name in
                                        // upper case. BOOTMGR is checked before NTLDR, so it wins
                                        // when both appear.
                                        if (content.Contains("bootmgr".ToUpper()))
                                        {
                                            type = BootLoaderType.Bootmgr;
                                        }
                                        else if (content.Contains("NTLDR".ToUpper()))
                                        {
                                            type = BootLoaderType.Ntldr;
                                        }
                                    }
                                }
                                Log.DebugFormat("Partition loader type: '{0}'", type);
                            }
                            // Written for every partition, as Unknown when the partition is not
                            // bootable. Each volume on the partition copies it further down.
                            partProps.Add("BootSectorType", type.ToString());

                            parts.Add(partitionInfo, new KeyValuePair<FancyDictionary, List<FancyDictionary>>(partProps, new List<FancyDictionary>()));
                            diskPartIndex++;
                        }

                        // Reset for each disk, so an EFI volume on one image never changes the BCD
                        // path on another.
                        var hasEFIVolume = false;
                        // GetPhysicalVolumes lists the volumes DiscUtils finds on this disk. Each
                        // one is tied to a partition and gets one logical drive bag.
                        foreach (VolumeInfo volInfo in new VolumeManager(vd).GetPhysicalVolumes())
                        {
                            PhysicalVolumeInfo volume = (PhysicalVolumeInfo) volInfo;
                            // This must give the same id that PerformActionOnVolume rebuilds. The
                            // formula and the per-partition count added later have to stay the
                            // same in both places.
                            var volumeGuid = new MyGuid(volume.PartitionIdentity, MyGuid.ToGuid((ulong)diskGuid.Data1 * ((ulong)volume.Partition.FirstSector * (ulong)vd.SectorSize)));
                            // The partition id is seeded with the byte offset alone, not
                            // multiplied by the disk id, so it differs from the seed of
                            // volumeGuid.
                            var partGuid = new MyGuid(volume.PartitionIdentity, MyGuid.ToGuid((ulong)volume.Partition.FirstSector * (ulong)vd.SectorSize));

                            var volumeProps = new FancyDictionary();
                            // These volume-level flags come from the volume's own partition and
                            // are independent of the partition pass above.
                            var isEfiVolume = volume.Partition.GuidType == GuidPartitionTypes.EfiSystem;
                            var isWindowsBasicData = volume.Partition.GuidType == GuidPartitionTypes.WindowsBasicData;
                            var hasWindowsFolder = false;

                            var hasBCD = false;
                            // Created for every volume before it is known whether a BCD exists.
                            // The hasBCD check further down either keeps it or disposes it.
                            TempFile tmpBCDFile = new TempFile();
                            string bootINI = null;
                            PartitionInfo linkedPart;

                            using (var partitionStream = volume.Open())
                            {
                                DiscFileSystem fs = null;
                                NtfsFileSystem ntfs = null;
                                FatFileSystem fat = null;
                                // NTFS is tried first, so a volume that matches both file systems
                                // is treated as NTFS unless it is an EFI system partition.
                                if (NtfsFileSystem.Detect(partitionStream))
                                {
                                    ntfs = new NtfsFileSystem(partitionStream);
                                }
                                else if (FatFileSystem.Detect(partitionStream))
                                {
                                    fat = new FatFileSystem(partitionStream);
                                }
                                // An EFI system partition is always opened as FAT, even if neither
                                // detection matched. For other volumes NTFS wins over FAT, and fs
                                // stays null when neither is found.
                                fs = isEfiVolume ? (DiscFileSystem)(fat = new FatFileSystem(partitionStream)) : ntfs ?? (DiscFileSystem)fat;

                                if (fs != null)
                                {
                                    using (fs)
                                    {
                                        // The friendly name is always replaced, because fs is
                                        // non-null only when ntfs or fat is set. The FAT check
                                        // comes second, so an EFI volume that was also detected as
                                        // NTFS is still named FAT or FAT32, which matches the fs
                                        // actually used.
                                        var fsName = fs.FriendlyName;
                                        if (ntfs != null)
                                            fsName = "NTFS";
                                        if (fat != null)
                                            fsName = fat.FatVariant == FatType.Fat32 ? "FAT32" : "FAT";
                                        volumeProps.Add("FileSystem", fsName);
                                        // The label is stored as VolumeName, which LogicalDrive
                                        // reads for fixed drives.
                                        volumeProps.Add("VolumeName", fs.VolumeLabel);
                                        Log.DebugFormat("Opened volume with label '{0}' and file system: '{1}'", fs.VolumeLabel, fsName);

                                        if (isEfiVolume)
                                        {
                                            // This is set again for each EFI volume, so the last
                                            // EFI volume on the disk decides it. It is never reset
                                            // by volumes that are not EFI.
                                            hasEFIVolume = fs.DirectoryExists(BCD.Constants.EfiMicrosoft) && fs.DirectoryExists(BCD.Constants.EfiBoot);
                                        }

                                        if (isWindowsBasicData)
                                        {
                                            // Checked only on basic data volumes. On other volumes
                                            // hasWindowsFolder stays false and no WindowsExists
                                            // key is written.
                                            hasWindowsFolder = fs.DirectoryExists("\\Windows");
                                        }

                                        // When an EFI volume with both directories has been seen
                                        // earlier on this disk, the BCD is looked for at the EFI
                                        // path on this and every later volume. Otherwise it is
                                        // looked for at the boot path. The order in which volumes
                                        // are listed changes the result.
                                        var sourceBcd = hasEFIVolume ? BCD.Constants.EfiBootMgr : BCD.Constants.BootBcd;
                                        hasBCD = fs.FileExists(sourceBcd);

                                        // The copy goes through global::System.IO.File because the
                                        // nested System and File classes hide the namespace and
                                        // the static class of those names here. The whole BCD
                                        // stream is copied into the temp file path.
                                        if (hasBCD)
                                        {
                                            using
                                                (var outputStream = global::System.IO.File.Open(tmpBCDFile.Path, FileMode.OpenOrCreate,
                                                                              FileAccess.Write))
                                            {
                                                using (
                                                    var fsSource = fs.OpenFile(sourceBcd, FileMode.Open, FileAccess.Read
                                                                          ))
                                                {
                                                    fsSource.CopyTo(outputStream);
                                                }
                                            }
                                        }
                                            
                                        // Path.Combine("\\", "boot.ini") yields "\boot.ini", so
                                        // only the root folder is checked.
                                        if (fs.FileExists(Path.Combine("\\", "boot.ini")))
                                        {
                                            if (ntfs != null)
                                            {
                                                // The root listing below needs hidden and system
                                                // files to be visible, so that boot.ini shows up on
                                                // NTFS.
                                                ntfs.NtfsOptions.HideHiddenFiles = false;
                                                ntfs.NtfsOptions.HideSystemFiles = false;
                                            }
                                            // The root listing is matched ignoring case, so
                                            // "BOOT.INI" is found too. When nothing matches,
                                            // bootINI stays null and no BootINI key is written.
                                            var bootini =
                                                fs.Root.GetFiles().FirstOrDefault(f => (0 == String.Compare(f.Name, "boot.ini"
                                                                                                             ,
                                                                                                             StringComparison
                                                                                                                 .
                                                                                                                 OrdinalIgnoreCase))
                                                    );
                                            if (bootini != null)
                                            {
                                                using (var sr = bootini.OpenText())
                                                {
                                                    // The whole file is read as text. PopulatePartition
                                                    // later copies it to LogicalDrive.BootINI, for
                                                    // bootable partitions only.
                                                    bootINI = sr.ReadToEnd();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            

                            // Every image volume is written as a fixed drive, so LogicalDrive
                            // reads all of its detailed fields.
                            volumeProps.Add("DriveType", ((int)DriveType.Fixed).ToString(CultureInfo.InvariantCulture));
                            // The volume identity string is stored as VolumeSerialNumber.
                            volumeProps.Add("VolumeSerialNumber", volume.Identity);
                            volumeProps.Add("BytesPerSector", ((int) vd.SectorSize).ToString(CultureInfo.InvariantCulture));
                            // No FullSize key is written, so LogicalDrive falls back to this Size.
                            volumeProps.Add("Size", volume.Length.ToString(CultureInfo.InvariantCulture));
                            // The LogicalDrive constructor does not read WindowsDrive,
                            // WindowsExists or EFIExists. PopulatePartition reads them from this
                            // same bag when the partition carries the GPT basic data tag.
                            volumeProps.Add("WindowsDrive", isWindowsBasicData.ToString(CultureInfo.InvariantCulture));
                            if (isWindowsBasicData) 
                               volumeProps.Add("WindowsExists", hasWindowsFolder.ToString(CultureInfo.InvariantCulture));
                            // Reflects hasEFIVolume at the moment this volume is processed, so
                            // volumes listed before the disk's EFI volume carry false.
                            volumeProps.Add("EFIExists", hasEFIVolume.ToString(CultureInfo.InvariantCulture));
                            volumeProps.Add("BCDExists", hasBCD.ToString(CultureInfo.InvariantCulture));
                            if (hasBCD)
                            {
                                // The temp file is kept on purpose, because its path is read back
                                // later as BCDFilePath. It is disposed only when no BCD was
                                // copied.
                                volumeProps.Add("BCDPath", tmpBCDFile.Path);
                            }
                            else
                            {
                                tmpBCDFile.Dispose();
                            }
                            // When boot.ini was not found or was empty, no key is written.
                            if (!string.IsNullOrEmpty(bootINI))
                            {
                                volumeProps.Add("BootINI", bootINI);
                            }

                            // The bag is added before its VolumeGuid, PartitionGuid and DiskGuid
                            // keys are written. PopulateLogicalDrives reads the list only after
                            // every image has been processed.
                            rawLogicalDrive.Add(volumeProps);

                            // This is matched by partition identity when there is one, else by
                            // identical sector bounds. First() throws if nothing matches.
                            linkedPart = FindPartitionInfo(parts.Keys, volume);
                            // The loader type comes from the partition's bag, written during the
                            // partition pass, so every volume on one partition gets the same
                            // value.
                            volumeProps.Add("BootSectorType",
                                            parts[linkedPart].Key
                                            .GetEnum("BootSectorType", BootLoaderType.Unknown).ToString());
                            // Several volumes can sit on one partition, so each later one adds the
                            // count already linked to it. Without this they would all share one
                            // VolumeGuid and PopulateLogicalDrives would keep only the first. The
                            // first volume adds 0, the second adds 1.
                            volumeGuid.Data1 += parts[linkedPart].Value.Count;
                            // With a base Data1 of X, the third volume linked to one partition
                            // ends up with X + 2. The braced "\??\Volume{...}" text is the key
                            // that LogicalDrives and PopulatePartition use.
                            volumeProps.Add("VolumeGuid", MountedDevice.FormatAsQuestionGuid(volumeGuid.ToGuid()));
                            volumeProps.Add("PartitionGuid", partGuid.ToString("B"));
                            volumeProps.Add("DiskGuid", diskGuid.ToString("B"));

                            // The volume is added only after its id is computed, which makes the
                            // count read above equal to the number of earlier volumes on the
                            // partition.
                            parts[linkedPart].Value.Add(volumeProps);
                        }
                        // This builds one entry per partition, each with its volumes as leaves.
                        // The disk properties go last, because PopulateDisks reads the disk from
                        // Last() and treats every earlier entry as a partition.
                        List<AggregateList> parentBinderies =
                            parts.Select(pi => new AggregateList() { Head = pi.Value.Key, Leaves = pi.Value.Value }).ToList();
                        // Only partitioned disks reach this point, so an image without a partition
                        // table adds nothing to rawDisk.
                        parentBinderies.Add(new AggregateList {Head =  diskProps});
                        rawDisk.Add(parentBinderies);
                    }
                }
                // Incremented after the using block, so every path uses up an index whether or not
                // it was partitioned.
                i++;
            }
            // Logical drives must be loaded before disks, because PopulatePartition looks each
            // volume up by VolumeGuid.
            PopulateLogicalDrives();
            PopulateDisks();
        }

        /// <summary>
        /// Links a DiscUtils volume back to the partition entry it lives on. First throws
        /// InvalidOperationException when no partition matches.
        /// </summary>
        private static PartitionInfo FindPartitionInfo(IEnumerable<PartitionInfo> partitions, PhysicalVolumeInfo volume)
        {
            // A non-empty identity means a GPT volume, so every partition is cast to
            // GuidPartitionInfo. A mixed list would throw here.
            return (Guid.Empty != volume.PartitionIdentity)
                ? partitions.Cast<GuidPartitionInfo>().First(part => part.Identity == volume.PartitionIdentity)
                : partitions.First(part => (part.FirstSector == volume.Partition.FirstSector) && (part.LastSector == volume.Partition.LastSector) && (part.SectorCount == volume.Partition.SectorCount));
        }

        /// <summary>
        /// Reopens the images to find one volume by the ids the image-reading constructor gave it,
        /// then runs action with that volume's file system and the image path. Images are opened
        /// for reading and writing so that the action can change the volume. searchDiskGuid has to
        /// equal the rebuilt disk id, and searchVolumeGuid the volume id including its
        /// per-partition count.
        /// </summary>
        internal static void PerformActionOnVolume(IEnumerable<string> vhdList, Guid searchDiskGuid, Guid searchVolumeGuid, Action<IFileSystem,string> action)
        {
            foreach (var file in vhdList)
            {
                using (var vd = VirtualDisk.OpenDisk(file, FileAccess.ReadWrite))
                {
                    // Images without a partition table are passed over, as in the constructor.
                    if (vd.IsPartitioned)
                    {
                        var pt = vd.Partitions;
                        var diskGuid = new MyGuid(pt.DiskGuid, MyGuid.ToGuid(vd.Signature));
                        // Disks without partitions and disks whose rebuilt id does not match are
                        // skipped. The search continues with the next file.
                        if (diskGuid.ToGuid() != searchDiskGuid) continue;
                        // Only the number of volumes already linked to each partition matters
                        // here. The lists play the role of the volume bag lists in the
                        // constructor.
                        var parts = new Dictionary<PartitionInfo, List<PhysicalVolumeInfo>>();
                        foreach (var partitionInfo in pt.Partitions)
                        {
                            parts[partitionInfo] = new List<PhysicalVolumeInfo>();
                        }
                        foreach (VolumeInfo volInfo in new VolumeManager(vd).GetPhysicalVolumes())
                        {
                            PhysicalVolumeInfo volume = (PhysicalVolumeInfo)volInfo;
                            // The id is rebuilt from the disk id and the byte offset of the
                            // partition, the same way as in the VHD-reading constructor. With
                            // Data1 = 2 and a partition at sector 2048 of 512 bytes, the seed is 2
                            // * 1048576 = 2097152.
                            var volumeGuid = new MyGuid(volume.PartitionIdentity, MyGuid.ToGuid((ulong)diskGuid.Data1 * ((ulong)volume.Partition.FirstSector * (ulong)vd.SectorSize)));
                            // Uses the same matching as the constructor, so each volume lands on
                            // the same partition in both places.
                            var linkedPart = FindPartitionInfo(parts.Keys, volume);
                            // This must match the ids made in the VHD-reading constructor step for
                            // step, or searchVolumeGuid is never found. The count is taken before
                            // this volume is added, so the first volume on a partition keeps its
                            // base id.
                            volumeGuid.Data1 += parts[linkedPart].Count;//Wi2k3 SP1 EFV issue
                            parts[linkedPart].Add(volume);
                        
                            // Compared as Guid values, not as the "\??\Volume{...}" text used as a
                            // key elsewhere.
                            if (volumeGuid.ToGuid() == searchVolumeGuid)
                            {
                                using (var partitionStream = volume.Open())
                                {
                                    DiscFileSystem fs = null;
                                    // Unlike the constructor, this does not force an EFI system
                                    // partition to FAT; detection alone decides.
                                    if (NtfsFileSystem.Detect(partitionStream))
                                    {
                                        fs = new NtfsFileSystem(partitionStream);
                                    }
                                    else if (FatFileSystem.Detect(partitionStream))
                                    {
                                        fs = new FatFileSystem(partitionStream);
                                    }

                                    if (fs != null)
                                    {
                                        // The call happens inside the using blocks, so the file
                                        // system and the disk stay open only while action runs.
                                        action(fs, file);
                                        // The action is run at most once per disk, on the first
                                        // volume whose id matches.
                                        break;
                                    }
                                    Log.WarnFormat("Unknown file system on found volume: {0}", volumeGuid);
                                    // A matching volume with an unknown file system ends the
                                    // search on this disk without running the action.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Static because it writes only into the dictionary it is given. The constructor calls it
        /// once for IDE and once for SCSI controllers.
        /// </summary>
        private static void PopulateControllers(IEnumerable<List<FancyDictionary>> rawController, Dictionary<string, Controller> controllers)
        {
            if (rawController != null)
            {
                foreach (var props in rawController)
                {
                    // The last entry holds the controller itself and every earlier entry is one
                    // attached device. An empty list throws here. A duplicate DeviceID throws in
                    // Add.
                    var c = new Controller(props.Last())
                                {
                                    ControllerDevices = new ControllerDevice[props.Count - 1]
                                };
                    // The controller is stored before its devices are filled, and the array is
                    // then filled in place.
                    controllers.Add(c.DeviceID, c);
                    Log.DebugFormat("CONTROLLER: {0}, #devices {1}", c.DeviceID, c.ControllerDevices.Length);

                    // With three entries, the controller comes from entry 2 and entries 0 and 1
                    // become its devices.
                    for (var i = 0; i < props.Count - 1; i++)
                    {
                        var cd = new ControllerDevice(props[i]);
                        c.ControllerDevices[i] = cd;
                        Log.DebugFormat("\tDEVICE: {0}", cd.DeviceID);
                    }
                }
            }
        }

        private void PopulateNetworkAdapters()
        {
            if (rawNetworkAdapter != null)
            {
                foreach (var props in rawNetworkAdapter)
                {
                    // Built for every entry, supported or not, so that each Index counts toward
                    // NetworkAdaptersMaxIndex.
                    var na = new NetworkAdapter(props);

                    // This tracks the largest Index over all adapters, including the ones that are
                    // not supported.
                    NetworkAdaptersMaxIndex = Math.Max(NetworkAdaptersMaxIndex, na.Index);
                    // Unsupported adapters are dropped here. A second supported adapter with the
                    // same MAC is skipped without a log entry.
                    if (NetworkAdapter.IsSupported(na))
                    {
                        Log.DebugFormat("NETWORKADAPTER: MAC[{0}] '{1}' ({2})", na.MACAddress, na.ServiceName, na.PNPDeviceID);
                        // The lookup uses the raw MAC, but the key stored is upper case. Because
                        // the dictionary ignores case, both lead to the same key.
                        if (!NetworkAdapters.ContainsKey(na.MACAddress))
                        {
                            NetworkAdapters.Add(na.MACAddress.ToUpperInvariant(), na);
                        }
                    }
                }
            }
        }

        private void PopulateCDRoms()
        {
            if (rawCDRom != null)
            {
                foreach (var props in rawCDRom)
                {
                    // The CDRom constructor shortens Drive first, so "D:" in one entry and "D" in
                    // another collide, and the second Add throws.
                    var cd = new CDRom(props);
                    // A duplicate or null drive letter throws.
                    CDRoms.Add(cd.Drive, cd);
                    Log.DebugFormat("CDROM: [{0}] '{1}' Controller: {2}/{3}/{4}/{5}", cd.Drive, cd.PNPDeviceID,
                                    cd.SCSIBus,
                                    cd.SCSILogicalUnit,
                                    cd.SCSIPort, cd.SCSITargetId);
                }
            }
        }

        private void PopulateRunSection()
        {
            if (rawRunSection != null)
            {
                foreach (var props in rawRunSection)
                {
                    var rs = new RunSection(props);
                    // A duplicate or null name throws.
                    RunSections.Add(rs.Name, rs);
                    Log.DebugFormat("RUNSECTION: {0}", rs.Name);
                }
            }
        }

        /// <summary>
        /// Services go into a case-insensitive dictionary keyed by Name, and a repeated name throws
        /// in Add.
        /// </summary>
        private void PopulateServices()
        {
            if (rawService != null)
            {
                foreach (var props in rawService)
                {
                    // A missing Start value counts as Boot.
                    var startValue = props.GetEnumFromInt("Start", Service.StartMode.Boot);
                    var s = new Service(props, startValue);
                    Services.Add(s.Name, s);
                }
            }
        }

        /// <summary>
        /// Works like PopulateServices but fills Drivers. The same name may appear in both, since
        /// they are separate dictionaries.
        /// </summary>
        private void PopulateDrivers()
        {
            if (rawDriver != null)
            {
                foreach (var props in rawDriver)
                {
                    var startValue = props.GetEnumFromInt("Start", Service.StartMode.Boot);
                    var s = new Service(props, startValue);
                    Drivers.Add(s.Name, s);
                }
            }
        }

        /// <summary>
        /// Turns three raw lists into three dictionaries keyed by lower-case file name. The keys
        /// are lowered even though the comparer already ignores case.
        /// </summary>
        private void PopulateFiles()
        {
            if (rawSystemFile != null)
            {
                foreach (var props in rawSystemFile)
                {
                    var f = new File(props);
                    // A renamed system file is keyed by its internal name, so lookups go by the
                    // name it was built with. Keys are lower case, and duplicates throw.
                    SystemFiles.Add(Utils.IsRenamedSysFile(f.Name, f.InternalName) ? f.InternalName.ToLowerInvariant() : f.Name.ToLowerInvariant(), f);
                }
            }
            if (rawDriverFile != null)
            {
                foreach (var props in rawDriverFile)
                {
                    var f = new File(props);
                    // Driver files and driver cache files are keyed by Name alone, and a repeated
                    // name throws.
                    DriverFiles.Add(f.Name.ToLowerInvariant(), f);
                }
            }
            if (rawDriverCacheFile != null)
            {
                foreach (var props in rawDriverCacheFile)
                {
                    var f = new File(props);
                    DriverCacheFiles.Add(f.Name.ToLowerInvariant(), f);
                }
            }
        }




        /// <summary>
        /// Builds each disk and its partitions, then in a second pass records each partition extent
        /// on its logical drive. LogicalDrives must already be filled when this runs.
        /// </summary>
        private void PopulateDisks()
        {
            foreach (var aggDisk in rawDisk)
            {
                // The disk entry is last and the partitions come first, as built by the
                // VHD-reading constructor. An empty list throws.
                var disk = new Disk(aggDisk.Last().Head)
                               {
                                   Partitions = new Partition[aggDisk.Count - 1]
                               };
                // A repeated disk Index throws in SortedList.Add.
                Disks.Add(disk.Index, disk);

                // With four entries, the disk comes from entry 3 and entries 0 to 2 become
                // partitions 0 to 2, in list order.
                for (var i = 0; i < aggDisk.Count - 1; i++)
                {
                    var p = PopulatePartition(aggDisk[i]);
                    p.Disk = disk;
                    disk.Partitions[i] = p;
                }
                Log.DebugFormat("DISK: {0}, signature={1,0:x8} #partitions {2}", disk.Index, disk.Signature,
                                disk.Partitions.Length);

                // Runs after every partition of this disk is built, so every extent already has
                // its Partition set.
                foreach (var part in disk.Partitions) 
                {
                    Log.DebugFormat("\tPARTITION: {0}.{1} Bootable={2}, #LDs {3}",part.DiskIndex,part.Index, part.Bootable,part.LogicalDrives.Count);
                    foreach (var linkedLd in part.LogicalDrives.Values)
                    {
                        // Every linked drive was found in PopulatePartition, so this lookup does
                        // not throw for those drives.
                        var ld = LogicalDrives[linkedLd.VolumeGuid];
                        // Each logical drive can hold each extent index only once. A repeated
                        // index means the input is inconsistent, so it throws.
                        if (ld.Extents.ContainsKey(linkedLd.Index))
                        {
                            throw new InvalidOperationException(string.Format("Partition with index {0} already exists on volume '{1}'",
                                linkedLd.Index, linkedLd.VolumeGuid));
                        }
                        ld.Extents.Add(linkedLd.Index, linkedLd);
                        Log.DebugFormat("\t\tLOGICALDRIVE: {0}({1}-{2}), WindowsDrive={3}, IsBoot={4}, BootSectorType={5}, FullSize={6}, [{7}-{8}]",
                            ld.DeviceID, ld.DiskGuid,ld.VolumeGuid, ld.WindowsDrive,ld.IsBoot,ld.BootLoader,ld.FullSize, linkedLd.StartingAddress,linkedLd.EndingAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one partition from its Head and connects each leaf volume to its LogicalDrive. It
        /// sets boot data on the drives of bootable partitions and Windows data on the drives of
        /// GPT basic data partitions. The two branches exclude each other, and a bootable partition
        /// takes the first.
        /// </summary>
        private Partition PopulatePartition(AggregateList partitionProp)
        {
            var isBootAssigned = false;
            var rawProps = partitionProp.Head;
            var partition = new Partition(rawProps);
            var rawDiskMap = partitionProp.Leaves;
            // A partition can exist without volumes. It is then returned with no logical drives.
            if (rawDiskMap == null) return partition;//when you mount VHD(x) under R2 partition exist but it doesn't have volumes

            // The capacity is the leaf count. Leaves skipped below leave part of it unused.
            partition.LogicalDrives = new SortedList<ulong, PartitionLogicalDrive>(rawDiskMap.Count);
            foreach (var rawPartitionProperty in rawDiskMap)
            {
                var pld = new PartitionLogicalDrive(rawPartitionProperty);
                LogicalDrive ld;

                // Volumes that do not belong to a known logical drive are left out of this
                // partition.
                if (!LogicalDrives.TryGetValue(pld.VolumeGuid, out ld)) 
                    { Log.DebugFormat("Didn't associate logical drive {0}",pld.VolumeGuid); continue; }
                
                // For a bootable partition, the BCD path, the boot.ini text and the loader type
                // are copied from the leaf onto the drive.
                if (partition.Bootable)
                {
                    ld.BCDExists = rawPartitionProperty.GetBoolean("BCDExists", false);
                    if (ld.BCDExists)
                    {
                        ld.BCDFilePath = rawPartitionProperty.GetString("BCDPath", null);
                    }
                    string bootINIContent = null;
                    rawPartitionProperty.TryGetValue("BootINI", out bootINIContent);
                    if (!string.IsNullOrEmpty(bootINIContent))
                    {
                        ld.BootINI = bootINIContent;
                    }
                    ld.BootLoader = rawPartitionProperty.GetEnum("BootSectorType", BootLoaderType.Unknown);
                    // Only the first logical drive on a bootable partition that has a BCD, BOOTMGR
                    // in its boot sector, and no drive letter is marked IsBoot. Once one is found,
                    // later drives on the partition are not tested.
                    if (!isBootAssigned)
                    {
                        // For image-built drives, an EFI volume carries Uefi and so never
                        // qualifies. An active MBR partition qualifies when its boot sector text
                        // held BOOTMGR and a BCD was copied. No DriveLetter key is written for
                        // those drives.
                        ld.IsBoot = ld.BCDExists && ld.BootLoader == BootLoaderType.Bootmgr && string.IsNullOrEmpty(ld.DriveLetter);
                        isBootAssigned = ld.IsBoot;
                    }
                }
                else if (partition.Type.Equals(GuidPartitionTableTag, StringComparison.OrdinalIgnoreCase))
                {
                    // Only partitions tagged as GPT basic data get these flags, and their
                    // BootLoader is set to Uefi regardless of the leaf's BootSectorType.
                    ld.WindowsDrive = rawPartitionProperty.GetBoolean("WindowsDrive", false);
                    ld.WindowsExists = rawPartitionProperty.GetBoolean("WindowsExists", false);
                    ld.EFIExists = rawPartitionProperty.GetBoolean("EFIExists", false);
                    ld.BootLoader = BootLoaderType.Uefi;
                }
                // The back reference is set before the extent is stored, so the stored entry is
                // complete.
                pld.Partition = partition;
                // Two volumes with the same starting address on one partition throw.
                partition.LogicalDrives.Add(pld.StartingAddress, pld);
                // The size is taken from the address range only when no size was given. Addresses
                // 0 to 1023 give 1024.
                if (ld.FullSize == 0)
                    ld.FullSize = 1 + pld.EndingAddress - pld.StartingAddress;
            }
            return partition;
        }


        /// <summary>
        /// Builds every drive before any disk and keys each one by VolumeGuid. The first drive with
        /// a given key wins.
        /// </summary>
        private void PopulateLogicalDrives()
        {
            if (rawLogicalDrive != null)
            {
                foreach (var props in rawLogicalDrive)
                {
                    var ld = new LogicalDrive(props);
                    // The first drive with a given VolumeGuid wins and later ones are dropped. A
                    // null VolumeGuid throws.
                    if (!LogicalDrives.ContainsKey(ld.VolumeGuid))
                        LogicalDrives.Add(ld.VolumeGuid, ld);
                }
            }
        }
    }
}
