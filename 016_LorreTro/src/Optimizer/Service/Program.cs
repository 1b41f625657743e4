using System.ServiceProcess;

namespace LorreTro.Optimizer.Service
{
    internal static class Program
    {
        /// <summary>
        /// The service's entry point; the service control manager (mono-service here) starts
        /// OptimizerService.
        /// </summary>
        private static void Main()
        {
            ServiceBase.Run(new OptimizerService());
        }
    }
}
