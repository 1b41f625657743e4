// Stands in for Windows PowerShell 5 (System.Management.Automation): PSObject, the wrapper every
// pipeline object travels in, with its members (note properties of its own, then the public
// properties and methods of the object it wraps), and PSCredential.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;

namespace System.Management.Automation
{
	[Flags]
	public enum PSMemberTypes
	{
		AliasProperty = 1,
		CodeProperty = 2,
		Property = 4,
		NoteProperty = 8,
		ScriptProperty = 16,
		Properties = 31,
		PropertySet = 32,
		Method = 64,
		CodeMethod = 128,
		ScriptMethod = 256,
		Methods = 448,
		ParameterizedProperty = 512,
		MemberSet = 1024,
		Event = 2048,
		Dynamic = 4096,
		All = 8191
	}

	public abstract class PSMemberInfo
	{
		public string Name { get; protected set; }

		public abstract PSMemberTypes MemberType { get; }

		public abstract object Value { get; set; }

		public override string ToString() => Name;
	}

	public abstract class PSPropertyInfo : PSMemberInfo
	{
		/// <summary>The full name of the value's type.</summary>
		public string TypeNameOfValue => Value?.GetType().FullName ?? typeof(object).FullName;
	}

	/// <summary>A property the object carries itself (what cmdlets and [PSCustomObject] give).</summary>
	public class PSNoteProperty : PSPropertyInfo
	{
		private object value;

		public PSNoteProperty(string name, object value)
		{
			Name = name;
			this.value = value;
		}

		public override PSMemberTypes MemberType => PSMemberTypes.NoteProperty;

		public override object Value
		{
			get => value;
			set => this.value = value;
		}
	}

	/// <summary>A public property of the wrapped object (an entry of a dictionary for a hashtable).</summary>
	internal sealed class PSAdaptedProperty : PSPropertyInfo
	{
		private readonly object target;
		private readonly PropertyInfo property;

		public PSAdaptedProperty(object target, PropertyInfo property)
		{
			this.target = target;
			this.property = property;
			Name = property.Name;
		}

		public override PSMemberTypes MemberType => PSMemberTypes.Property;

		public override object Value
		{
			get => property.GetValue(target, null);
			set => property.SetValue(target, value, null);
		}
	}

	/// <summary>A property of a wrapped WMI object (the object's own, not those of the .NET class).</summary>
	internal sealed class PSWmiProperty : PSPropertyInfo
	{
		private readonly ManagementBaseObject target;

		public PSWmiProperty(ManagementBaseObject target, string name)
		{
			this.target = target;
			Name = name;
		}

		public override PSMemberTypes MemberType => PSMemberTypes.Property;

		public override object Value
		{
			get => target[Name];
			set => target[Name] = value;
		}
	}

	/// <summary>A public method of the wrapped object; its Value is the method itself, as PowerShell gives it.</summary>
	public abstract class PSMethodInfo : PSMemberInfo
	{
		public override PSMemberTypes MemberType => PSMemberTypes.Method;

		public override object Value
		{
			get => this;
			set => throw new NotSupportedException("A method cannot be set.");
		}

		public abstract object Invoke(params object[] arguments);
	}

	internal sealed class PSMethod : PSMethodInfo
	{
		private readonly object target;

		public PSMethod(object target, string name)
		{
			this.target = target;
			Name = name;
		}

		public override object Invoke(params object[] arguments) => Engine.Values.InvokeMethod(target, Name, arguments ?? new object[0]);
	}

	public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSMemberInfo
	{
		private readonly Func<IEnumerable<T>> members;
		private readonly Action<T> add;

		internal PSMemberInfoCollection(Func<IEnumerable<T>> members, Action<T> add)
		{
			this.members = members;
			this.add = add;
		}

		/// <summary>The member of that name (any case), or null.</summary>
		public T this[string name] => members().FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));

		public void Add(T member)
		{
			if (add == null) throw new NotSupportedException("Members of this collection cannot be added.");
			add(member);
		}

		public IEnumerator<T> GetEnumerator() => members().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class PSObject
	{
		private readonly List<PSPropertyInfo> notes = new List<PSPropertyInfo>();
		private readonly bool custom;

		/// <summary>An empty custom object ([PSCustomObject]).</summary>
		public PSObject()
		{
			custom = true;
			BaseObject = this;
		}

		public PSObject(object obj)
		{
			if (obj == null) throw new ArgumentNullException(nameof(obj));
			if (obj is PSObject ps)
			{
				BaseObject = ps.BaseObject;
				custom = ps.custom;
				notes.AddRange(ps.notes);
				if (custom) BaseObject = this;
			}
			else BaseObject = obj;
		}

		public object BaseObject { get; }

		public object ImmediateBaseObject => BaseObject;

		public PSMemberInfoCollection<PSPropertyInfo> Properties =>
			new PSMemberInfoCollection<PSPropertyInfo>(AllProperties, p => notes.Add(p));

		public PSMemberInfoCollection<PSMemberInfo> Members =>
			new PSMemberInfoCollection<PSMemberInfo>(() => AllProperties().Cast<PSMemberInfo>().Concat(Methods()), m =>
			{
				if (m is PSPropertyInfo p) notes.Add(p);
				else throw new NotSupportedException("Only properties can be added.");
			});

		private IEnumerable<PSPropertyInfo> AllProperties()
		{
			var list = new List<PSPropertyInfo>(notes);
			if (BaseObject is ManagementBaseObject wmi)
				foreach (PropertyData p in wmi.Properties)
					if (!list.Any(n => string.Equals(n.Name, p.Name, StringComparison.OrdinalIgnoreCase)))
						list.Add(new PSWmiProperty(wmi, p.Name));
			if (!custom)
				foreach (var p in BaseObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
					if (p.GetIndexParameters().Length == 0 && !list.Any(n => string.Equals(n.Name, p.Name, StringComparison.OrdinalIgnoreCase)))
						list.Add(new PSAdaptedProperty(BaseObject, p));
			return list;
		}

		private IEnumerable<PSMemberInfo> Methods()
		{
			var target = custom ? (object)this : BaseObject;
			return target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => !m.IsSpecialName).Select(m => m.Name).Distinct()
				.Select(n => (PSMemberInfo)new PSMethod(target, n));
		}

		public static PSObject AsPSObject(object obj) => obj as PSObject ?? new PSObject(obj);

		/// <summary>A custom object shows as @{Name=value; ...}; any other as the object it wraps.</summary>
		public override string ToString()
		{
			if (!custom) return BaseObject.ToString();
			return "@{" + string.Join("; ", notes.Select(n => n.Name + "=" + Engine.Values.ToText(n.Value))) + "}";
		}
	}

	public sealed class PSCredential
	{
		public PSCredential(string userName, SecureString password)
		{
			if (string.IsNullOrEmpty(userName)) throw new ArgumentException("The value of the userName argument cannot be null or empty.", nameof(userName));
			UserName = userName;
			Password = password ?? throw new ArgumentNullException(nameof(password));
		}

		public string UserName { get; }

		public SecureString Password { get; }
	}
}
