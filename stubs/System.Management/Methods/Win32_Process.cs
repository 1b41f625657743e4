// Stands in for the Windows WMI service with a Hyper-V host behind it: Win32_Process.Create
// (root\cimv2). The host runs no programs; of the command lines the suite sends it carries out
// the one that makes a folder, cmd.exe /c mkdir "X:\dir" (or md), on the host's files
// (HostDirectory.MapHostPath). Any other command line gives 9 (Path Not Found), as a program the
// host does not have does on Windows.
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
	internal static class Win32_Process
	{
		private const uint Success = 0, PathNotFound = 9;

		private static readonly Regex MakeFolder = new Regex(@"^\s*(cmd(\.exe)?)\s+/c\s+(mkdir|md)\s+""?(?<path>[^""]+?)""?\s*$", RegexOptions.IgnoreCase);

		private static int lastProcessId = 4000;

		/// <summary>Create(CommandLine, CurrentDirectory, ProcessStartupInformation): 0 and a ProcessId once the folder is made.</summary>
		[CimMethod("Win32_Process", "Create")]
		private static void Create(MethodCall call)
		{
			var match = MakeFolder.Match(call["CommandLine"] as string ?? "");
			if (!match.Success)
			{
				call.ReturnValue = PathNotFound;
				return;
			}
			Directory.CreateDirectory(HostDirectory.MapHostPath(call.Repository, match.Groups["path"].Value));
			call.SetOut("ProcessId", (uint)Interlocked.Add(ref lastProcessId, 4));
			call.ReturnValue = Success;
		}
	}
}
