/*
 * Sets up the project database during package installation and writes its connection string into
 * the applications' config files. Install takes the data source either from a parsed string or,
 * interactively, from a SQL instance dialog. CheckCreateDatabase looks for the fixed database name
 * on the server and runs the embedded script through CreateDb when it is missing.
 * ApplyConnectionSettings then rewrites connectionStrings in each config file next to the
 * assembly. Diagnostic text is captured by an in-memory listener and shown in Yes/No error boxes.
 * In silent mode no dialogs appear and most failures surface as exceptions.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.Installer;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.RulesManagement.Install
{
    /// <summary>
    /// Holds the options for one installer run; Install is the entry point, and every other
    /// instance method is reached from it.
    /// </summary>
    public class DBInstaller
    {
        /// <summary>
        /// Account to impersonate while the SQL instance dialog is open; an empty name skips
        /// impersonation.
        /// </summary>
        string UserName = string.Empty;
        string UserPswd = string.Empty;
        /// <summary>
        /// When true, no dialogs are shown, and a missing or unparsable data source throws instead
        /// of prompting.
        /// </summary>
        bool IsSilentMode;
        string DataSourceString = string.Empty;
        /// <summary>
        /// Install clears this when the data source names the CE provider, which keeps the SQL
        /// instance dialog from opening.
        /// </summary>
        bool UseSQLInstance;

        public DBInstaller(string userName, string userPswd, bool isSilentMode, string dataSourceString, bool useSQLInstance)
        { 
            UserName = userName;
            UserPswd = userPswd;
            IsSilentMode = isSilentMode;
            DataSourceString = dataSourceString;
            UseSQLInstance = useSQLInstance;
        }

        public void Install()
        {
            // FindWindow returns a zero handle when no installer dialog of that class is open, and
            // the wrapper is then an owner with no window.
            WindowWrapper window = new WindowWrapper(NativeMethods.FindWindow("MsiDialogCloseClass", null));

            Logger.Writer.ResetSources();

            // The in-memory listener is the only listener on this source, so GetText holds just
            // the diagnostic text to append to error boxes; Critical lets only critical-level
            // events through.
            TraceSource diagTrace = new TraceSource("Diagnostic", SourceLevels.Critical);
            SetupDiagTraceListener diagTraceListener = new SetupDiagTraceListener();
            diagTrace.Listeners.Clear();
            diagTrace.Listeners.Add(diagTraceListener);

            Logger.Writer.AddSource(diagTrace);

            bool isDataSourceSet = false;

            // mofcomp compiles settingsObject.mof from this assembly's directory into the
            // root\virtualization\v2 WMI namespace; the process starts without a window and is not
            // waited on, so it runs alongside the database steps below.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo("mofcomp.exe", "-N:root\\virtualization\\v2 settingsObject.mof");

            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            processInfo.WorkingDirectory = dir;
            proc = System.Diagnostics.Process.Start(processInfo);

            if (!string.IsNullOrEmpty(DataSourceString))
            {
                try
                {
                    // A parse failure throws ArgumentException before isDataSourceSet is set, so
                    // the later checks still treat the data source as absent.
                    DatabaseConnectionSettings connectionInfo = ParseDataSourceString(DataSourceString);
                    isDataSourceSet = true;

                    if (string.Compare(connectionInfo.Provider, "System.Data.SqlServerCe.4.0", true) == 0)
                    {
                        // With the CE provider no database is created and no config file is
                        // rewritten here.
                        UseSQLInstance = false;
                    }
                    else
                    {
                        try
                        {
                            // If SQL database is MSDE, installer will have enough rights to initialize database.
                            // Db initializer must be called just once during db initialization on user that will be used by services.
                            CheckCreateDatabase(connectionInfo);
                        }
                        catch (Exception)
                        {
                            // In silent mode a failed check or creation is ignored, and the
                            // settings are still written. CheckDatabaseExists and CreateDb report
                            // failures as OperationCanceledException, so in interactive mode such
                            // a failure passes through the outer handler and ends the install
                            // without an error box.
                            if (!IsSilentMode)
                                throw;
                        }

                        ApplyConnectionSettings(connectionInfo);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (IsSilentMode)
                    {
                        // Silent mode has no user to ask, so any other failure becomes a
                        // cancellation that carries the original exception.
                        throw new OperationCanceledException("Operation was canceled by raised exception.", ex);
                    }
                    else if (ShowError(window, "Can't initialize project database using provided settings.",
                                        "Database Settings", diagTraceListener.GetText()) != DialogResult.Yes)
                    {
                        // Yes continues with whatever was already done. Example: if parsing
                        // succeeded but writing a config file failed and the user picks Yes,
                        // isDataSourceSet is true and the dialog below is skipped.
                        throw new OperationCanceledException();
                    }
                }
            }

            // Examples: silent mode with no DataSource throws here. Interactive mode with no
            // DataSource, or with one whose parse failed before the user chose Yes, opens the
            // dialog if UseSQLInstance is set; otherwise nothing more happens.
            if (IsSilentMode && !isDataSourceSet)
            {
                throw new ArgumentException(string.Format("Parameter {0} is missing. It must be defined for silent installation mode!", "DataSource"));
            }
            else if (!isDataSourceSet && UseSQLInstance)
            {
                FindSQLInstance(diagTraceListener, UserName, UserPswd);
            }
        }

        /// <summary>
        /// Repeats the SQL instance dialog until the database is created and the settings are
        /// written, or the user cancels.
        /// </summary>
        private void FindSQLInstance(SetupDiagTraceListener diagTraceListener, string userName, string userPswd)
        {
            IntPtr token = IntPtr.Zero;
            WindowWrapper window = null;
            
            while (true)
            {
                // Flush empties the captured text, so each error box shows only what was logged
                // during the current attempt.
                diagTraceListener.Flush();

                try
                {
                    SQLInstanceSettingsDlg sqlSettingsDlg = new SQLInstanceSettingsDlg();
                    sqlSettingsDlg.StartPosition = FormStartPosition.CenterScreen;
                    // The installer window is looked up again on each attempt, so the dialog and
                    // the error box get the owner that exists now.
                    window = new WindowWrapper(NativeMethods.FindWindow("MsiDialogCloseClass", null));

                    if (!string.IsNullOrEmpty(userName))
                    {
                        token = UserRights.ImpersonateAsUser(userName, userPswd);

                        // A zero token means impersonation failed; the exception goes to the retry
                        // prompt below.
                        if (token == IntPtr.Zero)
                        {
                            throw new Exception(string.Format("Package installation failed because can't impersonate with user {0}",
                                userName));
                        }
                    }

                    // While the dialog is open the thread runs under the token's identity; leaving
                    // the block reverts it before the database work starts.
                    using (WindowsImpersonationContext wic = WindowsIdentity.Impersonate(token))
                    {
                        if (sqlSettingsDlg.ShowDialog(window) != DialogResult.OK)
                        {
                            // Closing the dialog without OK ends both the loop and the install
                            // through the rethrow below.
                            throw new OperationCanceledException();
                        }
                    }

                    UserRights.CloseToken(token);

                    DatabaseConnectionSettings connectionInfo = sqlSettingsDlg.DBConnectonSettings;

                    CheckCreateDatabase(connectionInfo);

                    ApplyConnectionSettings(connectionInfo);
                }
                catch (OperationCanceledException)
                {
                    // Besides a dismissed dialog, CheckDatabaseExists and CreateDb report their
                    // failures as this type, so those failures end the loop instead of offering a
                    // retry.
                    throw;
                }
                catch
                {
                    if (ShowError(window, "Can't initialize project database using provided settings.",
                        "Project Setup", diagTraceListener.GetText()) != DialogResult.Yes)
                    {
                        throw new OperationCanceledException();
                    }

                    // Yes shows the dialog again, with the captured text emptied at the top of the
                    // loop.
                    continue;
                }

                // Reached only after the database exists and the config files have been updated.
                break;
            }
        }


        /// <summary>
        /// Runs under a non-system identity. Revert runs even when an exception is thrown.
        /// </summary>
        void CheckCreateDatabase(DatabaseConnectionSettings connectionInfo)
        {
            UserRights.ImpersonateAsNonSystem();

            try
            {
                // Creation happens only when no server database has this exact name; an existing
                // database is left as is, and the script is not run again.
                if (!CheckDatabaseExists(connectionInfo, "vFirewall"))
                {
                    CreateDb(connectionInfo, false);
                }
            }
            finally
            {
                UserRights.Revert();
            }
        }


        /// <summary>
        /// Opens a connection to the server's master database with the provider named in the
        /// settings and hands it to the overload below. Any failure propagates, so the method
        /// returns true or throws, never false.
        /// </summary>
        public static bool CreateDb(DatabaseConnectionSettings connectionInfo, bool isSQLCE)
        {
            bool result = false;

            DbConnection masterConnection = null;

            try
            {
                DbProviderFactory df = DbProviderFactories.GetFactory(connectionInfo.Provider);
                masterConnection = df.CreateConnection();
                masterConnection.ConnectionString = InstallDatabaseHelper.GetConnectionString(connectionInfo, "master");

                masterConnection.Open();

                CreateDb(masterConnection, isSQLCE);

                masterConnection.Close();

                result = true;
            }
            finally
            {
                if (masterConnection != null)
                {
                    masterConnection.Dispose();
                }
            }

            return result;
        }


        /// <summary>
        /// Runs the embedded SQL script resource from this class's namespace over the given open
        /// connection, one chunk at a time. Every failure, including a missing resource, is
        /// rethrown as OperationCanceledException.
        /// </summary>
        public static bool CreateDb(DbConnection masterConnection, bool isSQLCE)
        {
            bool result = false;

            StreamReader reader = null;

            try
            {
                reader = new StreamReader(Assembly.GetAssembly(typeof(DBInstaller)).GetManifestResourceStream(typeof(DBInstaller).Namespace + ".Script.vFW.sql"));
                StringBuilder dbCreateScript = new StringBuilder(reader.ReadToEnd());
                reader.Close();

                String createScript = dbCreateScript.ToString();
                int prevPos = 0;
                int nextPos = 0;
                string sep = Environment.NewLine + "GO";
                int sepLength = sep.Length;

                // The loop stops when no further separator is found, so text after the last
                // separator is never executed. Example: "A\r\nGO\r\nB\r\nGO" runs "A", then
                // "\r\nB"; after that prevPos sits at the end and IndexOf returns -1.
                while ((nextPos = createScript.IndexOf(sep, prevPos, StringComparison.OrdinalIgnoreCase)) > prevPos)
                {
                    string command = createScript.Substring(prevPos, nextPos - prevPos);

                    // Don't call CREATE Database and USE on SQL CE database since it the commands are not supported
                    if (!(isSQLCE && (command.Contains("USE ") || command.Contains("CREATE DATABASE "))))
                    {
                        using (DbCommand cmd = masterConnection.CreateCommand())
                        {
                            cmd.Connection = masterConnection;
                            // A timeout of zero means no limit, so long schema steps are not cut
                            // off.
                            cmd.CommandTimeout = 0;
                            cmd.CommandType = CommandType.Text;

                            cmd.CommandText = command;
                            // All chunks share this one connection, so a USE in an earlier chunk
                            // sets the database for the later ones.
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Skips the separator itself; the line break after GO stays at the start of
                    // the next chunk.
                    prevPos = nextPos + sepLength;
                }

                result = true;
            }
            catch (Exception ex)
            {
                throw new OperationCanceledException("Operation canceled because database initialization exception raised.", ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Always connects through SqlClient to the master database, whatever provider the settings
        /// name, and lists the server's databases. The name test is case-sensitive, so a name that
        /// differs only in case counts as absent. Any failure is rethrown as
        /// OperationCanceledException.
        /// </summary>
        public static bool CheckDatabaseExists(DatabaseConnectionSettings connectionInfo, string databaseName)
        {
            bool exists = false;
            DbProviderFactory df;
            DbConnection masterConnection = null;
            DbDataReader reader = null;

            try
            {
                df = DbProviderFactories.GetFactory("System.Data.SqlClient");
                masterConnection = df.CreateConnection();
                masterConnection.ConnectionString = InstallDatabaseHelper.GetConnectionString(connectionInfo, "master");

                masterConnection.Open();

                DbCommand cmd = df.CreateCommand();
                cmd.Connection = masterConnection;
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "SELECT NAME FROM sys.sysdatabases";

                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    string name = reader.GetString(0);

                    if (string.Compare(name, databaseName) == 0)
                    {
                        exists = true;
                        break;
                    }
                }

                masterConnection.Close();
            }
            catch (Exception ex)
            {
                throw new OperationCanceledException("Operation canceled because rised exception while connecting to database",
                    ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }

                if (masterConnection != null)
                {
                    masterConnection.Dispose();
                }
            }

            return exists;
        }

        /// <summary>
        /// For each of the two config files that exists next to this assembly, replaces the
        /// connectionStrings section with one holding a single DBConnection entry for the fixed
        /// database over SqlClient. Absent files are skipped without error.
        /// </summary>
        void ApplyConnectionSettings(DatabaseConnectionSettings connectionInfo)
        {
            // Each name is combined with the assembly's directory path.
            string[] filesList =
                {
                    "galtavex.VirtualFirewall.ManagementConsole.exe.config",
                    "galtavex.VirtualFirewall.Manager.exe.config"
                };

            foreach (string fileName in filesList)
            {
                XmlDocument confXml = new XmlDocument();
                string configPath = Path.Combine(new FileInfo(GetType().Assembly.Location).DirectoryName, fileName);

                if (File.Exists(configPath))
                {
                    confXml.Load(configPath);

                    XmlNode connectionStrings = confXml.SelectSingleNode("//connectionStrings");
                    XmlNode parentNode;
                    if (connectionStrings != null)
                    {
                        parentNode = connectionStrings.ParentNode;
                        // The old section is removed whole, so other connection strings in it do
                        // not carry over; the new section goes at the end of the same parent.
                        parentNode.RemoveChild(connectionStrings);
                    }
                    else
                    {
                        // With no existing section, the new one is added under the configuration
                        // element.
                        parentNode = confXml.SelectSingleNode("//configuration");
                    }

                    connectionStrings = confXml.CreateElement("connectionStrings");

                    if (connectionStrings == null)
                        break;

                    parentNode.AppendChild(connectionStrings);

                    parentNode = connectionStrings;

                    XmlNode connectionStringElement = confXml.CreateElement("add");

                    AddAttribute(connectionStringElement, "name", "DBConnection");
                    AddAttribute(connectionStringElement, "providerName", "System.Data.SqlClient");
                    AddAttribute(connectionStringElement, "connectionString",
                        InstallDatabaseHelper.GetConnectionString(connectionInfo, "vFirewall"));

                    parentNode.AppendChild(connectionStringElement);

                    confXml.Save(configPath);
                }
            }
        }

        /// <summary>
        /// Attaches a text-valued attribute and returns false only for a node with no owner
        /// document; callers here ignore the result. Convert.ToString turns null into an empty
        /// string.
        /// </summary>
        static bool AddAttribute(XmlNode element, string name, object value)
        {
            if (element.OwnerDocument == null)
                return false;

            XmlAttribute attribute = element.OwnerDocument.CreateAttribute(name);
            XmlText text = element.OwnerDocument.CreateTextNode(Convert.ToString(value));
            attribute.AppendChild(text);
            element.Attributes.Append(attribute);

            return true;
        }

        /// <summary>
        /// Shows the message, a line break, and then the captured diagnostic text.
        /// </summary>
        DialogResult ShowError(IWin32Window owner, string message, string title, string errorDetails)
        {
            // The box shows Yes and No buttons. Yes lets the callers retry; No cancels.
            return MessageBox.Show(owner, message + Environment.NewLine + errorDetails, title, MessageBoxButtons.YesNo);
        }

        /// <summary>
        /// Accepts "CE", "SQLInstance, &lt;instance&gt;, WinAuth" or "SQLInstance,
        /// &lt;instance&gt;, SQLAuth, &lt;user&gt;[, &lt;password&gt;]", with keywords matched
        /// case-insensitively. Example: "SQLInstance, srv\inst, SQLAuth, user1" gives provider
        /// SqlClient, instance srv\inst, IntegratedSecurity false, user user1 and an empty
        /// password.
        /// </summary>
        DatabaseConnectionSettings ParseDataSourceString(string datasourceString)
        {
            DatabaseConnectionSettings result = new DatabaseConnectionSettings();
            string[] parts = datasourceString.Split(new string[] { ", ", ",", " ,", " , " }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                throw new ArgumentException("Incorrect datasource parameter.");
            }

            // For CE, any further parts are ignored.
            if (string.Compare(parts[0], "CE", true) == 0)
            {
                result.Provider = "System.Data.SqlServerCe.4.0";
                return result;
            }
            else if (string.Compare(parts[0], "SQLInstance", true) == 0)
            {
                result.Provider = "System.Data.SqlClient";

                if (parts.Length < 3)
                {
                    throw new ArgumentException("Incorrect datasource parameter.");
                }
                result.InstanceName = parts[1];
                if (string.Compare(parts[2], "SQLAuth", true) == 0)
                {
                    result.IntegratedSecurity = false;
                    if (parts.Length < 4) 
                    {
                        throw new ArgumentException("Incorrect datasource parameter.");
                    }
                    result.UserName = parts[3];

                    // Parts beyond the fifth are ignored.
                    if (parts.Length > 4)
                        result.Password = parts[4];
                    else
                        result.Password = string.Empty;
                }
                else if (string.Compare(parts[2], "WinAuth", true) == 0)
                {
                    result.IntegratedSecurity = true;
                }
            }
            else
            {
                throw new ArgumentException("Incorrect datasource parameter.");
            }

            return result;
        }

        /// <summary>
        /// Adapts a raw window handle to IWin32Window so it can own forms and message boxes.
        /// </summary>
        class WindowWrapper : IWin32Window
        {
            private IntPtr handle;
            public WindowWrapper(IntPtr handle)            
            {
                this.handle = handle;
            }
            #region IWin32Window Members

            public IntPtr Handle
            {
                get { return this.handle; }
            }
            #endregion
        }
    }
}
