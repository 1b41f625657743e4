using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using Port = LorreTro.VirtualFirewall.CommonDataTypes.Port;

namespace LorreTro.CommonHelpers.CommonData
{
    /// <summary>
    /// Base class for objects that are encoded into binary form.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class EncodedObjectBase<T> : IEncodedObject where T : IEncodedObject, new()
    {
        /// <summary>
        /// Returns size of this object in binary form.
        /// </summary>
        public abstract int GetSerializedSize(); 

        /// <summary>
        /// Writes this object in binary form into binaryData array at the specified offset and returns number of bytes actually written.
        /// </summary>
        public abstract int SerializeToBinary(byte[] binaryData, int offset);

        /// <summary>
        /// Encode a single byte and write it to the output position.
        /// </summary>
        protected static int Encode(byte d, byte[] destination, int position)
        {
            // A null destination means a size-only pass. Every Encode overload still returns the
            // byte count, so callers can size a buffer with the same code that later fills it.
            if (destination != null)
            {
                destination[position] = d;
            }

            return sizeof(byte);
        }

        /// <summary>
        /// Encode a booleans as byte and write it to the output position.
        /// </summary>
        protected static int Encode(bool d, byte[] destination, int position)
        {
            if (destination != null)
            {
                destination[position] = d ? (byte)1 : (byte)0;
            }

            return sizeof(byte);
        }

        /// <summary>
        /// Encode a signed 16-bit integer and write it to the output position.
        /// </summary>
        protected static int Encode(short d, byte[] destination, int position)
        {
            // BitConverter uses the machine's byte order, and the Decode methods use it too. Data
            // round-trips only between machines with the same endianness.
            return Encode(BitConverter.GetBytes(d), destination, position);
        }

        /// <summary>
        /// Encode a unsigned 16-bit integer and write it to the output position.
        /// </summary>
        protected static int Encode(ushort d, byte[] destination, int position)
        {
            return Encode(BitConverter.GetBytes(d), destination, position);
        }

        /// <summary>
        /// Encode a signed 32-bit integer and write it to the specified position. 
        /// </summary>
        protected static int Encode(int d, byte[] destination, int position)
        {
            return Encode(BitConverter.GetBytes(d), destination, position);
        }

        /// <summary>
        /// Encode a signed 64-bit integer and write it to the specified position. 
        /// </summary>
        protected static int Encode(long d, byte[] destination, int position)
        {
            return Encode(BitConverter.GetBytes(d), destination, position);
        }

        /// <summary>
        /// Encode a unsigned 64-bit integer and write it to the specified position. 
        /// </summary>
        protected static int Encode(ulong d, byte[] destination, int position)
        {
            return Encode(BitConverter.GetBytes(d), destination, position);
        }

        /// <summary>
        /// Encode an array of bytes and write it to the specified position. 
        /// </summary>
        protected static int Encode(byte[] bytes, byte[] destination, int position)
        {
            // Callers must pass a non-null bytes array and leave room in destination. Nothing is
            // checked here beyond the array's own bounds.
            if (destination != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    destination[position + i] = bytes[i];
                }
            }

            return bytes.Length;
        }

        /// <summary>
        /// Encode GUID and write it to the specified position. 
        /// </summary>
        protected static int Encode(Guid id, byte[] destination, int position)
        {
            return Encode(id.ToByteArray(), destination, position);
        }

        /// <summary>
        /// Encode a string and write it to the specified position. Size (in bytes not chars) is encoded first (as 16-bit integer).
        /// </summary>
        protected static int Encode(string str, byte[] destination, int position)
        {
            // Layout is an Int16 byte count, then the UTF-16 bytes. For example, "abc" takes 2 + 6
            // = 8 bytes. The byte count must fit in Int16 (at most 32767 bytes), because
            // DecodeString rejects a negative length. A null string throws from Encoding.GetBytes.
            int newPosition = position;
            // Strings are stored as character array - not as human-readable string.
            byte[] stringData = Encoding.Unicode.GetBytes(str);
            // encode length of bytes array
            newPosition += Encode((short)stringData.Length, destination, newPosition);
            newPosition += Encode(stringData, destination, newPosition);
            return newPosition - position;
        }

        /// <summary>
        /// Encode an address and write it to the specified position.
        /// Fisrt byte is address family.
        /// </summary>
        protected static int Encode(IPAddress addr, byte[] destination, int position)
        {
            // DecodeIPAddress expects one family byte followed by 4 (IPv4) or 16 (IPv6) address
            // bytes.
            return Encode(CommonHelper.IpToByteArray(addr), destination, position);
        }

        /// <summary>
        /// Encode MAC address and write it to the specified position. 
        /// </summary>
        protected static int Encode(MACAddress addr, byte[] destination, int position)
        {
            // A null MAC is written as six zero bytes so the fixed 6-byte layout stays intact. It
            // decodes as an all-zero MAC, not as null.
            if (addr == null)
                return Encode(new byte[6], destination, position);

            return Encode(addr.GetAddressBytes(), destination, position);
        }

        /// <summary>
        /// Encode address endpoint and write it to the specified position. 
        /// </summary>
        protected static int Encode(IPAddressEndpoint address, byte[] destination, int position)
        {
            // Layout is one AddressType byte, then one address, two addresses, or an address plus
            // a prefix. With the 5-byte IPv4 form the decoder reads, a single endpoint takes 6
            // bytes and a range takes 11.
            byte[] bEndpoint; // temporary holder for endpoint-in-bytes

            switch (address.addrType)
            {
                case AddressType.single:
                    // The size is measured with a null destination first. The buffer gets one
                    // extra byte at index 0 for the type, so address parts start at offset 1.
                    int addressPartsNumberSingle = Encode(address.addr1, null, 0);
                    bEndpoint = new byte[addressPartsNumberSingle + 1];

                    // add address parts
                    Encode(address.addr1, bEndpoint, 1);

                    break;
                case AddressType.mask:
                case AddressType.range:
                    int addressPartsNumberMaskRange = Encode(address.addr1, null, 0);
                    addressPartsNumberMaskRange += Encode(address.addr2, null, 0);

                    bEndpoint = new byte[addressPartsNumberMaskRange + 1];
                    // add address parts
                    int addressOffsetMaskRange = Encode(address.addr1, bEndpoint, 1);
                    // The first Encode returned the length of addr1, so addr2 starts right after
                    // it, plus the type byte.
                    Encode(address.addr2, bEndpoint, addressOffsetMaskRange + 1);

                    break;
                case AddressType.ipprefix:
                    int addressPartsNumberPrefix = Encode(address.addr1, null, 0);
                    // DecodeIPAddressEndpoint reads the prefix back with DecodeByte, so Prefix
                    // must encode to exactly one byte.
                    addressPartsNumberPrefix += Encode(address.Prefix, null, 0);

                    bEndpoint = new byte[addressPartsNumberPrefix + 1];
                    // add address parts
                    int addressOffsetPrefix = Encode(address.addr1, bEndpoint, 1);
                    Encode(address.Prefix, bEndpoint, addressOffsetPrefix + 1);

                    break;
                default:
                    throw new ArgumentException(string.Format("Unexpected ip endpoind type: {0}.", address.addrType), "address");
            }

            if (destination != null) // may be NULL when only the size is calculated
            {
                // The AddressType enum value is stored as a byte, so its numeric values must stay
                // below 256 and unchanged for stored data to decode.
                bEndpoint[0] = (byte)address.addrType;
                Array.Copy(bEndpoint, 0, destination, position, bEndpoint.Length);
            }
            return bEndpoint.Length;
        }

        /// <summary>
        /// Encode MAC address endpoint and write it to the specified position. 
        /// </summary>
        protected static int Encode(MACAddressEndpoint address, byte[] destination, int position)
        {
            byte[] bEndpoint; // temporary holder for endpoint-in-bytes

            switch (address.addrType)
            {
                case AddressType.mac:
                    int addressPartsNumberSingle = Encode(address.mac1, null, 0);
                    bEndpoint = new byte[addressPartsNumberSingle + 1];

                    // add address parts
                    Encode(address.mac1, bEndpoint, 1);

                    break;
                case AddressType.macRange:
                    int addressPartsNumberMaskRange = Encode(address.mac1, null, 0);
                    addressPartsNumberMaskRange += Encode(address.mac2, null, 0);

                    bEndpoint = new byte[addressPartsNumberMaskRange + 1];
                    // add address parts
                    int addressOffsetMaskRange = Encode(address.mac1, bEndpoint, 1);
                    Encode(address.mac2, bEndpoint, addressOffsetMaskRange + 1);

                    break;
                default:
                    throw new ArgumentException(string.Format("Unexpected MAC endpoind type: {0}.", address.addrType), "address");
            }

            if (destination != null) // may be NULL when only the size is calculated
            {
                bEndpoint[0] = (byte)address.addrType;
                Array.Copy(bEndpoint, 0, destination, position, bEndpoint.Length);
            }

            return bEndpoint.Length;
        }

        /// <summary>
        /// Calculates lenght of port list in only if binark form.
        /// 2 bytes for number of ports and 4 bytes for each range.
        /// </summary>
        protected static int SizeOfPortCollection(List<Port> ports)
        {
            // Example: 3 ranges take 2 + 3 * 4 = 14 bytes. This must match what Encode(List<Port>)
            // writes.
            const int SIZE_OF_PORT = sizeof(Int16) + sizeof(Int16);

            if (ports == null)
                return sizeof(UInt16);

            return sizeof(UInt16) + ports.Count * SIZE_OF_PORT;
        }

        /// <summary>
        /// Seriasizes port list.
        /// First 2 bytes is number of ranges, each range 4 bytes.
        /// If collection is null then only 2 0-bytes is encoded.
        /// </summary>
        protected static int Encode(List<Port> ports, byte[] destination, int position)
        {
            int newPosition = 0;

            if (ports == null)
            {
                // A null list is written like an empty one, and DecodePorts returns an empty list
                // for it, not null.
                newPosition = Encode((UInt16)0x0000/*0 ports*/, destination, position);
            }
            else
            {
                // encode number of ports
                newPosition = Encode((UInt16)ports.Count, destination, position);

                foreach (Port range in ports)
                {
                    // DecodePorts reads each bound as UInt16, so minPort and maxPort must each
                    // encode to 2 bytes.
                    newPosition += Encode(range.minPort, destination, position + newPosition);
                    newPosition += Encode(range.maxPort, destination, position + newPosition);
                }
            }

            return newPosition;
        }

        protected static int Encode(DateTime time, byte[] destination, int position)
        {
            int newPosition = 0;
            // Only Ticks are stored. DateTimeKind is not kept, and DecodeDateTime returns a value
            // of kind Unspecified.
            newPosition += Encode(time.Ticks, destination, position);

            return newPosition;
        }

        /// <summary>
        /// The Decode methods do no bounds checks of their own. Reading past the end throws from
        /// the array or from BitConverter.
        /// </summary>
        static protected int DecodeByte(byte[] binData, int offset, out byte outData)
        {
            outData = binData[offset];
            return 1;
        }

        static protected int DecodeBoolean(byte[] binData, int offset, out bool outData)
        {
            byte bData = binData[offset];
            // Any non-zero byte decodes as true.
            outData = (bData == 0) ? false : true;
            return 1;
        }

        static protected int DecodeInt16(byte[] binData, int offset, out Int16 outData)
        {

            outData = BitConverter.ToInt16(binData, offset);
            return 2;
        }

        static protected int DecodeUInt16(byte[] binData, int offset, out UInt16 outData)
        {

            outData = BitConverter.ToUInt16(binData, offset);
            return 2;
        }

        static protected int DecodeGuid(byte[] binData, int offset, out Guid outData)
        {
            // A Guid's byte form is always 16 bytes. The new Guid is created only to get that
            // length.
            int lenght = Guid.NewGuid().ToByteArray().Length;
            byte[] bGuid = new byte[lenght];
            Array.Copy(binData, offset, bGuid, 0, lenght);

            outData = new Guid(bGuid);
            return bGuid.Length;
        }

        /// <summary>
        /// Returns date-time serialized
        /// </summary>
        static protected int DecodeDateTime(byte[] binData, int offset, out DateTime outData)
        {
            long dateTinme = BitConverter.ToInt64(binData, offset);
            outData = new DateTime(dateTinme);
            return sizeof(long);
        }

        static protected int DecodeInt32(byte[] binData, int offset, out Int32 outData)
        {

            outData = BitConverter.ToInt32(binData, offset);
            return 4;
        }

        static protected int DecodeUInt64(byte[] binData, int offset, out UInt64 outData)
        {

            outData = BitConverter.ToUInt64(binData, offset);
            return 8;
        }

        static protected int DecodeString(byte[] binData, int offset, out string outData)
        {
            int newOffset = offset;
            // decode string length
            Int16 strLength = 0; 
            newOffset += DecodeInt16(binData, newOffset, out strLength);

            // The length is checked against the bytes left, so a corrupt negative or oversized
            // value throws ArgumentException instead of reading out of range.
            if (strLength < 0 || strLength > binData.Length - newOffset)
            {
                throw new ArgumentException(string.Format("Unexpected string length in binary data: {0}.", strLength), "binData");
            }

            outData = Encoding.Unicode.GetString(binData, newOffset, (int)strLength);
            newOffset += strLength;
            return newOffset - offset;
        }

        static protected int DecodeIPAddress(byte[] binData, int offset, out IPAddress outData)
        {
            // Only InterNetwork and InterNetworkV6 are accepted. The return value counts the
            // family byte, so it is 5 or 17.
            AddressFamily addrFamily = (AddressFamily) binData[offset];
            byte[] addrBytes; // address bytes
            switch (addrFamily)
            {
                case AddressFamily.InterNetwork:
                    addrBytes = new byte[4];
                    break;
                case AddressFamily.InterNetworkV6:
                    addrBytes = new byte[16];
                    break;
                default:
                    throw new ArgumentException(string.Format("Unexpected address family in binary data: {0}.", addrFamily), "binData");
            }

            // copy only IP part without family we know this family already
            Array.Copy(binData, offset + 1, addrBytes, 0, addrBytes.Length);

            outData = new IPAddress(addrBytes);
            return addrBytes.Length + 1; // include address family 
        }

        static protected int DecodeMACAddress(byte[] binData, int offset, out MACAddress outData)
        {
            // A MAC is always exactly 6 bytes, with no length prefix.
            byte[] addrBytes = new byte[] {binData[offset], binData[offset +1 ], binData[offset +2 ], binData[offset +3 ], binData[offset + 4 ], binData[offset + 5 ]};

            outData = new MACAddress(addrBytes);
            return addrBytes.Length;
        }

        /// <summary>
        /// Returns IPAddressEndpoint for the rule of type AddressType
        /// </summary>
        static protected int DecodeIPAddressEndpoint(byte[] binRule, int offset, out IPAddressEndpoint outData, AddressType addressType)
        {
            // Offset must point just past the type byte. The caller reads that byte and passes it
            // as addressType, whereas Encode writes it itself.
            int newOffset = 0;

            //only address
            IPAddressEndpoint endpoint = new IPAddressEndpoint();
            endpoint.addrType = addressType;

            IPAddress ipAddr;

            switch (addressType)
            {
                case AddressType.single:
                    newOffset += DecodeIPAddress(binRule, offset + newOffset, out ipAddr);
                    endpoint.addr1 = ipAddr;
                    break;
                case AddressType.ipprefix:
                    newOffset += DecodeIPAddress(binRule, offset + newOffset, out ipAddr);
                    endpoint.addr1 = ipAddr;

                    //we don't need address type as we know this value already
                    byte addrPrefix = 0;
                    newOffset += DecodeByte(binRule, offset + newOffset, out addrPrefix);
                    endpoint.Prefix = addrPrefix;
                    break;
                // address and mask
                case AddressType.mask:
                case AddressType.range:
                    newOffset += DecodeIPAddress(binRule, offset + newOffset, out ipAddr);
                    endpoint.addr1 = ipAddr;

                    //we don't need address type as we know this value already
                    newOffset += DecodeIPAddress(binRule, offset + newOffset, out ipAddr);
                    endpoint.addr2 = ipAddr;
                    break;
                default:
                    throw new ArgumentException(string.Format("Unexpected address type: {0}.", addressType.ToString()));
            }

            outData = endpoint;

            return newOffset;
        }

        /// <summary>
        /// Returns MACAddressEndpoint for the rule of type AddressType
        /// </summary>
        static protected int DecodeMACAddressEndpoint(byte[] binRule, int offset, out MACAddressEndpoint outData, AddressType addressType)
        {
            int newOffset = 0;

            //only address
            MACAddressEndpoint endpoint = new MACAddressEndpoint();
            endpoint.addrType = addressType;

            MACAddress outAddress;

            switch (addressType)
            {
                case AddressType.mac:
                    newOffset += DecodeMACAddress(binRule, offset, out outAddress);
                    endpoint.mac1 = outAddress;
                    break;
                // address and mask
                case AddressType.macRange:
                    newOffset += DecodeMACAddress(binRule, offset + newOffset, out outAddress);
                    endpoint.mac1 = outAddress;

                    newOffset += DecodeMACAddress(binRule, offset + newOffset, out outAddress);
                    endpoint.mac2 = outAddress;
                    break;
                default:
                    throw new ArgumentException(string.Format("Unexpected address type: {0}.", addressType.ToString()));
            }

            outData = endpoint;
            return newOffset;
        }

        /// <summary>
        /// Deserilizes port list at the specified offset.
        /// Binary form: 2 bytes for number of port ranges and 4 bytes for each range.
        /// </summary>
        static protected int DecodePorts(byte[] binData, int offset, out List<Port> outData)
        {
            int newOffset = 0;
            List<Port> ports = new List<Port>();

            UInt16 portsNumber = 0;
            newOffset += DecodeUInt16(binData, offset, out portsNumber);

            // The product is computed in long so that a large count such as 65535 * 4 is compared
            // against the remaining bytes before anything is read.
            if ((long)portsNumber * (sizeof(UInt16) + sizeof(UInt16)) > (long)binData.Length - (offset + newOffset))
            {
                throw new ArgumentException(string.Format("Unexpected number of port ranges in binary data: {0}.", portsNumber), "binData");
            }

            for (int i = 0; i < portsNumber; i++)
            {
                Port port = new Port();

                UInt16 addrPrefix = 0;
                newOffset += DecodeUInt16(binData, offset + newOffset, out addrPrefix);
                port.minPort = addrPrefix;

                newOffset += DecodeUInt16(binData, offset + newOffset, out addrPrefix);
                port.maxPort = addrPrefix;

                ports.Add(port);
            }

            outData = ports;
            return newOffset;
        }

        /// <summary>
        /// Serializes current instance into a string.
        /// </summary>
        public string SerializeToString()
        {
            // This is a two-pass write. GetSerializedSize must equal exactly what
            // SerializeToBinary writes; otherwise the Base64 text carries trailing zero bytes or
            // the write runs out of room.
            int serializedSize = GetSerializedSize();
            byte[] buffer = new byte[serializedSize];
            SerializeToBinary(buffer, 0);
            return Convert.ToBase64String(buffer);
        }

        /// <summary>
        /// Deserializes an object from string.
        /// </summary>
        public static T Deserialize(string serializedObject)
        {
            byte[] buffer = Convert.FromBase64String(serializedObject);
            T deserializedObject;
            EncodedObjectBase<T>.Deserialize(buffer, 0, out deserializedObject);
            return deserializedObject;
        }

        /// <summary>
        /// Deserializes an object from binary and returns  number of bytes read from the binary data
        /// </summary>
        public static int Deserialize(byte[] binaryData, int offset, out T outData)
        {
            T outObject;
            // The new() constraint supplies an empty instance, and FromByteArray then fills it
            // from the data.
            outObject = typeof(T).IsValueType ? default(T) : new T();
            outData = outObject;
            int bytesRead = outData.FromByteArray(binaryData, offset); ;
            return bytesRead;
        }

        /// <summary>
        /// Deserializes an object from byte array and returns number of bytes read.
        /// </summary>
        public virtual int FromByteArray(byte[] binaryData, int offset)
        {
            // Any type that gets deserialized must override this method; the base version always
            // throws.
            throw new NotSupportedException();
        }

        protected int SizeOfEncodedString(string str)
        {
            // This is a size-only pass, and the result includes the 2-byte length prefix.
            return EncodedObjectBase<T>.Encode(str, null, 0);
        }
    }
}
