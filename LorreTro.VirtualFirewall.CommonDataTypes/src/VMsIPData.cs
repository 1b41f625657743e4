/*
 * Maps VM GUIDs to lists of IP addresses and moves that map to and from a binary layout: an int VM
 * count, then for each VM its GUID, an int address count and the addresses. GetSerializedSize runs
 * SerializeToBinary with a null buffer and uses the byte count it returns, and FromByteArray reads
 * the same layout back into a new dictionary.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represent IP data of the VMs (VMGUID and list of IPs)
    /// </summary>
    public class VMsIPData : EncodedObjectBase<VMsIPData>
    {
        public Dictionary<Guid, List<IPAddress>> IPData { get; set; }

        /// <summary>
        /// Gets serialized object size.
        /// </summary>
        public override int GetSerializedSize()
        {
            // Sizing runs the full encoding pass, so it follows the same null checks and branches
            // as a real write.
            return SerializeToBinary( null, 0 );
        }

        /// <summary>
        /// Serialize object to the buffer.
        /// </summary>
        /// <param name="binaryData">Buffer to serialize</param>
        /// <param name="offset">Offset where to serialize object in the buffer</param>
        /// <returns>Number of bytes written to the buffer.</returns>
        public override int SerializeToBinary( byte[] binaryData, int offset )
        {
            int objectEnd = offset;

            // A null map is written as count 0, so it reads back as an empty dictionary, not null.
            if ( IPData != null )
            {
                // Write VM data count
                objectEnd += Encode( IPData.Count, binaryData, objectEnd );

                foreach ( var pair in IPData )
                {
                    // VM GUID 
                    objectEnd += Encode( pair.Key, binaryData, objectEnd );

                    // A null address list is written as count 0, and FromByteArray turns that into
                    // an empty list.
                    if ( pair.Value != null )
                    {
                        // List of IPs
                        objectEnd += Encode( pair.Value.Count, binaryData, objectEnd );
                        foreach ( var ip in pair.Value )
                        {
                            objectEnd += Encode( ip, binaryData, objectEnd );
                        }
                    }
                    else
                        objectEnd += Encode( 0, binaryData, objectEnd );
                }
            }
            else
                objectEnd += Encode( 0, binaryData, objectEnd );

            // Returns the number of bytes written after offset, not the new end position.
            return objectEnd - offset;
        }

        public override int FromByteArray( byte[] binaryData, int offset )
        {
            int objectEnd = offset;

            if ( binaryData == null )
                throw new ArgumentNullException( "binaryData" );

            int count;
            objectEnd += EncodedObjectBase<VMsIPData>.DecodeInt32( binaryData, objectEnd, out count );

            // Replaces any existing map instead of merging into it.
            IPData = new Dictionary<Guid, List<IPAddress>>();

            // Example: one VM with two addresses reads count 1, a GUID, count 2, then two
            // addresses.
            for ( int i = 0; i < count; i++ )
            {
                int ipDataCount;
                Guid id;
                objectEnd += EncodedObjectBase<VMsIPData>.DecodeGuid( binaryData, objectEnd, out id );
                List<IPAddress> listIP = new List<IPAddress>();

                objectEnd += EncodedObjectBase<VMsIPData>.DecodeInt32( binaryData, objectEnd, out ipDataCount );
                for ( int j = 0; j < ipDataCount; j++ )
                {
                    IPAddress addr = null;
                    // Each address advances by the byte count DecodeIPAddress returns, which keeps
                    // the following GUID aligned.
                    objectEnd += EncodedObjectBase<VMsIPData>.DecodeIPAddress( binaryData, objectEnd, out addr );
                    listIP.Add( addr );
                }

                // Dictionary.Add throws on a repeated GUID, so input with duplicate VM ids fails
                // here.
                IPData.Add( id, listIP );
            }

            return objectEnd - offset;
        }

    }
}
