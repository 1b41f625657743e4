// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// WMI object paths, \\server\root\namespace:Class.Key="value",Key2=5 (or Class=@ for singletons).
using System.Collections.Generic;
using System.Text;

namespace System.Management
{
	public class ManagementPath : ICloneable
	{
		private static ManagementPath defaultPath = new ManagementPath(@"\\.\root\cimv2");

		private string server = "";
		private string namespacePath = "";
		private string className = "";
		// Key bindings as written in the path: name (empty for Class="v") and the value text
		// (quoted strings unescaped), or the single key "@" of a singleton.
		private List<KeyValuePair<string, object>> keys = new List<KeyValuePair<string, object>>();
		private bool singleton;

		internal event EventHandler Changed;

		public ManagementPath()
		{
		}

		public ManagementPath(string path)
		{
			SetPath(path);
		}

		public static ManagementPath DefaultPath
		{
			get => defaultPath;
			set => defaultPath = value ?? new ManagementPath(@"\\.\root\cimv2");
		}

		public string Server
		{
			get => server;
			set { server = value ?? ""; OnChanged(); }
		}

		public string NamespacePath
		{
			get => namespacePath;
			set { namespacePath = (value ?? "").Replace('/', '\\').Trim('\\'); OnChanged(); }
		}

		public string ClassName
		{
			get => className;
			set { className = value ?? ""; keys.Clear(); singleton = false; OnChanged(); }
		}

		internal bool IsClass => className.Length > 0 && keys.Count == 0 && !singleton;

		internal bool IsInstance => className.Length > 0 && (keys.Count > 0 || singleton);

		internal bool IsSingleton => singleton;

		public string RelativePath
		{
			get
			{
				if (className.Length == 0) return "";
				if (singleton) return className + "=@";
				if (keys.Count == 0) return className;
				var sb = new StringBuilder(className);
				if (keys.Count == 1 && string.IsNullOrEmpty(keys[0].Key))
					sb.Append('=').Append(FormatKeyValue(keys[0].Value));
				else
				{
					sb.Append('.');
					for (int i = 0; i < keys.Count; i++)
					{
						if (i > 0) sb.Append(',');
						sb.Append(keys[i].Key).Append('=').Append(FormatKeyValue(keys[i].Value));
					}
				}
				return sb.ToString();
			}
			set
			{
				ParseRelative(value ?? "");
				OnChanged();
			}
		}

		public string Path
		{
			get
			{
				var sb = new StringBuilder();
				if (server.Length > 0) sb.Append(@"\\").Append(server);
				if (namespacePath.Length > 0)
				{
					if (sb.Length > 0) sb.Append('\\');
					sb.Append(namespacePath);
				}
				string rel = RelativePath;
				if (rel.Length > 0)
				{
					if (sb.Length > 0) sb.Append(':');
					sb.Append(rel);
				}
				return sb.ToString();
			}
			set
			{
				SetPath(value);
				OnChanged();
			}
		}

		public ManagementPath Clone()
		{
			var copy = new ManagementPath();
			copy.server = server;
			copy.namespacePath = namespacePath;
			copy.className = className;
			copy.keys = new List<KeyValuePair<string, object>>(keys);
			copy.singleton = singleton;
			return copy;
		}

		object ICloneable.Clone() => Clone();

		public override string ToString() => Path;

		/// <summary>The key bindings of an instance path (value: string, or a number as written).</summary>
		internal IList<KeyValuePair<string, object>> Keys => keys;

		private void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

		private void SetPath(string path)
		{
			server = "";
			namespacePath = "";
			className = "";
			keys.Clear();
			singleton = false;
			if (string.IsNullOrEmpty(path)) return;

			string rest = path.Trim();
			if (rest.StartsWith(@"\\") || rest.StartsWith("//"))
			{
				rest = rest.Substring(2);
				int end = rest.IndexOfAny(new[] { '\\', '/' });
				if (end < 0)
				{
					server = rest;
					return;
				}
				server = rest.Substring(0, end);
				rest = rest.Substring(end + 1);
			}

			int colon = IndexOutsideQuotes(rest, ':');
			if (colon >= 0)
			{
				namespacePath = rest.Substring(0, colon).Replace('/', '\\').Trim('\\');
				ParseRelative(rest.Substring(colon + 1));
			}
			else if (server.Length > 0 || (IndexOutsideQuotes(rest, '.') < 0 && IndexOutsideQuotes(rest, '=') < 0 && rest.IndexOfAny(new[] { '\\', '/' }) >= 0))
				namespacePath = rest.Replace('/', '\\').Trim('\\');
			else
				ParseRelative(rest);
		}

		private void ParseRelative(string rel)
		{
			className = "";
			keys.Clear();
			singleton = false;
			rel = rel.Trim();
			if (rel.Length == 0) return;

			int dot = IndexOutsideQuotes(rel, '.');
			int eq = IndexOutsideQuotes(rel, '=');
			if (dot < 0 && eq < 0)
			{
				className = rel;
				return;
			}
			if (eq >= 0 && (dot < 0 || eq < dot))
			{
				className = rel.Substring(0, eq).Trim();
				string v = rel.Substring(eq + 1).Trim();
				if (v == "@") singleton = true;
				else keys.Add(new KeyValuePair<string, object>("", ParseKeyValue(v, 0, out _)));
				return;
			}

			className = rel.Substring(0, dot).Trim();
			int i = dot + 1;
			while (i < rel.Length)
			{
				int e = IndexOutsideQuotes(rel, '=', i);
				if (e < 0) throw new ArgumentOutOfRangeException(nameof(rel), "Invalid object path: " + rel);
				string name = rel.Substring(i, e - i).Trim();
				object value = ParseKeyValue(rel, e + 1, out int next);
				keys.Add(new KeyValuePair<string, object>(name, value));
				i = next;
				while (i < rel.Length && (rel[i] == ',' || char.IsWhiteSpace(rel[i]))) i++;
			}
		}

		/// <summary>Reads a key value at <paramref name="start"/>: a quoted string (\" and \\ escaped) or a bare number.</summary>
		private static object ParseKeyValue(string s, int start, out int next)
		{
			int i = start;
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
			if (i < s.Length && (s[i] == '"' || s[i] == '\''))
			{
				char q = s[i++];
				var sb = new StringBuilder();
				while (i < s.Length && s[i] != q)
				{
					if (s[i] == '\\' && i + 1 < s.Length) i++;
					sb.Append(s[i++]);
				}
				next = i + 1;
				return sb.ToString();
			}
			int end = s.IndexOf(',', i);
			if (end < 0) end = s.Length;
			next = end;
			string text = s.Substring(i, end - i).Trim();
			if (long.TryParse(text, out long n)) return n;
			if (ulong.TryParse(text, out ulong u)) return u;
			if (text.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
			if (text.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
			return text;
		}

		internal static string FormatKeyValue(object value)
		{
			switch (value)
			{
				case null: return "\"\"";
				case string s: return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
				case bool b: return b ? "TRUE" : "FALSE";
				default: return Convert.ToString(value, Globalization.CultureInfo.InvariantCulture);
			}
		}

		internal static int IndexOutsideQuotes(string s, char c, int start = 0)
		{
			bool inQuotes = false;
			for (int i = start; i < s.Length; i++)
			{
				char ch = s[i];
				if (inQuotes)
				{
					if (ch == '\\') i++;
					else if (ch == '"') inQuotes = false;
				}
				else if (ch == '"') inQuotes = true;
				else if (ch == c) return i;
			}
			return -1;
		}
	}
}
