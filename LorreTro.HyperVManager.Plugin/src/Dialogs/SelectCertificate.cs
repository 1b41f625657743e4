using System.Linq;
using LorreTro.Virtualization;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Picks the certificate replication over HTTPS authenticates with.
    /// </summary>
    public class SelectCertificate : SelectItemForm
    {
        public SelectCertificate(CertificateInfo[] certificates)
            : base("Select Certificate", "Certificates of the host:", certificates.Select(c => new CertificateItem(c)))
        {
        }

        public CertificateInfo SelectedCertificate => ((CertificateItem)SelectedItem)?.Certificate;

        private class CertificateItem
        {
            public CertificateItem(CertificateInfo certificate)
            {
                Certificate = certificate;
            }

            public CertificateInfo Certificate { get; }

            public override string ToString()
            {
                return string.Format("{0} (issued by {1}, expires {2:d})", Certificate.Subject, Certificate.Issuer, Certificate.NotAfter);
            }
        }
    }
}
