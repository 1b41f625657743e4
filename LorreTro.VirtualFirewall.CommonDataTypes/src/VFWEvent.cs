/*
 * Firewall event record, carried both as a data contract and in a versioned binary layout built
 * with EncodedObjectBase helpers. The layout is a version byte, direction and reason as ushorts,
 * rule type as a byte, the VM GUID, the time, the address block, and the protocol widened to a
 * ushort. SerializeToBinary and FromByteArray must list fields in this same order, and
 * GetSerializedSize must add up the same parts. FilterId is not part of the binary form.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using LorreTro.VirtualFirewall.CommonDataTypes;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [DataContract(IsReference = true)]
    public class VFWEvent : EncodedObjectBase<VFWEvent>
    {
        private const byte CurrentVersion = 1;

        [DataMember]
        public Guid VMId { get; set; }
        [DataMember]
        public LogReason Reason { get; set; }
        [DataMember]
        public TrafficDirection Direction { get; set; }

        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public IPAddress SourceAddress { get; set; }
        [DataMember]
        public ushort SourcePort { get; set; }

        [DataMember]
        public IPAddress DestAddress { get; set; }
        [DataMember]
        public ushort DestPort { get; set; }
        [DataMember]
        public byte Protocol { get; set; }

        [DataMember]
        public ulong FilterId { get; set; }

        [DataMember]
        public RuleTypeName RuleType { get; set; }

        #region service methods to serialize/deserialize objects

        /// <summary>
        /// Only version 1 is accepted; anything else throws InvalidCastException.
        /// </summary>
        public override int FromByteArray(byte[] binData, int offset)
        {
            int pos = offset;

            byte version;
            pos += DecodeByte(binData, pos, out version);
            if (version == 1)
            {
                ushort tmpWord;
                pos += DecodeUInt16(binData, pos, out tmpWord);
                Direction = (TrafficDirection)(int) tmpWord;
                pos += DecodeUInt16(binData, pos, out tmpWord);
                Reason = (LogReason)(int)tmpWord;
                // The version variable is reused here to hold the rule type byte.
                pos += DecodeByte(binData, pos, out version);
                RuleType = (RuleTypeName) (int) version;

                Guid tmpGuid;
                pos += DecodeGuid(binData, pos, out tmpGuid);
                VMId = tmpGuid;
                DateTime tmpDateTime;
                pos += DecodeDateTime(binData, pos, out tmpDateTime);
                Time = tmpDateTime;

                IPAddress tmpAddress;
                // Same order as EncodeAddresses: source address and port, then destination address
                // and port.
                pos += DecodeIPAddress(binData, pos, out tmpAddress);
                SourceAddress = tmpAddress;
                pos += DecodeUInt16(binData, pos, out tmpWord);
                SourcePort = tmpWord;

                pos += DecodeIPAddress(binData, pos, out tmpAddress);
                DestAddress = tmpAddress;
                pos += DecodeUInt16(binData, pos, out tmpWord);
                DestPort = tmpWord;

                pos += DecodeUInt16(binData, pos, out tmpWord);
                // Protocol travels as a ushort and is narrowed back to a byte here.
                Protocol = (byte) tmpWord;
            }
            else
            {
                throw new System.InvalidCastException("Invalid Event version or format");
            }

            return pos - offset;
        }

        public override int SerializeToBinary(byte[] binaryData, int offset)
        {
            int pos = offset;

            pos += Encode(CurrentVersion, binaryData, pos);
            pos += Encode((ushort)Direction, binaryData, pos);
            pos += Encode((ushort)Reason, binaryData, pos);
            pos += Encode((byte)RuleType, binaryData, pos);
            pos += Encode(VMId, binaryData, pos);
            pos += Encode(Time, binaryData, pos);
            pos += EncodeAddresses(binaryData, pos);
            pos += Encode((ushort)Protocol, binaryData, pos);

            return (pos - offset);
        }

        public override int GetSerializedSize()
        {
            // The fixed part is 1+2+2+1+16+8+2 = 32 bytes, counting 8 for the time, so it must
            // match what Encode writes for a DateTime; the addresses are measured by encoding
            // them.
            return sizeof(byte) + sizeof(ushort) + sizeof(ushort) + sizeof(byte) + Guid.Empty.ToByteArray().Length + sizeof(Int64) + this.SizeOfAddresses() + sizeof(ushort);
        }

        private int SizeOfAddresses()
        {
            return this.EncodeAddresses(null, 0);
        }

        protected int EncodeAddresses(byte[] destination, int position)
        {
            // Counts from zero relative to position and returns only the bytes it covers, so the
            // same method both writes the block and, with a null destination, measures it.
            int pos = 0;

            pos += Encode(SourceAddress, destination, position + pos);
            pos += Encode(SourcePort, destination, position + pos);
            pos += Encode(DestAddress, destination, position + pos);
            pos += Encode(DestPort, destination, position + pos);

            return pos;
        }

        #endregion
    }
}
