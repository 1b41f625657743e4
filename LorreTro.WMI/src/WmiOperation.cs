using System.Management;

namespace LorreTro.WMI
{
    /// <summary>
    /// The change an __InstanceOperationEvent reports. Inserted, Modified/Modify and
    /// Deleted/Delete are the spellings other callers use for the same values.
    /// </summary>
    public enum WmiOperation
    {
        Unknown = 0,
        Creation = 1,
        Inserted = Creation,
        Modification = 2,
        Modified = Modification,
        Modify = Modification,
        Deletion = 3,
        Deleted = Deletion,
        Delete = Deletion
    }

    public static class WmiOperationExtensions
    {
        /// <summary>
        /// Determine operation type from event data
        /// </summary>
        /// <param name="eventObj">Event data</param>
        /// <returns>Operation type</returns>
        public static WmiOperation GetWmiOperation(this ManagementBaseObject eventObj)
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
