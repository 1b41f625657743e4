/*
 * Abstract wrapper over a WMI ManagementObject that exposes its InstanceID as a string.
 */
using System;
using System.Management;

namespace LorreTro.WMI
{
    public abstract class SettingData : ManagedElement
    {
        protected internal SettingData(ManagementObject wmiInstance)
            : base(wmiInstance)
        {
        }

        public string InstanceId
        {
            // The as cast yields null instead of throwing when the value isn't a string.
            get { return Dmo.InstanceID as String; }
        }
    }
}
