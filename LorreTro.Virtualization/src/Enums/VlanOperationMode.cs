namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// VLAN operation mode.
    /// </summary>
    public enum VlanOperationMode : int
    {
        /// <summary>
        /// Max is 4, one past the last real mode.
        /// </summary>
        Unknown = 0,
        Access = 1,
        Trunk = 2,
        Private = 3,
        Max = 4
    }
}
