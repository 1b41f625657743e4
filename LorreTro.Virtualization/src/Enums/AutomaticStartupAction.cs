/*
 * Startup choices stored as ushort codes 2–4, so the type's default zero names no member.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum AutomaticStartupAction : ushort
    {
        None = 2,
        StartIfPreviouslyActive = 3,
        AlwaysStart = 4
    }
}
