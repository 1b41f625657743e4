/*
 * Boot source kinds stored as uint, where the default zero reads as Unknown.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum BootSourceType : uint
    {
        Unknown = 0,
        Drive = 1,
        Network = 2,
        File = 3
    }
}
