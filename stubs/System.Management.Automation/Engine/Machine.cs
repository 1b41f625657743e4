// Stands in for Windows PowerShell 5 (System.Management.Automation): the computers the commands
// work on. Every computer is a host of the WMI stand-in (stubs/System.Management: localhost is
// this machine, another name its host file), reached through the public System.Management API;
// WinRM connections (remote runspaces, Invoke-Command -ComputerName) follow the rules of WinRM.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation.Engine
{
	internal static class Machine
	{
		public const string CimV2 = @"root\cimv2";
		public const string Virtualization = @"root\virtualization\v2";
		public const string Cluster = @"root\MSCluster";

		public static ManagementScope Scope(string computer, string nspace) =>
			new ManagementScope($@"\\{(string.IsNullOrEmpty(computer) ? "localhost" : computer)}\{nspace}");

		public static List<ManagementObject> Query(string computer, string nspace, string wql)
		{
			using (var searcher = new ManagementObjectSearcher(Scope(computer, nspace), new ObjectQuery(wql)))
				return searcher.Get().Cast<ManagementObject>().ToList();
		}

		public static ManagementObject First(string computer, string nspace, string wql) => Query(computer, nspace, wql).FirstOrDefault();

		public static List<ManagementObject> Related(ManagementObject source, string relatedClass, string relationshipClass = null) =>
			source.GetRelated(relatedClass, relationshipClass, null, null, null, null, false, null).Cast<ManagementObject>().ToList();

		/// <summary>Adds an instance to the computer's model.</summary>
		public static ManagementObject Create(string computer, string nspace, string className, IDictionary<string, object> values)
		{
			using (var cls = new ManagementClass(Scope(computer, nspace), new ManagementPath(className), null))
			{
				var obj = cls.CreateInstance();
				foreach (var kv in values) obj[kv.Key] = kv.Value;
				obj.Put();
				return obj;
			}
		}

		public static void Set(ManagementObject obj, IDictionary<string, object> values)
		{
			foreach (var kv in values) obj[kv.Key] = kv.Value;
			obj.Put();
		}

		public static string Quote(string value) => (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'");

		/// <summary>Whether the computer answers (it has a host file).</summary>
		public static bool Reachable(string computer)
		{
			try
			{
				Scope(computer, CimV2).Connect();
				return true;
			}
			catch (COMException)
			{
				return false;
			}
		}

		public static bool HasNamespace(string computer, string nspace)
		{
			try
			{
				Scope(computer, nspace).Connect();
				return true;
			}
			catch (ManagementException)
			{
				return false;
			}
			catch (COMException)
			{
				return false;
			}
		}

		/// <summary>The computer's own name (Win32_ComputerSystem.Name).</summary>
		public static string Name(string computer) => (string)First(computer, CimV2, "SELECT Name FROM Win32_ComputerSystem")?["Name"] ?? computer;

		public static string Domain(string computer)
		{
			var cs = First(computer, CimV2, "SELECT * FROM Win32_ComputerSystem");
			return cs != null && cs["PartOfDomain"] is bool joined && joined ? (string)cs["Domain"] : null;
		}

		public static bool HasFeature(string computer, string displayName)
		{
			try
			{
				return First(computer, CimV2, $"SELECT * FROM Win32_ServerFeature WHERE Name = '{Quote(displayName)}'") != null;
			}
			catch (COMException)
			{
				return false;
			}
		}

		public static bool IsLocal(string computer)
		{
			if (string.IsNullOrEmpty(computer) || computer == "." || computer.Equals("localhost", StringComparison.OrdinalIgnoreCase)) return true;
			return computer.Split('.')[0].Equals(System.Environment.MachineName, StringComparison.OrdinalIgnoreCase)
				|| computer.Split('.')[0].Equals(Name("localhost"), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>$env: of a session: the computer's name from its model; on this machine the rest from its environment.</summary>
		public static string Environment(string computer, string name)
		{
			switch (name.ToUpperInvariant())
			{
				case "COMPUTERNAME": return Name(computer);
				case "USERDNSDOMAIN": return Domain(computer)?.ToUpperInvariant();
			}
			return IsLocal(computer) ? System.Environment.GetEnvironmentVariable(name) : null;
		}
	}

	/// <summary>
	/// WinRM as the stand-in keeps it: a computer is reached when it answers and runs its WinRM
	/// service; explicit credentials without Kerberos (one side not in the other's domain) need the
	/// computer in this machine's TrustedHosts list (WSMan:\localhost\Client\TrustedHosts).
	/// </summary>
	internal static class WinRM
	{
		public const int CannotConnect = -2144108250;
		public const int NotTrusted = -2144108101;

		private static readonly object Gate = new object();
		private static string trustedHosts = "";

		public static string TrustedHosts
		{
			get
			{
				lock (Gate) return trustedHosts;
			}
			set
			{
				lock (Gate) trustedHosts = value ?? "";
			}
		}

		public static void Connect(string computer, PSCredential credential, AuthenticationMechanism mechanism)
		{
			bool running = false;
			if (Machine.Reachable(computer))
			{
				var winRm = Machine.First(computer, Machine.CimV2, "SELECT * FROM Win32_Service WHERE Name = 'WinRM'");
				running = winRm != null && string.Equals(winRm["State"] as string, "Running", StringComparison.OrdinalIgnoreCase);
			}
			if (!running)
				throw new PSRemotingTransportException(CannotConnect,
					$"Connecting to remote server {computer} failed with the following error message : WinRM cannot complete the operation. Verify that the specified computer name is valid, that the computer is accessible over the network, and that a firewall exception for the WinRM service is enabled and allows access from this computer. By default, the WinRM firewall exception for public profiles limits access to remote computers within the same local subnet. For more information, see the about_Remote_Troubleshooting Help topic.");
			if (credential == null || mechanism == AuthenticationMechanism.Kerberos || mechanism == AuthenticationMechanism.Credssp) return;
			string ours = Machine.Domain("localhost"), theirs = Machine.Domain(computer);
			bool kerberos = ours != null && theirs != null && ours.Equals(theirs, StringComparison.OrdinalIgnoreCase);
			if (kerberos || Trusted(computer)) return;
			throw new PSRemotingTransportException(NotTrusted,
				$"Connecting to remote server {computer} failed with the following error message : The WinRM client cannot process the request. If the authentication scheme is different from Kerberos, or if the client computer is not joined to a domain, then HTTPS transport must be used or the destination machine must be added to the TrustedHosts configuration setting. Use winrm.cmd to configure TrustedHosts. Note that computers in the TrustedHosts list might not be authenticated. You can get more information about that by running the following command: winrm help config. For more information, see the about_Remote_Troubleshooting Help topic.");
		}

		private static bool Trusted(string computer) =>
			TrustedHosts.Split(',').Select(h => h.Trim()).Where(h => h.Length > 0).Any(h => Values.Like(computer, h));
	}
}
