using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using LorreTro.Helpers.Storage;
using LorreTro.License.Tools;
using LorreTro.Manager.Tools.Properties;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

// The tests point ProgramDataPath at a folder of their own.
[assembly: InternalsVisibleTo("LorreTro.Tests")]

namespace LorreTro.Manager.Tools
{
	/// <summary>
	/// What the programs of the suite know about the product: names, folders, edition, licence
	/// folder and product codes, the plug-ins the Manager loads and the addresses it shows.
	/// </summary>
	public static partial class ProductInfo
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public enum AvEngine
		{
			Unknown,
			GfiVipre
		}

		#region Names

		public const string CompanyUrl = "https://www.galtavex.example";

		/// <summary>
		/// The pages behind the Manager's banners, in the order MainForm shows the banner images.
		/// </summary>
		public static readonly string[] BannerLinks =
		{
			CompanyUrl + "/manager",
			CompanyUrl + "/cloud-security",
			CompanyUrl + "/converter",
			CompanyUrl + "/manager-free"
		};

		public const string OptimizerMainPipeName = "galtavex.Optimizer.Main";

		private const string InstanceArgument = "/instance:";

		/// <summary>
		/// The edition is the product this assembly is built for (its AssemblyProduct).
		/// </summary>
		public static bool IsManagerPlus()
		{
			var product = typeof(ProductInfo).Assembly.GetCustomAttribute<AssemblyProductAttribute>();
			return product != null && product.Product == AssemblyVersion.ManagerPlusProductName;
		}

		/// <summary>
		/// This build is not the Cyleno edition, which keeps VMs from being deleted.
		/// </summary>
		public static bool IsCyleno()
		{
			return false;
		}

		public static string GetProductName()
		{
			return IsManagerPlus() ? AssemblyVersion.ManagerPlusProductName : AssemblyVersion.ProductName;
		}

		public static string GetManagerPlusProductName()
		{
			return AssemblyVersion.ManagerPlusProductName;
		}

		public static string GetProductTitle()
		{
			var title = IsManagerPlus() ? AssemblyVersion.ManagerPlusProductName : AssemblyVersion.ProductFolderName;
			var instance = GetInstanceName();
			return string.IsNullOrEmpty(instance) ? title : string.Format("{0} ({1})", title, instance);
		}

		public static string GetGuestConsoleTitle()
		{
			return GetProductName() + " Guest Console";
		}

		public static string GetVersionString()
		{
			return typeof(ProductInfo).Assembly.GetName().Version.ToString();
		}

		public static string GetUpdateProductId()
		{
			return IsManagerPlus() ? "galtavex.ManagerPlus" : "galtavex.Manager";
		}

		/// <summary>
		/// The instance this program runs as, given on its command line as "/instance:NAME";
		/// empty when none is given.
		/// </summary>
		public static string GetInstanceName()
		{
			var argument = Environment.GetCommandLineArgs().Skip(1)
				.FirstOrDefault(a => a.StartsWith(InstanceArgument, StringComparison.Ordinal));
			if (argument == null)
				return string.Empty;

			var name = argument.Substring(InstanceArgument.Length).Trim();
			// The name becomes part of folder and mutex names.
			if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				throw new InvalidOperationException(Resources.InstanceNameIsNotValidFormat);
			return name;
		}

		/// <summary>
		/// The product's folder name (under the roaming and the common application data); each
		/// instance has its own.
		/// </summary>
		public static string GetProductFolderName()
		{
			var folder = IsManagerPlus() ? AssemblyVersion.ManagerPlusProductFolderName : AssemblyVersion.ProductFolderName;
			var instance = GetInstanceName();
			return string.IsNullOrEmpty(instance) ? folder : folder + "_" + instance;
		}

		public static Icon GetMainIcon()
		{
			return IsManagerPlus() ? Resources._59pro : Resources._59;
		}

		public static Image GetAboutImage()
		{
			return Resources.startup_window_static;
		}

		public static string GetSupportAddress()
		{
			return "support@galtavex.example";
		}

		public static string GetMailSupportLink(string subject, string body)
		{
			return string.Format("mailto:{0}?subject={1}&body={2}", GetSupportAddress(),
				Uri.EscapeDataString(subject ?? string.Empty), Uri.EscapeDataString(body ?? string.Empty));
		}

		public static string GetByuProductUrl()
		{
			return CompanyUrl + "/buy";
		}

		public static string GetTrialDownloadUrl()
		{
			return CompanyUrl + "/download/trial";
		}

		public static string GetEmailNotificationPrefix()
		{
			return "[" + GetProductName() + "]";
		}

		#endregion

		#region Folders and files

		private static string _programDataPath;

		/// <summary>
		/// The product's folder under the common application data: the licences, the
		/// datacenter list, the logs and the templates are kept here.
		/// </summary>
		public static string ProgramDataPath
		{
			get
			{
				return _programDataPath ?? (_programDataPath = Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
					AssemblyVersion.Company, GetProductFolderName()));
			}
			internal set { _programDataPath = value; }
		}

		private static string _managerConfigurationPath;

		/// <summary>
		/// The Manager's configuration file, beside the programs.
		/// </summary>
		public static string ManagerConfigurationPath
		{
			get { return _managerConfigurationPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "galtavex.Manager.exe.config"); }
			internal set { _managerConfigurationPath = value; }
		}

		/// <summary>
		/// The file the log goes to, set by ConfigureLogFileName.
		/// </summary>
		public static string LogFileName { get; private set; }

		public static string GetLogDir()
		{
			var dir = Path.Combine(ProgramDataPath, "Logs");
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Sends the log to the given file in the log folder; without a name the program's own name
		/// is used (e.g. galtavex.Manager.txt). A log4net section in the program's configuration
		/// can use the path as %property{LogFileName}; without one a rolling file log is set up.
		/// </summary>
		public static void ConfigureLogFileName(string logFileName = null)
		{
			if (string.IsNullOrEmpty(logFileName))
			{
				var entry = Assembly.GetEntryAssembly();
				logFileName = (entry != null ? entry.GetName().Name : AssemblyVersion.ManagerConsoleAssemblyTitle) + ".txt";
			}

			LogFileName = Path.Combine(GetLogDir(), logFileName);
			GlobalContext.Properties["LogFileName"] = LogFileName;

			if (ConfigurationManager.GetSection("log4net") != null)
				XmlConfigurator.Configure();
			if (LogManager.GetRepository().Configured)
				return;

			var appender = new RollingFileAppender
			{
				File = LogFileName,
				AppendToFile = true,
				RollingStyle = RollingFileAppender.RollingMode.Size,
				MaxSizeRollBackups = 10,
				MaximumFileSize = "10MB",
				Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline")
			};
			appender.ActivateOptions();
			BasicConfigurator.Configure(appender);
		}

		/// <summary>
		/// The file the datacenters, clusters and hosts are kept in.
		/// </summary>
		public static string GetDataPath()
		{
			return Path.Combine(ProgramDataPath, "DCInfo.dat");
		}

		/// <summary>
		/// The VM template library chosen in the options; empty when none is chosen.
		/// </summary>
		public static string GetTemplatesDir()
		{
			return ApplicationData.Current.RoamingSettings.GetValueOrDefault(SettingNames.TemplateLibraryDir, string.Empty);
		}

		/// <summary>
		/// The template library chosen in the options, else the one in the product's folder.
		/// </summary>
		public static string CheckGetTemplatesDir()
		{
			return CheckGetDir(SettingNames.TemplateLibraryDir, "Templates");
		}

		public static string CheckGetVhdTemplatesDir()
		{
			return CheckGetDir(SettingNames.VhdTemplateLibraryDir, Path.Combine("Templates", "VHD"));
		}

		public static string CheckGetIsoTemplatesDir()
		{
			return CheckGetDir(SettingNames.IsoTemplateLibraryDir, Path.Combine("Templates", "ISO"));
		}

		private static string CheckGetDir(string settingName, string defaultDir)
		{
			var dir = ApplicationData.Current.RoamingSettings.GetValueOrDefault(settingName, string.Empty);
			return string.IsNullOrEmpty(dir) ? Path.Combine(ProgramDataPath, defaultDir) : dir;
		}

		/// <summary>
		/// The transfer disk the Manager mounts to local VMs: a VHDX where the host has the v2
		/// virtualization namespace, else a VHD.
		/// </summary>
		public static string GetTransferDiskPath(bool virtualizationV2)
		{
			return Path.Combine(ProgramDataPath, "TransferDisk", virtualizationV2 ? "TransferDisk.vhdx" : "TransferDisk.vhd");
		}

		public static string GetDotNetPath(bool x64 = false)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Microsoft.NET",
				x64 ? "Framework64" : "Framework", "v4.0.30319");
		}

		public static bool IsSqliteProvider(string providerName)
		{
			return !string.IsNullOrEmpty(providerName) && providerName.IndexOf("SQLite", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public static AvEngine GetAvEngine()
		{
			AvEngine engine;
			return Enum.TryParse(ApplicationData.Current.RoamingSettings.GetValueOrDefault(SettingNames.AvEngineType, string.Empty), out engine)
				? engine
				: AvEngine.Unknown;
		}

		#endregion

		#region Tools beside the Manager

		public static string GetFileManagerPath()
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "galtavex.FileManager.exe");
		}

		/// <summary>
		/// The installed Encryptor, or null when it is not installed.
		/// </summary>
		public static string GetEncryptorPath()
		{
			return GetInstalledPath(AssemblyVersion.Company, "Encryptor", "galtavex.Encryptor.exe");
		}

		public static string GetEncryptorProductName()
		{
			return AssemblyVersion.Company + " Encryptor";
		}

		public static string GetEncryptorUrl()
		{
			return CompanyUrl + "/encryptor";
		}

		public static string GetStarWindConsolePath()
		{
			return GetInstalledPath("StarWind Software", "StarWind", "StarWindManagementConsole.exe");
		}

		public static string GetStarWindProductName()
		{
			return "StarWind Virtual SAN";
		}

		public static string GetStarWindUrl()
		{
			return "https://www.starwind.example";
		}

		public static string GetStarWindConsoleName()
		{
			return "StarWind Management Console";
		}

		public static string GetCylenoConsolePath()
		{
			return GetInstalledPath("Cyleno", "Console", "Cyleno.Console.exe");
		}

		public static string GetCylenoProductName()
		{
			return "Cyleno";
		}

		public static string GetCylenoUrl()
		{
			return "https://www.cyleno.example";
		}

		public static string GetCylenoConsoleName()
		{
			return "Cyleno Console";
		}

		private static string GetInstalledPath(params string[] parts)
		{
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Path.Combine(parts));
			return File.Exists(path) ? path : null;
		}

		public static void ShellExecute(string path)
		{
			using (Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }))
			{
			}
		}

		#endregion

		#region Messages

		public static string GetErrorDetailsInLog(string message)
		{
			return string.Format("{0}{1}{2}.", message, Environment.NewLine, Resources.SeeLogForDetails);
		}

		public static void MsgBoxErrorDetailsInLog(string message, IWin32Window owner = null)
		{
			MessageBox.Show(owner, GetErrorDetailsInLog(message), GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		#endregion

		#region Plug-ins

		/// <summary>
		/// The plug-ins of every edition: (assembly file, plug-in type).
		/// </summary>
		public static IEnumerable<Tuple<string, string>> GetPluginsInfo()
		{
			yield return Tuple.Create("LorreTro.HyperVManager.Plugin.dll", "LorreTro.HyperVManager.Plugin.HyperVManagerPlugin");
			yield return Tuple.Create("LorreTro.Summary.Plugin.dll", "LorreTro.Summary.Plugin.SummaryPlugin");
			yield return Tuple.Create("LorreTro.FailoverClustering.Plugin.dll", "LorreTro.FailoverClustering.Plugin.FailoverClusteringPlugin");
		}

		/// <summary>
		/// The plug-ins of the licensed editions; the free edition shows placeholders instead.
		/// </summary>
		public static IEnumerable<Tuple<string, string>> GetAdditionalNonFreePluginsInfo()
		{
			yield return Tuple.Create("LorreTro.Monitor.Plugin.dll", "LorreTro.Monitor.Plugin.MonitorPlugin");
		}

		/// <summary>
		/// The antivirus plug-ins of Manager Plus. This suite holds none.
		/// </summary>
		public static IEnumerable<Tuple<string, string>> GetAdditionalSecurityManagerPluginsInfo()
		{
			return Enumerable.Empty<Tuple<string, string>>();
		}

		#endregion
	}
}
