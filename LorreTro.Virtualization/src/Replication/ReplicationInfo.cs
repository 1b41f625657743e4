/*
 * Turns one WMI replication relationship object into a read-only snapshot of its last replication
 * time and type, health, state and identifier, all read once in the constructor.
 */
namespace LorreTro.Virtualization.Replication
{
    using System;
    using System.Management;
    using WMI;

    public class ReplicationInfo
    {
        /// <summary>
        /// isR2 chooses the property that supplies Id: InstanceID when true (the default), Name
        /// when false.
        /// </summary>
        public ReplicationInfo(ManagementBaseObject relationshipObject, bool isR2 = true)
        {
            LastReplicationTime = WmiHelper.GetManagementDateTime((string) relationshipObject.GetPropertyValue("LastReplicationTime"));
            // Each enum is filled by unboxing the property as ushort, so a null value or any other
            // boxed type throws instead of yielding a default.
            LastReplicationType = (ReplicationType) (ushort) relationshipObject.GetPropertyValue("LastReplicationType");
            ReplicationHealth = (ReplicationHealth) (ushort) relationshipObject.GetPropertyValue("ReplicationHealth");
            ReplicationState = (ReplicationState) (ushort) relationshipObject.GetPropertyValue("ReplicationState");
            Id = relationshipObject.TryGetPropertyValue<string>(isR2 ? "InstanceID" : "Name");
            WmiPath = relationshipObject.ToString();
        }

        public ReplicationType LastReplicationType { get; private set; }

        public DateTime LastReplicationTime { get; private set; }

        public ReplicationHealth ReplicationHealth { get; private set; }

        public ReplicationState ReplicationState { get; private set; }

        /// <summary>
        /// WMI path of object
        /// </summary>
        public string WmiPath { get; private set; }

        public string Id { get; private set; }
    }
}
