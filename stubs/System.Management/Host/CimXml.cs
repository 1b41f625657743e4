// Stands in for the Windows WMI service with a Hyper-V host behind it: CIM-XML, both ways.
// It reads the schema (CLASS elements) and the host files (INSTANCE elements), writes what
// GetText(CimDtd20/WmiDtd20) gives on Windows, and parses such text back for embedded-instance
// arguments.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace System.Management
{
	internal static class CimXml
	{
		#region Schema

		/// <summary>Reads the CLASS elements of a schema file, by namespace ("*": classes every namespace has).</summary>
		public static Dictionary<string, List<CimClass>> ReadSchema(XDocument doc)
		{
			var result = new Dictionary<string, List<CimClass>>(StringComparer.OrdinalIgnoreCase);
			foreach (var ns in doc.Root.Elements("NAMESPACE"))
			{
				string name = (string)ns.Attribute("NAME");
				if (!result.TryGetValue(name, out var list)) result[name] = list = new List<CimClass>();
				list.AddRange(ns.Elements("CLASS").Select(ReadClass));
			}
			return result;
		}

		public static CimClass ReadClass(XElement e)
		{
			var cls = new CimClass { Name = (string)e.Attribute("NAME"), SuperClassName = (string)e.Attribute("SUPERCLASS") };
			ReadQualifiers(e, cls.Qualifiers);
			foreach (var p in e.Elements())
			{
				switch (p.Name.LocalName)
				{
					case "PROPERTY":
					case "PROPERTY.ARRAY":
					case "PROPERTY.REFERENCE":
						var decl = new CimPropertyDecl
						{
							Name = (string)p.Attribute("NAME"),
							IsArray = p.Name.LocalName == "PROPERTY.ARRAY",
							Type = p.Name.LocalName == "PROPERTY.REFERENCE" ? CimType.Reference : CimValue.TypeFromName((string)p.Attribute("TYPE")),
							ReferenceClass = (string)p.Attribute("REFERENCECLASS")
						};
						ReadQualifiers(p, decl.Qualifiers);
						if ((string)p.Attribute("EmbeddedObject") == "object") decl.Type = CimType.Object;
						decl.Default = ReadValue(p, decl.Type, decl.IsArray, null, cls.Name + "." + decl.Name);
						cls.Properties.Add(decl);
						break;
					case "METHOD":
						cls.Methods.Add(ReadMethod(p, cls.Name));
						break;
				}
			}
			return cls;
		}

		private static CimMethodDecl ReadMethod(XElement e, string origin)
		{
			var m = new CimMethodDecl { Name = (string)e.Attribute("NAME"), Origin = origin };
			string type = (string)e.Attribute("TYPE");
			m.ReturnType = type == null ? CimType.None : CimValue.TypeFromName(type);
			ReadQualifiers(e, m.Qualifiers);
			foreach (var p in e.Elements().Where(x => x.Name.LocalName.StartsWith("PARAMETER", StringComparison.Ordinal)))
			{
				string kind = p.Name.LocalName;
				bool isRef = kind == "PARAMETER.REFERENCE" || kind == "PARAMETER.REFARRAY";
				var decl = new CimParamDecl
				{
					Name = (string)p.Attribute("NAME"),
					IsArray = kind == "PARAMETER.ARRAY" || kind == "PARAMETER.REFARRAY",
					Type = isRef ? CimType.Reference : CimValue.TypeFromName((string)p.Attribute("TYPE")),
					ReferenceClass = (string)p.Attribute("REFERENCECLASS")
				};
				ReadQualifiers(p, decl.Qualifiers);
				m.Parameters.Add(decl);
			}
			return m;
		}

		private static void ReadQualifiers(XElement e, CimQualifiers into)
		{
			foreach (var q in e.Elements("QUALIFIER"))
			{
				var type = CimValue.TypeFromName((string)q.Attribute("TYPE") ?? "string");
				var arr = q.Element("VALUE.ARRAY");
				into[(string)q.Attribute("NAME")] = arr != null
					? ReadArray(arr, type, null, (string)q.Attribute("NAME"))
					: CimValue.ParseText((string)q.Element("VALUE"), type);
			}
		}

		#endregion

		#region Instances

		/// <summary>
		/// Reads the value of a PROPERTY/PROPERTY.ARRAY/PROPERTY.REFERENCE element; null when it has none.
		/// </summary>
		public static object ReadValue(XElement p, CimType type, bool isArray, Func<string, CimClass> lookup, string where)
		{
			try
			{
				if (isArray)
				{
					var arr = p.Element("VALUE.ARRAY") ?? p.Element("VALUE.REFARRAY");
					return arr == null ? null : ReadArray(arr, type, lookup, where);
				}
				if (type == CimType.Reference)
				{
					var r = p.Element("VALUE.REFERENCE") ?? p.Element("VALUE");
					return r == null ? null : ReadReference(r);
				}
				var v = p.Element("VALUE");
				if (v == null) return null;
				if (type == CimType.Object)
				{
					var inner = v.Element("INSTANCE");
					return inner != null ? ReadInstance(inner, lookup) : ParseInstance((string)v, lookup);
				}
				return CimValue.ParseText((string)v, type);
			}
			catch (FormatException e)
			{
				throw new InvalidOperationException($"WMI data: bad value for {where}: {e.Message}", e);
			}
			catch (OverflowException e)
			{
				throw new InvalidOperationException($"WMI data: value out of range for {where}: {e.Message}", e);
			}
		}

		private static Array ReadArray(XElement arr, CimType type, Func<string, CimClass> lookup, string where)
		{
			var items = arr.Elements().Select(v => type == CimType.Reference ? ReadReference(v)
				: type == CimType.Object ? (object)(v.Element("INSTANCE") != null ? ReadInstance(v.Element("INSTANCE"), lookup) : ParseInstance((string)v, lookup))
				: CimValue.ParseText((string)v, type)).ToList();
			return (Array)CimValue.Coerce(items, type, true);
		}

		/// <summary>A reference: plain path text, or the INSTANCEPATH/LOCALINSTANCEPATH/INSTANCENAME elements.</summary>
		private static string ReadReference(XElement r)
		{
			var el = r.Elements().FirstOrDefault();
			if (el == null) return ((string)r).Trim();
			var path = new ManagementPath();
			XElement nameEl = el;
			if (el.Name.LocalName == "INSTANCEPATH" || el.Name.LocalName == "LOCALINSTANCEPATH")
			{
				var nsPath = el.Element("NAMESPACEPATH");
				if (nsPath != null) path.Server = (string)nsPath.Element("HOST") ?? "";
				var local = nsPath?.Element("LOCALNAMESPACEPATH") ?? el.Element("LOCALNAMESPACEPATH");
				if (local != null) path.NamespacePath = string.Join("\\", local.Elements("NAMESPACE").Select(n => (string)n.Attribute("NAME")));
				nameEl = el.Element("INSTANCENAME");
			}
			string cls = (string)nameEl.Attribute("CLASSNAME");
			var parts = nameEl.Elements("KEYBINDING").Select(k =>
			{
				var kv = k.Element("KEYVALUE");
				string vt = (string)kv?.Attribute("VALUETYPE") ?? "string";
				string text = (string)kv ?? "";
				object value = vt == "string" ? text : vt == "boolean" ? (object)(text.Equals("true", StringComparison.OrdinalIgnoreCase)) : text;
				if (vt == "numeric" && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n)) value = n;
				return (string)k.Attribute("NAME") + "=" + ManagementPath.FormatKeyValue(value);
			}).ToList();
			path.RelativePath = parts.Count == 0 ? cls + "=@" : cls + "." + string.Join(",", parts);
			return path.Path;
		}

		/// <summary>Reads an INSTANCE element. Properties of a known class take its declared types.</summary>
		public static CimData ReadInstance(XElement e, Func<string, CimClass> lookup, bool strict = false)
		{
			string className = (string)e.Attribute("CLASSNAME");
			CimClass cls = lookup?.Invoke(className);
			if (cls == null)
			{
				if (strict) throw new InvalidOperationException($"WMI data: instance of undeclared class {className}");
				cls = new CimClass { Name = className };
				foreach (var p in e.Elements().Where(x => x.Name.LocalName.StartsWith("PROPERTY", StringComparison.Ordinal)))
				{
					string kind = p.Name.LocalName;
					var decl = new CimPropertyDecl
					{
						Name = (string)p.Attribute("NAME"),
						IsArray = kind == "PROPERTY.ARRAY",
						Type = kind == "PROPERTY.REFERENCE" ? CimType.Reference : CimValue.TypeFromName((string)p.Attribute("TYPE")),
						ReferenceClass = (string)p.Attribute("REFERENCECLASS")
					};
					if ((string)p.Attribute("EmbeddedObject") == "object" || (string)p.Attribute("EMBEDDEDOBJECT") == "object") decl.Type = CimType.Object;
					if ((string)p.Attribute("CLASSORIGIN") == "___SYSTEM") continue;
					cls.Properties.Add(decl);
				}
				cls.Resolve(null);
			}
			var data = new CimData(cls);
			foreach (var decl in cls.AllProperties)
				if (decl.Default != null) data.Values[decl.Name] = CimValue.Copy(decl.Default);
			foreach (var p in e.Elements().Where(x => x.Name.LocalName.StartsWith("PROPERTY", StringComparison.Ordinal)))
			{
				string name = (string)p.Attribute("NAME");
				if (CimData.IsSystemProperty(name)) continue;
				var decl = cls.FindProperty(name);
				if (decl == null)
				{
					if (strict) throw new InvalidOperationException($"WMI data: {className} has no property {name} in the schema");
					continue;
				}
				data.Values[decl.Name] = ReadValue(p, decl.Type, decl.IsArray, lookup, className + "." + name);
			}
			return data;
		}

		/// <summary>Parses CIM-XML text holding one INSTANCE (as GetText gives it).</summary>
		public static CimData ParseInstance(string text, Func<string, CimClass> lookup)
		{
			if (string.IsNullOrWhiteSpace(text)) return null;
			XElement root;
			try
			{
				root = XElement.Parse(text);
			}
			catch (Xml.XmlException)
			{
				throw ManagementException.For(ManagementStatus.InvalidParameter);
			}
			var inst = root.Name.LocalName == "INSTANCE" ? root : root.Descendants("INSTANCE").FirstOrDefault();
			if (inst == null) throw ManagementException.For(ManagementStatus.InvalidParameter);
			return ReadInstance(inst, lookup);
		}

		public static CimData ParseInstanceText(string text) => ParseInstance(text, null);

		#endregion

		#region Writing

		public static string InstanceText(CimData d, TextFormat format)
		{
			return (d.IsClass ? ClassElement(d, format) : InstanceElement(d, format)).ToString(SaveOptions.DisableFormatting);
		}

		private static XElement InstanceElement(CimData d, TextFormat format)
		{
			var e = new XElement("INSTANCE", new XAttribute("CLASSNAME", d.ClassName));
			if (format == TextFormat.WmiDtd20)
				foreach (var sp in d.SystemProperties())
					e.Add(PropertyElement(sp.Key, "___SYSTEM", false, SystemType(sp.Value, out bool arr), arr, null, sp.Value));
			foreach (var decl in d.PropertyDecls)
				e.Add(PropertyElement(decl.Name, decl.Origin, decl.Origin != null && decl.Origin != d.ClassName && decl.Origin != "__PARAMETERS",
					decl.Type, decl.IsArray, decl.ReferenceClass, d.Get(decl.Name)));
			return e;
		}

		private static XElement ClassElement(CimData d, TextFormat format)
		{
			var e = new XElement("CLASS", new XAttribute("NAME", d.ClassName));
			if (d.Class.SuperClass != null) e.Add(new XAttribute("SUPERCLASS", d.Class.SuperClass.Name));
			foreach (var decl in d.Class.AllProperties)
				e.Add(PropertyElement(decl.Name, decl.Origin, decl.Origin != d.ClassName, decl.Type, decl.IsArray, decl.ReferenceClass, decl.Default));
			return e;
		}

		private static CimType SystemType(object value, out bool isArray)
		{
			isArray = value is string[];
			return value is int ? CimType.SInt32 : CimType.String;
		}

		private static XElement PropertyElement(string name, string origin, bool propagated, CimType type, bool isArray, string refClass, object value)
		{
			XElement e;
			if (type == CimType.Reference && !isArray)
			{
				e = new XElement("PROPERTY.REFERENCE", new XAttribute("NAME", name));
				if (refClass != null) e.Add(new XAttribute("REFERENCECLASS", refClass));
			}
			else
			{
				e = new XElement(isArray ? "PROPERTY.ARRAY" : "PROPERTY", new XAttribute("NAME", name));
			}
			if (origin != null) e.Add(new XAttribute("CLASSORIGIN", origin));
			if (propagated) e.Add(new XAttribute("PROPAGATED", "true"));
			if (type == CimType.Object)
			{
				e.Add(new XAttribute("TYPE", "string"), new XAttribute("EmbeddedObject", "object"));
			}
			else if (!(type == CimType.Reference && !isArray))
				e.Add(new XAttribute("TYPE", CimValue.TypeName(type)));
			if (value == null) return e;

			if (isArray)
			{
				var arr = new XElement("VALUE.ARRAY");
				foreach (var item in (Array)value)
					arr.Add(type == CimType.Reference ? ReferenceElement((string)item) : new XElement("VALUE", CimValue.FormatText(item)));
				e.Add(arr);
			}
			else if (type == CimType.Reference)
				e.Add(ReferenceElement((string)value));
			else
				e.Add(new XElement("VALUE", CimValue.FormatText(value)));
			return e;
		}

		private static XElement ReferenceElement(string pathText)
		{
			var path = new ManagementPath(pathText);
			var name = new XElement("INSTANCENAME", new XAttribute("CLASSNAME", path.ClassName));
			foreach (var k in path.Keys)
			{
				string vt = k.Value is string ? "string" : k.Value is bool ? "boolean" : "numeric";
				name.Add(new XElement("KEYBINDING", new XAttribute("NAME", k.Key),
					new XElement("KEYVALUE", new XAttribute("VALUETYPE", vt), CimValue.FormatText(k.Value))));
			}
			XElement result = name;
			if (path.NamespacePath.Length > 0)
			{
				var local = new XElement("LOCALNAMESPACEPATH",
					path.NamespacePath.Split('\\').Select(n => new XElement("NAMESPACE", new XAttribute("NAME", n))));
				result = path.Server.Length > 0
					? new XElement("INSTANCEPATH", new XElement("NAMESPACEPATH", new XElement("HOST", path.Server), local), name)
					: new XElement("LOCALINSTANCEPATH", local, name);
			}
			return new XElement("VALUE.REFERENCE", result);
		}

		#endregion
	}
}
