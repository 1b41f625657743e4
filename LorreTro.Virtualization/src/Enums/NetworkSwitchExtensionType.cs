/*
 * Switch extension kinds stored as ushort codes 0–5, where an unset value reads as Unknown.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum NetworkSwitchExtensionType : ushort
    {
        Unknown = 0,
        Capture = 1,
        Filter = 2,
        Forwarding = 3,
        Monitoring = 4,
        Native = 5
    }
}
