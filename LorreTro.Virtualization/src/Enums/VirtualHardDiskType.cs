/*
 * Disk allocation kinds; codes start at 2 after Unknown, leaving 1 unnamed.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum VirtualHardDiskType : int
    {
        Unknown = 0,
        FixedSize = 2,
        DynamicallyExpanding = 3,
        Differencing = 4
    }
}
