/*
 * WCF service contract for an inventory of datacenters, clusters and hosts. Callers add, update or
 * delete each kind, and each of those calls returns a bool. Reads return hosts, datacenters or a
 * total host count, and SetClusterNodes assigns a collection of hosts to a cluster by its id.
 * Save, Reload and Clear take no arguments.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace LorreTro.Manager.Interfaces
{
    [ServiceContract]
    public interface IDCInfo
    {
        [OperationContract]
        int GetTotalHostCount();

        [OperationContract]
        void Save();

        [OperationContract]
        ICollection<Datacenter> ListDatacenter();


        [OperationContract]
        Host GetHost(System.Guid? hostId);

        [OperationContract]
        ICollection<Host> GetHosts();

        [OperationContract]
        ICollection<Host> GetAllHosts();

        [OperationContract]
        bool AddHost(Host host);

        [OperationContract]
        bool AddCluster(Cluster cluster);

        [OperationContract]
        bool AddDatacenter(Datacenter dc);

        [OperationContract]
        bool UpdateHost(Host host);

        [OperationContract]
        bool UpdateCluster(Cluster cluster);

        [OperationContract]
        bool UpdateDatacenter(Datacenter datacenter);

        [OperationContract]
        bool DeleteHost(System.Guid id);

        [OperationContract]
        bool DeleteCluster(System.Guid id);

        [OperationContract]
        bool DeleteDatacenter(System.Guid id);

        [OperationContract]
        void Reload();

        [OperationContract]
        void SetClusterNodes(System.Guid clusterId, ICollection<Host> nodes);

        /// <summary>
        /// This member has no OperationContract attribute, so it is not part of the WCF service
        /// contract and cannot be reached through a service proxy, only through a direct reference
        /// to the implementing object.
        /// </summary>
        void SetWcfErrorHandler(System.Action<System.Exception> errorHandler);

        [OperationContract]
        void Clear();
    }
}
