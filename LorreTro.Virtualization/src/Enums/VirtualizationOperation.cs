/*
 * Operation kinds numbered 0–3 by declaration order, so reordering the members changes their
 * values.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum VirtualizationOperation : int
    {
        LiveMigration = 0,
        MigrateVirtualSystem,
        MigrateStorage,
        MigratePlannedVirtualSystem
    }
}
