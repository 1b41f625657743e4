using System.Linq;
using System.Management;

namespace LorreTro.VirtualFirewall.CommonHelper
{
    /// <summary>
    /// Helper class for determining changes in VmComputerSystem status
    /// </summary>
    public class VmComputerSystemChangeInfo
    {
        /// <summary>
        /// Operation type
        /// </summary>
        public WmiOperation Operation { get; set; }
        /// <summary>
        /// WMI event target instance (new instance for __InstanceModificationEvent)
        /// </summary>
        public ManagementBaseObject TargetInstance { get; set; }

        /// <summary>
        /// Determine operation type from event data
        /// </summary>
        /// <param name="eventObj">Event data</param>
        /// <returns>Operation type</returns>
        public static WmiOperation GetWmiOperation(ManagementBaseObject eventObj)
        {
            // Unknown is the fallback when no case matches; callers must handle it rather than
            // expect one of the three operations.
            WmiOperation operation = WmiOperation.Unknown;
            // Keyed on the event class name, so an instance of any other event class leaves the
            // result at Unknown.
            switch (eventObj.ClassPath.RelativePath)
            {
                case "__InstanceCreationEvent":
                    operation = WmiOperation.Creation;
                    break;
                case "__InstanceModificationEvent":
                    operation = WmiOperation.Modification;
                    break;
                case "__InstanceDeletionEvent":
                    operation = WmiOperation.Deletion;
                    break;
            }
            return operation;
        }
    }


}
