using System;
using System.Management;

namespace LorreTro.WMI.CIMObjects
{
    /// <summary>
    /// CIM_ManagedSystemElement
    /// </summary>
    public class CIM_ManagedSystemElement : CIM_ManagedElement
    {
        public CIM_ManagedSystemElement(ManagementBaseObject baseObject)
            : base(baseObject)
        {
            Name = baseObject.TryGetPropertyValue<string>("Name");
            Status = baseObject.TryGetPropertyValue<string>("Status");
            OperationalStatus = baseObject.TryGetPropertyValue<ushort[]>("OperationalStatus", true);
            StatusDescriptions = baseObject.TryGetPropertyValue<string[]>("StatusDescriptions", true);
            InstallDate = WmiHelper.GetManagementDateTime(baseObject.TryGetPropertyValue<string>("InstallDate", true));
        }

        public string Name { get; private set; }

        public string Status { get; private set; }

        public ushort[] OperationalStatus { get; private set; }

        public string[] StatusDescriptions { get; private set; }

        public DateTime InstallDate { get; private set; }
    }
}
