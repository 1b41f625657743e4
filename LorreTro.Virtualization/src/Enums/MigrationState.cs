/*
 * Migration progress states 0–5, where zero, the default, means no migration.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum MigrationState : int
    {
        NoMigration = 0,
        Setup = 1,
        DataTransfer = 2,
        Move = 3,
        Canceled = 4,
        Failure = 5
    }
}
