/*
 * Opens a Local Security Authority policy handle on the local machine or a named one, and grants
 * account rights through it. AddPrivileges resolves the account name to a SID in unmanaged memory
 * with a two-pass LookupAccountName, then passes that SID and the right name to
 * LsaAddAccountRights. Nonzero NTSTATUS results become UnauthorizedAccessException,
 * OutOfMemoryException, or a Win32Exception built from the converted error code. Dispose and the
 * finalizer share one close path that resets the handle to zero, so the handle is closed at most
 * once.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.ComponentModel;

// lsa Class for Functions for Logon Rights
namespace LorreTro.Helpers
{
    public sealed class LsaWrapper:IDisposable
    {
        /// <summary>
        /// These NTSTATUS codes are singled out after the LSA calls; any other nonzero status is
        /// converted to a Win32 error.
        /// </summary>
        const uint STATUS_ACCESS_DENIED = 0xc0000022;
        const uint STATUS_INSUFFICIENT_RESOURCES = 0xc000009a;
        const uint STATUS_NO_MEMORY = 0xc0000017;
        /// <summary>
        /// Zero means no open policy; LsaOpenPolicy sets it, and it is reset to zero when closed.
        /// </summary>
        IntPtr lsaHandle;

        public LsaWrapper()
            : this(null)
        {
        }

        // local system if systemName is null
        public LsaWrapper(string systemName)
        {
            // Every field is assigned because a struct local must be fully assigned before it can
            // be passed by ref.
            NativeMethods.LSA_OBJECT_ATTRIBUTES los;
            los.RootDirectory = IntPtr.Zero;
            los.ObjectName = IntPtr.Zero;
            los.Attributes = 0;
            los.SecurityDescriptor = IntPtr.Zero;
            los.SecurityQualityOfService = IntPtr.Zero;
            los.Length = 0;
            lsaHandle = IntPtr.Zero;
            // With a null name, the single element keeps its default, empty value.
            NativeMethods.LSA_UNICODE_STRING[] system = new NativeMethods.LSA_UNICODE_STRING[1];
            if (systemName != null)
                system[0] = Win32Sec.string2LSAUS(systemName);
            // 0x1FFF is all thirteen LSA_AccessPolicy flags ORed together, bits 0x1 through
            // 0x1000.
            uint ret = NativeMethods.LsaOpenPolicy(system,
                                                   ref los, 0x1FFF, out lsaHandle);
            if (ret == 0)
                return;
            if (ret == STATUS_ACCESS_DENIED)
                throw new UnauthorizedAccessException();
            if ((ret == STATUS_INSUFFICIENT_RESOURCES) || (ret == STATUS_NO_MEMORY))
                throw new OutOfMemoryException();
            throw new Win32Exception(NativeMethods.LsaNtStatusToWinError((int)ret));
        }

        [Flags]
        public enum LSA_AccessPolicy : long
        {
            POLICY_VIEW_LOCAL_INFORMATION = 0x00000001L,
            POLICY_VIEW_AUDIT_INFORMATION = 0x00000002L,
            POLICY_GET_PRIVATE_INFORMATION = 0x00000004L,
            POLICY_TRUST_ADMIN = 0x00000008L,
            POLICY_CREATE_ACCOUNT = 0x00000010L,
            POLICY_CREATE_SECRET = 0x00000020L,
            POLICY_CREATE_PRIVILEGE = 0x00000040L,
            POLICY_SET_DEFAULT_QUOTA_LIMITS = 0x00000080L,
            POLICY_SET_AUDIT_REQUIREMENTS = 0x00000100L,
            POLICY_AUDIT_LOG_ADMIN = 0x00000200L,
            POLICY_SERVER_ADMIN = 0x00000400L,
            POLICY_LOOKUP_NAMES = 0x00000800L,
            POLICY_NOTIFICATION = 0x00001000L
        }

        enum Access: int {
            POLICY_READ = 0x20006,
            POLICY_ALL_ACCESS = 0xF0FFF,
            POLICY_EXECUTE = 0X20801,
            POLICY_WRITE = 0X208F6
        }

        /// <summary>
        /// Numbering starts at 1, so Group is 2 and Computer is 9.
        /// </summary>
        enum SidNameUse: int 
        {
            User = 1,
            Group,
            Domain,
            Alias,
            KnownGroup,
            DeletedAccount,
            Invalid,
            Unknown,
            Computer
        }

        struct LSA_REFERENCED_DOMAIN_LIST 
        {
            internal uint Entries;
            internal LSA_TRUST_INFORMATION Domains;
        }

        struct LSA_TRUST_INFORMATION 
        {
            internal NativeMethods.LSA_UNICODE_STRING Name;
            internal IntPtr Sid;
        }

        struct LSA_TRANSLATED_SID2 
        {
            internal SidNameUse Use;
            internal IntPtr Sid;
            internal int DomainIndex;
            uint Flags;
        }

        public void AddPrivileges(string account, string privilege)       
        {
            // A leading ".\" is replaced by the machine name: ".\svc" on host HOST becomes
            // "HOST\svc".
            if (account.StartsWith(".\\"))
            {
                account = account.Replace(".\\", string.Format("{0}\\", Environment.MachineName));
            }
            // Throws when the account cannot be resolved, so LsaAddAccountRights is only reached
            // with a SID.
            IntPtr pSid = GetSidInformation(account);
            NativeMethods.LSA_UNICODE_STRING[] privileges = new NativeMethods.LSA_UNICODE_STRING[1];
            privileges[0] = Win32Sec.string2LSAUS(privilege);
            // The count 1 matches the one-element rights array.
            uint ret = NativeMethods.LsaAddAccountRights(lsaHandle, pSid, privileges, 1);
            if (ret == 0)
                return;
            if (ret == STATUS_ACCESS_DENIED)
                throw new UnauthorizedAccessException();
            if ((ret == STATUS_INSUFFICIENT_RESOURCES) || (ret == STATUS_NO_MEMORY))
                throw new OutOfMemoryException();
            throw new Win32Exception(NativeMethods.LsaNtStatusToWinError((int)ret));
        }

        public void Dispose()
        {
            // Resetting to zero means that repeated Dispose calls, including the finalizer's,
            // close the handle only once.
            if (lsaHandle != IntPtr.Zero) {
                NativeMethods.LsaClose(lsaHandle);
                lsaHandle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the handle when a caller never disposed the wrapper.
        /// </summary>
        ~LsaWrapper()
        {
            Dispose();
        }

        /// <summary>
        /// The first lookup passes no SID buffer and zero sizes to learn the required SID and
        /// domain-name sizes; the second call fills buffers of those sizes. The SID is returned as
        /// a copy in AllocHGlobal memory that belongs to the caller.
        /// </summary>
        internal IntPtr GetSidInformation(string account)
        {
            uint cbSid = 0;
            var referencedDomainName = new System.Text.StringBuilder();
            uint cchReferencedDomainName = 0;
            NativeMethods.SID_NAME_USE sidUse;
            var err = 0;
            var retVal = NativeMethods.LookupAccountName(string.Empty, account,
                                                           null, ref cbSid,
                                                           referencedDomainName,
                                                           ref cchReferencedDomainName,
                                                           out sidUse);
            if (retVal == false)
            {
                err = Marshal.GetLastWin32Error();
                if (err == 122 || err == 1004) // Insufficient Buffer
                {
                    var sid = new byte[cbSid];
                    referencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
                    retVal = NativeMethods.LookupAccountName(string.Empty, account,
                                                          sid, ref cbSid,
                                                          referencedDomainName,
                                                          ref cchReferencedDomainName,
                                                          out sidUse);
                    // Read at once so that a second failure reports that call's error, not the
                    // first one's.
                    err = Marshal.GetLastWin32Error();
                    if (retVal == true)
                    {
                        IntPtr pSid;
                        pSid = Marshal.AllocHGlobal(sid.Length);
                        Marshal.Copy(sid, 0, pSid, sid.Length);

                        return pSid;
                    }
                }
                // Reached when the first error is something other than the two size codes, or when
                // the second lookup fails.
                throw new Win32Exception(err);
            }
            // A first lookup that succeeds without any SID buffer is reported as account not
            // found.
            throw new InvalidOperationException(string.Format("Account '{0}' not found", account));
        }
    }
}
