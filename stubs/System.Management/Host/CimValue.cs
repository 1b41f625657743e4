// Stands in for the Windows WMI service with a Hyper-V host behind it: CIM values as the CLR
// types System.Management gives on Windows, and their CIM-XML text.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace System.Management
{
	internal static class CimValue
	{
		private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static CimType TypeFromName(string name)
		{
			switch ((name ?? "string").ToLowerInvariant())
			{
				case "sint8": return CimType.SInt8;
				case "uint8": return CimType.UInt8;
				case "sint16": return CimType.SInt16;
				case "uint16": return CimType.UInt16;
				case "sint32": return CimType.SInt32;
				case "uint32": return CimType.UInt32;
				case "sint64": return CimType.SInt64;
				case "uint64": return CimType.UInt64;
				case "real32": return CimType.Real32;
				case "real64": return CimType.Real64;
				case "boolean": return CimType.Boolean;
				case "string": return CimType.String;
				case "datetime": return CimType.DateTime;
				case "reference": return CimType.Reference;
				case "char16": return CimType.Char16;
				case "object": return CimType.Object;
				default: throw new InvalidOperationException("WMI schema: unknown CIM type " + name);
			}
		}

		public static string TypeName(CimType type)
		{
			switch (type)
			{
				case CimType.SInt8: return "sint8";
				case CimType.UInt8: return "uint8";
				case CimType.SInt16: return "sint16";
				case CimType.UInt16: return "uint16";
				case CimType.SInt32: return "sint32";
				case CimType.UInt32: return "uint32";
				case CimType.SInt64: return "sint64";
				case CimType.UInt64: return "uint64";
				case CimType.Real32: return "real32";
				case CimType.Real64: return "real64";
				case CimType.Boolean: return "boolean";
				case CimType.DateTime: return "datetime";
				case CimType.Reference: return "reference";
				case CimType.Char16: return "char16";
				case CimType.Object: return "object";
				default: return "string";
			}
		}

		private static Type ClrType(CimType type)
		{
			switch (type)
			{
				case CimType.SInt8: return typeof(sbyte);
				case CimType.UInt8: return typeof(byte);
				case CimType.SInt16: return typeof(short);
				case CimType.UInt16: return typeof(ushort);
				case CimType.SInt32: return typeof(int);
				case CimType.UInt32: return typeof(uint);
				case CimType.SInt64: return typeof(long);
				case CimType.UInt64: return typeof(ulong);
				case CimType.Real32: return typeof(float);
				case CimType.Real64: return typeof(double);
				case CimType.Boolean: return typeof(bool);
				case CimType.Char16: return typeof(char);
				case CimType.Object: return typeof(ManagementBaseObject);
				default: return typeof(string);
			}
		}

		/// <summary>The CIM type Windows infers for a value put into a property nobody declared.</summary>
		public static CimType TypeOf(object value, out bool isArray)
		{
			isArray = value is Array && !(value is string);
			Type t = isArray ? value.GetType().GetElementType() : value?.GetType();
			if (t == null || t == typeof(string) || t == typeof(object)) return CimType.String;
			if (t == typeof(sbyte)) return CimType.SInt8;
			if (t == typeof(byte)) return CimType.UInt8;
			if (t == typeof(short)) return CimType.SInt16;
			if (t == typeof(ushort)) return CimType.UInt16;
			if (t == typeof(int) || t.IsEnum) return CimType.SInt32;
			if (t == typeof(uint)) return CimType.UInt32;
			if (t == typeof(long)) return CimType.SInt64;
			if (t == typeof(ulong)) return CimType.UInt64;
			if (t == typeof(float)) return CimType.Real32;
			if (t == typeof(double)) return CimType.Real64;
			if (t == typeof(bool)) return CimType.Boolean;
			if (t == typeof(char)) return CimType.Char16;
			if (typeof(ManagementBaseObject).IsAssignableFrom(t) || t == typeof(CimData)) return CimType.Object;
			return CimType.String;
		}

		/// <summary>Converts a value set by a caller to the stored form of the declared type.</summary>
		public static object Coerce(object value, CimType type, bool isArray)
		{
			if (value == null) return null;
			if (isArray)
			{
				if (!(value is IEnumerable items) || value is string)
					throw ManagementException.For(ManagementStatus.TypeMismatch);
				var list = items.Cast<object>().Select(v => Coerce(v, type, false)).ToList();
				Type et = type == CimType.Object ? typeof(CimData) : ClrType(type);
				Array arr = Array.CreateInstance(et, list.Count);
				for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
				return arr;
			}
			try
			{
				switch (type)
				{
					case CimType.Object:
						if (value is ManagementBaseObject mbo) return mbo.Data.Clone();
						if (value is CimData cd) return cd.Clone();
						throw ManagementException.For(ManagementStatus.TypeMismatch);
					case CimType.Reference:
						if (value is ManagementPath mp) return mp.Path;
						return Convert.ToString(value, Inv);
					case CimType.String:
					case CimType.DateTime:
						return value is string s ? s : Convert.ToString(value, Inv);
					case CimType.Boolean:
						if (value is string bs) return ParseText(bs, CimType.Boolean);
						return Convert.ToBoolean(value, Inv);
					default:
						if (value is string ns) return ParseText(ns, type);
						if (value is Enum) value = Convert.ToInt64(value, Inv);
						return Convert.ChangeType(value, ClrType(type), Inv);
				}
			}
			catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
			{
				throw ManagementException.For(ManagementStatus.TypeMismatch);
			}
		}

		/// <summary>Parses the text of a VALUE element.</summary>
		public static object ParseText(string text, CimType type)
		{
			if (text == null) return null;
			switch (type)
			{
				case CimType.SInt8: return sbyte.Parse(text.Trim(), Inv);
				case CimType.UInt8: return byte.Parse(text.Trim(), Inv);
				case CimType.SInt16: return short.Parse(text.Trim(), Inv);
				case CimType.UInt16: return ushort.Parse(text.Trim(), Inv);
				case CimType.SInt32: return int.Parse(text.Trim(), Inv);
				case CimType.UInt32: return uint.Parse(text.Trim(), Inv);
				case CimType.SInt64: return long.Parse(text.Trim(), Inv);
				case CimType.UInt64: return ulong.Parse(text.Trim(), Inv);
				case CimType.Real32: return float.Parse(text.Trim(), Inv);
				case CimType.Real64: return double.Parse(text.Trim(), Inv);
				case CimType.Boolean:
					string t = text.Trim();
					if (t == "1" || t.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
					if (t == "0" || t.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
					throw new FormatException("Not a boolean: " + text);
				case CimType.Char16: return text.Length > 0 ? text[0] : '\0';
				case CimType.Object: return CimXml.ParseInstanceText(text);
				default: return text;
			}
		}

		/// <summary>The text of a value in a VALUE element.</summary>
		public static string FormatText(object value)
		{
			switch (value)
			{
				case null: return null;
				case bool b: return b ? "TRUE" : "FALSE";
				case CimData d: return CimXml.InstanceText(d, TextFormat.CimDtd20);
				case IFormattable f: return f.ToString(null, Inv);
				default: return value.ToString();
			}
		}

		/// <summary>A copy so a caller never shares arrays or embedded objects with the host.</summary>
		public static object Copy(object value)
		{
			switch (value)
			{
				case CimData d: return d.Clone();
				case CimData[] ds: return ds.Select(x => x?.Clone()).ToArray();
				case Array a: return a.Clone();
				default: return value;
			}
		}

		/// <summary>The value as a caller sees it: embedded objects as ManagementBaseObject.</summary>
		public static object ToCaller(object value)
		{
			switch (value)
			{
				case CimData d: return new ManagementBaseObject(d.Clone());
				case CimData[] ds: return ds.Select(x => x == null ? null : new ManagementBaseObject(x.Clone())).ToArray();
				case Array a: return a.Clone();
				default: return value;
			}
		}

		/// <summary>Equality as WMI compares key values (strings without case, numbers by value).</summary>
		public static bool SameValue(object a, object b)
		{
			if (a == null || b == null) return a == null && b == null;
			if (a is string sa && b is string sb) return string.Equals(sa, sb, StringComparison.OrdinalIgnoreCase);
			if (IsNumber(a) && IsNumber(b)) return Convert.ToDecimal(a, Inv) == Convert.ToDecimal(b, Inv);
			if (a is bool ba && b is bool bb) return ba == bb;
			return string.Equals(FormatText(a), FormatText(b), StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsNumber(object v)
		{
			return v is sbyte || v is byte || v is short || v is ushort || v is int || v is uint || v is long || v is ulong
				|| v is float || v is double || v is decimal;
		}

		public static bool SameValues(CimData a, CimData b)
		{
			var names = new HashSet<string>(a.Values.Keys.Concat(b.Values.Keys), StringComparer.OrdinalIgnoreCase);
			foreach (var n in names)
			{
				object x = a.Get(n), y = b.Get(n);
				if (x is Array xa && y is Array ya)
				{
					if (xa.Length != ya.Length) return false;
					for (int i = 0; i < xa.Length; i++)
						if (!Equals(xa.GetValue(i), ya.GetValue(i))) return false;
				}
				else if (x is CimData xd && y is CimData yd)
				{
					if (!SameValues(xd, yd)) return false;
				}
				else if (!Equals(x, y)) return false;
			}
			return true;
		}
	}
}
