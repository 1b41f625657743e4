namespace LorreTro.Virtualization.Replication
{
    public enum ReplicationSettingsMode : int
    {
        /// <summary>
        /// These numbers differ from ReplicationMode, so the two enums cannot be cast into each
        /// other.
        /// </summary>
        Unknown = 0,
        Replica = 1,
        Primary = 2,
        Extended = 3
    }
}
