// Stands in for Windows PowerShell 5 (System.Management.Automation): the PowerShell class that
// runs a command list (PSCommand) in a runspace, its data collections and streams. Commands are
// kept after a run, as PowerShell keeps them; each run adds to the streams.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;

namespace System.Management.Automation
{
	public sealed class DataAddedEventArgs : EventArgs
	{
		internal DataAddedEventArgs(Guid psInstanceId, int index)
		{
			PowerShellInstanceId = psInstanceId;
			Index = index;
		}

		public int Index { get; }

		public Guid PowerShellInstanceId { get; }
	}

	/// <summary>A thread-safe list that raises DataAdded (on the adding thread) for each item.</summary>
	public class PSDataCollection<T> : IList<T>, IDisposable
	{
		private readonly List<T> items = new List<T>();
		private Guid owner;

		public PSDataCollection()
		{
		}

		public PSDataCollection(IEnumerable<T> items)
		{
			this.items.AddRange(items);
		}

		internal PSDataCollection(Guid owner)
		{
			this.owner = owner;
		}

		public event EventHandler<DataAddedEventArgs> DataAdded;

		public event EventHandler Completed;

		public bool IsOpen { get; private set; } = true;

		public T this[int index]
		{
			get
			{
				lock (items) return items[index];
			}
			set
			{
				lock (items) items[index] = value;
			}
		}

		public int Count
		{
			get
			{
				lock (items) return items.Count;
			}
		}

		public bool IsReadOnly => false;

		public void Add(T item)
		{
			int index;
			lock (items)
			{
				items.Add(item);
				index = items.Count - 1;
			}
			DataAdded?.Invoke(this, new DataAddedEventArgs(owner, index));
		}

		public void Complete()
		{
			IsOpen = false;
			Completed?.Invoke(this, EventArgs.Empty);
		}

		public Collection<T> ReadAll()
		{
			lock (items)
			{
				var all = new Collection<T>(items.ToList());
				items.Clear();
				return all;
			}
		}

		public void Clear()
		{
			lock (items) items.Clear();
		}

		public bool Contains(T item)
		{
			lock (items) return items.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			lock (items) items.CopyTo(array, arrayIndex);
		}

		public int IndexOf(T item)
		{
			lock (items) return items.IndexOf(item);
		}

		public void Insert(int index, T item)
		{
			lock (items) items.Insert(index, item);
			DataAdded?.Invoke(this, new DataAddedEventArgs(owner, index));
		}

		public bool Remove(T item)
		{
			lock (items) return items.Remove(item);
		}

		public void RemoveAt(int index)
		{
			lock (items) items.RemoveAt(index);
		}

		public IEnumerator<T> GetEnumerator()
		{
			lock (items) return items.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public void Dispose()
		{
		}
	}

	public sealed class PSDataStreams
	{
		internal PSDataStreams(Guid owner)
		{
			Error = new PSDataCollection<ErrorRecord>(owner);
			Progress = new PSDataCollection<ProgressRecord>(owner);
			Verbose = new PSDataCollection<VerboseRecord>(owner);
			Warning = new PSDataCollection<WarningRecord>(owner);
			Debug = new PSDataCollection<DebugRecord>(owner);
		}

		public PSDataCollection<ErrorRecord> Error { get; set; }

		public PSDataCollection<ProgressRecord> Progress { get; set; }

		public PSDataCollection<VerboseRecord> Verbose { get; set; }

		public PSDataCollection<WarningRecord> Warning { get; set; }

		public PSDataCollection<DebugRecord> Debug { get; set; }

		public void ClearStreams()
		{
			Error.Clear();
			Progress.Clear();
			Verbose.Clear();
			Warning.Clear();
			Debug.Clear();
		}
	}

	/// <summary>A pipeline of commands: AddCommand/AddScript start the next one, AddParameter/AddArgument add to the last.</summary>
	public sealed class PSCommand
	{
		public PSCommand()
		{
		}

		public CommandCollection Commands { get; } = new CommandCollection();

		public PSCommand AddCommand(string command) => AddCommand(new Command(command, false));

		public PSCommand AddCommand(Command command)
		{
			Commands.Add(command);
			return this;
		}

		public PSCommand AddScript(string script) => AddCommand(new Command(script, true));

		public PSCommand AddScript(string script, bool useLocalScope) => AddCommand(new Command(script, true, useLocalScope));

		public PSCommand AddParameter(string parameterName, object value)
		{
			Last().Parameters.Add(parameterName, value);
			return this;
		}

		public PSCommand AddParameter(string parameterName)
		{
			Last().Parameters.Add(parameterName, true);
			return this;
		}

		public PSCommand AddArgument(object value)
		{
			Last().Parameters.Add(null, value);
			return this;
		}

		public void Clear() => Commands.Clear();

		private Command Last()
		{
			if (Commands.Count == 0)
				throw new PSInvalidOperationException("A command is required to add a parameter. A command must be added to the PowerShell instance before adding a parameter.");
			return Commands[Commands.Count - 1];
		}
	}

	public sealed class PowerShell : IDisposable
	{
		private Engine.Streams running;

		private PowerShell()
		{
			InstanceId = Guid.NewGuid();
			Streams = new PSDataStreams(InstanceId);
		}

		public static PowerShell Create() => new PowerShell();

		public Guid InstanceId { get; }

		/// <summary>The runspace to run in; without one, the first run opens a local runspace.</summary>
		public Runspace Runspace { get; set; }

		public PSCommand Commands { get; set; } = new PSCommand();

		public PSDataStreams Streams { get; }

		public bool HadErrors { get; private set; }

		public PowerShell AddCommand(string cmdlet)
		{
			Commands.AddCommand(cmdlet);
			return this;
		}

		public PowerShell AddScript(string script)
		{
			Commands.AddScript(script);
			return this;
		}

		public PowerShell AddScript(string script, bool useLocalScope)
		{
			Commands.AddScript(script, useLocalScope);
			return this;
		}

		public PowerShell AddParameter(string parameterName, object value)
		{
			Commands.AddParameter(parameterName, value);
			return this;
		}

		public PowerShell AddParameter(string parameterName)
		{
			Commands.AddParameter(parameterName);
			return this;
		}

		public PowerShell AddArgument(object value)
		{
			Commands.AddArgument(value);
			return this;
		}

		public Collection<PSObject> Invoke() => new Collection<PSObject>(Run().ToList());

		/// <summary>Starts the run on the thread pool; EndInvoke gives its output or throws its terminating error.</summary>
		public IAsyncResult BeginInvoke()
		{
			var session = Session();
			var commands = Commands.Commands.ToList();
			return Task.Run(() => Run(session, commands));
		}

		public PSDataCollection<PSObject> EndInvoke(IAsyncResult asyncResult)
		{
			if (!(asyncResult is Task<PSDataCollection<PSObject>> task))
				throw new ArgumentException("The IAsyncResult was not returned by BeginInvoke of this PowerShell.", nameof(asyncResult));
			return task.GetAwaiter().GetResult();
		}

		/// <summary>Stops the running commands; the run ends with PipelineStoppedException.</summary>
		public void Stop()
		{
			var r = running;
			if (r != null) r.Stopping = true;
		}

		public void Dispose()
		{
			Stop();
		}

		private PSDataCollection<PSObject> Run() => Run(Session(), Commands.Commands.ToList());

		private Engine.Session Session()
		{
			if (Commands.Commands.Count == 0) throw new PSInvalidOperationException("No commands are specified.");
			if (Runspace == null)
			{
				Runspace = RunspaceFactory.CreateRunspace();
				Runspace.Open();
			}
			return ((StandInRunspace)Runspace).Session;
		}

		private PSDataCollection<PSObject> Run(Engine.Session session, List<Command> commands)
		{
			var streams = new Engine.Streams
			{
				Error = e =>
				{
					HadErrors = true;
					Streams.Error.Add(e);
				},
				Progress = Streams.Progress.Add,
				Verbose = m => Streams.Verbose.Add(new VerboseRecord(m)),
				Warning = m => Streams.Warning.Add(new WarningRecord(m)),
				Debug = m => Streams.Debug.Add(new DebugRecord(m))
			};
			running = streams;
			HadErrors = false;
			try
			{
				var output = new PSDataCollection<PSObject>();
				foreach (var o in Engine.Executor.Run(session, commands, streams))
					output.Add(o == null ? null : PSObject.AsPSObject(o));
				return output;
			}
			catch (RuntimeException)
			{
				HadErrors = true;
				throw;
			}
			finally
			{
				running = null;
			}
		}
	}
}
