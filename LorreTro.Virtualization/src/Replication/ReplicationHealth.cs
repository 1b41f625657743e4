/*
 * Health levels 0–3, where Unset aliases NotApplicable, the zero default.
 */
namespace LorreTro.Virtualization.Replication
{
    public enum ReplicationHealth : ushort
    {
        NotApplicable = 0,
        Unset = NotApplicable,
        Ok = 1,
        Warning = 2,
        Critical = 3
    }
}
