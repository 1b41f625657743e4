namespace LorreTro.Scanner
{
    /// <summary>
    /// The figures of one network interface or physical disk: its name, its usage (a fraction of
    /// the bandwidth for a network interface, MiB/s for a disk) and its queue length.
    /// </summary>
    public struct UnitPerformanceDetails
    {
        public string Name;

        public float Usage;

        public float QueueLength;
    }
}
