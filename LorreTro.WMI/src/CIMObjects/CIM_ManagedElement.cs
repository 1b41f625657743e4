using System.Management;

namespace LorreTro.WMI.CIMObjects
{
    /// <summary>
    /// CIM_ManagedElement, the root of the CIM classes: values are copied once when made.
    /// </summary>
    public class CIM_ManagedElement
    {
        public CIM_ManagedElement(ManagementBaseObject baseObject)
        {
            Caption = baseObject.TryGetPropertyValue<string>("Caption");
            Description = baseObject.TryGetPropertyValue<string>("Description");
            ElementName = baseObject.TryGetPropertyValue<string>("ElementName", true);
            InstanceID = baseObject.TryGetPropertyValue<string>("InstanceID", true);
        }

        public string Caption { get; private set; }

        public string Description { get; private set; }

        public string ElementName { get; private set; }

        public string InstanceID { get; private set; }
    }
}
