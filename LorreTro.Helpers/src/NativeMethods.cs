using System;
using System.Runtime.InteropServices;
using System.Text;
using LorreTro.Helpers.SafeHandles;
using Microsoft.Win32.SafeHandles;

namespace LorreTro.Helpers
{
    /// <summary>
    /// The Windows calls the helpers make, declared as Windows has them. The class is public only
    /// for RECT, which callers pass to Utils.GetWindowRect, and GetServers; the calls themselves
    /// stay internal.
    /// </summary>
    public static class NativeMethods
    {
        private const string Ole32 = "ole32.dll";
        private const string Kernel32 = "kernel32.dll";
        private const string Advapi32 = "advapi32.dll";
        private const string Shell32 = "shell32.dll";
        private const string Shlwapi = "shlwapi.dll";
        private const string User32 = "user32.dll";
        private const string Odbc32 = "odbc32.dll";

        internal const int ERROR_NOT_SUPPORTED = 50;

        #region ole32

        internal enum CoInit : uint
        {
            ApartmentThreaded = 0x2
        }

        internal enum RpcAuthnLevel : uint
        {
            PktPrivacy = 6
        }

        internal enum RpcImpLevel : uint
        {
            Impersonate = 3
        }

        [Flags]
        internal enum EoAuthnCap : uint
        {
            DynamicCloaking = 0x40
        }

        [DllImport(Ole32)]
        internal static extern void CoUninitialize();

        [DllImport(Ole32)]
        internal static extern int CoInitializeEx(IntPtr pvReserved, CoInit dwCoInit);

        [DllImport(Ole32)]
        internal static extern int CoInitializeSecurity(
            IntPtr pSecDesc,
            int cAuthSvc,
            IntPtr asAuthSvc,
            IntPtr pReserved1,
            RpcAuthnLevel dwAuthnLevel,
            RpcImpLevel dwImpLevel,
            IntPtr pAuthList,
            uint dwCapabilities,
            IntPtr pReserved3);

        #endregion

        #region kernel32

        [Flags]
        internal enum FormatMessageFlags : uint
        {
            FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100,
            FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200,
            FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000
        }

        [DllImport(Kernel32, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int FormatMessageW(int dwFlags, ref IntPtr lpSource, int dwMessageId, int dwLanguageId,
            ref IntPtr lpBuffer, int nSize, ref IntPtr arguments);

        internal enum CopyProgressCallbackReason : uint
        {
            CALLBACK_CHUNK_FINISHED = 0x00000000,
            CALLBACK_STREAM_SWITCH = 0x00000001
        }

        internal delegate CopyFileCallbackAction CopyProgressRoutine(
            long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred,
            uint dwStreamNumber, CopyProgressCallbackReason dwCallbackReason,
            IntPtr hSourceFile, IntPtr hDestinationFile, IntPtr lpData);

        [DllImport(Kernel32, CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CopyFileEx(string lpExistingFileName, string lpNewFileName,
            CopyProgressRoutine lpProgressRoutine, IntPtr lpData, ref bool pbCancel, CopyFileFlags dwCopyFlags);

        [Flags]
        internal enum FileMapProtection : uint
        {
            PageReadWrite = 0x04
        }

        [Flags]
        internal enum FileMapAccess : uint
        {
            FileMapRead = 0x0004,
            FileMapAllAccess = 0x000F001F
        }

        [DllImport(Kernel32, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern SafeMemoryMappedFileHandle CreateFileMapping(SafeFileHandle hFile, IntPtr lpFileMappingAttributes,
            FileMapProtection flProtect, int dwMaximumSizeHigh, int dwMaximumSizeLow, string lpName);

        [DllImport(Kernel32, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern SafeMemoryMappedFileHandle OpenFileMapping(FileMapAccess dwDesiredAccess,
            [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, string lpName);

        [DllImport(Kernel32, SetLastError = true)]
        internal static extern SafeMemoryMappedViewHandle MapViewOfFile(SafeMemoryMappedFileHandle hFileMappingObject,
            FileMapAccess dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, UIntPtr dwNumberOfBytesToMap);

        [DllImport(Kernel32, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CloseHandle(IntPtr hObject);

        #endregion

        #region advapi32

        internal enum _SecurityImpersonationLevel
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3
        }

        internal enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool LogonUser(string lpszUsername, string lpszDomain, IntPtr lpszPassword,
            int dwLogonType, int dwLogonProvider, out SafeNativeHandle phToken);

        [DllImport(Advapi32, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DuplicateToken(SafeNativeHandle existingTokenHandle,
            _SecurityImpersonationLevel impersonationLevel, out SafeNativeHandle duplicateTokenHandle);

        [DllImport(Advapi32, SetLastError = true)]
        internal static extern int ImpersonateLoggedOnUser(IntPtr hToken);

        [DllImport(Advapi32, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool RevertToSelf();

        [DllImport(Advapi32)]
        internal static extern uint LsaOpenPolicy(LSA_UNICODE_STRING[] systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes,
            uint desiredAccess, out IntPtr policyHandle);

        [DllImport(Advapi32)]
        internal static extern uint LsaAddAccountRights(IntPtr policyHandle, IntPtr accountSid,
            LSA_UNICODE_STRING[] userRights, int countOfRights);

        [DllImport(Advapi32)]
        internal static extern uint LsaClose(IntPtr objectHandle);

        [DllImport(Advapi32)]
        internal static extern int LsaNtStatusToWinError(int status);

        [DllImport(Advapi32, CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool LookupAccountName(string lpSystemName, string lpAccountName, byte[] sid, ref uint cbSid,
            StringBuilder referencedDomainName, ref uint cchReferencedDomainName, out SID_NAME_USE peUse);

        #endregion

        #region shell32 and shlwapi

        internal enum ShowCommands
        {
            SW_SHOWNORMAL = 1
        }

        [DllImport(Shell32, CharSet = CharSet.Unicode)]
        internal static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters,
            string lpDirectory, ShowCommands nShowCmd);

        [DllImport(Shlwapi, CharSet = CharSet.Unicode)]
        internal static extern int StrCmpLogicalW(string psz1, string psz2);

        #endregion

        #region user32

        internal const int SW_RESTORE = 9;
        internal const uint MAPVK_VK_TO_VSC = 0;

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport(User32)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWindow(IntPtr hWnd);

        [DllImport(User32)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsIconic(IntPtr hWnd);

        [DllImport(User32)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport(User32)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport(User32, CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr FindWindowEx(HandleRef hwndParent, HandleRef hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport(User32, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetWindowRect(SafeHandle hWnd, ref RECT lpRect);

        [DllImport(User32)]
        internal static extern uint MapVirtualKey(uint uCode, uint uMapType);

        #endregion

        #region odbc32

        private const short SQL_HANDLE_ENV = 1;
        private const short SQL_HANDLE_DBC = 2;
        private const int SQL_ATTR_ODBC_VERSION = 200;
        private const int SQL_OV_ODBC3 = 3;
        private const short SQL_SUCCESS = 0;
        private const short SQL_NEED_DATA = 99;
        private const short BROWSE_RESULT_SIZE = 1024;

        [DllImport(Odbc32)]
        private static extern short SQLAllocHandle(short handleType, IntPtr inputHandle, out IntPtr outputHandle);

        [DllImport(Odbc32)]
        private static extern short SQLSetEnvAttr(IntPtr environmentHandle, int attribute, IntPtr valuePtr, int stringLength);

        [DllImport(Odbc32)]
        private static extern short SQLFreeHandle(short handleType, IntPtr handle);

        [DllImport(Odbc32, CharSet = CharSet.Ansi)]
        private static extern short SQLBrowseConnect(IntPtr connectionHandle, StringBuilder inConnectionString, short inStringLength,
            StringBuilder outConnectionString, short bufferLength, out short outStringLength);

        /// <summary>
        /// SQL Server instances the ODBC "SQL Server" driver finds on the network
        /// (SQLBrowseConnect answers "SERVER:Server={a,b,...};..."); empty when none.
        /// </summary>
        public static string[] GetServers()
        {
            string list = string.Empty;
            IntPtr environment = IntPtr.Zero;
            IntPtr connection = IntPtr.Zero;
            try
            {
                if (SQLAllocHandle(SQL_HANDLE_ENV, IntPtr.Zero, out environment) == SQL_SUCCESS)
                {
                    SQLSetEnvAttr(environment, SQL_ATTR_ODBC_VERSION, new IntPtr(SQL_OV_ODBC3), 0);
                    if (SQLAllocHandle(SQL_HANDLE_DBC, environment, out connection) == SQL_SUCCESS)
                    {
                        StringBuilder inString = new StringBuilder("DRIVER=SQL SERVER");
                        StringBuilder outString = new StringBuilder(BROWSE_RESULT_SIZE);
                        short length;
                        if (SQLBrowseConnect(connection, inString, (short)inString.Length, outString, BROWSE_RESULT_SIZE, out length) == SQL_NEED_DATA)
                        {
                            if (length > BROWSE_RESULT_SIZE)
                            {
                                outString = new StringBuilder(length + 1);
                                SQLBrowseConnect(connection, inString, (short)inString.Length, outString, (short)(length + 1), out length);
                            }
                            list = outString.ToString();
                            int start = list.IndexOf('{') + 1;
                            int end = list.IndexOf('}', start);
                            list = (start > 0 && end > start) ? list.Substring(start, end - start) : string.Empty;
                        }
                    }
                }
            }
            finally
            {
                if (connection != IntPtr.Zero)
                {
                    SQLFreeHandle(SQL_HANDLE_DBC, connection);
                }
                if (environment != IntPtr.Zero)
                {
                    SQLFreeHandle(SQL_HANDLE_ENV, environment);
                }
            }
            return list.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion
    }
}
