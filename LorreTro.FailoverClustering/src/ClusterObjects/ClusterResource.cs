using System;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using LorreTro.FailoverClustering.Enums;
using LorreTro.FailoverClustering.SafeHelpers;
using LorreTro.FailoverClustering.StorageHelpers;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.WMI;
using ClusterClasses = LorreTro.FailoverClustering.ClusterHelpers.WmiClusterClassNames.Properties;

namespace LorreTro.FailoverClustering.ClusterObjects
{
    /// <summary>
    /// A resource of the cluster (MSCluster_Resource); for a virtual machine VmId is the
    /// machine's id (its VmID private property).
    /// </summary>
    internal class ClusterResource : ClusterObject
    {
        private readonly string _ownerGroupName;
        private readonly string _ownerNodeName;
        private readonly string _typeName;
        private string _controlNodeName;

        public ClusterResource(Cluster cluster, ManagementBaseObject resource) : base(cluster, resource)
        {
            var values = new Resource(resource);
            Id = ParseId(resource);
            Guid vmId;
            VmId = Guid.TryParse(values.GetPrivateProperty<string>(ClusterClasses.MSCluster_Resource.VmId), out vmId) ? vmId : Guid.Empty;
            ResourceState = values.State;
            _typeName = resource.TryGetPropertyValue<string>(ClusterClasses.MSCluster_Resource.Type);
            _ownerGroupName = resource.TryGetPropertyValue<string>(ClusterClasses.MSCluster_Resource.OwnerGroup);
            _ownerNodeName = resource.TryGetPropertyValue<string>(ClusterClasses.MSCluster_Resource.OwnerNode);
        }

        public Guid VmId { get; }
        public ResourceState ResourceState { get; }

        public ClusterResourceType ResourceType => Cluster.Server.ResourceType.GetResourceType(_typeName);

        /// <summary>
        /// The group the resource is in; null for one in no group (a cluster shared volume).
        /// </summary>
        public ClusterGroup OwnerGroup => string.IsNullOrEmpty(_ownerGroupName) ? null : Cluster.FindGroup(_ownerGroupName);

        public string GetOwnerNodeName()
        {
            return _ownerNodeName;
        }

        /// <summary>
        /// The disk of a physical disk resource; null for one without.
        /// </summary>
        public ClusterDisk GetClusterDisk()
        {
            return ClusterDisk.Read(Cluster.GetClusterScope(), Name);
        }

        /// <summary>
        /// Opens the resource through the native cluster API and runs the action on it; the
        /// controls it sends go to the node with that id (Guid.Empty: the node it is on).
        /// </summary>
        public void ExecuteOnResource(Guid hostNodeId, string resourceName, Action<SafeHClusterResource> action)
        {
            _controlNodeName = hostNodeId == Guid.Empty ? null : Cluster.GetNodes().First(n => n.Id == hostNodeId).Name;
            using (var resource = SafeNativeMethods.OpenClusterResource(Cluster.ClusterHandle, resourceName))
            {
                if (resource.IsInvalid)
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "OpenClusterResource failed");
                action(resource);
            }
        }

        /// <summary>
        /// Sends the control code with the buffer (freed afterwards) to the resource.
        /// </summary>
        public void ExecuteOnControlCode(SafeHClusterResource resource, CLUSCTL_RESOURCE_CODES controlCode, SafeNativeMethods.UnmanagedBuffer inBuffer)
        {
            using (inBuffer)
            using (var node = _controlNodeName == null ? new SafeHClusterNode() : SafeNativeMethods.OpenClusterNode(Cluster.ClusterHandle, _controlNodeName))
            {
                uint returned;
                var result = SafeNativeMethods.ClusterResourceControl(resource, node, (uint)controlCode,
                    inBuffer?.Pointer ?? IntPtr.Zero, (uint)(inBuffer?.Size ?? 0), IntPtr.Zero, 0, out returned);
                if (result != SafeNativeMethods.ERROR_SUCCESS && result != SafeNativeMethods.ERROR_IO_PENDING)
                    throw new Win32Exception((int)result, "{0} on '{1}' failed".FormatString(controlCode, Name));
            }
        }
    }
}
