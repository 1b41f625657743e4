/*
 * Runs Hyper-V PowerShell cmdlets on the local machine or on a remote host over WinRM. One
 * runspace is opened on first use, shared by all calls, and reopened if it is no longer open or
 * opening. GetvFirewallState lists virtual switches and calls GetExtensions for each to get a
 * per-switch state. Dispose closes the runspace if one was opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;

namespace LorreTro.Scanner
{
	public class ShellAdapter : IDisposable
	{
		private string _host;
		private string _login;
		private SecureString _password;
		private Runspace _runspace;

		public ShellAdapter(string host, string login, SecureString password)
		{
			_host = host;
			_login = login;
			_password = password;
		}

		private Runspace Runspace
		{
			get
			{
				if (_runspace == null)
				{
					_runspace = this.OpenRunspace();
				}

				// Replaces a runspace that has closed or broken, so later calls don't fail on a
				// dead connection.
				if (_runspace.RunspaceStateInfo.State != RunspaceState.Opened && _runspace.RunspaceStateInfo.State != RunspaceState.Opening)
					_runspace = this.OpenRunspace();

				return _runspace;
			}
		}

		private Runspace OpenRunspace()
		{
			Runspace runspace = null;
			// Null or empty host means a local runspace; credentials are then ignored.
			if (string.IsNullOrEmpty(_host))
			{
				runspace = RunspaceFactory.CreateRunspace();
			}
			else
			{
				// Port 5985 is the default plain-HTTP WinRM listener.
				Uri uriEndPoint = new Uri("http://" + _host + ":5985/wsman");
				WSManConnectionInfo wsmci = null;

				// With no login, the connection is made without explicit credentials.
				if (!string.IsNullOrEmpty(_login))
				{
					PSCredential pssoCredential = new PSCredential(_login, _password);
					wsmci = new WSManConnectionInfo(uriEndPoint, "http://schemas.microsoft.com/powershell/Microsoft.PowerShell", pssoCredential);
				}
				else
				{
					wsmci = new WSManConnectionInfo(uriEndPoint);
				}

				runspace = RunspaceFactory.CreateRunspace(wsmci);
			}

			runspace.Open();
			return runspace;
		}

		public Dictionary<string, int> GetvFirewallState()
		{
			var l = new Dictionary<string, int>();
			using (var pipeline = Runspace.CreatePipeline())
			{
				var cmd = new Command("get-vmswitch");

				pipeline.Commands.Add(cmd);
				Collection<PSObject> results = pipeline.Invoke();

				// The first error record's text becomes the exception message; the generic message
				// is only reached when no record is read.
				if (pipeline.Error.Count > 0)
				{
					while (!pipeline.Error.EndOfPipeline)
					{
						var item = pipeline.Error.ReadToEnd();
						foreach (var i in item)
						{
							throw new Exception(i.ToString());
						}
					}

					throw new Exception("Cannot execute get-vmswitch");
				}

				foreach (var result in results)
				{
					var vmSwitchName = result.Members["Name"].Value as string;
					var vmSwitchExtensionState = 0;

					foreach (var extension in this.GetExtensions(vmSwitchName))
					{
						var extensionName = extension.Members["Name"].Value as string;
						// State is 0 when no extension name contains the matched substring, 1 if
						// disabled, 2 if enabled; names containing "Monitor" are skipped and the
						// last match wins.
						if (extensionName.IndexOf("galtavex", StringComparison.Ordinal) != -1 && extensionName.IndexOf("Monitor") == -1)
						{
							if ((bool) extension.Members["Enabled"].Value)
							{
                                vmSwitchExtensionState = 2; // Enabled
							}
							else
							{
                                vmSwitchExtensionState = 1; // Disabled
							}
						}
					}

					// Indexer assignment, so a repeated switch name overwrites the earlier entry.
					l[vmSwitchName] = vmSwitchExtensionState;
				}
			}

			return l;
		}

		public Collection<PSObject> GetExtensions(string name)
		{
			using (var pipeline = Runspace.CreatePipeline())
			{
				var cmd = new Command("Get-VmSwitchExtension");

				// Escaping keeps wildcard characters such as * or [ in a switch name from matching
				// other switches.
				cmd.Parameters.Add("vmswitchname", WildcardPattern.Escape(name));

				pipeline.Commands.Add(cmd);
				Collection<PSObject> results = pipeline.Invoke();

				if (pipeline.Error.Count > 0)
				{
					while (!pipeline.Error.EndOfPipeline)
					{
						var item = pipeline.Error.ReadToEnd();
						foreach (var i in item)
						{
							throw new Exception(i.ToString());
						}
					}

					throw new Exception("Cannot execute Get-VmSwitchExtension");
				}


				return results;
			}
		}

		public void Dispose()
		{
			// Nothing to release if no call ever opened a runspace.
			if (_runspace != null)
			{
				_runspace.Close();
				_runspace.Dispose();
			}
		}
	}
}
