/*
 * Passes one string from a server thread to readers through a named, page-file-backed Windows file
 * mapping. Server creates the mapping, writes the string as UTF-16 with a terminating null, and
 * blocks until its token is cancelled; the mapping exists only during that wait. GetServerMessage
 * opens the same name read-only and reads up to the first null, so it must run while Server is
 * waiting. Both build the name as prefix plus mapName, and both turn a missing kernel32 entry
 * point into a Win32Exception with ERROR_NOT_SUPPORTED.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace LorreTro.Helpers
{
    public class SharedMemory
    {
        private readonly string _mapPrefix;
        private readonly int _mapSize;
        private const int ViewOffset = 0;
        /// <summary>
        /// A view size of zero maps from the offset to the end of the mapping.
        /// </summary>
        private const uint ViewSize = 0;

        /// <summary>
        /// The default prefix puts the name in the session's Local namespace; mapSize is the
        /// mapping size in bytes and also the limit for the encoded message.
        /// </summary>
        public SharedMemory(string mapPrefix = @"Local\", int mapSize = 1024)
        {
            _mapPrefix = mapPrefix;
            _mapSize = mapSize;
        }

        private string GetFullMapName(string mapName)
        {
            return _mapPrefix + mapName;
        }

        public void Server(string mapName, string message, CancellationToken stopToken)
        {
            try
            {
                ServerCore(mapName, message, stopToken);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No kernel32 file mappings off Windows (Mono knows only a few kernel32 calls):
                // reported as a Win32 error, as a mapping that cannot be made is.
                throw new Win32Exception(NativeMethods.ERROR_NOT_SUPPORTED, ex.Message);
            }
        }

        private void ServerCore(string mapName, string message, CancellationToken stopToken)
        {
            // A handle of -1 asks for a mapping backed by the page file rather than a file; the
            // SafeFileHandle does not own it, so disposing it closes nothing.
            using (SafeMemoryMappedFileHandle fileMap = NativeMethods.CreateFileMapping(new SafeFileHandle(new IntPtr(-1), false), IntPtr.Zero, NativeMethods.FileMapProtection.PageReadWrite, 0, _mapSize, GetFullMapName(mapName)))
            {
                // Win32Exception without arguments takes its message from the last Win32 error.
                if (fileMap.IsInvalid) throw new Win32Exception();
                UIntPtr viewSize = new UIntPtr(ViewSize);
                using (SafeMemoryMappedViewHandle view = NativeMethods.MapViewOfFile(fileMap, NativeMethods.FileMapAccess.FileMapAllAccess, 0, ViewOffset, viewSize))
                {
                    if (view.IsInvalid) throw new Win32Exception();
                    byte[] strBytes = Encoding.Unicode.GetBytes(message + '\0');
                    // UTF-16 takes two bytes per character, terminator included: with mapSize 1024
                    // a 511-character message takes 1024 bytes and fits, while 512 characters are
                    // rejected. The using blocks release the mapping when this throws.
                    if (strBytes.Length > _mapSize) throw new ArgumentException("The message and its terminator do not fit in the mapping.", "message");
                    Marshal.Copy(strBytes, 0, view.DangerousGetHandle(), strBytes.Length);

                    // Keeps both handles, and so the mapping, alive until stopToken is cancelled;
                    // with CancellationToken.None this never returns.
                    stopToken.WaitHandle.WaitOne();
                }
            }
        }

        public string GetServerMessage(string mapName)
        {
            try
            {
                return GetServerMessageCore(mapName);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                throw new Win32Exception(NativeMethods.ERROR_NOT_SUPPORTED, ex.Message);
            }
        }

        private string GetServerMessageCore(string mapName)
        {
            using (SafeMemoryMappedFileHandle fileMap = NativeMethods.OpenFileMapping(NativeMethods.FileMapAccess.FileMapRead, false, GetFullMapName(mapName)))
            {
                if (fileMap.IsInvalid) throw new Win32Exception();
                UIntPtr viewSize = new UIntPtr(ViewSize);
                using (SafeMemoryMappedViewHandle view = NativeMethods.MapViewOfFile(fileMap, NativeMethods.FileMapAccess.FileMapRead, 0, ViewOffset, viewSize))
                {
                    if (view.IsInvalid) throw new Win32Exception();
                    // Reads UTF-16 characters from the start of the view up to the first null,
                    // which the server wrote after the message.
                    string message = Marshal.PtrToStringUni(view.DangerousGetHandle());
                    return message;
                }
            }
        }
    }
}
