/*
 * Type codes that occupy the high 16 bits of ClusPropSyntaxEnum values; the ushort base keeps them
 * within 16 bits.
 */
namespace LorreTro.FailoverClustering.Enums
{
    internal enum ClusPropType : ushort
    {
        CLUSPROP_TYPE_DISK_NUMBER = 7,
        CLUSPROP_TYPE_DISK_SERIALNUMBER = 10,
        CLUSPROP_TYPE_DISK_GUID = 11,
        CLUSPROP_TYPE_DISK_SIZE = 12,
        /// <summary>
        /// A type of 0 makes the ENDMARK syntax 0 in total.
        /// </summary>
        CLUSPROP_TYPE_ENDMARK = 0,
        CLUSPROP_TYPE_LIST_VALUE = 1,
        CLUSPROP_TYPE_NAME = 4,
        CLUSPROP_TYPE_PARTITION_INFO = 8,
        CLUSPROP_TYPE_PARTITION_INFO_EX = 13,
        CLUSPROP_TYPE_RESCLASS = 2,
        CLUSPROP_TYPE_SCSI_ADDRESS = 6,
        CLUSPROP_TYPE_SIGNATURE = 5,
        /// <summary>
        /// 0xffff fills all 16 bits, so it also has the USER bit 0x8000 set.
        /// </summary>
        CLUSPROP_TYPE_UNKNOWN = 0xffff,
        CLUSPROP_TYPE_USER = 0x8000   // This bit signals user type.
    }
}
