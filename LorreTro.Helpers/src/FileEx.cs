using System;
using System.Threading;
using System.Threading.Tasks;

namespace LorreTro.Helpers
{
    /// <summary>
    ///     Helper methods for working with .NET framework file system.
    /// </summary>
    /// <remarks>
    ///     These methods are about classes from <see cref="System.IO" /> namespace.
    /// </remarks>
    public static class FileEx
    {
        /// <overloads>
        ///     Copies an existing file to a new file. Overwriting a file of the same name is not allowed.
        /// </overloads>
        /// <summary>
        ///     Asynchronously copies an existing file to a new file.
        /// </summary>
        /// <param name="sourceFileName">The source file to copy.</param>
        /// <param name="destFileName">The destination for the file.</param>
        /// <returns>A task that will complete when the file has been copied.</returns>
        public static Task CopyAsync(string sourceFileName, string destFileName)
        {
            return CopyAsync(sourceFileName, destFileName, CancellationToken.None);
        }


        /// <summary>
        ///     Asynchronously creates a copy of a disk file.
        /// </summary>
        /// <param name="sourceFileName">The source file to copy.</param>
        /// <param name="destFileName">The destination for the file.</param>
        /// <param name="token">A cancellation token used to abort the asynchronous copy operation.</param>
        /// <returns>A task that will complete when the file has been copied.</returns>
        public static Task CopyAsync(string sourceFileName, string destFileName, CancellationToken token)
        {
            return CopyAsync(sourceFileName, destFileName, token, null);
        }


        /// <summary>
        ///     Asynchronously creates a copy of a disk file, with progress updates as the file is copied.
        /// </summary>
        /// <param name="sourceFileName">The source file to copy.</param>
        /// <param name="destFileName">The destination for the file.</param>
        /// <param name="progress">The instance that should be reported with updated percentages as the file is copied.</param>
        /// <returns>A task that will complete when the file has been copied.</returns>
        /// <remarks>
        ///     Progress reports a value between 0 and 100 inclusive.
        /// </remarks>
        public static Task CopyAsync(string sourceFileName, string destFileName, IProgress<double> progress)
        {
             return CopyAsync(sourceFileName, destFileName, CancellationToken.None, progress);
        }


        /// <summary>
        ///     Asynchronously creates a copy of a disk file, with progress updates as the file is copied.
        /// </summary>
        /// <param name="sourceFileName">The source file to copy.</param>
        /// <param name="destFileName">The destination for the file.</param>
        /// <param name="token">
        ///     A cancellation token used to abort the asynchronous copy operation.
        /// </param>
        /// <param name="progress">
        ///     The instance that should be reported with updated percentages as the file is copied.
        /// </param>
        /// <returns>A task that will complete when the file has been copied.</returns>
        /// <remarks>
        ///     Progress reports a value between 0 and 100 inclusive.
        /// </remarks>
        public static Task CopyAsync(
            string sourceFileName, string destFileName, CancellationToken token, IProgress<double> progress)
        {
            // Receives byte counts from CopyFileEx and turns them into a percentage for the
            // caller's progress instance.
            NativeMethods.CopyProgressRoutine copyProgressHandler;

            if (progress != null)
            {
                // Example: transferred 512 of total 2048 reports 25.0; the cast to double keeps
                // the division from truncating to 0.
                copyProgressHandler =
                    (total, transferred,
                        streamSize, streamByteTrans, dwStreamNumber,
                        reason, hSourceFile, hDestinationFile, lpData)
                        =>
                    {
                        progress.Report(transferred / (double)total * 100.0);

                        // Reporting never stops the copy; cancellation goes only through pbCancel.
                        return CopyFileCallbackAction.Continue;
                    };
            }
            else
                copyProgressHandler = EmptyCopyProgressHandler;

            // CopyFileEx polls this flag by reference during the copy, so setting it to true from
            // the token callback aborts the copy in progress.
            bool pbCancel = false;

            // Throws before the registration and before queuing any work when the token is already
            // cancelled.
            token.ThrowIfCancellationRequested();

            // The lambda captures pbCancel, so the registration writes into the same variable that
            // is later passed by ref to CopyFileEx.
            CancellationTokenRegistration ctr = token.Register(() => { pbCancel = true; });

            return Task.Run(() =>
            {
                try
                {
                    // A copy aborted by pbCancel surfaces through the token check on the next line;
                    // any other failure is raised from the native error afterwards.
                    bool copied = NativeMethods.CopyFileEx(
                        sourceFileName, destFileName,
                        copyProgressHandler, IntPtr.Zero, ref pbCancel,
                        CopyFileFlags.Restartable | CopyFileFlags.FailIfExists);
                    // Turns an aborted copy into a cancelled task instead of a silent return.
                    token.ThrowIfCancellationRequested();
                    if (!copied)
                        throw new System.ComponentModel.Win32Exception();
                }
                finally
                {
                    // Ensure our continuous cancellation callback is not kept registered
                    ctr.Dispose();
                }
            }, token);
        }

        /// <summary>
        /// Used when no progress is wanted, so CopyFileEx always gets a routine that keeps the copy
        /// going.
        /// </summary>
        private static CopyFileCallbackAction EmptyCopyProgressHandler(
            long total, long transferred, long streamSize, long streamByteTrans, uint dwStreamNumber,
            NativeMethods.CopyProgressCallbackReason reason, IntPtr hSourceFile, IntPtr hDestinationFile,
            IntPtr lpData)
        {
            return CopyFileCallbackAction.Continue;
        }
    }
}
