using System;

namespace LorreTro.CommonHelpers.Installer
{
    /// <summary>
    /// The product database chosen at setup: the compact file database
    /// (Provider "System.Data.SqlServerCe.4.0") or a SQL Server instance with Windows or SQL
    /// Server authentication.
    /// </summary>
    public class DatabaseConnectionSettings
    {
        private const string CompactProvider = "System.Data.SqlServerCe.4.0";

        public string Provider { get; set; }

        public string InstanceName { get; set; }

        public bool IntegratedSecurity { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string InitialCatalog { get; set; }

        public bool IsCompact
        {
            get { return string.Compare(Provider, CompactProvider, StringComparison.OrdinalIgnoreCase) == 0; }
        }

        /// <summary>
        /// The package's DataSource property: "CE", "SQLInstance,&lt;instance&gt;,WinAuth" or
        /// "SQLInstance,&lt;instance&gt;,SQLAuth,&lt;user&gt;,&lt;password&gt;", as the database
        /// installer parses it.
        /// </summary>
        public string GetInstallerParameter()
        {
            if (IsCompact)
            {
                return "CE";
            }

            return IntegratedSecurity
                ? string.Format("SQLInstance,{0},WinAuth", InstanceName)
                : string.Format("SQLInstance,{0},SQLAuth,{1},{2}", InstanceName, UserName, Password);
        }

        public override string ToString()
        {
            if (IsCompact)
            {
                return "SQL Server Compact";
            }

            return IntegratedSecurity
                ? string.Format("{0} (Windows Authentication)", InstanceName)
                : string.Format("{0} (SQL Server Authentication, {1})", InstanceName, UserName);
        }
    }
}
