/*
 * Resolves the database connection details. The settings are read once, from the configuration of
 * a manager executable beside this assembly. ProviderName and ConnectionString fall back to a SQL
 * Server Compact 4.0 provider and a local database file when the settings are missing or reading
 * them throws. IsCompactEngine compares the resolved provider name with that default.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using System.Globalization;

namespace LorreTro.RulesManagement
{
  public static class DatabaseConfigurator
  {
    public const string ConnectionName = "DBConnection";
    public const string SqlCeVersion = "4.0";

    private const string DatabaseFileName = "vFW.sdf";

    private static bool ConnectionSettingsParsed = false;
    private static ConnectionStringSettings _ConnectionSettings = null;
    public static ConnectionStringSettings ConnectionSettings
    {
      get
      {
        // The flag is set only after a successful read, so a missing entry (a null result) is
        // cached and not looked up again. A throw from OpenExeConfiguration leaves the flag false,
        // and the next access tries again.
        if (!ConnectionSettingsParsed)
        {
          string manageFilePath = Path.Combine(
            Path.GetDirectoryName(typeof(DatabaseConfigurator).Assembly.Location), "galtavex.VirtualFirewall.Manager.exe");
          System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(manageFilePath);
          _ConnectionSettings = config.ConnectionStrings.ConnectionStrings[ConnectionName];
          ConnectionSettingsParsed = true;
        }
        return _ConnectionSettings;
      }
    }

    public static string ProviderName
    {
      get
      {
        // This default applies when no DBConnection entry exists or reading the configuration
        // throws, since the catch swallows the error.
        string result = "System.Data.SqlServerCe." + SqlCeVersion;
        try
        {
          if (ConnectionSettings != null)
            result = ConnectionSettings.ProviderName;
        }
        catch { }
        return result;
      }
    }

    public static bool IsCompactEngine
    {
      get
      {
        // The comparison ignores case, so a configured provider written in different letter case
        // still counts as the compact engine.
        return String.Compare(ProviderName, "System.Data.SqlServerCe." + SqlCeVersion, true) == 0;
      }
    }

    public static string DatabaseFilePath
    {
      get
      { 
        // Uses the directory of whichever assembly called this getter, not necessarily this
        // class's own assembly.
        return Path.Combine(
          Path.GetDirectoryName(Assembly.GetCallingAssembly().Location),
          DatabaseFileName);
      }
    }

    public static string ConnectionString
    {
      get
      {
        // A configured connection string replaces this file-based default completely.
        string result = String.Format(CultureInfo.InvariantCulture, "Data Source={0}", DatabaseFilePath);
        try
        {
          if (ConnectionSettings != null)
            result = ConnectionSettings.ConnectionString;
        }
        catch { }
        return
          result;
      }
    }
  }
}
