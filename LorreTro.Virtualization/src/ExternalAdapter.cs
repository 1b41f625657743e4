/*
 * Holds a snapshot of a network adapter, read once from a WMI object, with value equality over its
 * Name, Description, DeviceId and EnabledState.
 */
using System.Management;
using LorreTro.WMI;
using LorreTro.Virtualization.Enums;
using LorreTro.Helpers;

namespace LorreTro.Virtualization
{
    public class ExternalAdapter
    {
        public ExternalAdapter(ManagementBaseObject mbo)
        {
            Name = mbo.TryGetPropertyValue<string>("Name",false);
            Description = mbo.TryGetPropertyValue<string>("Description", false);
            DeviceId = mbo.TryGetPropertyValue<string>("DeviceId", false);

            // The ushort is cast straight to the enum, so a number with no named member keeps its
            // raw value.
            EnabledState = (EnabledState)mbo.TryGetPropertyValue<ushort>("EnabledState", false);
        }

        public string Name { get; }
        public string Description { get; }
        public string DeviceId { get; }
        public EnabledState EnabledState { get; }
        
        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            // The pattern match rejects null and every other type, so an adapter never equals
            // null.
            if (!(obj is ExternalAdapter eAdapter)) return false;

            return Name == eAdapter.Name &&
                Description == eAdapter.Description &&
                DeviceId == eAdapter.DeviceId &&
                EnabledState == eAdapter.EnabledState;
        }

        public override int GetHashCode()
        {
            // Null strings hash to 0, matching Equals, where two nulls compare equal. XOR keeps
            // equal adapters hashing alike, but adapters with Name "A" and Description "B" and
            // with the two values swapped also get the same hash.
            return (Name?.GetHashCode() ?? 0) ^
                (Description?.GetHashCode() ?? 0) ^
                (DeviceId?.GetHashCode() ?? 0) ^
                EnabledState.GetHashCode();               
        }
    }
}
