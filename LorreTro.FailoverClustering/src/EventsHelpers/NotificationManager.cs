using System;
using System.Threading;
using LorreTro.FailoverClustering.ClusterHelpers;
using LorreTro.FailoverClustering.ClusterObjects;
using LorreTro.FailoverClustering.Interfaces;

namespace LorreTro.FailoverClustering.EventsHelpers
{
    /// <summary>
    /// Watches the cluster's events through an adapter and hands the notifications it queues to
    /// the cluster's handlers (VmListChanged, NodeStateChanged), in order, on a thread of its own.
    /// </summary>
    internal class NotificationManager
    {
        private readonly Cluster _cluster;
        private IConnectionAdapter _adapter;
        /// <summary>
        /// One per subscription: its thread runs while this is its own.
        /// </summary>
        private volatile object _session;

        public NotificationManager(Cluster cluster)
        {
            _cluster = cluster;
        }

        public void Subscribe(IConnectionAdapter adapter)
        {
            _adapter = adapter;
            var session = new object();
            _session = session;
            adapter.ResetNotifications();
            adapter.SubscribeNotifications(() => _cluster.CacheManager.Invalidate(),
                ex => ClusterLog.LogException(ex, "Cluster notifications stopped"));
            new Thread(() => Run(adapter, session)) { IsBackground = true, Name = "Cluster notifications " + _cluster.Name }.Start();
        }

        public void Unsubscribe()
        {
            var adapter = _adapter;
            if (adapter == null)
                return;
            _adapter = null;
            _session = null;
            adapter.ExitNotifications();
            adapter.UnsubscribeNotifications();
        }

        private void Run(IConnectionAdapter adapter, object session)
        {
            while (ReferenceEquals(_session, session))
            {
                Notification notification;
                try
                {
                    notification = adapter.DequeueNotification(1000);
                }
                catch (InvalidOperationException)
                {
                    // Thrown once the notifications are exited (or the queue was emptied meanwhile).
                    continue;
                }
                if (notification == null)
                    continue;

                try
                {
                    if (notification.Type == NotificationType.NodeStateChanged)
                        _cluster.NodeStateChanged?.Invoke(notification.NodeName, notification.NodeState);
                    else
                        _cluster.VmListChanged?.Invoke(notification.NodeName);
                }
                catch (Exception ex)
                {
                    ClusterLog.LogException(ex, "Error Processing Cluster Notifications");
                }
            }
        }
    }
}
