// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// a WMI object as the caller holds it, a copy of the host's data. Dispose leaves it usable,
// since the suite reads objects after their using-blocks end; access is locked, since the
// suite shares objects between thread-pool tasks.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace System.Management
{
	public class ManagementBaseObject : Component, ICloneable
	{
		internal CimData data;
		internal readonly object sync = new object();

		internal ManagementBaseObject(CimData data)
		{
			this.data = data;
		}

		/// <summary>The object's data, loaded first where the object is only a path yet.</summary>
		internal CimData Data
		{
			get
			{
				Load();
				return data;
			}
		}

		internal virtual void Load()
		{
		}

		public object this[string propertyName]
		{
			get => GetPropertyValue(propertyName);
			set => SetPropertyValue(propertyName, value);
		}

		public virtual PropertyDataCollection Properties => new PropertyDataCollection(this, false);

		public virtual PropertyDataCollection SystemProperties => new PropertyDataCollection(this, true);

		public virtual QualifierDataCollection Qualifiers
		{
			get
			{
				var d = Data;
				return new QualifierDataCollection(d.Class.Qualifiers);
			}
		}

		public virtual ManagementPath ClassPath
		{
			get
			{
				var d = Data;
				var p = new ManagementPath { Server = d.Server ?? "", NamespacePath = d.Namespace ?? "" };
				p.ClassName = d.ClassName;
				return p;
			}
		}

		public object GetPropertyValue(string propertyName)
		{
			if (propertyName == null) throw new ArgumentNullException(nameof(propertyName));
			var d = Data;
			lock (sync)
			{
				if (CimData.IsSystemProperty(propertyName)) return CimValue.ToCaller(d.GetSystemProperty(propertyName));
				if (d.FindProperty(propertyName) == null) throw ManagementException.For(ManagementStatus.NotFound);
				return CimValue.ToCaller(d.Get(propertyName));
			}
		}

		public void SetPropertyValue(string propertyName, object propertyValue)
		{
			if (propertyName == null) throw new ArgumentNullException(nameof(propertyName));
			var d = Data;
			lock (sync)
			{
				if (CimData.IsSystemProperty(propertyName)) throw ManagementException.For(ManagementStatus.SystemProperty);
				var decl = d.FindProperty(propertyName);
				if (decl == null)
				{
					// Windows adds the property to a new object (an instance being made or a parameters object).
					if (d.IsClass || d.Namespace != null) throw ManagementException.For(ManagementStatus.NotFound);
					decl = AddProperty(propertyName, propertyValue, CimValue.TypeOf(propertyValue, out bool isArray), isArray);
				}
				d.Values[decl.Name] = CimValue.Coerce(propertyValue, decl.Type, decl.IsArray);
			}
		}

		internal CimPropertyDecl AddProperty(string name, object value, CimType type, bool isArray)
		{
			var d = Data;
			var decl = new CimPropertyDecl { Name = name, Type = type, IsArray = isArray, Origin = d.ClassName };
			if (d.Extra == null) d.Extra = new List<CimPropertyDecl>();
			d.Extra.Add(decl);
			d.Values[name] = CimValue.Coerce(value, type, isArray);
			return decl;
		}

		/// <summary>The object as CIM-XML (CimDtd20 without, WmiDtd20 with the system properties), as Windows writes it.</summary>
		public string GetText(TextFormat format)
		{
			var d = Data;
			if (format == TextFormat.Mof) throw ManagementException.For(ManagementStatus.NotSupported);
			lock (sync) return CimXml.InstanceText(d, format);
		}

		public virtual object Clone()
		{
			lock (sync) return new ManagementBaseObject(Data.Clone());
		}

		internal CimData Snapshot()
		{
			var d = Data;
			lock (sync) return d.Clone();
		}

		/// <summary>Leaves the object usable: Windows frees only its COM handle, and the suite reads objects after disposing them.</summary>
		protected override void Dispose(bool disposing)
		{
		}

		public override string ToString() => GetType().FullName;
	}

	public class PropertyData
	{
		private readonly ManagementBaseObject owner;
		private readonly CimPropertyDecl decl;
		private readonly string systemName;

		internal PropertyData(ManagementBaseObject owner, CimPropertyDecl decl)
		{
			this.owner = owner;
			this.decl = decl;
		}

		internal PropertyData(ManagementBaseObject owner, string systemName)
		{
			this.owner = owner;
			this.systemName = systemName;
		}

		public string Name => decl?.Name ?? systemName;

		public object Value
		{
			get => owner.GetPropertyValue(Name);
			set => owner.SetPropertyValue(Name, value);
		}

		public CimType Type
		{
			get
			{
				if (decl != null) return decl.Type;
				object v = owner.GetPropertyValue(systemName);
				return v is int ? CimType.SInt32 : CimType.String;
			}
		}

		public bool IsArray => decl?.IsArray ?? owner.GetPropertyValue(systemName) is string[];

		public bool IsLocal => decl == null || decl.Origin == owner.Data.ClassName;

		public string Origin => decl?.Origin ?? "___SYSTEM";

		public QualifierDataCollection Qualifiers => new QualifierDataCollection(decl?.Qualifiers ?? new CimQualifiers());
	}

	public class PropertyDataCollection : ICollection, IEnumerable
	{
		private readonly ManagementBaseObject owner;
		private readonly bool system;

		internal PropertyDataCollection(ManagementBaseObject owner, bool system)
		{
			this.owner = owner;
			this.system = system;
		}

		private List<PropertyData> Items()
		{
			var d = owner.Data;
			lock (owner.sync)
				return system
					? d.SystemProperties().Select(kv => new PropertyData(owner, kv.Key)).ToList()
					: d.PropertyDecls.Select(p => new PropertyData(owner, p)).ToList();
		}

		public virtual PropertyData this[string propertyName]
		{
			get
			{
				var p = Items().FirstOrDefault(x => string.Equals(x.Name, propertyName, StringComparison.OrdinalIgnoreCase));
				return p ?? throw ManagementException.For(ManagementStatus.NotFound);
			}
		}

		public int Count => Items().Count;

		public bool IsSynchronized => false;

		public object SyncRoot => this;

		public void CopyTo(Array array, int index) => ((ICollection)Items()).CopyTo(array, index);

		public void CopyTo(PropertyData[] propertyArray, int index) => Items().CopyTo(propertyArray, index);

		public PropertyDataEnumerator GetEnumerator() => new PropertyDataEnumerator(Items());

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public class PropertyDataEnumerator : IEnumerator
		{
			private readonly List<PropertyData> items;
			private int index = -1;

			internal PropertyDataEnumerator(List<PropertyData> items)
			{
				this.items = items;
			}

			public PropertyData Current => items[index];

			object IEnumerator.Current => Current;

			public bool MoveNext() => ++index < items.Count;

			public void Reset() => index = -1;
		}
	}

	public class QualifierData
	{
		internal QualifierData(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }
		public object Value { get; set; }
		public bool IsAmended => false;
		public bool IsLocal => true;
		public bool IsOverridable => true;
		public bool PropagatesToInstance => true;
		public bool PropagatesToSubclass => true;
	}

	public class QualifierDataCollection : ICollection, IEnumerable
	{
		private readonly CimQualifiers qualifiers;

		internal QualifierDataCollection(CimQualifiers qualifiers)
		{
			this.qualifiers = qualifiers;
		}

		private List<QualifierData> Items() => qualifiers.Select(q => new QualifierData(q.Key, CimValue.Copy(q.Value))).ToList();

		public virtual QualifierData this[string qualifierName] =>
			qualifiers.TryGetValue(qualifierName, out object v) ? new QualifierData(qualifierName, CimValue.Copy(v)) : throw ManagementException.For(ManagementStatus.NotFound);

		public int Count => qualifiers.Count;
		public bool IsSynchronized => false;
		public object SyncRoot => this;

		public virtual void Add(string qualifierName, object qualifierValue) => qualifiers[qualifierName] = qualifierValue;

		public virtual void Remove(string qualifierName) => qualifiers.Remove(qualifierName);

		public void CopyTo(Array array, int index) => ((ICollection)Items()).CopyTo(array, index);

		public void CopyTo(QualifierData[] qualifierArray, int index) => Items().CopyTo(qualifierArray, index);

		public QualifierDataEnumerator GetEnumerator() => new QualifierDataEnumerator(Items());

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public class QualifierDataEnumerator : IEnumerator
		{
			private readonly List<QualifierData> items;
			private int index = -1;

			internal QualifierDataEnumerator(List<QualifierData> items)
			{
				this.items = items;
			}

			public QualifierData Current => items[index];
			object IEnumerator.Current => Current;
			public bool MoveNext() => ++index < items.Count;
			public void Reset() => index = -1;
		}
	}

	public class MethodData
	{
		private readonly CimMethodDecl decl;

		internal MethodData(CimMethodDecl decl)
		{
			this.decl = decl;
		}

		public string Name => decl.Name;
		public string Origin => decl.Origin;
		public ManagementBaseObject InParameters => decl.Parameters.Any(p => p.IsIn) ? new ManagementBaseObject(new CimData(decl.ParametersClass(false))) : null;
		public ManagementBaseObject OutParameters => new ManagementBaseObject(new CimData(decl.ParametersClass(true)));
		public QualifierDataCollection Qualifiers => new QualifierDataCollection(decl.Qualifiers);
	}

	public class MethodDataCollection : ICollection, IEnumerable
	{
		private readonly CimClass cls;

		internal MethodDataCollection(CimClass cls)
		{
			this.cls = cls;
		}

		private List<MethodData> Items() => cls.AllMethods.Select(m => new MethodData(m)).ToList();

		public virtual MethodData this[string methodName]
		{
			get
			{
				var m = cls.FindMethod(methodName);
				return m != null ? new MethodData(m) : throw ManagementException.For(ManagementStatus.NotFound);
			}
		}

		public int Count => Items().Count;
		public bool IsSynchronized => false;
		public object SyncRoot => this;

		public void CopyTo(Array array, int index) => ((ICollection)Items()).CopyTo(array, index);

		public void CopyTo(MethodData[] methodArray, int index) => Items().CopyTo(methodArray, index);

		public MethodDataEnumerator GetEnumerator() => new MethodDataEnumerator(Items());

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public class MethodDataEnumerator : IEnumerator
		{
			private readonly List<MethodData> items;
			private int index = -1;

			internal MethodDataEnumerator(List<MethodData> items)
			{
				this.items = items;
			}

			public MethodData Current => items[index];
			object IEnumerator.Current => Current;
			public bool MoveNext() => ++index < items.Count;
			public void Reset() => index = -1;
		}
	}
}
