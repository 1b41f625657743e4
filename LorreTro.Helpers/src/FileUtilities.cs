/*
 * Copies a file synchronously through the native CopyFileEx, optionally reporting progress and
 * honoring cancellation. Every public overload funnels into the private CopyFile, which validates
 * arguments and demands read and write permissions. It wraps a user CopyFileCallback in a
 * CopyProgressData adapter matching the native callback signature, and turns a failed copy into
 * OperationCanceledException or IOException. The cancellation overload supplies its own callback,
 * passing the token and progress through the state object as a tuple.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Threading;

namespace LorreTro.Helpers
{
    public class FileUtilities
    {
        public static void CopyFile(FileInfo source, FileInfo destination)
        {
            CopyFile(source, destination, CopyFileFlags.None);
        }

        public static void CopyFile(
            FileInfo source, FileInfo destination,
            CopyFileFlags options, CopyFileCallback callback = null)
        {
            CopyFile(source, destination, options, callback, null);
        }

        /// <summary>
        /// Unpacks the tuple from state and answers Cancel once the token is signaled; otherwise it
        /// reports whole-percent progress and lets the copy continue.
        /// </summary>
        private static CopyFileCallbackAction CallbackProgressWithCancellation(
            FileInfo src, FileInfo dst, object state, long totalFileSize, long totalBytesTransferred)
        {
            var data = state as Tuple<CancellationToken, IProgress<int>>;
            var ct = data?.Item1 ?? CancellationToken.None;
            var progress = data?.Item2;

            if (ct.IsCancellationRequested)
            {
                return CopyFileCallbackAction.Cancel;
            }

            // Example: 512 of 2048 bytes gives 512*100/2048 = 25, and a zero-length file reports
            // 100 instead of dividing by zero. Multiplying before dividing keeps the integer
            // result from truncating to 0.
            progress?.Report(totalFileSize == 0 ? 100 : (int)(totalBytesTransferred * 100 / totalFileSize));
            return CopyFileCallbackAction.Continue;
        }

        public static void CopyFile(
            FileInfo source,
            FileInfo destination,
            CopyFileFlags options,
            CancellationToken ct,
            IProgress<int> progress = null)
        {
            CopyFile(source, destination, options, CallbackProgressWithCancellation,
                new Tuple<CancellationToken, IProgress<int>>(ct, progress));
        }

        private static void CopyFile(
            FileInfo source, FileInfo destination,
            CopyFileFlags options, CopyFileCallback callback, object state)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (destination == null)
                throw new ArgumentNullException("destination");
            // Rejects any flag bits outside GeneralAll.
            if ((options & (~CopyFileFlags.GeneralAll)) != 0)
                throw new ArgumentOutOfRangeException("options");

            // Make sure we have access to read from the source file and write to the
            // destination file.  The actual CopyFile call may still fail if the caller does
            // not actually have access to the directories in which the files are locataed.
            new FileIOPermission(FileIOPermissionAccess.Read, source.FullName).Demand();
            new FileIOPermission(FileIOPermissionAccess.Write, destination.FullName).Demand();

            // Wrap the CopyFileEx call around our internal static CopyProgressData class.
            // This allows users to run CopyFile methods with their callbacks as well as
            // a specified state.

            NativeMethods.CopyProgressRoutine nativeCallback =
                callback == null ? (NativeMethods.CopyProgressRoutine)null :
                    new CopyProgressData(source, destination, callback, state).CallbackHandler;

            // Nothing here sets this flag during the copy, so cancellation normally comes from the
            // callback returning Cancel, which ends the copy with the error code checked below.
            var pbCancel = false;

            if (!NativeMethods.CopyFileEx(source.FullName, destination.FullName, nativeCallback, IntPtr.Zero, ref pbCancel, options))
            {
                // The parameterless Win32Exception constructor picks up the last Win32 error, so
                // it is created right after the failed CopyFileEx, before other native calls can
                // overwrite that error.
                var ex = new Win32Exception();
                const long COR_E_OPERATIONCANCELED = 1235; // Used by CopyFileEx when a callback cancelled the copy
                if (pbCancel || ex.NativeErrorCode == COR_E_OPERATIONCANCELED)
                {
                    throw new OperationCanceledException(ex.Message);
                }
                // Other failures become an IOException carrying the native message and an HRESULT
                // converted from the Win32 code.
                throw new IOException(ex.Message, Win32Errors.GetHRFromWin32Error((uint)ex.NativeErrorCode));
            }
        }

        /// <summary>
        /// Adapts the user's five-argument CopyFileCallback to the nine-argument native progress
        /// routine, carrying the source, destination and state that the native call doesn't supply.
        /// </summary>
        private class CopyProgressData
        {
            private readonly FileInfo _source;
            private readonly FileInfo _destination;
            private readonly CopyFileCallback _callback;
            private readonly object _state;

            public CopyProgressData(FileInfo source, FileInfo destination, CopyFileCallback callback, object state)
            {
                _source = source;
                _destination = destination;
                _callback = callback;
                _state = state;
            }

            public CopyFileCallbackAction CallbackHandler(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred, uint streamNumber, NativeMethods.CopyProgressCallbackReason callbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data)
            {
                Debug.Assert(_callback != null, "_callback must not be null or else we wouldn't be in this callback");
                return _callback(_source, _destination, _state, totalFileSize, totalBytesTransferred);
            }
        }
    }
}
