/*
 * Defines a fixed set of string constants that serve as setting keys, plus a few short value
 * tokens, so other code can name each setting through a compile-time identifier instead of
 * repeating the literal. Because every member is const, the compiler copies each string into every
 * place that uses it, so an edited value reaches another assembly only after that assembly is
 * rebuilt. The class keeps no state and has no methods, and every member is reached through the
 * type name.
 */
using System.Xml.Serialization;
using log4net;

namespace LorreTro.Manager.Tools
{
    /// <summary>
    /// The class is not static, so it can be instantiated, but an instance carries nothing because
    /// const members belong to the type.
    /// </summary>
    public class SettingNames
    {
        /// <summary>
        /// In most entries the string matches the constant's name. Renaming a constant leaves its
        /// string unchanged, but editing a string produces a different key for any code that
        /// compares by value.
        /// </summary>
        public const string ExtensionsForScan = "ExtensionsForScan";
        public const string ExclusionsForScan = "ExclusionsForScan";
        public const string ScanAll = "ScanAll";
        public const string TimeMeterEnabled = "TimeMeterEnabled";
        public const string TimeMeterStatisticsEnabled = "TimeMeterStatisticsEnabled";
        public const string AvEngineType = "AvEngineType";
        public const string UseVmConsole = "UseVmConsole";
        public const string GuestConsoleSmartSizing = "GuestConsoleSmartSizing";
        public const string OptimizerInterval = "OptimizerInterval";
        public const string OptimizerHistory = "OptimizerHistory";
        public const string MonitorHistory = "MonitorHistory";
        public const string AlarmFrequency = "AlarmFrequency";
        public const string ShowCreateVmTemplates = "ShowCreateVmTemplates";
        public const string ShowSplashScreen = "ShowSplashScreen";
        public const string CheckAsynchronousTasks = "CheckAsynchronousTasks";
        public const string RemoteFileCopyMethod = "RemoteFileCopyMethod";
        public const string UseKerberosDelegation = "UseKerberosDelegation";
        public const string KerberosTimeoutSec = "KerberosTimeoutSec";
        public const string KerberosPrefixName = "KerberosPrefixName";
        public const string StartAgentMethod = "StartAgentMethod";
        /// <summary>
        /// These five entries hold short tokens rather than names shaped like the keys around them.
        /// "WMI" and "PS" appear under two prefixes each, while "BITS" appears only under the
        /// file-copy prefix.
        /// </summary>
        public const string RemoteFileCopyMethod_WMI = "WMI";
        public const string RemoteFileCopyMethod_PS = "PS";
        public const string RemoteFileCopyMethod_BITS = "BITS";
        /// <summary>
        /// These values equal RemoteFileCopyMethod_WMI and RemoteFileCopyMethod_PS, so comparing a
        /// string alone cannot show which of the two constants it came from.
        /// </summary>
        public const string StartAgentMethod_WMI = "WMI";
        public const string StartAgentMethod_PS = "PS";
        public const string MonitorHistoryRetention = "MonitorHistoryRetention";
        public const string GenerateTrendAlarms = "GenerateTrendAlarms";
        public const string MonitorHistoryRangeIndex = "MonitorHistoryRangeIndex";
        public const string LoadEventsForNumberOfHours = "LoadEventsForNumberOfHours";
        /// <summary>
        /// Here the string shortens "Notification" to "Notif", so the key differs from the constant
        /// name. Text built from the constant name would not match it.
        /// </summary>
        public const string MonitorNotificationHostWarnCpu = "MonitorNotifHostWarnCpu";
        public const string MonitorNotificationHostWarnMem = "MonitorNotifHostWarnMem";
        public const string MonitorNotificationHostWarnDisc = "MonitorNotifHostWarnDisc";
        public const string MonitorNotificationHostWarnNet = "MonitorNotifHostWarnNet";
        public const string MonitorNotificationHostWarnDiscFreeSpace = "MonitorNotifHostWarnDiscFreeSpace";

        /// <summary>
        /// The critical host keys mirror the warning set above, one for each of the same five
        /// resources, and also use "Disc" and "DiscFreeSpace".
        /// </summary>
        public const string MonitorNotificationHostCritCpu = "MonitorNotifHostCritCpu";
        public const string MonitorNotificationHostCritMem = "MonitorNotifHostCritMem";
        public const string MonitorNotificationHostCritDisc = "MonitorNotifHostCritDisc";
        public const string MonitorNotificationHostCritNet = "MonitorNotifHostCritNet";
        public const string MonitorNotificationHostCritDiscFreeSpace = "MonitorNotifHostCritDiscFreeSpace";

        /// <summary>
        /// The VM keys spell "Disk" where the host keys spell "Disc", and they have no free-space
        /// entry, so the two families cannot be built from one shared pattern.
        /// </summary>
        public const string MonitorNotificationVmWarnCpu = "MonitorNotifVmWarnCpu";
        public const string MonitorNotificationVmWarnMem = "MonitorNotifVmWarnMem";
        public const string MonitorNotificationVmWarnDisk = "MonitorNotifVmWarnDisk";
        public const string MonitorNotificationVmWarnNet = "MonitorNotifVmWarnNet";

        public const string MonitorNotificationVmCritCpu = "MonitorNotifVmCritCpu";
        public const string MonitorNotificationVmCritMem = "MonitorNotifVmCritMem";
        public const string MonitorNotificationVmCritDisk = "MonitorNotifVmCritDisk";
        public const string MonitorNotificationVmCritNet = "MonitorNotifVmCritNet";

        /// <summary>
        /// Unlike the flat keys above, this group and several below put a dotted prefix such as
        /// "Confirmation." or "General." in front of the name.
        /// </summary>
        public const string ConfirmationTurnOffDontAsk = "Confirmation.TurnOffDontAsk";
        public const string ConfirmationShutdownDontAsk = "Confirmation.ShutdownDontAsk";
        public const string ConfirmationRevertDontAsk = "Confirmation.RevertDontAsk";
        public const string ConfirmationResetDontAsk = "Confirmation.ResetDontAsk";
        public const string GeneralIgnoreDefaultPathOnClusterNode = "General.IgnoreDefaultPathOnClusterNode";

        /// <summary>
        /// The string uses the dotted "TaskLog." prefix, while the constant name joins the same
        /// words without a dot.
        /// </summary>
        public const string TaskLogRetentionPeriodInDays = "TaskLog.RetentionPeriodInDays";

        /// <summary>
        /// The SMTP keys are flat names with no dotted prefix, although they form one group.
        /// </summary>
        public const string SmtpServerAddress = "SmtpServerAddress";
        public const string SmtpServerPort = "SmtpServerPort";
        public const string SmtpAuthentication = "SmtpAuthentication";
        public const string SmtpSsl = "SmtpSsl";
        public const string SmtpUserName = "SmtpUserName";
        public const string SmtpPassword = "SmtpPassword";
        public const string SmtpSender = "SmtpSender";
        public const string SmtpRecipients = "SmtpRecipients";
        public const string NotificationsEnabled = "NotificationsEnabled";

        // actions
        public const string NotificationCreateVM = "NotificationCreateVM";
        /// <summary>
        /// Each key in this block starts with "Notification" and matches its constant name exactly,
        /// with no "Notif" shortening.
        /// </summary>
        public const string NotificationRemoveVM = "NotificationRemoveVM";
        public const string NotificationStartVM = "NotificationStartVM";
        public const string NotificationRestartVM = "NotificationRestartVM";
        public const string NotificationTurnOffVM = "NotificationTurnOffVM";
        public const string NotificationImportVM = "NotificationImportVM";
        public const string NotificationExportVM = "NotificationExportVM";
        public const string NotificationVMReplicationFailed = "NotificationVMReplicationFailed";
        public const string NotificationVMConfigChanged = "NotificationVMConfigChanged";
        public const string NotificationOptimizer = "NotificationOptimizer";
        public const string NotificationMonitor = "NotificationMonitor";
        public const string NotificationAntivirus = "NotificationAntivirus";

        public const string MonitorExclusions = "MonitorExclusions";
        public const string MonitorDisable = "MonitorDisable";
        public const string MonitorUsePS = "MonitorUsePS";
        public const string StoreVhdInVmDirectory = "StoreVhdInVmDirectory";

        /// <summary>
        /// The report keys share the "Report." prefix, and each constant name is that prefix
        /// without the dot.
        /// </summary>
        public const string ReportShowHostInfo = "Report.ShowHostInfo";
        public const string ReportShowSummary = "Report.ShowSummary";
        public const string ReportShowCPU = "Report.ShowCPU";
        public const string ReportShowMemory = "Report.ShowMemory";
        public const string ReportShowDisk = "Report.ShowDisk";
        public const string ReportShowCheckpoints = "Report.ShowCheckpoints";
        public const string ReportShowDVD = "Report.ShowDVD";
        public const string ReportShowIS = "Report.ShowIS";
        /// <summary>
        /// The string reads "Report.ShowShowDetailedVMInfo", which does not follow the constant
        /// name, so any lookup must use this exact text.
        /// </summary>
        public const string ReportShowDetailedVMInfo = "Report.ShowShowDetailedVMInfo";
        public const string ReportShowNetwork = "Report.ShowNetwork";

        public const string TemplateLibraryDir = "TemplateLibraryDir";
        public const string VhdTemplateLibraryDir = "VhdTemplateLibraryDir";
        public const string IsoTemplateLibraryDir = "IsoTemplateLibraryDir";

        public const string SkipRearm = "SkipRearm";

        /// <summary>
        /// The capacity-planning keys use a dotted prefix, like the report keys.
        /// </summary>
        public const string CapacityPlanningEstimatePeriod = "CapacityPlanning.EstimatePeriod";
        public const string CapacityPlanningForecastPeriod = "CapacityPlanning.ForecastPeriod";
        public const string CapacityPlanningRefreshPeriod = "CapacityPlanning.RefreshPeriod";

        //Third parties
        public const string CylenoServer = "CylenoServer";
        /// <summary>
        /// The third-party keys go back to flat names with no dotted prefix.
        /// </summary>
        public const string StarwindServer = "StarwindServer";
        public const string StarwindServerPort = "StarwindServerPort";
        public const string StarwindServerLogin = "StarwindServerLogin";
        public const string StarwindServerPassword = "StarwindServerPassword";
    }
}
