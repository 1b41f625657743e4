/*
 * Collects fixed strings shared across the program: database and ADO.NET provider names,
 * configuration setting keys, SQL Server connection-string keywords, parameter names, and an enum
 * of IP protocol numbers. Every member is a const or an enum value, and C# copies these values
 * into each assembly that uses them at compile time. Changing a value therefore means rebuilding
 * those assemblies as well.
 */
namespace LorreTro.CommonHelpers
{
    public class CommonNames
    {
        public const string ConnectionName = "DBConnection";
        public const string DatabaseName = "vFirewall";
        public const string MasterDatabase = "master";
        /// <summary>
        /// These two are the ADO.NET invariant names of the SQL Server client provider and of SQL
        /// Server Compact 4.0. DbProviderFactories uses these strings to choose a provider.
        /// </summary>
        public const string DefaultProvider = "System.Data.SqlClient";
        public const string SQLCE4ProviderName = "System.Data.SqlServerCe.4.0";
        
        public const string All = "All";

        #region Configuration settings

        public const string ServiceConfigFile = @"galtavex.VirtualFirewall.Manager.exe.config";
        
        /// <summary>
        /// Each constant in this region holds the name of a setting, not its value. Suffixes such
        /// as Days, Min and Sec are part of the key text.
        /// </summary>
        public const string ParamProcessorOverload = "ProcessorOverload";
        public const string ParamMemoryOverload = "MemoryOverload";
        public const string ParamDiskOverload = "DiskOverload";
        public const string ParamNetworkOverload = "NetworkOverload";
        public const string ParamDefaultMonitoringState = "DefaultMonitoringState";
        public const string OverloadCheckPeriod = "OverloadCheckPeriod";

        public const string SchedulerCheckPeriod = "SchedulerCheckPeriod";
        public const string VMSchedulerRetainPeriodDays = "VMSchedulerRetainPeriodDays";

        public const string AVSchedulerCheckPeriod = "AVSchedulerCheckPeriod";
        public const string AVExpiredStartPeriodMin = "AVExpiredStartPeriodMin";
        public const string AVExpiredVMIsNotRunningPeriodMin = "AVExpiredVMIsNotRunningPeriodMin";
        public const string AVStartShufflePeriodSec = "AVStartShufflePeriodSec";
        public const string AVLogDirectory = "AVLogDirectory";

        public const string HostPerformanceMonitoringEnabled = "HostPerformanceMonitoringEnabled";
        public const string HostPerformanceQueryPeriod = "HostPerformanceQueryPeriod";

        public const string VMPerformanceMonitoringEnabled = "VMPerformanceMonitoringEnabled";
        public const string VMPerformanceQueryPeriod = "VMPerformanceQueryPeriod";

        /// <summary>
        /// This differs from CheckConnectionTimeout further down only in wording; the two are
        /// separate keys.
        /// </summary>
        public const string CheckConnectTimeout = "CheckConnectTimeout";

        public const string CheckMSClusterTimeout = "CheckMSClusterTimeout";
        public const string CheckMSClusterRetryCount = "CheckMSClusterRetryCount";
        
        public const string KVPItemLengthMax = "KVPItemLengthMax";
        public const string KVPWaitUpdateMax = "KVPWaitUpdateMax";
        public const string KVPWaitUpdateSleepTime = "KVPWaitUpdateSleepTime";

        public const string CheckConnectionTimeout = "CheckConnectionTimeout";
        public const string RestartMonitoringIfConnectionFailTimeout = "RestartMonitoringIfConnectionFailTimeout";

        public const string WaitCancelVMUpdaterMax = "WaitCancelVMUpdaterMax";
        public const string WaitCancelVMUpdaterSleepTime = "WaitCancelVMUpdaterSleepTime";

        public const string ExtensionsForScan = "ExtensionsForScan";
        public const string ScanAll = "ScanAll";
        public const string RemoveSnapshot = "RemoveSnapshot";


        #endregion Configuration settings

        public const string DefaultCredentialsName = "default";

        /// <summary>
        /// These are keywords of a SQL Server connection string. SqlClient matches keywords without
        /// regard to case, so the mixed casing here still works.
        /// </summary>
        public const string InitialCatalog = "Initial Catalog";
        public const string DataSource = "Data Source";
        public const string UserId = "user id";
        public const string Password = "password";
        public const string IntegratedSecurity = "Integrated Security";

        public const string DefaultRuleName = "Default blocking rule";

        /// <summary>
        /// Apart from Any, each value equals the IANA protocol number carried in the IP header's
        /// protocol field, for example TCP 6 and UDP 17. A protocol number read from a packet can
        /// therefore be cast directly to this enum.
        /// </summary>
        public enum ProtocolName
        {
            Any = 0,
            ICMP = 1,
            IGMP = 2,
            TCP = 6,
            UDP = 17,
            GRE = 47,
            ICMPv6 = 58
        }

        /// <summary>
        /// This holds the same text, "Settings", as ServerSettingsAttributeName below, but the two
        /// are separate constants.
        /// </summary>
        public const string SavedSettingsParameterName = "Settings";
        public const string RequiredOSNameSubstring = "Windows Server 2012";

        public const string ServerSettingsAttributeName = "Settings";
        public const string ServerNameAttributeName = "name";

        /// <summary>
        /// These are parameter names. The four constants after PasswordPropertyName hold short
        /// token values instead: two for the data source and two for the authentication type.
        /// </summary>
        public const string DataSourceParameterName = "DataSource";
        public const string InstallModeParameterName = "InstallMode";
        public const string UserNameParameterName = "SrvUserName";
        public const string PasswordPropertyName = "SrvPassword";
        public const string DataSourceSQLCE = "CE";
        public const string DataSourceSLQInstance = "SQLInstance";
        public const string AuthTypeWin = "WinAuth";
        public const string AuthTypeSQL = "SQLAuth";

        public const string EnableRemoteParameterName = "EnableRemote";
        public const string EnableWFPAuditIntParameterName = "EnableWFPAuditInt";
        public const string EnableWFPAuditParameterName = "EnableWFPAudit";

        public const string MSIFileNameParameterName = "MSIFileName";

    }
}
