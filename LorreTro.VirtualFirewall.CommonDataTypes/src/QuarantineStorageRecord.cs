using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// A record of the quarantine storage, passed to and from the management and antivirus services.
    /// The services that fill it are not in the tree and no code here reads a member of it.
    /// </summary>
    [DataContract]
    public class QuarantineStorageRecord
    {
    }
}
