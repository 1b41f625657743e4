namespace LorreTro.FailoverClustering.ClusterHelpers
{
    /// <summary>
    /// The classes of the failover cluster provider (root\MSCluster) this part uses, with the
    /// names of their properties and methods.
    /// </summary>
    internal static class WmiClusterClassNames
    {
        public static class Properties
        {
            public static class MSCluster_Cluster
            {
                public const string Name = "MSCluster_Cluster";
                public const string Id = "Id";
                public const string Fqdn = "Fqdn";
                public const string Domain = "Domain";
                public const string AddNode = "AddNode";
                public const string EvictNode = "EvictNode";
                public const string NodeName = "NodeName";
            }

            public static class MSCluster_Node
            {
                public const string Name = "MSCluster_Node";
                public const string Id = "Id";
                public const string State = "State";
                public const string Pause = "Pause";
                public const string DrainType = "DrainType";
                public const string TargetNode = "TargetNode";
                public const string Resume = "Resume";
                public const string FailbackType = "FailbackType";
            }

            public static class MSCluster_ResourceGroup
            {
                public const string Name = "MSCluster_ResourceGroup";
                public const string GroupType = "GroupType";
                public const string AddVirtualMachine = "AddVirtualMachine";
                public const string VirtualMachine = "VirtualMachine";
                public const string Rename = "Rename";
                public const string NewName = "NewName";
                public const string DestroyGroup = "DestroyGroup";
                public const string BringOnline = "BringOnline";
                public const string TakeOffline = "TakeOffline";
                public const string MoveToNewNodeParams = "MoveToNewNodeParams";
                public const string NodeName = "NodeName";
                public const string Flags = "Flags";
                public const string Parameters = "Parameters";
            }

            public static class MSCluster_Resource
            {
                public const string Name = "MSCluster_Resource";
                public const string Type = "Type";
                public const string OwnerGroup = "OwnerGroup";
                public const string OwnerNode = "OwnerNode";
                public const string VmId = "VmID";
                public const string MigrationState = "MigrationState";
                public const string MigrationProgress = "MigrationProgress";
                public const string MigrationFailureReason = "MigrationFailureReason";
                public const string UpdateVirtualMachine = "UpdateVirtualMachine";
            }

            public static class MSCluster_ClusterSharedVolume
            {
                public const string Name = "MSCluster_ClusterSharedVolume";
                public const string VolumeName = "VolumeName";
                public const string ToPartition = "MSCluster_ClusterSharedVolumeToPartition";
            }

            public static class MSCluster_Disk
            {
                public const string Name = "MSCluster_Disk";
                public const string Size = "Size";
                public const string ResourceToDisk = "MSCluster_ResourceToDisk";
                public const string ToDiskPartition = "MSCluster_DiskToDiskPartition";
            }

            public static class MSCluster_DiskPartition
            {
                public const string Name = "MSCluster_DiskPartition";
                public const string Path = "Path";
                public const string VolumeLabel = "VolumeLabel";
                public const string FileSystem = "FileSystem";
                public const string TotalSize = "TotalSize";
                public const string FreeSpace = "FreeSpace";
                public const string VolumeGuid = "VolumeGuid";
            }
        }
    }

    /// <summary>
    /// The Hyper-V classes (root\virtualization\v2) this part reads.
    /// </summary>
    internal static class WmiVirtClassNames
    {
        public static class Msvm_MigrationJob
        {
            public const string Name = "Msvm_MigrationJob";
        }

        public static class Msvm_VirtualSystemMigrationSettingData
        {
            public const string Name = "Msvm_VirtualSystemMigrationSettingData";
        }

        public static class Msvm_VirtualSystemSettingData
        {
            public const string Name = "Msvm_VirtualSystemSettingData";
        }

        public static class Msvm_StorageAllocationSettingData
        {
            public const string Name = "Msvm_StorageAllocationSettingData";
        }
    }

    internal static class WmiVirtPropertyNames
    {
        public const string ErrorDescription = "ErrorDescription";
    }
}
