namespace LorreTro.Virtualization.Replication
{
    using System;
    using System.Linq;
    using WMI;

    /// <summary>
    /// One Msvm_ReplicationStatistics instance (CIM-XML text) that GetReplicationStatistics
    /// returns: counts, latencies in seconds and sizes in bytes over the statistics period.
    /// </summary>
    public class ReplicationStatistics : XmlDocProperties
    {
        public ReplicationStatistics(string xml)
            : base(xml)
        {
            StartStatisticTime = WmiHelper.GetManagementDateTime(GetNodeValue<string>("StartStatisticTime"));
            EndStatisticTime = WmiHelper.GetManagementDateTime(GetNodeValue<string>("EndStatisticTime"));
            LastTestFailoverTime = WmiHelper.GetManagementDateTime(GetNodeValue<string>("LastTestFailoverTime"));
            ReplicationHealth = (ReplicationHealth)GetNodeValue<ushort>("ReplicationHealth");
            ReplicationSuccessCount = GetNodeValue<uint>("ReplicationSuccessCount");
            ReplicationFailureCount = GetNodeValue<uint>("ReplicationFailureCount");
            ReplicationMissCount = GetNodeValue<uint>("ReplicationMissCount");
            NetworkFailureCount = GetNodeValue<uint>("NetworkFailureCount");
            ApplicationConsistentSnapshotFailureCount = GetNodeValue<uint>("ApplicationConsistentSnapshotFailureCount");
            ReplicationLatency = GetNodeValue<uint>("ReplicationLatency");
            MaxReplicationLatency = GetNodeValue<uint>("MaxReplicationLatency");
            ReplicationSize = GetNodeValue<ulong>("ReplicationSize");
            MaxReplicationSize = GetNodeValue<ulong>("MaxReplicationSize");
            PendingReplicationSize = GetNodeValue<ulong>("PendingReplicationSize");
        }

        public DateTime StartStatisticTime { get; }

        public DateTime EndStatisticTime { get; }

        public DateTime LastTestFailoverTime { get; }

        public ReplicationHealth ReplicationHealth { get; }

        public uint ReplicationSuccessCount { get; }

        public uint ReplicationFailureCount { get; }

        public uint ReplicationMissCount { get; }

        public uint NetworkFailureCount { get; }

        public uint ApplicationConsistentSnapshotFailureCount { get; }

        public uint ReplicationLatency { get; }

        public uint MaxReplicationLatency { get; }

        public ulong ReplicationSize { get; }

        public ulong MaxReplicationSize { get; }

        public ulong PendingReplicationSize { get; }

        public static ReplicationStatistics[] GetReplicationStatistics(string[] statistics)
        {
            return statistics.Where(s => !string.IsNullOrEmpty(s)).Select(s => new ReplicationStatistics(s)).ToArray();
        }
    }
}
