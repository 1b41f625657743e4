namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// User defined snapshot type.
    /// </summary>
    public enum UserSnapshotType : int
    {
        /// <summary>
        /// Values start at 2, so a default of 0 is not one of the members.
        /// </summary>
        Disabled = 2,
        Production = 3,
        ProductionOnly = 4,
        Standard = 5
    }
}
