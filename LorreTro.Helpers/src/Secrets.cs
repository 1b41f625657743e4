/*
 * Turns strings into Base64 ciphertext and back, using one of two schemes chosen by the fix flag.
 * With fix false, Windows DPAPI (ProtectedData) protects the UTF-8 bytes at LocalMachine scope
 * with the entropy constant as extra entropy, so the output only decrypts on the same machine.
 * With fix true, the text is prefixed with the entropy constant and AES-encrypted under a key and
 * IV parsed from the two GUID constants. Decrypt in that mode checks the prefix and falls back to
 * DPAPI, so it reads values written either way. DerivePassword is a separate one-way hash of a
 * password to Base64.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace LorreTro.Helpers
{
    public static class Secrets
    {
        /// <summary>
        /// UTF-8 bytes of entropy, cached for the SecureString Encrypt overload and the DPAPI
        /// fallback in Decrypt; they equal the bytes built per call on the plain DPAPI paths, so
        /// all DPAPI outputs can be read by any of those paths.
        /// </summary>
        private static readonly byte[] EncodedEntropy = System.Text.Encoding.UTF8.GetBytes(entropy);

        #region Public Properties
        public const string DummyPassword = "***hidden***";
        #endregion

        #region Private Properties

        /// <summary>
        /// Used three ways: as DPAPI entropy, parsed as a GUID into the 16-byte AES key, and as the
        /// plaintext prefix that marks a good AES decryption. It must stay a valid GUID string for
        /// Guid.Parse, and changing it leaves every stored value unreadable.
        /// </summary>
        private const string entropy = "11111111-1111-1111-1111-111111111111";
        /// <summary>
        /// Parsed as a GUID into the 16-byte AES IV, which is one AES block, and used for every
        /// value.
        /// </summary>
        private const string IV = "22222222-2222-2222-2222-222222222222";

        #endregion
        #region Functions

        /// <summary>
        /// Null or empty input is returned unchanged on the DPAPI path; the AES path hands off to
        /// the SecureString overload, which maps null to null and empty to string.Empty.
        /// </summary>
        public static string Encrypt(string value, bool fix = false)
        {
            if (!fix)
            {
                if (String.IsNullOrEmpty(value))
                {
                    return value;
                }
                byte[] data = System.Text.Encoding.UTF8.GetBytes(value);
                byte[] entropyBin = System.Text.Encoding.UTF8.GetBytes(entropy);
                byte[] encryptedBytes = System.Security.Cryptography.ProtectedData.Protect(data, entropyBin, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                return Convert.ToBase64String(encryptedBytes);
            }
            else
            {
                // The temporary SecureString is disposed once the overload returns; a null value
                // converts to null and comes back as null.
                using (var tmpValue = value.ToSecureString())
                {
                    return Encrypt(tmpValue, fix);
                }
            }
        }
        public static string Encrypt(System.Security.SecureString value, bool fix = false)
        {
            if (value == null)
            {
                return null;
            }

            if (value.Length == 0)
            {
                return string.Empty;
            }

            byte[] encryptedBytes;
            if (fix)
            {
                byte[] key, iv;

                // Guid.ToByteArray gives 16 bytes, so AES runs with a 128-bit key.
                var entGuid = System.Guid.Parse(entropy);
                key = entGuid.ToByteArray();
                iv = System.Guid.Parse(IV).ToByteArray();

                // The prefix lets Decrypt tell a correct AES result from garbage: encrypting "abc"
                // really encrypts the 36-character entropy text followed by "abc", 39 characters
                // in all.
                encryptedBytes = EncryptStringToBytes_Aes(entropy + value.ToUnsecureString(), key, iv);
            }
            else
            {
                encryptedBytes = System.Security.Cryptography.ProtectedData.Protect(value.ToUtf8Bytes(), EncodedEntropy, System.Security.Cryptography.DataProtectionScope.LocalMachine);
            }

            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// AesManaged keeps its default CBC mode and PKCS7 padding, and the StreamWriter writes the
        /// text as UTF-8.
        /// </summary>
        private static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            // Check arguments. 
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("Key");
            byte[] encrypted;
        // Create an AesManaged object 
        // with the specified key and IV. 
        using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption. 
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // Runs only after the StreamWriter is disposed, which flushes it and
                        // closes the CryptoStream so the final padded block reaches the
                        // MemoryStream; reading it earlier would lose that block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }



            // Return the encrypted bytes from the memory stream. 
            return encrypted;
        }

        /// <summary>
        /// Non-Base64 input throws FormatException from Convert.FromBase64String; null and empty
        /// come back unchanged.
        /// </summary>
        public static string Decrypt(string value, bool fix = false)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            var cipherText = Convert.FromBase64String(value);

            if (fix)
            {
                byte[] key, iv;

                var entGuid = System.Guid.Parse(entropy);
                key = entGuid.ToByteArray();
                iv = System.Guid.Parse(IV).ToByteArray();

                // A wrong key, bad padding or a missing prefix all drop through to the DPAPI
                // attempt after this block instead of failing, so values written with fix false
                // still decrypt in fix mode.
                try
                {
                    var plainText = DecryptStringFromBytes_Aes(cipherText, key, iv);

                    if (plainText.StartsWith(entropy))
                    {
                        // Strips the 36-character marker to return the original text.
                        return plainText.Substring(entropy.Length);
                    }
                }
                catch(Exception)
                {
                }
            }
            else
            {
                if (String.IsNullOrEmpty(value))
                {
                    return value;
                }
                byte[] entropyBin = System.Text.Encoding.UTF8.GetBytes(entropy);
                byte[] decryptedBytes = System.Security.Cryptography.ProtectedData.Unprotect(cipherText, entropyBin, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                return System.Text.Encoding.UTF8.GetString(decryptedBytes);
            }

            // Fallback for fix mode; if the data is not DPAPI output either, Unprotect throws
            // CryptographicException to the caller.
            byte[] secondDecryptedBytes = System.Security.Cryptography.ProtectedData.Unprotect(cipherText, EncodedEntropy, System.Security.Cryptography.DataProtectionScope.LocalMachine);
            return System.Text.Encoding.UTF8.GetString(secondDecryptedBytes);   
        }

        /// <summary>
        /// Mirror of the encryptor with the same key, IV and defaults; the StreamReader decodes the
        /// bytes as UTF-8, and a wrong key usually surfaces as a padding exception.
        /// </summary>
        private static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments. 
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("Key");

            // Declare the string used to hold 
            // the decrypted text. 
            string plaintext = null;
        // Create an AesManaged object 
        // with the specified key and IV. 
        using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption. 
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;

        }

        /// <summary>
        /// Deterministic: the same password always yields the same 32 bytes from
        /// PasswordDeriveBytes with a fixed salt, SHA1 and 3 iterations, which Base64 turns into 44
        /// characters.
        /// </summary>
        public static string DerivePassword(string password)
        {
            using (var dp = new PasswordDeriveBytes(password, Encoding.UTF8.GetBytes("galtavex.Salt"), "SHA1", 3))
            {
                return Convert.ToBase64String(dp.GetBytes(32));
            }
        }

        #endregion
    }
}
