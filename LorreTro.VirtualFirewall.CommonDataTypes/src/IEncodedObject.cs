namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Reperesents object which can be serialized to the binary array.
    /// </summary>
    public interface IEncodedObject
    {
        /// <summary>
        /// From the array of bytes.
        /// </summary>
        /// <param name="binaryData">Incoming binary data</param>
        /// <param name="offset">Offset where stary to read data</param>
        int FromByteArray( byte[] binaryData, int offset );
    }
}
