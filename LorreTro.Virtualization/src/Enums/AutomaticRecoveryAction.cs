/*
 * Recovery choices stored as ushort codes 2–4, so the default zero matches no member.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum AutomaticRecoveryAction : ushort
    {
        None = 2,
        Restart = 3,
        RevertToSnapshot = 4
    }
}
