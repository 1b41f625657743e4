using System;
using System.Management;
using LorreTro.Manager.Interfaces;
using LorreTro.WMI;

namespace LorreTro.FailoverClustering.ClusterObjects
{
    /// <summary>
    /// The values of an MSCluster_Resource instance (one read, or one an event carries).
    /// </summary>
    internal class Resource
    {
        private readonly ManagementBaseObject _resource;

        public Resource(ManagementBaseObject resource)
        {
            _resource = resource;
        }

        public string Name => _resource.TryGetPropertyValue<string>("Name");

        public string Type => _resource.TryGetPropertyValue<string>("Type");

        public ResourceState State => (ResourceState)unchecked((int)_resource.TryGetPropertyValue<uint>("State"));

        /// <summary>
        /// A property of the resource's kind (PrivateProperties); the default when it has none.
        /// </summary>
        public T GetPrivateProperty<T>(string name)
        {
            var privateProperties = _resource.ContainProperty("PrivateProperties")
                ? _resource.TryGetPropertyValue<ManagementBaseObject>("PrivateProperties")
                : null;
            return privateProperties != null && privateProperties.ContainProperty(name)
                ? privateProperties.TryGetPropertyValue<T>(name)
                : default(T);
        }
    }

    /// <summary>
    /// The values of an MSCluster_ResourceGroup instance.
    /// </summary>
    internal class ResourceGroup
    {
        private readonly ManagementBaseObject _group;

        public ResourceGroup(ManagementBaseObject group)
        {
            _group = group;
        }

        public string Name => _group.TryGetPropertyValue<string>("Name");
    }
}
