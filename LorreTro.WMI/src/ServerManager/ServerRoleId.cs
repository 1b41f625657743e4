/*
 * Numbers Windows Server roles and features so that each one can be named by its id. Members are
 * grouped by kind rather than by value, and each has an explicit number, so moving or adding lines
 * leaves existing values unchanged. The enum is int backed, and any int can be cast to it,
 * including numbers that have no name here.
 */
using System.Collections.Generic;

namespace LorreTro.WMI.ServerManager
{
    /// <summary>
    /// List of the available Windows Server 2008R2 roles identifiers.
    /// </summary>
    public enum ServerRoleId
    {
        /// <summary>
        /// None is 0, so it is also the value of an unset field or default(ServerRoleId).
        /// </summary>
        None = 0,

        ApplicationServer = 1,
        WebServer = 2, // IIS
        MediaServices = 3,
        FaxServer = 5,
        FileServices = 6,
        /// <summary>
        /// Declaration order is not numeric order: Enum.GetValues returns members sorted by value,
        /// so DFS at 100 comes after UpdateServices at 21 rather than after FileServices.
        /// </summary>
        DFS = 100, // Distributed File System
        DFSNamespace = 101,
        DFSReplication = 102,
        FileReplicationService = 103,
        FileServerResourceManager = 104,
        FSNFSServices = 105,
        SingleInstanceStorage = 106,
        WindowsSearch = 107,
        FSIndexingService = 108,
        Server2003FileServices = 226,
        FileServer = 255,
        BranchCacheForNetworkFiles = 350,
        PrintServices = 7,
        ADFS = 8, // Active Directory Federation Services
        LightweightDirectoryServices = 9,
        DirectoryServices = 10,
        UDDIServices = 11,
        DHCPServer = 12,
        DNSServer = 13,
        NetworkPolicy = 14,
        ADCS = 16, // Active Directory Certificate Services
        ADRMS = 17, // Active Directory Rights Management Services
        TerminalServices = 18,
        RemoteDesktopSessionHost = 130,
        RemoteDesktopLicensing = 131,
        RemoteDesktopGateway = 132,
        RemoteDesktopConnectionBroker = 133,
        RemoteDesktopWebAccess = 134,
        RemoteDesktopVirtualizationHost = 322,
        WindowsDeploymentServices = 19,
        HyperV = 20,
        /// <summary>
        /// After 21 the numbers jump to 33. Values such as 4, 15, 22 to 32, 50, 54, 56 and 70 have
        /// no member, so casting one of them gives a value whose ToString is just the digits.
        /// </summary>
        UpdateServices = 21,

        // Features
        FailoverClustering = 33,
        NLB = 34, // Network Load Balancing
        DesktopExperience = 35,
        NETFeatures = 36,
        WindowsSystemResourceManager = 37,
        WirelessLANService = 38,

        // Backup
        ServerBackup = 39,
        WindowsServerBackup = 296,
        CommandLineTools = 297,

        // Protocol
        WINS = 40,
        ProcessActivationService = 41,
        RemoteAssistance = 42,
        SimpleTCPIPServices = 43,
        TelnetClient = 44,
        TelnetServer = 45,
        UnixSubsystem = 46,
        RPCOverHTTPProxy = 47,
        SMTP = 48,
        MSMQ = 49,

        // Database
        WindowsInternalDatabase = 51,

        // Storage
        SANStorageManager = 52,
        LPR = 53,
        InternetStorageNameServer = 55,
        MultipathIO = 57,
        TFTPClient = 58,
        SNMP = 59,
        RemovableStorageManager = 60,
        BitLocker = 61,
        NFSServices = 62,

        // Printing
        InternetPrintingClient = 63,
        PeerNameResolutionProtocol = 64,

        // Advanced Features
        CMAK = 65,
        PowerShell = 66,
        RSAT = 67, // Remote Server Administration Tools
        WindowsAudio = 68,
        GroupPolicyMnagement = 69,
        IndexingService = 71,
        FSRM = 72, // Server Resource Management tools (FSRM)
        RemoteDifferentialCompression = 73,
        /// <summary>
        /// TsSessionBroker shares 133 with RemoteDesktopConnectionBroker, so the two compare equal
        /// and converting 133 back to a name returns only one of them.
        /// </summary>
        TsSessionBroker = 133,
        PrintServer = 135,
        MsmqTriggers = 193,
        InkHandwritingServices = 310,
        ServerMigrationTools = 320,
        WinRMIISExtension = 321,
        BranchCache = 324,
        DirectAccessManagementConsole = 334,
        BITS = 335, // Background Intelligent Transfer Service (BITS)
        XPSViewer = 388,
        BimetricFramework = 339,
        WoW64 = 340,
        ISE = 351, // ISCSI Initiator
        TIFF = 352,
        IscsiTargetServer = 435
    }
}
