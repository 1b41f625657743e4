// Stands in for Windows PowerShell 5 (System.Management.Automation): the commands the stand-in
// knows. A command is a static method marked [Cmdlet("Verb-Noun", "Module", parameters...)]
// under Cmdlets/; a parameter is written "Name|Alias:position!" (position and ! for a switch
// optional). A command of a module the computer lacks (Hyper-V, FailoverClusters: read from its
// installed features) is not recognized there, as in PowerShell.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Management.Automation.Engine
{
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class CmdletAttribute : Attribute
	{
		public CmdletAttribute(string name, string module, params string[] parameters)
		{
			Name = name;
			Module = module;
			Parameters = parameters;
		}

		public string Name { get; }

		public string Module { get; }

		public string[] Parameters { get; }

		/// <summary>Runs after a command that wrote nothing (most commands then do nothing, having no input).</summary>
		public bool RunsWithoutInput { get; set; }
	}

	internal static class CommandTable
	{
		internal sealed class Parameter
		{
			public string Name;
			public string[] Aliases = new string[0];
			public int Position = -1;
			public bool Switch;

			public string TypeName => Switch ? "System.Management.Automation.SwitchParameter" : "System.String";

			public static Parameter Parse(string spec)
			{
				var p = new Parameter();
				if (spec.EndsWith("!", StringComparison.Ordinal))
				{
					p.Switch = true;
					spec = spec.Substring(0, spec.Length - 1);
				}
				int colon = spec.IndexOf(':');
				if (colon >= 0)
				{
					p.Position = int.Parse(spec.Substring(colon + 1));
					spec = spec.Substring(0, colon);
				}
				var names = spec.Split('|');
				p.Name = names[0];
				p.Aliases = names.Skip(1).ToArray();
				return p;
			}
		}

		internal sealed class Definition
		{
			public string Name;
			public string Module;
			public List<Parameter> Parameters;
			public Action<Cmdlet> Body;
			public bool RunsWithoutInput;
		}

		public static readonly List<Parameter> Common = new[] { "ErrorAction|ea", "WarningAction|wa", "Verbose|vb!", "Debug|db!" }
			.Select(Parameter.Parse).ToList();

		private static readonly Dictionary<string, Definition> Commands = Build();

		private static Dictionary<string, Definition> Build()
		{
			var map = new Dictionary<string, Definition>(StringComparer.OrdinalIgnoreCase);
			foreach (var type in typeof(CommandTable).Assembly.GetTypes())
				foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					var a = m.GetCustomAttribute<CmdletAttribute>();
					if (a == null) continue;
					map[a.Name] = new Definition
					{
						Name = a.Name,
						Module = a.Module,
						Parameters = a.Parameters.Select(Parameter.Parse).ToList(),
						Body = (Action<Cmdlet>)Delegate.CreateDelegate(typeof(Action<Cmdlet>), m),
						RunsWithoutInput = a.RunsWithoutInput
					};
				}
			return map;
		}

		public static Definition Find(string name) => Commands.TryGetValue(name, out var d) ? d : null;
	}

	/// <summary>The modules the commands come from; Hyper-V and FailoverClusters are there where their PowerShell feature is installed.</summary>
	internal static class Modules
	{
		private static readonly Dictionary<string, string> Features = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			["Hyper-V"] = "Hyper-V Module for Windows PowerShell",
			["FailoverClusters"] = "Failover Cluster Module for Windows PowerShell"
		};

		/// <summary>Modules every Windows Server 2016 has.</summary>
		public static readonly string[] BuiltIn =
		{
			"Microsoft.PowerShell.Core", "Microsoft.PowerShell.Management", "Microsoft.PowerShell.Utility", "Microsoft.WSMan.Management",
			"NetAdapter", "NetTCPIP", "ServerManager", "BestPractices", "CimCmdlets"
		};

		public static bool Available(Session session, string module)
		{
			if (module == null || BuiltIn.Contains(module, StringComparer.OrdinalIgnoreCase)) return true;
			return Features.TryGetValue(module, out var feature) && Machine.HasFeature(session.Computer, feature);
		}

		public static IEnumerable<string> AllAvailable(Session session) =>
			BuiltIn.Concat(Features.Keys.Where(m => Available(session, m)));
	}

	/// <summary>One call of a command: its bound parameters, pipeline input and output.</summary>
	internal sealed class Cmdlet
	{
		public Cmdlet(CommandTable.Definition definition, Context ctx, Scope scope, List<object> input, bool downstream)
		{
			Definition = definition;
			Context = ctx;
			Scope = scope;
			Input = input;
			Downstream = downstream;
		}

		public CommandTable.Definition Definition { get; }

		public Context Context { get; }

		public Scope Scope { get; }

		public Session Session => Context.Session;

		/// <summary>The computer the command runs on.</summary>
		public string Computer => Context.Session.Computer;

		public List<object> Input { get; }

		public bool Downstream { get; }

		public Dictionary<string, object> Bound { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public List<object> Output { get; } = new List<object>();

		public bool Has(string name) => Bound.ContainsKey(name) && Bound[name] != null;

		public object this[string name] => Bound.TryGetValue(name, out var v) ? Values.Unwrap(v) : null;

		public string Str(string name) => Has(name) ? Values.ToText(this[name]) : null;

		public string[] Strs(string name) => Has(name) ? Values.Enumerate(this[name]).Select(Values.ToText).ToArray() : null;

		public bool Switch(string name) => Has(name) && Values.ToBool(this[name]);

		public void Write(object value) => Output.Add(value);

		/// <summary>Writes a non-terminating error (as -ErrorAction says).</summary>
		public void WriteError(string message, string errorId, ErrorCategory category, object target = null, Exception exception = null)
		{
			Interpreter.WriteError(Context, Scope, Record(message, errorId, category, target, exception), Str("ErrorAction"));
		}

		/// <summary>A terminating error of the command (ThrowTerminatingError): throw it.</summary>
		public Exception Fail(string message, string errorId, ErrorCategory category, object target = null, Exception exception = null)
		{
			var record = Record(message, errorId, category, target, exception);
			if (string.Equals(Str("ErrorAction"), "Stop", StringComparison.OrdinalIgnoreCase)) return new ActionPreferenceStopException(record);
			return new StatementTerminatedException(record);
		}

		private ErrorRecord Record(string message, string errorId, ErrorCategory category, object target, Exception exception)
		{
			var e = exception ?? new InvalidOperationException(message);
			var record = new ErrorRecord(e, errorId + "," + Definition.Name, category, target);
			if (exception != null && exception.Message != message) record.ErrorDetails = new ErrorDetails(message);
			return record;
		}

		public void Progress(int activityId, string activity, string status, int percent, bool completed = false)
		{
			var record = new ProgressRecord(activityId, activity, status) { PercentComplete = percent, RecordType = completed ? ProgressRecordType.Completed : ProgressRecordType.Processing };
			Context.Streams.Progress(record);
			Session.Host?.UI?.WriteProgress(0, record);
		}

		public void Verbose(string message)
		{
			bool on = Switch("Verbose") || Scope.TryGet("VerbosePreference", out var pref) && string.Equals(Values.ToText(pref), "Continue", StringComparison.OrdinalIgnoreCase);
			if (!on) return;
			Context.Streams.Verbose(message);
			Session.Host?.UI?.WriteVerboseLine(message);
		}

		public void Warning(string message)
		{
			string action = Str("WarningAction") ?? (Scope.TryGet("WarningPreference", out var pref) ? Values.ToText(pref) : "Continue");
			if (action.Equals("SilentlyContinue", StringComparison.OrdinalIgnoreCase) || action.Equals("Ignore", StringComparison.OrdinalIgnoreCase)) return;
			Context.Streams.Warning(message);
			Session.Host?.UI?.WriteWarningLine(message);
		}

		public void CheckStop() => Context.Streams.CheckStop();

		/// <summary>A custom object with these properties in order.</summary>
		public static PSObject Object(params object[] nameValuePairs)
		{
			var o = new PSObject();
			for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
				o.Properties.Add(new PSNoteProperty((string)nameValuePairs[i], nameValuePairs[i + 1]));
			return o;
		}
	}
}
