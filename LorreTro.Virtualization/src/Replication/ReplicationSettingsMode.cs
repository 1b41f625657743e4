/*
 * Settings modes; Unknown, NotDefined, NotImplemented and Disabled all equal zero and cannot be
 * told apart at run time.
 */
namespace LorreTro.Virtualization.Replication
{
    public enum ReplicationSettingsMode : int
    {
        Unknown = 0,
        NotDefined = Unknown,
        NotImplemented = Unknown,
        Disabled = Unknown,
        Replica = 1,
        Primary = 2,
        Extended = 3
    }
}
