using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace LorreTro.CommonHelpers.Installer
{
    /// <summary>
    /// Windows logon tokens and impersonation for setup. Windows is the only system with a logon
    /// API: elsewhere no token is made, nothing is impersonated and no account validates.
    /// </summary>
    public static class UserRights
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// What ImpersonateAsNonSystem started on this thread, for Revert to undo.
        /// </summary>
        [ThreadStatic]
        private static WindowsImpersonationContext nonSystemContext;

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Logs "domain\user", "user@domain" or a local "user" on and returns the token for
        /// WindowsIdentity.Impersonate, or IntPtr.Zero when the logon fails. Close it with
        /// CloseToken.
        /// </summary>
        public static IntPtr ImpersonateAsUser(string userName, string password)
        {
            IntPtr token = IntPtr.Zero;
            if (IsWindows)
            {
                int ix = userName.IndexOf('\\');
                string domain = ix == -1 ? (userName.IndexOf('@') == -1 ? "." : null) : userName.Substring(0, ix);
                string user = userName.Substring(ix + 1);
                if (!NativeMethods.LogonUser(user, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
                {
                    token = IntPtr.Zero;
                }
            }
            return token;
        }

        public static void CloseToken(IntPtr token)
        {
            if (token != IntPtr.Zero)
            {
                NativeMethods.CloseHandle(token);
            }
        }

        /// <summary>
        /// When this process runs as LocalSystem (setup custom actions do), impersonates the user
        /// logged on at the console, so user names and integrated security are that user's.
        /// Otherwise does nothing. Revert ends it.
        /// </summary>
        public static void ImpersonateAsNonSystem()
        {
            if (!IsWindows || nonSystemContext != null)
            {
                return;
            }
            using (WindowsIdentity current = WindowsIdentity.GetCurrent())
            {
                if (!current.IsSystem)
                {
                    return;
                }
            }

            IntPtr token;
            if (NativeMethods.WTSQueryUserToken(NativeMethods.WTSGetActiveConsoleSessionId(), out token))
            {
                try
                {
                    nonSystemContext = WindowsIdentity.Impersonate(token);
                }
                finally
                {
                    NativeMethods.CloseHandle(token);
                }
            }
        }

        public static void Revert()
        {
            if (nonSystemContext != null)
            {
                nonSystemContext.Undo();
                nonSystemContext = null;
            }
        }

        /// <summary>
        /// Checks the password of a domain account, or of a local one when domainName is empty and
        /// userName has no "@domain". On failure errorMessage says why.
        /// </summary>
        public static bool ValidateAccount(string userName, string domainName, string password, out bool isDomainAdmin, out string errorMessage)
        {
            isDomainAdmin = false;
            errorMessage = string.Empty;
            if (!IsWindows)
            {
                errorMessage = "Windows accounts can be validated only on Windows.";
                return false;
            }

            IntPtr token;
            if (!NativeMethods.LogonUser(userName, string.IsNullOrEmpty(domainName) ? (userName.IndexOf('@') == -1 ? "." : null) : domainName, password,
                LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out token))
            {
                errorMessage = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                return false;
            }
            try
            {
                using (WindowsIdentity identity = new WindowsIdentity(token))
                {
                    isDomainAdmin = identity.Groups.Any(group =>
                        group is SecurityIdentifier && ((SecurityIdentifier)group).IsWellKnown(WellKnownSidType.AccountDomainAdminsSid));
                }
            }
            finally
            {
                NativeMethods.CloseHandle(token);
            }
            return true;
        }
    }
}
