namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// ResourceType of a resource allocation setting (CIM_ResourceAllocationSettingData), in the
    /// numbering of the Hyper-V v1 schema (root\virtualization): 17 is the serial port there and
    /// the disk drive in v2 (see VirtualSystemManagementResources.GetDiskResourceType), 21 the
    /// storage extent (VHD, ISO, VFD) of v1 and 22 its disk drive. v2 also uses 31 (logical disk,
    /// its VHDs), 33 (Ethernet connection) and 64764 (Fibre Channel connection).
    /// The second group of names is the spelling of LorreTro.HyperVManager, aliases of the CIM names.
    /// </summary>
    public enum ResourceType : ushort
    {
        Other = 1,
        ComputerSystem = 2,
        Processor = 3,
        Memory = 4,
        IDEController = 5,
        ParallelSCSIHBA = 6,
        FCHBA = 7,
        iSCSIHBA = 8,
        IBHCA = 9,
        EthernetAdapter = 10,
        OtherNetworkAdapter = 11,
        IOSlot = 12,
        IODevice = 13,
        FloppyDrive = 14,
        CDDrive = 15,
        DVDdrive = 16,
        DVDDrive = DVDdrive,
        Serialport = 17,
        Parallelport = 18,
        USBController = 19,
        GraphicsController = 20,
        StorageExtent = 21,
        Disk = 22,
        Tape = 23,
        OtherStorageDevice = 24,
        LogicalDisk = 31,
        EthernetConnection = 33,
        FCConnection = 64764,
        FCPort = FCConnection,

        FcAdapter = FCHBA,
        ScsiController = ParallelSCSIHBA,
        VirtualDisk = Disk,
        DvdDrive = DVDdrive,
        VirtualFloppy = FloppyDrive,
        ExternalAdapter = EthernetAdapter,
        InternalAdapter = OtherNetworkAdapter,
        ProcessorSettings = Processor,
        MemorySettings = Memory,
        BootSettings = IODevice,
        ManagementSettings = ComputerSystem,
        ReplicationSettings = OtherStorageDevice
    }
}
