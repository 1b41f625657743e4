/*
 * VM generation codes; SubTypeUndefined aliases Unknown at zero, the unset value.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum VirtualSystemSubType : int
    {
        Unknown = 0,
        SubTypeUndefined = Unknown,
        Generation1 = 1,
        Generation2 = 2
    }
}
