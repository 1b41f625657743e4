using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Common information about a virtual machine as the management service reports it.
    /// The services that fill it are not in the tree and no code here reads a member of it.
    /// </summary>
    [DataContract]
    public class VMCommonInformation
    {
    }
}
