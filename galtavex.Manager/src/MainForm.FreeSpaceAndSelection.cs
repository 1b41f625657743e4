/*
 * Periodically checks monitored hosts and clusters for low disk space and handles selection and
 * toolbar events for the main form. CheckHostFreeSpace pauses the _diskSpaceChecker timer and
 * collects the tags of the second-level tree nodes. It runs CheckHostDiskFreeSpace on the thread
 * pool, shows any warning in the status bar, then restarts the timer so checks never overlap. The
 * selection and tab handlers refresh the menu and notify plugins of the current object. The
 * toolbar and menu handlers pass action names on to ProcessActionAsync.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Properties;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.WMI;
using log4net;

#pragma warning disable 618

namespace LorreTro.Manager
{
	public sealed partial class MainForm : Form
	{
		// Methods
		private async void CheckHostFreeSpace()
		{
			_diskSpaceChecker.Stop();
			_diskSpaceChecker.Enabled = false;

			// Only the children of the root nodes are read, so the tags there are expected to be
			// clusters or hosts; any other tag types are filtered out later.
			var nodes = treeView.Nodes.Cast<TreeNode>().SelectMany(p => p.Nodes.Cast<TreeNode>()).Select(p => p.Tag).ToArray();
			var message = await Task.Run(async () => await CheckHostDiskFreeSpace(nodes).ConfigureAwait(false));

			if (string.IsNullOrWhiteSpace(message))
				SetStatus(null, null);
			else
				SetStatus(message, LorreTro.Manager.Properties.Resources.LitleDiskSpaceWarning);

			_diskSpaceChecker.Enabled = true;
			_diskSpaceChecker.Start();
		}

		private async Task<string> CheckHostDiskFreeSpace(object[] nodes)
		{
			var clusters = nodes.OfType<Cluster>().ToArray();
			// Cluster member hosts and standalone hosts are merged, and duplicates are collapsed
			// by Uuid so a host listed both ways is checked once; hosts with an empty Uuid are
			// skipped.
			var hosts = clusters.SelectMany(p => p.Hosts).Concat(nodes.OfType<Host>()).Where(p => p.Uuid != Guid.Empty).GroupBy(p => p.Uuid).Select(p => p.First()).ToArray();
			var messageList = new List<string>();

			foreach (var host in hosts.Where(h => h.IsAvailable() && h.IsSupported()))
			{
				try
				{
					// The _ctsExit token is checked before and after each remote query, so a
					// pending exit stops further work; the OperationCanceledException is swallowed
					// below.
					_ctsExit.Token.ThrowIfCancellationRequested();

					var diskSpace = await host.GetDiskSpace().ConfigureAwait(false);

					_ctsExit.Token.ThrowIfCancellationRequested();

					// A drive is reported when under 10% of it is free, e.g. 5 GB free of 100 GB
					// gives 0.05 < 0.1; the Size > 0 test avoids dividing by zero.
					var drives = string.Join($";{Environment.NewLine}", diskSpace.Where(p => p.Value.Size > 0
						&& (decimal)p.Value.FreeSpace / p.Value.Size < 0.1M)
						.Select(p => $"{p.Value.FreeSpace.ToPrettySize(0)} of {p.Value.Size.ToPrettySize(0)} on disk {p.Key}"));

					if (!string.IsNullOrWhiteSpace(drives))
						messageList.Add(host.ObjectName + ": " + Environment.NewLine + drives + ".");
				}
				catch (OperationCanceledException) { }
				catch (Exception x)
				{
					// Expected failures from unreachable or inaccessible hosts are logged only as
					// warnings; anything else is logged as an error, and the loop always goes on
					// to the next host.
					if (x is COMException || x is UnauthorizedAccessException
					                      || x is InvalidOperationException
					                      || InstanceNotFound.Is(x) || x is ManagementException)
					{
						Log.WarnFormat("CheckHostDiskFreeSpace for host '{0}': {1}", host, x.Message);
					}
					else
						Log.Error(x);
				}
			}

			foreach (var cluster in clusters)
			{
				try
				{
					_ctsExit.Token.ThrowIfCancellationRequested();

					var csvInfo = HvManager.GetCsvInfo(cluster);

					_ctsExit.Token.ThrowIfCancellationRequested();

					var csv = string.Join($";{Environment.NewLine}", csvInfo.Where(p => p.Size > 0
						&& (decimal)p.FreeSpace / p.Size < 0.1M)
						.Select(p => $"{p.FreeSpace.ToPrettySize(0)} of {p.Size.ToPrettySize(0)} on {p.ResourceName} '{p.VolumeName}' ({p.FriendlyName})"));

					if (!string.IsNullOrWhiteSpace(csv))
						messageList.Add($"Cluster '{cluster}': " + Environment.NewLine + csv + ".");
				}
				catch (OperationCanceledException) { }
				catch (Exception x)
				{
					if (x is COMException || x is UnauthorizedAccessException
						|| x is InvalidOperationException)
					{
						Log.WarnFormat("CheckHostDiskFreeSpace for cluster '{0}': {1}", cluster.Address, x.Message);
					}
					else
						Log.Error(x);
				}
			}

			// Returns null when no drive is low, which makes the caller clear the status.
			return (messageList.Count == 0 ? null : ("Little disk space left on hosts:" + Environment.NewLine + Environment.NewLine
				+ string.Join(Environment.NewLine + Environment.NewLine, messageList)));
		}

		private async void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// An async void handler has no caller to observe its exceptions, so they are caught
			// and logged here.
			try
			{
				UpdateMenu();
				await NotifyObjectChanged().ConfigureAwait(false);
			}
			catch (Exception x)
			{
				Log.Error(x);
			}
		}

		private async void tabControlBottom_SelectedIndexChanged(object sender, EventArgs e)
		{
			var page = GetSelectedPluginTabPage();

			// Repeated events for the same plugin page are ignored, so plugins are not notified
			// twice.
			if(ReferenceEquals(page, _lastSelectedTabPage))
				return;

			_lastSelectedTabPage = page;
			await NotifyObjectChanged().ConfigureAwait(false);
		}

		private async void toolStripButtonUpdate_Click(object sender, EventArgs e)
		{
			var button = sender as ToolStripItem;

			if (null == button) 
				return;

			// The item's Tag holds the action name; an empty Tag does nothing.
			var name = (string)button.Tag;

			if (!string.IsNullOrEmpty(name))
			{
				await ProcessActionAsync(name);
			}
		}

		private async Task ToolStripMenuItemAction_Click(string action)
		{
			// While an action is running, further clicks are dropped rather than queued.
			if (_processingAction)
			{
				return;
			}

			try
			{
				_processingAction = true;

				var data = action.Split(':');
				// The action must have the form "first:second"; strings with no colon or more than
				// one colon are ignored.
				if (2 == data.Length)
				{
					await ProcessActionAsync(data[0], data[1], null).ConfigureAwait(false);
				}
			}
			finally
			{
				_processingAction = false;
			}
		}
	}
}
