/*
 * Chooses whether to sort by name or by value.
 */
namespace LorreTro.FailoverClustering.Enums
{
    public enum EnumSortOrder
    {
        Alphanumeric = 0,
        Value = 1,
    }
}
