/*
 * A single asynchronous call takes a notification model of any type and returns a task to await.
 */
using System.Threading.Tasks;

namespace LorreTro.Helpers.Notifications
{
    public interface INotifier
    {
        Task Notify(object notificationModel);
    }
}
