using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using LorreTro.License.Tools;
using LorreTro.Manager.Tools.Properties;
using LorreTro.UI;
using log4net;

namespace LorreTro.Manager.Tools
{
	public static partial class ProductInfo
	{
		/// <summary>
		/// The product codes a licence of each edition carries.
		/// </summary>
		public static readonly int[] Manager = { 7001 };
		public static readonly int[] ManagerPlus = { 7002 };
		public static readonly int[] ManagerAndManagerPlus = Manager.Concat(ManagerPlus).ToArray();

		/// <summary>
		/// A licence instance covers one host of up to two CPU sockets.
		/// </summary>
		private const int SocketsPerLicense = 2;

		private const string BuyLinkText = "Buy license now!";

		// The status texts CheckLic passes to the licence check; MainForm tests Status against
		// "Need to activate".
		private const string FreeVersionStatus = "Free version";
		private const string InvalidStatus = "Invalid";

		private static readonly object SyncSockets = new object();
		// CPU sockets of each connected host, by machine (a host added twice counts once).
		private static readonly Dictionary<Guid, long> SocketsByHost = new Dictionary<Guid, long>();

		public static int[] GetProductConstants()
		{
			return IsManagerPlus() ? ManagerPlus : Manager;
		}

		/// <summary>
		/// The folder that holds the Licenses folder.
		/// </summary>
		public static string GetLicenseManagerDir()
		{
			return ProgramDataPath;
		}

		public static string GetLicenseDir(bool create = false)
		{
			var dir = Path.Combine(GetLicenseManagerDir(), "Licenses");
			if (create)
				Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// The licence helper of the product. Throws InvalidOperationException when licences are
		/// installed and none of them is valid (corrupted, tampered or of another product).
		/// </summary>
		public static LicenseStatusHelper GetProductLicenseHelper()
		{
			var helper = new LicenseStatusHelper("Product", GetProductName(), GetProductConstants());
			if (helper.Status == InvalidStatus)
				throw new InvalidOperationException(Resources.LicenseFileIsNotValid);
			return helper;
		}

		/// <summary>
		/// Checks the licences again in every licence helper, e.g. after one was installed.
		/// </summary>
		public static void UpdateLicenseHelpers()
		{
			foreach (var helper in LicenseStatusHelper.GetHelpers())
				helper.CheckLic();
		}

		/// <summary>
		/// Fair use of a trial licence: no more hosts than its instances and no more CPU sockets
		/// than they cover, over the hosts connected so far.
		/// </summary>
		public static void SilentTrialValidation(LorreTro.License.Tools.License license)
		{
			if (!license.IsTrial() || license.LicenceInstances <= 0)
				return;

			int hosts;
			long sockets;
			lock (SyncSockets)
			{
				hosts = SocketsByHost.Count;
				sockets = SocketsByHost.Values.Sum();
			}

			if (hosts > license.LicenceInstances || sockets > license.LicenceInstances * SocketsPerLicense)
				throw new TrialLicenseExcepionViolation(string.Format(Resources.TrialLicenseViolationMessage,
					": ", license.LicenceInstances, license.LicenceInstances * SocketsPerLicense));
		}

		/// <summary>
		/// SilentTrialValidation that also logs a violation.
		/// </summary>
		public static void TrialValidation(LorreTro.License.Tools.License license)
		{
			try
			{
				SilentTrialValidation(license);
			}
			catch (TrialLicenseExcepionViolation ex)
			{
				Log.Warn(ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Counts the CPU sockets of a connected host; gives the licence error when the sockets of
		/// all connected hosts go over what the licences cover, else null. The free edition is
		/// limited by its host count instead.
		/// </summary>
		public static Exception ValidateSocketLicense(Guid hostId, Guid hostUuid, long sockets)
		{
			var key = hostUuid == Guid.Empty ? hostId : hostUuid;
			var allowed = LicenseStatusHelper.TotalSocketsAllowed;
			lock (SyncSockets)
			{
				SocketsByHost[key] = sockets;
				var inUse = SocketsByHost.Values.Sum();
				Log.InfoFormat(Resources.TotalSocketInuseFormatMessage, inUse, allowed == int.MaxValue ? "unlimited" : allowed.ToString());
				if (inUse <= allowed)
					return null;

				// The refused host takes no sockets.
				SocketsByHost.Remove(key);
			}
			return new HostLimitExceededLicenseException(string.Format(Resources.LicenseSocketExceededFormatMessage, allowed));
		}

		/// <summary>
		/// Forgets the counted sockets before the hosts are connected again.
		/// </summary>
		public static void ClearLicenseSocketsInfo()
		{
			lock (SyncSockets)
				SocketsByHost.Clear();
		}

		/// <summary>
		/// Licensed editions enable the support of newer Windows versions.
		/// </summary>
		public static bool NewFeaturesEnabled()
		{
			return !new LicenseStatusHelper("New features", GetProductName(), GetProductConstants()).IsFreeVersion;
		}

		/// <summary>
		/// The edition and expiry the licences in the licence folder give. With no valid licence
		/// the product runs as its free edition.
		/// </summary>
		public class LicenseStatusHelper
		{
			private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			private static readonly List<WeakReference> Helpers = new List<WeakReference>();

			private readonly object _sync = new object();
			private readonly string _name;
			private readonly string _productName;
			private readonly int[] _productCodes;

			/// <summary>
			/// Hosts the last licence check allows: one in the free edition, int.MaxValue when the
			/// licences set no number.
			/// </summary>
			public static int TotalHostAllowed { get; private set; } = 1;

			/// <summary>
			/// CPU sockets the last licence check allows; int.MaxValue when unlimited.
			/// </summary>
			public static int TotalSocketsAllowed { get; private set; } = int.MaxValue;

			public LicenseStatusHelper(string name, string productName, int[] productCodes)
			{
				_name = name;
				_productName = productName;
				_productCodes = productCodes;
				CheckLic();
				lock (Helpers)
				{
					Helpers.RemoveAll(h => !h.IsAlive);
					Helpers.Add(new WeakReference(this));
				}
			}

			/// <summary>
			/// Raised by CheckLic when the edition, the licence or its status changed.
			/// </summary>
			public event EventHandler LicenseChanged;

			public bool IsFreeVersion { get; private set; } = true;

			public bool IsTrial { get; private set; }

			public bool IsValidLicense { get; private set; }

			/// <summary>
			/// The licence in force, or null.
			/// </summary>
			public LorreTro.License.Tools.License License { get; private set; }

			public string Status { get; private set; }

			/// <summary>
			/// Days until the licence expires; negative when the last licence has expired,
			/// int.MinValue when there is none.
			/// </summary>
			public int ExpireDays { get; private set; } = int.MinValue;

			internal static List<LicenseStatusHelper> GetHelpers()
			{
				lock (Helpers)
					return Helpers.Select(h => h.Target).OfType<LicenseStatusHelper>().ToList();
			}

			/// <summary>
			/// An empty text when the licences allow the product to run (a valid licence or the
			/// free edition), else the reason they don't.
			/// </summary>
			public static string GetSilentLicenseStatus()
			{
				var helper = new LicenseStatusHelper("Silent", GetProductName(), GetProductConstants());
				return helper.IsValidLicense || helper.Status == FreeVersionStatus ? string.Empty : helper.Status;
			}

			/// <summary>
			/// Reads the licences of the licence folder again.
			/// </summary>
			public void CheckLic()
			{
				string status;
				var license = PerHostLicensingHelper.GetLicenseStatus(GetLicenseManagerDir(), _productCodes, out status,
					freeVersion: FreeVersionStatus, fullVersion: "Full version", trialVersion: Resources.TrialVersion,
					invalidLic: InvalidStatus, needActivateTrial: "Need to activate", expired: "Expired",
					expiredDays: "Expires in {0} days", notActivated: "not activated", showLicenseCount: false,
					trialValidationHandler: TrialValidation);

				var isValid = license != null && !license.IsFree();
				var isTrial = license != null && license.IsTrial();
				var expireDays = license != null
					? (int)Math.Ceiling((license.ExpiredDate - DateTime.Now).TotalDays)
					: GetExpiredDays();

				bool changed;
				lock (_sync)
				{
					changed = Status != null && (isValid != IsValidLicense || isTrial != IsTrial || status != Status ||
						(license == null ? License != null : License == null || license.LicenseId != License.LicenseId));
					License = license;
					IsValidLicense = isValid;
					IsFreeVersion = !isValid;
					IsTrial = isTrial;
					Status = status;
					ExpireDays = expireDays;
				}

				if (isValid)
				{
					var instances = new LicenseManager(GetLicenseManagerDir(), _productCodes, trialValidationHandler: SilentTrialValidation)
						.GetInstanceLicensesCount();
					TotalHostAllowed = instances > 0 ? instances : int.MaxValue;
					TotalSocketsAllowed = instances > 0 ? instances * SocketsPerLicense : int.MaxValue;
				}
				else
				{
					TotalHostAllowed = 1;
					TotalSocketsAllowed = int.MaxValue;
				}

				Log.DebugFormat("{0}: license status '{1}'", _name, status);
				if (changed)
					LicenseChanged?.Invoke(this, EventArgs.Empty);
			}

			/// <summary>
			/// Days since the last of this product's genuine licences expired; int.MinValue when
			/// none has.
			/// </summary>
			private int GetExpiredDays()
			{
				var expired = new LicenseManager(GetLicenseManagerDir(), _productCodes).GetLicensesSafe()
					.Where(l => _productCodes.Contains(l.ProductCode) && l.IsExpired() && IsGenuine(l))
					.Select(l => (DateTime?)l.ExpiredDate)
					.Max();
				return expired.HasValue ? (int)Math.Floor((expired.Value - DateTime.Now).TotalDays) : int.MinValue;
			}

			private static bool IsGenuine(LorreTro.License.Tools.License license)
			{
				try
				{
					return license.VerifyLicenseFromAssembly();
				}
				catch (LicenseException)
				{
					return false;
				}
			}

			/// <summary>
			/// In the free edition shows that the feature needs a licence and returns true; else
			/// returns false.
			/// </summary>
			public bool BlockInFreeVersion(Feature feature)
			{
				if (!IsFreeVersion)
					return false;
				BlockInFreeVersionMessage(feature);
				return true;
			}

			/// <summary>
			/// Tells that the feature (without one: the free edition's host limit) needs a licence,
			/// with a link to buy one.
			/// </summary>
			public virtual void BlockInFreeVersionMessage(Feature? feature = null)
			{
				var title = feature.HasValue ? FeatureHelper.GetName(feature.Value) : Resources.LimitedFreeVersion;
				var text = feature.HasValue
					? string.Format(Resources.OnlyAvailableInFullVersionFormatMessage, _productName)
					: string.Format(Resources.NoMoreThanSpecifiedHostsFormatMessage, TotalHostAllowed);
				using (var form = new MessageLinkForm(title, text))
				{
					form.SetLink(BuyLinkText, GetByuProductUrl(), true);
					form.ShowDialog();
				}
			}

			public string GetExpireMessageText()
			{
				return ExpireDays < 0 && ExpireDays != int.MinValue
					? Resources.LicenseExpired
					: string.Format(Resources.LicenseExpireDaysFormatMessage, ExpireDays);
			}

			public void ShowExpireMessageForm(bool showBuyLink)
			{
				using (var form = new MessageLinkForm(Resources.LicenseActivation, GetExpireMessageText()))
				{
					if (showBuyLink)
						form.SetLink(BuyLinkText, GetByuProductUrl(), true);
					form.ShowDialog();
				}
			}

			/// <summary>
			/// The licence in force, for the support information.
			/// </summary>
			public string GetLicenseInfo()
			{
				var sb = new StringBuilder();
				sb.AppendLine(string.Format("License status: {0}", Status));
				var license = License;
				if (license != null)
					sb.AppendLine(string.Format("License: {0}, product {1}, {2}, instances {3}, {4} {5:d}",
						license.LicenseId, license.ProductCode,
						license.IsTrial() ? Resources.TrialVersion : Resources.LicensedVersion,
						license.LicenceInstances, Resources.LicenseExpiration, license.ExpiredDate));
				sb.AppendLine(string.Format("Hosts allowed: {0}", TotalHostAllowed == int.MaxValue ? "unlimited" : TotalHostAllowed.ToString()));
				return sb.ToString();
			}
		}
	}
}
