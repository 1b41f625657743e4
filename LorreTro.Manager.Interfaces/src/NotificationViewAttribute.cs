using System;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Names the class that renders a notification model into a mail message (a class with a
    /// Render(model) method, e.g. VmStateChangedNotificationView).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class NotificationViewAttribute : Attribute
    {
        public NotificationViewAttribute(Type viewType)
        {
            ViewType = viewType;
        }

        public Type ViewType { get; }
    }
}
