using System.Management.Automation;

namespace LorreTro.PSAdapter
{
    /// <summary>
    /// A network adapter of a host as Get-NetAdapter gives it. DeviceId is the adapter's GUID in
    /// braces.
    /// </summary>
    public class NetAdapterInfo
    {
        internal NetAdapterInfo(PSObject psObj)
        {
            Name = (string)psObj.Properties["Name"].Value;
            InterfaceDescription = (string)psObj.Properties["InterfaceDescription"].Value;
            DeviceId = (string)psObj.Properties["DeviceID"].Value;
        }

        public string Name { get; }
        public string InterfaceDescription { get; }
        public string DeviceId { get; }
    }
}
