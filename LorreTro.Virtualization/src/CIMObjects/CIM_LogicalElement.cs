/*
 * Wrappers that read one WMI management object into typed, read-only properties. There are three
 * levels: managed system element, logical element and service. Each constructor first runs its
 * base constructor and then reads its own properties from the same object, so a CIM_Service
 * instance holds the fields of all three levels. Raw UInt16 values are cast to the project's
 * enums, and the timestamp string is converted to a DateTime.
 */
using System;
using System.Management;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization.CIMObjects
{
    using WMI.CIMObjects;

    public class CIM_LogicalElement : CIM_ManagedSystemElement
    {
        public CIM_LogicalElement(ManagementBaseObject baseObject) : base(baseObject)
        {
            // The C# cast does not check the range. A number with no named enum member still
            // becomes an EnabledState value.
            EnabledState = (EnabledState)baseObject.TryGetPropertyValue<UInt16>("EnabledState");
            OtherEnabledState = baseObject.TryGetPropertyValue<string>("OtherEnabledState");
            RequestedState = (EnabledState) baseObject.TryGetPropertyValue<UInt16>("RequestedState");
            EnabledDefault = (EnabledDefaultOption) baseObject.TryGetPropertyValue<UInt16>("EnabledDefault");
            // WMI returns this timestamp as a string, so WmiHelper has to convert it to a
            // DateTime.
            TimeOfLastStateChange = WmiHelper.GetManagementDateTime(baseObject.TryGetPropertyValue<string>("TimeOfLastStateChange"));
        }


        public EnabledState EnabledState { get; }
        public string OtherEnabledState { get; }
        public EnabledState RequestedState { get; }
        public EnabledDefaultOption EnabledDefault { get; }
        public DateTime TimeOfLastStateChange { get; }
    }


    /// <summary>
    /// This class has the same name as its library base. Types declared in this namespace take
    /// precedence over the imported WMI.CIMObjects namespace, so CIM_LogicalElement above inherits
    /// from this class and gets HealthState.
    /// </summary>
    public class CIM_ManagedSystemElement : LorreTro.WMI.CIMObjects.CIM_ManagedSystemElement
    {


        public CIM_ManagedSystemElement(ManagementBaseObject baseObject) : base(baseObject)
        {
        	HealthState = (HealthState) baseObject.TryGetPropertyValue<UInt16>("HealthState");
        }

    	public HealthState HealthState { get; }
    }
	public class CIM_Service : CIM_LogicalElement
	{
		public CIM_Service(ManagementBaseObject baseObject) : base(baseObject)
		{
            CreationClassName = baseObject.TryGetPropertyValue<string>("CreationClassName");
            Started = baseObject.TryGetPropertyValue<bool>("Started");
            SystemCreationClassName = baseObject.TryGetPropertyValue<string>("SystemCreationClassName");
            SystemName = baseObject.TryGetPropertyValue<string>("SystemName");
		}

		public string CreationClassName { get; }
		/// <summary>
		/// This is the only property here with a setter. Derived classes can change it after
		/// construction.
		/// </summary>
		public bool Started { get; protected set; }
		public string SystemCreationClassName { get; }
		public string SystemName { get; }


	}
}
