using System.IO;
using System.Reflection;

namespace LorreTro.PSAdapter
{
    /// <summary>
    /// The PowerShell scripts of this assembly, embedded from Resources\*.ps1 and read as they are
    /// (a script that takes appended parameters ends without a line break).
    /// </summary>
    internal static class Resources
    {
        internal static string SetWsManScript => Read(nameof(SetWsManScript));

        internal static string CheckImportModuleFunctionScript => Read(nameof(CheckImportModuleFunctionScript));

        internal static string GetManagementNetworkConnections => Read(nameof(GetManagementNetworkConnections));

        internal static string AddHyperVReplicaBrokerScript => Read(nameof(AddHyperVReplicaBrokerScript));

        internal static string CheckInstallFailoverClusteringFunctionScript => Read(nameof(CheckInstallFailoverClusteringFunctionScript));

        internal static string HostAndVmPerformance => Read(nameof(HostAndVmPerformance));

        internal static string StartProcessAndWait => Read(nameof(StartProcessAndWait));

        private static string Read(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("LorreTro.PSAdapter.Resources." + name + ".ps1"))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
