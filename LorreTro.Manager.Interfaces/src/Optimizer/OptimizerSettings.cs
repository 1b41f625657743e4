namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// The Dynamic Optimizer's settings as the Hyper-V manager keeps them
    /// (IHyperVManager.OptimizerSettings); the manager fills and reads them, and the Optimizer
    /// service takes them (SetOptions).
    /// </summary>
    public class OptimizerSettings
    {
        /// <summary>
        /// Seconds between two samples of a host (the option OptimizerInterval).
        /// </summary>
        public int Interval { get; set; } = 10;

        /// <summary>
        /// The samples a host's load is averaged over before VMs are moved off it (the option
        /// OptimizerHistory).
        /// </summary>
        public int History { get; set; } = 6;
    }
}
