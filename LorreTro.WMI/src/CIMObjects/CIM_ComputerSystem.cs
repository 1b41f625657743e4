/*
 * Wraps a WMI management object as a computer system; all of its properties come from the
 * CIM_System base constructor.
 */
using System.Management;

namespace LorreTro.WMI.CIMObjects
{
    /// <summary>
    /// CIM_ComputerSystem
    /// </summary>
    public class CIM_ComputerSystem : CIM_System
    {
        public CIM_ComputerSystem(ManagementBaseObject baseObject)
            : base(baseObject)
        {
        }
    }
}
