namespace LorreTro.FailoverClustering.Enums
{
    /// <summary>
    /// Cluster WMI error type.
    /// </summary>
    internal enum ClusterWmiErrorType
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        Other,
        /// <summary>
        /// Win32.
        /// </summary>
        Win32,
        /// <summary>
        /// COM.
        /// </summary>
        Com,
        /// <summary>
        /// VM related.
        /// </summary>
        VirtualMachine
    }
}
