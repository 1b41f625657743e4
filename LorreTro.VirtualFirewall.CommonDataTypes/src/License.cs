/*
 * Data-contract types that carry license information: install and expiration dates with an
 * instance count, and a used count alongside a total count.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [DataContract]
    public class LicensePublicInformation
    {
        #region Properties

        [DataMember]
        public DateTime InstallDate { get; set; }

        [DataMember]
        public DateTime ExpirationDate { get; set; }

        [DataMember]
        public int LicenseInstances { get; set; }

        #endregion
    }

    [DataContract]
    public class LicenseSummaryInformation
    {
        #region Properties

        [DataMember]
        public int UsedLicenseCount { get; set; }

        [DataMember]
        public int SumLicenseCount { get; set; }

        #endregion
    }
}
