/*
 * Decodes 112-byte records from a raw byte buffer. ParseBytesBuffer steps through the buffer one
 * record at a time and passes each offset to FromArray, which reads each field at a fixed offset
 * with BitConverter, so multi-byte numbers follow the machine's byte order. The offset constants
 * must match the buffer's layout exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class ConnectionTableEntry
    {
        /// <summary>
        /// Offsets are counted from the start of each record, and the 16 bytes before bytesIn hold
        /// the GUID.
        /// </summary>
        private const int sizeof_VFW_CONNECTIONS_TABLE = 112;
        private const int offsetof_vmId = 0;
        private const int offsetof_bytesIn = 16;
        private const int offsetof_bytesOut = 24;
        private const int offsetof_pktsIn = 32;
        private const int offsetof_pktsOut = 40;
        /// <summary>
        /// Duration and expires take four bytes each, unlike the eight-byte counters before them.
        /// </summary>
        private const int offsetof_duration = 48;
        private const int offsetof_expires = 52;
        /// <summary>
        /// Each IP address has a type byte and, four bytes after it, a slot wide enough for 16
        /// address bytes.
        /// </summary>
        private const int offsetof_remoteIPtype = 56;
        private const int offsetof_remoteIP = 60;
        private const int offsetof_localIPtype = 80;
        private const int offsetof_localIP = 84;
        private const int offsetof_localPort = 104;
        private const int offsetof_remotePort = 106;
        private const int offsetof_phase = 108;
        private const int offsetof_proto = 109;
        private const int offsetof_direction = 110;
        private const int offsetof_type = 111;

        public Guid VMId;
        public UInt64 BytesIn;
        public UInt64 BytesOut;
        public UInt64 PacketsIn;
        public UInt64 PacketsOut;
        public UInt64 Duration;
        public UInt64 Expires;

        public ConnectionPhase Phase;
        public Protocol Protocol;
        public TrafficDirection Direction;
        public byte Type;

        public IPAddress RemoteIP;
        public IPAddress LocalIP;

        public UInt16 LocalPort;
        public UInt16 RemotePort;


        public static ConnectionTableEntry FromArray(byte[] data, int startOffset)
        {
            // A buffer whose length is not a multiple of 112, or a misaligned offset, yields null;
            // for example, a 230-byte buffer rejects every offset.
            if (data.Length % sizeof_VFW_CONNECTIONS_TABLE != 0 || startOffset % sizeof_VFW_CONNECTIONS_TABLE != 0 || startOffset > data.Length)
                return null;
            ConnectionTableEntry entry = new ConnectionTableEntry();
            // Takes 16 bytes, the distance from vmId to bytesIn, which is the length the Guid
            // constructor needs.
            entry.VMId = new Guid(data.Skip(startOffset).Take(offsetof_bytesIn).ToArray());
            entry.BytesIn = BitConverter.ToUInt64(data, startOffset + offsetof_bytesIn);
            entry.BytesOut = BitConverter.ToUInt64(data, startOffset + offsetof_bytesOut);
            entry.PacketsIn = BitConverter.ToUInt64(data, startOffset + offsetof_pktsIn);
            entry.PacketsOut = BitConverter.ToUInt64(data, startOffset + offsetof_pktsOut);
            // Four-byte values are widened into the 64-bit fields.
            entry.Duration = BitConverter.ToUInt32(data, startOffset + offsetof_duration);
            entry.Expires = BitConverter.ToUInt32(data, startOffset + offsetof_expires);
            // Type byte 0 selects a 4-byte IPv4 address, and any other value takes 16 bytes as
            // IPv6.
            entry.RemoteIP = new IPAddress(data.Skip(startOffset + offsetof_remoteIP).Take(data[startOffset + offsetof_remoteIPtype] == 0 ? 4 : 16).ToArray());
            entry.LocalIP = new IPAddress(data.Skip(startOffset + offsetof_localIP).Take(data[startOffset + offsetof_localIPtype] == 0 ? 4 : 16).ToArray());
            entry.LocalPort = BitConverter.ToUInt16(data, startOffset + offsetof_localPort);
            entry.RemotePort = BitConverter.ToUInt16(data, startOffset + offsetof_remotePort);
            // Single bytes are cast straight to the enums, so values the enums do not name pass
            // through unchanged.
            entry.Phase = (ConnectionPhase)data[startOffset + offsetof_phase];
            entry.Protocol = (Protocol)data[startOffset + offsetof_proto];
            entry.Direction = (TrafficDirection)data[startOffset + offsetof_direction];
            entry.Type = data[startOffset + offsetof_type];
            return entry;
        }

        public static List<ConnectionTableEntry> ParseBytesBuffer(byte[] byteBuffer)
        {
            List<ConnectionTableEntry> res = new List<ConnectionTableEntry>();
            // Reads stay inside the buffer: a 224-byte buffer gives offsets 0 and 112 and yields
            // two entries, while a null buffer throws on Length.
            for (int i = 0; i + ConnectionTableEntry.sizeof_VFW_CONNECTIONS_TABLE <= byteBuffer.Length; i += ConnectionTableEntry.sizeof_VFW_CONNECTIONS_TABLE)
            {
                ConnectionTableEntry entry = ConnectionTableEntry.FromArray(byteBuffer, i);
                if (entry != null)
                {
                    res.Add(entry);
                }
            }
            return res;
        }
    }
}
