using System.IO;

using LorreTro.VirtualFirewall;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

using LorreTro.RulesManagement;
using Microsoft.Win32;

namespace LorreTro.VirtualFirewall.Helpers
{
    public static class Configurator
    {
        private const string SqlCEPath = @"SOFTWARE\Microsoft\Microsoft SQL Server Compact Edition\v4.0";

        public static string DatabaseFilePath
        {
            get { return DatabaseConfigurator.DatabaseFilePath; }
        }
        
        /// <summary>
        /// Opens and closes one connection so that a misconfigured database or provider throws
        /// here. The caller handles the exception.
        /// </summary>
        public static void CheckDatabaseAccess()
        {
            System.Data.Common.DbProviderFactory factory;
            factory = System.Data.Common.DbProviderFactories.GetFactory(DatabaseConfigurator.ProviderName);

            System.Data.Common.DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = DatabaseConfigurator.ConnectionString;
            conn.Open();
            conn.Close();
        }
        
#if SQLCE_CHECK
        // Out of the build: nothing calls it, and the Wow64 registry helper it needs is in no part.
        /// <summary>
        /// The key is opened through the Wow64 helper so that the check can find the registry entry
        /// from either process bitness.
        /// </summary>
        public static bool IsSqlCEInstalled()
        {
            using (RegistryKey key = CommonHelpers.RegistryKeyExtensions.Wow64OpenSubKey(Registry.LocalMachine, SqlCEPath))
            {
                return key != null;
            }
        }
#endif

        public static string AssemblyPath
        {
            get
            {
                return Path.GetDirectoryName(typeof (Configurator).Assembly.Location);
            }
        }

    }
}
