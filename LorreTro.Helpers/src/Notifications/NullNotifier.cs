using System.Threading.Tasks;

namespace LorreTro.Helpers.Notifications
{
    /// <summary>
    /// A notifier that sends nothing: the free edition's, and the manager's until one is set.
    /// </summary>
    public class NullNotifier : INotifier
    {
        public Task Notify(object notificationModel)
        {
            return Task.CompletedTask;
        }
    }
}
