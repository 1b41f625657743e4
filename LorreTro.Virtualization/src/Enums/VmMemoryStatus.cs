/*
 * Memory pressure states 0–5, where an unset value reads as None.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum VmMemoryStatus : int
    {
        None = 0,
        Paging = 1,
        Ok = 2,
        Low = 3,
        Warning = 4,
        Spanning = 5
    }
}
