/*
 * Lists the kinds of notification, numbered implicitly from zero in declaration order; the
 * mixed-case alias at the end reuses an existing value rather than adding a new one.
 */
using System.Reflection;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Notification types
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public enum NotificationType
    {
        /// <summary>
        /// Unspecified gets value 0, so a default-initialized NotificationType holds it.
        /// </summary>
        Unspecified,
        CreateVM,
        RemoveVM,
        StartVM,
        RestartVM,
        TurnOffVM,
        ImportVM,
        ExportVM,
        VMReplicationFailed,
        VMConfigurationChanged,
        OptimizerMigration,
        MonitorNotification,
        MaxUsageThresholReached,
        MinAvailableThresholdReached,
        VmHangDetected,
        HostMaintenanceStatusChanged,
        VmHealthAlertDetected,

        /// <summary>
        /// Another spelling of VMConfigurationChanged.
        /// </summary>
        VmConfigurationChanged = VMConfigurationChanged
    }
}
