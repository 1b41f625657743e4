namespace LorreTro.FailoverClustering.Enums
{
    /// <summary>
    /// Virtual property payload status.
    /// </summary>
    internal enum VirtualPropertyPayloadStatus
    {
        /// <summary>
        /// None.
        /// </summary>
        None,

        /// <summary>
        /// Fetch is in progress.
        /// </summary>
        Fetching,

        /// <summary>
        /// Payload has been deleted.
        /// </summary>
        Deleted,

        /// <summary>
        /// Payload has been fetched successfully.
        /// </summary>
        Success,

        /// <summary>
        /// An error occurred while fetching the payload.
        /// </summary>
        Error
    }
}
