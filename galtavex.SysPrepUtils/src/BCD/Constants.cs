/*
 * Defines BCD file locations inside a boot volume, the bit layout of element and object type
 * codes, and enums for those codes. An element type packs a 4-bit class, a 4-bit format and a
 * 24-bit subtype. MAKE_BCDE_DATA_TYPE builds such a value and the GET_ methods split it, so each
 * member of the element type enums decodes to one BCDE_CLASS and one BCDE_FORMAT. Object types
 * keep BCDO_TYPE in the top nibble, with the image type and application type below it.
 */
using System;
using System.IO;

namespace LorreTro.SysPrepUtils.BCD
{
	/// <summary>
	/// Constants and enums for working with the BCD store.
	/// </summary>
	public abstract class Constants
	{
		/// <summary>
		/// Declared before Efi and DefaultBcdDir, but those are const and inlined at compile time,
		/// so this initializer does not see a null. Yields "EFI\Microsoft\boot": DiscUtils finds FAT
		/// entries by their long names only, not by the 8.3 name "MICROS~1".
		/// </summary>
		public static readonly string EfiMicrosoft = Path.Combine( Constants.Efi, "Microsoft", Constants.DefaultBcdDir );

		/// <summary>
		/// Relative path EFI\boot on Windows, with no leading separator.
		/// </summary>
		public static readonly string EfiBoot = Path.Combine( "EFI", "boot" );

		/// <summary>
		/// Static readonly initializers run in declaration order, so this one must stay below
		/// EfiMicrosoft; placed above it, it would see null and Path.Combine would throw. It yields
		/// EFI\Microsoft\boot\bcd.
		/// </summary>
		public static readonly string EfiBootMgr = Path.Combine( Constants.EfiMicrosoft, Constants.DefaultBcdFileName );

		/// <summary>
		/// This uses only const parts, so declaration order does not matter here. Because RootPath
		/// is a separator, Path.Combine keeps it, and the result is the rooted path \boot\bcd.
		/// </summary>
		public static readonly string BootBcd = Path.Combine( Constants.RootPath, Constants.DefaultBcdDir, Constants.DefaultBcdFileName );

		public const string DefaultBcdDir = @"boot";
		public const string DefaultBcdFileName = @"bcd";
		public const string DefaultBootmgrFileName = "bootmgr";

		public const String NtLdr = "NTLDR";
		public const String Efi = "EFI";
		public const string RootPath = "\\";

		/// <summary>
		/// File name given to the copy of a BCD store that fails to open; the copy goes in the same
		/// directory as the store.
		/// </summary>
		public static readonly string BadBootBcdFileName = "BadBcdFile";

		public static Guid BootManagerObjectGUID = new Guid( "{9dea862c-5cdd-4e70-acc1-f32b344d4795}" );

		#region Element data types
		/// <summary>
		/// Each part is masked to its field width before shifting, so an oversized class, format or
		/// subtype is cut off instead of spilling into the next field. LIBRARY (1), STRING (2) and
		/// subtype 4 give 0x10000000 | 0x02000000 | 0x4 = 0x12000004, the value of
		/// BcdLibraryString_Description.
		/// </summary>
		public static UInt32 MAKE_BCDE_DATA_TYPE( Constants.BCDE_CLASS _Class, Constants.BCDE_FORMAT _Format, UInt32 _Subtype )
		{
			return ((UInt32)((UInt32)_Class & 0xF)) << 28 |
				  ((UInt32)((UInt32)_Format & 0xF)) << 24 |
				  ((UInt32)(_Subtype & 0x00FFFFFF));
		}

		/// <summary>
		/// Shifting an unsigned 32-bit value right by 28 leaves only the top nibble, so no mask is
		/// needed; 0x12000004 gives 1, LIBRARY. Nibbles 5 to 15 cast without error to enum values
		/// that have no named member.
		/// </summary>
		public static BCDE_CLASS GET_BCDE_DATA_CLASS( UInt32 _DataType )
		{
			return (Constants.BCDE_CLASS)(_DataType >> 28);
		}

		/// <summary>
		/// The mask drops the class nibble that the shift leaves behind: 0x12000004 &gt;&gt; 24 is
		/// 0x12, and &amp; 0xF leaves 2, STRING.
		/// </summary>
		public static BCDE_FORMAT GET_BCDE_DATA_FORMAT( UInt32 _DataType )
		{
			return (Constants.BCDE_FORMAT)((_DataType >> 24) & 0xF);
		}

		/// <summary>
		/// Keeps the low 24 bits, so 0x12000004 gives 4.
		/// </summary>
		public static UInt32 GET_BCDE_DATA_SUBTYPE( UInt32 _DataType )
		{
			return _DataType & 0x00FFFFFF;
		}

		#endregion Element data types

		#region Object types
		public static BCDO_TYPE GET_BCDO_TYPE( UInt32 objType )
		{
			return (Constants.BCDO_TYPE)(objType >> 28);
		}

		/// <summary>
		/// The low 20 bits are the application type and bits 20 to 23 are the image type. For
		/// 0x10200003, 0x102 &amp; 0xF gives image type 2, Boot, and the low bits give 3,
		/// WindowsBootLoader; the top nibble is not returned.
		/// </summary>
		public static void ParseAppObjectType( UInt32 objType, out Constants.AppImageType imageType, out Constants.AppType appType )
		{
			BCDO_TYPE boType = GET_BCDO_TYPE( objType );
			appType = (Constants.AppType)(objType & 0x000FFFFF);
			imageType = (Constants.AppImageType)((objType >> 20) & 0x0F);
		}

		/// <summary>
		/// Only WindowsBootLoader and LegacyNtLdr map to a supported loader; every other value,
		/// including ones with no named member, gives Unsupported.
		/// </summary>
		public static BootAppType GetBootAppType( Constants.AppType appType )
		{
			return appType == Constants.AppType.WindowsBootLoader ? BootAppType.WinLoader :
				  appType == Constants.AppType.LegacyNtLdr ? BootAppType.NtLdr : BootAppType.Unsupported;
		}

		/// <summary>
		/// Values of the top nibble of an object type, as returned by GET_BCDO_TYPE.
		/// </summary>
		public enum BCDO_TYPE : int
		{
			Application = 0x1,
			Inherited = 0x02,
		}

		#endregion Object types

		#region Copy object flags
		/// <summary>
		/// Flag values that the store's CopyObject takes as a uint; Store passes
		/// DeleteExistingObject.
		/// </summary>
		public enum CopyObjectFlags : uint
		{
			None = 0x00000000,
			CreateNewId = 0x00000001,
			DeleteExistingObject = 0x00000002,
		}

		#endregion Copy object flags

		/// <summary>
		/// Values of bits 20 to 23 of an application object type, as read by ParseAppObjectType.
		/// </summary>
		public enum AppImageType : int
		{
			Firmware = 0x1,
			Boot = 0x2,
			LegacyLoader = 0x3,
			RealModeCode = 0x4,
		}

		/// <summary>
		/// Values of the low 20 bits of an application object type.
		/// </summary>
		public enum AppType : int
		{
			FirmwareBootManager = 0x1,
			WindowsBootManager = 0x02,
			WindowsBootLoader = 0x03,
			WindowsResumeApplication = 0x04,
			MemoryTester = 0x05,
			LegacyNtLdr = 0x06,
			LegacySetupLdr = 0x07,
			BootSector = 0x08,
			StartupModule = 0x09,
			GenericApplication = 0x0A,
		}

		#region BCDE_FORMAT Enum
		/// <summary>
		/// Values of bits 24 to 27 of an element type; Element's WMI constructor uses this value to
		/// choose the property that holds the data.
		/// </summary>
		public enum BCDE_FORMAT : int
		{
			NONE = 0,
			DEVICE = 1,
			STRING = 2,
			OBJECT = 3,
			OBJECT_LIST = 4,
			INTEGER = 5,
			BOOLEAN = 6,
			INTEGER_LIST = 7,
		}
		#endregion

		#region BCDE_CLASS Enum
		/// <summary>
		/// Values of the top nibble of an element type.
		/// </summary>
		public enum BCDE_CLASS : int
		{
			NONE = 0,
			LIBRARY = 1,
			APPLICATION = 2,
			DEVICE = 3,
			OEM = 4,
		}
		#endregion

		#region BcdBootMgrElementTypes Enum
		/// <summary>
		/// Full packed element types, each with class 2, APPLICATION; for example, 0x24000001
		/// decodes to format 4, OBJECT_LIST, subtype 1.
		/// </summary>
		public enum BcdBootMgrElementTypes : uint
		{
			BcdBootMgrObjectList_DisplayOrder = 0x24000001,
			BcdBootMgrObjectList_BootSequence = 0x24000002,
			BcdBootMgrObject_DefaultObject = 0x23000003,
			BcdBootMgrInteger_Timeout = 0x25000004,
			BcdBootMgrBoolean_AttemptResume = 0x26000005,
			BcdBootMgrObject_ResumeObject = 0x23000006,
			BcdBootMgrObjectList_ToolsDisplayOrder = 0x24000010,
			BcdBootMgrBoolean_DisplayBootMenu = 0x26000020,
			BcdBootMgrBoolean_NoErrorDisplay = 0x26000021,
			BcdBootMgrDevice_BcdDevice = 0x21000022,
			BcdBootMgrString_BcdFilePath = 0x22000023,
			BcdBootMgrBoolean_ProcessCustomActionsFirst = 0x26000028,
			BcdBootMgrIntegerList_CustomActionsList = 0x27000030,
			BcdBootMgrBoolean_PersistBootSequence = 0x26000031,
		}

		#endregion BcdBootMgrElementTypes Enum

		#region BcdLibraryElementTypes Enum
		/// <summary>
		/// Full packed element types with class 1, LIBRARY, in the top nibble and the format in the
		/// next nibble.
		/// </summary>
		public enum BcdLibraryElementTypes : uint
		{
			BcdLibraryDevice_ApplicationDevice = 0x11000001,
			BcdLibraryString_ApplicationPath = 0x12000002,
			BcdLibraryString_Description = 0x12000004,
			BcdLibraryString_PreferredLocale = 0x12000005,
			BcdLibraryObjectList_InheritedObjects = 0x14000006,
			BcdLibraryInteger_TruncatePhysicalMemory = 0x15000007,
			BcdLibraryObjectList_RecoverySequence = 0x14000008,
			BcdLibraryBoolean_AutoRecoveryEnabled = 0x16000009,
			BcdLibraryIntegerList_BadMemoryList = 0x1700000A,
			BcdLibraryBoolean_AllowBadMemoryAccess = 0x1600000B,
			BcdLibraryInteger_FirstMegabytePolicy = 0x1500000C,
			BcdLibraryInteger_RelocatePhysicalMemory = 0x1500000D,
			BcdLibraryInteger_AvoidLowPhysicalMemory = 0x1500000E,
			BcdLibraryBoolean_DebuggerEnabled = 0x16000010,
			BcdLibraryInteger_DebuggerType = 0x15000011,
			BcdLibraryInteger_SerialDebuggerPortAddress = 0x15000012,
			BcdLibraryInteger_SerialDebuggerPort = 0x15000013,
			BcdLibraryInteger_SerialDebuggerBaudRate = 0x15000014,
			BcdLibraryInteger_1394DebuggerChannel = 0x15000015,
			BcdLibraryString_UsbDebuggerTargetName = 0x12000016,
			BcdLibraryBoolean_DebuggerIgnoreUsermodeExceptions = 0x16000017,
			BcdLibraryInteger_DebuggerStartPolicy = 0x15000018,
			BcdLibraryString_DebuggerBusParameters = 0x12000019,
			BcdLibraryInteger_DebuggerNetHostIP = 0x1500001A,
			BcdLibraryInteger_DebuggerNetPort = 0x1500001B,
			BcdLibraryBoolean_DebuggerNetDhcp = 0x1600001C,
			/// <summary>
			/// 0x12000019 + 4 evaluates to 0x1200001D, which is format STRING, subtype 0x1D.
			/// </summary>
			BcdLibraryString_DebuggerNetKey = 0x12000019 + 4,
			BcdLibraryBoolean_EmsEnabled = 0x16000020,
			BcdLibraryInteger_EmsPort = 0x15000022,
			BcdLibraryInteger_EmsBaudRate = 0x15000023,
			BcdLibraryString_LoadOptionsString = 0x12000030,
			BcdLibraryBoolean_DisplayAdvancedOptions = 0x16000040,
			BcdLibraryBoolean_DisplayOptionsEdit = 0x16000041,
			BcdLibraryDevice_BsdLogDevice = 0x11000043,
			BcdLibraryString_BsdLogPath = 0x12000044,
			BcdLibraryBoolean_GraphicsModeDisabled = 0x16000046,
			BcdLibraryInteger_ConfigAccessPolicy = 0x15000047,
			BcdLibraryBoolean_DisableIntegrityChecks = 0x16000048,
			BcdLibraryBoolean_AllowPrereleaseSignatures = 0x16000049,
			BcdLibraryString_FontPath = 0x1200004A,
			BcdLibraryInteger_SiPolicy = 0x1500004B,
			BcdLibraryInteger_FveBandId = 0x1500004C,
			BcdLibraryBoolean_ConsoleExtendedInput = 0x16000050,
			BcdLibraryInteger_GraphicsResolution = 0x15000052,
			BcdLibraryBoolean_RestartOnFailure = 0x16000053,
			BcdLibraryBoolean_GraphicsForceHighestMode = 0x16000054,
			BcdLibraryBoolean_IsolatedExecutionContext = 0x16000060,
			BcdLibraryBoolean_BootUxDisable = 0x1600006C,
			BcdLibraryBoolean_BootShutdownDisabled = 0x16000074,
			BcdLibraryIntegerList_AllowedInMemorySettings = 0x17000077,
			BcdLibraryBoolean_ForceFipsCrypto = 0x16000079,
		}

		#endregion BcdLibraryElementTypes Enum

		#region BcdOSLoaderElementTypes Enum
		/// <summary>
		/// These also carry class 2, APPLICATION, like the boot manager types, so a packed value
		/// alone does not tell the two enums apart; 0x23000003 appears in both.
		/// </summary>
		public enum BcdOSLoaderElementTypes : uint
		{
			BcdOSLoaderDevice_OSDevice = 0x21000001,
			BcdOSLoaderString_SystemRoot = 0x22000002,
			BcdOSLoaderObject_AssociatedResumeObject = 0x23000003,
			BcdOSLoaderBoolean_DetectKernelAndHal = 0x26000010,
			BcdOSLoaderString_KernelPath = 0x22000011,
			BcdOSLoaderString_HalPath = 0x22000012,
			BcdOSLoaderString_DbgTransportPath = 0x22000013,
			BcdOSLoaderInteger_NxPolicy = 0x25000020,
			BcdOSLoaderInteger_PAEPolicy = 0x25000021,
			BcdOSLoaderBoolean_WinPEMode = 0x26000022,
			BcdOSLoaderBoolean_DisableCrashAutoReboot = 0x26000024,
			BcdOSLoaderBoolean_UseLastGoodSettings = 0x26000025,
			BcdOSLoaderBoolean_AllowPrereleaseSignatures = 0x26000027,
			BcdOSLoaderBoolean_NoLowMemory = 0x26000030,
			BcdOSLoaderInteger_RemoveMemory = 0x25000031,
			BcdOSLoaderInteger_IncreaseUserVa = 0x25000032,
			BcdOSLoaderBoolean_UseVgaDriver = 0x26000040,
			BcdOSLoaderBoolean_DisableBootDisplay = 0x26000041,
			BcdOSLoaderBoolean_DisableVesaBios = 0x26000042,
			BcdOSLoaderBoolean_DisableVgaMode = 0x26000043,
			BcdOSLoaderInteger_ClusterModeAddressing = 0x25000050,
			BcdOSLoaderBoolean_UsePhysicalDestination = 0x26000051,
			BcdOSLoaderInteger_RestrictApicCluster = 0x25000052,
			BcdOSLoaderBoolean_UseLegacyApicMode = 0x26000054,
			BcdOSLoaderInteger_X2ApicPolicy = 0x25000055,
			BcdOSLoaderBoolean_UseBootProcessorOnly = 0x26000060,
			BcdOSLoaderInteger_NumberOfProcessors = 0x25000061,
			BcdOSLoaderBoolean_ForceMaximumProcessors = 0x26000062,
			/// <summary>
			/// The format nibble is 5, INTEGER, so an Element built from this type reads the
			/// Integer property, whatever the name says.
			/// </summary>
			BcdOSLoaderBoolean_ProcessorConfigurationFlags = 0x25000063,
			BcdOSLoaderBoolean_MaximizeGroupsCreated = 0x26000064,
			BcdOSLoaderBoolean_ForceGroupAwareness = 0x26000065,
			BcdOSLoaderInteger_GroupSize = 0x25000066,
			/// <summary>
			/// The format nibble is 6, BOOLEAN, so decoding gives a Boolean element.
			/// </summary>
			BcdOSLoaderInteger_UseFirmwarePciSettings = 0x26000070,
			BcdOSLoaderInteger_MsiPolicy = 0x25000071,
			BcdOSLoaderInteger_SafeBoot = 0x25000080,
			BcdOSLoaderBoolean_SafeBootAlternateShell = 0x26000081,
			BcdOSLoaderBoolean_BootLogInitialization = 0x26000090,
			BcdOSLoaderBoolean_VerboseObjectLoadMode = 0x26000091,
			BcdOSLoaderBoolean_KernelDebuggerEnabled = 0x260000A0,
			BcdOSLoaderBoolean_DebuggerHalBreakpoint = 0x260000A1,
			BcdOSLoaderBoolean_UsePlatformClock = 0x260000A2,
			BcdOSLoaderBoolean_ForceLegacyPlatform = 0x260000A3,
			BcdOSLoaderInteger_TscSyncPolicy = 0x250000A6,
			BcdOSLoaderBoolean_EmsEnabled = 0x260000B0,
			BcdOSLoaderInteger_DriverLoadFailurePolicy = 0x250000C1,
			BcdOSLoaderInteger_BootMenuPolicy = 0x250000C2,
			BcdOSLoaderBoolean_AdvancedOptionsOneTime = 0x260000C3,
			BcdOSLoaderInteger_BootStatusPolicy = 0x250000E0,
			BcdOSLoaderBoolean_DisableElamDrivers = 0x260000E1,
			BcdOSLoaderInteger_HypervisorLaunchType = 0x250000F0,
			BcdOSLoaderBoolean_HypervisorDebuggerEnabled = 0x260000F2,
			BcdOSLoaderInteger_HypervisorDebuggerType = 0x250000F3,
			BcdOSLoaderInteger_HypervisorDebuggerPortNumber = 0x250000F4,
			BcdOSLoaderInteger_HypervisorDebuggerBaudrate = 0x250000F5,
			BcdOSLoaderInteger_HypervisorDebugger1394Channel = 0x250000F6,
			BcdOSLoaderInteger_BootUxPolicy = 0x250000F7,
			BcdOSLoaderString_HypervisorDebuggerBusParams = 0x220000F9,
			BcdOSLoaderInteger_HypervisorNumProc = 0x250000FA,
			BcdOSLoaderInteger_HypervisorRootProcPerNode = 0x250000FB,
			BcdOSLoaderBoolean_HypervisorUseLargeVTlb = 0x260000FC,
			BcdOSLoaderInteger_HypervisorDebuggerNetHostIp = 0x250000FD,
			BcdOSLoaderInteger_HypervisorDebuggerNetHostPort = 0x250000FE,
			BcdOSLoaderInteger_TpmBootEntropyPolicy = 0x25000100,
			BcdOSLoaderString_HypervisorDebuggerNetKey = 0x22000110,
			BcdOSLoaderBoolean_HypervisorDebuggerNetDhcp = 0x26000114,
			BcdOSLoaderInteger_HypervisorIommuPolicy = 0x25000115,
			BcdOSLoaderInteger_XSaveDisable = 0x2500012B,
		}

		#endregion BcdOSLoaderElementTypes Enum

		#region BcdDeviceObjectElementTypes Enum
		/// <summary>
		/// Packed types with class 3, DEVICE. The second nibble varies, so 0x31000003 decodes to
		/// format DEVICE and 0x32000004 to STRING.
		/// </summary>
		public enum BcdDeviceObjectElementTypes : uint
		{
			BcdDeviceInteger_RamdiskImageOffset = 0x35000001,
			BcdDeviceInteger_TftpClientPort = 0x35000002,
			BcdDeviceInteger_SdiDevice = 0x31000003,
			BcdDeviceInteger_SdiPath = 0x32000004,
			BcdDeviceInteger_RamdiskImageLength = 0x35000005,
			BcdDeviceBoolean_RamdiskExportAsCd = 0x36000006,
			/// <summary>
			/// Format nibble 6, BOOLEAN, like the two entries after it.
			/// </summary>
			BcdDeviceInteger_RamdiskTftpBlockSize = 0x36000007,
			BcdDeviceInteger_RamdiskTftpWindowSize = 0x36000008,
			BcdDeviceBoolean_RamdiskMulticastEnabled = 0x36000009,
			BcdDeviceBoolean_RamdiskMulticastTftpFallback = 0x3600000A,
			BcdDeviceBoolean_RamdiskTftpVarWindow = 0x3600000B,
		}

		#endregion BcdDeviceObjectElementTypes Enum
	}
}
