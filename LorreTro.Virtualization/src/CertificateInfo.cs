/*
 * Captures a read-only snapshot of an X.509 certificate's descriptive fields, and lists the
 * certificates in a machine's personal store. GetPersonalCertificates impersonates the given WMI
 * credentials, opens the store at the address through CertificateReader, and wraps each
 * certificate in a CertificateInfo while the impersonation is still active.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using LorreTro.WMI;
using LorreTro.Helpers;

namespace LorreTro.Virtualization
{
    public class CertificateInfo
    {
        public readonly string Format;
        public readonly string KeyAlgorithm;
        public readonly string KeyAlgorithmParameters;
        public readonly string Thumbprint;
        public readonly string Issuer;
        public readonly string Subject;
        public readonly DateTime NotAfter;
        public readonly DateTime NotBefore;
        public readonly string IntendedPurposes;

        public CertificateInfo(X509Certificate2 ce)
        {
            Format = ce.GetFormat();
            KeyAlgorithm = ce.GetKeyAlgorithm();
            KeyAlgorithmParameters = ce.GetKeyAlgorithmParametersString();
            Thumbprint = ce.Thumbprint;
            Issuer = ce.Issuer;
            Subject = ce.Subject;
            NotAfter = ce.NotAfter;
            NotBefore = ce.NotBefore;

            var keyUsageExtension = ce.Extensions.OfType<X509EnhancedKeyUsageExtension>().FirstOrDefault();
            // Only the first enhanced key usage extension is read, and its usage friendly names
            // are joined with ", ", for example "Server Authentication, Client Authentication".
            // Without that extension the value is an empty string, not null.
            IntendedPurposes = keyUsageExtension != null ? string.Join(", ", keyUsageExtension.EnhancedKeyUsages.Cast<Oid>().Select(p => p.FriendlyName)) : string.Empty;
        }

        public static CertificateInfo[] GetPersonalCertificates(string address, WmiCredentials credentials)
        {
            using (credentials.Impersonate(LogonHelper.LogonType.NewCredentials))
            {
                var certStore = new CertificateReader(address);
                var certificates = certStore.GetCertificates(CertStoreName.Personal);

                // Select is lazy, so ToArray makes the certificates get read and wrapped inside
                // the using block, before the impersonation is disposed.
                return certificates.OfType<X509Certificate2>().Select(p => new CertificateInfo(p)).ToArray();
            }
        }
    }
}
