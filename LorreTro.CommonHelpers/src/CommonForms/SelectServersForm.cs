/*
 * Shows a grid of candidate servers, each with a check box, name, operating system and
 * virtualization status, and returns the names of the checked rows through SelectedServers. Rows
 * come from a caller-supplied name list, from one server probed through the Add dialog, or from an
 * AD or IP scan whose completion callback replaces the whole grid. While a scan runs, the progress
 * component is visible, the button panel is disabled and user closing is refused. Credentials
 * given to the constructor are passed to every probe and scan.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Windows.Forms;
using LorreTro.CommonHelpers.Discovery;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;

namespace LorreTro.CommonHelpers.CommonForms
{
	public partial class SelectServersForm : Form
	{
		/// <summary>
		/// Remove starts disabled because nothing is selected yet. Every other constructor chains
		/// here, so each one gets the Stop handler.
		/// </summary>
		public SelectServersForm()
		{
			InitializeComponent();

			buttonRemove.Enabled = false;

			this.waitProgressComponent1.StopButtopPressed += new EventHandler(waitProgressComponent1_StopButtopPressed);
		}

		public SelectServersForm(string descriptionText)
			: this()
		{
			this.labelText.Text = descriptionText;
		}

		/// <summary>
		/// Credentials are kept only when the user name is non-empty; otherwise both fields stay
		/// null, and the probes and scans receive null.
		/// </summary>
		public SelectServersForm(string username, string password)
			: this()
		{
			if (!String.IsNullOrEmpty(username))
			{
				this.username = username;
				this.password = password;
			}
		}

		public SelectServersForm(string username, string password, string descriptionText)
			: this(username, password)
		{
			this.labelText.Text = descriptionText;
		}

		string username;
		string password;

		/// <summary>
		/// Read only when a discovery result is loaded into the grid, so it must be set before a
		/// scan completes. It does not affect the string overload or the Add button.
		/// </summary>
		public bool ExcludeLocal
		{
			get { return _ExcludeLocal; }
			set { _ExcludeLocal = value; }
		}

		/// <summary>
		/// Replaces all rows with one checked row per name. Each row is tagged with a new
		/// HVCheckResult and shows the previous-configuration status.
		/// </summary>
		private void SetServerList(System.Collections.ObjectModel.Collection<string> HVComputers)
		{
			dataGridViewServers.Rows.Clear();

			bool enabled = true;
			HVCheckResult result;
			foreach (string server in HVComputers)
			{
				enabled = true;
				result = new HVCheckResult(server, "");

				int row_index = dataGridViewServers.Rows.Add();
				dataGridViewServers.Rows[row_index].Tag = result;
				dataGridViewServers.Rows[row_index].Cells[ColumnSelect.Index].Value = enabled;
				dataGridViewServers.Rows[row_index].Cells[ColumnName.Index].Value = result.ComputerName;
				dataGridViewServers.Rows[row_index].Cells[ColumnOS.Index].Value = result.OperatingSystem;
				dataGridViewServers.Rows[row_index].Cells[ColumnVirtualization.Index].Value = Resources.CheckResultPreviousConfig;
			}
		}

		private void SetServerList(System.Collections.ObjectModel.Collection<HVCheckResult> HVComputers)
		{
			// DiscoveryCompletedCallback may run off the UI thread. In that case this call is
			// re-posted to the grid's thread and the current pass returns.
			if (dataGridViewServers.InvokeRequired)
			{
				Invoke(new Action<System.Collections.ObjectModel.Collection<HVCheckResult>>(SetServerList), HVComputers);
				return;
			}

			string local_compputer_name = Dns.GetHostEntry("localhost").HostName.ToUpper();

			dataGridViewServers.Rows.Clear();


			// Sorts a copy, so the caller's collection is left unchanged. Rows appear in
			// HVCheckResult.ByName order.
			List<HVCheckResult> list = new List<HVCheckResult>(HVComputers);
			list.Sort(HVCheckResult.ByName);

			bool enabled = true;
			string result = Resources.CheckResultUnknown;

			foreach (HVCheckResult res in list)
			{
				// Example: results B (connected, virtualization), A (not connected) and C
				// (connected, no virtualization) sort to A, B, C. A becomes an unchecked
				// can't-connect row, B a checked Hyper-V row, and C is skipped. Resetting both
				// locals on each pass keeps one host's status from carrying over to the next.
				enabled = false; result = Resources.CheckResultUnknown;
				if (ExcludeLocal && string.Compare(local_compputer_name, res.ComputerName.ToUpper(), true) == 0)
				{
					continue;
				}
				if (res.Connected && res.HasVirtualization)
				{
					result = Resources.CheckResultHyperV;
					enabled = true;
				}
				else if (res.Connected && !res.HasVirtualization)
				{
					continue;
				}
				else if (!res.Connected)
				{
					result = Resources.CheckResultCantConnect;
				}
				int row_index = dataGridViewServers.Rows.Add();
				// The tag keeps the full check result. Rows added by the Add button get no tag.
				dataGridViewServers.Rows[row_index].Tag = res;
				dataGridViewServers.Rows[row_index].Cells[ColumnSelect.Index].Value = enabled;
				dataGridViewServers.Rows[row_index].Cells[ColumnName.Index].Value = res.ComputerName;
				dataGridViewServers.Rows[row_index].Cells[ColumnOS.Index].Value = res.OperatingSystem;
				dataGridViewServers.Rows[row_index].Cells[ColumnVirtualization.Index].Value = result;
			}
		}

		/// <summary>
		/// The getter returns the names of rows whose check cell is true, skipping empty names. In
		/// the setter, an empty collection leaves the grid unchanged. A non-empty one replaces all
		/// rows, and any exception goes to ExceptionPolicy.
		/// </summary>
		public System.Collections.ObjectModel.Collection<string> SelectedServers
		{
			get
			{
				System.Collections.ObjectModel.Collection<string> curSelectedServers = new System.Collections.ObjectModel.Collection<string>();

				foreach (DataGridViewRow row in dataGridViewServers.Rows)
				{
					// The cast needs a bool in every check cell, and each row-adding path here
					// stores one.
					if ((bool)row.Cells[ColumnSelect.Index].Value == true)
					{
						String serverName = row.Cells[ColumnName.Index].Value as String;
						if (!String.IsNullOrEmpty(serverName))
						{
							curSelectedServers.Add(serverName);
						}
					}
				}
				return curSelectedServers;
			}
			set
			{
				if (value.Count > 0)
				{
					Cursor curCursor = Cursor.Current;
					Cursor.Current = Cursors.WaitCursor;
					try
					{
						SetServerList(value);
					}
					catch (Exception exc)
					{
						ExceptionPolicy.HandleException(exc);
					}
					finally
					{
						Cursor.Current = curCursor;
					}
				}
			}
		}

		private bool RowChecked(int RowIndex)
		{
			return ((bool)dataGridViewServers.Rows[RowIndex].Cells[ColumnSelect.Index].EditedFormattedValue);
		}

		private void RowCheck(int RowIndex, bool bChecked)
		{
			dataGridViewServers.Rows[RowIndex].Cells[ColumnSelect.Index].Value = bChecked;
		}

		/// <summary>
		/// The grid and the check column are read-only, so a click does not toggle the box by
		/// itself. This handler flips it for data rows only, since the header row is -1.
		/// </summary>
		private void dataGridViewServers_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex >= 0 && e.ColumnIndex == ColumnSelect.Index)
			{
				RowCheck(e.RowIndex, !RowChecked(e.RowIndex));
			}
		}

		/// <summary>
		/// Probes the typed server synchronously and adds one row, using the same status rules as
		/// the discovery overload. Nothing is added for a duplicate, matched case-insensitively on
		/// the name the probe returns, or for a reachable host without virtualization. Probe
		/// exceptions are not caught; the finally only restores the cursor.
		/// </summary>
		private void buttonAdd_Click(object sender, EventArgs e)
		{
			AddServerForm dlg = new AddServerForm();
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				Cursor curCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				try
				{
					HVCheckResult res = ADDiscovery.CheckServer(dlg.ServerName, this.username, this.password);

					String computer_name = res.ComputerName;

					// Check for duplicates
					foreach (DataGridViewRow row in dataGridViewServers.Rows)
					{
						if (string.Compare(row.Cells[ColumnName.Index].Value.ToString(), computer_name, StringComparison.OrdinalIgnoreCase) == 0)
						{
							MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "Server '{0}' already exist in list.", computer_name), AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK);
							return;
						}
					}

					bool enabled = false;
					string result = Resources.CheckResultUnknown;

					if (res.Connected && res.HasVirtualization)
					{
						result = Resources.CheckResultHyperV;
						enabled = true;
					}
					else if (res.Connected && !res.HasVirtualization)
					{
						MessageBox.Show(string.Format(CultureInfo.InvariantCulture, "Server '{0}' is not Hyper-V.", computer_name), AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK);
						return;
					}
					else if (!res.Connected)
					{
						result = Resources.CheckResultCantConnect;
					}
					int row_index = dataGridViewServers.Rows.Add();
					dataGridViewServers.Rows[row_index].Cells[ColumnSelect.Index].Value = enabled;
					dataGridViewServers.Rows[row_index].Cells[ColumnName.Index].Value = computer_name;
					dataGridViewServers.Rows[row_index].Cells[ColumnOS.Index].Value = res.OperatingSystem;
					dataGridViewServers.Rows[row_index].Cells[ColumnVirtualization.Index].Value = result;
				}
				finally
				{
					Cursor.Current = curCursor;
				}
			}
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in dataGridViewServers.SelectedRows)
			{
				dataGridViewServers.Rows.Remove(row);
			}
		}

		/// <summary>
		/// Clears the grid and starts a scan of the current user's domain. Results arrive later
		/// through DiscoveryCompletedCallback.
		/// </summary>
		private void buttonADDiscovery_Click(object sender, EventArgs e)
		{
			Cursor curCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				dataGridViewServers.Rows.Clear();
				CurrentDiscovery = new ADDiscovery(Environment.UserDomainName, username, password);
				CurrentDiscovery.DiscoveryComplete = new DiscoveryCompleteDelegate(DiscoveryCompletedCallback);
				CurrentDiscovery.StartScan();
				ShowProgressBar("AD Discovery");
			}
			catch (Exception exc)
			{
				ExceptionPolicy.HandleException(exc);
			}
			finally
			{
				Cursor.Current = curCursor;
			}
		}

		private void dataGridViewServers_SelectionChanged(object sender, EventArgs e)
		{
			buttonRemove.Enabled = (dataGridViewServers.SelectedRows.Count > 0);
		}

		/// <summary>
		/// Runs the same flow with settings from IPDiscoverySettingsForm. The grid is not cleared
		/// first, but the completion callback replaces all rows.
		/// </summary>
		private void buttonIPDiscovery_Click(object sender, EventArgs e)
		{
			IPDiscoverySettingsForm dlg = new IPDiscoverySettingsForm();
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				Cursor curCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				try
				{
					CurrentDiscovery = new IPBandDiscovery(dlg.IPDiscoverySettings, this.username, this.password);
					CurrentDiscovery.DiscoveryComplete = new DiscoveryCompleteDelegate(DiscoveryCompletedCallback);
					CurrentDiscovery.StartScan();
					ShowProgressBar("IP Discovery");
				}
				catch (Exception exc)
				{
					ExceptionPolicy.HandleException(exc);
				}
				finally
				{
					Cursor.Current = curCursor;
				}
			}
		}

		private void StopDiscovery()
		{
			if (CurrentDiscovery != null)
			{
				CurrentDiscovery.StopScan();
			}
		}

		/// <summary>
		/// Completion path for both scan types. It loads the hosts into the grid and then hides the
		/// progress UI, and each step moves to the UI thread when needed.
		/// </summary>
		private void DiscoveryCompletedCallback(DiscoveryBase invoker)
		{
			var DiscoveredHosts = invoker.DiscoveredHosts;
			SetServerList(DiscoveredHosts);
			HideProgressBar();
		}

		/// <summary>
		/// Set when a scan starts and cleared in HideProgressBar. StopDiscovery uses it to reach
		/// the running scan.
		/// </summary>
		DiscoveryBase CurrentDiscovery;

		/// <summary>
		/// Disabling panel1 locks the grid and every button, Ok and Cancel included, until
		/// HideProgressBar runs.
		/// </summary>
		private void ShowProgressBar(string operationName)
		{
			this.waitProgressComponent1.Visible = true;
			this.waitProgressComponent1.CurrentOperationName = operationName;
			this.waitProgressComponent1.ActiveButtons = WaitProgressComponentButtons.Stop;
			this.panel1.Enabled = false;
		}

		private void waitProgressComponent1_StopButtopPressed(object sender, EventArgs e)
		{
			StopDiscovery();
		}

		private void HideProgressBar()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new Action(HideProgressBar));
				return;
			}

			this.panel1.Enabled = true;
			this.waitProgressComponent1.Visible = false;
			CurrentDiscovery = null;
		}

		/// <summary>
		/// A visible progress component means a scan is running. Only user-initiated closes are
		/// cancelled then, so closes for other reasons still go through.
		/// </summary>
		private void SelectServersForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing && this.waitProgressComponent1.Visible)
			{
				e.Cancel = true;
				MessageBox.Show("Discovery operation is in progress. Please wait for operation complete or stop it.", AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private bool _ExcludeLocal = false;
	}
}
