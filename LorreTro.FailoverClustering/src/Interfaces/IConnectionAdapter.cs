using System;
using System.Collections.Generic;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.ClusterObjects;
using LorreTro.FailoverClustering.Enums;
using LorreTro.FailoverClustering.EventsHelpers;
using LorreTro.FailoverClustering.ExceptionsHelpers;
using LorreTro.FailoverClustering.StorageHelpers;
using LorreTro.Virtualization;

namespace LorreTro.FailoverClustering.Interfaces
{
    /// <summary>
    /// A connection to a cluster: its operations by kind of object, and the queue of
    /// notifications its events give.
    /// </summary>
    internal interface IConnectionAdapter
    {
        IConnectionAdapterCluster Cluster { get; }
        IConnectionAdapterGroup Group { get; }
        IConnectionAdapterResource Resource { get; }
        IConnectionAdapterNode Node { get; }
        IConnectionAdapterResourceType ResourceType { get; }

        void Close();
        void Subscribe();
        void SubscribeNotifications(Action notificationLostAction, Action<ClusterException> notificationConnectionUnrepairableAction);
        void UnsubscribeNotifications();
        void EnqueueNotification(Notification notification);
        void PauseNotifications();
        void ResumeNotifications();
        void ExitNotifications();
        void ResetNotifications();
        Notification DequeueNotification(int milliSecondsTimeout);
    }

    internal interface IConnectionAdapterCluster
    {
        void AddNode(string nodeName);
        void RemoveNode(string nodeName);
    }

    internal interface IConnectionAdapterNode
    {
        /// <summary>
        /// With drain the node's roles move off it first (to targetNode, or where the cluster
        /// chooses when it is null).
        /// </summary>
        void Pause(string nodeName, bool drain, string targetNode);

        void Resume(string nodeName, ClusterNodeResumeFailbackType failbackType);
    }

    internal interface IConnectionAdapterGroup
    {
        /// <summary>
        /// Moves the group to the node (where the cluster chooses when it is empty), the move
        /// described by a cluster property list (for a virtual machine: quick or live).
        /// </summary>
        void MoveToNewNodeParams(Guid groupId, GroupMoveFlags flags, string nodeName, byte[] parameters);
    }

    internal interface IConnectionAdapterResource
    {
        IReadOnlyList<ClusterSharedVolumeInfo> GetCsvVolumes();

        /// <summary>
        /// Moves the storage of the virtual machine of the resource on the node it runs on.
        /// </summary>
        void VirtualMachineMoveStorage(string resourceName, string hostName, VirtualMachineStorageMoveParameters parameters);
    }

    internal interface IConnectionAdapterResourceType
    {
        ClusterResourceType GetResourceType(string resourceTypeName);
    }
}
