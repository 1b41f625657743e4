/*
 * Three-way dirty flag in which zero means not yet known.
 */
namespace LorreTro.FailoverClustering.Enums
{
    internal enum DirtyState
    {
        Unknown = 0,
        Dirty = 1,
        NotDirty = 2,
    }
}
