using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace LorreTro.Virtualization
{
	/// <summary>
	/// Property values of one WMI instance given as CIM-XML text (GetText(CimDtd20), the embedded
	/// instances WMI methods return, e.g. Msvm_VirtualHardDiskSettingData or CIM_Error).
	/// </summary>
	public class XmlDocProperties
	{
		private readonly XPathNavigator _navigator;

		public XmlDocProperties(string xml)
		{
			var document = new XmlDocument { XmlResolver = null };
			document.LoadXml(xml);
			_navigator = document.CreateNavigator();
		}

		/// <summary>
		/// The value of the property as <typeparamref name="T"/>; the default of T for a property
		/// the instance lacks or has no value for. Booleans are CIM's TRUE/FALSE, numbers invariant.
		/// </summary>
		protected T GetNodeValue<T>(string name)
		{
			var node = _navigator.SelectSingleNode($"//INSTANCE/PROPERTY[@NAME='{name}']/VALUE");
			if (node == null) return default(T);

			var text = node.Value;
			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (type == typeof(string)) return (T)(object)text;
			if (string.IsNullOrEmpty(text)) return default(T);
			if (type == typeof(bool)) return (T)(object)bool.Parse(text.Trim());
			if (type.IsEnum) return (T)Enum.ToObject(type, Convert.ChangeType(text, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
			return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}
}
