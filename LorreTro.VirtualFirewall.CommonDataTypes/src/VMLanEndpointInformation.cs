using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// A virtual machine's LAN endpoints as the management service reports them.
    /// The services that fill it are not in the tree and no code here reads a member of it.
    /// </summary>
    [DataContract]
    public class VMLanEndpointInformation
    {
    }
}
