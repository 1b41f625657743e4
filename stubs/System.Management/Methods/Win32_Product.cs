// Stands in for the Windows WMI service with a Hyper-V host behind it: Win32_Product.Install
// (root\cimv2). The host records the package as an installed product, named after the package
// file (the package itself is not opened), with the folder it came from and today's date; a
// product already recorded under that name is installed again in place. No package location
// gives 1619 (ERROR_INSTALL_PACKAGE_OPEN_FAILED), as Windows Installer does.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static class Win32_Product
	{
		private const uint PackageOpenFailed = 1619;

		[CimMethod("Win32_Product", "Install")]
		private static void Install(MethodCall call)
		{
			string location = call["PackageLocation"] as string;
			if (string.IsNullOrEmpty(location))
			{
				call.ReturnValue = PackageOpenFailed;
				return;
			}
			int slash = location.LastIndexOfAny(new[] { '\\', '/' });
			string file = location.Substring(slash + 1);
			string name = IO.Path.GetFileNameWithoutExtension(file);
			var repo = call.Repository;
			if (!repo.InstancesOf(call.Namespace, "Win32_Product").Any(p => string.Equals(p.Get("Name") as string, name, StringComparison.OrdinalIgnoreCase)))
			{
				repo.Create(call.Namespace, "Win32_Product", new Dictionary<string, object>
				{
					["IdentifyingNumber"] = Guid.NewGuid().ToString("B").ToUpperInvariant(),
					["Name"] = name,
					["InstallDate"] = DateTime.Now.ToString("yyyyMMdd", Globalization.CultureInfo.InvariantCulture),
					["InstallSource"] = slash < 0 ? "" : location.Substring(0, slash + 1),
					["PackageName"] = file
				});
			}
			call.ReturnValue = 0;
		}
	}
}
