/*
 * Runs code under another Windows identity for the lifetime of an instance: construction logs the
 * user on through LogonHelper, duplicates the token for impersonation and starts impersonating,
 * and Dispose undoes that and releases the identity. With caching on, duplicated tokens go into a
 * static dictionary keyed by login and an HMAC-SHA512 hash of the password, shared by all
 * instances under one lock and emptied by ResetImpersonationCache. A null or empty login, or a
 * runtime without the native library, leaves the current identity in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using LorreTro.Helpers.SafeHandles;

namespace LorreTro.Helpers {
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class Impersonator : IDisposable {
        private readonly string _login;
        private WindowsIdentity _windowsIdentity;
        private WindowsImpersonationContext _impersonationContext;
        private static readonly object Sync = new object();
        /// <summary>
        /// Owns the cached tokens, which are disposed by ResetImpersonationCache; each key is the
        /// login, a newline and the password hash.
        /// </summary>
        private static readonly Dictionary<string, SafeNativeHandle> CacheImpersonatedUsers = new Dictionary<string, SafeNativeHandle>();
        /// <summary>
        /// Its UTF-8 bytes are the HMAC key, so a given password always hashes to the same cache
        /// key.
        /// </summary>
        private const string KeyString = "galtavexCommonLibs";

        public Impersonator(string login, SecureString password, LogonHelper.LogonType logonType = LogonHelper.LogonType.Network, bool cacheImpersonations = false) {
            _login = login;
            if (string.IsNullOrEmpty(login)) return;
            try {
                ImpersonateUser(login, password, logonType, cacheImpersonations);
            } catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException) {
                // No advapi32 off Windows (Mono on Linux): the code runs as the current identity,
                // as with an empty login.
            }
        }

        /// <summary>
        /// An invalid handle leaves the instance without impersonation, so Dispose has nothing to
        /// undo.
        /// </summary>
        public Impersonator(SafeHandle userToken) {
            if (!userToken.IsInvalid)
                ImpersonateToken(userToken);
        }

        /// <summary>
        /// Acts on the static cache, so it affects every instance, not just this one.
        /// </summary>
        public void ResetImpersonationCache() {
            lock (Sync) {
                foreach (var cachedToken in CacheImpersonatedUsers.Values) {
                    cachedToken.Dispose();
                }
                CacheImpersonatedUsers.Clear();
            }
        }

        /// <summary>
        /// The login as given, or the current user's account when no login was supplied.
        /// </summary>
        public string Account {
            get {
                return string.IsNullOrEmpty(_login) ? Utils.GetCurrentUserAccount() : _login;
           }
        }

         public WindowsImpersonationContext GetImpersonationContext() {
            return _impersonationContext;
        }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose() {
            UndoImpersonation();
            if (_impersonationContext != null) {
                _impersonationContext.Dispose();
                _impersonationContext = null;
            }

            if (_windowsIdentity != null) {
                _windowsIdentity.Dispose();
                _windowsIdentity = null;
            }
        }

        private void ImpersonateUser(string login, SecureString password, LogonHelper.LogonType logonType, bool cacheImpersonations) {
            if (string.IsNullOrEmpty(login)) return;
            string cacheLogin = null;
            if (cacheImpersonations) {
                // A null password becomes empty so a hash, and with it a cache key, can still be
                // computed.
                if (null == password)
                    password = new SecureString();
                var hashedPassword = HashInput(password);
                cacheLogin = login + Environment.NewLine + hashedPassword;
            }
            if (null != cacheLogin) {
                lock (Sync) {
                    SafeNativeHandle cachedToken;
                    // A cache hit impersonates with the stored token and returns; if that fails
                    // the exception is swallowed and a fresh logon follows.
                    if (CacheImpersonatedUsers.TryGetValue(cacheLogin, out cachedToken)) {
                        try {
                            ImpersonateToken(cachedToken);
                            return;
                        } catch {} // we can try to create another token, but we can't fallback if call has changed the name
                    }
                }
            }
            using (var logon = new LogonHelper(login, password, logonType)) {
                SafeNativeHandle token;
                // Duplicates the logon token at SecurityImpersonation level; the duplicate, not
                // the logon token, is what gets impersonated and cached.
                if (NativeMethods.DuplicateToken(logon.GetUserToken(), NativeMethods._SecurityImpersonationLevel.SecurityImpersonation, out token)) {
                    try {
                        ImpersonateToken(token);
                        if (null != cacheLogin) {
                            lock(Sync) {
                                CacheImpersonatedUsers[cacheLogin] = token;
                            }
                        }
                    } finally {
                        // With caching the dictionary takes ownership of the token, so it is
                        // disposed here only when caching is off.
                        if(!cacheImpersonations) token.Dispose();
                    }
                } else {
                    // Builds the inner exception from the last Win32 error of the failed
                    // DuplicateToken call.
                    var e = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                    throw new SecurityException($"Could not duplicate token for impersonation of user {login}.", e);
                }
            }
        }

        /// <summary>
        /// Creates a WindowsIdentity from the raw token handle and starts impersonating it; both
        /// are kept in fields for Dispose.
        /// </summary>
        private void ImpersonateToken(SafeHandle userToken) {
            _windowsIdentity = new WindowsIdentity(userToken.DangerousGetHandle());
            _impersonationContext = _windowsIdentity.Impersonate();
        }

        private void UndoImpersonation() {
            if (_impersonationContext != null)
                _impersonationContext.Undo();
        }

        private static byte[] HashKey {
            get { return Encoding.UTF8.GetBytes(KeyString); }
        }

        private static HashAlgorithm CreateHashAlgorithm() {
            return new HMACSHA512(HashKey);
        }

        /// <summary>
        /// Hex-encodes the HMAC-SHA512 of the buffer range in upper case without dashes, 128
        /// characters for the 64-byte hash; an empty buffer returns a single space instead.
        /// </summary>
        public static string ComputeHash(byte[] buffer, int offset, int length) {
            if (buffer.Length == 0) return " ";
            using (var hashAlgorithm = CreateHashAlgorithm()) {
                using (var memoryStream = new MemoryStream(buffer, offset, length)) {
                    var hash = hashAlgorithm.ComputeHash(memoryStream);
                    return BitConverter.ToString(hash).Replace("-", string.Empty);
                }
            }
        }

        /// <summary>
        /// Hashes a read-only copy so the caller's SecureString stays writable; the UTF-16
        /// characters, two bytes each, are copied out of a BSTR that is zeroed and freed before
        /// hashing. An empty password gives an empty buffer and so the single-space hash.
        /// </summary>
        private static string HashInput(SecureString secureInput) {
            using (var ss = secureInput.Copy()) {
                ss.MakeReadOnly();
                IntPtr bstr = IntPtr.Zero;
                byte[] buffer;
                try {
                    // we would have SecureStringToGlobalAllocUnicode (and corresponding ZeroFreeGlobalAllocUnicode dealloc), but, unfortunately, it is missing in PowerShell
                    buffer = new byte[ss.Length*2];
                    Marshal.Copy(bstr = Marshal.SecureStringToBSTR(ss), buffer, 0, buffer.Length);
                }
                finally {
                    Marshal.ZeroFreeBSTR(bstr);
                }
                return ComputeHash(buffer, 0, buffer.Length);
            }
        }
    }
}
