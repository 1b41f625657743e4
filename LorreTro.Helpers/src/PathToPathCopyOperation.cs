/*
 * Declares the callback a file copy calls with both files, a caller's state object, the total size
 * and the bytes moved so far, the action it returns, and the copy flags.
 */
using System;
using System.IO;

namespace LorreTro.Helpers
{
    public delegate CopyFileCallbackAction CopyFileCallback(        
        FileInfo source,
        FileInfo destination,
        object state,
        long totalFileSize,
        long totalBytesTransferred 
    );

    public enum CopyFileCallbackAction : int
    {
        Continue = 0,
        Cancel = 1,
        Stop = 2,
        Quiet = 3
    };

    [Flags]
    public enum CopyFileFlags : uint
    {
        None = 0,
        Default = None,
        FailIfDestinationExists = 1 << 0, // 1
        /// <summary>
        /// An alias with the same value 1 as FailIfDestinationExists, so ToString may give either
        /// name.
        /// </summary>
        FailIfExists = FailIfDestinationExists,
        Restartable = 1 << 1, // 2
        OpenSourceForWrite = 1 << 2, // 4
        AllowDecryptedDestination = 1 << 3, // 8

        /// <summary>
        /// The combined value is 1 | 2 | 8 = 11, so OpenSourceForWrite (4) is not part of it.
        /// </summary>
        GeneralAll = FailIfDestinationExists
            | Restartable
            | AllowDecryptedDestination
    };
}
