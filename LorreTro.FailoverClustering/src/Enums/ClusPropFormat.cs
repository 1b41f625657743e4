/*
 * Format codes that fill the low 16 bits of ClusPropSyntaxEnum values; the ushort base keeps each
 * code within that half.
 */
namespace LorreTro.FailoverClustering.Enums
{
    internal enum ClusPropFormat : ushort
    {
        CLUSPROP_FORMAT_DWORD = 2,
        /// <summary>
        /// EXPANDED_SZ (8) and EXPAND_SZ (4) are separate codes despite their similar names.
        /// </summary>
        CLUSPROP_FORMAT_EXPANDED_SZ = 8,
        CLUSPROP_FORMAT_EXPAND_SZ = 4,
        CLUSPROP_FORMAT_FILETIME = 12,
        CLUSPROP_FORMAT_LARGE_INTEGER = 10,
        CLUSPROP_FORMAT_LONG = 7,
        CLUSPROP_FORMAT_MULTI_SZ = 5,
        CLUSPROP_FORMAT_SECURITY_DESCRIPTOR = 9,
        CLUSPROP_FORMAT_SZ = 3,
        CLUSPROP_FORMAT_ULARGE_INTEGER = 6,
        CLUSPROP_FORMAT_USER = 0x8000,  // This bit signals user format type.
        CLUSPROP_FORMAT_UNKNOWN = 0,
        CLUSPROP_FORMAT_BINARY = 1,
        CLUSPROP_FORMAT_WORD = 11
    }
}
