using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WindowsFilteringPlatform;

namespace LorreTro.VirtualFirewall
{
    /// <summary>
    /// The engine's native logger, a 16-byte object in native memory. Its entries go to the
    /// firewall's log, which stays open for the process, so it has no file of its own to close.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct Logger
    {
        public void CloseLogFile()
        {
        }
    }

    /// <summary>
    /// The native calls of the engine: C++ new/delete, the native logger and the Windows Filtering
    /// Platform management functions (fwpuclnt.dll), which the WFP stand-in serves.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        internal static void* @new(ulong size)
        {
            return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
        }

        internal static void delete(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        internal static Logger* ConstructLogger(Logger* pMemory)
        {
            *pMemory = new Logger();
            return pMemory;
        }

        /// <summary>
        /// Writes an error of the engine (a zero-terminated UTF-16 string).
        /// </summary>
        internal static void CloseFirewallLogger(Logger* pLogger, ushort* pszErrorMessage)
        {
            Diagnostic.Logging.Logger.Write(new string((char*)pszErrorMessage), "Diagnostic", TraceEventType.Error);
        }

        internal static uint FwpmEngineOpen0(ushort* serverName, uint authnService, void* authIdentity, FWPM_SESSION0 session, void** engineHandle)
        {
            return Fwpuclnt.FwpmEngineOpen0(serverName, authnService, authIdentity, session, engineHandle);
        }

        internal static uint FwpmEngineClose0(void* engineHandle)
        {
            return Fwpuclnt.FwpmEngineClose0(engineHandle);
        }

        internal static uint FwpmProviderAdd0(void* engineHandle, FWPM_PROVIDER0 provider, void* sd)
        {
            return Fwpuclnt.FwpmProviderAdd0(engineHandle, provider, sd);
        }

        internal static uint FwpmProviderDeleteByKey0(void* engineHandle, Guid* key)
        {
            return Fwpuclnt.FwpmProviderDeleteByKey0(engineHandle, key);
        }

        internal static uint FwpmFilterAdd0(void* engineHandle, FWPM_FILTER0 filter, void* sd, ulong* id)
        {
            return Fwpuclnt.FwpmFilterAdd0(engineHandle, filter, sd, id);
        }

        internal static uint FwpmFilterDeleteById0(void* engineHandle, ulong id)
        {
            return Fwpuclnt.FwpmFilterDeleteById0(engineHandle, id);
        }
    }
}
