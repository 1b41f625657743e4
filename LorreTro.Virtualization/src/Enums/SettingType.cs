/*
 * Setting kinds stored as ushort, with only codes 3 and 5 named.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum SettingType : ushort
    {
        VirtualSystemCurrent = 3,
        VirtualSystemSnapshot = 5
    }
}
