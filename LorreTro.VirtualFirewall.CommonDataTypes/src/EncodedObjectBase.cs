using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;


namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represents an object that can be encoded into byte array
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class EncodedObjectBase<T> : IEncodedObject
        where T: IEncodedObject, new()
    {
        /// <summary>
        /// Returns serialized size in bytes
        /// </summary>
        public abstract int GetSerializedSize();
        /// <summary>
        /// Get binary defenition
        /// </summary>
        public abstract int SerializeToBinary(byte[] binaryData, int offset);
        /// <summary>
        /// Get object defenition from byte array
        /// </summary>
        public abstract int FromByteArray(byte[] binaryData, int offset);

        //####################################################################################################
        #region Tools for encoding objects
        /// <summary>
        /// Encodes byte to the end of tbe byte array
        /// </summary>
        /// <param name="d">data</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded data at</param>
        /// <returns>number of bytes added to the destination array</returns>
        protected static int Encode(byte d, byte[] destination, int position)
        {
            // A null destination turns every Encode overload into a size query: nothing is
            // written, but the byte count is still returned, so callers can size a buffer with the
            // same code that fills it.
            if (destination != null)
                destination[position] = d;
            return sizeof(byte);
        }

        //storage bool as byte
        protected static int Encode(bool d, byte[] destination, int position)
        {
            if (destination != null)
                destination[position] = (Byte)(d ? 1 : 0);
            return sizeof(byte);
        }

        /// <summary>
        /// Encodes 2 bytes integer to the end of tbe byte array
        /// </summary>
        /// <param name="d">data</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded data at</param>
        /// <returns>number of bytes added to the destination array</returns>
        protected static int Encode(short d, byte[] destination, int position)
        {
            // BitConverter uses the machine's byte order, so the encoded form is only portable
            // between hosts with the same endianness; the Decode methods read it back the same
            // way.
            return EncodedObjectBase<T>.Encode(BitConverter.GetBytes(d), destination, position);
        }
        protected static int Encode(ushort d, byte[] destination, int position)
        {
            return EncodedObjectBase<T>.Encode(BitConverter.GetBytes(d), destination, position);
        }

        /// <summary>
        /// Encodes 4 bytes integer to the end of tbe byte array
        /// </summary>
        /// <param name="d">data</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded data at</param>
        /// <returns>number of bytes added to the destination array</returns>
        protected static int Encode(int d, byte[] destination, int position)
        {
            return EncodedObjectBase<T>.Encode(BitConverter.GetBytes(d), destination, position);
        }

        /// <summary>
        /// Encodes 8 bytes long to the end of tbe byte array
        /// </summary>
        /// <param name="d">data</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded data at</param>
        /// <returns>number of bytes added to the destination array</returns>
        protected static int Encode(long d, byte[] destination, int position)
        {
            return EncodedObjectBase<T>.Encode(BitConverter.GetBytes(d), destination, position);
        }

        protected static int Encode(ulong d, byte[] destination, int position)
        {
            return EncodedObjectBase<T>.Encode(BitConverter.GetBytes(d), destination, position);
        }

        /// <summary>
        /// Encodes array of bytes to the end of tbe byte array including exact bytes data
        /// </summary>
        /// <param name="bytes">bytes to encode</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded data at</param>
        /// <returns>number of bytes added to the destination array</returns>
        protected static int Encode(byte[] bytes, byte[] destination, int position)
        {
            if (destination != null)
            {
                // The caller must have sized destination so that position + bytes.Length fits;
                // there is no bounds check beyond the array's own.
                for (int i = 0; i < bytes.Length; i++)
                    destination[position + i] = bytes[i];
            }
            return bytes.Length;
        }

        /// <summary>
        /// Encodes Guid id to the end of tbe byte array
        /// </summary>
        /// <param name="id">id to encode</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded data at</param>
        /// <returns>number of bytes added to the destination array</returns>
        protected static int Encode(Guid id, byte[] destination, int position)
        {
            return EncodedObjectBase<T>.Encode(id.ToByteArray(), destination, position);
        }

        /// <summary>
        /// Encodes string to the end of tbe byte array' including length of the string as
        /// Int16 at the beginning
        /// </summary>
        /// <param name="str">string to encode</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded data at</param>
        /// <returns>number of bytes added to the destination array</returns>
        protected static int Encode(string str, byte[] destination, int position)
        {
            int currentPosition = position;
            // The length prefix counts UTF-16 bytes, not characters: "ab" gives a prefix of 4
            // followed by 4 bytes, 6 bytes in all. Strings over 32767 bytes wrap when cast to
            // short.
            byte[] chars = Encoding.Unicode.GetBytes(str);
            currentPosition += EncodedObjectBase<T>.Encode((short)chars.Length, destination, currentPosition);
            currentPosition += EncodedObjectBase<T>.Encode(chars, destination, currentPosition);
            return currentPosition - position;
        }

        //####################################################################################################

        /// <summary>
        /// Converts IP address to byte array including address type (IPv4/IPv6)
        /// </summary>
        /// <param name="ip">ip address to convert</param>
        /// <returns>address type followed by address bytes</returns>
        protected static byte[] IpToByteArray(IPAddress ip)
        {
            byte[] result;
            if (ip != null)
            {
                // Only IPv4 and IPv6 are accepted because DecodeIPAddress maps the family byte
                // back to a 4 or 16 byte length.
                if (ip.AddressFamily != AddressFamily.InterNetwork && ip.AddressFamily != AddressFamily.InterNetworkV6)
                    throw new ArgumentException(string.Format("Unexpected address family {0}.", ip.AddressFamily.ToString()), "ip");
                byte[] bytes = ip.GetAddressBytes();
                result = new byte[bytes.Length + 1];
                // The family value goes into one byte, so IPv4 encodes as 5 bytes and IPv6 as 17.
                result[0] = (byte)ip.AddressFamily;
                Array.Copy(bytes, 0, result, 1, bytes.Length);
            }
            else
                throw new ArgumentNullException("ip");
            return result;
        }
        protected static int Encode(IPAddress addr, byte[] destination, int position)
        {
            return EncodedObjectBase<T>.Encode(IpToByteArray(addr), destination, position);
        }

        /// <summary>
        /// Encodes MAC address to the end of tbe byte array
        /// </summary>
        /// <param name="addr">MAC address to encode</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded data at</param>
        /// <returns>number of bytes added to the destination array</returns>
        protected static int Encode(MACAddress addr, byte[] destination, int position)
        {
            // A null MAC still takes six zero bytes so the layout stays fixed-width for the
            // decoder.
            if (addr == null)
                return EncodedObjectBase<T>.Encode(new byte[] { 0, 0, 0, 0, 0, 0 }, destination, position);
            else
                return EncodedObjectBase<T>.Encode(addr.GetAddressBytes(), destination, position);
        }

        /// <summary>
        /// Encodes IPAddressEndpoint to the end of tbe byte array including address type 
        /// (single, mask, range, prefix)
        /// </summary>
        /// <param name="address">ip address to encode</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded data at</param>
        /// <returns>number of bytes added to the destination array</returns>
        protected static int Encode(IPAddressEndpoint address, byte[] destination, int position)
        {
            byte[] result;
            // The layout is one type byte followed by the addresses; sizes are measured first with
            // a null destination, then the same overloads fill a temporary buffer starting at 1 to
            // leave room for the type byte.
            switch (address.addrType)
            {
                case AddressType.single:
                    int size1 = Encode(address.addr1, null, 0);
                    result = new byte[size1 + 1]; ;
                    Encode(address.addr1, result, 1);
                    break;
                case AddressType.mask:
                case AddressType.range:
                    int size2 = Encode(address.addr1, null, 0) + Encode(address.addr2, null, 0);
                    result = new byte[size2 + 1];
                    int position2 = Encode(address.addr1, result, 1);
                    // Encode returns a length, not a position, so position2 + 1 adds back the
                    // leading type byte.
                    Encode(address.addr2, result, position2 + 1);
                    break;
                case AddressType.ipprefix:
                    int size3 = Encode(address.addr1, null, 0) + Encode(address.Prefix, null, 0);
                    result = new byte[size3 + 1];
                    int position3 = Encode(address.addr1, result, 1);
                    // The prefix is encoded as a single byte after the address, matching
                    // DecodeByte on the decode side.
                    Encode(address.Prefix, result, position3 + 1);
                    break;
                default:
                    throw new ArgumentException(string.Format("Unexpected ip endpoind type: {0}.", address.addrType), "address");
            }
            if (destination != null)
            {
                // The type byte is only set when copying out, because on a size query result is
                // discarded.
                result[0] = (byte)address.addrType;
                Array.Copy(result, 0, destination, position, result.Length);
            }
            return result.Length;
        }

        /// <summary>
        /// Encodes MACAddressEndpoint to the end of tbe byte array including address type 
        /// (mac, macRange)
        /// </summary>
        /// <param name="address">MAC address to encode</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded data at</param>
        /// <returns>number of bytes added to the destination array</returns>
        protected static int Encode(MACAddressEndpoint address, byte[] destination, int position)
        {
            byte[] result;
            switch (address.addrType)
            {
                case AddressType.mac:
                    int size1 = Encode(address.mac1, null, 0);
                    result = new byte[size1 + 1]; ;
                    Encode(address.mac1, result, 1);
                    break;
                case AddressType.macRange:
                    int size2 = Encode(address.mac1, null, 0) + Encode(address.mac2, null, 0);
                    result = new byte[size2 + 1];
                    int position2 = Encode(address.mac1, result, 1);
                    Encode(address.mac2, result, position2 + 1);
                    break;
                default:
                    throw new ArgumentException(string.Format("Unexpected MAC endpoind type: {0}.", address.addrType), "address");
            }
            if (destination != null)
            {
                result[0] = (byte)address.addrType;
                Array.Copy(result, 0, destination, position, result.Length);
            }
            return result.Length;
        }

        /// <summary>
        /// Returns size of port collection in binary form
        /// </summary>
        protected static int SizeOfPortCollection(List<Port> ports)
        {
            // Two bytes for the ushort count plus four per port (two ushorts each), matching
            // Encode(List<Port>): three ports take 14 bytes.
            if (ports == null)
                return 2;
            else
                return 2 + ports.Count * 4;
        }

        /// <summary>
        /// Encodes list of Ports into the byte array
        /// </summary>
        /// <param name="ports">ports to encode</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded data at</param>
        /// <returns>length of encoded data</returns>
        protected static int Encode(List<Port> ports, byte[] destination, int position)
        {
            int size = 0;
            // A null list encodes the same as an empty one, a zero count, so it decodes back as an
            // empty list rather than null.
            if (ports == null)
                size = EncodedObjectBase<T>.Encode((ushort)0, destination, position);
            else
            {
                // The count is cast to ushort, so at most 65535 ports can be represented.
                size = EncodedObjectBase<T>.Encode((ushort)ports.Count, destination, position);
                foreach (Port port in ports)
                {
                    size += EncodedObjectBase<T>.Encode(port.minPort, destination, position + size);
                    size += EncodedObjectBase<T>.Encode(port.maxPort, destination, position + size);
                }
            }
            return size;
        }

        /// <summary>
        /// Encodes DateTime into the byte array as 64 bit Ticks value
        /// </summary>
        /// <param name="time">time to encode</param>
        /// <param name="destination">byte array to put encoded data to</param>
        /// <param name="position">position to put encoded time to</param>
        /// <returns>length of encoded data</returns>
        protected static int Encode(DateTime time, byte[] destination, int position)
        {
            int size = 0;
            // Only Ticks are stored, so DateTimeKind is not kept and decodes as Unspecified.
            size += EncodedObjectBase<T>.Encode(time.Ticks, destination, position);
            return size;
        }
        //####################################################################################################

        /// <summary>
        /// Decodes byte value from the byte array
        /// </summary>
        protected static int DecodeByte(byte[] binData, int offset, out byte outData)
        {
            outData = binData[offset];
            return 1;
        }

        //decode bool from byte
        protected static int DecodeBoolean(byte[] binData, int offset, out bool outData)
        {
            byte inData = binData[offset];
            outData = (inData == 0) ? false : true;
            return 1;
        }

        /// <summary>
        /// Decodes Int16 value from the byte array
        /// </summary>
        protected static int DecodeInt16(byte[] binData, int offset, out short outData)
        {
            outData = BitConverter.ToInt16(binData, offset);
            return 2;
        }
        /// <summary>
        /// Decodes UInt16 value from the byte array
        /// </summary>
        protected static int DecodeUInt16(byte[] binData, int offset, out ushort outData)
        {
            outData = BitConverter.ToUInt16(binData, offset);
            return 2;
        }

        /// <summary>
        /// Decodes Guid from the byte array
        /// </summary>
        protected static int DecodeGuid(byte[] binData, int offset, out Guid outData)
        {
            // Always 16 bytes; the size is taken from a new Guid's byte array.
            int guidSize = Guid.NewGuid().ToByteArray().Length;
            byte[] guidBytes = new byte[guidSize];
            Array.Copy(binData, offset, guidBytes, 0, guidSize);
            outData = new Guid(guidBytes);
            return guidBytes.Length;
        }

        //Decodes DateTime
        protected static int DecodeDateTime(byte[] binData, int offset, out DateTime outData)
        {
            long dateTicks = BitConverter.ToInt64(binData, offset);
            outData = new DateTime(dateTicks);
            return 8;
        }

        /// <summary>
        /// Decodes Int32 value from the byte array
        /// </summary>
        protected static int DecodeInt32(byte[] binData, int offset, out int outData)
        {
            outData = BitConverter.ToInt32(binData, offset);
            return 4;
        }
        protected static int DecodeUInt64(byte[] binData, int offset, out ulong outData)
        {
            outData = BitConverter.ToUInt64(binData, offset);
            return 8;
        }
        /// <summary>
        /// Decodes string from the byte array
        /// </summary>
        protected static int DecodeString(byte[] binData, int offset, out string outData)
        {
            int position = offset;
            short len = 0;
            position += EncodedObjectBase<T>.DecodeInt16(binData, position, out len);
            // len is a byte count, matching the prefix written by Encode(string).
            outData = Encoding.Unicode.GetString(binData, position, len);
            position += len;
            return position - offset;
        }

        //####################################################################################################

        /// <summary>
        /// Decodes IPAddress
        /// </summary>
        protected static int DecodeIPAddress(byte[] binData, int offset, out IPAddress outData)
        {
            // The first byte is the address family written by IpToByteArray; any other value is
            // rejected.
            AddressFamily addrFamily = (AddressFamily)binData[offset];
            byte[] addrBytes;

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
            Array.Copy(binData, offset + 1, addrBytes, 0, addrBytes.Length);
            outData = new IPAddress(addrBytes);
            return (addrBytes.Length + 1);
        }

        /// <summary>
        /// Decodes MACAddress
        /// </summary>
        protected static int DecodeMACAddress(byte[] binData, int offset, out MACAddress outData)
        {
            byte[] addrBytes = new byte[6] { binData[offset], binData[offset + 1], binData[offset + 2],
                binData[offset + 3], binData[offset + 4], binData[offset + 5] };
            outData = new MACAddress(addrBytes);
            return addrBytes.Length;
        }

        /// <summary>
        /// Decodes IPAddress endpoint.
        /// </summary>
        protected static int DecodeIPAddressEndpoint(byte[] binRule, int offset, out IPAddressEndpoint outData,
            AddressType addressType)
        {
            int dataLength = 0;
            IPAddressEndpoint address = new IPAddressEndpoint();
            address.addrType = addressType;
            IPAddress ipAddress;
            switch (addressType)
            {
                case AddressType.single:
                    dataLength += EncodedObjectBase<T>.DecodeIPAddress(binRule, offset + dataLength, out ipAddress);
                    address.addr1 = ipAddress;
                    break;
                case AddressType.ipprefix:
                    dataLength += EncodedObjectBase<T>.DecodeIPAddress(binRule, offset + dataLength, out ipAddress);
                    address.addr1 = ipAddress;
                    byte prefix = 0;
                    dataLength += EncodedObjectBase<T>.DecodeByte(binRule, offset + dataLength, out prefix);
                    address.Prefix = prefix;
                    break;
                case AddressType.mask:
                case AddressType.range:
                    dataLength += EncodedObjectBase<T>.DecodeIPAddress(binRule, offset + dataLength, out ipAddress);
                    address.addr1 = ipAddress;
                    dataLength += EncodedObjectBase<T>.DecodeIPAddress(binRule, offset + dataLength, out ipAddress);
                    address.addr2 = ipAddress;
                    break;
                default:
                    throw new ArgumentException(string.Format("Unexpected address type: {0}.", addressType.ToString()));
            }
            outData = address;
            return dataLength;
        }

        /// <summary>
        /// Decodes MACAddress endpoint.
        /// </summary>
        protected static int DecodeMACAddressEndpoint(byte[] binRule, int offset, out MACAddressEndpoint outData,
            AddressType addressType)
        {
            int dataLength = 0;
            MACAddressEndpoint address = new MACAddressEndpoint();
            address.addrType = addressType;
            MACAddress macAddress;
            switch (addressType)
            {
                case AddressType.mac:
                    // For a single MAC dataLength is still zero, so offset alone is the same
                    // position.
                    dataLength += EncodedObjectBase<T>.DecodeMACAddress(binRule, offset, out macAddress);
                    address.mac1 = macAddress;
                    break;
                case AddressType.macRange:
                    dataLength += EncodedObjectBase<T>.DecodeMACAddress(binRule, offset + dataLength, out macAddress);
                    address.mac1 = macAddress;
                    dataLength += EncodedObjectBase<T>.DecodeMACAddress(binRule, offset + dataLength, out macAddress);
                    address.mac2 = macAddress;
                    break;
                default:
                    throw new ArgumentException(string.Format("Unexpected address type: {0}.", addressType.ToString()));
            }
            outData = address;
            return dataLength;
        }

        /// <summary>
        /// Decodes array of Ports from the byte array
        /// </summary>
        protected static int DecodePorts(byte[] binData, int offset, out List<Port> outData)
        {
            int size = 0;
            List<Port> ports = new List<Port>();
            ushort numPorts = 0;
            size += EncodedObjectBase<T>.DecodeUInt16(binData, offset, out numPorts);
            // Each entry is a min and max port; a single port is stored with both equal if the
            // encoder did so.
            for (int i = 0; i < numPorts; i++)
            {
                Port port = new Port();
                ushort portNumber = 0;
                size += EncodedObjectBase<T>.DecodeUInt16(binData, offset + size, out portNumber);
                port.minPort = portNumber;
                size += EncodedObjectBase<T>.DecodeUInt16(binData, offset + size, out portNumber);
                port.maxPort = portNumber;
                ports.Add(port);
            }
            outData = ports;
            return size;
        }
        //####################################################################################################

        /// <summary>
        /// Returns object serialized to string
        /// </summary>
        public string SerializeToString()
        {
            // GetSerializedSize must agree exactly with what SerializeToBinary writes, or the
            // buffer overflows or carries trailing zeros.
            int size = GetSerializedSize();
            byte[] binData = new byte[size];
            SerializeToBinary(binData, 0);
            return Convert.ToBase64String(binData);
        }

        /// <summary>
        /// Returns object serialized to byte array
        /// </summary>
        public byte[] SerializeToBinary()
        {
            byte[] binData = new byte[GetSerializedSize()];
            SerializeToBinary(binData, 0);
            return binData;
        }

        /// <summary>
        /// Deserializes object from the string
        /// </summary>
        /// <param name="serializedObject">string</param>
        public static T Deserialize(string serializedObject)
        {
            // Throws FormatException if the string is not valid Base64.
            byte[] binData = Convert.FromBase64String(serializedObject);
            T tmp;
            EncodedObjectBase<T>.Deserialize(binData, 0, out tmp);
            return tmp;
        }

        /// <summary>
        /// Deserializes the object from the byte array starting at offset
        /// </summary>
        public static int Deserialize(byte[] binaryData, int offset, out T outData)
        {
            int length;
            
            // default(T) is non-null only for value types; for the usual class T a new instance is
            // built and filled by FromByteArray.
            outData = default(T) != null ? default(T) : new T();

            // Returns the number of bytes consumed so callers can decode consecutive objects from
            // one buffer.
            length = outData.FromByteArray(binaryData, offset);
            return length;
        }

        /// <summary>
        /// Deserializes the object from the byte array starting at offset
        /// </summary>
        public static T Deserialize(byte[] binaryData, int offset)
        {
            T outData = default(T) != null ? default(T) : new T();
            outData.FromByteArray(binaryData, offset);
            return outData;
        }

        /// <summary>
        /// Returns size of encoded into bytes string
        /// </summary>
        protected int SizeOfEncodedString(string str)
        {
            return EncodedObjectBase<T>.Encode(str, null, 0);
        }


        #endregion
    }
}
