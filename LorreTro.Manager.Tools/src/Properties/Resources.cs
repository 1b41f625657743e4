using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace LorreTro.Manager.Tools.Properties
{
	/// <summary>
	/// Serves the resources Resources.Designer.cs names; the tree holds no .resx for them. Each
	/// image is a blank (transparent) placeholder of the size it is shown at, each string its text.
	/// Like a resource lookup, every read of an image gives a new one; a name Resources does not
	/// declare gives null.
	/// </summary>
	internal sealed class PlaceholderResourceManager : ResourceManager
	{
		private static readonly Dictionary<string, string> Strings = new Dictionary<string, string>
		{
			{ "About", "About " },
			{ "Error", "Error" },
			{ "HyperVHostFormatMessage", "HyperV host -> {0}" },
			{ "HyperVHostsFormatMessage", "One of HyperV hosts are not available -> {0}." },
			{ "InstanceNameIsNotValidFormat", "Instance name shall have a valid format." },
			{ "LicenseActivation", "License information" },
			{ "LicensedVersion", "Licensed version" },
			{ "LicenseExceededFormatMessage", "License exceeded" },
			{ "LicenseExpiration", "License expires on" },
			{ "LicenseExpired", "License is expired" },
			{ "LicenseExpireDaysFormatMessage", "Your license will expire in {0} days." },
			{ "LicenseFileIsNotValid", "License file is not valid" },
			{ "LicenseFileNotFound", "License file was not found!" },
			{ "LicenseSocketExceededFormatMessage", "TOTAL Maximum of {0} sockets in license exceeded." },
			{ "LimitedFreeVersion", "Limited free version (1 Hyper-V host)." },
			{ "MustInstallLicense", "You must have valid license file for Hyper-V Manager to manage Hyper-V hosts." },
			{ "NoMoreThanSpecifiedCpuFormatMessage", "Maximum of {0} CPUs allowed." },
			{ "NoMoreThanSpecifiedHostsFormatMessage", "Maximum of {0} Hyper-V hosts allowed." },
			{ "NotAvailableMessage", "Not available" },
			{ "OneSecondRemaining", "less than a second" },
			{ "OnlyAvailableInFullVersionFormatMessage", "Operation disabled. This feature only available in full version {0}!" },
			{ "RenewMessage", "Your license will expire in {0} days.\r\nRenew your license or obtain one for {1}partner{2} or {3}email{4} to keep on operating {5} product we are sorry to have to break this to you.\r\nBe sure to renew your valid galtavex license in order not to loose support or maintenance." },
			{ "SecondsRemainingFormat", "{0} seconds remaining" },
			{ "SeeLogForDetails", "See log for details" },
			{ "TotalSocketInuseFormatMessage", "TOTAL Socket -> {0} in use (license {1})" },
			{ "TrialLicenseViolationMessage", "Fair use license violation{0}less than {1} Hyper-V systems and {2} Sockets in total" },
			{ "TrialVersion", "Trial version" },
			{ "VersionFormat", "Version {0}" }
		};

		/// <summary>Sizes other than the 16 x 16 of the tree, toolbar and status icons.</summary>
		private static readonly Dictionary<string, Size> Sizes = new Dictionary<string, Size>
		{
			{ "_59", new Size(32, 32) },
			{ "_59pro", new Size(32, 32) },
			{ "startup_window_static", new Size(500, 300) }
		};

		public override string GetString(string name)
		{
			return GetString(name, null);
		}

		public override string GetString(string name, CultureInfo culture)
		{
			string text;
			return Strings.TryGetValue(name, out text) ? text : null;
		}

		public override object GetObject(string name)
		{
			return GetObject(name, null);
		}

		public override object GetObject(string name, CultureInfo culture)
		{
			var property = typeof(Resources).GetProperty(name, BindingFlags.Public | BindingFlags.Static);
			if (property == null)
				return null;

			Size size;
			if (!Sizes.TryGetValue(name, out size))
				size = new Size(16, 16);

			if (property.PropertyType == typeof(Bitmap))
				return new Bitmap(size.Width, size.Height);
			if (property.PropertyType == typeof(Icon))
				return BlankIcon(size);
			return GetString(name, culture);
		}

		/// <summary>
		/// A transparent 32-bit icon built in memory in the .ico layout.
		/// </summary>
		private static Icon BlankIcon(Size size)
		{
			int pixels = size.Width * size.Height * 4;
			int mask = (size.Width + 31) / 32 * 4 * size.Height;
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				// ICONDIR, one ICONDIRENTRY
				writer.Write((short)0);
				writer.Write((short)1);
				writer.Write((short)1);
				writer.Write((byte)size.Width);
				writer.Write((byte)size.Height);
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write((short)1);
				writer.Write((short)32);
				writer.Write(40 + pixels + mask);
				writer.Write(22);
				// BITMAPINFOHEADER (height counts the colour and the mask rows)
				writer.Write(40);
				writer.Write(size.Width);
				writer.Write(size.Height * 2);
				writer.Write((short)1);
				writer.Write((short)32);
				writer.Write(0);
				writer.Write(pixels + mask);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0);
				writer.Write(new byte[pixels]);
				for (int i = 0; i < mask; i++)
					writer.Write((byte)0xFF);
				writer.Flush();
				stream.Position = 0;
				return new Icon(stream);
			}
		}
	}
}
