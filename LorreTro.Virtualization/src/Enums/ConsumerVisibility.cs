/*
 * Visibility codes stored as ushort; 1 is skipped, so casting 1 yields an unnamed value.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum ConsumerVisibility : ushort
    {
        Unknown = 0,
        PassedThrough = 2,
        Virtualized = 3,
        NotRepresented = 4
    }
}
