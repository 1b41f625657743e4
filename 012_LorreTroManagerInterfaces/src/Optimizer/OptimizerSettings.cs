namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// The Dynamic Optimizer's settings as the Hyper-V manager keeps them
    /// (IHyperVManager.OptimizerSettings); the manager fills and reads them.
    /// </summary>
    public class OptimizerSettings
    {
    }
}
