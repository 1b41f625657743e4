namespace LorreTro.SysPrepUtils.ConfigHelpers
{
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Root
    {

        private Data[] dataEncodingField;

        private Data[] osField;

        private Data[] hALTypeField;

        private Data[] hALVersionField;

        private Data[] computerField;

        private Data[] processorField;

        private Data[] bIOSField;

        private Element[] driverFilesField;

        private Element[] systemFilesField;

        private Element[] driverCacheFilesField;

        private Element[] videoField;

        private Element[] parallelPortField;

        private Element[] serialPortField;

        private Element[] soundField;

        private Element[] cDRomField;

        private Element[] serviceField;

        private Element[] driverField;

        private Element[] runSectionField;

        private ElementList[] quickFixSectionField;

        private ElementList[] iDEControllerField;

        private ElementList[] sCSIControllerField;

        private EList[] diskField;

        private Element[] logicalDriveField;

        private Element[] mountedDeviceField;

        private Element[] networkAdapterField;

        /// <summary>
        /// The backing field's name differs from its property, OfflineConnectivityInfo. Only the
        /// property name sets the XML element name.
        /// </summary>
        private Data[] offlineNetworkAdapterInfo;

        [System.Xml.Serialization.XmlArrayItemAttribute("Data", typeof(Data))]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Data[] DataEncoding
        {
            get
            {
                return this.dataEncodingField;
            }
            set
            {
                this.dataEncodingField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Data", typeof(Data))]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Data[] OS
        {
            get
            {
                return this.osField;
            }
            set
            {
                this.osField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Data", typeof(Data))]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Data[] HALType
        {
            get
            {
                return this.hALTypeField;
            }
            set
            {
                this.hALTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Data", typeof(Data))]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Data[] HALVersion
        {
            get
            {
                return this.hALVersionField;
            }
            set
            {
                this.hALVersionField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Data", typeof(Data))]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Data[] Computer
        {
            get
            {
                return this.computerField;
            }
            set
            {
                this.computerField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Data", typeof(Data))]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Data[] Processor
        {
            get
            {
                return this.processorField;
            }
            set
            {
                this.processorField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Data", typeof(Data))]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Data[] BIOS
        {
            get
            {
                return this.bIOSField;
            }
            set
            {
                this.bIOSField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] DriverFiles
        {
            get
            {
                return this.driverFilesField;
            }
            set
            {
                this.driverFilesField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] SystemFiles
        {
            get
            {
                return this.systemFilesField;
            }
            set
            {
                this.systemFilesField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] DriverCacheFiles
        {
            get
            {
                return this.driverCacheFilesField;
            }
            set
            {
                this.driverCacheFilesField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] Video
        {
            get
            {
                return this.videoField;
            }
            set
            {
                this.videoField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] ParallelPort
        {
            get
            {
                return this.parallelPortField;
            }
            set
            {
                this.parallelPortField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] SerialPort
        {
            get
            {
                return this.serialPortField;
            }
            set
            {
                this.serialPortField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] Sound
        {
            get
            {
                return this.soundField;
            }
            set
            {
                this.soundField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] CDRom
        {
            get
            {
                return this.cDRomField;
            }
            set
            {
                this.cDRomField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] Service
        {
            get
            {
                return this.serviceField;
            }
            set
            {
                this.serviceField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] Driver
        {
            get
            {
                return this.driverField;
            }
            set
            {
                this.driverField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] RunSection
        {
            get
            {
                return this.runSectionField;
            }
            set
            {
                this.runSectionField = value;
            }
        }

        /// <summary>
        /// The wrapper is QuickFixSection, and each child is read as a Filelist element.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Filelist", typeof(ElementList), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ElementList[] QuickFixSection
        {
            get
            {
                return this.quickFixSectionField;
            }
            set
            {
                this.quickFixSectionField = value;
            }
        }

        /// <summary>
        /// The controller lists use Device as the child element name, not Element.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Device", typeof(ElementList), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ElementList[] IDEController
        {
            get
            {
                return this.iDEControllerField;
            }
            set
            {
                this.iDEControllerField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Device", typeof(ElementList), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ElementList[] SCSIController
        {
            get
            {
                return this.sCSIControllerField;
            }
            set
            {
                this.sCSIControllerField = value;
            }
        }

        /// <summary>
        /// Disk children are Partition elements typed as EList.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Partition", typeof(EList), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EList[] Disk
        {
            get
            {
                return this.diskField;
            }
            set
            {
                this.diskField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] LogicalDrive
        {
            get
            {
                return this.logicalDriveField;
            }
            set
            {
                this.logicalDriveField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] MountedDevice
        {
            get
            {
                return this.mountedDeviceField;
            }
            set
            {
                this.mountedDeviceField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Element", typeof(Element), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Element[] NetworkAdapter
        {
            get
            {
                return this.networkAdapterField;
            }
            set
            {
                this.networkAdapterField = value;
            }
        }

        /// <summary>
        /// IsNullable = true here, unlike the other arrays, so a null entry is written with xsi:nil
        /// rather than left out.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Data", typeof(Data), IsNullable = true)]
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Data[] OfflineConnectivityInfo
        {
            get
            {
                return this.offlineNetworkAdapterInfo;
            }
            set
            {
                this.offlineNetworkAdapterInfo = value;
            }
        }

        /// <summary>
        /// Returns the EncodingType entry from DataEncoding, or null when that entry is absent.
        /// </summary>
        public string GetEncoding()
        {
            var props = new FancyDictionary();
            Utils.Populate(this.DataEncoding, props, false);
            // TryGetValue gives an empty string on a miss, so the ternary returns null then.
            string encoding = null;
            return props.TryGetValue("EncodingType", out encoding) ? encoding : null;
        }


    }
}
