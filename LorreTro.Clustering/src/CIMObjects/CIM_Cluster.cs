/*
 * Turns a WMI management object that describes a cluster into a typed snapshot. The base
 * computer-system constructor reads its share of the object first. This constructor then copies
 * each cluster-specific property through TryGetPropertyValue into auto-properties with private
 * setters. Every value is read once, at construction, and callers get only getters, so later reads
 * never go back to the management object.
 */
using System.Management;
using LorreTro.WMI.CIMObjects;
using LorreTro.Clustering.Enums;
using LorreTro.WMI;

namespace LorreTro.Clustering.CIMObjects
{
    /// <summary>
    /// Only code in this class can assign these properties, and in this class only the constructor
    /// does so, so each instance stays fixed after it is built.
    /// </summary>
    public class CIM_Cluster : CIM_ComputerSystem
    {
        public LogLevel ClusterLogLevel
        {
            get;
            private set;
        }

        public uint ClusterLogSize
        {
            get;
            private set;
        }

        public bool CsvBalancer
        {
            get;
            private set;
        }

        public uint DefaultNetworkRole
        {
            get;
            private set;
        }

        public bool EnableSharedVolumes
        {
            get;
            private set;
        }

        public uint MaxNumberOfNodes
        {
            get;
            private set;
        }

        public uint QuorumLogFileSize
        {
            get;
            private set;
        }

        public string QuorumPath
        {
            get;
            private set;
        }

        public string QuorumType
        {
            get;
            private set;
        }

        public uint SameSubnetDelay
        {
            get;
            private set;
        }

        public uint SameSubnetThreshold
        {
            get;
            private set;
        }

        public string[] SharedVolumeCompatibleFilters
        {
            get;
            private set;
        }

        public string[] SharedVolumeIncompatibleFilters
        {
            get;
            private set;
        }

        public string SharedVolumesRoot
        {
            get;
            private set;
        }

        public uint ShutdownTimeoutInMinutes
        {
            get;
            private set;
        }

        public uint WitnessDatabaseWriteTimeout
        {
            get;
            private set;
        }

        public uint WitnessRestartInterval
        {
            get;
            private set;
        }


        /// <summary>
        /// Because of base(baseObject), the inherited computer-system properties are already filled
        /// in before any line of this body runs.
        /// </summary>
        public CIM_Cluster(ManagementBaseObject baseObject) :
            base(baseObject)
        {
            // C# does not check a cast from uint to an enum, so a raw value that matches no named
            // LogLevel member still becomes a LogLevel holding that number rather than throwing.
            ClusterLogLevel = (LogLevel)baseObject.TryGetPropertyValue<uint>("ClusterLogLevel", false);
            ClusterLogSize = baseObject.TryGetPropertyValue<uint>("ClusterLogSize", false);
            // This is the only read that passes true as the second argument; every other property
            // here passes false, so changing the flag alters how this one property is fetched.
            CsvBalancer = baseObject.TryGetPropertyValue<bool>("CsvBalancer", true);
            DefaultNetworkRole = baseObject.TryGetPropertyValue<uint>("DefaultNetworkRole", false);
            EnableSharedVolumes = baseObject.TryGetPropertyValue<bool>("EnableSharedVolumes", false);
            MaxNumberOfNodes = baseObject.TryGetPropertyValue<uint>("MaxNumberOfNodes", false);
            QuorumLogFileSize = baseObject.TryGetPropertyValue<uint>("QuorumLogFileSize", false);
            QuorumPath = baseObject.TryGetPropertyValue<string>("QuorumPath", false);
            QuorumType = baseObject.TryGetPropertyValue<string>("QuorumType", false);
            SameSubnetDelay = baseObject.TryGetPropertyValue<uint>("SameSubnetDelay", false);
            SameSubnetThreshold = baseObject.TryGetPropertyValue<uint>("SameSubnetThreshold", false);
            // The two filter arrays are stored as returned, with no copying or length check in
            // this class.
            SharedVolumeCompatibleFilters = baseObject.TryGetPropertyValue<string[]>("SharedVolumeCompatibleFilters", false);
            SharedVolumeIncompatibleFilters = baseObject.TryGetPropertyValue<string[]>("SharedVolumeIncompatibleFilters", false);
            SharedVolumesRoot = baseObject.TryGetPropertyValue<string>("SharedVolumesRoot", false);
            ShutdownTimeoutInMinutes = baseObject.TryGetPropertyValue<uint>("ShutdownTimeoutInMinutes", false);
            WitnessDatabaseWriteTimeout = baseObject.TryGetPropertyValue<uint>("WitnessDatabaseWriteTimeout", false);
            WitnessRestartInterval = baseObject.TryGetPropertyValue<uint>("WitnessRestartInterval", false);
        }
    }
}
