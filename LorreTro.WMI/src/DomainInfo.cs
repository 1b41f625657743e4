/*
 * Plain data holder for a domain controller's address, name, forest and domain identity, with
 * RootDomain linking to another DomainInfo.
 */
using System;

namespace LorreTro.WMI
{
    public class DomainInfo
    {
        public string DomainControllerAddress { get; set; }

        public Int32 DomainControllerAddressType { get; set; }

        public string DomainControllerName { get; set; }

        public string DnsForestName { get; set; }

        public Guid DomainGuid { get; set; }

        public string DomainName { get; set; }

        public DomainInfo RootDomain { get; set; }
    }
}
