namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// EnabledDefault of CIM_EnabledLogicalElement: the state an element takes by default.
    /// </summary>
    public enum EnabledDefaultOption : ushort
    {
        Enabled = 2,
        Disabled = 3,
        NotApplicable = 5,
        EnabledButOffline = 6,
        NoDefault = 7,
        Quiesce = 9
    }
}
