/*
 * Logs a Windows account on through the native LogonUser call during construction and keeps the
 * resulting token in a safe handle. The constructors either split one login string into domain and
 * user, with "." as the fallback domain, or take both parts, defaulting to interactive logon and
 * the default provider. The password sits in unmanaged memory only for the native call and is
 * zeroed when released. GetUserToken hands out the same handle the object owns, so disposing the
 * helper also disposes that token.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;

namespace LorreTro.Helpers
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class LogonHelper : IDisposable
    {
        #region  LogonType enum

        /// <summary>
        /// Values are cast to int and passed unchanged as the native logon type; NEW_CREDENTIALS is
        /// an alias with the same value, 9.
        /// </summary>
        public enum LogonType
        {
            Interactive = 2,
            Network = 3,
            Batch = 4,
            Service = 5,
            Unlock = 7,
            NetworkCleartext = 8,
            NewCredentials = 9,
            NEW_CREDENTIALS = NewCredentials
        }

        #endregion

        #region Implementation of LogonProvider

        /// <summary>
        /// Passed as int; the unnumbered members follow Default as 1, 2 and 3.
        /// </summary>
        public enum LogonProvider
        {
            Default = 0,
            WINNT35,
            WINNT40,
            WINNT50
        }
    #endregion

        /// <summary>
        /// Filled through the native call's out parameter and released in Dispose.
        /// </summary>
        private SafeHandles.SafeNativeHandle _safeLogonTokenHandle;

        public LogonHelper(string login, SecureString password, LogonType logonType)
        {
            // With "." as the default: "bob" gives (".", "bob"), "CORP\bob" gives ("CORP", "bob"),
            // and "bob@corp" gives (null, "bob@corp").
            var userAndDomain = GetDomainAndUserName(login, ".");
            LogonUser(userAndDomain.Item1, userAndDomain.Item2, password, logonType, LogonProvider.Default);
        }

        public LogonHelper(string domain, string username, SecureString password)
            : this(domain, username, password, LogonType.Interactive, LogonProvider.Default)
        {
        }

        public LogonHelper(string domain, string username, SecureString password, LogonType logonType)
            : this(domain, username, password, logonType, LogonProvider.Default)
        {
        }

        public LogonHelper(string domain, string username, SecureString password, LogonType logonType, LogonProvider logonProvider)
        {
            LogonUser(domain, username, password, logonType, logonProvider);
        }

        private void LogonUser(string domain, string username, SecureString password, LogonType logonType, LogonProvider logonProvider)
        {
            // Checked before any unmanaged allocation; note that the native call takes the user
            // name before the domain.
            if (string.IsNullOrEmpty(username))
                throw new ArgumentNullException("username");


            var passwordPtr = IntPtr.Zero;
            // A null password is marshaled as an empty SecureString rather than rejected.
            try
            {
                // Marshal the SecureString to unmanaged memory.
                passwordPtr = Marshal.SecureStringToGlobalAllocUnicode(password ?? new SecureString());
                // Log user using ADVAPI32.DLL
                if (!NativeMethods.LogonUser(
                        username,
                        domain,
                        passwordPtr,
                        (int)logonType,
                        (int)logonProvider,
                        out _safeLogonTokenHandle))
                {
                    // Converts the error recorded for the failed native call into an exception,
                    // kept as the inner exception.
                    var exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                    // The domain prefix appears only for a non-empty domain other than "."; (".",
                    // "bob") is reported as just "bob".
                    throw new SecurityException(
                        $"Could not retrieve user token for user: \"{(!string.IsNullOrEmpty(domain) && "." != domain ? domain + "\\" + username : username)}\".",
                        exception);
                }
            }
            finally
            {
                // Runs on success and on failure; the pointer stays zero if marshaling itself
                // threw.
                if (passwordPtr != IntPtr.Zero)
                {
                    // Zero-out and free the unmanaged string reference.
                    Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);
                }
            }            
        }
           

        /// <summary>
        /// Returns the owned handle itself, so it becomes unusable once this helper is disposed.
        /// </summary>
        public SafeHandles.SafeNativeHandle GetUserToken()
        {
            return _safeLogonTokenHandle;
        }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            _safeLogonTokenHandle?.Dispose();
        }

        /// <summary>
        /// Get Domain and User name from string in various formats: Domain\\UserName, UserName@Domain, UserName
        /// </summary>
        /// <param name="login">User Login</param>
        /// <param name="defaultDomain">Default value for domain if skipped in Login</param>
        /// <returns>Tuple of domain and user name</returns>
        public static Tuple<string, string> GetDomainAndUserName(string login, string defaultDomain = null)
        {
            var domain = defaultDomain;
            var username = login;

            // A null or empty login returns (defaultDomain, login) untouched.
            if (!string.IsNullOrEmpty(login))
            {
                var idx = username.IndexOf('\\'); // assume login as 'Domain\UserName'
                if (-1 != idx)
                {
                    domain = username.Substring(0, idx);
                    // A leading backslash, as in "\bob", leaves an empty domain that falls back to
                    // the default.
                    if (string.IsNullOrEmpty(domain))
                        domain = defaultDomain;
                    // Only the first backslash splits: "A\B\c" gives ("A", "B\c").
                    username = username.Substring(idx + 1);
                }
                else
                {
                    // The whole UPN stays as the user name: "alice@corp" gives (null,
                    // "alice@corp").
                    idx = username.IndexOf('@'); // 'UserName@Domain', not used in .Net API but supported
                    if (-1 != idx)
                        domain = null;
                }
            }
            return new Tuple<string, string>(domain, username);
        }
    }
}
