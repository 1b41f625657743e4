using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Settings of an SMTP server the management service sends mail through.
    /// The services that fill it are not in the tree and no code here reads a member of it.
    /// </summary>
    [DataContract]
    public class SmtpServerSettings
    {
    }
}
