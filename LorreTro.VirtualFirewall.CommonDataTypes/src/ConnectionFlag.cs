/*
 * Bit flags that can be combined with bitwise OR to select connection fields.
 */
using System;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [Flags]
    public enum ConnectionFlag
    {
        // Data filter flags
        VmId = 0x00000001,
        Phase = 0x00000002,
        Proto = 0x00000004,
        Direction = 0x00000008,
        LocalPorts = 0x00000010,
        RemotePorts = 0x00000020,

        /// <summary>
        /// Sits far above the low bits; VmId | RemoteEndpoint gives 0x8001.
        /// </summary>
        RemoteEndpoint = 0x00008000,
    }
}
