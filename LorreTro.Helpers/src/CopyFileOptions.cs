namespace LorreTro.Helpers
{
    using System;

    /// <summary>
    /// Options for <see cref="Files.CopyWin32Stream" /> method.
    /// </summary>
    [Flags]
    public enum CopyFileOptions
    {
        /// <summary>Default.</summary>
        None = 0,
        /// <summary>Fail if destination file already exists.</summary>
        FailIfDestinationExists = 0x01,
        /// <summary>Allow restartable copy.</summary>
        Restartable = 0x02,
        /// <summary>Allow non-encrypted destination on the encrypted source.</summary>
        AllowDecryptedDestination = 0x08,

        /// <summary>Allow all options to be set.</summary>
        All = FailIfDestinationExists
            | Restartable
            | AllowDecryptedDestination
    }
}
