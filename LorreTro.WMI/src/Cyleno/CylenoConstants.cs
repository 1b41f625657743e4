/*
 * Holds the fixed text that the Cyleno WMI code matches against. CylenoClassName gives the class
 * names in the Cyleno repository, and CylenoConstant gives service names, a log name and four
 * property names. Neither class holds state or runs code, so nothing depends on call order, and
 * each value works only if it equals the remote text exactly.
 */
using System.Collections.Generic;

namespace LorreTro.WMI.Cyleno
{
    /// <summary>
    /// List of the classes names available in the Cyleno WMI repository
    /// </summary>
    public static class CylenoClassName
    {
        /// <summary>
        /// Each string must match a class name in the Cyleno WMI repository exactly. These are const
        /// fields, so callers in other assemblies keep the old text until they are rebuilt.
        /// </summary>
        public const string BackupServer              = "BackupServer";
        /// <summary>
        /// Every value equals its field name letter for letter, so nameof(CylenoClassName.Job) and
        /// CylenoClassName.Job give the same string; new entries should keep that match unless the
        /// repository spells the name differently.
        /// </summary>
        public const string EnterpriseManagerServer   = "EnterpriseManagerServer";
        public const string Job                       = "Job";
        public const string JobSession                = "JobSession"; 
        public const string SessionTask               = "SessionTask";
        public const string JobToJobSession           = "JobToJobSession";
        public const string JobSessionToSessionTask   = "JobSessionToSessionTask";
        
        /// <summary>
        /// VM is all upper case, while VmInBackup, VmToHost and the other entries below write Vm,
        /// so a case-sensitive comparison must use each spelling exactly as given.
        /// </summary>
        public const string VM                        = "VM";
        public const string HostSystem                = "HostSystem";
        public const string HostToChildHost           = "HostToChildHost";
        
        public const string License                   = "License";
        
        public const string Repository                = "Repository";
        public const string BackupRepositoryToHostSystem = "BackupRepositoryToHostSystem";
        
        public const string Proxy                   = "Proxy";
        public const string BackupProxyToHostSystem = "BackupProxyToHostSystem";
        
        /// <summary>
        /// WanAccelerators is plural while WanAcceleratorToHostSystem and
        /// WanAcceleratorToRuntimeServiceInfo use the singular, so neither name can be built by
        /// appending text to the other.
        /// </summary>
        public const string WanAccelerators            = "WanAccelerators";
        public const string WanAcceleratorToHostSystem = "WanAcceleratorToHostSystem";
        
        public const string Backup              = "Backup";
        public const string JobToBackup         = "JobToBackup";
        public const string RepositoryToBackup  = "RepositoryToBackup";
        /// <summary>
        /// SbSessionTaskToBackup is grouped with Backup, although SbSessionTask itself is declared
        /// further down with the other Sb entries.
        /// </summary>
        public const string SbSessionTaskToBackup = "SbSessionTaskToBackup";
        
        
        /// <summary>
        /// The three BackupToVmIn names end with the same text as VmInBackup, VmInHyperVReplica and
        /// VmInVMWareReplica, and VMWare keeps its capital W in both places.
        /// </summary>
        public const string BackupToVmInBackup          = "BackupToVmInBackup";
        public const string BackupToVmInHyperVReplica   = "BackupToVmInHyperVReplica";
        public const string BackupToVmInVMWareReplica   = "BackupToVmInVMWareReplica";
        public const string VmInBackup                  = "VmInBackup";
        public const string VmInBackupToVm              = "VmInBackupToVm";
        public const string VmInHyperVReplica           = "VmInHyperVReplica";
        public const string VmInVMWareReplica           = "VmInVMWareReplica";
        
        public const string VmToHost                = "VmToHost";
        
        public const string SbJob                       = "SbJob";
        public const string SbJobSession                = "SbJobSession";
        public const string SbSessionTask               = "SbSessionTask";
        public const string SbJobToSbJobSession         = "SbJobToSbJobSession";
        public const string SbJobToLinkedJob            = "SbJobToLinkedJob";
        public const string SbJobToSbAppGroup           = "SbJobToSbAppGroup";
        public const string SbJobSessionToSbSessionTask = "SbJobSessionToSbSessionTask";
        public const string SbSessionTaskToVm           = "SbSessionTaskToVm";
        
        public const string Tombstone               = "Tombstone";
        public const string RuntimeServiceInfo      = "RuntimeServiceInfo";
        public const string RuntimeCifsShareInfo    = "RuntimeCifsShareInfo";
        public const string RuntimeFsInfo           = "RuntimeFsInfo";
        
        /// <summary>
        /// Each of these pairs a Repository, Proxy or WanAccelerator prefix with one of the three
        /// Runtime names above.
        /// </summary>
        public const string RepositoryToRuntimeFsInfo       = "RepositoryToRuntimeFsInfo";
        public const string RepositoryToRuntimeCifsShareInfo= "RepositoryToRuntimeCifsShareInfo";
        public const string RepositoryToRuntimeServiceInfo  = "RepositoryToRuntimeServiceInfo";
        public const string ProxyToRuntimeServiceInfo       = "ProxyToRuntimeServiceInfo";
        public const string WanAcceleratorToRuntimeServiceInfo = "WanAcceleratorToRuntimeServiceInfo";
    }
    
    /// <summary>
    /// Holds matching text that is not a repository class name: a service name prefix, two service
    /// names, property names and a log name.
    /// </summary>
    public static class CylenoConstant
    {
        /// <summary>
        /// Cyleno service prefix text that can be used to filter Cyleno services.
        /// </summary>
        public const string Cyleno = "Cyleno";
        /// <summary>
        /// Display name of the Cyleno Backup and Replication Service.
        /// </summary>
        public const string BackupAndReplicationServiceName = "Cyleno Backup and Replication Service";
        /// <summary>
        /// Service name of the Cyleno Backup and Replication 9 Service.
        /// </summary>
        public const string BackupAndReplication9ServiceName = "CylenoBackupSvc";

        /// <summary>
        /// Antecedent and Dependent follow the CIM naming for the two reference properties of an
        /// association instance.
        /// </summary>
        public const string InstanceUid = "InstanceUid";
        public const string Usn = "Usn";
        public const string Antecedent = "Antecedent";
        public const string Dependent = "Dependent";

        /// <summary>
        /// This text also begins with the Cyleno prefix above, so a filter that matches on that
        /// prefix alone would accept "Cyleno Backup" as well.
        /// </summary>
        public const string CylenoBackupLogName = "Cyleno Backup";
    }
}
