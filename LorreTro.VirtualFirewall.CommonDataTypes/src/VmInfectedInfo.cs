/*
 * Describes a file inside a VM's virtual disk and, through the subclass, a detected infection of
 * that file with a virus name, time, threat id and quarantine id.
 */
using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [DataContract]
    [KnownType(typeof(VmInfectedInfo))]
    public class VmFileInfo
    {
        [DataMember]
        public string VirtualDiskPath { get; set; }
        [DataMember]
        public string VolumeId { get; set; }

        [DataMember]
        public int FileSystemType { get; set; }
        [DataMember]
        public string Path { get; set; }
    }
    [DataContract]
    public class VmInfectedInfo : VmFileInfo
    {
        [DataMember]
        public string VirusName;
        [DataMember]
        public DateTime Timestamp;
        [DataMember]
        public int ThreatId;
        [DataMember]
        public Guid QuarantineId;

        /// <summary>
        /// Copies the four location fields from baseObj, which must not be null, and defaults
        /// ThreatId to 0.
        /// </summary>
        public VmInfectedInfo(VmFileInfo baseObj, string virusName, DateTime timestamp, int threatId = 0)
        {
            VirtualDiskPath = baseObj.VirtualDiskPath;
            VolumeId = baseObj.VolumeId;
            FileSystemType = baseObj.FileSystemType;
            Path = baseObj.Path;

            VirusName = virusName;
            Timestamp = timestamp;
            ThreatId = threatId;
            // Each construction makes a fresh random quarantine id, so two records for the same
            // file get different ids.
            QuarantineId = Guid.NewGuid();
        }
    }
}
