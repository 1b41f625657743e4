// Stands in for Windows PowerShell 5 (System.Management.Automation.Runspaces): runspaces, local
// (this machine: the host file localhost) or over WinRM (WSManConnectionInfo: the host file of
// ComputerName), and the pipelines created in them.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Host;
using System.Threading;
using System.Threading.Tasks;

namespace System.Management.Automation.Runspaces
{
	public enum RunspaceState
	{
		BeforeOpen = 0,
		Opening = 1,
		Opened = 2,
		Closed = 3,
		Closing = 4,
		Broken = 5,
		Disconnecting = 6,
		Disconnected = 7,
		Connecting = 8
	}

	public sealed class RunspaceStateInfo
	{
		internal RunspaceStateInfo(RunspaceState state, Exception reason)
		{
			State = state;
			Reason = reason;
		}

		public RunspaceState State { get; }

		public Exception Reason { get; }

		public override string ToString() => State.ToString();
	}

	public enum AuthenticationMechanism
	{
		Default = 0,
		Basic = 1,
		Negotiate = 2,
		NegotiateWithImplicitCredential = 3,
		Credssp = 4,
		Digest = 5,
		Kerberos = 6
	}

	public abstract class RunspaceConnectionInfo
	{
		public abstract string ComputerName { get; set; }

		public abstract PSCredential Credential { get; set; }

		public abstract AuthenticationMechanism AuthenticationMechanism { get; set; }

		public int OpenTimeout { get; set; } = 180000;

		public int OperationTimeout { get; set; } = 180000;
	}

	public sealed class WSManConnectionInfo : RunspaceConnectionInfo
	{
		public WSManConnectionInfo(bool useSsl, string computerName, int port, string appName, string shellUri, PSCredential credential)
		{
			UseSsl = useSsl;
			ComputerName = string.IsNullOrEmpty(computerName) ? "localhost" : computerName;
			Port = port;
			AppName = appName;
			ShellUri = shellUri;
			Credential = credential;
		}

		public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
		{
			if (uri == null) throw new ArgumentNullException(nameof(uri));
			UseSsl = uri.Scheme == Uri.UriSchemeHttps;
			ComputerName = uri.Host;
			Port = uri.Port;
			AppName = uri.AbsolutePath;
			ShellUri = shellUri;
			Credential = credential;
		}

		public WSManConnectionInfo(Uri uri) : this(uri, "http://schemas.microsoft.com/powershell/Microsoft.PowerShell", null)
		{
		}

		public override string ComputerName { get; set; }

		public override PSCredential Credential { get; set; }

		public override AuthenticationMechanism AuthenticationMechanism { get; set; }

		public bool UseSsl { get; set; }

		public int Port { get; set; }

		public string AppName { get; set; }

		public string ShellUri { get; set; }

		public int MaximumConnectionRedirectionCount { get; set; } = 5;
	}

	[Serializable]
	public class InvalidRunspaceStateException : SystemException
	{
		public InvalidRunspaceStateException() { }

		public InvalidRunspaceStateException(string message) : base(message) { }

		public InvalidRunspaceStateException(string message, Exception innerException) : base(message, innerException) { }
	}

	public abstract class Runspace : IDisposable
	{
		public abstract RunspaceStateInfo RunspaceStateInfo { get; }

		/// <summary>Null for a local runspace.</summary>
		public abstract RunspaceConnectionInfo ConnectionInfo { get; }

		public Guid InstanceId { get; } = Guid.NewGuid();

		public abstract void Open();

		public abstract void Close();

		public abstract Pipeline CreatePipeline();

		public abstract Pipeline CreatePipeline(string command);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing) Close();
		}
	}

	internal sealed class StandInRunspace : Runspace
	{
		private readonly PSHost host;
		private readonly RunspaceConnectionInfo connectionInfo;
		private RunspaceStateInfo state = new RunspaceStateInfo(RunspaceState.BeforeOpen, null);
		private Engine.Session session;

		public StandInRunspace(PSHost host, RunspaceConnectionInfo connectionInfo)
		{
			this.host = host;
			this.connectionInfo = connectionInfo;
		}

		public override RunspaceStateInfo RunspaceStateInfo => state;

		public override RunspaceConnectionInfo ConnectionInfo => connectionInfo;

		public override void Open()
		{
			if (state.State != RunspaceState.BeforeOpen)
				throw new InvalidRunspaceStateException($"Cannot open the runspace because it is in the {state.State} state.");
			state = new RunspaceStateInfo(RunspaceState.Opening, null);
			try
			{
				string computer = "localhost";
				if (connectionInfo != null)
				{
					computer = connectionInfo.ComputerName;
					Engine.WinRM.Connect(computer, connectionInfo.Credential, connectionInfo.AuthenticationMechanism);
				}
				session = new Engine.Session(computer, host);
				state = new RunspaceStateInfo(RunspaceState.Opened, null);
			}
			catch (Exception e)
			{
				state = new RunspaceStateInfo(RunspaceState.Broken, e);
				throw;
			}
		}

		public override void Close()
		{
			if (state.State == RunspaceState.Opened || state.State == RunspaceState.BeforeOpen)
				state = new RunspaceStateInfo(RunspaceState.Closed, null);
		}

		public override Pipeline CreatePipeline() => new StandInPipeline(this);

		public override Pipeline CreatePipeline(string command)
		{
			var p = new StandInPipeline(this);
			p.Commands.AddScript(command);
			return p;
		}

		internal Engine.Session Session
		{
			get
			{
				if (state.State != RunspaceState.Opened)
					throw new InvalidRunspaceStateException($"Cannot perform the operation because the runspace is not in the 'Opened' state. Current state of runspace is '{state.State}'.");
				return session;
			}
		}
	}

	public static class RunspaceFactory
	{
		public static Runspace CreateRunspace() => new StandInRunspace(null, null);

		public static Runspace CreateRunspace(PSHost host) => new StandInRunspace(host, null);

		public static Runspace CreateRunspace(RunspaceConnectionInfo connectionInfo) => new StandInRunspace(null, connectionInfo);

		public static Runspace CreateRunspace(PSHost host, RunspaceConnectionInfo connectionInfo) => new StandInRunspace(host, connectionInfo);
	}

	public sealed class CommandParameter
	{
		public CommandParameter(string name) : this(name, null)
		{
		}

		public CommandParameter(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }

		public object Value { get; }
	}

	public sealed class CommandParameterCollection : Collection<CommandParameter>
	{
		public void Add(string name) => Add(new CommandParameter(name, true));

		public void Add(string name, object value) => Add(new CommandParameter(name, value));
	}

	/// <summary>A command of a pipeline: a command name with parameters, or (IsScript) script text.</summary>
	public sealed class Command
	{
		public Command(string command) : this(command, false, false)
		{
		}

		public Command(string command, bool isScript) : this(command, isScript, false)
		{
		}

		public Command(string command, bool isScript, bool useLocalScope)
		{
			CommandText = command ?? throw new ArgumentNullException(nameof(command));
			IsScript = isScript;
			UseLocalScope = useLocalScope;
		}

		public string CommandText { get; }

		public bool IsScript { get; }

		public bool UseLocalScope { get; }

		public CommandParameterCollection Parameters { get; } = new CommandParameterCollection();

		public override string ToString() => CommandText;
	}

	public sealed class CommandCollection : Collection<Command>
	{
		public void Add(string command) => Add(new Command(command));

		public void AddScript(string scriptContents) => Add(new Command(scriptContents, true));

		public void AddScript(string scriptContents, bool useLocalScope) => Add(new Command(scriptContents, true, useLocalScope));
	}

	public enum PipelineState
	{
		NotStarted = 0,
		Running = 1,
		Stopping = 2,
		Stopped = 3,
		Completed = 4,
		Failed = 5,
		Disconnected = 6
	}

	public sealed class PipelineStateInfo
	{
		internal PipelineStateInfo(PipelineState state, Exception reason)
		{
			State = state;
			Reason = reason;
		}

		public PipelineState State { get; }

		public Exception Reason { get; }
	}

	public sealed class PipelineStateEventArgs : EventArgs
	{
		internal PipelineStateEventArgs(PipelineStateInfo info)
		{
			PipelineStateInfo = info;
		}

		public PipelineStateInfo PipelineStateInfo { get; }
	}

	/// <summary>Reads what a pipeline writes; Read waits for the next object and gives null once the pipeline has ended.</summary>
	public abstract class PipelineReader<T>
	{
		public abstract int Count { get; }

		public abstract bool EndOfPipeline { get; }

		public abstract bool IsOpen { get; }

		public abstract T Read();

		public abstract Collection<T> ReadToEnd();

		public abstract Collection<T> NonBlockingRead();
	}

	internal sealed class ListPipelineReader<T> : PipelineReader<T>
	{
		private readonly Queue<T> queue = new Queue<T>();
		private bool open = true;

		public void Write(T item)
		{
			lock (queue)
			{
				queue.Enqueue(item);
				Monitor.PulseAll(queue);
			}
		}

		public void Close()
		{
			lock (queue)
			{
				open = false;
				Monitor.PulseAll(queue);
			}
		}

		public override int Count
		{
			get
			{
				lock (queue) return queue.Count;
			}
		}

		public override bool EndOfPipeline
		{
			get
			{
				lock (queue) return !open && queue.Count == 0;
			}
		}

		public override bool IsOpen
		{
			get
			{
				lock (queue) return open;
			}
		}

		public override T Read()
		{
			lock (queue)
			{
				while (queue.Count == 0 && open) Monitor.Wait(queue);
				return queue.Count > 0 ? queue.Dequeue() : default(T);
			}
		}

		public override Collection<T> ReadToEnd()
		{
			var all = new Collection<T>();
			while (!EndOfPipeline)
			{
				lock (queue)
				{
					while (queue.Count == 0 && open) Monitor.Wait(queue);
					while (queue.Count > 0) all.Add(queue.Dequeue());
				}
			}
			return all;
		}

		public override Collection<T> NonBlockingRead()
		{
			lock (queue)
			{
				var all = new Collection<T>(queue.ToList());
				queue.Clear();
				return all;
			}
		}
	}

	public abstract class Pipeline : IDisposable
	{
		public abstract Runspace Runspace { get; }

		public abstract CommandCollection Commands { get; }

		public abstract PipelineReader<PSObject> Output { get; }

		/// <summary>The error records written (each in a PSObject).</summary>
		public abstract PipelineReader<object> Error { get; }

		public abstract PipelineStateInfo PipelineStateInfo { get; }

		public abstract bool HadErrors { get; }

		public abstract event EventHandler<PipelineStateEventArgs> StateChanged;

		public Collection<PSObject> Invoke() => Invoke(null);

		public abstract Collection<PSObject> Invoke(IEnumerable input);

		public abstract void InvokeAsync();

		public abstract void Stop();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	internal sealed class StandInPipeline : Pipeline
	{
		private readonly StandInRunspace runspace;
		private readonly ListPipelineReader<PSObject> output = new ListPipelineReader<PSObject>();
		private readonly ListPipelineReader<object> error = new ListPipelineReader<object>();
		private PipelineStateInfo state = new PipelineStateInfo(PipelineState.NotStarted, null);
		private Engine.Streams streams;
		private bool hadErrors;

		public StandInPipeline(StandInRunspace runspace)
		{
			this.runspace = runspace;
		}

		public override Runspace Runspace => runspace;

		public override CommandCollection Commands { get; } = new CommandCollection();

		public override PipelineReader<PSObject> Output => output;

		public override PipelineReader<object> Error => error;

		public override PipelineStateInfo PipelineStateInfo => state;

		public override bool HadErrors => hadErrors;

		public override event EventHandler<PipelineStateEventArgs> StateChanged;

		public override Collection<PSObject> Invoke(IEnumerable input)
		{
			var session = Start();
			var result = Run(session, input);
			if (state.State == PipelineState.Failed || state.State == PipelineState.Stopped) throw state.Reason;
			return result;
		}

		public override void InvokeAsync()
		{
			var session = Start();
			Task.Run(() => Run(session, null));
		}

		public override void Stop()
		{
			var s = streams;
			if (s != null) s.Stopping = true;
		}

		private Engine.Session Start()
		{
			if (state.State != PipelineState.NotStarted)
				throw new InvalidPipelineStateException("The pipeline was already invoked; a pipeline can be invoked only once.");
			var session = runspace.Session;
			streams = new Engine.Streams
			{
				Error = e =>
				{
					hadErrors = true;
					error.Write(new PSObject(e));
				},
				Progress = p => { },
				Verbose = m => { },
				Warning = m => { },
				Debug = m => { }
			};
			SetState(PipelineState.Running, null);
			return session;
		}

		private Collection<PSObject> Run(Engine.Session session, IEnumerable input)
		{
			var result = new Collection<PSObject>();
			try
			{
				foreach (var o in Engine.Executor.Run(session, Commands.ToList(), streams, input?.Cast<object>()))
				{
					var ps = o == null ? null : PSObject.AsPSObject(o);
					result.Add(ps);
					output.Write(ps);
				}
				output.Close();
				error.Close();
				SetState(PipelineState.Completed, null);
			}
			catch (PipelineStoppedException e)
			{
				output.Close();
				error.Close();
				SetState(PipelineState.Stopped, e);
			}
			catch (Exception e)
			{
				hadErrors = true;
				output.Close();
				error.Close();
				SetState(PipelineState.Failed, e);
			}
			return result;
		}

		private void SetState(PipelineState s, Exception reason)
		{
			state = new PipelineStateInfo(s, reason);
			StateChanged?.Invoke(this, new PipelineStateEventArgs(state));
		}
	}

	[Serializable]
	public class InvalidPipelineStateException : SystemException
	{
		public InvalidPipelineStateException() { }

		public InvalidPipelineStateException(string message) : base(message) { }

		public InvalidPipelineStateException(string message, Exception innerException) : base(message, innerException) { }
	}
}
