/*
 * Copies five CIM_System properties out of a WMI object once, in the constructor, after the
 * CIM_LogicalElement base has read its own. Each value goes through TryGetPropertyValue, and the
 * private setters keep it fixed afterward.
 */
using System.Management;

namespace LorreTro.WMI.CIMObjects
{
    /// <summary>
    /// CIM_System
    /// </summary>
    public class CIM_System : CIM_LogicalElement
    {
        public CIM_System(ManagementBaseObject baseObject)
            : base(baseObject)
        {
            CreationClassName = baseObject.TryGetPropertyValue<string>("CreationClassName");
            NameFormat = baseObject.TryGetPropertyValue<string>("NameFormat");
            PrimaryOwnerContact = baseObject.TryGetPropertyValue<string>("PrimaryOwnerContact");
            PrimaryOwnerName = baseObject.TryGetPropertyValue<string>("PrimaryOwnerName");
            // Roles is read as a string array, unlike the single-string properties above.
            Roles = baseObject.TryGetPropertyValue<string[]>("Roles");
        }

        public string CreationClassName { get; private set; }

        public string NameFormat { get; private set; }

        public string PrimaryOwnerContact { get; private set; }

        public string PrimaryOwnerName { get; private set; }

        public string[] Roles { get; private set; }
    }
}
