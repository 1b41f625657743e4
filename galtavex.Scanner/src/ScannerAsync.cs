/*
 * Runs two host security checks as background tasks, each producing a ScannerResult with a summary
 * text, a tile color and an issue count. The firewall check reads virtual switch states through
 * ShellAdapter and grades them by the installed SecurityManager edition. The IDS check looks for a
 * process named snort. Both report progress through OnProgress, which checks the cancellation
 * token and then posts the callback to the SynchronizationContext captured when the scanner was
 * built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Metro;
using DiscUtils;

namespace LorreTro.Scanner
{
	/// <summary>
	/// Holds only the captured context, so one instance can serve several scans at once.
	/// </summary>
	internal class ScannerAsync
	{
		/// <summary>
		/// Carries one progress report through SynchronizationContext.Post, whose callback receives
		/// a single object state.
		/// </summary>
		private struct PostState
		{
			public int Percent;
			public string Message;
		}
		/// <summary>
		/// Every progress callback is marshalled here, so callbacks run on whatever thread this
		/// context uses rather than on the scanning thread.
		/// </summary>
		private SynchronizationContext _threadContext;

		/// <summary>
		/// Captures the caller's current context, so when it is built on a UI thread, progress
		/// callbacks run back on that thread.
		/// </summary>
		public ScannerAsync()
		{
			_threadContext = SynchronizationContext.Current;
		}

		public ScannerAsync(SynchronizationContext synchronizationContext)
		{
			_threadContext = synchronizationContext;
		}

		/// <summary>
		/// Runs synchronously and returns a completed task.
		/// </summary>
		public Task<bool> CheckPrerequisites()
		{
			return Task.FromResult(Virtualization.IsHyperVRoleEnabled());
		}

		/// <summary>
		/// Runs through Task.Factory.StartNew and reports 0, 33, 66 and 100 percent; each report
		/// also checks cancellation, so a cancelled scan stops at the next of these points.
		/// </summary>
		public Task<ScannerResult> DoFirewallingScan(CancellationToken ct, ProgressCallback pcb)
		{
			return Task<ScannerResult>.Factory.StartNew(() =>
			{
				OnProgress(ct, pcb, 0, "Analyzing");

				var result = new ScannerResult();

				Dictionary<string, int> vSwitches;
				// The adapter is disposed right after the state is read; only the returned
				// dictionary, keyed by switch name, is used afterwards.
				using (var shAdpt = new ShellAdapter(null, null, null))
				{
					vSwitches = shAdpt.GetvFirewallState();
				}
				OnProgress(ct, pcb, 33, "Analyzing virtual switches");

				if (SecurityManager.InstalledVersion == SecurityManagerVersion.DataCenter)
				{
					// DataCenter edition: a vSwitch value of 2 means filtering is on; the issue
					// count is the number of switches without it.
					if (vSwitches.Count == 0)
					{
						// An empty dictionary is handled first, because All would return true for
						// it and wrongly grade it as fully protected.
						result.Summary = "No virtual switch was discovered.";
						result.TileColor = MetroColorStyle.Red;
						result.Issues = 1;
					}
					else if (vSwitches.All(p => p.Value == 2))
					{
						result.Summary = "Virtual Switch Filtering Extension is enabled.\r\n";
						result.Summary += "Virtual machines are firewalled and protected.";
						result.TileColor = MetroColorStyle.Lime;
						result.Issues = 0;
					}
					else if (vSwitches.Any(p => p.Value == 2))
					{
						result.Summary = "Virtual Switch Filtering Extension is enabled partially.\r\n";
						result.Summary += "Some virtual machines may be not firewalled and protected.";
						result.TileColor = MetroColorStyle.Yellow;
						// For example, switches valued 2, 0 and 1 match Any but not All, giving
						// yellow with Issues = 2.
						result.Issues = vSwitches.Count(p => p.Value != 2);
					}
					else
					{
						result.Summary = "Virtual Switch Filtering Extension is disabled.\r\n";
						result.Summary += "Virtual machines are not firewalled and protected!";
						result.TileColor = MetroColorStyle.Red;
						result.Issues = 1;
					}
				}
				else if (SecurityManager.InstalledVersion == SecurityManagerVersion.Free)
				{
					// Free edition is shown green yet still counts one issue.
					result.Summary = "galtavex Security for Hyper-V FREE is installed.";
					result.TileColor = MetroColorStyle.Lime;
					result.Issues = 1;
				}
				else
				{
					// Reached for any edition other than DataCenter and Free, including None.
					result.Summary = "Virtual machines are not firewalled and protected!\r\n";
					result.Summary += "No vSwitch filtering extension is detected.";
					result.TileColor = MetroColorStyle.Red;
					result.Issues = 1;
				}

				OnProgress(ct, pcb, 66, "Analyzing virtual switches");

				// The switch table is appended under every edition whenever at least one switch
				// was found.
				if (vSwitches.Count != 0)
				{
					result.Summary += "\r\n\r\n   Virtual Switches\r\n";
					result.Summary += "==============";
					foreach (var vSwitch in vSwitches)
					{
						var state = "Disabled";

						// Under Free every switch is listed as Secured; otherwise 2 means Secured,
						// 0 Unsecured and any other value Disabled.
						if (vSwitch.Value == 2 || SecurityManager.InstalledVersion == SecurityManagerVersion.Free)
						{
							state = "Secured";
						}
						else if (vSwitch.Value == 0)
						{
							state = "Unsecured";
						}

						// The name is left-aligned and padded to 30 characters, so the state
						// column lines up for names up to that length.
						result.Summary += string.Format("\r\n{0,-30} ... {1}", vSwitch.Key, state);
					}
				}

				// Only None and Free get a feature list appended; a DataCenter summary ends with
				// the switch table.
				if (SecurityManager.InstalledVersion == SecurityManagerVersion.None)
				{
					var bld = new StringBuilder();

					bld.AppendLine("\r\n\r\ngaltavex Securuty Manager Free version provides:");
					bld.AppendLine("• Simplified Virtual Firewall based on Windows Filtering Platform.");
					bld.AppendLine("• Agentless anti-virus protection of hosts and VMs.");
					bld.AppendLine();
					bld.AppendLine("Full version provides:");

					bld.AppendLine("• Real-time, agent-less monitoring and network traffic filtering across multiple hosts and virtual machines.");
					bld.AppendLine("• Fast, agent-less Anti-Virus and Anti-Malware scans; Real Time/On Access AV Protection.");
					bld.AppendLine("• Full Kernel mode Virtual Firewall.");
					bld.AppendLine("• MAC address filtering.");
					bld.AppendLine("• ARP rules.");
					bld.AppendLine("• SPI (stateful packet inspection).");
					bld.AppendLine("• Packet inspection/network traffic anomaly analysis.");
					bld.AppendLine("• Inbound and outbound per-VM bandwidth throttling.");
					bld.AppendLine("• MAC broadcast filtering.");
					bld.AppendLine("• Intrusion Detection System (IDS).");
					bld.AppendLine("• Centralized intelligent management console.");

					result.Summary += bld.ToString();
				}
				else if (SecurityManager.InstalledVersion == SecurityManagerVersion.Free)
				{
					var bld = new StringBuilder();

					bld.AppendLine("\r\n\r\nVirtual Firewall functionality is limited.");
					bld.AppendLine("Please download full version of galtavex Security for Hyper-V to enable the following functionality:");
					
					bld.AppendLine("• Real-time, agentless monitoring and network traffic filtering across multiple hosts and virtual machines.");
					bld.AppendLine("• Fast, agentless anti-virus and anti-malware monitoring.");
					bld.AppendLine("• Real-time/on-access anti-virus protection.");
					bld.AppendLine("• Full kernel mode virtual firewall.");
					bld.AppendLine("• MAC address filtering.");
					bld.AppendLine("• ARP rules.");
					bld.AppendLine("• SPI (Stateful Packet Inspection).");
					bld.AppendLine("• Packet inspection/network traffic anomaly analysis.");
					bld.AppendLine("• Inbound and outbound per-VM bandwidth throttling.");
					bld.AppendLine("• MAC broadcast filtering.");
					bld.AppendLine("• IDS (Intrusion Detection System).");
					bld.AppendLine("• Centralized intelligent management console.");

					result.Summary += bld.ToString();
				}



				OnProgress(ct, pcb, 100, "Analyzing");

				return result;
			}, ct);
		}

		/// <summary>
		/// Gives one of three outcomes: lime with no issues if snort runs, otherwise yellow under
		/// DataCenter or red, each with one issue.
		/// </summary>
		public Task<ScannerResult> DoIdsScan(CancellationToken ct, ProgressCallback pcb)
		{
			return Task<ScannerResult>.Factory.StartNew(() =>
			{
				OnProgress(ct, pcb, 0, "Analyzing");

				var result = new ScannerResult();

				var processName = "snort";
			    // IDS counts as running whenever any process named snort is present.
			    var pros = Process.GetProcessesByName(processName);
			    if (pros.Length > 0)
			    {
				    result.Summary = "Intrusion detection system is running.";
				    result.TileColor = MetroColorStyle.Lime;
				    result.Issues = 0;
			    }
			    else if (SecurityManager.InstalledVersion == SecurityManagerVersion.DataCenter)
			    {
				    result.Summary = "Full version of galtavex Security for Hyper-V is installed but IDS is not enabled.";
					result.TileColor = MetroColorStyle.Yellow;
				    result.Issues = 1;
			    }
			    else
			    {
				    result.Summary = "Intrusion Detection System is not detected.";
				    result.TileColor = MetroColorStyle.Red;
				    result.Issues = 1;
			    }

				OnProgress(ct, pcb, 100, "Analyzing");

				return result;
			}, ct);
		}

		/// <summary>
		/// Throws if cancellation was requested, otherwise posts the progress to the captured
		/// context; a null context, such as when built off the UI thread, makes this throw.
		/// </summary>
		private void OnProgress(CancellationToken ct, ProgressCallback target, int percent, string message)
		{
			// Cancellation is checked before posting. Because the same token was passed to
			// StartNew, the exception ends the task as Canceled rather than Faulted.
			ct.ThrowIfCancellationRequested();
			// Post does not wait for the callback, so the final 100 percent report may arrive
			// after the returned task has already completed.
			_threadContext.Post((state) =>
			{
				// Values travel in a state struct, so the callback sees the values from the moment
				// of posting.
				var s = ((PostState)state);
				target(s.Percent, s.Message);
			}, new PostState { Percent = percent, Message = message });
		}
	}
}
