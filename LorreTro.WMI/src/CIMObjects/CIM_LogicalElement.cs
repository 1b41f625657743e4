using System.Management;

namespace LorreTro.WMI.CIMObjects
{
    /// <summary>
    /// CIM_LogicalElement adds no properties of its own here.
    /// </summary>
    public class CIM_LogicalElement : CIM_ManagedSystemElement
    {
        public CIM_LogicalElement(ManagementBaseObject baseObject)
            : base(baseObject)
        {
        }
    }
}
