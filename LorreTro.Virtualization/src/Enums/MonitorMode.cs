namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// The mirror port mode (byte).
    /// </summary>
    public enum MonitorMode : byte
    {
        /// <summary>
        /// Not a monitor port.
        /// </summary>
        None = 0,

        /// <summary>
        /// Destination of Port Mirroring.
        /// </summary>
        Destination = 1,

        /// <summary>
        /// Source of Port Mirroring.
        /// </summary>
        Source = 2
    }
}
