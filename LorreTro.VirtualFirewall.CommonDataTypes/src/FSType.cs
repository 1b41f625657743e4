/*
 * File system kinds numbered from zero: Ntfs 0, Fat 1, Ext 2.
 */
namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public enum FSType
    {
        Ntfs,
        Fat,
        Ext
    }
}
