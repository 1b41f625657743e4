namespace LorreTro.WMI
{
    /// <summary>
    /// The WMI namespace a scope is connected to. Callers spell the same namespace in several ways;
    /// those spellings are aliases that share the value of the member they mean, so comparisons
    /// between them hold.
    /// </summary>
    public enum WmiConnectionType
    {
        /// <summary>
        /// No namespace given: a scope cloned with it keeps the namespace of its source.
        /// </summary>
        Unknown = 0,
        None = Unknown,

        /// <summary>
        /// root\cimv2: operating system, services, files, registry.
        /// </summary>
        CimV2 = 1,
        Cimv2 = CimV2,
        CIM = CimV2,
        CimScope = CimV2,
        Default = CimV2,
        Cached = CimV2,
        Admin = CimV2,
        BackupScope = CimV2,
        ForFileSystem = CimV2,
        WMI = CimV2,
        Wmi1 = CimV2,

        /// <summary>
        /// root\virtualization: the Hyper-V provider of Windows Server 2008 / 2008 R2 (and 2012).
        /// </summary>
        RootVirtual = 2,
        VirtV1 = RootVirtual,
        VirtualizationScopeV1 = RootVirtual,

        /// <summary>
        /// root\virtualization\v2: the Hyper-V provider of Windows Server 2012 and later.
        /// </summary>
        RootVirtualV2 = 3,
        RootVirtualV2Default = RootVirtualV2,
        VirtV2 = RootVirtualV2,
        VirtualizationV2 = RootVirtualV2,
        VirtualizationScopeV2 = RootVirtualV2,
        Virtualization = RootVirtualV2,
        Wmi2 = RootVirtualV2,
        HostReplica = RootVirtualV2,

        /// <summary>
        /// The Hyper-V namespace the host has: root\virtualization\v2 where it exists, else
        /// root\virtualization.
        /// </summary>
        RootVirtualDefault = 4,
        Virt = RootVirtualDefault,
        ForVirtualization = RootVirtualDefault,
        HyperVScope = RootVirtualDefault,
        Wmi = RootVirtualDefault,

        /// <summary>
        /// root\MSCluster: the failover cluster provider.
        /// </summary>
        Cluster = 5,
        ClusterHmi = Cluster,
        ClusterScope = Cluster,

        /// <summary>
        /// root\Microsoft\Windows\ServerManager: roles and features.
        /// </summary>
        ServerManager = 6,

        /// <summary>
        /// The namespace of the backup server's WMI provider.
        /// </summary>
        CylenoBs = 7,
    }
}
