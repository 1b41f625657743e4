/*
 * A notification record for a VM state change. The attribute binds it to
 * VmStateChangedNotificationView for rendering.
 */
using System;
using LorreTro.Helpers.Notifications;

namespace LorreTro.Manager.Interfaces
{
    [NotificationViewAttribute(typeof(VmStateChangedNotificationView))]
    public class VmStateChangedNotification : INotificationBase
    {
        public VmStateChangedNotification()
        {
            // Stamped with local time when the object is created, and read-only afterwards.
            EventTime = DateTime.Now;
        }

        public DateTime EventTime { get; }
        public VMInfo VM { get; set; }
        public NotificationType Type { get; set; }
        public string ActionDescription { get; set; }
    }
}
