using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Installators;
using LorreTro.Manager.Tools;
using Microsoft.Deployment.WindowsInstaller;
using Mono.Data.Sqlite;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// Installators' custom actions run as the installer runs them: by entry name through the installer
    /// stand-in, in a session holding the properties each reads (a deferred one its
    /// CustomActionData), over an install folder and a product data folder in a temp dir.
    /// </summary>
    [Collection("WMI host")]
    public class InstallerActionsTests : IDisposable
    {
        private const string ManagerConfig = "galtavex.Manager.exe.config";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "p033-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousDataPath = ProductInfo.ProgramDataPath;
        private readonly StringWriter _log = new StringWriter();

        public InstallerActionsTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "install"));
            ProductInfo.ProgramDataPath = Path.Combine(_root, "data");
        }

        public void Dispose()
        {
            ProductInfo.ProgramDataPath = _previousDataPath;
            Directory.Delete(_root, true);
        }

        private string InstallDir => Path.Combine(_root, "install");

        private string WriteConfig(string name, string body)
        {
            var path = Path.Combine(InstallDir, name);
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration>" + body + "</configuration>");
            return path;
        }

        private static XmlElement Node(string path, string xpath)
        {
            var document = new XmlDocument();
            document.Load(path);
            return (XmlElement)document.SelectSingleNode(xpath);
        }

        /// <summary>A session with the properties given as "NAME=value".</summary>
        private Session NewSession(params string[] properties)
        {
            var session = new Session(log: _log);
            foreach (var property in properties)
            {
                var equals = property.IndexOf('=');
                session[property.Substring(0, equals)] = property.Substring(equals + 1);
            }
            return session;
        }

        private static int Run(Session session, string entry)
        {
            return CustomActionProxy.InvokeCustomAction(session, typeof(CustomActionCheck).Assembly, entry);
        }

        /// <summary>
        /// A version 2 licence of this product, one year to run, with a signature of zeros.
        /// </summary>
        private static string UnsignedLicense()
        {
            return Convert.ToBase64String(new byte[] { 2 }.Concat(Guid.NewGuid().ToByteArray())
                .Concat(BitConverter.GetBytes(ProductInfo.GetProductConstants()[0]))
                .Concat(BitConverter.GetBytes(DateTime.Now.AddYears(1).ToBinary()))
                .Concat(new byte[2 + 4 + 4 + 4 + 4 + 128]).ToArray());
        }

        // An unsigned licence of this product and a line that is no licence at all: both refused,
        // the licence text dropped so that CreateLicense writes nothing.
        [Theory]
        [InlineData(true, "License is either invalid or corrupted.")]
        [InlineData(false, "License is not valid")]
        public void CheckLicense_RefusesInvalidLicenseFile(bool unsigned, string message)
        {
            var file = Path.Combine(_root, "license.txt");
            File.WriteAllText(file, "galtavex licence" + Environment.NewLine + (unsigned ? UnsignedLicense() : "not a licence"));
            var session = NewSession("LICENSEFILEPATH=" + file);

            Assert.Equal(0, Run(session, "CheckLicense"));

            Assert.Equal("0", session["ISVALIDLICENSE"]);
            Assert.EndsWith(message, session["INVALIDLICENSEMESSAGE"]);
            Assert.Equal(string.Empty, session["LICENSE"]);
        }

        [Fact]
        public void BeforeInstallation_ConsoleSetupRefusesInvalidInstalledLicense()
        {
            var session = NewSession("CONFIGFILENAME=" + ManagerConfig);
            Assert.Equal(0, Run(session, "BeforeInstallation"));
            Assert.Equal("1", session["LicenseIsValid"]);

            Directory.CreateDirectory(ProductInfo.GetLicenseDir());
            File.WriteAllText(Path.Combine(ProductInfo.GetLicenseDir(), "license_1.txt"), UnsignedLicense());
            Assert.Equal(0, Run(session, "BeforeInstallation"));
            Assert.Equal("0", session["LicenseIsValid"]);
        }

        [Fact]
        public void ConfigureMonitorDatabaseConnection_WritesSqlServerLogin()
        {
            var config = WriteConfig(ManagerConfig, "<dbConfiguration><connection provider=\"System.Data.SQLite\" /></dbConfiguration>");
            var session = NewSession("CustomActionData=INSTALLLOCATION=" + InstallDir + ";DB=SQL;DATABASE_SERVER=SRV\\SQLEXPRESS;AUTHENTICATION=SQLAuth;LOGIN=sa;PASS=p;;w");

            Assert.Equal(0, Run(session, "ConfigureMonitorDatabaseConnection"));

            var connection = Node(config, "/configuration/dbConfiguration/connection");
            Assert.Equal("SQL", connection.GetAttribute("provider"));
            Assert.Equal("SRV\\SQLEXPRESS", connection.GetAttribute("databaseServer"));
            Assert.Equal("False", connection.GetAttribute("windowsAuthentication"));
            Assert.Equal("sa", connection.GetAttribute("login"));
            Assert.Equal("p;w", connection.GetAttribute("pass"));
        }

        [Fact]
        public void ConfigureMonitorDatabaseConnection_ThenCreateMonitorDatabase_MakesSqliteTables()
        {
            WriteConfig(ManagerConfig, "<dbConfiguration><connection provider=\"SQL\" databaseServer=\"SRV\" windowsAuthentication=\"True\" /></dbConfiguration>");
            var session = NewSession("CustomActionData=INSTALLLOCATION=" + InstallDir + ";DB=System.Data.SQLite;WINLOGIN=;WINPASS=");

            Assert.Equal(0, Run(session, "ConfigureMonitorDatabaseConnection"));
            Assert.True(0 == Run(session, "CreateMonitorDatabase"), _log.ToString());

            using (var db = new SqliteConnection("Data Source=" + Path.Combine(ProductInfo.ProgramDataPath, "Monitor.sqlite")))
            {
                db.Open();
                var tables = db.GetSchema("Tables").Rows.Cast<DataRow>().Select(r => (string)r["TABLE_NAME"]).ToList();
                Assert.Contains("MonitorHistory", tables);
                Assert.Contains("DiskCounters", tables);
            }
            Assert.Contains("Action data: 1: SetStatusMessage 2: Create monitor database", _log.ToString());
        }

        [Fact]
        public void CreateMonitorDatabase_WithoutConfigFails()
        {
            var session = NewSession("CustomActionData=INSTALLLOCATION=" + InstallDir);
            Assert.Equal(CustomActionProxy.ErrorInstallFailure, Run(session, "CreateMonitorDatabase"));
            Assert.Contains("CreateMonitorDatabase failed. Error: ", _log.ToString());
        }

        // The immediate action doubles each ';' for CustomActionData; the deferred one, given the
        // property through it, writes the plain connection string.
        [Fact]
        public void CreateConnectionStringSQLite_ThenEditConnectionString_WritesPlainString()
        {
            var config = WriteConfig("galtavex.Antivirus.ManagementService.exe.config",
                "<connectionStrings><add name=\"AntivirusEntities\" connectionString=\"\" providerName=\"System.Data.EntityClient\" /></connectionStrings>");
            var session = NewSession("DATABASELOCATION=" + _root);

            Assert.Equal(0, Run(session, "CreateConnectionStringSQLite"));
            var expected = "metadata=res://*/Antivirus.SQLite.csdl|res://*/Antivirus.SQLite.ssdl|res://*/Antivirus.SQLite.msl;Provider=System.Data.SQLite;Provider Connection String=\"Data Source=" + Path.Combine(_root, "59manager.sqlite") + "\"";
            Assert.Equal(expected.Replace(";", ";;"), session["CONNECTIONSTRING"]);

            session["CustomActionData"] = "INSTALLLOCATION=" + InstallDir + ";CONNECTIONSTRING=" + session["CONNECTIONSTRING"] + ";CONFIGFILENAME=galtavex.Antivirus.ManagementService.exe.config";
            Assert.Equal(0, Run(session, "EditConnectionString"));

            Assert.Equal(expected, Node(config, "/configuration/connectionStrings/add").GetAttribute("connectionString"));
        }

        [Fact]
        public void EditAgentServiceConfig_SetsManagementServerAndReadsItBack()
        {
            var config = WriteConfig("agent.exe.config",
                "<appSettings><add key=\"ManagementServiceName\" value=\"\" /><add key=\"59Manager\" value=\"False\" /><add key=\"Other\" value=\"x\" /></appSettings>");
            var session = NewSession("CustomActionData=INSTALLLOCATION=" + InstallDir + ";CONFIGFILENAME=agent.exe.config;MANAGEMENT_SERVER=mng01");

            Assert.Equal(0, Run(session, "EditAgentServiceConfig"));

            Assert.Equal("mng01", Node(config, "//add[@key='ManagementServiceName']").GetAttribute("value"));
            Assert.Equal("True", Node(config, "//add[@key='59Manager']").GetAttribute("value"));
            Assert.Equal("x", Node(config, "//add[@key='Other']").GetAttribute("value"));

            var next = NewSession("INSTALLLOCATION=" + InstallDir, "CONFIGFILENAME=agent.exe.config");
            Assert.Equal(0, Run(next, "GetAgentServiceConfig"));
            Assert.Equal("mng01", next["MANAGEMENT_SERVER"]);
        }

        // A missing config file is logged and let pass by the deferred agent edit, but fails the
        // connection-string edit.
        [Theory]
        [InlineData("EditAgentServiceConfig", CustomActionProxy.ErrorSuccess)]
        [InlineData("EditConnectionString", CustomActionProxy.ErrorInstallFailure)]
        public void DeferredConfigEdits_WithoutConfigFile(string action, int expected)
        {
            var session = NewSession("CustomActionData=INSTALLLOCATION=" + InstallDir + ";CONFIGFILENAME=missing.config;MANAGEMENT_SERVER=m;CONNECTIONSTRING=c");
            Assert.Equal(expected, Run(session, action));
            Assert.Contains(action + " failed. Error: Can't find configuration file", _log.ToString());
        }

        [Fact]
        public void SetServiceAddresses_WritesEndpointsAndManagementAddressIsReadBack()
        {
            var config = WriteConfig(ManagerConfig,
                "<system.serviceModel><client>" +
                "<endpoint name=\"NetTcpBinding_IManagement\" address=\"net.tcp://old:8535/LorreTro.Antivirus.ManagementService\" />" +
                "<endpoint name=\"NetTcpBinding_IDCInfo\" address=\"net.tcp://old:8545/LorreTro.Manager.DCInfo\" />" +
                "<endpoint name=\"Other\" address=\"net.tcp://keep:1/x\" /></client></system.serviceModel>");
            var session = NewSession("INSTALLLOCATION=" + InstallDir, "CONFIGFILENAME=" + ManagerConfig,
                "SERVICEPATH=net.tcp://mng01:8535/LorreTro.Antivirus.ManagementService", "DCINFOSERVICEPATH=net.tcp://mng01:8545/LorreTro.Manager.DCInfo");

            Assert.Equal(0, Run(session, "SetServiceAddresses"));

            Assert.Equal("net.tcp://mng01:8535/LorreTro.Antivirus.ManagementService", Node(config, "//endpoint[@name='NetTcpBinding_IManagement']").GetAttribute("address"));
            Assert.Equal("net.tcp://mng01:8545/LorreTro.Manager.DCInfo", Node(config, "//endpoint[@name='NetTcpBinding_IDCInfo']").GetAttribute("address"));
            Assert.Equal("net.tcp://keep:1/x", Node(config, "//endpoint[@name='Other']").GetAttribute("address"));

            Assert.Equal(0, Run(session, "GetManagementServiceAddress"));
            Assert.Equal("mng01", session["MNGADDRESS"]);
        }

        // Nothing answers the DCInfo probe on this machine: the address is refused and the paths stay.
        [Fact]
        public void UpdateServiceAddresses_UnreachableManagementServiceIsInvalid()
        {
            var session = NewSession("MNGADDRESS=localhost", "SERVICEPATH=before");
            Assert.Equal(0, Run(session, "UpdateServiceAddresses"));
            Assert.Equal("0", session["ISVALIDADDRESS"]);
            Assert.Equal("before", session["SERVICEPATH"]);
        }

        [Fact]
        public void UpgradeFromPrevious_ManagementServiceReadsSqlLoginFromEntityConnectionString()
        {
            WriteConfig("galtavex.Antivirus.ManagementService.exe.config",
                "<connectionStrings><add name=\"AntivirusEntities\" connectionString=\"metadata=res://*/Antivirus.csdl|res://*/Antivirus.ssdl|res://*/Antivirus.msl;Provider=System.Data.SqlClient;Provider Connection String=&quot;Data Source=SRV\\SQLEXPRESS;Initial Catalog=Antivirus;Integrated Security=False;User id=av;Password=pw;Pooling=False&quot;\" /></connectionStrings>");
            var session = NewSession("KEYCOMPONENTGUID=" + Guid.NewGuid(), "INSTALLLOCATION=" + InstallDir, "CONFIGFILENAME=galtavex.Antivirus.ManagementService.exe.config");

            Assert.Equal(0, Run(session, "UpgradeFromPrevious"));

            Assert.Equal("SQL", session["DB"]);
            Assert.Equal("SRV\\SQLEXPRESS", session["DATABASE_SERVER"]);
            Assert.Equal("SQLAuth", session["AUTHENTICATION"]);
            Assert.Equal("av", session["SQLName"]);
            Assert.Equal("pw", session["SQLPass"]);
        }

        [Theory]
        [InlineData(true, "1")]
        [InlineData(false, "0")]
        public void HostExist_LooksForHostPackageBesideSetup(bool present, string expected)
        {
            if (present)
                File.WriteAllText(Path.Combine(_root, "59Manager.Plus.Host.WiX.msi"), string.Empty);
            var session = NewSession("SOURCEDIR=" + _root);

            Assert.Equal(0, Run(session, "HostExist"));
            Assert.Equal(expected, session["HOSTEXIST"]);
        }

        // Windows-only work ends on this machine in the action's own error path, or (where the
        // action has none) in the installer's failure code, without taking the host down.
        [Theory]
        [InlineData("RemoteCallbacksAllow", CustomActionProxy.ErrorSuccess, "Error: No DCOM access limits")]
        [InlineData("LogonAsServiceRights", CustomActionProxy.ErrorInstallFailure, "Exception thrown by custom action:")]
        [InlineData("RegistryDotNetHelper", CustomActionProxy.ErrorInstallFailure, "Exception thrown by custom action:")]
        public void WindowsOnlyActions_FailThroughTheirErrorPaths(string action, int expected, string logged)
        {
            var session = NewSession("CustomActionData=WINLOGIN=DOMAIN\\svc;INSTALLLOCATION=" + InstallDir);

            Assert.Equal(expected, Run(session, action));

            Assert.Contains(logged, _log.ToString());
        }

        // IMPERSONATE is unset while its box is unchecked: the check still tries the server.
        [Fact]
        public void CheckSqlConnection_WithoutImpersonateTriesTheServer()
        {
            var session = NewSession("DATABASE_SERVER=127.0.0.1,1", "SQLName=sa", "SQLPass=pw");

            Assert.Equal(0, Run(session, "CheckSQLConnectionSqlAuth"));

            Assert.Equal("0", session["isValidSQL"]);
            Assert.StartsWith("Access to database server '127.0.0.1,1' using sql login: 'sa' failed.", session["SQLCONNECTIONERROR"]);
        }
    }
}
