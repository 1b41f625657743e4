/*
 * Serializes an intrusion-detection event to and from a byte array, but only its raw packet
 * travels: one version byte, an Int32 length, then the packet bytes. FromByteArray and
 * SerializeToBinary each return the number of bytes they consumed or wrote, so a caller can
 * advance its own offset. GetSerializedSize must match SerializeToBinary, because callers size the
 * destination buffer from it. The address, port, signature and other properties are left untouched
 * by both methods.
 */
using System;


namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class IDSEvent : EncodedObjectBase<IDSEvent>
    {
        /// <summary>
        /// Written as the first byte of every serialized event; FromByteArray accepts only version
        /// 1, so changing this value makes the output unreadable there.
        /// </summary>
        private byte CurrentVersion = 1;

        #region IIDSEvent Members

        public Guid SourceVMId { get; set; }

        public Guid DestinationVMId { get; set; }

        public DateTime EventTime { get; set; }

        public long SensorId { get; set; }

        public long EventId { get; set; }

        public long SignatureId { get; set; }

        public long GenerationId { get; set; }

        public long SignatureRevision { get; set; }

        public long ClassificationId { get; set; }

        public long PriorityId { get; set; }

        public byte Protocol { get; set; }

        public string SourceAddress { get; set; }

        public string DestinationAddress { get; set; }

        public ushort SourcePort { get; set; }

        public ushort DestinationPort { get; set; }

        public long MPLS { get; set; }

        public short VLAN { get; set; }

        public byte[] PacketBuffer { get; set; }

        #endregion

        #region EncodedObjectBase<TPacket> Members

        /// <summary>
        /// Reads from offset and returns the count of bytes consumed; any version other than 1
        /// throws InvalidCastException before anything else is read.
        /// </summary>
        public override int FromByteArray(byte[] binData, int offset)
        {
            int sourceOffset = offset;
            byte eventVersion = 0;

            sourceOffset += DecodeByte(binData, sourceOffset, out eventVersion);
            if (eventVersion == 1)
            {
                int packetLen = 0;
                sourceOffset += DecodeInt32(binData, sourceOffset, out packetLen);

                // Rejects a negative length, or one that would run past the end of binData, before
                // allocating; with sourceOffset 5 in a 20-byte array, a length of 16 exceeds the
                // 15 bytes left and throws.
                if (packetLen < 0 || packetLen > binData.Length - sourceOffset)
                {
                    throw new InvalidCastException("Invalid Event version or format");
                }

                byte[] packet = new byte[packetLen];
                Array.Copy(binData, sourceOffset, packet, 0, packetLen);
                sourceOffset += packetLen;

                // The decoded packet is a new array, so later changes to binData do not reach
                // PacketBuffer.
                this.PacketBuffer = packet;
            }
            else
            {
                throw new InvalidCastException("Invalid Event version or format");
            }

            return sourceOffset - offset;
        }

        /// <summary>
        /// Writes from offset and returns the bytes written; binaryData must already hold
        /// GetSerializedSize bytes past offset.
        /// </summary>
        public override int SerializeToBinary(byte[] binaryData, int offset)
        {
            int destOffset = offset;
            destOffset += Encode(this.CurrentVersion, binaryData, destOffset);

            if (this.PacketBuffer != null)
            {
                destOffset += Encode(this.PacketBuffer.Length, binaryData, destOffset);
                destOffset += Encode(this.PacketBuffer, binaryData, destOffset);
            }
            else
            {
                // A null PacketBuffer is written as length zero, so it decodes back as an empty
                // array rather than null.
                destOffset += Encode(0, binaryData, destOffset);
            }

            return destOffset - offset;
        }

        public override int GetSerializedSize()
        {
            // For a 100-byte packet this gives 1 + 100 + 4 = 105, covering the version byte, the
            // packet and the Int32 length written ahead of it.
            return sizeof(byte) + ((this.PacketBuffer != null) ? this.PacketBuffer.Length : 0) + sizeof(int);
        }

        #endregion
    }
}
