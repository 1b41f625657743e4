/*
 * Reports process and machine bitness on Windows: IsRun64 looks at the pointer size of the running
 * process, IsPlatform64 asks GetNativeSystemInfo for the native processor architecture, and
 * IsWow64 asks IsWow64Process whether this process runs under 32-bit emulation on a 64-bit system.
 */
using System;

namespace LorreTro.CommonHelpers
{
    public static class CheckRuntime
    {
        private const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        private const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        private const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;

        public static bool IsPlatform64
        {
            get
            {
                return GetPlatform() == Platform.X64;
            }
        }

        public static bool IsRun64
        {
            get
            {
                // IntPtr is 8 bytes in a 64-bit process and 4 in a 32-bit one.
                return IntPtr.Size > 4;
            }
        }

        public static bool IsWow64
        {
          get
          {
            // The native call is made only on Windows version 5.1 or later; older versions and a
            // failed call both give false.
            if ((Environment.OSVersion.Version.Major > 5) || ((Environment.OSVersion.Version.Major == 5) &&
                Environment.OSVersion.Version.Minor >= 1))
            {
              bool retVal;
              if (!NativeMethods.IsWow64Process(
                System.Diagnostics.Process.GetCurrentProcess().Handle, out retVal))
              {
                return (false);
              }
              return (retVal);
            }
            return (false); // not on 64-bit Windows
          }
        }

        private enum Platform
        {
            X86,
            X64,
            Unknown
        }

        private static Platform GetPlatform()
        {
            NativeMethods.SYSTEM_INFO systemInfo = new NativeMethods.SYSTEM_INFO();

            NativeMethods.GetNativeSystemInfo(ref systemInfo);
            switch (systemInfo.wProcessorArchitecture)
            {
                // IA64 and AMD64 both count as 64-bit; any other architecture code gives Unknown,
                // so IsPlatform64 is false for it.
                case PROCESSOR_ARCHITECTURE_IA64:
                case PROCESSOR_ARCHITECTURE_AMD64:
                    return Platform.X64;
                case PROCESSOR_ARCHITECTURE_INTEL:
                    return Platform.X86;
            }
            return Platform.Unknown;
        }
    }
}
