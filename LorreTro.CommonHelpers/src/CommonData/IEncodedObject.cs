/*
 * Contract for objects that read themselves from a byte array at an offset, returning an int.
 */
namespace LorreTro.CommonHelpers.CommonData
{
    public interface IEncodedObject
    {
        int FromByteArray(byte[] binaryData, int offset);
    }
}
