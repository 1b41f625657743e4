namespace LorreTro.CommonHelpers.CommonData
{
    /// <summary>
    /// Flag values, so states can be combined.
    /// </summary>
    public enum VMStates
    {
        UnknownState = 0x00,
        MonitoringState = 0x01,
        AVCheckState = 0x10,
        // Names the rules API and the service use for the same two flags.
        IsMonitored = MonitoringState,
        VirtualFirewallMonitoringState = MonitoringState,
        AVState = AVCheckState,
        AntiVirusScanner = AVCheckState,
        AntivirusEnabled = AVCheckState,
    }
}
