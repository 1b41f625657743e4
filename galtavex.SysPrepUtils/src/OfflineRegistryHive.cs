using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace LorreTro.SysPrepUtils
{
    /// <summary>
    /// A registry hive file of an offline image loaded under HKEY_LOCAL_MACHINE (RegLoadKey) while
    /// the instance lives, and unloaded (written back to its file) when disposed. Needs the backup
    /// and restore privileges of an administrator.
    /// </summary>
    internal sealed class OfflineRegistryHive : IDisposable
    {
        private const uint HKEY_LOCAL_MACHINE = 0x80000002;
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x20;
        private const uint TOKEN_QUERY = 0x8;
        private const uint SE_PRIVILEGE_ENABLED = 0x2;

        public OfflineRegistryHive(string hiveFile, string mountName)
        {
            MountName = mountName;
            EnablePrivilege("SeRestorePrivilege");
            EnablePrivilege("SeBackupPrivilege");
            var rc = RegLoadKey(new UIntPtr(HKEY_LOCAL_MACHINE), mountName, hiveFile);
            if (rc != 0)
                throw new Win32Exception(rc, $"Can't load registry hive '{hiveFile}' as HKLM\\{mountName}");
        }

        public string MountName { get; }

        /// <summary>
        /// A key of the hive (a path below its root).
        /// </summary>
        public HelperRegistryKey OpenSubKey(string subKey, bool writable)
        {
            return new HelperRegistryKey(Registry.LocalMachine, MountName + "\\" + subKey, writable);
        }

        public void Dispose()
        {
            RegUnLoadKey(new UIntPtr(HKEY_LOCAL_MACHINE), MountName);
        }

        private static void EnablePrivilege(string privilege)
        {
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out var token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                var tp = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = SE_PRIVILEGE_ENABLED };
                if (!LookupPrivilegeValue(null, privilege, out tp.Luid) ||
                    !AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                CloseHandle(token);
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegLoadKey(UIntPtr hKey, string lpSubKey, string lpFile);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegUnLoadKey(UIntPtr hKey, string lpSubKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TOKEN_PRIVILEGES newState, uint bufferLength, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
