/*
 * Gathers technical support data into a timestamped folder under the log directory, then lets the
 * user zip it. On load, a background pass starts one task per host: the local machine, each
 * datacenter's hosts and each cluster's hosts. Each task connects over WMI and writes a report.
 * After all tasks finish, config and log files are copied in and the Save as button appears.
 * Worker threads bump a shared counter, and a UI timer copies it into the progress bar. Cancel or
 * closing cancels the shared token, and FormClosed deletes the folder.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Text;
using System.Threading;
using log4net;
using System.Reflection;
using System.Runtime.CompilerServices;
using LorreTro.WMI;
using LorreTro.UI;
using LorreTro.Helpers;
using LorreTro.Helpers.Storage;

using LorreTro.Manager.Properties;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;

using LorreTro.Virtualization;

namespace LorreTro.Manager
{
	public partial class SupportInformationProgressDialog : Form
	{
		private static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
		/// <summary>
		/// Connection timeout passed into every host's WMI connection options.
		/// </summary>
		private static readonly TimeSpan ScopeConnectTimeout = TimeSpan.FromSeconds( 30 );

		private readonly bool _isFullGui;
		private readonly string _reportsFolder;
		/// <summary>
		/// Bound to the synchronization context captured in the constructor, so it must be built on
		/// the UI thread; background code uses it to touch controls.
		/// </summary>
		private readonly TaskFactory _uiFactory;

		private readonly CancellationTokenSource _cts = new CancellationTokenSource();
		private readonly IDCInfo _info;

		/// <summary>
		/// Kept between Save as clicks, so an empty browse result reuses the previous path.
		/// </summary>
		private string _zipFileName;

		/// <summary>
		/// Incremented by worker threads through Interlocked and read by the timer tick on the UI
		/// thread.
		/// </summary>
		private int _counter;

		public SupportInformationProgressDialog( IDCInfo info, IHyperVManager hvManager )
		{
			_info = info;
			_uiFactory = new TaskFactory( TaskScheduler.FromCurrentSynchronizationContext() );

			_isFullGui = hvManager.LocalOperatingSystem.IsFullGui;

			var now = DateTime.Now;
			// Produces yyyyMMdd_HHmmss_fff with zero padding, e.g. 9:05:07.042 gives a time part
			// of 090507_042.
			var folderName = string.Format( "{0}{1:00}{2:00}_{3:00}{4:00}{5:00}_{6:000}", now.Date.Year, now.Date.Month, now.Date.Day, now.Hour, now.Minute, now.Second, now.Millisecond );

			_reportsFolder = Path.Combine( ProductInfo.GetLogDir(), folderName );

			InitializeComponent();
			richTextBoxInformation.Text = string.Format( Resources.SupportInfomation_Text, ProductInfo.GetSupportAddress() );
		}

		private void SupportInformationProgressDialog_Load( object sender, EventArgs e )
		{
			// Maximum stays 0 until StartProgress knows how many host tasks exist.
			supportInformationProgressBar.Maximum = 0;
			btnSaveAs.Visible = false;
			// ReSharper disable once InconsistentNaming
			Task.Run( () => StartProgress() );
		}

		// ReSharper disable once InconsistentNaming
		private async void StartProgress()
		{
			Action copyLocalFiles = null;
			Action uiLocalComplete = null;

			// The local machine's report goes in the root folder; datacenter hosts go under
			// <datacenter>/Hosts and cluster hosts under <datacenter>/Clusters/<cluster address>.
			var host = new Host( Environment.MachineName );
			_counter = 0;
			var ct = _cts.Token;

			const string hostsFolder = "Hosts";
			const string clustersFolder = "Clusters";
			try
			{
				var reportTasks = new List<Task>();
				reportTasks.Add( GetHostInfo( host, _reportsFolder ) );
				// Datacenters and clusters are walked in parallel, so every AddRange on the shared
				// list is done under a lock.
				Parallel.ForEach( _info.ListDatacenter(), datacenter =>
				{
					ct.ThrowIfCancellationRequested();

					var datacenterReportsFolder = Path.Combine( _reportsFolder, datacenter.Name );
					var hostsReportsFolder = Path.Combine( datacenterReportsFolder, hostsFolder );
					lock ( reportTasks ) reportTasks.AddRange( datacenter.Hosts.Select( h => GetHostInfo( h, hostsReportsFolder ) ) );

					var clustersReportsFolder = Path.Combine( datacenterReportsFolder, clustersFolder );
					Parallel.ForEach( datacenter.Clusters, cluster =>
					{
						ct.ThrowIfCancellationRequested();

						var clusterReportsFolder = Path.Combine( clustersReportsFolder, cluster.Address );
						lock ( reportTasks ) reportTasks.AddRange( cluster.Hosts.Select( h => GetHostInfo( h, clusterReportsFolder ) ) );
					} );
				} );
				await _uiFactory.StartNew(
					() =>
					{
						// Each host task normally increments the counter twice, so e.g. the local
						// host plus three datacenter hosts gives 4 tasks and a Maximum of 8.
						supportInformationProgressBar.Maximum = reportTasks.Count * 2;
						progressTimer.Start();
					}, ct )
					.ConfigureAwait( false );

				// A host task cancelled before it started makes this await throw an
				// OperationCanceledException, which the catch below handles by deleting the
				// folder.
				await Task.WhenAll( reportTasks ).ConfigureAwait( false );

				if ( copyLocalFiles == null ) copyLocalFiles = CopyLocalFiles;
				await Task.Run( copyLocalFiles, ct ).ConfigureAwait( false );

				// Checked again after the copy so Save as is not shown once the user has
				// cancelled.
				ct.ThrowIfCancellationRequested();
				if ( uiLocalComplete == null ) uiLocalComplete = ShowSaveButton;
				await _uiFactory.StartNew( uiLocalComplete, ct ).ConfigureAwait( false );
			}
			catch ( Exception ex )
			{
				// Cancellation only removes the partial folder; any other failure is shown to the
				// user and logged.
				if ( ex is OperationCanceledException )
				{
					DeleteDirectory();
				}
				else
				{
					ProductInfo.MsgBoxErrorDetailsInLog( "Collect technical support information failed.", null );
					Log.Error( ex );
				}
			}
		}

		/// <summary>
		/// Runs one host's collection on the thread pool; failures are written into that host's
		/// report instead of propagating.
		/// </summary>
		private Task GetHostInfo( Host host, string reportFolder )
		{
			return Task.Run( () =>
			{
				try
				{
					ManagementScope scope;
					// The finally counts the connection attempt even when it throws, so
					// unreachable hosts still advance the bar.
					try
					{
						var wmiCredentials = host.GetWmiCredentials();
						var connectionOptions = WmiHelper.CreateConnectionOptions( wmiCredentials.Username, wmiCredentials.Password, ScopeConnectTimeout );
						scope = WmiHelper.GetScope( host.Address, WmiConnectionType.Default, connectionOptions );
					}
					finally
					{
						Interlocked.Increment( ref _counter );
					}

					string noConnectedHostInfo = null;
					// Only a host whose Id is Guid.Empty gets this extra text: last connection
					// error, product version, license, instance name and two roaming settings.
					if ( host.Id == Guid.Empty )
					{
						var sb = new StringBuilder();

						if ( null != host.LastConnectionError )
						{
							sb.Append( Environment.NewLine );
							sb.AppendFormat( "Last connection error: {0}", host.LastConnectionError.Message );
						}

						sb.Append( Environment.NewLine );
						sb.AppendFormat( "{0} Version: {1}", ProductInfo.GetProductName(), ProductInfo.GetVersionString() );
						var licenseHelper = new ProductInfo.LicenseStatusHelper( "Support Information", ProductInfo.GetManagerPlusProductName(), ProductInfo.GetProductConstants() );
						licenseHelper.CheckLic();

						sb.Append( Environment.NewLine );
						sb.Append( "-- License information --" );
						sb.Append( Environment.NewLine );
						sb.Append( licenseHelper.GetLicenseInfo() );
						sb.Append( Environment.NewLine );

						if ( !string.IsNullOrEmpty( ProductInfo.GetInstanceName() ) )
						{
							sb.Append( Environment.NewLine );
							sb.AppendFormat( "Instance: '{0}'", ProductInfo.GetInstanceName() );
							sb.Append( Environment.NewLine );
						}

						sb.Append( Environment.NewLine );
						sb.Append( "-- Settings --" );
						sb.Append( Environment.NewLine );
						var roamingSettings = ApplicationData.Current.RoamingSettings;
						sb.AppendFormat( "{0}: {1}", "UseVmConsole", roamingSettings.GetValueOrDefault( "UseVmConsole", true ) );
						sb.Append( Environment.NewLine );
						sb.AppendFormat( "{0}: {1}", "GuestConsoleSmartSizing", roamingSettings.GetValueOrDefault( "GuestConsoleSmartSizing", false ) );
						sb.Append( Environment.NewLine );

						noConnectedHostInfo = sb.ToString();
					}

					var hostInformation = new HostInformation( scope, host.Id, noConnectedHostInfo );

					// Checked after the connection and before writing, so a cancelled run stops
					// before writing this host's report.
					_cts.Token.ThrowIfCancellationRequested();

					hostInformation.Output( reportFolder );
				}
				catch ( OperationCanceledException )
				{
				}
				catch ( Exception ex )
				{
					// Uses a scope built without connecting, so the error report can still name
					// the server and login.
					var hostInformationError = new HostInformation( GetNotConnectedHostScope( host ), host.Id, ex.Message );
					hostInformationError.Output( reportFolder );
				}

				// Second increment, reached after success, cancellation or a written error report.
				Interlocked.Increment( ref _counter );
			}, _cts.Token );
		}

		/// <summary>
		/// Builds a scope holding only the server address and current login; it never connects.
		/// </summary>
		private static ManagementScope GetNotConnectedHostScope( Host host )
		{
			var scope = new ManagementScope
			{
				Path = new ManagementPath { Server = host.Address },
				Options = new ConnectionOptions { Username = host.GetCurrentLogin() }
			};
			return scope;
		}

		private void progressTimer_Tick( object sender, EventArgs e )
		{
			// Skips the update when the counter exceeds Maximum, because setting ProgressBar.Value
			// above Maximum throws.
			if ( _counter > supportInformationProgressBar.Maximum ) return;

			supportInformationProgressBar.Value = _counter;
		}

		private void SupportInformationProgressDialog_FormClosing( object sender, FormClosingEventArgs e )
		{
			// Closing by any route cancels the workers; FormClosed then deletes the folder.
			_cts.Cancel();
		}

		private void btnCancel_Click( object sender, EventArgs e )
		{
			_cts.Cancel();
			Close();
		}

		/// <summary>
		/// Recursively removes the report folder; IO errors are only logged as warnings so closing
		/// is not interrupted.
		/// </summary>
		private void DeleteDirectory()
		{
			try
			{
				if ( Directory.Exists( _reportsFolder ) ) Directory.Delete( _reportsFolder, true );
			}
			catch ( IOException ioEx )
			{
				Log.Warn( ioEx.Message );
			}
			catch ( Exception ex )
			{
				Log.Error( ex );
			}
		}

		private void btnSaveAs_Click( object sender, EventArgs e )
		{
			try
			{
				var initialDirectory = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
				var scope = WmiHelper.GetLocalScope();
				var remoteFileBrowser = RemoteFileBrowserFactory.CreateInstance( this, scope, initialDirectory, null );

				remoteFileBrowser.FileExtensionFilter = "Zip files|*.zip";
				remoteFileBrowser.Title = Resources.SupportInformationProgressDialog_SaveAsDialogTitle;
				var path = remoteFileBrowser.BrowseForSaveAsFile();

				if ( !string.IsNullOrEmpty( path ) ) _zipFileName = path;

				if ( !string.IsNullOrEmpty( _zipFileName ) )
				{
					var toDeleteItem = string.Empty;
					if ( File.Exists( _zipFileName ) ) toDeleteItem = _zipFileName;
					else
					{
						// Walks up parent paths looking for one that exists as a file, which would
						// block creating the zip. E.g. choosing C:\a\b.zip when C:\a is a file
						// offers to delete C:\a, and the zip is then written at C:\a.
						var directory = _zipFileName;
						while ( true )
						{
							directory = Path.GetDirectoryName( directory );
							if ( string.IsNullOrEmpty( directory ) ) break;
							if ( File.Exists( directory ) )
							{
								toDeleteItem = directory;
								break;
							}
						}
					}

					if ( !string.IsNullOrEmpty( toDeleteItem ) )
					{
						var result = MessageBox.Show( string.Format( "File '{0}' will be oweritten. Do you want to continue?", toDeleteItem ), ProductInfo.GetProductTitle(), MessageBoxButtons.OKCancel, MessageBoxIcon.Question );
						if ( result != DialogResult.OK ) return;
						var item = new FileInfo( toDeleteItem ) { IsReadOnly = false };
						item.Delete();
						_zipFileName = toDeleteItem;
					}

					using ( new UI.WaitCursor() )
					{
						var zipFile = new FileInfo( _zipFileName );
						// ZipFile.CreateFromDirectory throws if the destination exists, so any
						// file left at the target is removed first.
						if ( zipFile.Exists ) zipFile.Delete();
						ZipFile.CreateFromDirectory( _reportsFolder, zipFile.FullName );
						// Queued on the UI thread, so Close runs only after this handler returns;
						// FormClosed then deletes the folder that was just zipped.
						_uiFactory.StartNew( Close );
						if ( _isFullGui )
						{
							Thread.Sleep( 1000 );
							ExplorerWindow.OpenFile( zipFile.FullName );
						}
						else
						{
							// Without a full GUI, no Explorer window is opened; the path is shown
							// in a message box instead.
							MessageBox.Show( string.Format( "Technical support information file created at '{0}'. Please send it to: {1}", _zipFileName, ProductInfo.GetSupportAddress() ), ProductInfo.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
						}
					}
				}
			}
			catch ( Exception ex )
			{
				Log.Error( ex );
				ProductInfo.MsgBoxErrorDetailsInLog( "Failed to create support information", null );
			}
		}

		/// <summary>
		/// Copies the manager config and the top-level files of the log directory. The report
		/// folder's subfolders are not copied, and CopyTo throws if a file of the same name already
		/// exists there.
		/// </summary>
		private void CopyLocalFiles()
		{
			var mgrPlusConfig = new FileInfo( ProductInfo.ManagerConfigurationPath );
			mgrPlusConfig.CopyTo( Path.Combine( _reportsFolder, "galtavex.Manager.exe.config" ) );

			var logDir = ProductInfo.GetLogDir();
			var logDirInfo = new DirectoryInfo( logDir );
			var logFiles = logDirInfo.GetFiles();
			foreach ( var file in logFiles )
				file.CopyTo( Path.Combine( _reportsFolder, file.Name ) );
		}

		/// <summary>
		/// Runs through _uiFactory on the UI thread; turns Cancel into a close button once
		/// collection is done.
		/// </summary>
		private void ShowSaveButton()
		{
			btnSaveAs.Visible = true;
			btnCancel.Text = Resources.SupportInformationProgressDialog_CloseButtonText;
		}

		private void richTextBox1_LinkClicked( object sender, LinkClickedEventArgs e )
		{
			// The mail link is opened only when the OS has a full GUI.
			if ( _isFullGui ) Process.Start( ProductInfo.GetMailSupportLink( Resources.SupportInformation_Subject, Resources.SupportInformation_Body ) );
		}

		private void SupportInformationProgressDialog_FormClosed( object sender, FormClosedEventArgs e )
		{
			// Runs after every close, including after a successful zip, so the unzipped folder
			// never outlives the dialog.
			DeleteDirectory();
		}
	}
}
