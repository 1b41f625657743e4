/*
 * Plain container for a connection table request: flags, a VM identifier, a phase mask, a protocol
 * byte, a direction, ports and a remote address.
 */
using System;
using System.Runtime.InteropServices;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class ConnectionsTableRequest
    {
        public ConnectionFlag Flags;
        public Guid VMId;
        public UInt16 PhaseMask;
        public byte Proto;
        public TrafficDirection Direction;

        public Port LocalPorts;
        public Port RemotePorts;
        public IPAddressEndpoint RemoteAddress;
    }
}
