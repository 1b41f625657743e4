/*
 * Replication intervals whose values count seconds; Seconds_300 aliases FiveMinutes.
 */
namespace LorreTro.Virtualization.Replication
{
    public enum ReplicationInterval : ushort
    {
        ThirtySeconds = 30,
        FiveMinutes = 300,
        Seconds_300 = FiveMinutes,
        FifteenMinutes = 900
    }
}
