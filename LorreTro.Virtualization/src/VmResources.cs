/*
 * Wraps the virtual storage, network and Fibre Channel resources of a Hyper-V virtual machine,
 * read through WMI, as a tree of serializable objects. The static readers walk controllers and the
 * drives under them and build each wrapper from a ManagementObject. Each wrapper records a
 * snapshot of its starting values in InitialSettings, so callers can tell new, changed and deleted
 * items apart. The Insert methods place a new item in the machine's ordered resource list. Delete
 * either drops an unsaved item or flags a saved one, and also flags its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    #region VirtualHardware
    /// <summary>
    /// One device or controller. Address, Connection, Parent and AdditionalInfo are the editable
    /// values that Modified compares against the snapshot.
    /// </summary>
    [DataContract]
    public class VmResources
    {
        /// <summary>
        /// Snapshot taken at construction, with AdditionalInfo cloned. It is null for items built
        /// with a null full path, and those items always report Modified.
        /// </summary>
        public readonly VmResources InitialSettings;
        /// <summary>
        /// Compared by reference, not by value, in Modified and Delete.
        /// </summary>
        [DataMember] public VmResources Parent { get; set; }//parent for disk. And controller for scsi drive
        [DataMember] public string Connection { get; set; }
        public object AdditionalInfo { get; set; }
        /// <summary>
        /// Set only by Delete, and only for items that already have a FullPath, or for children of
        /// a deleted item.
        /// </summary>
        public bool Deleted { get; private set; }
        /// <summary>
        /// Holds the WMI path for items read from WMI. Null or empty marks an item not yet saved,
        /// which Delete removes from the list outright.
        /// </summary>
        public string FullPath { get; private set; }
        /// <summary>
        /// Parsed from the WMI address property. It is null when that property is missing or not an
        /// integer.
        /// </summary>
        [DataMember] public int? Address { get; set; }
        [DataMember]
        public string ElementName { get; private set; }
        [DataMember]
        public ResourceType Resource { get; private set; }

        //LogicalDisk, ParallelSCSIHBA, DiskDrive
        private string _additionalWmiPath;
        /// <summary>
        /// For drives this is the path of the attached storage object, filled in by the WMI
        /// constructor.
        /// </summary>
        public string AdditionalWmiPath { get { return _additionalWmiPath; } }

        /// <summary>
        /// True only when a snapshot exists, Address, Parent and Connection are unchanged, and
        /// AdditionalInfo differs by Equals, including null against non-null.
        /// </summary>
        public bool OnlyAdditionalInfoModified {
            get {
                return InitialSettings != null && InitialSettings.Address == Address
                       && ReferenceEquals(InitialSettings.Parent, Parent)
                       && InitialSettings.Connection == Connection && (AdditionalInfo == null && InitialSettings.AdditionalInfo != null || AdditionalInfo != null && (InitialSettings.AdditionalInfo == null || !InitialSettings.AdditionalInfo.Equals(AdditionalInfo)));
            }
        }

        /// <summary>
        /// True when there is no snapshot, or when any of Address, Connection, Parent (by
        /// reference) or AdditionalInfo (by Equals) differs from it.
        /// </summary>
        public bool Modified
        {
            get
            {
                //InitialSettings == null мы создали новую вирт машину клонировав параметры из основания
                return InitialSettings == null || InitialSettings.Address != Address //Address modified
                       || InitialSettings.Connection != Connection || !ReferenceEquals(InitialSettings.Parent, Parent) //Parent modified
                       || AdditionalInfo == null && InitialSettings.AdditionalInfo != null || AdditionalInfo != null && (InitialSettings.AdditionalInfo == null || !InitialSettings.AdditionalInfo.Equals(AdditionalInfo));
            }
        }


        /// <summary>
        /// Returns the IDE tree, then the SCSI tree, then the floppy drives. The SCSI tree is built
        /// on a separate task while the floppies and the IDE tree are read.
        /// </summary>
        public static IEnumerable<VmResources> GetVmResources(VirtualSystemManagementResources vsmr)
        {
            var task = new Task<IList<VmResources>>(() => GetResourceList(vsmr, ResourceType.ParallelSCSIHBA)); //background task
            task.Start();

            var disks = vsmr.GetResources(ResourceType.FloppyDrive);
            var floppyList = disks.ToArray();

            // Calling task.Result here blocks until the SCSI list is ready. The floppy wrappers
            // are created lazily, only when the sequence is enumerated.
            return GetResourceList(vsmr, ResourceType.IDEController) //IDE controllers/disks tree
                  .Concat(task.Result) //wait result
                  .Concat(floppyList.Select(floppyDrive => new VmResources(vsmr, ResourceType.FloppyDrive, floppyDrive))); //floppy drives
        }


        /// <summary>
        /// Lists each controller of the given type followed by its disks and then its DVD drives,
        /// for example [IDE0, disk, dvd, IDE1, disk].
        /// </summary>
        private static IList<VmResources> GetResourceList(VirtualSystemManagementResources vsmr, ResourceType resourceType)
        {
            var controllers = vsmr.GetResources(resourceType).ToArray();
            // Each controller writes to its own slot, so the parallel loop shares no list and the
            // output keeps controller order.
            var result = new List<VmResources>[controllers.Length];

            // The controller object is disposed after its drives are read. controllerRes keeps
            // only the copied values, and its FullPath comes from ToString.
            Parallel.For(0, controllers.Length, (i, loopState) =>
            {
                var controller = controllers[i];
                using (controller)//dispose all mngObjects
                {
                    result[i] = new List<VmResources>();
                    var controllerRes = new VmResources(vsmr, resourceType, controller);
                    result[i].Add(controllerRes);

                    bool dvdWasAdded = false;
                    // Runs exactly twice, first for disks and then for DVD drives.
                    do
                    {
                        var disks = !dvdWasAdded
                            ? vsmr.GetResources(VirtualSystemManagementResources.GetDiskResourceType(vsmr.IsV2), controller).ToArray()
                            : vsmr.GetResources(ResourceType.DVDdrive, controller).ToArray();

                        foreach (var disk in disks)
                        {
                            using (disk)//dispose all mngObjects
                                result[i].Add(new VmResources(vsmr, !dvdWasAdded ? ResourceType.Disk : ResourceType.DVDdrive, disk, controllerRes));
                        }
                        // Turns the flag on after the disk pass and off after the DVD pass, which
                        // ends the loop.
                        dvdWasAdded = !dvdWasAdded;
                    } while (dvdWasAdded);
                }
            });

            // Flattens the slots in controller index order, whatever order the threads finished
            // in.
            var ret = new List<VmResources>();
            for (var i = 0; i < controllers.Length; i++)
                ret.AddRange(result[i]);

            return ret;
        }

        /// <summary>
        /// This is the only factory that passes switchManagement, so only network adapters built
        /// here get a Connection and NetworkAdapterSetting.
        /// </summary>
        public static VmResources CreateSwitchResource(VirtualSystemManagementResources vsmr, ResourceType type, ManagementObject resource, VirtualSwitchManagementService switchManagement, bool isReplica = false)
        {
            return new VmResources(vsmr, type, resource, null, switchManagement, isReplica);
        }

        /// <summary>
        /// Reads the synthetic Fibre Channel port settings linked to the VM settings. A null vsmr
        /// is acceptable because the FCHBA branch of the constructor does not use it.
        /// </summary>
        public static List<VmResources> CreateFcAdapterResource(ManagementObject vmSettings)
        {
            var fcAdapterSettingsCollection = vmSettings
                .RetryGetRelated(
                    "Msvm_SyntheticFcPortSettingData",
                    "Msvm_VirtualSystemSettingDataComponent");

            var adaptersList = new List<VmResources>();
            foreach (ManagementObject fcd in fcAdapterSettingsCollection)
            {
                using (fcd)
                {
                    adaptersList.Add(new VmResources(null, ResourceType.FCHBA, fcd));
                }
            }
            return adaptersList;
        }

        /// <summary>
        /// Base constructor. It sets only the type, name and parent and leaves the other values
        /// null.
        /// </summary>
        public VmResources(ResourceType resourceType, string elementName, VmResources parent)
            : this()
        {
            Resource = resourceType;
            ElementName = elementName;
            Parent = parent;
        }
        /// <summary>
        /// Uses the element name as the full path, so the item gets a snapshot whenever elementName
        /// is not null.
        /// </summary>
        public VmResources(ResourceType resourceType, string elementName, string connection = null, object additionalInfo = null)
            : this(resourceType, elementName, elementName, connection, null, additionalInfo)
        {
        }

        /// <summary>
        /// AdditionalInfo must be null or implement ICloneable, or the snapshot cast throws. The
        /// snapshot is built with a null element name, and its own snapshot sees a null path, so
        /// the chain stops after one level.
        /// </summary>
        public VmResources(ResourceType resourceType, string elementName, string fullPath, string connection, VmResources parent = null, object additionalInfo = null)
            : this(resourceType, elementName, parent)
        {
            Resource = resourceType;
            ElementName = elementName;
            FullPath = fullPath;
            Connection = connection;
            AdditionalInfo = additionalInfo;
            //clone init settings 
            InitialSettings = fullPath == null ? null : new VmResources(Resource, null, ElementName, Parent, Connection, null, ((ICloneable)AdditionalInfo)?.Clone()) { Address = Address };
        }
        private VmResources() { }

        /// <summary>
        /// Constructor used to build snapshots. It passes a null elementName and puts the original
        /// name in fullPath.
        /// </summary>
        private VmResources(ResourceType resourceType, string elementName, string fullPath, VmResources parent = null, string connection = null, string additionalWmiPath = null, object additionalInfo = null)
            : this(resourceType, elementName, fullPath, connection, parent, additionalInfo)
        {
            try
            {
                _additionalWmiPath = additionalWmiPath;
                AdditionalInfo = additionalInfo;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format("Can't get resources for resource type: '{0}', ", resourceType)
                    + string.Format("element name: '{0}' . Error: {1}", elementName ?? string.Empty, ex.Message), ex);
            }
        }


        /// <summary>
        /// Builds a wrapper from a WMI object. Any failure is rethrown as InvalidOperationException
        /// naming the resource type and path.
        /// </summary>
        private VmResources(VirtualSystemManagementResources vsmr, ResourceType resourceType, ManagementObject resource, VmResources parent = null, VirtualSwitchManagementService switchManagement = null, bool isReplica = false)
            : this(resourceType, resource.RetryTryGetPropertyValue<string>("ElementName", false), resource.ToString(), parent)
        {
            try
            {
                var iVal = 0;
                // The address property name depends on whether the object comes from the v2
                // virtualization namespace. For example "3" becomes 3, and "" becomes null.
                Address = int.TryParse(resource.TryGetPropertyValue<string>(VirtCommonHelper.GetAddressProperty(resource.IsVirtualizationV2NamespaceObject()), false), out iVal) ? (int?)iVal : null;

                switch (resourceType)
                {
                    case ResourceType.FloppyDrive:
                    case ResourceType.DVDdrive:
                    case ResourceType.Disk:

                        // When ConsumerVisibility equals 2, AdditionalInfo holds a DiskDrive made
                        // from the resource's own connection and the storage lookup is skipped.
                        if (resource.RetryTryGetPropertyValue<ushort>("ConsumerVisibility", false) == (ushort)2)
                        {
                            AdditionalInfo = new DiskDrive(VirtCommonHelper.GetConnection(resource));
                            break;
                        }

                        // Without a storage object, Connection and AdditionalInfo stay null.
                        using (var storage = vsmr.GetStorageResource(resource))
                            if (storage != null)
                            {
                                Connection = VirtCommonHelper.GetConnection(storage);
                                _additionalWmiPath = storage.ToString();
                                // Only hard disks whose storage carries IOPS values get
                                // IOPSSettings, and every other drive ends up with null.
                                AdditionalInfo = resourceType == ResourceType.Disk && IOPSSettings.ContainIOPS(storage)
                                    ? new IOPSSettings(storage)
                                    : null; //Get a QoS(IOPS) settings for a hard disk
                            }
                        break;
                    case ResourceType.EthernetAdapter:
                    case ResourceType.OtherNetworkAdapter:
                        if (switchManagement != null)
                        {
                            var port = switchManagement.GetCurrentSwitchForConnection(resource);
                            // A missing switch port is stored as the literal "error" rather than
                            // null.
                            Connection = port != null ? port.WmiPath : "error";
                            AdditionalInfo = new NetworkAdapterSetting(resource, isReplica);
                        }
                        break;
                    case ResourceType.FCHBA:
                        AdditionalInfo = new VirtualFcAdapter(resource);
                        break;
                    // No extra data is read for these types.
                    case ResourceType.iSCSIHBA:
                    case ResourceType.IBHCA:
                        break;
                }

                // Replaces the snapshot taken by the chained constructor, which was made before
                // Address, Connection and AdditionalInfo were read. Without this step every WMI
                // item would appear Modified.
                InitialSettings = new VmResources(Resource, null, ElementName, Parent, Connection, null, ((ICloneable)AdditionalInfo)?.Clone()) { Address = Address };
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format("Can't get resources for resource type: '{0}', resource: '{1}'. ", resourceType, resource)
                    + string.Format("Error: {0}", ex.Message), ex);
            }

        }

        /// <summary>
        /// Inserts this item after the last entry of the first listed type present in the list,
        /// trying the types in order. For [Processor, IDE0, SCSI0], InsertScsi finds SCSI0 at index
        /// 2 and inserts at index 3.
        /// </summary>
        private List<VmResources> InsertVmResource(List<VmResources> list, params ResourceType[] resourceTypes)
        {
            //не перепутать с исходным Addresss. Это наше полей определяет последовательность в DeviceControllerId
            var prevAddress = -1;//-1 -> last address 
            // IndexOf of an element taken from the list is never -1, so the loop stops at the
            // first type that has any entry.
            foreach (var lastResource in resourceTypes.Select(resourceType => list.LastOrDefault(p => p.Resource == resourceType))
                .Where(lastResource => lastResource != null))
            {
                prevAddress = list.IndexOf(lastResource);
                if (prevAddress != -1) break;
            }

            //if isn't founded it's a new vm
            if (prevAddress == -1)
                prevAddress = list.IndexOf(list.Single(p => p.Resource == ResourceType.Processor));

            // With none of the types present, the item goes directly after the Processor entry.
            // Single throws unless exactly one Processor exists.
            list.Insert(prevAddress + 1, this);
            return list;
        }

        public List<VmResources> InsertScsi(List<VmResources> list)
        {
            return InsertVmResource(list, ResourceType.ParallelSCSIHBA, ResourceType.IDEController);
        }

        public List<VmResources> InsertAdapter(List<VmResources> list)
        {
            return InsertVmResource(list, ResourceType.EthernetAdapter, ResourceType.OtherNetworkAdapter, ResourceType.FCHBA, ResourceType.ParallelSCSIHBA, ResourceType.IDEController);
        }

        /// <summary>
        /// Same as InsertAdapter except that synthetic EthernetAdapter entries are not used as
        /// anchors.
        /// </summary>
        public List<VmResources> InsertLegacyAdapter(List<VmResources> list)
        {
            return InsertVmResource(list, ResourceType.OtherNetworkAdapter, ResourceType.FCHBA, ResourceType.ParallelSCSIHBA, ResourceType.IDEController);
        }

        public List<VmResources> InsertFc(List<VmResources> list)
        {
            return InsertVmResource(list, ResourceType.FCHBA, ResourceType.ParallelSCSIHBA, ResourceType.IDEController);
        }

        /// <summary>
        /// Gives an item a path after it is created. From then on Delete flags the item instead of
        /// removing it, and the snapshot stays unchanged.
        /// </summary>
        public void SetWmiPath(string fullPath)
        {
            FullPath = fullPath;
        }

        /// <summary>
        /// Removing a resource
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public List<VmResources> Delete(List<VmResources> list)
        {
            // Unsaved items leave the list at once, while saved ones stay in it flagged for
            // removal.
            if (string.IsNullOrEmpty(FullPath))
                list.Remove(this); //remove new controller
            else Deleted = true; //removing with a field. a.e sets Deleted = true

            // Children are matched by reference on Parent and are flagged, not removed, even if
            // they are unsaved.
            if (list != null)
                foreach (var child in list.Where(p => ReferenceEquals(p.Parent, this))) child.Deleted = true; //childs of controller remove too

            return list;
        }

        /// <summary>
        /// Returns the element name, which is null for snapshot objects.
        /// </summary>
        public override string ToString()
        {
            return ElementName;
        }
    }

}
#endregion
