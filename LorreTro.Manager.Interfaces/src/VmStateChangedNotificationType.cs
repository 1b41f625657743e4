// ReSharper disable InconsistentNaming

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Kinds of VM state change a notification can report; Unspecified has value zero, so it is the
    /// enum's default.
    /// </summary>
    public enum VmStateChangedNotificationType
    {
        Unspecified,
        CreateVM,
        RemoveVM,
        StartVM,
        RestartVM,
        TurnOffVM,
        ImportVM,
        ExportVM,
        VMReplicationFailed,
        VMConfigurationChanged
    };
}
