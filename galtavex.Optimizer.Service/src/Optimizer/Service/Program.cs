using System.ServiceProcess;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Tools;

namespace LorreTro.Optimizer.Service
{
    internal static class Program
    {
        /// <summary>
        /// The service's entry point; the service control manager (mono-service here) starts
        /// OptimizerService. The product's data folder and log are set up first, as the Manager
        /// does.
        /// </summary>
        private static void Main()
        {
            ApplicationData.Init(ProductInfo.GetProductFolderName());
            ProductInfo.ConfigureLogFileName();
            ServiceBase.Run(new OptimizerService());
        }
    }
}
