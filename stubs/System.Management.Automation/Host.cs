// Stands in for Windows PowerShell 5 (System.Management.Automation.Host): the host a runspace
// talks to. The stand-in calls its UI for Write-Host text, progress and the verbose, warning
// and debug lines; the members are those the suite's host overrides.
using System.Globalization;

namespace System.Management.Automation.Host
{
	public abstract class PSHost
	{
		public abstract string Name { get; }

		public abstract Version Version { get; }

		public abstract Guid InstanceId { get; }

		public abstract PSHostUserInterface UI { get; }

		public abstract CultureInfo CurrentCulture { get; }

		public abstract CultureInfo CurrentUICulture { get; }

		public virtual PSObject PrivateData => null;

		public abstract void SetShouldExit(int exitCode);

		public abstract void EnterNestedPrompt();

		public abstract void ExitNestedPrompt();

		public abstract void NotifyBeginApplication();

		public abstract void NotifyEndApplication();
	}

	public abstract class PSHostUserInterface
	{
		public abstract string ReadLine();

		public abstract void Write(string value);

		public abstract void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value);

		public virtual void WriteLine() => WriteLine("");

		public abstract void WriteLine(string value);

		public virtual void WriteLine(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value) =>
			Write(foregroundColor, backgroundColor, value + Environment.NewLine);

		public abstract void WriteErrorLine(string value);

		public abstract void WriteDebugLine(string message);

		public abstract void WriteProgress(long sourceId, ProgressRecord record);

		public abstract void WriteVerboseLine(string message);

		public abstract void WriteWarningLine(string message);
	}
}
