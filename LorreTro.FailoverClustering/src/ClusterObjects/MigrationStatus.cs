using System;
using LorreTro.FailoverClustering.Enums;
using ClusterClasses = LorreTro.FailoverClustering.ClusterHelpers.WmiClusterClassNames.Properties;

namespace LorreTro.FailoverClustering.ClusterObjects
{
    /// <summary>
    /// How far the cluster is in moving a virtual machine, as its "Virtual Machine" resource
    /// tells (private properties VmID, MigrationState, MigrationProgress, MigrationFailureReason).
    /// MigrationProgress is a percentage, -1 when not known.
    /// </summary>
    public class MigrationStatus
    {
        public MigrationStatus(Guid vmId, ClusterMigrationState migrationState, string failureReason, int migrationProgress)
        {
            VmId = vmId;
            MigrationState = migrationState;
            FailureReason = failureReason;
            MigrationProgress = migrationProgress;
        }

        public Guid VmId { get; }
        public ClusterMigrationState MigrationState { get; }
        public string FailureReason { get; }
        public int MigrationProgress { get; }

        /// <summary>
        /// The status of the resource's virtual machine; null for any resource but a "Virtual
        /// Machine" one (the machine's "Virtual Machine Configuration" resource has its VmID too,
        /// but no migration state).
        /// </summary>
        internal static MigrationStatus GetMigrationStatus(Resource resource)
        {
            Guid vmId;
            if (!string.Equals(resource.Type, "Virtual Machine", StringComparison.OrdinalIgnoreCase)
                || !Guid.TryParse(resource.GetPrivateProperty<string>(ClusterClasses.MSCluster_Resource.VmId), out vmId))
                return null;
            return new MigrationStatus(vmId,
                (ClusterMigrationState)resource.GetPrivateProperty<uint>(ClusterClasses.MSCluster_Resource.MigrationState),
                resource.GetPrivateProperty<string>(ClusterClasses.MSCluster_Resource.MigrationFailureReason),
                (int)resource.GetPrivateProperty<uint>(ClusterClasses.MSCluster_Resource.MigrationProgress));
        }
    }
}
