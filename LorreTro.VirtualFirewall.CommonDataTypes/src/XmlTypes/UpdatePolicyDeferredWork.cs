using System;

namespace LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes
{
    /// <summary>
    /// The antivirus update policy as the management and antivirus services exchange it.
    /// The services that fill it are not in the tree and no code here reads a member of it.
    /// </summary>
    [Serializable]
    public class UpdatePolicyDeferredWork
    {
    }
}
