// Stands in for Windows PowerShell 5 (System.Management.Automation): the engine that runs a
// runspace's commands. A session is one runspace (its computer, host, global scope, functions
// and modules); a pipeline runs its commands in turn, each taking the objects the one before
// wrote. Errors follow PowerShell: a failed command ends its statement and goes to the error
// stream, the script goes on; throw, -ErrorAction Stop and Stop() end the whole run.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation.Engine
{
	internal sealed class Session
	{
		public Session(string computer, PSHost host)
		{
			Computer = string.IsNullOrEmpty(computer) ? "localhost" : computer;
			Host = host;
			Global.Set("ErrorActionPreference", "Continue");
			Global.Set("VerbosePreference", "SilentlyContinue");
			Global.Set("WarningPreference", "Continue");
		}

		/// <summary>The computer the session runs on, as it was reached (localhost for a local runspace).</summary>
		public string Computer { get; }

		public PSHost Host { get; }

		public Scope Global { get; } = new Scope(null);

		public HashSet<string> Modules { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>One pipeline at a time runs in a runspace.</summary>
		public object Gate { get; } = new object();
	}

	internal sealed class Scope
	{
		private readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, ScriptBlockAst> functions = new Dictionary<string, ScriptBlockAst>(StringComparer.OrdinalIgnoreCase);

		public Scope(Scope parent)
		{
			Parent = parent;
		}

		public Scope Parent { get; }

		public bool TryGet(string name, out object value)
		{
			for (var s = this; s != null; s = s.Parent)
				if (s.variables.TryGetValue(name, out value)) return true;
			value = null;
			return false;
		}

		public void Set(string name, object value) => variables[name] = value;

		public ScriptBlockAst Function(string name)
		{
			for (var s = this; s != null; s = s.Parent)
				if (s.functions.TryGetValue(name, out var f)) return f;
			return null;
		}

		public void SetFunction(string name, ScriptBlockAst body) => functions[name] = body;
	}

	/// <summary>Where one run writes: the error, progress, verbose, warning and debug streams; Stopping asks it to stop.</summary>
	internal sealed class Streams
	{
		public Action<ErrorRecord> Error;
		public Action<ProgressRecord> Progress;
		public Action<string> Verbose;
		public Action<string> Warning;
		public Action<string> Debug;
		public volatile bool Stopping;

		public void CheckStop()
		{
			if (Stopping) throw new PipelineStoppedException();
		}
	}

	/// <summary>A failed command: ends the statement it is in; in a script the record goes to the error stream.</summary>
	internal sealed class StatementTerminatedException : Exception
	{
		public StatementTerminatedException(ErrorRecord record) : base(record.ToString(), record.Exception)
		{
			Record = record;
		}

		public ErrorRecord Record { get; }
	}

	internal sealed class ReturnException : Exception
	{
	}

	/// <summary>A script block as a value ({ ... }).</summary>
	internal sealed class ScriptBlockValue
	{
		public ScriptBlockValue(ScriptBlockAst ast)
		{
			Ast = ast;
		}

		public ScriptBlockAst Ast { get; }

		public override string ToString() => Ast.Text ?? "";
	}

	/// <summary>An argument as given: -Name, -Name value (Name with HasValue), or a value (no Name).</summary>
	internal sealed class Arg
	{
		public string Name;
		public object Value;
		public bool HasValue;
		/// <summary>The value was joined to the name (-Name:value, or a parameter added by the API).</summary>
		public bool Joined;

		public override string ToString() => Name != null ? "-" + Name : Values.ToText(Value);
	}

	internal sealed class Context
	{
		public Context(Session session, Streams streams)
		{
			Session = session;
			Streams = streams;
		}

		public Session Session { get; }

		public Streams Streams { get; }
	}

	internal static class Executor
	{
		/// <summary>Runs the commands as one pipeline in the session; gives what the last wrote.</summary>
		public static List<object> Run(Session session, IList<Command> commands, Streams streams, IEnumerable<object> input = null)
		{
			lock (session.Gate)
			{
				var ctx = new Context(session, streams);
				List<object> current = input?.ToList();
				for (int i = 0; i < commands.Count; i++)
				{
					streams.CheckStop();
					current = RunElement(ctx, commands[i], current, i > 0 || input != null);
				}
				return current ?? new List<object>();
			}
		}

		private static List<object> RunElement(Context ctx, Command command, List<object> input, bool downstream)
		{
			var args = command.Parameters.Select(p => p.Name == null
				? new Arg { Value = p.Value }
				: new Arg { Name = p.Name.TrimStart('-'), Value = p.Value, HasValue = true, Joined = true }).ToList();
			var global = ctx.Session.Global;
			try
			{
				if (command.IsScript)
				{
					var ast = Parser.ParseScript(command.CommandText);
					var scope = command.UseLocalScope ? new Scope(global) : global;
					var output = new List<object>();
					Interpreter.BindParameters(ast.Params, args, scope, "script");
					try
					{
						Interpreter.RunStatements(ast.Statements, scope, ctx, output);
					}
					catch (ReturnException)
					{
					}
					return output;
				}
				return Interpreter.Invoke(command.CommandText, args, input, downstream, global, ctx);
			}
			catch (StatementTerminatedException e)
			{
				if (e.Record.Exception is RuntimeException re)
				{
					re.ErrorRecord = e.Record;
					throw re;
				}
				throw new CmdletInvocationException(e.Record);
			}
		}
	}

	internal static class Interpreter
	{
		private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			["where"] = "Where-Object", ["?"] = "Where-Object", ["%"] = "ForEach-Object", ["foreach"] = "ForEach-Object",
			["select"] = "Select-Object", ["ipmo"] = "Import-Module", ["icm"] = "Invoke-Command", ["start"] = "Start-Process",
			["saps"] = "Start-Process", ["echo"] = "Write-Output", ["write"] = "Write-Output", ["gwmi"] = "Get-WmiObject", ["gi"] = "Get-Item",
			["si"] = "Set-Item", ["measure"] = "Measure-Object"
		};

		#region Statements

		/// <summary>Runs statements; a statement that fails writes its error and the next one runs.</summary>
		public static void RunStatements(List<Stmt> statements, Scope scope, Context ctx, List<object> output)
		{
			foreach (var stmt in statements)
			{
				ctx.Streams.CheckStop();
				try
				{
					RunStatement(stmt, scope, ctx, output);
				}
				catch (StatementTerminatedException e)
				{
					WriteError(ctx, scope, e.Record, null);
				}
				catch (RuntimeException e) when (IsStatementError(e))
				{
					WriteError(ctx, scope, e.ErrorRecord, null);
				}
			}
		}

		private static bool IsStatementError(RuntimeException e) =>
			!e.Thrown && !(e is PipelineStoppedException) && !(e is ActionPreferenceStopException);

		private static void RunStatement(Stmt stmt, Scope scope, Context ctx, List<object> output)
		{
			switch (stmt)
			{
				case PipelineStmt pipe:
					output.AddRange(RunPipeline(pipe, scope, ctx));
					break;
				case AssignStmt assign:
					Assign(assign, scope, ctx);
					break;
				case FunctionStmt fn:
					scope.SetFunction(fn.Name, fn.Body);
					break;
				case IfStmt ifs:
					foreach (var clause in ifs.Clauses)
						if (Values.ToBool(Values.FromOutput(RunPipeline(clause.Key, scope, ctx))))
						{
							RunStatements(clause.Value.Statements, scope, ctx, output);
							return;
						}
					if (ifs.Else != null) RunStatements(ifs.Else.Statements, scope, ctx, output);
					break;
				case ForEachStmt loop:
					foreach (var item in Values.Enumerate(Values.FromOutput(RunPipeline(loop.Source, scope, ctx))))
					{
						scope.Set(loop.Variable, item);
						RunStatements(loop.Body.Statements, scope, ctx, output);
					}
					break;
				case ThrowStmt th:
					throw Thrown(th.Value == null ? null : Values.FromOutput(RunPipeline(th.Value, scope, ctx)));
				case ReturnStmt ret:
					if (ret.Value != null) output.AddRange(RunPipeline(ret.Value, scope, ctx));
					throw new ReturnException();
			}
		}

		private static RuntimeException Thrown(object value)
		{
			value = Values.Unwrap(value);
			RuntimeException e;
			if (value is ErrorRecord record)
				e = new RuntimeException(record.ToString(), record.Exception, record);
			else if (value is Exception ex)
				e = new RuntimeException(ex.Message, ex);
			else
			{
				string text = value == null ? "ScriptHalted" : Values.ToText(value);
				e = new RuntimeException(text);
				e.ErrorRecord = new ErrorRecord(e, text, ErrorCategory.OperationStopped, value);
			}
			e.Thrown = true;
			return e;
		}

		private static void Assign(AssignStmt assign, Scope scope, Context ctx)
		{
			object value;
			if (assign.Value is PipelineStmt p && p.Elements.Count == 1 && p.Elements[0] is Expr e)
				value = Eval(e, scope, ctx);
			else
				value = RunInto(assign.Value, scope, ctx, new List<object>());
			if (assign.Op != "=")
			{
				object current = Eval(assign.Target, scope, ctx);
				value = Values.Binary(assign.Op == "+=" ? "+" : "-", current, value);
			}
			switch (assign.Target)
			{
				case VariableExpr v:
					if (!v.Name.Equals("null", StringComparison.OrdinalIgnoreCase)) scope.Set(v.Name, value);
					break;
				case MemberExpr m:
					Values.SetMember(Eval(m.Target, scope, ctx), m.Name, value);
					break;
				case IndexExpr ix:
					Values.SetIndex(Eval(ix.Target, scope, ctx), Eval(ix.Index, scope, ctx), value);
					break;
			}
		}

		public static List<object> RunPipeline(PipelineStmt pipe, Scope scope, Context ctx, List<object> input = null)
		{
			List<object> current = input;
			for (int i = 0; i < pipe.Elements.Count; i++)
			{
				ctx.Streams.CheckStop();
				if (pipe.Elements[i] is Expr expr)
					current = Values.Enumerate(Eval(expr, scope, ctx)).ToList();
				else
				{
					var cmd = (CommandAst)pipe.Elements[i];
					string name = Values.ToText(Eval(cmd.Name, scope, ctx));
					var args = new List<Arg>();
					foreach (var a in cmd.Args)
					{
						if (a.ParameterName != null)
							args.Add(new Arg { Name = a.ParameterName, Value = a.Colon ? Eval(a.Value, scope, ctx) : null, HasValue = a.Colon, Joined = a.Colon });
						else
							args.Add(new Arg { Value = Eval(a.Value, scope, ctx) });
					}
					var nameValue = cmd.Name is ConstExpr ? null : Values.Unwrap(Eval(cmd.Name, scope, ctx));
					if (nameValue is ScriptBlockValue sb)
						current = InvokeScriptBlock(sb.Ast, args, current, scope, ctx, null, false);
					else
						current = Invoke(name, args, current, i > 0 || input != null, scope, ctx);
				}
			}
			return current ?? new List<object>();
		}

		#endregion

		#region Commands

		public static List<object> Invoke(string name, List<Arg> args, List<object> input, bool downstream, Scope scope, Context ctx)
		{
			if (Aliases.TryGetValue(name, out var full)) name = full;
			var function = scope.Function(name);
			if (function != null) return InvokeScriptBlock(function, args, input, scope, ctx, null, false);
			var cmdlet = CommandTable.Find(name);
			if (cmdlet == null || !Modules.Available(ctx.Session, cmdlet.Module))
			{
				var e = new CommandNotFoundException($"The term '{name}' is not recognized as the name of a cmdlet, function, script file, or operable program. Check the spelling of the name, or if a path was included, verify that the path is correct and try again.")
				{
					CommandName = name
				};
				throw new StatementTerminatedException(new ErrorRecord(e, "CommandNotFoundException", ErrorCategory.ObjectNotFound, name));
			}
			if (downstream && (input == null || input.Count == 0) && !cmdlet.RunsWithoutInput) return new List<object>();
			if (cmdlet.Module != null) ctx.Session.Modules.Add(cmdlet.Module);
			var call = new Cmdlet(cmdlet, ctx, scope, input ?? new List<object>(), downstream);
			Bind(cmdlet, args, call);
			try
			{
				cmdlet.Body(call);
			}
			catch (Exception e) when (!(e is RuntimeException) && !(e is StatementTerminatedException) && !(e is ReturnException))
			{
				throw new StatementTerminatedException(new ErrorRecord(e, e.GetType().Name + "," + cmdlet.Name, ErrorCategory.NotSpecified, null));
			}
			return call.Output;
		}

		private static StatementTerminatedException BindingError(string commandName, string message, string id, object target)
		{
			var e = new ParameterBindingException(message);
			return new StatementTerminatedException(new ErrorRecord(e, id + "," + commandName, ErrorCategory.InvalidArgument, target));
		}

		private static void Bind(CommandTable.Definition cmdlet, List<Arg> args, Cmdlet call)
		{
			var all = cmdlet.Parameters.Concat(CommandTable.Common).ToList();
			var positional = new List<Arg>();
			for (int i = 0; i < args.Count; i++)
			{
				var a = args[i];
				if (a.Name == null)
				{
					positional.Add(a);
					continue;
				}
				var def = Match(all, a.Name, cmdlet.Name);
				if (def.Switch)
				{
					call.Bound[def.Name] = a.HasValue ? Values.ToBool(a.Value) : true;
					continue;
				}
				if (a.HasValue)
					call.Bound[def.Name] = a.Value;
				else if (i + 1 < args.Count && args[i + 1].Name == null)
					call.Bound[def.Name] = args[++i].Value;
				else
					throw BindingError(cmdlet.Name, $"Missing an argument for parameter '{def.Name}'. Specify a parameter of type '{def.TypeName}' and try again.", "MissingArgument", null);
			}
			var open = cmdlet.Parameters.Where(d => d.Position >= 0 && !call.Bound.ContainsKey(d.Name)).OrderBy(d => d.Position).ToList();
			foreach (var a in positional)
			{
				if (open.Count == 0)
					throw BindingError(cmdlet.Name, $"A positional parameter cannot be found that accepts argument '{Values.ToText(a.Value)}'.", "PositionalParameterNotFound", a.Value);
				call.Bound[open[0].Name] = a.Value;
				open.RemoveAt(0);
			}
		}

		private static CommandTable.Parameter Match(List<CommandTable.Parameter> all, string name, string commandName)
		{
			var exact = all.FirstOrDefault(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase) || d.Aliases.Any(x => x.Equals(name, StringComparison.OrdinalIgnoreCase)));
			if (exact != null) return exact;
			var prefix = all.Where(d => d.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase)).ToList();
			if (prefix.Count == 1) return prefix[0];
			if (prefix.Count > 1)
				throw BindingError(commandName, $"Parameter cannot be processed because the parameter name '{name}' is ambiguous. Possible matches include: {string.Join(" ", prefix.Select(d => "-" + d.Name))}.", "AmbiguousParameter", null);
			throw BindingError(commandName, $"A parameter cannot be found that matches parameter name '{name}'.", "NamedParameterNotFound", null);
		}

		/// <summary>Runs a function or script block in a new scope below <paramref name="parent"/>.</summary>
		public static List<object> InvokeScriptBlock(ScriptBlockAst block, List<Arg> args, List<object> input, Scope parent, Context ctx, object dollarUnder, bool hasDollarUnder)
		{
			var scope = new Scope(parent);
			if (hasDollarUnder) scope.Set("_", dollarUnder);
			scope.Set("input", input?.ToArray() ?? new object[0]);
			var rest = BindParameters(block.Params, args, scope, "function");
			scope.Set("args", rest.ToArray());
			var output = new List<object>();
			try
			{
				RunStatements(block.Statements, scope, ctx, output);
			}
			catch (ReturnException)
			{
			}
			return output;
		}

		/// <summary>Binds arguments to a param block (by name, a unique prefix, or position); gives those left over ($args).</summary>
		public static List<object> BindParameters(List<ParamDecl> decls, List<Arg> args, Scope scope, string what)
		{
			decls = decls ?? new List<ParamDecl>();
			var bound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var positional = new List<object>();
			for (int i = 0; i < args.Count; i++)
			{
				var a = args[i];
				if (a.Name == null)
				{
					positional.Add(a.Value);
					continue;
				}
				if (a.Name.Equals("ErrorAction", StringComparison.OrdinalIgnoreCase) || a.Name.Equals("ea", StringComparison.OrdinalIgnoreCase))
				{
					object v = a.HasValue ? a.Value : (i + 1 < args.Count && args[i + 1].Name == null ? args[++i].Value : null);
					scope.Set("ErrorActionPreference", Values.ToText(v));
					continue;
				}
				var decl = decls.FirstOrDefault(d => d.Name.Equals(a.Name, StringComparison.OrdinalIgnoreCase));
				if (decl == null)
				{
					var prefix = decls.Where(d => d.Name.StartsWith(a.Name, StringComparison.OrdinalIgnoreCase)).ToList();
					if (prefix.Count == 1) decl = prefix[0];
				}
				if (decl == null)
				{
					positional.Add("-" + a.Name);
					if (a.HasValue) positional.Add(a.Value);
					continue;
				}
				object value;
				if (decl.Type == typeof(bool) && !a.HasValue) value = true;
				else if (a.HasValue) value = a.Value;
				else if (i + 1 < args.Count && args[i + 1].Name == null) value = args[++i].Value;
				else throw new StatementTerminatedException(new ErrorRecord(new ParameterBindingException($"Missing an argument for parameter '{decl.Name}'. Specify a parameter of type '{(decl.Type ?? typeof(object)).FullName}' and try again."), "MissingArgument", ErrorCategory.InvalidArgument, null));
				scope.Set(decl.Name, Values.ConvertTo(value, decl.Type));
				bound.Add(decl.Name);
			}
			foreach (var decl in decls)
			{
				if (bound.Contains(decl.Name)) continue;
				if (positional.Count > 0 && !(decl.Type == typeof(bool)))
				{
					scope.Set(decl.Name, Values.ConvertTo(positional[0], decl.Type));
					positional.RemoveAt(0);
				}
				else if (decl.Default != null) scope.Set(decl.Name, Values.ConvertTo(Eval(decl.Default, scope, null), decl.Type));
				else scope.Set(decl.Name, decl.Type == null || decl.Type == typeof(object) || !decl.Type.IsValueType && decl.Type != typeof(string) ? null : Values.ConvertTo(null, decl.Type));
			}
			return positional;
		}

		/// <summary>Writes an error as the scope's error action says: Stop ends the run, SilentlyContinue drops it.</summary>
		public static void WriteError(Context ctx, Scope scope, ErrorRecord record, string errorAction)
		{
			if (errorAction == null) errorAction = scope.TryGet("ErrorActionPreference", out var pref) ? Values.ToText(pref) : "Continue";
			if (errorAction.Equals("Stop", StringComparison.OrdinalIgnoreCase)) throw new ActionPreferenceStopException(record);
			if (errorAction.Equals("SilentlyContinue", StringComparison.OrdinalIgnoreCase) || errorAction.Equals("Ignore", StringComparison.OrdinalIgnoreCase)) return;
			ctx.Streams.Error(record);
		}

		#endregion

		#region Expressions

		public static object Eval(Expr expr, Scope scope, Context ctx)
		{
			switch (expr)
			{
				case ConstExpr c:
					return c.Value;
				case VariableExpr v:
					return Variable(v.Name, scope, ctx);
				case ExpandableStringExpr es:
					return string.Concat(es.Parts.Select(part => part is string str ? str : Values.ToText(Eval((Expr)part, scope, ctx))));
				case MemberExpr m:
				{
					object target = Eval(m.Target, scope, ctx);
					if (m.Static)
					{
						var type = (target as Type) ?? throw new RuntimeException("Unable to find type.");
						return m.Arguments == null ? Values.GetStatic(type, m.Name) : Values.InvokeStatic(type, m.Name, m.Arguments.Select(a => Eval(a, scope, ctx)).ToArray());
					}
					return m.Arguments == null ? Values.GetMember(target, m.Name) : Values.InvokeMethod(target, m.Name, m.Arguments.Select(a => Eval(a, scope, ctx)).ToArray());
				}
				case IndexExpr ix:
					return Values.Index(Eval(ix.Target, scope, ctx), Eval(ix.Index, scope, ctx));
				case UnaryExpr u:
				{
					object operand = Eval(u.Operand, scope, ctx);
					switch (u.Op)
					{
						case "not": return !Values.ToBool(operand);
						case "-": return Values.Binary("-", 0, operand);
						case "split": return Values.ToText(operand).Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
						case "join": return string.Concat(Values.Enumerate(operand).Select(Values.ToText));
					}
					throw new RuntimeException($"The operator {u.Op} is not supported.");
				}
				case BinaryExpr b:
				{
					if (b.Op == "and") return Values.ToBool(Eval(b.Left, scope, ctx)) && Values.ToBool(Eval(b.Right, scope, ctx));
					if (b.Op == "or") return Values.ToBool(Eval(b.Left, scope, ctx)) || Values.ToBool(Eval(b.Right, scope, ctx));
					return Values.Binary(b.Op, Eval(b.Left, scope, ctx), Eval(b.Right, scope, ctx));
				}
				case ArrayLiteralExpr a:
					return a.Items.Select(i => Eval(i, scope, ctx)).ToArray();
				case SubExpr sub:
				{
					var output = new List<object>();
					if (sub.Paren && sub.Statements.Count == 1 && sub.Statements[0] is PipelineStmt p && p.Elements.Count == 1 && p.Elements[0] is Expr inner)
						return Eval(inner, scope, ctx);
					if (sub.Paren) foreach (var st in sub.Statements) RunStatement(st, scope, ctx, output);
					else RunStatements(sub.Statements, scope, ctx, output);
					return sub.ArrayForm ? output.ToArray() : Values.FromOutput(output);
				}
				case HashtableExpr h:
				{
					var table = Values.NewHashtable();
					foreach (var entry in h.Entries)
					{
						var list = new List<object>();
						object value = entry.Value is PipelineStmt p && p.Elements.Count == 1 && p.Elements[0] is Expr e
							? Eval(e, scope, ctx)
							: RunInto(entry.Value, scope, ctx, list);
						table[Values.Unwrap(Eval(entry.Key, scope, ctx))] = value;
					}
					return table;
				}
				case ScriptBlockExpr sb:
					return new ScriptBlockValue(sb.Block);
				case TypeExpr t:
					return t.Type ?? throw new RuntimeException($"Unable to find type [{t.Name}].");
				case ConvertExpr cv:
				{
					var type = cv.Type.Type ?? throw new RuntimeException($"Unable to find type [{cv.Type.Name}].");
					return Values.ConvertTo(Eval(cv.Operand, scope, ctx), type);
				}
			}
			throw new RuntimeException("The expression is not supported.");
		}

		private static object RunInto(Stmt stmt, Scope scope, Context ctx, List<object> list)
		{
			RunStatement(stmt, scope, ctx, list);
			return Values.FromOutput(list);
		}

		private static object Variable(string name, Scope scope, Context ctx)
		{
			switch (name.ToLowerInvariant())
			{
				case "null": return null;
				case "true": return true;
				case "false": return false;
			}
			if (name.StartsWith("env:", StringComparison.OrdinalIgnoreCase))
				return ctx == null ? null : Machine.Environment(ctx.Session.Computer, name.Substring(4));
			return scope.TryGet(name, out var value) ? value : null;
		}

		#endregion
	}
}
