// Stands in for the ServerManager PowerShell module (Get-WindowsFeature, Install-WindowsFeature)
// in its plainest form: a feature is installed on a host when its Win32_ServerFeature instance
// is there; installing adds those instances (with the parents and, asked for, the management
// tools). The table below names the features the suite's scripts use, as Windows Server 2016
// names them.
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Engine;

namespace System.Management.Automation.Cmdlets
{
	internal static class ServerManager
	{
		private sealed class Feature
		{
			public string Name, DisplayName, Parent, Type;
			public uint Id;
			public string[] Tools = new string[0];
		}

		private static readonly Feature[] Catalog =
		{
			new Feature { Name = "Hyper-V", DisplayName = "Hyper-V", Id = 20, Type = "Role", Tools = new[] { "RSAT-Hyper-V-Tools", "Hyper-V-PowerShell" } },
			new Feature { Name = "FileAndStorage-Services", DisplayName = "File and Storage Services", Id = 99, Type = "Role" },
			new Feature { Name = "Failover-Clustering", DisplayName = "Failover Clustering", Id = 33, Type = "Feature", Tools = new[] { "RSAT-Clustering-Mgmt", "RSAT-Clustering-PowerShell" } },
			new Feature { Name = "NET-Framework-45-Features", DisplayName = ".NET Framework 4.6", Id = 340, Type = "Feature" },
			new Feature { Name = "PowerShellRoot", DisplayName = "Windows PowerShell", Id = 412, Type = "Feature" },
			new Feature { Name = "RSAT", DisplayName = "Remote Server Administration Tools", Id = 466, Type = "Feature" },
			new Feature { Name = "RSAT-Role-Tools", DisplayName = "Role Administration Tools", Id = 467, Parent = "RSAT", Type = "Feature" },
			new Feature { Name = "RSAT-Hyper-V-Tools", DisplayName = "Hyper-V Management Tools", Id = 468, Parent = "RSAT-Role-Tools", Type = "Feature" },
			new Feature { Name = "Hyper-V-PowerShell", DisplayName = "Hyper-V Module for Windows PowerShell", Id = 463, Parent = "RSAT", Type = "Feature" },
			new Feature { Name = "RSAT-Feature-Tools", DisplayName = "Feature Administration Tools", Id = 67, Parent = "RSAT", Type = "Feature" },
			new Feature { Name = "RSAT-Clustering", DisplayName = "Failover Clustering Tools", Id = 81, Parent = "RSAT-Feature-Tools", Type = "Feature" },
			new Feature { Name = "RSAT-Clustering-Mgmt", DisplayName = "Failover Cluster Management Tools", Id = 86, Parent = "RSAT-Clustering", Type = "Feature" },
			new Feature { Name = "RSAT-Clustering-PowerShell", DisplayName = "Failover Cluster Module for Windows PowerShell", Id = 87, Parent = "RSAT-Clustering", Type = "Feature" }
		};

		private static Feature Find(string name) => Catalog.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

		private static string Target(Cmdlet c)
		{
			string computer = c.Str("ComputerName") ?? c.Computer;
			if (!Machine.Reachable(computer))
				throw c.Fail($"The WinRM client cannot process the request because the server name cannot be resolved.", "UnSupportedTargetDevice", ErrorCategory.DeviceError, computer);
			return computer;
		}

		private static PSObject Info(Feature f, bool installed) => Cmdlet.Object(
			"Name", f.Name, "DisplayName", f.DisplayName, "Installed", installed, "InstallState", installed ? "Installed" : "Available",
			"FeatureType", f.Type, "Path", f.DisplayName, "Depth", 1);

		[Cmdlet("Get-WindowsFeature", "ServerManager", "Name:0", "ComputerName|Cn", "Credential", "LogPath")]
		private static void GetWindowsFeature(Cmdlet c)
		{
			string computer = Target(c);
			var installed = Machine.Query(computer, Machine.CimV2, "SELECT * FROM Win32_ServerFeature").Select(f => (string)f["Name"]).ToList();
			var patterns = c.Strs("Name");
			foreach (var f in Catalog)
				if (patterns == null || patterns.Any(p => Values.Like(f.Name, p)))
					c.Write(Info(f, installed.Contains(f.DisplayName, StringComparer.OrdinalIgnoreCase)));
		}

		[Cmdlet("Install-WindowsFeature", "ServerManager", "Name:0", "IncludeManagementTools!", "IncludeAllSubFeature!", "Restart!", "ComputerName|Cn", "Credential", "LogPath", "Source")]
		private static void InstallWindowsFeature(Cmdlet c)
		{
			var names = c.Strs("Name") ?? new string[0];
			var unknown = names.FirstOrDefault(n => Find(n) == null);
			if (unknown != null)
				throw c.Fail($"ArgumentNotValid: The role, role service, or feature name is not valid: '{unknown}'. The name was not found.", "NameDoesNotExist", ErrorCategory.InvalidArgument, unknown);
			string computer = Target(c);
			var installed = new HashSet<string>(Machine.Query(computer, Machine.CimV2, "SELECT * FROM Win32_ServerFeature").Select(f => (string)f["Name"]), StringComparer.OrdinalIgnoreCase);
			var added = new List<Feature>();
			void Install(Feature f)
			{
				if (f.Parent != null) Install(Find(f.Parent));
				if (installed.Contains(f.DisplayName)) return;
				Machine.Create(computer, Machine.CimV2, "Win32_ServerFeature", new Dictionary<string, object>
				{
					["ID"] = f.Id, ["Name"] = f.DisplayName, ["ParentID"] = f.Parent == null ? 0u : Find(f.Parent).Id
				});
				installed.Add(f.DisplayName);
				added.Add(f);
			}
			foreach (var name in names)
			{
				var f = Find(name);
				Install(f);
				if (c.Switch("IncludeManagementTools"))
					foreach (var tool in f.Tools) Install(Find(tool));
			}
			if (added.Any(f => f.Name == "Failover-Clustering") && Machine.First(computer, Machine.CimV2, "SELECT * FROM Win32_Service WHERE Name = 'ClusSvc'") == null)
				Machine.Create(computer, Machine.CimV2, "Win32_Service", new Dictionary<string, object>
				{
					["Name"] = "ClusSvc", ["DisplayName"] = "Cluster Service", ["Caption"] = "Cluster Service", ["State"] = "Stopped",
					["Started"] = false, ["StartMode"] = "Disabled", ["PathName"] = @"C:\Windows\Cluster\clussvc.exe -s", ["SystemName"] = Machine.Name(computer)
				});
			c.Write(Cmdlet.Object("Success", true, "RestartNeeded", "No", "FeatureResult", added.Select(f => Cmdlet.Object("Name", f.Name, "DisplayName", f.DisplayName)).ToArray(),
				"ExitCode", added.Count > 0 ? "Success" : "NoChangeNeeded"));
		}
	}
}
