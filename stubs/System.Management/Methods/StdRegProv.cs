// Stands in for the Windows WMI service with a Hyper-V host behind it: the registry provider
// StdRegProv (root\cimv2): values and the subkeys of a key. The host's registry is the REGISTRY
// element of its host file: KEY PATH="HKEY_LOCAL_MACHINE\subkey" holding REGVALUE NAME
// TYPE="REG_DWORD" with the value as text; the subkeys of a key are the KEYs below its PATH.
// A key or value the host does not have gives 2 (ERROR_FILE_NOT_FOUND), a value of another type
// 1, as on Windows.
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace System.Management
{
	internal static class StdRegProv
	{
		private const uint FileNotFound = 2, WrongType = 1;

		private static readonly ConditionalWeakTable<CimRepository, XElement> Registries = new ConditionalWeakTable<CimRepository, XElement>();

		[CimMethod("StdRegProv", "GetDWORDValue")]
		private static void GetDWORDValue(MethodCall call)
		{
			var value = Find(call, "REG_DWORD");
			if (value != null)
				call.SetOut("uValue", uint.Parse(value.Value.Trim(), Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>EnumKey: the names of the subkeys of the key the call names (2 for a key the host does not have).</summary>
		[CimMethod("StdRegProv", "EnumKey")]
		private static void EnumKey(MethodCall call)
		{
			var registry = Registry(call);
			string path = Hive(call.Arg<uint>("hDefKey", 0x80000002)) + "\\" + (call["sSubKeyName"] as string ?? "").Trim('\\');
			var names = registry.Elements("KEY").Select(k => ((string)k.Attribute("PATH")).Trim('\\'))
				.Where(k => k.Length > path.Length + 1 && k.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase))
				.Select(k => k.Substring(path.Length + 1).Split('\\')[0])
				.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
			if (names.Length == 0 && !registry.Elements("KEY").Any(k => string.Equals(((string)k.Attribute("PATH")).Trim('\\'), path, StringComparison.OrdinalIgnoreCase)))
			{
				call.ReturnValue = FileNotFound;
				return;
			}
			call.SetOut("sNames", names);
		}

		private static XElement Registry(MethodCall call) =>
			Registries.GetValue(call.Repository, repo => XDocument.Load(repo.FilePath).Root.Element("REGISTRY") ?? new XElement("REGISTRY"));

		/// <summary>The REGVALUE the call names, of the type asked for; null with the return code set otherwise.</summary>
		private static XElement Find(MethodCall call, string type)
		{
			var registry = Registry(call);
			string path = Hive(call.Arg<uint>("hDefKey", 0x80000002)) + "\\" + (call["sSubKeyName"] as string ?? "").Trim('\\');
			var key = registry.Elements("KEY").FirstOrDefault(k => string.Equals(((string)k.Attribute("PATH")).Trim('\\'), path, StringComparison.OrdinalIgnoreCase));
			var value = key?.Elements("REGVALUE").FirstOrDefault(v => string.Equals((string)v.Attribute("NAME"), call["sValueName"] as string ?? "", StringComparison.OrdinalIgnoreCase));
			if (value == null)
			{
				call.ReturnValue = FileNotFound;
				return null;
			}
			if (!string.Equals((string)value.Attribute("TYPE"), type, StringComparison.OrdinalIgnoreCase))
			{
				call.ReturnValue = WrongType;
				return null;
			}
			return value;
		}

		private static string Hive(uint hDefKey)
		{
			switch (hDefKey)
			{
				case 0x80000000: return "HKEY_CLASSES_ROOT";
				case 0x80000001: return "HKEY_CURRENT_USER";
				case 0x80000003: return "HKEY_USERS";
				case 0x80000005: return "HKEY_CURRENT_CONFIG";
				default: return "HKEY_LOCAL_MACHINE";
			}
		}
	}
}
