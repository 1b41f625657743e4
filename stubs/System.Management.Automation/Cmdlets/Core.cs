// Stands in for Windows PowerShell 5's own commands (Microsoft.PowerShell.Core, .Management,
// .Utility, Microsoft.WSMan.Management) in their plainest form: modules and snap-ins, remote
// script blocks (Invoke-Command), the pipeline filters, the Write- commands, Start-Process (on
// this machine only: a host of the model has no programs or files to start), WSMan:
// TrustedHosts, and Get-WmiObject over the host model.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation.Engine;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation.Cmdlets
{
	internal static class Core
	{
		[Cmdlet("Import-Module", "Microsoft.PowerShell.Core", "Name:0", "Force!", "PassThru!", "Global!")]
		private static void ImportModule(Cmdlet c)
		{
			foreach (var name in c.Strs("Name") ?? new string[0])
			{
				if (!Modules.Available(c.Session, name))
				{
					c.WriteError($"The specified module '{name}' was not loaded because no valid module file was found in any module directory.",
						"Modules_ModuleNotFound", ErrorCategory.ResourceUnavailable, name, new FileNotFoundException($"The specified module '{name}' was not loaded because no valid module file was found in any module directory."));
					continue;
				}
				c.Session.Modules.Add(name);
				if (c.Switch("PassThru")) c.Write(ModuleInfo(name));
			}
		}

		[Cmdlet("Get-Module", "Microsoft.PowerShell.Core", "Name:0", "ListAvailable!", "All!")]
		private static void GetModule(Cmdlet c)
		{
			var names = c.Switch("ListAvailable") ? Modules.AllAvailable(c.Session) : c.Session.Modules;
			var patterns = c.Strs("Name");
			foreach (var name in names.ToList())
				if (patterns == null || patterns.Any(p => Values.Like(name, p)))
					c.Write(ModuleInfo(name));
		}

		private static PSObject ModuleInfo(string name) => Cmdlet.Object("Name", name, "ModuleType", "Manifest", "Version", new Version(2, 0, 0, 0));

		/// <summary>A snap-in is installed where its installer registered it: a key of its name under PowerShellSnapIns in the computer's registry.</summary>
		[Cmdlet("Add-PSSnapin", "Microsoft.PowerShell.Core", "Name:0", "PassThru!")]
		private static void AddSnapIn(Cmdlet c)
		{
			string[] installed;
			using (var registry = new ManagementClass(Machine.Scope(c.Computer, Machine.CimV2), new ManagementPath("StdRegProv"), null))
			{
				var inParams = registry.GetMethodParameters("EnumKey");
				inParams["hDefKey"] = 0x80000002u;
				inParams["sSubKeyName"] = @"SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns";
				var result = registry.InvokeMethod("EnumKey", inParams, null);
				installed = Convert.ToUInt32(result["ReturnValue"]) == 0 ? (string[])result["sNames"] : new string[0];
			}
			foreach (var name in c.Strs("Name") ?? new string[0])
			{
				if (installed.Contains(name, StringComparer.OrdinalIgnoreCase))
				{
					if (c.Switch("PassThru")) c.Write(Cmdlet.Object("Name", name));
					continue;
				}
				c.WriteError($"The Windows PowerShell snap-in '{name}' is not installed on this computer.", "AddPSSnapInRead",
					ErrorCategory.InvalidArgument, name, new PSArgumentException($"The Windows PowerShell snap-in '{name}' is not installed on this computer."));
			}
		}

		[Cmdlet("Invoke-Command", "Microsoft.PowerShell.Core", "ScriptBlock|Command:0", "ComputerName|Cn", "Credential", "Authentication",
			"ArgumentList|Args", "Port", "UseSSL!", "ApplicationName", "ConfigurationName", "InputObject", "HideComputerName!", RunsWithoutInput = true)]
		private static void InvokeCommand(Cmdlet c)
		{
			var block = c["ScriptBlock"] as ScriptBlockValue ?? throw c.Fail("Cannot validate argument on parameter 'ScriptBlock'. The argument is null.", "ParameterArgumentValidationError", ErrorCategory.InvalidData);
			var args = Values.Enumerate(c.Bound.TryGetValue("ArgumentList", out var a) ? a : null).Select(v => new Arg { Value = v }).ToList();
			var computers = c.Strs("ComputerName");
			if (computers == null)
			{
				c.Output.AddRange(Interpreter.InvokeScriptBlock(block.Ast, args, c.Input, c.Scope, c.Context, null, false));
				return;
			}
			var credential = c["Credential"] as PSCredential;
			var mechanism = c.Has("Authentication") ? (AuthenticationMechanism)Values.ConvertTo(c["Authentication"], typeof(AuthenticationMechanism)) : AuthenticationMechanism.Default;
			foreach (var computer in computers)
			{
				try
				{
					WinRM.Connect(computer, credential, mechanism);
				}
				catch (PSRemotingTransportException e)
				{
					c.WriteError($"[{computer}] {e.Message}", "CannotConnect,PSSessionStateBroken", ErrorCategory.OpenError, computer, e);
					continue;
				}
				// The script block runs in a new session on that computer; what ends it there is an error here.
				var remote = new Context(new Session(computer, null), c.Context.Streams);
				try
				{
					c.Output.AddRange(Interpreter.InvokeScriptBlock(block.Ast, args, c.Input, remote.Session.Global, remote, null, false));
				}
				catch (RuntimeException e) when (!(e is PipelineStoppedException))
				{
					Interpreter.WriteError(c.Context, c.Scope, e.ErrorRecord, c.Str("ErrorAction"));
				}
			}
		}

		[Cmdlet("Where-Object", "Microsoft.PowerShell.Core", "FilterScript|Property:0", "Value:1", "EQ!", "NE!", "GT!", "GE!", "LT!", "LE!",
			"Like!", "NotLike!", "Match!", "NotMatch!", "Contains!", "NotContains!", "In!", "NotIn!", "InputObject")]
		private static void WhereObject(Cmdlet c)
		{
			var filter = c["FilterScript"] as ScriptBlockValue;
			string property = filter == null ? c.Str("FilterScript") : null;
			string op = new[] { "EQ", "NE", "GT", "GE", "LT", "LE", "Like", "NotLike", "Match", "NotMatch", "Contains", "NotContains", "In", "NotIn" }
				.FirstOrDefault(c.Switch);
			foreach (var item in c.Input)
			{
				bool keep;
				if (filter != null)
					keep = Values.ToBool(Values.FromOutput(Interpreter.InvokeScriptBlock(filter.Ast, new List<Arg>(), null, c.Scope, c.Context, item, true)));
				else
				{
					object value = Values.GetMember(item, property);
					keep = op == null ? Values.ToBool(value) : Values.ToBool(Values.Binary(op.ToLowerInvariant(), value, c["Value"]));
				}
				if (keep) c.Write(item);
			}
		}

		[Cmdlet("ForEach-Object", "Microsoft.PowerShell.Core", "Process|MemberName:0", "Begin", "End", "InputObject")]
		private static void ForEachObject(Cmdlet c)
		{
			var block = c["Process"] as ScriptBlockValue;
			foreach (var item in c.Input)
			{
				c.CheckStop();
				if (block != null)
					c.Output.AddRange(Interpreter.InvokeScriptBlock(block.Ast, new List<Arg>(), null, c.Scope, c.Context, item, true));
				else
					c.Output.AddRange(Values.Enumerate(Values.GetMember(item, c.Str("Process"))));
			}
		}

		[Cmdlet("Select-Object", "Microsoft.PowerShell.Utility", "Property:0", "First", "Last", "ExpandProperty", "Unique!", "InputObject")]
		private static void SelectObject(Cmdlet c)
		{
			IEnumerable<object> items = c.Input;
			if (c.Has("First")) items = items.Take((int)Values.ConvertTo(c["First"], typeof(int)));
			if (c.Has("Last")) items = items.Reverse().Take((int)Values.ConvertTo(c["Last"], typeof(int))).Reverse();
			var properties = c.Strs("Property");
			foreach (var item in items.ToList())
			{
				if (c.Has("ExpandProperty")) c.Output.AddRange(Values.Enumerate(Values.GetMember(item, c.Str("ExpandProperty"))));
				else if (properties != null)
				{
					var o = new PSObject();
					foreach (var p in properties) o.Properties.Add(new PSNoteProperty(p, Values.GetMember(item, p)));
					c.Write(o);
				}
				else c.Write(item);
			}
		}

		[Cmdlet("Measure-Object", "Microsoft.PowerShell.Utility", "Property:0", "Sum!", "Average!", "Maximum!", "Minimum!", "InputObject", RunsWithoutInput = true)]
		private static void MeasureObject(Cmdlet c)
		{
			string property = c.Str("Property");
			var numbers = c.Input.Select(i => property == null ? i : Values.GetMember(i, property)).Where(v => v != null)
				.Select(v => (double)Values.ConvertTo(v, typeof(double))).ToList();
			c.Write(Cmdlet.Object("Count", c.Input.Count,
				"Average", c.Switch("Average") && numbers.Count > 0 ? numbers.Average() : (double?)null,
				"Sum", c.Switch("Sum") ? numbers.Sum() : (double?)null,
				"Maximum", c.Switch("Maximum") && numbers.Count > 0 ? numbers.Max() : (double?)null,
				"Minimum", c.Switch("Minimum") && numbers.Count > 0 ? numbers.Min() : (double?)null,
				"Property", property));
		}

		[Cmdlet("Out-Null", "Microsoft.PowerShell.Core", "InputObject", RunsWithoutInput = true)]
		private static void OutNull(Cmdlet c)
		{
		}

		[Cmdlet("Write-Output", "Microsoft.PowerShell.Utility", "InputObject:0", "NoEnumerate!")]
		private static void WriteOutput(Cmdlet c)
		{
			if (c.Switch("NoEnumerate")) c.Write(c["InputObject"]);
			else c.Output.AddRange(Values.Enumerate(c.Bound.TryGetValue("InputObject", out var v) ? v : null));
		}

		[Cmdlet("Write-Host", "Microsoft.PowerShell.Utility", "Object:0", "NoNewline!", "Separator", "ForegroundColor", "BackgroundColor")]
		private static void WriteHost(Cmdlet c)
		{
			string text = string.Join(c.Str("Separator") ?? " ", Values.Enumerate(c.Bound.TryGetValue("Object", out var v) ? v : null).Select(Values.ToText));
			var ui = c.Session.Host?.UI;
			if (ui == null) return;
			if (c.Switch("NoNewline")) ui.Write(text);
			else ui.WriteLine(text);
		}

		[Cmdlet("Write-Verbose", "Microsoft.PowerShell.Utility", "Message:0")]
		private static void WriteVerbose(Cmdlet c) => c.Verbose(c.Str("Message"));

		[Cmdlet("Write-Warning", "Microsoft.PowerShell.Utility", "Message:0")]
		private static void WriteWarning(Cmdlet c) => c.Warning(c.Str("Message"));

		[Cmdlet("Write-Debug", "Microsoft.PowerShell.Utility", "Message:0")]
		private static void WriteDebug(Cmdlet c)
		{
			if (c.Switch("Debug")) c.Context.Streams.Debug(c.Str("Message"));
		}

		[Cmdlet("Write-Error", "Microsoft.PowerShell.Utility", "Message:0", "Category", "ErrorId", "TargetObject", "Exception")]
		private static void WriteErrorCommand(Cmdlet c)
		{
			var category = c.Has("Category") ? (ErrorCategory)Values.ConvertTo(c["Category"], typeof(ErrorCategory)) : ErrorCategory.NotSpecified;
			var exception = c["Exception"] as Exception ?? new RuntimeException(c.Str("Message"));
			var record = new ErrorRecord(exception, c.Str("ErrorId") ?? "Microsoft.PowerShell.Commands.WriteErrorException", category, c["TargetObject"]);
			Interpreter.WriteError(c.Context, c.Scope, record, c.Str("ErrorAction"));
		}

		[Cmdlet("Write-Progress", "Microsoft.PowerShell.Utility", "Activity:0", "Status:1", "Id:2", "PercentComplete", "CurrentOperation", "ParentId", "SecondsRemaining", "Completed!")]
		private static void WriteProgress(Cmdlet c)
		{
			int id = c.Has("Id") ? (int)Values.ConvertTo(c["Id"], typeof(int)) : 0;
			int percent = c.Has("PercentComplete") ? (int)Values.ConvertTo(c["PercentComplete"], typeof(int)) : -1;
			c.Progress(id, c.Str("Activity"), c.Str("Status") ?? "Processing", percent, c.Switch("Completed"));
		}

		[Cmdlet("Start-Process", "Microsoft.PowerShell.Management", "FilePath|PSPath:0", "ArgumentList|Args:1", "Wait!", "PassThru!", "NoNewWindow!",
			"WorkingDirectory", "WindowStyle", "Verb", "Credential", "UseNewEnvironment!")]
		private static void StartProcess(Cmdlet c)
		{
			string file = c.Str("FilePath");
			const string notFound = "This command cannot be run due to the error: The system cannot find the file specified.";
			if (!Machine.IsLocal(c.Computer))
				throw c.Fail(notFound, "InvalidOperationException", ErrorCategory.InvalidOperation, file);
			var info = new ProcessStartInfo(file, string.Join(" ", c.Strs("ArgumentList") ?? new string[0]))
			{
				UseShellExecute = false,
				WorkingDirectory = c.Str("WorkingDirectory") ?? ""
			};
			Process process;
			try
			{
				process = Process.Start(info);
			}
			catch (System.ComponentModel.Win32Exception)
			{
				throw c.Fail(notFound, "InvalidOperationException", ErrorCategory.InvalidOperation, file);
			}
			if (process == null) return;
			if (c.Switch("Wait")) process.WaitForExit();
			if (c.Switch("PassThru")) c.Write(process);
		}

		private const string TrustedHostsPath = @"WSMan:\localhost\Client\TrustedHosts";

		private static bool IsTrustedHostsPath(string path) =>
			path != null && path.TrimEnd('\\').Equals(TrustedHostsPath, StringComparison.OrdinalIgnoreCase);

		[Cmdlet("Get-Item", "Microsoft.PowerShell.Management", "Path:0", "Force!")]
		private static void GetItem(Cmdlet c)
		{
			foreach (var path in c.Strs("Path") ?? new string[0])
			{
				if (!IsTrustedHostsPath(path) || !Machine.IsLocal(c.Computer))
				{
					c.WriteError($"Cannot find path '{path}' because it does not exist.", "PathNotFound", ErrorCategory.ObjectNotFound, path, new ItemNotFoundException($"Cannot find path '{path}' because it does not exist."));
					continue;
				}
				c.Write(Cmdlet.Object("Name", "TrustedHosts", "Value", WinRM.TrustedHosts, "Type", "System.String"));
			}
		}

		[Cmdlet("Set-Item", "Microsoft.PowerShell.Management", "Path:0", "Value:1", "Concatenate!", "Force!")]
		private static void SetItem(Cmdlet c)
		{
			string path = c.Str("Path");
			if (!IsTrustedHostsPath(path) || !Machine.IsLocal(c.Computer))
				throw c.Fail($"Cannot find path '{path}' because it does not exist.", "PathNotFound", ErrorCategory.ObjectNotFound, path, new ItemNotFoundException($"Cannot find path '{path}' because it does not exist."));
			string value = string.Join(",", c.Strs("Value") ?? new string[0]);
			string current = WinRM.TrustedHosts;
			WinRM.TrustedHosts = c.Switch("Concatenate") && current.Length > 0 ? current + "," + value : value;
		}

		[Cmdlet("Get-WmiObject", "Microsoft.PowerShell.Management", "Class:0", "Property:1", "Namespace|NS", "Filter", "Query", "ComputerName|Cn", "Credential")]
		private static void GetWmiObject(Cmdlet c)
		{
			string nspace = c.Str("Namespace") ?? Machine.CimV2;
			string query = c.Str("Query") ?? $"SELECT * FROM {c.Str("Class")}" + (c.Has("Filter") ? " WHERE " + c.Str("Filter") : "");
			foreach (var computer in c.Strs("ComputerName") ?? new[] { c.Computer })
			{
				try
				{
					c.Output.AddRange(Machine.Query(computer, nspace, query));
				}
				catch (ManagementException e)
				{
					c.WriteError(e.Message, "GetWMIManagementException", ErrorCategory.InvalidOperation, null, e);
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					c.WriteError(e.Message, "GetWMICOMException", ErrorCategory.InvalidOperation, null, e);
				}
			}
		}
	}

}

namespace System.Management.Automation
{
	[Serializable]
	public class ItemNotFoundException : RuntimeException
	{
		public ItemNotFoundException() { }

		public ItemNotFoundException(string message) : base(message) { }

		public ItemNotFoundException(string message, Exception innerException) : base(message, innerException) { }
	}

	[Serializable]
	public class PSArgumentException : ArgumentException
	{
		public PSArgumentException() { }

		public PSArgumentException(string message) : base(message) { }

		public PSArgumentException(string message, Exception innerException) : base(message, innerException) { }
	}
}
