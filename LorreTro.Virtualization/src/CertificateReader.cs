using System;
using System.Security.Cryptography.X509Certificates;
using LorreTro.Helpers;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Reads a certificate store of the local machine account on a host (Windows opens
    /// "\\host\store" on the host itself); the caller impersonates an account the host lets in.
    /// </summary>
    public class CertificateReader
    {
        private readonly string _address;

        public CertificateReader(string address)
        {
            _address = address;
        }

        public X509Certificate2Collection GetCertificates(CertStoreName storeName)
        {
            var name = GetStoreName(storeName);
            var local = string.IsNullOrEmpty(_address) || _address == "." ||
                        string.Equals(_address, "localhost", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(_address, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            var store = new X509Store(local ? name : $@"\\{_address}\{name}", StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                return store.Certificates;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// The system name of the store (Personal is "My").
        /// </summary>
        private static string GetStoreName(CertStoreName storeName)
        {
            switch (storeName)
            {
                case CertStoreName.Root:
                    return "Root";
                case CertStoreName.Trust:
                    return "Trust";
                case CertStoreName.Ca:
                    return "CA";
                default:
                    return "My";
            }
        }
    }
}
