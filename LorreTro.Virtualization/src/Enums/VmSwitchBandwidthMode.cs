/*
 * Bandwidth modes stored as uint; zero is Default, while None is code 3.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum VmSwitchBandwidthMode : uint
    {
        Default = 0,
        Weight = 1,
        Absolute = 2,
        None = 3
    }
}
