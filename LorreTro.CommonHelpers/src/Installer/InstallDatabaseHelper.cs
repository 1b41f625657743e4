using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.CommonHelpers.Installer
{
    /// <summary>
    /// Connection strings and connection checks for a SQL Server instance chosen at setup.
    /// </summary>
    public static class InstallDatabaseHelper
    {
        /// <summary>
        /// SQL Server connection string for the given database of the instance, with the
        /// settings' authentication.
        /// </summary>
        public static string GetConnectionString(DatabaseConnectionSettings settings, string database)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = settings.InstanceName;
            builder.InitialCatalog = database;
            builder.IntegratedSecurity = settings.IntegratedSecurity;
            if (!settings.IntegratedSecurity)
            {
                builder.UserID = settings.UserName ?? string.Empty;
                builder.Password = settings.Password ?? string.Empty;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Opens and closes a connection to the instance's master database through the settings'
        /// provider; any failure is logged and gives false.
        /// </summary>
        public static bool TestConnection(DatabaseConnectionSettings settings)
        {
            try
            {
                DbProviderFactory factory = DbProviderFactories.GetFactory(settings.Provider);
                using (DbConnection connection = factory.CreateConnection())
                {
                    connection.ConnectionString = GetConnectionString(settings, "master");
                    connection.Open();
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Can't connect to {0}: {1}", settings.InstanceName, ex.Message),
                    "Diagnostic", TraceEventType.Warning);
                return false;
            }
        }
    }
}
