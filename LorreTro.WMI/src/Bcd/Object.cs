using System;
using System.Management;

namespace LorreTro.WMI.Bcd
{
    /// <summary>
    /// An object of a BCD store (root\WMI BcdObject): boot manager, OS loader, device ...
    /// </summary>
    public class Object
    {
        private readonly ManagementScope _scope;
        private readonly ManagementBaseObject _object;

        internal Object(ManagementScope scope, ManagementBaseObject bcdObject)
        {
            _scope = scope;
            _object = bcdObject;
        }

        public Object(Object src) : this(src._scope, src._object)
        {
        }

        public Guid Id => new Guid((string)_object["Id"]);

        public string StoreFilePath => (string)_object["StoreFilePath"];

        /// <summary>
        /// The element of this type (BcdElement or one of its kinds); null when the object has none.
        /// </summary>
        public ManagementBaseObject GetElement(uint type)
        {
            var path = $"BcdObject.Id=\"{_object["Id"]}\",StoreFilePath=\"{StoreFilePath?.Replace(@"\", @"\\")}\"";
            using (var bcdObject = new ManagementObject(_scope, new ManagementPath(path), null))
            using (var inParams = bcdObject.GetMethodParameters("GetElement"))
            {
                inParams["Type"] = type;
                using (var outParams = bcdObject.InvokeMethod("GetElement", inParams, null))
                    return outParams["ReturnValue"] is bool ok && ok ? (ManagementBaseObject)outParams["Element"] : null;
            }
        }

        /// <summary>
        /// The device of a device element (BcdDeviceElement.Device); null when the object has none.
        /// </summary>
        public BcdDeviceData GetDevice(uint type)
        {
            var device = (ManagementBaseObject)GetElement(type)?["Device"];
            if (device == null)
                return null;
            return (uint)device["DeviceType"] == (uint)BcdDeviceData.DeviceTypeValues.QualifiedPartition
                ? new BcdDeviceQualifiedPartitionData(device)
                : new BcdDeviceData(device);
        }
    }
}
