// Stands in for the Windows WMI service with a Hyper-V host behind it: one CIM object (an
// instance of the repository, a copy handed out, an embedded instance, a parameters object or
// a class), with values kept as the CLR types Windows gives (uint16 as ushort, datetime and
// reference as string, embedded objects as CimData).
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal sealed class CimData
	{
		public CimClass Class;
		public readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		/// <summary>Properties added to this object alone (parameters objects built by hand).</summary>
		public List<CimPropertyDecl> Extra;
		/// <summary>Where the object lives; null for embedded instances and parameters.</summary>
		public string Server;
		public string Namespace;
		public bool IsClass;

		public CimData(CimClass cls)
		{
			Class = cls;
		}

		public string ClassName => Class.Name;

		public IEnumerable<CimPropertyDecl> PropertyDecls => Extra == null ? Class.AllProperties : Class.AllProperties.Concat(Extra);

		public CimPropertyDecl FindProperty(string name)
		{
			return Class.FindProperty(name) ?? Extra?.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public object Get(string name) => Values.TryGetValue(name, out object v) ? v : null;

		public CimData Clone()
		{
			var copy = new CimData(Class) { Server = Server, Namespace = Namespace, IsClass = IsClass };
			if (Extra != null) copy.Extra = new List<CimPropertyDecl>(Extra);
			foreach (var kv in Values) copy.Values[kv.Key] = CimValue.Copy(kv.Value);
			return copy;
		}

		/// <summary>The relative path (Class.Key="v",...), or null while a key is unset.</summary>
		public string RelPath
		{
			get
			{
				if (IsClass) return Class.Name;
				if (Class.Name.StartsWith("__", StringComparison.Ordinal) && Class.Keys.Count == 0) return null;
				if (Class.IsSingleton) return Class.Name + "=@";
				var keys = Class.Keys;
				if (keys.Count == 0) return null;
				var parts = new List<string>();
				foreach (var k in keys)
				{
					object v = Get(k.Name);
					if (v == null) return null;
					parts.Add(k.Name + "=" + ManagementPath.FormatKeyValue(v));
				}
				return Class.Name + "." + string.Join(",", parts);
			}
		}

		/// <summary>The full path (\\server\namespace:relpath), or null when the object is not located.</summary>
		public string FullPath
		{
			get
			{
				string rel = RelPath;
				if (rel == null || string.IsNullOrEmpty(Server) || string.IsNullOrEmpty(Namespace)) return null;
				return @"\\" + Server + @"\" + Namespace + ":" + rel;
			}
		}

		/// <summary>The WMI system properties (__CLASS, __RELPATH, __PATH, ...) of this object.</summary>
		public IEnumerable<KeyValuePair<string, object>> SystemProperties()
		{
			var derivation = Class.Derivation;
			yield return new KeyValuePair<string, object>("__GENUS", IsClass ? 1 : 2);
			yield return new KeyValuePair<string, object>("__CLASS", Class.Name);
			yield return new KeyValuePair<string, object>("__SUPERCLASS", derivation.Length > 0 ? derivation[0] : null);
			yield return new KeyValuePair<string, object>("__DYNASTY", Class.Dynasty);
			yield return new KeyValuePair<string, object>("__RELPATH", RelPath);
			yield return new KeyValuePair<string, object>("__PROPERTY_COUNT", PropertyDecls.Count());
			yield return new KeyValuePair<string, object>("__DERIVATION", derivation);
			yield return new KeyValuePair<string, object>("__SERVER", RelPath == null ? null : Server);
			yield return new KeyValuePair<string, object>("__NAMESPACE", RelPath == null ? null : Namespace);
			yield return new KeyValuePair<string, object>("__PATH", FullPath);
		}

		public static bool IsSystemProperty(string name) => name.StartsWith("__", StringComparison.Ordinal);

		public object GetSystemProperty(string name)
		{
			foreach (var kv in SystemProperties())
				if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
			throw ManagementException.For(ManagementStatus.NotFound);
		}

		/// <summary>Reads a property, a system property, or a dotted path into embedded objects (for WQL).</summary>
		public bool TryResolve(string dottedName, out object value)
		{
			value = null;
			CimData current = this;
			string[] parts = dottedName.Split('.');
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				object v;
				if (IsSystemProperty(part))
				{
					var sp = current.SystemProperties().FirstOrDefault(kv => string.Equals(kv.Key, part, StringComparison.OrdinalIgnoreCase));
					if (sp.Key == null) return false;
					v = sp.Value;
				}
				else
				{
					if (current.FindProperty(part) == null) return false;
					v = current.Get(part);
				}
				if (i == parts.Length - 1)
				{
					value = v;
					return true;
				}
				current = v as CimData;
				if (current == null) return i == parts.Length - 1;
			}
			return false;
		}

		/// <summary>Whether every key value of this instance equals the given bindings (strings without case).</summary>
		public bool MatchesKeys(IEnumerable<KeyValuePair<string, object>> bindings)
		{
			foreach (var b in bindings)
			{
				string name = b.Key;
				if (string.IsNullOrEmpty(name))
				{
					var keys = Class.Keys;
					if (keys.Count != 1) return false;
					name = keys[0].Name;
				}
				if (FindProperty(name) == null) return false;
				if (!CimValue.SameValue(Get(name), b.Value)) return false;
			}
			return true;
		}
	}
}
