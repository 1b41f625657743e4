/*
 * Wraps Hyper-V replica recovery points read through WMI, recording each point's path, creation
 * time and snapshot kind. GetRecoveryPoints fetches the objects for a scope and VM id, builds one
 * instance per object, sorts them newest first and disposes the fetched collection before
 * returning the list.
 */
namespace LorreTro.Virtualization.Replication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using LorreTro.Helpers;
    using WMI;

    public class ReplicationRecoveryPoint
    {
        public string WmiPath { get; private set; }

        public DateTime CreationTime { get; private set; }

        public ReplicaSnapshotType SnapshotType { get; private set; }

        public ReplicationRecoveryPoint(ManagementBaseObject recoveryPoint)
        {
            WmiPath = recoveryPoint.ToString();

            // CreationTime arrives as a WMI DMTF datetime string and is converted by
            // ManagementDateTimeConverter.
            CreationTime = ManagementDateTimeConverter.ToDateTime((string)recoveryPoint["CreationTime"]);
            // The type string is matched case-insensitively against three replica snapshot types;
            // any other string becomes Unknown, while a null value throws at the first Equals
            // call.
            var type = (string)recoveryPoint["VirtualSystemType"];
            if (type.Equals("Microsoft:Hyper-V:Snapshot:Replica:Standard", StringComparison.OrdinalIgnoreCase))
                SnapshotType = ReplicaSnapshotType.Standard;
            else if (type.Equals("Microsoft:Hyper-V:Snapshot:Replica:ApplicationConsistent", StringComparison.OrdinalIgnoreCase))
                SnapshotType = ReplicaSnapshotType.ApplicationConsistent;
            else if (type.Equals("Microsoft:Hyper-V:Snapshot:Replica:PlannedFailover", StringComparison.OrdinalIgnoreCase))
                SnapshotType = ReplicaSnapshotType.Planned;
            else SnapshotType = ReplicaSnapshotType.Unknown;
        }

        public override string ToString()
        {
            // The date part is formatted with the current culture.
            return $"{SnapshotType} Recovery Point - ({CreationTime})";
        }

        public static List<ReplicationRecoveryPoint> GetRecoveryPoints(ManagementScope scope, Guid vmId)
        {
            var result = new List<ReplicationRecoveryPoint>();
            using (var points = VirtCommonHelper.GetReplicaRecoveryPoints(scope, vmId))
            {
                // Select is lazy, so AddRange must run inside the using block so that every
                // instance is built before the collection is disposed.
                result.AddRange(points.Select(point => new ReplicationRecoveryPoint(point)));
                // The comparer compares its second argument to its first, which sorts by
                // descending CreationTime: a point created at 10:00 comes before one created at
                // 09:00.
                result.Sort((point, recoveryPoint) => recoveryPoint.CreationTime.CompareTo(point.CreationTime));
                return result;
            }
        }
    }
}
