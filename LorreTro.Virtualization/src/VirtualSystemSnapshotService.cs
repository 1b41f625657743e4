using System.Management;
using System.Threading.Tasks;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Wraps the WMI virtual system snapshot service (v2): checkpoints of one VM.
    /// </summary>
    public class VirtualSystemSnapshotService : ManagementServiceBase
    {
        public VirtualSystemSnapshotService(ManagementScope scope)
            : base(VirtCommonHelper.GetServiceObject(scope, VirtualClassName.VirtualSystemSnapshotService))
        {
        }

        /// <summary>
        /// Creates a checkpoint of the VM at <paramref name="vmPath"/>; snapshotType 2 is a full
        /// checkpoint. The job's affected element is the new checkpoint's settings.
        /// </summary>
        public async Task<InvokeResult> CreateVirtualSystemSnapshotAsync(string vmPath, string snapshotSettings = "", ushort snapshotType = 2)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("CreateSnapshot"))
            {
                inParams["AffectedSystem"] = vmPath;
                inParams["SnapshotSettings"] = snapshotSettings;
                inParams["SnapshotType"] = snapshotType;
                return await InvokeMethodAsync("CreateSnapshot", inParams).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Applies the checkpoint at <paramref name="snapshotPath"/> to its VM; true when the call
        /// completed.
        /// </summary>
        public async Task<bool> ApplyVirtualSystemSnapshotAsync(string snapshotPath)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("ApplySnapshot"))
            {
                inParams["Snapshot"] = snapshotPath;
                return await InvokeMethodAsyncCheckResult("ApplySnapshot", inParams).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes the checkpoint at <paramref name="snapshotPath"/>, with the checkpoints under it
        /// when <paramref name="removeSnapshotTree"/>.
        /// </summary>
        public async Task RemoveVirtualSystemSnapshotAsync(string snapshotPath, bool removeSnapshotTree = false)
        {
            var methodName = removeSnapshotTree ? "DestroySnapshotTree" : "DestroySnapshot";
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                inParams[removeSnapshotTree ? "SnapshotSettingData" : "AffectedSnapshot"] = snapshotPath;
                await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false);
            }
        }
    }
}
