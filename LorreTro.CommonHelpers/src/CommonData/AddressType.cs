/*
 * Kinds of address entries; the explicit values leave 4 and 7 to 9 unused.
 */
namespace LorreTro.CommonHelpers.CommonData {
    public enum AddressType {
        single,
        mask,
        range,
        ipprefix,
        mac = 5,
        macRange,

        vmGuid = 10
    }
}
