/*
 * Declares the single operation for adding a background task.
 */
namespace LorreTro.Manager.Interfaces
{
    public interface ITaskList
    {
        void AddToTaskList(BackgroundTask task);
    }
}
