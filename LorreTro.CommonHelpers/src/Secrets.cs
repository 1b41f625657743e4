/*
 * Protects strings with Windows DPAPI at machine scope plus a fixed entropy value and stores the
 * result as Base64; it also derives a Base64 key string from a password with PasswordDeriveBytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace LorreTro.CommonHelpers
{
    public static class Secrets
    {
        private const string entropy = "ENTROPY_PLACEHOLDER";
        public const string DummyPassword = "***hidden***";

        public static string Encrypt(string value)
        {
            // Null and empty strings pass through unchanged, both here and in Decrypt.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            byte[] data = Encoding.UTF8.GetBytes(value);
            byte[] salt = Encoding.UTF8.GetBytes(entropy);

            // LocalMachine scope ties the ciphertext to this computer rather than to one user
            // account.
            byte[] encrypted = ProtectedData.Protect(data, salt, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encrypted);
        }

        public static string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Input must be Base64 produced by Encrypt on the same machine with the same entropy,
            // or Unprotect throws CryptographicException.
            byte[] data = Convert.FromBase64String(value);
            byte[] salt = Encoding.UTF8.GetBytes(entropy);

            byte[] decrypted = ProtectedData.Unprotect(data, salt, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(decrypted);
        }

        public static string DerivePassword(string password)
        {
            using (PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"), "SHA1", 3))
            {
                // 32 bytes encode to 44 Base64 characters: ten full 3-byte groups plus one 2-byte
                // group padded with a single '='.
                return Convert.ToBase64String(pdb.GetBytes(32));
            }
        }
    }
}
