/*
 * Protocol codes stored as ushort; the IP kinds sit at 4096–4098, leaving 2–4095 unnamed.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum ProtocolType : ushort
    {
        Unknown = 0,
        Other = 1,
        IPv4 = 4096,
        IPv6 = 4097,
        IPv4_v6 = 4098
    }
}
