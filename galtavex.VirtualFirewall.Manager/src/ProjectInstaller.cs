using System;
using System.IO;
using System.Collections;
using System.Configuration.Install;
using System.Data.Common;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using System.Xml;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.CommonHelpers.CommonForms;
using LorreTro.CommonHelpers.Installer;
using LorreTro.License.Tools;
using LorreTro.VirtualFirewall.Forms;
using LorreTro.VirtualFirewall.Helpers;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Management;
using LorreTro.RulesManagement;
using LorreTro.RulesManagement.Install;

namespace LorreTro.VirtualFirewall
{
	[System.ComponentModel.RunInstaller( true )]
	public partial class ProjectInstaller : System.Configuration.Install.Installer
	{
		private class WindowWrapper :
		   System.Windows.Forms.IWin32Window
		{
			private nint handle;
			public WindowWrapper( nint handle )
			{
				this.handle = handle;
			}

			public nint Handle
			{
				get { return handle; }
			}
		}

#if LICENSE_DIALOG
		// Out of the build: the installer's licence dialog, which nothing invokes; its SelectLicenseDialog
		// and RegistrationData are nowhere in the tree.
		internal class LicenseInvoker
		{
			internal nint PtrMsiWnd;
			public string LicensePath;
			public string LicErrText;
			public string LicErrDetailsText;
			public bool Silent;
			public RegistrationData DefaultRegistrationData { get; set; }
			private readonly Thread InvokeThread;
			private DialogResult InvokeResult;
			public LicenseInvoker()
			{
				InvokeThread = new Thread( new ThreadStart( InvokeMethod ) );
				InvokeThread.SetApartmentState( ApartmentState.STA );
				InvokeResult = DialogResult.None;
			}

			public DialogResult Invoke()
			{
				InvokeThread.Start();
				InvokeThread.Join();
				return InvokeResult;
			}

			/// <summary>
			/// Add exceptions text to error text.
			/// </summary>
			/// <param name="LicEx">Exception for adding.</param>
			private void AddErrorText( Exception LicEx )
			{
				Exception CurrentException = LicEx;

				while( CurrentException != null )
				{
					LicErrText += CurrentException.Message + " ";
					LicErrDetailsText +=
						CurrentException.Source + @": " + CurrentException.Message
						+ Environment.NewLine + CurrentException.StackTrace;

					CurrentException = CurrentException.InnerException;
				}
			}

			private void InvokeMethod()
			{
				InvokeResult = DialogResult.Abort;
				var MsiWnd = new WindowWrapper( PtrMsiWnd );

				LicenseManager lm = new LicenseManager( new[] { 5001 }, 1.2 );

				// Trying to load Install.lic
				if( File.Exists( LicensePath ) )
				{
					try
					{
						lm.InstallLicenseFile( LicensePath, false );

						InvokeResult = DialogResult.OK;
					}
					catch( LicenseAlreadyInstalledException )
					{
						// done
						InvokeResult = DialogResult.OK;
						return;
					}
					catch( Exception LicEx )
					{
						AddErrorText( LicEx );
					}
				}

				if( Silent )
				{
					return;
				}

				try
				{
					SelectLicenseDialog licForm = new SelectLicenseDialog();
					licForm.ShowRegistrationButton = true;
					licForm.DefaultRegistrationData = DefaultRegistrationData;

					var scope = new ManagementScope();
					var query = new ObjectQuery(
						"SELECT OperatingSystemSKU FROM Win32_OperatingSystem" );
					using( var searcher = new ManagementObjectSearcher(
						scope, query ) )
					{
						using( ManagementObjectCollection col = searcher.Get() )
						{
							foreach( ManagementObject curObj in col )
							{
								using( curObj )
								{
									switch( ( uint )curObj.GetPropertyValue( "OperatingSystemSKU" ) )
									{
										case 12: // core server
										case 13: // core server hyper-v
										case 14: // core server
										case 42: // hyper-v server
											licForm.HideButton = true;
											break;
									}
								}
							}
						};
					}

					if( licForm.ShowDialog( MsiWnd ) == System.Windows.Forms.DialogResult.OK )
					{
						try
						{
							lm.InstallLicense( File.ReadAllText( licForm.FileName ) );

							// done
							InvokeResult = DialogResult.OK;
						}
						catch( LicenseAlreadyInstalledException )
						{
							// done
							InvokeResult = DialogResult.OK;
						}
						catch( Exception ex )
						{
							LicErrText = ex.Message;
						}
					}
					else
					{
						LicErrText = LicErrDetailsText = "License not selected.";
					}
				}
				catch( Exception e )
				{
					AddErrorText( e );
				}
			}
		}
#endif

		private const int WaitServiceTimeout = 5000;

		private const string configurationNodeName = "configuration";
		private const string appSettingsNodeName = "appSettings";
		private const string monitoredHostsNodeName = "MonitoredHosts";

		string appConfigPath = Helpers.Configurator.AssemblyPath + "\\galtavex.VirtualFirewall.Manager.exe.config";
		string appConfigOldPath = Helpers.Configurator.AssemblyPath + "\\galtavex.VirtualFirewall.Manager.exe.config.old";

		public ProjectInstaller()
		{
			InitializeComponent();
		}

		public override void Install( System.Collections.IDictionary stateSaver )
		{
			// parameters from msi installer
			bool InstallMode = false;
			bool EnableRemote = false;
			bool EnableWFPAudit = false;
			string UserName = String.Empty;
			string Password = String.Empty;

			// msi wnd
			nint MsiWnd = NativeMethods.FindWindow( "MsiDialogCloseClass", null );
			var wnd = new WindowWrapper( MsiWnd );

			// remote console installation item if exist
			System.Collections.ObjectModel.Collection<string> RemoteInstalledItems = null;

			string cmsiName = "galtavexSecurityFree.msi";

			// for silent mode
			if( ( Context.Parameters != null ) && Context.Parameters.ContainsKey( "InstallMode" ) )
			{
				// InstallMode 2 is treated as silent mode: no dialogs are shown, a missing
				// SrvUserName becomes an error, and remote deployment, host selection and the
				// config rewrite are all skipped. Any other number means interactive; a
				// non-numeric value makes int.Parse throw and aborts Install.
				InstallMode = int.Parse( Context.Parameters[ "InstallMode" ] ) == 2;
			}

			if( Context.Parameters != null && Context.Parameters.ContainsKey( "EnableRemote" ) && !String.IsNullOrEmpty( Context.Parameters[ "EnableRemote" ] ) )
			{
				EnableRemote = int.Parse( Context.Parameters[ "EnableRemote" ] ) == 1;
			}

			if( InstallMode )
			{
				if( Context.Parameters != null && Context.Parameters.ContainsKey( "EnableWFPAudit" ) && !String.IsNullOrEmpty( Context.Parameters[ "EnableWFPAudit" ] ) )
				{
					// Silent mode reads EnableWFPAudit as a bool string ("true"/"false"), while
					// interactive mode reads EnableWFPAuditInt as 0/1. Keep the two parameter
					// names and formats apart.
					EnableWFPAudit = bool.Parse( Context.Parameters[ "EnableWFPAudit" ] );
				}
			}
			else
			{
				if( Context.Parameters != null && Context.Parameters.ContainsKey( "EnableWFPAuditInt" ) && !String.IsNullOrEmpty( Context.Parameters[ "EnableWFPAuditInt" ] ) )
				{
					EnableWFPAudit = int.Parse( Context.Parameters[ "EnableWFPAuditInt" ] ) == 1;
				}
			}

			if( Context.Parameters != null && Context.Parameters.ContainsKey( "MSIFileName" ) && !String.IsNullOrEmpty( Context.Parameters[ "MSIFileName" ] ) )
			{
				cmsiName = Context.Parameters[ "MSIFileName" ];
			}

			// pass config for service
			if( Context.Parameters != null && Context.Parameters.ContainsKey( "SrvUserName" ) )
			{
				UserName = Context.Parameters[ "SrvUserName" ];

				if( Context.Parameters.ContainsKey( "SrvPassword" ) )
				{
					Password = Context.Parameters[ "SrvPassword" ];
				}
			}

			if( String.IsNullOrEmpty( UserName ) )
			{
				if( !InstallMode )
				{
					// Must be install to Service "LocalSystem" account yet.
					using( var dlg = new LorreTro.CommonHelpers.Installer.ServiceAccountForm() )
					{
						dlg.StartPosition = FormStartPosition.CenterParent;
						if( dlg.ShowDialog( wnd ) != System.Windows.Forms.DialogResult.OK )
						{
							throw new InvalidOperationException( "Select service account dialog canceled." );
						}

						UserName = serviceProcessInstaller.Username = dlg.UserName;
						Password = serviceProcessInstaller.Password = dlg.Password;
					}
				}
				else
				{
					throw new ArgumentException( String.Format(
						"Parameter {0} must be specified in silent-mode installation.",
						"SrvUserName" ) );
				}
			}
			else
			{
				serviceProcessInstaller.Username = UserName;
				serviceProcessInstaller.Password = Password;
			}

			string dataSource = String.Empty;
			// Context.Parameters is used here without the null check done above, so code past this
			// point assumes the parameter dictionary exists.
			if( Context.Parameters.ContainsKey( "DataSource" ) )
			{
				dataSource = Context.Parameters[ "DataSource" ];
			}

			bool installCompliance = false;
			if( Context.Parameters.ContainsKey( "SelectedSource" ) )
			{
				// Only SelectedSource equal to 2 turns installCompliance on; a missing key leaves
				// it false.
				installCompliance = int.Parse( Context.Parameters[ "SelectedSource" ] ) == 2;
			}

			// install db on local machine
			DBInstaller dbUpdate = new DBInstaller( UserName, Password, InstallMode, dataSource, installCompliance );
			// The local database is set up before any remote deployment, so GetDatabaseSettings
			// can read the connection settings the installer has just configured.
			dbUpdate.Install();

			// install remote only if not silent install
			if( !InstallMode )
			{
				DatabaseConnectionSettings dbSettings = null;

				if( EnableRemote )
				{
					dbSettings = GetDatabaseSettings();
					RemoteInstalledItems = InstallOnRemoteMachines( UserName, Password, EnableWFPAudit, cmsiName, dbSettings );
				}

				// get previous hosts from older version and selected - add them to list
				List<HostConnectionSettings> UIDHosts = GetOldConfigurationHosts();

				if( RemoteInstalledItems != null )
				{
					foreach( string currentRemoteHost in RemoteInstalledItems )
					{
						// Host names are compared case-insensitively, so a remote host already in
						// the old configuration is not added twice.
						if( !UIDHosts.Exists( o =>
							String.Compare( currentRemoteHost, o.HostName, true ) == 0 ) )
						{
							UIDHosts.Add( new HostConnectionSettings( currentRemoteHost ) );
						}
					}
				}

				// Localhost name.
				string LocalHostName = Dns.GetHostEntry( "localhost" ).HostName;

				// add local host if needed
				if( !UIDHosts.Exists( o =>
					String.Compare( LocalHostName, o.HostName, true ) == 0 ) )
				{
					UIDHosts.Add( new HostConnectionSettings( LocalHostName ) );
				}

				ServersListForm frm = new ServersListForm( "Servers for monitoring" );
				frm.SelectedServers = new List<HostConnectionSettings>(UIDHosts);

				if( frm.ShowDialog( wnd ) == System.Windows.Forms.DialogResult.OK )
				{
					List<HostConnectionSettings> ListOfserviceHosts = frm.SelectedServers;
					// The config is only rewritten when the user confirms. The old LogLevel is
					// carried over; a null level leaves the current appSettings value alone.
					SetConfigurationSettings( ListOfserviceHosts, GetOldLogLevel() );
				}
				else
				{
					// Cancelling the server list and answering No continues the install with the
					// config file as it was.
					if( System.Windows.Forms.MessageBox.Show( wnd,
							"Select Monitored Servers Dialog was canceled. Cancel installation?",
							AssemblyProperties.AssemblyProduct,
							MessageBoxButtons.YesNo ) == DialogResult.Yes )
					{
						throw new InvalidOperationException( "Installation was canceled." );
					}
				}
			}

			Engine engine = new Engine( null );
			// The filtering engine must install before the antivirus service is registered; a
			// false return aborts Install, so base.Install never records state.
			if( !engine.InstallEngine() )
			{
				throw new Exception( "Failed to install filtering engine." );
			}

			try
			{
				if( EnableWFPAudit )
				{
					Process SnapProc = Process.Start( new ProcessStartInfo(
						"cmd", "/c auditpol /set /subcategory:{0CCE9225-69AE-11D9-BED3-505054503030} /success:enable /failure:enable" ) );
					// Waits at most one second and ignores the exit code. A failure to enable
					// auditing must not fail the install, hence the empty catch.
					SnapProc.WaitForExit( 1000 );
				}
			}
			catch
			{
				// ignore error
			}

			// install service
			string BaseDir = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
			string WindowsDir = System.Environment.GetFolderPath( Environment.SpecialFolder.Windows );
			// InstallUtil is run from the .NET 4.0 Framework folder (not Framework64), so the AV
			// service is registered with that runtime's 32-bit installer.
			string InstallUtilPath = Path.Combine( WindowsDir, "Microsoft.NET\\Framework\\v4.0.30319\\InstallUtil.exe" );
			string args = string.Format( "\"{0}\"", Path.Combine( BaseDir, "galtavex.VirtualFirewall.AVService.exe" ) );
			ProcessStartInfo psi = new ProcessStartInfo( InstallUtilPath, args );
			// use this to avoid black console for each started aps
			psi.CreateNoWindow = true;
			psi.UseShellExecute = false;
			psi.WorkingDirectory = BaseDir;
			// The service account and its password (encrypted through Secrets.Encrypt) reach the
			// child InstallUtil through environment variables, not the command line. The AV
			// service installer must read the same "user" and "password" names.
			psi.EnvironmentVariables.Add( "user", UserName );
			psi.EnvironmentVariables.Add( "password", Secrets.Encrypt( Password ) );

			Process proc = Process.Start( psi );
			// Waits up to 30 seconds (5000 ms × 6). If InstallUtil is still running after that,
			// Install carries on without its result.
			proc.WaitForExit( WaitServiceTimeout * 6 );
			// The value is only written when absent (see CreateSMRegistryKeyVale), so reinstalls
			// keep the first install date.
			CreateSMRegistryKeyVale( "InstallDate", DateTime.Today.ToBinary() );
			// finish standard install operation.
			base.Install( stateSaver );
		}

		public override void Commit( System.Collections.IDictionary savedState )
		{
			base.Commit( savedState );
			
			// Services start in Commit, not Install, so a rolled-back install never leaves them
			// running.
			StartService();
		}

		private DatabaseConnectionSettings GetDatabaseSettings()
		{
			DatabaseConnectionSettings settings = new DatabaseConnectionSettings();
			// SQL Server Compact 4.0 is the default. It is only replaced when an existing
			// connection names a different provider, which is then parsed as a SQL Server
			// connection string.
			settings.Provider = "System.Data.SqlServerCe.4.0";
			
			ConnectionStringSettings existingConnection = DatabaseConfigurator.ConnectionSettings;

			// If we got connection settings, compare its provider name with existing provider name and use the most suitable one.
			if( existingConnection != null && string.Compare( existingConnection.ProviderName, "System.Data.SqlServerCe.4.0", true ) != 0 )
			{
				// Connection settings are settings for SQLServer.
				System.Data.SqlClient.SqlConnectionStringBuilder connectionStringBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder( existingConnection.ConnectionString );
				settings.Provider = existingConnection.ProviderName;
				settings.InstanceName = connectionStringBuilder.DataSource;
				settings.IntegratedSecurity = connectionStringBuilder.IntegratedSecurity;
				settings.UserName = connectionStringBuilder.UserID;
				settings.Password = connectionStringBuilder.Password;
				settings.InitialCatalog = connectionStringBuilder.InitialCatalog;
			}

			return settings;
		}

		private Collection<string> InstallOnRemoteMachines( string userName, string password, bool enableWFPAudit, string msiFileName, DatabaseConnectionSettings dbSettings )
		{
			Collection<string> SelectedServers = null;

			SelectServersForm SelectForm = new SelectServersForm( userName,
				password, "Select servers for remote installation:" );
			// The local machine is excluded because this installer is already setting it up.
			SelectForm.ExcludeLocal = true;

			// msi wnd
			nint MsiWnd = NativeMethods.FindWindow( "MsiDialogCloseClass", null );
			var wnd = new WindowWrapper( MsiWnd );

			string SrcDir = string.Empty;
			if( Context.Parameters.ContainsKey( "SrcDir" ) )
			{
				SrcDir = Context.Parameters[ "SrcDir" ];
			}

			// show dialog
			if( SelectForm.ShowDialog( wnd ) == System.Windows.Forms.DialogResult.OK )
			{
				// Returns null when the dialog is cancelled or nothing is selected. The caller
				// treats null as no remote hosts.
				if( SelectForm.SelectedServers != null && SelectForm.SelectedServers.Count > 0 )
				{
					SelectedServers = SelectForm.SelectedServers;
					// The same account serves for the remote connection and for the remote
					// management service, and every server gets the local database settings.
					IEnumerable<RemoteInstallerSettings> settings =
						from server in SelectForm.SelectedServers
						select new RemoteInstallerSettings()
						{
							ServerName = server,
							ConnectionSettings = new ServerCredentials( userName, password ),
							EnableWFPAudit = enableWFPAudit,
							ManagementServiceCredentials = new ServerCredentials( userName, password ),
							DBConnectionSettings = dbSettings
						};
					RemoteInstallerForm frm = new RemoteInstallerForm(
						new List<RemoteInstallerSettings>( settings ), Path.Combine( SrcDir, msiFileName ) );
					frm.ShowDialog( wnd );
				}
			}

			return SelectedServers;
		}

		public override void Rollback( System.Collections.IDictionary savedState )
		{
			try
			{
				// Rollback errors are swallowed so a failed rollback does not mask the original
				// install failure.
				base.Rollback( savedState );
			}
			catch
			{
			}
		}

		private void StartService()
		{
			// Fixed five-second pause before starting, to give service registration time to
			// settle.
			System.Threading.Thread.Sleep( WaitServiceTimeout );

			// start services
			try
			{
				ServiceController sc1 = new ServiceController( serviceInstaller.ServiceName );
				// Each start sits in its own try, so a failure on the manager service does not
				// stop the antivirus service from starting.
				sc1.Start();
			}
			catch
			{
			}

			try
			{
				ServiceController sc2 = new ServiceController( "galtaVexAntivirus" );
				sc2.Start();
			}
			catch
			{
			}
		}

		private void StopService()
		{
			try
			{
				ServiceController sc0 = new ServiceController( serviceInstaller.ServiceName );
				// Only running services are stopped. A missing service throws, which is ignored.
				if( sc0.Status != ServiceControllerStatus.Stopped )
				{
					sc0.Stop();
				}
			}
			catch
			{
			}
			try
			{
				ServiceController sc1 = new ServiceController( "galtaVexAntivirus" );
				if( sc1.Status != ServiceControllerStatus.Stopped )
				{
					sc1.Stop();
				}
			}
			catch
			{
			}
		}

		public override void Uninstall( System.Collections.IDictionary savedState )
		{
			// Services are stopped before base.Uninstall removes the registration and before the
			// engine is removed.
			StopService();
			base.Uninstall( savedState );
			Engine engine = new Engine( null );
			engine.UnInstallEngine();
			// Looks up the installer dialog by its title so the question box has an owner window;
			// a zero handle still shows the box.
			nint ptr = NativeMethods.FindWindow( "#32770", AssemblyProperties.AssemblyProduct );
			var wnd = new WindowWrapper( ptr );

			string appConfigPath = Helpers.Configurator.AssemblyPath + "\\galtavex.VirtualFirewall.Manager.exe.config";
			string appConfigPath_ = appConfigPath + ".old";

			if( System.Windows.Forms.MessageBox.Show( wnd, "Do you want to delete database?", AssemblyProperties.AssemblyProduct, MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
			{
				DbConnection connection = null;
				try
				{
					try
					{
						if( DatabaseConfigurator.ConnectionSettings != null )
						{
							var factory = DbProviderFactories.GetFactory( DatabaseConfigurator.ProviderName );
							var builder = factory.CreateConnectionStringBuilder();
							builder.ConnectionString = DatabaseConfigurator.ConnectionString;
							// The connection is switched to master because the database cannot be
							// dropped while connected to it.
							builder[ "Initial Catalog" ] = "master";
							connection = factory.CreateConnection();
							connection.ConnectionString = builder.ConnectionString;
							connection.Open();
							var command = factory.CreateCommand();
							command.Connection = connection;
							command.CommandType = System.Data.CommandType.Text;
							command.CommandText = "DROP DATABASE vFirewall";
							command.ExecuteNonQuery();
							connection.Close();
						}
						else
						{
							// With no configured connection the database is the local Compact
							// file. The .old config backup is deleted too, so a later install does
							// not restore hosts from it.
							File.Delete( Configurator.DatabaseFilePath );
							File.Delete( appConfigPath_ ); // backup configuration file
						}
					}
					catch
					{
					}
				}
				finally
				{
					if( connection != null )
					{
						connection.Dispose();
					}
				}
			}
			else
			{
				// Keeping the database keeps a copy of the config as .old; the next Install reads
				// monitored hosts and LogLevel back from it.
				File.Copy( appConfigPath, appConfigPath_, true );
			}

			string BaseDir = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );

			string WindowsDir = System.Environment.GetFolderPath( Environment.SpecialFolder.Windows );
			string InstallUtilPath = Path.Combine( WindowsDir, "Microsoft.NET\\Framework\\v4.0.30319\\InstallUtil.exe" );
			ProcessStartInfo psi = new ProcessStartInfo( InstallUtilPath, "/u \"" + Path.Combine( BaseDir, "galtavex.VirtualFirewall.AVService.exe" ) + "\"" );
			// use this to avoid black console for each started aps
			psi.CreateNoWindow = true;
			psi.UseShellExecute = false;
			psi.WorkingDirectory = BaseDir;

			// The process is not awaited; the fixed sleep below gives it time to unregister the
			// service.
			Process.Start( psi );
			Thread.Sleep( WaitServiceTimeout );

			// Kill scan APS if present.
			var ScanAPSPath = Path.Combine( BaseDir, "SAV" );

			if( Directory.Exists( ScanAPSPath ) )
			{
				try
				{
					// Initiate unregister.
					var OmScanProc = Process.Start(
						new ProcessStartInfo(
							"regsvr32",
							"/u /s \"" + Path.Combine( ScanAPSPath, "SAVI.dll" ) + "\"" )
						{
							CreateNoWindow = true,
							UseShellExecute = false,
							WorkingDirectory = ScanAPSPath
						} );

					// The DLL must be unregistered before its folder can be deleted.
					OmScanProc.WaitForExit();

					// Remove content of ScanAPS folder.
					var filesToDelete = Directory.EnumerateFiles( ScanAPSPath ).ToList();
					foreach( var fileToDelete in filesToDelete )
					{
						try
						{
							var fileAttributes = File.GetAttributes( fileToDelete );
							// Read-only files would make File.Delete fail, so the attribute is
							// cleared first. Each file is deleted on its own so one failure does
							// not stop the rest.
							if( ( fileAttributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
							{
								// Remove read-only attribute from the file.
								File.SetAttributes( fileToDelete, fileAttributes & ~FileAttributes.ReadOnly );
							}
							File.Delete( fileToDelete );
						}
						catch { }
					}

					// Delete folder.
					Directory.Delete( ScanAPSPath, true );
				}
				catch { }
			}


			// Revert to default WMI settings
			ClearWMIBackupSettings();
		}

		/// <summary>
		/// Writes only under Software\Wow6432Node\...\Security Manager and only when every key
		/// already exists; a missing key skips the write silently. An existing value is never
		/// overwritten.
		/// </summary>
		private void CreateSMRegistryKeyVale( string parameterName, long val )
		{
			RegistryKey sk = Registry.LocalMachine.OpenSubKey( "Software", true );
			if( sk != null )
			{
				RegistryKey skWow = sk.OpenSubKey( "Wow6432Node", true );
				if( skWow != null )
				{
					RegistryKey sk5nine = skWow.OpenSubKey( "galtavex", true );
					if( sk5nine != null )
					{
						RegistryKey skSM = sk5nine.OpenSubKey( "Security Manager", true );
						if( skSM != null )
						{
							if( !( skSM.GetValueNames().Contains( parameterName ) ) )
							{
								skSM.SetValue( parameterName, val, RegistryValueKind.QWord );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces every child of MonitoredHosts with the given hosts, so the list is
		/// authoritative, not merged. Throws when the configuration, MonitoredHosts or (with a log
		/// level) appSettings node is missing.
		/// </summary>
		private void SetConfigurationSettings( List<HostConnectionSettings> monitoredHosts, string logLevel )
		{
			XmlDocument configDoc = new XmlDocument();
			// A null resolver stops external DTDs or entities from being fetched while the config
			// loads.
			configDoc.XmlResolver = null;
			configDoc.Load( appConfigPath );
			XmlNode configurationNode = null;
			foreach( XmlNode curNode in configDoc.ChildNodes )
			{
				if( curNode.Name == configurationNodeName )
				{
					configurationNode = curNode;
					break;
				}
			}

			if( configurationNode != null )
			{
				XmlNode hostsNode = null;
				foreach( XmlNode curSubnode in configurationNode.ChildNodes )
				{
					if( curSubnode.Name == monitoredHostsNodeName )
					{
						hostsNode = curSubnode;
						break;
					}
				}

				if( hostsNode != null )
				{
					hostsNode.RemoveAll();

					foreach( HostConnectionSettings curHost in monitoredHosts )
					{
						XmlElement nodeHost = configDoc.CreateElement( "host" );
						HostConnectionSettings.SaveToXMLNode( curHost, nodeHost );
						hostsNode.AppendChild( nodeHost );
					}
				}
				else
				{
					throw new InvalidOperationException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "Invalid configuration file {0} (\"{1}\" node not found).", appConfigPath, monitoredHostsNodeName ) );
				}

				if( !string.IsNullOrEmpty( logLevel ) )
				{
					XmlNode appSettingsNode = null;
					foreach( XmlNode curSubnode in configurationNode.ChildNodes )
					{
						if( curSubnode.Name == appSettingsNodeName )
						{
							appSettingsNode = curSubnode;
							break;
						}
					}

					if( appSettingsNode != null )
					{
						foreach( XmlNode curSubnode in appSettingsNode.ChildNodes )
						{
							// An "add" element without a key attribute throws a
							// NullReferenceException here. Only the first LogLevel entry is
							// updated.
							if( string.Compare( curSubnode.Name, "add", true ) == 0 && string.Compare( curSubnode.Attributes[ "key" ].Value, "LogLevel", true ) == 0 )
							{
								curSubnode.Attributes[ "value" ].Value = logLevel;
								break;
							}
						}
					}
					else
					{
						throw new InvalidOperationException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "Invalid configuration file {0} (\"{1}\" node not found).", appConfigPath, appSettingsNodeName ) );
					}
				}
				configDoc.Save( appConfigPath );
			}
			else
				throw new InvalidOperationException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "Invalid configuration file {0} (\"{1}\" node not found).", appConfigPath, configurationNodeName ) );
		}

		private List<HostConnectionSettings> GetOldConfigurationHosts()
		{
			List<HostConnectionSettings> lstHosts = new List<HostConnectionSettings>();

			try // Do not fail in any case.
			{
				// Reads the .old backup left by a previous uninstall. A missing or unreadable file
				// gives an empty list.
				XmlNode monitoredHostsNode = GetConfigurationSubNode( appConfigOldPath, monitoredHostsNodeName );

				if( monitoredHostsNode != null )
				{
					// enumerate hosts in configuration
					foreach( XmlNode curSubnode in monitoredHostsNode.ChildNodes )
					{
						if( string.Compare( curSubnode.Name, "host", true ) == 0 )
						{
							HostConnectionSettings NewHost = HostConnectionSettings.GetFromXmlNode( curSubnode );
							if( NewHost != null )
								if( !lstHosts.Exists( o =>
									String.Compare( NewHost.HostName, o.HostName, true ) == 0 ) )
										lstHosts.Add( NewHost );
						}
					}
				}
			}
			catch { }
			return lstHosts;
		}

		/// <summary>
		/// Returns the first direct child of the root configuration element with the given name, or
		/// null on any error, including a missing file.
		/// </summary>
		private XmlNode GetConfigurationSubNode( string appConfigPath, string subNodeName )
		{
			try // Do not fail in any case.
			{
				XmlDocument configDoc = new XmlDocument();
				configDoc.XmlResolver = null;
				configDoc.Load( appConfigPath );
				XmlNode configurationNode = null;
				foreach( XmlNode curNode in configDoc.ChildNodes )
				{
					if( curNode.Name == configurationNodeName )
					{
						configurationNode = curNode;
						break;
					}
				}

				if( configurationNode != null )
				{
					// find subnode
					foreach( XmlNode curSubnode in configurationNode.ChildNodes )
					{
						if( curSubnode.Name == subNodeName )
						{
							return curSubnode;
						}
					}
				}
			}
			catch { }
			return null;
		}

		private string GetOldLogLevel()
		{
			string logLevel = null;

			try // Do not fail in any case.
			{
				XmlNode appSettingsNode = GetConfigurationSubNode( appConfigOldPath, appSettingsNodeName );
				if( appSettingsNode != null )
				{
					foreach( XmlNode curSubnode in appSettingsNode.ChildNodes )
					{
						if( string.Compare( curSubnode.Name, "add", true ) == 0 &&
							string.Compare( curSubnode.Attributes[ "key" ].Value,
							"LogLevel", true ) == 0 )
						{
							logLevel = curSubnode.Attributes[ "value" ].Value;
							break;
						}
					}
				}
			}
			catch { }
			return logLevel;
		}

#if LICENSE_DIALOG
		// Out of the build with LicenseInvoker, for which it was meant: RegistrationData is nowhere in the tree.
		private RegistrationData GetDefaultRegistrationData()
		{
			RegistrationData defaultData = null;

			try // Do not fail in any case.
			{
				defaultData = new RegistrationData();
				string path = System.Environment.GetFolderPath(
					Environment.SpecialFolder.CommonApplicationData );
				path = System.IO.Path.Combine( path,
					@"galtavex\Hyper-v Compliance Scanner\Contacts.txt" );

				if( System.IO.File.Exists( path ) )
				{
					// Lines are read in fixed order: first name, last name, e-mail, phone,
					// company, country, state. Empty lines keep the default value.
					StreamReader sr = new StreamReader( System.IO.File.OpenRead( path ) );
					string read = sr.ReadLine();
					if( !String.IsNullOrEmpty( read ) )
					{
						defaultData.FirstName = read;
					}

					read = sr.ReadLine();
					if( !String.IsNullOrEmpty( read ) )
					{
						defaultData.LastName = read;
					}

					read = sr.ReadLine();
					if( !String.IsNullOrEmpty( read ) )
					{
						defaultData.EMail = read;
					}

					read = sr.ReadLine();
					if( !String.IsNullOrEmpty( read ) )
					{
						defaultData.Phone = read;
					}

					read = sr.ReadLine();
					if( !String.IsNullOrEmpty( read ) )
					{
						defaultData.CompanyName = read;
					}

					read = sr.ReadLine();
					if( !String.IsNullOrEmpty( read ) )
					{
						defaultData.Country = read;
					}

					read = sr.ReadLine();
					if( !String.IsNullOrEmpty( read ) )
					{
						defaultData.StateName = read;
					}
				}
			}
			catch( Exception )
			{
			}

			return defaultData;
		}
#endif

		/// <summary>
		/// Returns null when the key is absent, unlike the indexer use elsewhere.
		/// </summary>
		public static string GetInstallParam( System.Configuration.Install.InstallContext context, string key )
		{
			if( !context.Parameters.ContainsKey( key ) )
				return null;
			return context.Parameters[ key ];
		}

		private void ClearWMIBackupSettings()
		{
			HyperVInformation hvinfo = new HyperVInformation( new HostConnectionSettings( Dns.GetHostEntry( "localhost" ).HostName ) );

			// Lists VMs on the local host only; remote hosts installed earlier keep their
			// settings.
			List<VMInformation> vmList = hvinfo.GetVMList( Helpers.ConfigParameters.CheckConnectionTimeout );

			foreach( VMInformation vm in vmList )
			{
				vm.RemoveVMSettings( null );
			}
		}
	}
}
