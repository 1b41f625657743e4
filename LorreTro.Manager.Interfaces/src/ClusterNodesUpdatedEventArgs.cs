/*
 * Event arguments that pair a cluster with the array of host nodes reported for it. The array
 * reference is stored as given.
 */
using System;

namespace LorreTro.Manager.Interfaces
{
    public class ClusterNodesUpdatedEventArgs : EventArgs
    {
        public ClusterNodesUpdatedEventArgs(Cluster cluster, Host[] nodes)
        {
            Cluster = cluster;
            Nodes = nodes;
        }

        public Cluster Cluster { get; }
        public Host[] Nodes { get; }
    }
}
