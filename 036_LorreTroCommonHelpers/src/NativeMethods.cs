using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LorreTro.CommonHelpers
{
    /// <summary>
    /// Windows API calls (kernel32, advapi32, wtsapi32, odbc32). These DLLs exist only on
    /// Windows; callers reach them only on Windows or inside their own error handling.
    /// </summary>
    internal static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWow64Process(IntPtr hProcess, [MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

        [DllImport("kernel32.dll")]
        internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        [DllImport("kernel32.dll")]
        internal static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool WTSQueryUserToken(uint sessionId, out IntPtr phToken);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        private const short SQL_HANDLE_ENV = 1;
        private const short SQL_HANDLE_DBC = 2;
        private const int SQL_ATTR_ODBC_VERSION = 200;
        private const int SQL_OV_ODBC3 = 3;
        private const short SQL_SUCCESS = 0;
        private const short SQL_NEED_DATA = 99;
        private const short BROWSE_RESULT_SIZE = 1024;

        [DllImport("odbc32.dll")]
        private static extern short SQLAllocHandle(short handleType, IntPtr inputHandle, out IntPtr outputHandle);

        [DllImport("odbc32.dll")]
        private static extern short SQLSetEnvAttr(IntPtr environmentHandle, int attribute, IntPtr valuePtr, int stringLength);

        [DllImport("odbc32.dll")]
        private static extern short SQLFreeHandle(short handleType, IntPtr handle);

        [DllImport("odbc32.dll", CharSet = CharSet.Ansi)]
        private static extern short SQLBrowseConnect(IntPtr connectionHandle, StringBuilder inConnectionString, short inStringLength,
            StringBuilder outConnectionString, short bufferLength, out short outStringLength);

        /// <summary>
        /// SQL Server instances the ODBC "SQL Server" driver finds on the network
        /// (SQLBrowseConnect answers "SERVER:Server={a,b,...};..."); empty when none.
        /// </summary>
        internal static string[] GetServers()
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
    }
}
