// Stands in for the Windows WMI service with a Hyper-V host behind it: a class declaration of
// the host's CIM repository (read from hosts/schema.xml), with its superclass, properties,
// keys, methods and qualifiers.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal sealed class CimQualifiers : Dictionary<string, object>
	{
		public CimQualifiers() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		public bool IsTrue(string name) => TryGetValue(name, out object v) && v is bool b && b;
	}

	internal sealed class CimPropertyDecl
	{
		public string Name;
		public CimType Type;
		public bool IsArray;
		public string ReferenceClass;
		public string Origin;
		public object Default;
		public CimQualifiers Qualifiers = new CimQualifiers();

		public bool IsKey => Qualifiers.IsTrue("key");

		public CimPropertyDecl Copy()
		{
			var copy = (CimPropertyDecl)MemberwiseClone();
			copy.Qualifiers = new CimQualifiers();
			foreach (var q in Qualifiers) copy.Qualifiers[q.Key] = q.Value;
			return copy;
		}
	}

	internal sealed class CimParamDecl
	{
		public string Name;
		public CimType Type;
		public bool IsArray;
		public string ReferenceClass;
		public CimQualifiers Qualifiers = new CimQualifiers();

		public bool IsIn => Qualifiers.IsTrue("In");
		public bool IsOut => Qualifiers.IsTrue("Out");
	}

	internal sealed class CimMethodDecl
	{
		public string Name;
		public CimType ReturnType = CimType.UInt32;
		public string Origin;
		public List<CimParamDecl> Parameters = new List<CimParamDecl>();
		public CimQualifiers Qualifiers = new CimQualifiers();

		public bool IsStatic => Qualifiers.IsTrue("Static");

		/// <summary>The class of a method's in- or out-parameters object (__PARAMETERS), as Windows builds it.</summary>
		public CimClass ParametersClass(bool outParameters)
		{
			var cls = new CimClass { Name = "__PARAMETERS" };
			foreach (var p in Parameters.Where(p => outParameters ? p.IsOut : p.IsIn))
				cls.Properties.Add(new CimPropertyDecl
				{
					Name = p.Name, Type = p.Type, IsArray = p.IsArray, ReferenceClass = p.ReferenceClass,
					Origin = "__PARAMETERS", Qualifiers = p.Qualifiers
				});
			if (outParameters && ReturnType != CimType.None)
				cls.Properties.Add(new CimPropertyDecl { Name = "ReturnValue", Type = ReturnType, Origin = "__PARAMETERS" });
			cls.Resolve(null);
			return cls;
		}
	}

	internal sealed class CimClass
	{
		public string Name;
		public string SuperClassName;
		public CimClass SuperClass;
		public CimQualifiers Qualifiers = new CimQualifiers();
		/// <summary>The properties this class declares (overrides included).</summary>
		public List<CimPropertyDecl> Properties = new List<CimPropertyDecl>();
		/// <summary>The methods this class declares.</summary>
		public List<CimMethodDecl> Methods = new List<CimMethodDecl>();

		private List<CimPropertyDecl> allProperties;
		private Dictionary<string, CimPropertyDecl> propertyIndex;

		public bool IsAssociation => Qualifiers.IsTrue("Association") || (SuperClass?.IsAssociation ?? false);
		public bool IsSingleton => Qualifiers.IsTrue("Singleton") || (SuperClass?.IsSingleton ?? false);

		/// <summary>Links the superclass and builds the inherited property list.</summary>
		public void Resolve(Func<string, CimClass> lookup)
		{
			if (SuperClass == null && !string.IsNullOrEmpty(SuperClassName) && lookup != null)
			{
				SuperClass = lookup(SuperClassName);
				if (SuperClass == null)
					throw new InvalidOperationException($"WMI schema: class {Name} derives from unknown class {SuperClassName}");
			}
			SuperClass?.Resolve(lookup);
			if (allProperties != null) return;

			var list = SuperClass != null ? SuperClass.AllProperties.Select(p => p).ToList() : new List<CimPropertyDecl>();
			foreach (var p in Properties)
			{
				int at = list.FindIndex(x => string.Equals(x.Name, p.Name, StringComparison.OrdinalIgnoreCase));
				if (at >= 0)
				{
					// An override keeps the origin and the qualifiers (key, ...) of the first declaration.
					var merged = p.Copy();
					merged.Origin = list[at].Origin;
					foreach (var q in list[at].Qualifiers)
						if (!merged.Qualifiers.ContainsKey(q.Key)) merged.Qualifiers[q.Key] = q.Value;
					list[at] = merged;
				}
				else
				{
					if (p.Origin == null) p.Origin = Name;
					list.Add(p);
				}
			}
			propertyIndex = list.ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
			allProperties = list;
		}

		public IList<CimPropertyDecl> AllProperties => allProperties;

		public CimPropertyDecl FindProperty(string name)
		{
			return propertyIndex.TryGetValue(name, out var p) ? p : null;
		}

		/// <summary>The method as this class sees it (its own declaration or an inherited one).</summary>
		public CimMethodDecl FindMethod(string name)
		{
			for (var c = this; c != null; c = c.SuperClass)
			{
				var m = c.Methods.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
				if (m != null) return m;
			}
			return null;
		}

		public IEnumerable<CimMethodDecl> AllMethods
		{
			get
			{
				var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				var list = new List<CimMethodDecl>();
				for (var c = this; c != null; c = c.SuperClass)
					foreach (var m in c.Methods)
						if (seen.Add(m.Name)) list.Add(m);
				return list;
			}
		}

		public bool IsA(string className)
		{
			for (var c = this; c != null; c = c.SuperClass)
				if (string.Equals(c.Name, className, StringComparison.OrdinalIgnoreCase)) return true;
			return false;
		}

		/// <summary>The superclass names, nearest first (__DERIVATION).</summary>
		public string[] Derivation
		{
			get
			{
				var list = new List<string>();
				for (var c = SuperClass; c != null; c = c.SuperClass) list.Add(c.Name);
				return list.ToArray();
			}
		}

		public string Dynasty
		{
			get
			{
				var c = this;
				while (c.SuperClass != null) c = c.SuperClass;
				return c.Name;
			}
		}

		/// <summary>The key properties in the order WMI writes them in a path (by name).</summary>
		public IList<CimPropertyDecl> Keys =>
			AllProperties.Where(p => p.IsKey).OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ToList();

		public override string ToString() => Name;
	}
}
