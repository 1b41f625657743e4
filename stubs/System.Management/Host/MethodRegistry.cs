// Stands in for the Windows WMI service with a Hyper-V host behind it: the providers of the
// methods the host carries out. A handler is a static method marked [CimMethod("Class",
// "Method")] anywhere in this assembly (one file per class under Methods/); a call on a class
// finds the handler of the class or, failing that, of its nearest superclass.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Management
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	internal sealed class CimMethodAttribute : Attribute
	{
		public CimMethodAttribute(string className, string methodName)
		{
			ClassName = className;
			MethodName = methodName;
		}

		public string ClassName { get; }
		public string MethodName { get; }
	}

	/// <summary>One invocation: the target, the in-parameters, and the out-parameters the handler fills.</summary>
	internal sealed class MethodCall
	{
		public CimRepository Repository;
		public CimNamespace Namespace;
		/// <summary>The instance the method runs on; null for a static method called on the class.</summary>
		public CimData Target;
		public CimClass Class;
		public CimMethodDecl Method;
		public CimData In;
		public CimData Out;

		public uint ReturnValue
		{
			set => Out.Values["ReturnValue"] = CimValue.Coerce(value, Method.ReturnType == CimType.None ? CimType.UInt32 : Method.ReturnType, false);
		}

		public object this[string inParameter] => In.Get(inParameter);

		public T Arg<T>(string inParameter, T otherwise = default(T))
		{
			object v = In.Get(inParameter);
			return v == null ? otherwise : (T)Convert.ChangeType(v, typeof(T), Globalization.CultureInfo.InvariantCulture);
		}

		public void SetOut(string outParameter, object value)
		{
			var decl = Out.FindProperty(outParameter) ?? throw new InvalidOperationException($"WMI schema: {Class.Name}.{Method.Name} has no out-parameter {outParameter}");
			Out.Values[decl.Name] = CimValue.Coerce(value, decl.Type, decl.IsArray);
		}

		/// <summary>An embedded-instance argument (CIM-XML text, as GetText gives it) read back as an object of the model's classes.</summary>
		public CimData EmbeddedArg(string inParameter)
		{
			return In.Get(inParameter) is string text ? CimXml.ParseInstance(text, Namespace.FindClass) : null;
		}

		public CimData[] EmbeddedArgs(string inParameter)
		{
			return In.Get(inParameter) is string[] texts ? texts.Select(t => CimXml.ParseInstance(t, Namespace.FindClass)).ToArray() : new CimData[0];
		}
	}

	internal static class MethodRegistry
	{
		private static readonly Dictionary<string, Action<MethodCall>> Handlers = Build();

		private static Dictionary<string, Action<MethodCall>> Build()
		{
			var map = new Dictionary<string, Action<MethodCall>>(StringComparer.OrdinalIgnoreCase);
			foreach (var type in typeof(MethodRegistry).Assembly.GetTypes())
				foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					foreach (var a in m.GetCustomAttributes<CimMethodAttribute>())
						map[a.ClassName + "." + a.MethodName] = (Action<MethodCall>)Delegate.CreateDelegate(typeof(Action<MethodCall>), m);
			return map;
		}

		public static Action<MethodCall> Find(CimClass cls, string method)
		{
			for (var c = cls; c != null; c = c.SuperClass)
				if (Handlers.TryGetValue(c.Name + "." + method, out var h)) return h;
			return null;
		}

		/// <summary>
		/// Runs a method: InvalidMethod when the class declares no such method,
		/// MethodNotImplemented when the host carries out none.
		/// </summary>
		public static CimData Invoke(CimRepository repo, CimNamespace ns, CimClass cls, CimData target, string methodName, CimData inParams)
		{
			var decl = cls.FindMethod(methodName) ?? throw ManagementException.For(ManagementStatus.InvalidMethod);
			if (target == null && !decl.IsStatic) throw ManagementException.For(ManagementStatus.InvalidMethodParameters);
			var handler = Find(cls, decl.Name) ?? throw ManagementException.For(ManagementStatus.MethodNotImplemented);

			var inData = new CimData(decl.ParametersClass(false));
			if (inParams != null)
				foreach (var p in inData.Class.AllProperties)
					if (inParams.Values.TryGetValue(p.Name, out object v)) inData.Values[p.Name] = CimValue.Coerce(CimValue.Copy(v), p.Type, p.IsArray);
			var call = new MethodCall
			{
				Repository = repo, Namespace = ns, Target = target, Class = cls, Method = decl,
				In = inData, Out = new CimData(decl.ParametersClass(true))
			};
			call.ReturnValue = 0;
			handler(call);
			return call.Out;
		}
	}
}
