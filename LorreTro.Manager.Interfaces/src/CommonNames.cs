/*
 * Holds string constants shared across assemblies: plugin display names, suffixes for exported and
 * cloned machine names, user-facing messages, property names for size and splitter layout, and an
 * agent service name. Because they are const, each value is copied into calling code at compile
 * time, so a changed value only reaches assemblies that are rebuilt.
 */
namespace LorreTro.Manager.Interfaces
{
    public static class CommonNames
    {
        /// <summary>
        /// Name of Hyper-V Plugin
        /// </summary>
        public const string HyperVPluginName = "Hyper-V Manager";

        /// <summary>
        /// Name of System Status Report plugin.
        /// </summary>
        public const string ReportPluginName = "System Status Report";

        /// <summary>
        /// Name of NetworkManager Plugin
        /// </summary>
        public const string NetworkManagerPluginName = "Network Manager";

        public const string MonitorPluginName = "Monitor";

        public const string OptimizerPluginName = "Optimizer";

        public const string CapacityPlanningPluginName = "Capacity Planning";

        public const string SummaryPluginName = "Summary";

        public const string AntivirusPluginName = "Antivirus";

        public const string ActiveProtection = "Active Protection";

        public const string BpaPluginName = "Best Practices Analyzer";

        public const string VmmsLogsPluginName = "Hyper-V Logs";

        public const string LibraryPluginName = "Library";

        public const string CylenoPluginName = "Cyleno";

        public const string StarwindPluginName = "Starwind";

        public const string FailoverClustering = "Failover Cluster Manager";

        /// <summary>
        /// Unlike SuffixClone, this has no leading separator, so callers must add any spacing
        /// themselves.
        /// </summary>
        public const string SuffixExportVirtualMachines = "Exported Virtual Machines";

        /// <summary>
        /// Includes its own leading space, so appending it to "Web01" gives "Web01 - clone".
        /// </summary>
        public const string SuffixClone = " - clone";

        public const string OperationCancelledMessage = "The operation has been cancelled.";

        /// <summary>
        /// The message mentions only a path, so it suits input that is a path.
        /// </summary>
        public const string InvalidUserInputMessage = "Please check the entered path.";

        public const string PropertySize = "Size";

        public const string PropertyWidth = "Width";

        public const string PropertyHeight = "Height";

        public const string PropertySplitterDistance = "SplitterDistance";

        public const string PropertySplitterPosition = "SplitterPosition";

        // services
        public const string AgentServiceName = "galtavex.Antivirus.AgentService";
    }
}
