/*
 * Windows Installer custom actions for a setup that finds an earlier install, checks Windows and
 * SQL Server credentials, and writes database, service-address and app-settings values into the
 * installed program's .config files. Immediate actions read and set session properties during the
 * UI sequence. Deferred actions read only session.CustomActionData and edit files under the
 * install location. Values pass between them through installer properties such as DATABASE_SERVER,
 * CONNECTIONSTRING and SERVICEPATH, so an action that sets a property must run before the action
 * that consumes it. Each XML helper reloads its config file from disk, and only the action that
 * edits the document saves it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.EntityClient;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using LorreTro.Helpers;
using LorreTro.HyperVManager;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.WMI;
using log4net;
using log4net.Core;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using View = Microsoft.Deployment.WindowsInstaller.View;

namespace Installators
{
	/// <summary>
	/// Every member is static, so state carried from one custom action call to the next lives in
	/// installer properties, apart from _entityConnStrBuilder.
	/// </summary>
	public static class CustomActionCheck
	{
		/// <summary>
		/// Used as the Initial Catalog in the SQL Server connection string and as the Entity
		/// Framework metadata resource name for providers other than SQLite.
		/// </summary>
		private const string DatabaseName = "Antivirus";
		private const string PreviousInstallationDirPropertyName = "PREVIOUSINSTALLATIONDIR";
		private const string LicenseIsValidPropertyName = "LicenseIsValid";
		private const string KeyComponentGuidPropertyName = "KEYCOMPONENTGUID";
		private const string ConfigFileNamePropertyName = "CONFIGFILENAME";
		private const string NewFeaturesPropertyName = "NEWFEATURES";
		private const string HostExistPropertyName = "HOSTEXIST";
		private const string DatabaseLocationPropertyName = "DATABASELOCATION";
		private const string DatabaseServerPropertyName = "DATABASE_SERVER";
		private const string ImpersonatePropertyName = "IMPERSONATE";
		/// <summary>
		/// Depending on the action that set it, this property holds either a full provider name or
		/// the short "SQL"/"SQLite" value.
		/// </summary>
		private const string ProviderPropertyName = "DB";
		private const string WinLoginPropertyName = "WINLOGIN";
		private const string WinPasswordPropertyName = "WINPASS";
		private const string IsValidWinPropertyName = "isValidWin";
		private const string SqlLoginPropertyName = "SQLName";
		private const string SqlPasswordPropertyName = "SQLPass";
		private const string IsValidSqlPropertyName = "isValidSQL";
		private const string AuthenticationPropertyName = "AUTHENTICATION";
		private const string LoginPropertyName = "LOGIN";
		private const string PasswordPropertyName = "PASS";
		/// <summary>
		/// The two values stored in AUTHENTICATION; ConfigureMonitorDatabaseConnection treats
		/// anything other than WinAuth as SQL authentication.
		/// </summary>
		private const string AuthenticationWinAuth = "WinAuth";
		private const string AuthenticationSqlAuth = "SQLAuth";
		private const string SourceDirPropertyName = "SOURCEDIR";
		private const string ConnectionStringPropertyName = "CONNECTIONSTRING";
		private const string SqlConnectionErrorPropertyName = "SQLCONNECTIONERROR";
		private const string InstallLocationPropertyName = "INSTALLLOCATION";
		private const string PathVariableName = "PATH";
		private const string ManagementAddressPropertyName = "MNGADDRESS";
		private const string IsValidAddressPropertyName = "ISVALIDADDRESS";
		private const string ServicePathPropertyName = "SERVICEPATH";
		private const string DcInfoServicePathPropertyName = "DCINFOSERVICEPATH";
		/// <summary>
		/// Relative path: GetServiceModelClientEnpointNodes prefixes it with "/configuration/".
		/// </summary>
		private const string ServiceModelClientEndpointNodeName = "system.serviceModel/client/endpoint";
		/// <summary>
		/// Absolute XPath passed to GetFirstNodeByPath; only the first matching add element is read
		/// or rewritten.
		/// </summary>
		private const string ConnectionStringNodeName = "/configuration/connectionStrings/add";
		private const string ConnectionStringAttributeName = "connectionString";
		private const string NameAttributeName = "name";
		private const string AddressAttributeName = "address";
		private const string NetTcpPrefix = "net.tcp://";
		/// <summary>
		/// Absolute XPath for appSettings entries; the agent-config actions match on the key
		/// attribute and skip entries with other keys.
		/// </summary>
		private const string AppSettingsNodeName = "/configuration/appSettings/add";
		private const string KeyAttributeName = "key";
		private const string ValueAttributeName = "value";
		private const string ManagementServerPropertyName = "MANAGEMENT_SERVER";
		private const string AppSettingsKeyManagementServiceName = "ManagementServiceName";
		private const string AppSettingsKey59Manager = "59Manager";
		private const string SqlProviderShortName = "SQL";
		private const string SQLiteProviderShortName = "SQLite";
		private const string SystemOrUserPropertyName = "SYSTEMORUSER";
		private const string SystemValueName = "System";
		private const string UserValueName = "User";

		/// <summary>
		/// Logger shared by all actions; some actions write to both this log and the MSI session
		/// log.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Written by SetPreviousManagementServiceDatabaseConectionProperties when the existing
		/// config has a non-blank connection string, and read within that same call.
		/// </summary>
		private static EntityConnectionStringBuilder _entityConnStrBuilder;

		/// <summary>
		/// Runs once, before the first member of the class is used, so the log file name is set
		/// before any custom action body runs.
		/// </summary>
		static CustomActionCheck()
		{
			// Configure path to the logging file
			LorreTro.Manager.Tools.ProductInfo.ConfigureLogFileName("galtavex.Setup.txt");
		}

		/// <summary>
		/// Sets isValidWin to "1" only when an Impersonator can be created for WINLOGIN/WINPASS.
		/// Every exception is swallowed and leaves "0". The action returns Success either way, so
		/// the dialog logic must read the property.
		/// </summary>
		[CustomAction]
		public static ActionResult CheckWin(Session session)
		{
			session.Log("Begin CheckWin");

			session[IsValidWinPropertyName] = "0";
			if (!string.IsNullOrEmpty(session[WinLoginPropertyName]))
			{
				try
				{
					if (!session[WinLoginPropertyName].Contains(Path.DirectorySeparatorChar))
					{
						session[WinLoginPropertyName] = Environment.UserDomainName + Path.DirectorySeparatorChar + session[WinLoginPropertyName];
					}

					// The impersonation scope is disposed right away; it is opened only to see
					// whether the logon call throws.
					using (new Impersonator(session[WinLoginPropertyName], session[WinPasswordPropertyName].ToSecureString(), LogonHelper.LogonType.NEW_CREDENTIALS))
					{
						session[IsValidWinPropertyName] = "1";
					}
				}
				catch { }
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Wrappers for the two dialog choices; the current method name is passed only for log
		/// text.
		/// </summary>
		[CustomAction]
		public static ActionResult CheckSQLConnectionSqlAuth(Session session)
		{
			return CheckSqlConnection(session, MethodBase.GetCurrentMethod().Name, false);
		}

		[CustomAction]
		public static ActionResult CheckSQLConnectionWinAuth(Session session)
		{
			return CheckSqlConnection(session, MethodBase.GetCurrentMethod().Name, true);
		}

		/// <summary>
		/// Reset isValidSQL to "0", then try to open a connection to the server. On success, set it
		/// to "1" and store an Entity Framework connection string in CONNECTIONSTRING. Connection
		/// failures land in the inner catch, which stores a message naming the server and account.
		/// Failures while reading properties land in the outer catch, which stores only the raw
		/// error text. The action always returns Success.
		/// </summary>
		private static ActionResult CheckSqlConnection(Session session, string funcName, bool winAuth)
		{
			Log.InfoFormat("Begin custom action {0}", funcName);
			try
			{
				SetStatusMessage(session, "Check SQL connection");

				session[IsValidSqlPropertyName] = "0";

				string winLogin = session[WinLoginPropertyName];
				string winPassword = session[WinPasswordPropertyName];
				// For Windows authentication the SQL credentials are null, which makes
				// CreateConnectionString use Integrated Security.
				string sqlLogin = winAuth ? null : session[SqlLoginPropertyName];
				string sqlPassword = winAuth ? null : session[SqlPasswordPropertyName];

				string databaseServer = session[DatabaseServerPropertyName];
				// An empty value counts as false; Convert.ToBoolean throws on other text than
				// "True"/"False"; the outer catch then stores only the raw error.
				bool impersonate = !string.IsNullOrEmpty(session[ImpersonatePropertyName]) && Convert.ToBoolean(session[ImpersonatePropertyName]);

				// Text used both for logging and for the error shown to the user, naming the
				// account that was tried.
				string userInfo = winAuth
					? string.Format("using current windows account: '{0}'", Utils.GetCurrentUserAccount())
					: string.Format("using sql login: '{0}'", sqlLogin);
				
				try
				{
					Impersonator impersonator = null;

					// Impersonation applies only to Windows authentication with IMPERSONATE true;
					// otherwise impersonator stays null and the using statement below does
					// nothing.
					if (winAuth & impersonate)
					{
						Log.InfoFormat("Impersonate as: {0}", winLogin);
						impersonator = new Impersonator(winLogin, winPassword.ToSecureString(), LogonHelper.LogonType.NEW_CREDENTIALS);
					}

					using (impersonator)
					{
						Log.InfoFormat("{0} to '{1}' {2}", funcName, databaseServer, userInfo);

						// The probe connection has no Initial Catalog, so it succeeds even when
						// the database does not exist yet.
						string connectionSourceString = CreateConnectionString(databaseServer, null, sqlLogin, sqlPassword);
						using (SqlConnection conn = new SqlConnection(connectionSourceString))
						{
							conn.Open();
						}

						// Set before the connection string is built, so a failure in the next two
						// lines still leaves isValidSQL at "1".
						session[IsValidSqlPropertyName] = "1";

						string connectionString = CreateConnectionString(databaseServer, DatabaseName, sqlLogin, sqlPassword);
						// Semicolons are doubled because CustomActionData separates its key=value
						// pairs with ';' and unescapes ";;" back to ';' when the deferred
						// EditConnectionString reads the value.
						session[ConnectionStringPropertyName] = CreateConnectionStringProperty(connectionString, "System.Data.SqlClient").Replace(";", ";;");
					}
				}
				catch (Exception exc)
				{
					string errorMessage = ErrorHelper.GetErrorMessage(exc);
					
					Log.ErrorFormat("Custom action {0} error: {1}", funcName, errorMessage);

					session[SqlConnectionErrorPropertyName] = string.Format(
						"Access to database server '{0}' {1} failed. Error: {2}",
						databaseServer, userInfo, errorMessage);
				}
			}
			catch (Exception exc)
			{
				string errorMessage = ErrorHelper.GetErrorMessage(exc);
				Log.ErrorFormat("Custom action {0} error: {1}", funcName, errorMessage);
				session[SqlConnectionErrorPropertyName] = errorMessage;
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Builds a SqlClient connection string. Example: server "srv\SQLEXPRESS", database
		/// "Antivirus", no login gives "Data Source=srv\SQLEXPRESS;Initial
		/// Catalog=Antivirus;Integrated Security=True;Pooling=False;MultipleActiveResultSets=True".
		/// A blank database name drops Initial Catalog, and a blank login selects integrated
		/// security.
		/// </summary>
		private static string CreateConnectionString(string databaseServer, string databaseName = null, string sqlLogin = null, string sqlPassword = null)
		{
			StringBuilder connectionString = new StringBuilder();
			connectionString.AppendFormat("Data Source={0}", databaseServer);
			if (!string.IsNullOrWhiteSpace(databaseName)) connectionString.AppendFormat(";Initial Catalog={0}", databaseName);
			if (string.IsNullOrWhiteSpace(sqlLogin))
			{
				connectionString.Append(";Integrated Security=True");
			}
			else
			{
				connectionString.Append(";Integrated Security=False;");
				// AppendKeyValuePair quotes a value where needed, so a ';' or quote inside the
				// login or password does not split the string.
				DbConnectionStringBuilder.AppendKeyValuePair(connectionString, "User id", sqlLogin);
				connectionString.Append(";");
				DbConnectionStringBuilder.AppendKeyValuePair(connectionString, "Password", sqlPassword);
			}
			connectionString.Append(";Pooling=False;MultipleActiveResultSets=True");

			// The App=EntityFramework part is added only when ProductInfo.IsManagerPlus() is true.
			if (ProductInfo.IsManagerPlus()) connectionString.Append(";App=EntityFramework");

			return connectionString.ToString();
		}

		/// <summary>
		/// Wraps a provider connection string in Entity Framework form: metadata resources named
		/// after the model, then the provider, then the inner string in double quotes. Quotes
		/// inside the inner string are doubled to stay within that quoted value. SQLite providers
		/// use the "Antivirus.SQLite" model; any other provider uses DatabaseName.
		/// </summary>
		private static string CreateConnectionStringProperty(string connectionString, string providerName = "System.Data.SqlClient")
		{
			string providerMetadata = ProductInfo.IsSqliteProvider(providerName) ? "Antivirus.SQLite" : DatabaseName;

			return string.Format(
				"metadata=res://*/{0}.csdl|res://*/{0}.ssdl|res://*/{0}.msl;Provider={1};Provider Connection String=\"{2}\"",
				providerMetadata,
				providerName,
				connectionString.Replace("\"", "\"\""));
		}

		/// <summary>
		/// Deferred action that grants the log-on-as-a-service right to the account in
		/// CustomActionData. Nothing is done when the login is blank.
		/// </summary>
		[CustomAction]
		public static ActionResult LogonAsServiceRights(Session session)
		{
			session.Log("{0}", MethodBase.GetCurrentMethod().Name);

			if (!string.IsNullOrWhiteSpace(session.CustomActionData[WinLoginPropertyName]))
			{
				using (LsaWrapper lsaWrapper = new LsaWrapper())
					lsaWrapper.AddPrivileges(session.CustomActionData[WinLoginPropertyName], "SeServiceLogonRight");
			}
			return ActionResult.Success;
		}

		/// <summary>
		/// Sets HOSTEXIST to "1" or "0" depending on whether the host MSI sits next to the running
		/// package in SOURCEDIR.
		/// </summary>
		[CustomAction]
		public static ActionResult HostExist(Session session)
		{
			session.Log("{0}", MethodBase.GetCurrentMethod().Name);
			session[HostExistPropertyName] = File.Exists(Path.Combine(session[SourceDirPropertyName], @"59Manager.Plus.Host.WiX.msi")) ? "1" : "0";
			return ActionResult.Success;
		}

		/// <summary>
		/// Deferred action that starts the host MSI through the shell and does not wait for it or
		/// check its result.
		/// </summary>
		[CustomAction]
		public static ActionResult HostInstall(Session session)
		{
			session.Log("{0}", MethodBase.GetCurrentMethod().Name);
			Process.Start(Path.Combine(session.CustomActionData[SourceDirPropertyName], @"59Manager.Plus.Host.WiX.msi"));
			return ActionResult.Success;
		}

		/// <summary>
		/// Immediate-phase form that takes INSTALLLOCATION and CONFIGFILENAME from session
		/// properties.
		/// </summary>
		internal static string GetAppConfigPath(Session session)
		{
			return GetAppConfigPath(session[InstallLocationPropertyName], session[ConfigFileNamePropertyName]);
		}

		/// <summary>
		/// Throws InvalidOperationException when the file is missing. Callers catch it and log it,
		/// return Failure, or ignore it, depending on the action.
		/// </summary>
		private static string GetAppConfigPath(string installLocation, string configFileName)
		{
			string configPath = Path.Combine(installLocation, configFileName);

			if (!File.Exists(configPath))
				throw new InvalidOperationException(string.Format("Can't find configuration file: '{0}'", configPath));

			return configPath;
		}

		/// <summary>
		/// Loads the file and returns the first /configuration/dbConfiguration/connection element.
		/// Throws InvalidOperationException when the document is empty or no such element exists.
		/// </summary>
		private static XmlNode GetDbConnectionNode(string configPath)
		{
			XmlDocument document = new XmlDocument();
			document.Load(configPath);
			if (document.DocumentElement == null)
				throw new InvalidOperationException(string.Format("Can't load configuration file from '{0}'", configPath));

			XmlNodeList connectionNodes = document.DocumentElement.SelectNodes(string.Format(@"/{0}/{1}/{2}", "configuration", "dbConfiguration", "connection"));

			if (connectionNodes == null || connectionNodes.Count == 0)
				throw new InvalidOperationException("Database connection node not found");

			return connectionNodes[0];
		}

		/// <summary>
		/// Returns every client endpoint element; an empty result throws InvalidOperationException
		/// rather than returning an empty list.
		/// </summary>
		private static XmlNodeList GetServiceModelClientEnpointNodes(string configPath)
		{
			XmlDocument document = new XmlDocument();
			document.Load(configPath);
			if (document.DocumentElement == null)
				throw new InvalidOperationException(string.Format("Can't load configuration file from '{0}'", configPath));

			XmlNodeList endpointNodes = document.DocumentElement.SelectNodes(
				string.Format(@"/{0}/{1}", "configuration", ServiceModelClientEndpointNodeName));

			if (endpointNodes == null || endpointNodes.Count == 0)
				throw new InvalidOperationException("Service model client endpoint nodes not found");

			return endpointNodes;
		}

		/// <summary>
		/// Copies the existing console database settings into DB, DATABASE_SERVER, AUTHENTICATION,
		/// LOGIN and PASS so the upgrade dialogs start with the old values. For SQLite only DB is
		/// set. Any error is logged and ignored, leaving the properties as they were.
		/// </summary>
		private static void SetPreviousMonitorDatabaseConectionProperties(Session session)
		{
			try
			{
				session.Log("{0} entered", MethodBase.GetCurrentMethod().Name);

				string configPath = GetAppConfigPath(session);
				XmlNode connectionNode = GetDbConnectionNode(configPath);

				DatabaseConnectionFromXml dbConnection = new DatabaseConnectionFromXml(connectionNode);

				session[ProviderPropertyName] = dbConnection.Provider;
				if (!ProductInfo.IsSqliteProvider(dbConnection.Provider))
				{
					session[DatabaseServerPropertyName] = dbConnection.SqlServer;
					session[AuthenticationPropertyName] = dbConnection.IsWindowsAuthentication ? AuthenticationWinAuth : AuthenticationSqlAuth;
					if (!dbConnection.IsWindowsAuthentication)
					{
						session[LoginPropertyName] = dbConnection.Username;
						session[PasswordPropertyName] = dbConnection.Password;
					}
				}
			}
			catch (Exception exc)
			{
				session.Log("{0} failed. Error: {1}", MethodBase.GetCurrentMethod().Name, exc.Message);
			}
		}

		/// <summary>
		/// Parses the service config's Entity Framework connection string and fills DB,
		/// DATABASE_SERVER, AUTHENTICATION and, for SQL authentication, SQLName/SQLPass. A blank
		/// connection string sets nothing. Errors are only logged.
		/// </summary>
		private static void SetPreviousManagementServiceDatabaseConectionProperties(Session session)
		{
			try
			{
				session.Log("{0} entered", MethodBase.GetCurrentMethod().Name);

				string configPath = GetAppConfigPath(session);
				session.Log(configPath);

				XmlElement connectionStringNode = (XmlElement)GetFirstNodeByPath(configPath, ConnectionStringNodeName);
				string entityConnStr = connectionStringNode.GetAttribute(ConnectionStringAttributeName);

				if (!String.IsNullOrWhiteSpace(entityConnStr))
				{
					_entityConnStrBuilder = new EntityConnectionStringBuilder(entityConnStr);
					string providerName = _entityConnStrBuilder.Provider;

					session[ProviderPropertyName] = providerName;
					session.Log("ProviderPropertyName: {0}", providerName);

					if (!ProductInfo.IsSqliteProvider(providerName))
					{
						// The full provider name stored just above is replaced by the short name
						// that the dialogs compare against.
						session[ProviderPropertyName] = SqlProviderShortName;

						DbConnectionStringBuilder connectionStringBuilder = new DbConnectionStringBuilder();
						connectionStringBuilder.ConnectionString = _entityConnStrBuilder.ProviderConnectionString;

						string databaseServer = connectionStringBuilder["Data Source"] as string;
						bool integratedSecurity;
						// TryParse accepts only "True"/"False" (any case). CreateConnectionString
						// writes exactly these, so such strings read back correctly; a missing or
						// other value leaves integratedSecurity false and selects SQL
						// authentication.
						Boolean.TryParse(connectionStringBuilder["Integrated Security"] as string, out integratedSecurity);

						session[DatabaseServerPropertyName] = databaseServer;
						session[AuthenticationPropertyName] = integratedSecurity ? AuthenticationWinAuth : AuthenticationSqlAuth;
						if (!integratedSecurity)
						{
							session[SqlLoginPropertyName] = connectionStringBuilder["User id"] as string;
							session[SqlPasswordPropertyName] = connectionStringBuilder["Password"] as string;
						}
					}
					else
					{
						session[ProviderPropertyName] = SQLiteProviderShortName;
					}
				} 
			}
			catch (Exception exc)
			{
				session.Log("{0} failed. Error: {1}", MethodBase.GetCurrentMethod().Name, exc.Message);
			}
		}

		/// <summary>
		/// Deferred action that writes the chosen provider, server and credentials into the console
		/// config's dbConfiguration/connection element. For SQLite only the provider attribute
		/// changes. Any error returns Failure, which makes Windows Installer abort the
		/// installation.
		/// </summary>
		[CustomAction]
		public static ActionResult ConfigureMonitorDatabaseConnection(Session session)
		{
			try
			{
				string configPath = GetAppConfigPath(session.CustomActionData[InstallLocationPropertyName],
					"galtavex.Manager.exe.config");
				XmlElement connectionNode = (XmlElement) GetDbConnectionNode(configPath);

				string provider = session.CustomActionData[ProviderPropertyName];

				connectionNode.SetAttribute("provider", provider);

				if (!ProductInfo.IsSqliteProvider(provider))
				{
					connectionNode.SetAttribute("databaseServer",
						session.CustomActionData[DatabaseServerPropertyName]);
					if (session.CustomActionData[AuthenticationPropertyName] == AuthenticationWinAuth)
					{
						connectionNode.SetAttribute("windowsAuthentication", true.ToString());
					}
					else
					{
						connectionNode.SetAttribute("windowsAuthentication", false.ToString());
						connectionNode.SetAttribute("login", session.CustomActionData[LoginPropertyName]);
						connectionNode.SetAttribute("pass", session.CustomActionData[PasswordPropertyName]);
					}
				}

				// The document is saved only after every attribute is set, so a failure above
				// leaves the file on disk unchanged.
				connectionNode.OwnerDocument?.Save(configPath);
			}
			catch (Exception exc)
			{
				string errorMessage = string.Format("{0} failed. Error: {1}", MethodBase.GetCurrentMethod().Name, exc.Message);
				session.Log(errorMessage);
				Log.Error(errorMessage, exc);
				return ActionResult.Failure;
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Not marked as a custom action; UpgradeFromPrevious calls it. Looks up the management
		/// service through WMI by name. LocalSystem (any case) sets SYSTEMORUSER to System; any
		/// other account sets User and copies the account into WINLOGIN. When the service is
		/// absent, nothing changes.
		/// </summary>
		public static void GetServiceAccount(Session session)
		{
			try
			{
				ManagementObject service = WmiHelper.GetFirstOrDefaultWmiObject(WmiHelper.GetLocalScope(WmiConnectionType.WMI),
					"Win32_Service", string.Format("Name='{0}'", "galtavex.Antivirus.ManagementService"));

				if (service != null)
				{
					string startName = (string)service["StartName"];
					session.Log("Service account: {0}", startName);
					if (string.Compare(startName, "LocalSystem", StringComparison.OrdinalIgnoreCase) == 0)
					{
						session[SystemOrUserPropertyName] = SystemValueName;
					}
					else
					{
						session[SystemOrUserPropertyName] = UserValueName;
						session[WinLoginPropertyName] = startName;
					}
				}
			}
			catch (Exception exc)
			{
				string errorMessage = string.Format("{0} failed", MethodBase.GetCurrentMethod().Name);
				session.Log(errorMessage);
				Log.Error(errorMessage, exc);
			}
		}

		/// <summary>
		/// Deferred action that creates the database tables described by the console config's
		/// connection element. For ManagerPlus with a login supplied, it runs under that account;
		/// otherwise it runs under the installer's own identity. The PATH change stays in this
		/// process.
		/// </summary>
		[CustomAction]
		public static ActionResult CreateMonitorDatabase(Session session)
		{
			try
			{
				Log.Info(string.Format("{0} started", MethodBase.GetCurrentMethod().Name));
				SetStatusMessage(session, "Create monitor database");
				string configPath = GetAppConfigPath(session.CustomActionData[InstallLocationPropertyName], "galtavex.Manager.exe.config");

				//Set PATH to location of SQLite dll needed for the Entity Framework operation
				Environment.SetEnvironmentVariable(PathVariableName, Path.Combine(session.CustomActionData[InstallLocationPropertyName], "x64") + ";" + Environment.GetEnvironmentVariable(PathVariableName));

				XmlNode connectionNode = GetDbConnectionNode(configPath);

				Impersonator impersonator = null;

				// A null impersonator is allowed in the using block below, which then disposes
				// nothing.
				if (ProductInfo.IsManagerPlus())
				{
					string login = session.CustomActionData[WinLoginPropertyName];

					if (!string.IsNullOrWhiteSpace(login))
					{
						SecureString password = session.CustomActionData[WinPasswordPropertyName].ToSecureString();
						impersonator = new Impersonator(login, password, LogonHelper.LogonType.NEW_CREDENTIALS);

						Log.InfoFormat("Impersonate as: {0}", login);
					}
				}

				using (impersonator)
				{
					DatabaseConnectionFromXml dbConnection = new DatabaseConnectionFromXml(connectionNode);
					DatabaseOperator.CreateDatabaseTables(dbConnection, readProvider: false);

					Log.Info(string.Format("{0} completed", MethodBase.GetCurrentMethod().Name));
				}
			}
			catch (Exception exc)
			{
				string errorMessage = string.Format("{0} failed. Error: {1}", MethodBase.GetCurrentMethod().Name, ErrorHelper.GetErrorMessage(exc));
				session.Log(errorMessage);
				Log.Error(errorMessage, exc);
				return ActionResult.Failure;
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Adds each server found by NativeMethods.GetServers as a temporary ComboBox row for
		/// DATABASE_SERVER, skipping names already listed there. Any error is logged and shown in a
		/// message box, and the action still returns Success.
		/// </summary>
		[CustomAction]
		public static ActionResult GetSqlServers(Session session)
		{
			try
			{
				SetStatusMessage(session, "GetSqlServers");

				string[] sqlServers = NativeMethods.GetServers();

				IList addedSqlServers = GetTableValues(session, "ComboBox", DatabaseServerPropertyName);

				// Order values for the new rows start at 2 and increase only for rows actually
				// inserted.
				int num = 2;
				foreach (string sqlServer in sqlServers)
				{
					if (addedSqlServers.Contains(sqlServer))
					{
						continue;
					}

					InsertRecord(session, "ComboBox", new object[] { DatabaseServerPropertyName, num, sqlServer, sqlServer });
					num++;
				}

				// The first server found becomes the default only when the user has not already
				// chosen one.
				if (sqlServers.Length > 0 && string.IsNullOrWhiteSpace(session[DatabaseServerPropertyName])) session[DatabaseServerPropertyName] = sqlServers[0];
			}
			catch (Exception exc)
			{
				Log.Error(string.Format("GetSqlServers error: {0}", ErrorHelper.GetErrorMessage(exc)));
				MessageBox.Show("No valid SQL Server (Express) databases found. Please try to enter database name and credentials manually.");
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Reads the Value column of the named table for one property; the result feeds the
		/// duplicate check in GetSqlServers.
		/// </summary>
		private static IList GetTableValues(Session session, string table, string property)
		{
			Database database = session.Database;
			return database.ExecuteQuery("SELECT Value FROM {0} WHERE Property = '{1}'", table, property);
		}

		/// <summary>
		/// Builds the table's own insert statement and adds TEMPORARY, so the row exists only in
		/// this session's in-memory database and is never written to the package. The objects must
		/// follow the table's column order.
		/// </summary>
		private static void InsertRecord(Session session, string table, object[] objects)
		{
			Database database = session.Database;
			string query = database.Tables[table].SqlInsertString + " TEMPORARY";
			View view = database.OpenView(query);
			view.Execute(new Record(objects));
			view.Close();
		}

		/// <summary>
		/// Fills WINLOGIN with the current account only when it is blank, so a value already there
		/// is kept.
		/// </summary>
		[CustomAction]
		public static ActionResult GetCurrentUser(Session session)
		{
			if (string.IsNullOrWhiteSpace(session[WinLoginPropertyName]))
				session[WinLoginPropertyName] = Utils.GetCurrentUserAccount();
			return ActionResult.Success;
		}

		/// <summary>
		/// Builds the Entity Framework string for a SQLite file in DATABASELOCATION, with
		/// semicolons doubled for the same CustomActionData reason as in CheckSqlConnection.
		/// </summary>
		[CustomAction]
		public static ActionResult CreateConnectionStringSQLite(Session session)
		{
			session.Log("CreateConnectionStringSQLite");

			session[ConnectionStringPropertyName] =
				CreateConnectionStringProperty(
						string.Format(@"Data Source={0}",
						Path.Combine(session[DatabaseLocationPropertyName], "59manager.sqlite")),
					"System.Data.SQLite")
					.Replace(";", ";;");

			return ActionResult.Success;
		}

		/// <summary>
		/// Exposes ProductInfo.NewFeaturesEnabled() as NEWFEATURES "1"/"0" for conditions in the
		/// package.
		/// </summary>
		[CustomAction]
		public static ActionResult NewFeaturesCheck(Session session)
		{
			session[NewFeaturesPropertyName] = ProductInfo.NewFeaturesEnabled() ? "1" : "0";
			return ActionResult.Success;
		}

		/// <summary>
		/// Only for the console package: LicenseIsValid becomes "1" when the silent license check
		/// returns an empty status and "0" otherwise. Other packages leave the property untouched.
		/// </summary>
		[CustomAction]
		public static ActionResult BeforeInstallation(Session session)
		{
			if (IsConsoleSetup(session))
			{
				string licenseStatus = ProductInfo.LicenseStatusHelper.GetSilentLicenseStatus();
				session[LicenseIsValidPropertyName] = string.IsNullOrEmpty(licenseStatus) ? "1" : "0";
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Points INSTALLLOCATION at the directory of an earlier install, if the registry has one.
		/// It then loads the old database settings, for the console, or the service account and
		/// database settings, for the management service.
		/// </summary>
		[CustomAction]
		public static ActionResult UpgradeFromPrevious(Session session)
		{
			// An empty or malformed KEYCOMPONENTGUID makes the Guid constructor throw, and that
			// exception leaves this action uncaught.
			string previousDir = DetectPreviousInstallDir(new Guid(session[KeyComponentGuidPropertyName]));
			session.Log("{0}: {1}", PreviousInstallationDirPropertyName, previousDir ?? "Not found");
			if (!String.IsNullOrWhiteSpace(previousDir))
			{
				// Normalises to exactly one trailing separator, e.g. "C:\App" and "C:\App\\" both
				// become "C:\App\".
				previousDir = previousDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				session[PreviousInstallationDirPropertyName] = previousDir;
				session[InstallLocationPropertyName] = previousDir;
			}

			// Must follow the INSTALLLOCATION update above, because both loaders find the config
			// through that property.
			if (IsConsoleSetup(session)) SetPreviousMonitorDatabaseConectionProperties(session);
			else if (IsManagementServiceSetup(session))
			{
				GetServiceAccount(session);
				SetPreviousManagementServiceDatabaseConectionProperties(session);
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Deferred action that sets ManagementServiceName to MANAGEMENT_SERVER and 59Manager to
		/// "True" in the agent config's appSettings, leaving entries with other keys unchanged.
		/// </summary>
		[CustomAction]
		public static ActionResult EditAgentServiceConfig(Session session)
		{
			session.Log("{0} entered", MethodBase.GetCurrentMethod().Name);
			try
			{
				string configPath = GetAppConfigPath(session.CustomActionData[InstallLocationPropertyName],
					session.CustomActionData[ConfigFileNamePropertyName]);
				XmlNodeList appSettingsNodes = GetXmlNodesByPath(configPath, AppSettingsNodeName);

				foreach (XmlElement node in appSettingsNodes)
				{
					switch (node.GetAttribute(KeyAttributeName))
					{
						case AppSettingsKeyManagementServiceName:
							node.SetAttribute(ValueAttributeName, session.CustomActionData[ManagementServerPropertyName]);
							break;
						case AppSettingsKey59Manager:
							node.SetAttribute(ValueAttributeName, true.ToString());
							break;
					}
				}

				// With no appSettings entries there is no document to save and the file is left
				// unchanged.
				XmlDocument document = appSettingsNodes.Count > 0 ? appSettingsNodes[0].OwnerDocument : null;

				if (document != null)
					document.Save(configPath);
			}
			catch (Exception exc)
			{
				string errorMessage = string.Format("{0} failed. Error: {1}", MethodBase.GetCurrentMethod().Name, exc.Message);
				session.Log(errorMessage);
				// A missing config file or empty document (InvalidOperationException) is logged
				// but still reported as Success; other errors fail the action.
				if (!(exc is InvalidOperationException)) return ActionResult.Failure;
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Copies the ManagementServiceName appSetting into MANAGEMENT_SERVER so the dialog shows
		/// the current value. A missing file or XML error returns Failure.
		/// </summary>
		[CustomAction]
		public static ActionResult GetAgentServiceConfig(Session session)
		{
			session.Log("{0} entered", MethodBase.GetCurrentMethod().Name);
			try
			{
				string configPath = GetAppConfigPath(session);
				XmlNodeList appSettingsNodes = GetXmlNodesByPath(configPath, AppSettingsNodeName);

				foreach (XmlElement node in appSettingsNodes)
				{
					switch (node.GetAttribute(KeyAttributeName))
					{
						case AppSettingsKeyManagementServiceName:
							session[ManagementServerPropertyName] = node.GetAttribute(ValueAttributeName);
							break;
					}
				}
			}
			catch (Exception exc)
			{
				string errorMessage = string.Format("{0} failed. Error: {1}", MethodBase.GetCurrentMethod().Name, exc.Message);
				session.Log(errorMessage);
				return ActionResult.Failure;
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Loads the file and runs an absolute XPath against it; the returned list may be empty,
		/// which GetFirstNodeByPath turns into an exception.
		/// </summary>
		private static XmlNodeList GetXmlNodesByPath(string configPath, string nodePath)
		{
			XmlDocument document = new XmlDocument();
			document.Load(configPath);
			if (document.DocumentElement == null)
				throw new InvalidOperationException(string.Format("Can't load configuration file from '{0}'", configPath));

			return document.DocumentElement.SelectNodes(nodePath);
		}

		/// <summary>
		/// Tells the package type from CONFIGFILENAME using a case-insensitive ordinal comparison;
		/// the two checks are exclusive, and other packages match neither.
		/// </summary>
		private static bool IsConsoleSetup(Session session)
		{
			return string.Compare(session[ConfigFileNamePropertyName], "galtavex.Manager.exe.config",
				StringComparison.OrdinalIgnoreCase) == 0;
		}

		private static bool IsManagementServiceSetup(Session session)
		{
			return string.Compare(session[ConfigFileNamePropertyName], "galtavex.Antivirus.ManagementService.exe.config",
				StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// Starts the installed console executable; disposing the Process object releases only the
		/// handle and leaves the program running.
		/// </summary>
		[CustomAction]
		public static ActionResult LaunchApplication(Session session)
		{
			using (Process proc = new Process())
			{
				string appPath = Path.Combine(session[InstallLocationPropertyName], "galtavex.Manager.exe");
				proc.StartInfo.FileName = appPath;
				proc.Start();
			}
			return ActionResult.Success;
		}

		/// <summary>
		/// Writes SERVICEPATH and DCINFOSERVICEPATH into the two named client endpoints and saves
		/// the file. Those properties come from UpdateServiceAddresses, so that action must have
		/// run first, or the addresses are written empty.
		/// </summary>
		[CustomAction]
		public static ActionResult SetServiceAddresses(Session session)
		{
			session.Log("{0} entered", MethodBase.GetCurrentMethod().Name);
			try
			{
				SetStatusMessage(session, "Set service addresses");
				string configPath = GetAppConfigPath(session);
				XmlNodeList endpointNodes = GetServiceModelClientEnpointNodes(configPath);

				foreach (XmlElement node in endpointNodes)
				{
					switch (node.GetAttribute(NameAttributeName))
					{
						case @"NetTcpBinding_IManagement":
							node.SetAttribute(AddressAttributeName, session[ServicePathPropertyName]);
							break;
						case @"NetTcpBinding_IDCInfo":
							node.SetAttribute(AddressAttributeName, session[DcInfoServicePathPropertyName]);
							break;
					}
				}

				XmlDocument document = endpointNodes.Count > 0 ? endpointNodes[0].OwnerDocument : null;

				if (document != null)
					document.Save(configPath);
			}
			catch (Exception exc)
			{
				string errorMessage = string.Format("{0} failed. Error: {1}", MethodBase.GetCurrentMethod().Name, exc.Message);
				session.Log(errorMessage);
				Log.Error(errorMessage, exc);
				return ActionResult.Failure;
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Reads the management host back out of the NetTcpBinding_IManagement endpoint into
		/// MNGADDRESS. An address without the net.tcp prefix or without a port leaves MNGADDRESS
		/// unchanged. Errors set ISVALIDADDRESS to "0".
		/// </summary>
		[CustomAction]
		public static ActionResult GetManagementServiceAddress(Session session)
		{
			try
			{
				SetStatusMessage(session, "Get management service address");
				string configPath = GetAppConfigPath(session);
				XmlNodeList endpointNodes = GetServiceModelClientEnpointNodes(configPath);

				foreach (XmlElement node in endpointNodes)
				{
					switch (node.GetAttribute(NameAttributeName))
					{
						case @"NetTcpBinding_IManagement":
							string url = node.GetAttribute(AddressAttributeName);

							if (!String.IsNullOrWhiteSpace(url) && url.StartsWith(NetTcpPrefix))
							{
								url = url.Substring(NetTcpPrefix.Length);
								int portIndex = url.IndexOf(':');
								if (portIndex > 0)
								{
									url = url.Substring(0, portIndex);
									session.Log(string.Format("Set management service address to: {0}", url));
									session[ManagementAddressPropertyName] = url;
								}
							}
							break;
					}
				}
			}
			catch (Exception exc)
			{
				string errorMessage = string.Format("{0} failed. Error: {1}", MethodBase.GetCurrentMethod().Name, exc.Message);
				Log.Error(errorMessage, exc);
				session.Log(errorMessage);
				session[IsValidAddressPropertyName] = "0";
			}

			return ActionResult.Success;
		}

		[CustomAction]
		public static ActionResult UpdateServiceAddresses(Session session)
		{
			try
			{
				SetStatusMessage(session, "Update service addresses");
				string servicePath = string.Format("{0}{1}:8535/LorreTro.Antivirus.ManagementService", NetTcpPrefix, session[ManagementAddressPropertyName]);
				string dcInfoServicePath = string.Format("{0}{1}:8545/LorreTro.Manager.DCInfo", NetTcpPrefix, session[ManagementAddressPropertyName]);

				//Verifying the path to the management service and the DCInfo service
				WcfServiceHelper<IDCInfo>.Use((info => info.ListDatacenter()), new NetTcpBinding(SecurityMode.None), new EndpointAddress(dcInfoServicePath));
				Log.Info(string.Format("Update service addresses to: '{0}'", session[ManagementAddressPropertyName]));
				session[IsValidAddressPropertyName] = "1";
				session[ServicePathPropertyName] = servicePath;
				session[DcInfoServicePathPropertyName] = dcInfoServicePath;
			}
			catch (Exception exc)
			{
				string errorMessage = string.Format("{0} failed. Error: {1}", MethodBase.GetCurrentMethod().Name, exc.Message);
				Log.Error(errorMessage, exc);
				session.Log(errorMessage);
				session[IsValidAddressPropertyName] = "0";
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Deferred action that overwrites the first connectionStrings entry with CONNECTIONSTRING,
		/// received through CustomActionData with its semicolons restored. Any error, including a
		/// missing file or entry, returns Failure.
		/// </summary>
		[CustomAction]
		public static ActionResult EditConnectionString(Session session)
		{
			try
			{
				string configPath = GetAppConfigPath(session.CustomActionData[InstallLocationPropertyName],
					session.CustomActionData[ConfigFileNamePropertyName]);
				XmlElement connectionStringNode = (XmlElement)GetFirstNodeByPath(configPath, ConnectionStringNodeName);

				connectionStringNode.SetAttribute(ConnectionStringAttributeName, session.CustomActionData[ConnectionStringPropertyName]);
				connectionStringNode.OwnerDocument?.Save(configPath);
			}
			catch (Exception exc)
			{
				string errorMessage = string.Format("{0} failed. Error: {1}", MethodBase.GetCurrentMethod().Name, exc.Message);
				session.Log(errorMessage);
				return ActionResult.Failure;
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Throws InvalidOperationException naming the path when nothing matches, so callers can
		/// cast the result without a null check.
		/// </summary>
		private static XmlNode GetFirstNodeByPath(string configPath, string nodePath)
		{
			XmlNodeList nodes = GetXmlNodesByPath(configPath, nodePath);
			if (nodes == null || nodes.Count == 0)
				throw new InvalidOperationException(string.Format("Node with path '{0}' is not found", nodePath));

			return nodes[0];
		}

		/// <summary>
		/// Looks up the component under the LocalSystem (S-1-5-18) per-machine Windows Installer
		/// component key in the 64-bit registry view. It takes the path stored in the first value
		/// and returns that path's directory, e.g. "C:\App\app.exe" gives "C:\App". Returns null
		/// when the key, the value or the path is missing.
		/// </summary>
		private static string DetectPreviousInstallDir(Guid componentGuid)
		{
			const string basePath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components";
			string componentKeyPath = Path.Combine(basePath, componentGuid.PacketGuid());
			using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (RegistryKey componentKey = baseKey.OpenSubKey(componentKeyPath))
			{
				if (componentKey == null)
					return null;

				// The value is chosen by enumeration order alone, so with several values the first
				// one listed decides the directory.
				string firstValueName = componentKey.GetValueNames().FirstOrDefault();
				if (firstValueName != null)
				{
					string componentValue = (string)componentKey.GetValue(firstValueName);
					if (!String.IsNullOrWhiteSpace(componentValue))
						return Path.GetDirectoryName(componentValue);
				}
			}

			return null;
		}

		/// <summary>
		/// Sends a three-field ActionData record so the installer's progress text shows the status
		/// while the action runs.
		/// </summary>
		internal static void SetStatusMessage(Session session, string status)
		{
			Record record = new Record(3) { [1] = "SetStatusMessage", [2] = status, [3] = string.Empty };
			session.Message(InstallMessage.ActionData, record);
		}
	}
}
