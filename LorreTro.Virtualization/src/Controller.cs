/*
 * Describes a virtual machine storage controller as a data-contract value. It holds the controller
 * type, address, resource subtype, element name and WMI path, all read from a management object,
 * or only the type and address when they are set directly. GetManagementObject reopens the WMI
 * object from the stored path.
 */
using System.Management;
using LorreTro.Virtualization.Enums;
using System.Runtime.Serialization;
using LorreTro.WMI;

// ReSharper disable once CheckNamespace
namespace LorreTro.Virtualization
{
    [DataContract]
    public class Controller
    {
        public Controller(ManagementObject controllerObj, int address)
        {
            ControllerType = VirtCommonHelper.GetControllerType(controllerObj);
            Address = address;
            ResourceName = controllerObj.TryGetPropertyValue<string>("ResourceSubType");
            Name = controllerObj.TryGetPropertyValue<string>("ElementName");
            Path = controllerObj.Path.ToString();
        }

        /// <summary>
        /// With this constructor Path, Name and ResourceName stay null, so GetManagementObject has
        /// no stored path to open.
        /// </summary>
        public Controller(ControllerType controllerType, int address)
        {
            ControllerType = controllerType;
            Address = address;
        }

        public ManagementObject GetManagementObject(ManagementScope scope)
        {
            return scope.CreateManagementObject(Path);
        }

        [DataMember]
        public ControllerType ControllerType { get; private set; }

        [DataMember]
        public string ResourceName { get; private set; }

        [DataMember]
        public int Address { get; private set; }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string Path { get; private set; }
    }
}
