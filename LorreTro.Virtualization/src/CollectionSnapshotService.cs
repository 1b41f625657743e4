using System;
using System.Management;
using System.Threading.Tasks;

using LorreTro.WMI;

// ReSharper disable once CheckNamespace
namespace LorreTro.Virtualization
{
    /// <summary>
    /// Wraps the WMI virtual system snapshot service for snapshots of collections
    /// </summary>
    public class CollectionSnapshotService : ManagementServiceBase
    {
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="T:CollectionSnapshotService"/> class.
        /// </summary>
        /// <param name="scope">
        /// A reference to an instance of management scope.
        /// </param>
        public CollectionSnapshotService(ManagementScope scope)
            : base(VirtCommonHelper.GetServiceObject(scope, VirtualClassName.CollectionSnapshotService))
        {
        }        
        #endregion

        #region properties
        /// <summary>
        /// Exposes the underlying WMI service object; callers share it rather than receiving a
        /// copy.
        /// </summary>
        public ManagementObject GetServiceInstance()
        {
            return ManagementServiceInstance;
        }
        #endregion
        #region public methods

        /// <summary>
        /// Starts a snapshot of the given collection path; snapshotType defaults to 2 and settings
        /// to empty.
        /// </summary>
        public Task<InvokeResult> CreateVirtualSystemSnapshotAsync(string collection, string snapshotSettings = "", ushort snapshotType = 2)
        {
            // Parameters are disposed when the block exits, but the returned task is not awaited
            // here, so the invocation must read them before that point.
            using (var parameters = ManagementServiceInstance.RetryGetMethodParameters("CreateSnapshot"))
            {
                parameters["Collection"] =  collection;
                parameters["SnapshotSettings"] =  snapshotSettings;
                parameters["SnapshotType"] =  snapshotType;

                return InvokeMethodAsync("CreateSnapshot", parameters);
            }
        }
        
        /// <summary>
        /// Removes the snapshot collection named by its WMI object path and completes once the
        /// invocation finishes.
        /// </summary>
        public async Task RemoveVirtualSystemSnapshotAsync(string snapshotCollectionManagementObjectPath)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("DestroySnapshot"))
            {
                inParams["AffectedSnapshotCollection"] = snapshotCollectionManagementObjectPath;
                // Awaiting inside the using keeps the parameter object alive until the call
                // completes.
                await InvokeMethodAsync("DestroySnapshot", inParams).ConfigureAwait(false);
            }
        }        
        #endregion
    }
}
