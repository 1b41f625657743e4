/*
 * Gives three query outcomes; Success is 0, the enum's default value.
 */
namespace LorreTro.Manager.Interfaces.Optimizer
{
    public enum QueryResult
    {
        Success,
        Failed,
        NotRecognized
    }
}
