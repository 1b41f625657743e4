using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.UI;
using log4net;

namespace LorreTro.Manager
{
	/// <summary>
	/// Aligns the Hyper-V settings of other hosts with those of one host: the default folders of
	/// VMs and virtual disks, enhanced session mode and NUMA spanning of its Virtual Machine
	/// Management service are given to the hosts the user checks.
	/// </summary>
	public class VmService : Form
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(VmService));

		private readonly IHyperVManager _hvManager;
		private readonly Host _host;
		private readonly Label _labelSettings;
		private readonly CheckedListBox _listHosts;
		private readonly Button _buttonApply;

		public VmService(IHyperVManager hvManager, Host host, Host[] hosts)
		{
			_hvManager = hvManager;
			_host = host;
			Text = string.Format("Align Hyper-V Settings of '{0}'", host);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(460, 330);

			_labelSettings = new Label { Location = new Point(12, 12), Size = new Size(436, 80), Text = "Reading the settings..." };
			var labelHosts = new Label { Location = new Point(12, 96), Size = new Size(436, 16), Text = "Give them to the hosts:" };
			_listHosts = new CheckedListBox { Location = new Point(12, 114), Size = new Size(436, 170), CheckOnClick = true, Name = "listHosts" };
			_listHosts.Items.AddRange(hosts.Cast<object>().ToArray());
			_buttonApply = new Button { Text = "Apply", Location = new Point(292, 296), Size = new Size(75, 23), Enabled = false };
			var buttonClose = new Button { Text = "Close", Location = new Point(373, 296), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			_buttonApply.Click += ButtonApplyClick;
			Load += VmServiceLoad;
			Controls.AddRange(new Control[] { _labelSettings, labelHosts, _listHosts, _buttonApply, buttonClose });
			CancelButton = buttonClose;
		}

		/// <summary>Some host took the settings.</summary>
		public bool ChangesApplied { get; private set; }

		private async void VmServiceLoad(object sender, EventArgs e)
		{
			try
			{
				var settings = await _hvManager.GetVmmsSettingsAsync(_host);
				_labelSettings.Text = string.Format("Virtual machines: {0}\nVirtual hard disks: {1}\nEnhanced session mode: {2}\nNUMA spanning: {3}",
					settings.DefaultExternalDataRoot, settings.DefaultVirtualHardDiskPath,
					settings.EnhancedSessionModeEnabled ? "on" : "off", settings.NumaSpanningEnabled ? "on" : "off");
				_buttonApply.Enabled = true;
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				_labelSettings.Text = ErrorHelper.GetErrorMessage(ex, "Error:");
			}
		}

		private async void ButtonApplyClick(object sender, EventArgs e)
		{
			_buttonApply.Enabled = false;
			using (new WaitCursor())
			{
				var source = await _hvManager.GetVmmsSettingsAsync(_host);
				foreach (var target in _listHosts.CheckedItems.Cast<Host>().ToList())
				{
					try
					{
						var settings = await _hvManager.GetVmmsSettingsAsync(target);
						settings.DefaultExternalDataRoot = source.DefaultExternalDataRoot;
						settings.DefaultVirtualHardDiskPath = source.DefaultVirtualHardDiskPath;
						settings.EnhancedSessionModeEnabled = source.EnhancedSessionModeEnabled;
						settings.NumaSpanningEnabled = source.NumaSpanningEnabled;
						await _hvManager.ModifyVmmsSettingsAsync(target, settings);
						ChangesApplied = true;
						_listHosts.SetItemChecked(_listHosts.Items.IndexOf(target), false);
					}
					catch (Exception ex)
					{
						Log.Error(ex);
						MessageBox.Show(this, ErrorHelper.GetErrorMessage(ex, string.Format("Host '{0}':", target)), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
			_buttonApply.Enabled = true;
		}
	}
}
