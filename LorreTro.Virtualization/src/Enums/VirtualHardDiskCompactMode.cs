/*
 * Disk compaction modes 0–4, so an unset value selects Full.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum VirtualHardDiskCompactMode : int
    {
        Full = 0,
        Quick = 1,
        Retrim = 2,
        Pretrimmed = 3,
        Prezeroed = 4
    }
}
