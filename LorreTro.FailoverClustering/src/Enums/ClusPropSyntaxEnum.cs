/*
 * Each syntax value packs a ClusPropType into the high 16 bits and a ClusPropFormat into the low
 * 16 bits. A syntax therefore splits back into its type with value >> 16 and into its format with
 * value & 0xFFFF. For example, DISK_NUMBER is 7 << 16 | 2, which is 0x00070002.
 */
namespace LorreTro.FailoverClustering.Enums
{
    internal enum ClusPropSyntaxEnum : uint
    {
        /// <summary>
        /// Enum operands support neither shift nor bitwise or, so each is cast to uint. The shift
        /// binds tighter than |, so no parentheses are needed.
        /// </summary>
        CLUSPROP_SYNTAX_DISK_GUID = (uint)ClusPropType.CLUSPROP_TYPE_DISK_GUID << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_SZ,
        CLUSPROP_SYNTAX_DISK_NUMBER = (uint)ClusPropType.CLUSPROP_TYPE_DISK_NUMBER << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_DWORD,
        CLUSPROP_SYNTAX_DISK_SERIALNUMBER = (uint)ClusPropType.CLUSPROP_TYPE_DISK_SERIALNUMBER << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_SZ,
        /// <summary>
        /// This uses the SIGNATURE type (5), not a DISK_ type, giving 0x00050002.
        /// </summary>
        CLUSPROP_SYNTAX_DISK_SIGNATURE = (uint)ClusPropType.CLUSPROP_TYPE_SIGNATURE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_DWORD,
        /// <summary>
        /// 12 &lt;&lt; 16 | 6 gives 0x000C0006.
        /// </summary>
        CLUSPROP_SYNTAX_DISK_SIZE =   (uint)ClusPropType.CLUSPROP_TYPE_DISK_SIZE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_ULARGE_INTEGER,
        /// <summary>
        /// ENDMARK carries no format bits, and its type is 0, so this syntax is 0.
        /// </summary>
        CLUSPROP_SYNTAX_ENDMARK =     (uint)ClusPropType.CLUSPROP_TYPE_ENDMARK << 16,
        /// <summary>
        /// All LIST_VALUE syntaxes share a high half of 1 and differ only in format.
        /// LIST_VALUE_BINARY is 0x00010001, and LIST_VALUE_SZ below is 0x00010003.
        /// </summary>
        CLUSPROP_SYNTAX_LIST_VALUE_BINARY = (uint)ClusPropType.CLUSPROP_TYPE_LIST_VALUE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_BINARY,
        CLUSPROP_SYNTAX_LIST_VALUE_DWORD =  (uint)ClusPropType.CLUSPROP_TYPE_LIST_VALUE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_DWORD,
        CLUSPROP_SYNTAX_LIST_VALUE_EXPANDED_SZ = (uint)ClusPropType.CLUSPROP_TYPE_LIST_VALUE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_EXPANDED_SZ,
        CLUSPROP_SYNTAX_LIST_VALUE_EXPAND_SZ = (uint)ClusPropType.CLUSPROP_TYPE_LIST_VALUE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_EXPAND_SZ,
        CLUSPROP_SYNTAX_LIST_VALUE_FILETIME =   (uint)ClusPropType.CLUSPROP_TYPE_LIST_VALUE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_FILETIME,
        CLUSPROP_SYNTAX_LIST_VALUE_LONG =       (uint)ClusPropType.CLUSPROP_TYPE_LIST_VALUE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_LONG,
        CLUSPROP_SYNTAX_LIST_VALUE_MULTI_SZ =   (uint)ClusPropType.CLUSPROP_TYPE_LIST_VALUE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_MULTI_SZ,
        CLUSPROP_SYNTAX_LIST_VALUE_SECURITY_DESCRIPTOR = (uint)ClusPropType.CLUSPROP_TYPE_LIST_VALUE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_SECURITY_DESCRIPTOR,
        CLUSPROP_SYNTAX_LIST_VALUE_SZ = (uint)ClusPropType.CLUSPROP_TYPE_LIST_VALUE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_SZ,
        CLUSPROP_SYNTAX_LIST_VALUE_ULARGE_INTEGER = (uint)ClusPropType.CLUSPROP_TYPE_LIST_VALUE << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_ULARGE_INTEGER,
        CLUSPROP_SYNTAX_NAME = (uint)ClusPropType.CLUSPROP_TYPE_NAME << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_SZ,
        /// <summary>
        /// Both partition syntaxes use the binary format (1), giving 0x00080001 here and 0x000D0001
        /// for the EX variant.
        /// </summary>
        CLUSPROP_SYNTAX_PARTITION_INFO = (uint)ClusPropType.CLUSPROP_TYPE_PARTITION_INFO << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_BINARY,
        CLUSPROP_SYNTAX_PARTITION_INFO_EX = (uint)ClusPropType.CLUSPROP_TYPE_PARTITION_INFO_EX << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_BINARY,
        CLUSPROP_SYNTAX_RESCLASS = (uint)ClusPropType.CLUSPROP_TYPE_RESCLASS << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_DWORD,
        CLUSPROP_SYNTAX_SCSI_ADDRESS = (uint)ClusPropType.CLUSPROP_TYPE_SCSI_ADDRESS << 16 | (uint)ClusPropFormat.CLUSPROP_FORMAT_DWORD,
    }
}
