/*
 * Lets the user edit the name or address, login and password of the datacenter, cluster or host
 * selected in the tree, and refreshes the object list when a host update is raised. The click
 * handler reads the node's Tag dynamically and fills the dialog with the decrypted password. It
 * then writes back the edited values with the password re-encrypted and saves them through
 * _vmUpdateManager.Info. For hosts, the watcher is stopped before the credentials change and
 * restarted after they are saved.
 */
using System;
using System.Management;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;

using log4net;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;

using LorreTro.Helpers;
using LorreTro.Manager.Properties;
using LorreTro.UI;
using LorreTro.WMI;
using LorreTro.WMI.Discovery;
using Itenso.Configuration.WindowsForms;

namespace LorreTro.Manager
{
	public sealed partial class MainForm : Form
	{
		private async void SetCurrentCredentialToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Tag is dynamic, so Login, Password, Address and the other members are resolved
				// at runtime.
				dynamic obj = treeView.SelectedNode.Tag;
				if (obj == null)
				{
					return;
				}
				Credential cred = null;
				// Datacenters pass no parent credential to the dialog; every other object passes
				// its parent's.
				if (!(obj is Interfaces.Datacenter))
				{
					cred = obj.GetParentCredential();
				}
				var addDialog = new AddEditObjectDialog(true, cred);
				addDialog.Text = Resources.EditText;
				var dc = obj as Interfaces.Datacenter;
				if (dc != null)
				{
					addDialog.ObjectName = dc.Name;
				}
				else
				{
					addDialog.LabelName = Resources.AddressLabel;
					// A cluster always shows its Address; any other non-datacenter object shows
					// ObjectName, or Address when ObjectName is null.
					addDialog.ObjectName = (obj is Interfaces.Cluster) ? obj.Address : (obj.ObjectName ?? obj.Address);
					addDialog.SetNameValidator(ObjectNameValidator);
				}
				addDialog.User = obj.Login;
				addDialog.Password = Secrets.Decrypt(obj.Password, true);

				if (addDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}

				using (new LorreTro.UI.WaitCursor())
				{
					var host = obj as Interfaces.Host;
					if (host != null)
					{
						// The watcher stays stopped until UpdateHost has saved the new
						// credentials.
						await _vmUpdateManager.StopWatcher(host);
						host.Update(string.Empty, addDialog.ObjectName, addDialog.User, Secrets.Encrypt(addDialog.Password, true));
					}
					else
					{
						if (obj is Interfaces.Cluster)
						{
							obj.Address = addDialog.ObjectName;
						}
						else if (obj is Interfaces.Datacenter)
						{
							obj.Name = addDialog.ObjectName;
						}
						obj.Login = addDialog.User;
						obj.Password = Secrets.Encrypt(addDialog.Password, true);
					}
					if (obj is Interfaces.Datacenter)
					{
						_vmUpdateManager.Info.UpdateDatacenter((Interfaces.Datacenter)obj);
					}
					else if (obj is Interfaces.Cluster)
					{
						_vmUpdateManager.Info.UpdateCluster((Interfaces.Cluster)obj);
					}
					else if (host != null)
					{
						_vmUpdateManager.Info.UpdateHost(host);
						await _vmUpdateManager.StartWatcher(host);
					}
					else
					{
						// The catch block below logs this error and shows it to the user.
						throw new NotSupportedException("Unknown object type");
					}

					await RefreshObjects(resetData: false);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				MessageBox.Show(ErrorHelper.GetErrorMessage(ex, "Error:"), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		
		private async void _vmUpdateManager_HostUpdated(object sender, EventArgs e)
		{
			// Events that arrive while _refreshingList is set are dropped, not queued.
			if (_refreshingList)
			{
				return;
			}
			await RefreshObjects(resetData: false).ConfigureAwait(false);
		}

		
	}
}
