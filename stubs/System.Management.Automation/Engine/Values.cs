// Stands in for Windows PowerShell 5 (System.Management.Automation): PowerShell's value rules as
// the stand-in needs them: conversions and casts, truth, comparison without case, members of
// objects (note properties, hashtable keys, .NET properties and methods, member enumeration of
// arrays) and the operators.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace System.Management.Automation.Engine
{
	internal static class Values
	{
		private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		private static readonly Dictionary<string, Type> TypeNames = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
		{
			["string"] = typeof(string), ["int"] = typeof(int), ["int32"] = typeof(int), ["long"] = typeof(long), ["int64"] = typeof(long),
			["double"] = typeof(double), ["float"] = typeof(float), ["single"] = typeof(float), ["decimal"] = typeof(decimal),
			["bool"] = typeof(bool), ["boolean"] = typeof(bool), ["switch"] = typeof(bool), ["guid"] = typeof(Guid),
			["byte"] = typeof(byte), ["char"] = typeof(char), ["uint16"] = typeof(ushort), ["ushort"] = typeof(ushort), ["int16"] = typeof(short),
			["uint32"] = typeof(uint), ["uint"] = typeof(uint), ["uint64"] = typeof(ulong), ["ulong"] = typeof(ulong),
			["datetime"] = typeof(DateTime), ["timespan"] = typeof(TimeSpan), ["hashtable"] = typeof(Hashtable), ["object"] = typeof(object),
			["psobject"] = typeof(PSObject), ["pscustomobject"] = typeof(PSCustomObjectMarker), ["array"] = typeof(object[]),
			["scriptblock"] = typeof(ScriptBlockValue), ["regex"] = typeof(Regex), ["ipaddress"] = typeof(System.Net.IPAddress),
			["pscredential"] = typeof(PSCredential), ["void"] = typeof(void), ["math"] = typeof(Math), ["environment"] = typeof(Environment),
			["securestring"] = typeof(System.Security.SecureString)
		};

		/// <summary>[PSCustomObject] as a cast target: a hashtable becomes a custom object with its entries in order.</summary>
		internal sealed class PSCustomObjectMarker
		{
		}

		public static Type ResolveType(string name)
		{
			if (name.EndsWith("[]", StringComparison.Ordinal))
			{
				var element = ResolveType(name.Substring(0, name.Length - 2));
				return element?.MakeArrayType();
			}
			if (TypeNames.TryGetValue(name, out var t)) return t;
			return Type.GetType(name, false, true) ?? Type.GetType("System." + name, false, true)
				?? typeof(PSObject).Assembly.GetType("System.Management.Automation." + name, false, true);
		}

		public static object Unwrap(object value) => value is PSObject ps && !(ps.BaseObject is PSObject) && !ReferenceEquals(ps.BaseObject, ps) ? ps.BaseObject : value;

		public static bool IsEnumerable(object value)
		{
			value = Unwrap(value);
			return value is IEnumerable && !(value is string) && !(value is IDictionary);
		}

		/// <summary>The objects a value sends down a pipeline: the items of a collection, else the value itself.</summary>
		public static IEnumerable<object> Enumerate(object value)
		{
			if (value == null) return Enumerable.Empty<object>();
			if (IsEnumerable(value)) return ((IEnumerable)Unwrap(value)).Cast<object>().ToList();
			return new[] { value };
		}

		/// <summary>A pipeline's output as a value: nothing gives null, one object itself, more an array.</summary>
		public static object FromOutput(List<object> output)
		{
			if (output.Count == 0) return null;
			if (output.Count == 1) return output[0];
			return output.ToArray();
		}

		public static string ToText(object value)
		{
			value = Unwrap(value);
			switch (value)
			{
				case null: return "";
				case string s: return s;
				case bool b: return b ? "True" : "False";
				case IFormattable f: return f.ToString(null, Inv);
				case IDictionary _: return "System.Collections.Hashtable";
				case IEnumerable e: return string.Join(" ", e.Cast<object>().Select(ToText));
				default: return value.ToString();
			}
		}

		public static bool ToBool(object value)
		{
			value = Unwrap(value);
			switch (value)
			{
				case null: return false;
				case bool b: return b;
				case string s: return s.Length > 0;
				case char c: return c != '\0';
				case IConvertible cv when IsNumeric(value): return cv.ToDouble(Inv) != 0;
				case IList list: return list.Count > 1 || list.Count == 1 && ToBool(list[0]);
				default: return true;
			}
		}

		public static bool IsNumeric(object v) =>
			v is int || v is long || v is double || v is float || v is decimal || v is short || v is ushort || v is uint || v is ulong || v is byte || v is sbyte;

		public static object ConvertTo(object value, Type type)
		{
			if (type == null || type == typeof(object)) return value;
			if (type == typeof(PSObject)) return value == null ? null : PSObject.AsPSObject(value);
			if (type == typeof(PSCustomObjectMarker))
			{
				var raw = Unwrap(value);
				if (raw is IDictionary d)
				{
					var obj = new PSObject();
					foreach (var key in (d is OrderedTable ot ? ot.Keys : d.Keys).Cast<object>())
						obj.Properties.Add(new PSNoteProperty(ToText(key), d[key]));
					return obj;
				}
				return value == null ? null : PSObject.AsPSObject(value);
			}
			if (type == typeof(void)) return null;
			var v = Unwrap(value);
			if (v != null && type.IsInstanceOfType(v)) return v;
			if (type == typeof(string)) return ToText(v);
			if (type == typeof(bool)) return ToBool(v);
			if (type.IsArray)
			{
				var element = type.GetElementType();
				var items = Enumerate(v).Select(x => ConvertTo(x, element)).ToList();
				var array = Array.CreateInstance(element, items.Count);
				for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
				return array;
			}
			if (v == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (IsEnumerable(v) && !typeof(IEnumerable).IsAssignableFrom(type))
			{
				var items = Enumerate(v).ToList();
				if (items.Count == 1) return ConvertTo(items[0], type);
			}
			try
			{
				if (type == typeof(Guid)) return v is Guid g ? g : Guid.Parse(ToText(v));
				if (type.IsEnum) return v is string es ? Enum.Parse(type, es, true) : Enum.ToObject(type, v);
				if (type == typeof(Hashtable) && v is IDictionary dict)
				{
					var h = NewHashtable();
					foreach (DictionaryEntry e in dict) h[e.Key] = e.Value;
					return h;
				}
				if (type == typeof(System.Net.IPAddress)) return System.Net.IPAddress.Parse(ToText(v));
				if (type == typeof(Regex)) return new Regex(ToText(v), RegexOptions.IgnoreCase);
				if (v is string str && (IsNumericType(type)))
				{
					str = str.Trim();
					if (str.Length == 0) return Activator.CreateInstance(type);
					return Convert.ChangeType(double.Parse(str, NumberStyles.Float, Inv), type, Inv);
				}
				if (IsNumericType(type) && IsNumeric(v))
					return Convert.ChangeType(v is double || v is float ? Math.Round(Convert.ToDouble(v, Inv), MidpointRounding.ToEven) : v, type, Inv);
				if (v is IConvertible) return Convert.ChangeType(v, type, Inv);
				var ctor = type.GetConstructor(new[] { v.GetType() });
				if (ctor != null) return ctor.Invoke(new[] { v });
			}
			catch (Exception e) when (!(e is RuntimeException))
			{
				throw new RuntimeException($"Cannot convert value \"{ToText(v)}\" to type \"{type.FullName}\". Error: \"{e.Message}\"", e);
			}
			throw new RuntimeException($"Cannot convert the \"{ToText(v)}\" value of type \"{v.GetType().FullName}\" to type \"{type.FullName}\".");
		}

		private static bool IsNumericType(Type t) =>
			t == typeof(int) || t == typeof(long) || t == typeof(double) || t == typeof(float) || t == typeof(decimal) || t == typeof(short)
			|| t == typeof(ushort) || t == typeof(uint) || t == typeof(ulong) || t == typeof(byte) || t == typeof(sbyte);

		public static Hashtable NewHashtable() => new OrderedTable();

		/// <summary>A hashtable without case in its keys that remembers the order the keys came in (for [PSCustomObject]@{}).</summary>
		internal sealed class OrderedTable : Hashtable
		{
			private readonly List<object> order = new List<object>();

			public OrderedTable() : base(StringComparer.OrdinalIgnoreCase)
			{
			}

			public override object this[object key]
			{
				get => base[key];
				set
				{
					if (!ContainsKey(key)) order.Add(key);
					base[key] = value;
				}
			}

			public override void Add(object key, object value)
			{
				base.Add(key, value);
				order.Add(key);
			}

			public override void Remove(object key)
			{
				base.Remove(key);
				order.RemoveAll(k => StringComparer.OrdinalIgnoreCase.Equals(k, key));
			}

			public override ICollection Keys => order.ToList();
		}

		#region Members

		public static object GetMember(object target, string name)
		{
			if (target == null) return null;
			if (target is PSObject ps)
			{
				var prop = ps.Properties[name];
				if (prop != null) return prop.Value;
				if (!ReferenceEquals(ps.BaseObject, ps) && (ps.BaseObject is IDictionary || IsEnumerable(ps.BaseObject)))
					return GetMember(ps.BaseObject, name);
				return null;
			}
			if (target is ManagementBaseObject wmi)
			{
				if (name.StartsWith("__", StringComparison.Ordinal)) return wmi[name];
				foreach (PropertyData p in wmi.Properties)
					if (p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) return p.Value;
			}
			if (target is IDictionary dict)
			{
				if (dict.Contains(name)) return dict[name];
				var p = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				return p != null && p.GetIndexParameters().Length == 0 ? p.GetValue(target, null) : null;
			}
			var property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (property != null && property.GetIndexParameters().Length == 0) return property.GetValue(target, null);
			var field = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (field != null) return field.GetValue(target);
			if (IsEnumerable(target))
			{
				var values = Enumerate(target).Where(x => x != null).Select(x => GetMember(x, name)).Where(x => x != null).ToList();
				return FromOutput(values);
			}
			return null;
		}

		public static void SetMember(object target, string name, object value)
		{
			if (target is PSObject ps)
			{
				var prop = ps.Properties[name];
				if (prop != null)
				{
					prop.Value = value;
					return;
				}
				if (ReferenceEquals(ps.BaseObject, ps))
				{
					ps.Properties.Add(new PSNoteProperty(name, value));
					return;
				}
				target = ps.BaseObject;
			}
			if (target is IDictionary dict)
			{
				dict[name] = value;
				return;
			}
			var property = target?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (property == null || !property.CanWrite)
				throw new RuntimeException($"The property '{name}' cannot be found on this object. Verify that the property exists and can be set.");
			property.SetValue(target, ConvertTo(value, property.PropertyType), null);
		}

		public static object GetStatic(Type type, string name)
		{
			var p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			if (p != null) return p.GetValue(null, null);
			var f = type.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			if (f != null) return f.GetValue(null);
			if (type.IsEnum) return Enum.Parse(type, name, true);
			return null;
		}

		public static object InvokeMethod(object target, string name, object[] args)
		{
			if (target == null) throw new RuntimeException("You cannot call a method on a null-valued expression.");
			var raw = target is PSObject ps && !ReferenceEquals(ps.BaseObject, ps) ? ps.BaseObject : target;
			return Call(raw.GetType(), raw, name, args, BindingFlags.Instance);
		}

		public static object InvokeStatic(Type type, string name, object[] args) => Call(type, null, name, args, BindingFlags.Static);

		private static object Call(Type type, object target, string name, object[] args, BindingFlags kind)
		{
			var methods = type.GetMethods(BindingFlags.Public | kind)
				.Where(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length).ToList();
			if (methods.Count == 0 && target is ManagementObject wmi)
			{
				// A method of the WMI class, as PowerShell calls it: in-parameters in order, the out-parameters object back.
				var inParams = wmi.GetMethodParameters(name);
				int i = 0;
				if (inParams != null)
					foreach (PropertyData p in inParams.Properties)
						if (i < args.Length) inParams[p.Name] = Unwrap(args[i++]);
				return wmi.InvokeMethod(name, inParams, null);
			}
			if (methods.Count == 0)
				throw new RuntimeException($"Method invocation failed because [{type.FullName}] does not contain a method named '{name}'.");
			var method = methods.FirstOrDefault(m => m.GetParameters().Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(Unwrap(args[i]))).All(x => x))
				?? methods[0];
			var converted = method.GetParameters().Select((p, i) => ConvertTo(args[i], p.ParameterType)).ToArray();
			try
			{
				return method.Invoke(target, converted);
			}
			catch (TargetInvocationException e)
			{
				throw new RuntimeException($"Exception calling \"{name}\" with \"{args.Length}\" argument(s): \"{e.InnerException?.Message}\"", e.InnerException);
			}
		}

		public static object Index(object target, object index)
		{
			target = Unwrap(target);
			if (target == null) throw new RuntimeException("Cannot index into a null array.");
			if (target is IDictionary dict) return dict[Unwrap(index)];
			if (target is string s) return s[(int)ConvertTo(index, typeof(int))];
			if (target is IList list)
			{
				int i = (int)ConvertTo(index, typeof(int));
				if (i < 0) i += list.Count;
				return i >= 0 && i < list.Count ? list[i] : null;
			}
			if (IsEnumerable(target)) return Index(Enumerate(target).ToList(), index);
			return (int)ConvertTo(index, typeof(int)) == 0 ? target : null;
		}

		public static void SetIndex(object target, object index, object value)
		{
			target = Unwrap(target);
			if (target is IDictionary dict) dict[Unwrap(index)] = value;
			else if (target is IList list) list[(int)ConvertTo(index, typeof(int))] = value;
			else throw new RuntimeException($"Unable to index into an object of type {target?.GetType().FullName}.");
		}

		#endregion

		#region Operators

		public static bool AreEqual(object left, object right)
		{
			left = Unwrap(left);
			right = Unwrap(right);
			if (left == null || right == null) return left == null && right == null;
			if (left is string ls) return string.Equals(ls, ToText(right), StringComparison.OrdinalIgnoreCase);
			if (IsNumeric(left) && (IsNumeric(right) || right is string))
			{
				try
				{
					return Convert.ToDouble(left, Inv) == Convert.ToDouble(ConvertTo(right, typeof(double)), Inv);
				}
				catch (RuntimeException)
				{
					return false;
				}
			}
			if (left is bool lb) return lb == ToBool(right);
			if (left.GetType().IsEnum) return string.Equals(left.ToString(), ToText(right), StringComparison.OrdinalIgnoreCase) || right is IConvertible && IsNumeric(right) && Convert.ToInt64(left, Inv) == Convert.ToInt64(right, Inv);
			if (left.Equals(right)) return true;
			return string.Equals(ToText(left), ToText(right), StringComparison.OrdinalIgnoreCase) && (right is string || left.GetType() == right.GetType());
		}

		public static int CompareValues(object left, object right)
		{
			left = Unwrap(left);
			right = Unwrap(right);
			if (left == null) return right == null ? 0 : -1;
			if (right == null) return 1;
			if (IsNumeric(left)) return Convert.ToDouble(left, Inv).CompareTo(Convert.ToDouble(ConvertTo(right, typeof(double)), Inv));
			if (left is string ls) return string.Compare(ls, ToText(right), StringComparison.OrdinalIgnoreCase);
			if (left is IComparable c && left.GetType() == right.GetType()) return c.CompareTo(right);
			return string.Compare(ToText(left), ToText(right), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Wildcard match: * any run, ? any one character, [..] one of a set; a backtick makes the next character plain.</summary>
		public static bool Like(object value, object pattern)
		{
			string regex = Regex.Replace(ToText(pattern), @"`(.)|([*?\[\]])|(.)", m => m.Groups[2].Success
				? (m.Value == "*" ? ".*" : m.Value == "?" ? "." : m.Value) : Regex.Escape(m.Groups[1].Success ? m.Groups[1].Value : m.Value), RegexOptions.Singleline);
			return Regex.IsMatch(ToText(value), "^" + regex + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		public static object Binary(string op, object left, object right)
		{
			switch (op)
			{
				case "and": return ToBool(left) && ToBool(right);
				case "or": return ToBool(left) || ToBool(right);
				case "xor": return ToBool(left) ^ ToBool(right);
				case "contains": return Enumerate(left).Any(x => AreEqual(x, right));
				case "notcontains": return !Enumerate(left).Any(x => AreEqual(x, right));
				case "in": return Enumerate(right).Any(x => AreEqual(x, left));
				case "notin": return !Enumerate(right).Any(x => AreEqual(x, left));
				case "split": return Regex.Split(ToText(left), ToText(right), RegexOptions.IgnoreCase);
				case "join": return string.Join(ToText(right), Enumerate(left).Select(ToText));
				case "replace":
				{
					var parts = Enumerate(right).ToList();
					return Regex.Replace(ToText(left), ToText(parts.ElementAtOrDefault(0)), ToText(parts.ElementAtOrDefault(1)), RegexOptions.IgnoreCase);
				}
				case "is": return right is Type t && t.IsInstanceOfType(Unwrap(left));
				case "isnot": return !(right is Type t2 && t2.IsInstanceOfType(Unwrap(left)));
				case "as":
					try
					{
						return ConvertTo(left, right as Type);
					}
					catch (RuntimeException)
					{
						return null;
					}
				case "f": return string.Format(Inv, ToText(left), Enumerate(right).Select(Unwrap).ToArray());
				case "+": return Add(left, right);
				case "-":
				case "*":
				case "/":
				case "%": return Arithmetic(op, left, right);
			}
			if (IsEnumerable(left))
				return Enumerate(left).Where(x => ToBool(Binary(op, x, right))).ToArray();
			switch (op)
			{
				case "eq": return AreEqual(left, right);
				case "ne": return !AreEqual(left, right);
				case "gt": return CompareValues(left, right) > 0;
				case "ge": return CompareValues(left, right) >= 0;
				case "lt": return CompareValues(left, right) < 0;
				case "le": return CompareValues(left, right) <= 0;
				case "like": return Like(left, right);
				case "notlike": return !Like(left, right);
				case "match": return Regex.IsMatch(ToText(left), ToText(right), RegexOptions.IgnoreCase);
				case "notmatch": return !Regex.IsMatch(ToText(left), ToText(right), RegexOptions.IgnoreCase);
			}
			throw new RuntimeException($"The operator -{op} is not supported.");
		}

		private static object Add(object left, object right)
		{
			var l = Unwrap(left);
			if (l == null) return right;
			if (l is string s) return s + ToText(right);
			if (l is IDictionary d)
			{
				var h = NewHashtable();
				foreach (DictionaryEntry e in d) h[e.Key] = e.Value;
				foreach (DictionaryEntry e in (IDictionary)Unwrap(right)) h.Add(e.Key, e.Value);
				return h;
			}
			if (IsEnumerable(l)) return Enumerate(l).Concat(Enumerate(right)).ToArray();
			return Arithmetic("+", l, right);
		}

		private static object Arithmetic(string op, object left, object right)
		{
			var l = Unwrap(left) ?? 0;
			var r = Unwrap(right) ?? 0;
			bool integral = (l is int || l is long || l is short || l is byte || l is ushort || l is uint) && (r is int || r is long || r is short || r is byte || r is ushort || r is uint || r is string rs && long.TryParse(rs, out _));
			double a = Convert.ToDouble(ConvertTo(l, typeof(double)), Inv), b = Convert.ToDouble(ConvertTo(r, typeof(double)), Inv);
			double result;
			switch (op)
			{
				case "+": result = a + b; break;
				case "-": result = a - b; break;
				case "*": result = a * b; break;
				case "/":
					if (b == 0) throw new RuntimeException("Attempted to divide by zero.");
					result = a / b;
					integral = integral && result == Math.Floor(result);
					break;
				default: result = a % b; break;
			}
			if (integral)
				return result >= int.MinValue && result <= int.MaxValue && !(l is long) && !(r is long) ? (object)(int)result : (long)result;
			return result;
		}

		#endregion
	}
}
