/*
 * Disk file formats; 1 is unnamed, and the default zero reads as Unknown.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum VirtualHardDiskFormat : int
    {
        Unknown = 0,
        Vhd = 2,
        Vhdx = 3
    }
}
