using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager
{
	/// <summary>
	/// The options kept in the roaming settings: the VM console, cluster node paths, the template
	/// libraries, and the mail notices (licensed editions only).
	/// </summary>
	public class OptionsDialog : Form
	{
		private readonly ApplicationDataContainer _settings = ApplicationData.Current.RoamingSettings;
		/// <summary>Writes each control's value to its setting on OK.</summary>
		private readonly List<Action> _save = new List<Action>();

		public OptionsDialog(bool isFree, IHyperVManager hvManager)
		{
			Text = "Options";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(520, 440);

			var tabs = new TabControl { Location = new Point(12, 12), Size = new Size(496, 386) };
			var general = AddPage(tabs, "General");
			AddCheck(general, SettingNames.UseVmConsole, "Connect to VMs with the built-in console", hvManager.UseVmConsole);
			AddCheck(general, SettingNames.GuestConsoleSmartSizing, "Scale the VM console to its window", _settings.GetValueOrDefault(SettingNames.GuestConsoleSmartSizing, false));
			AddCheck(general, SettingNames.GeneralIgnoreDefaultPathOnClusterNode, "Ignore the host's default paths on cluster nodes", hvManager.IgnoreDefaultPathOnClusterNode);
			AddText(general, SettingNames.TemplateLibraryDir, "VM template library:");
			AddText(general, SettingNames.VhdTemplateLibraryDir, "VHD template library:");
			AddText(general, SettingNames.IsoTemplateLibraryDir, "ISO template library:");

			var mail = AddPage(tabs, "Notifications");
			mail.Enabled = !isFree;
			AddCheck(mail, SettingNames.NotificationsEnabled, "Send notices by mail", _settings.GetValueOrDefault(SettingNames.NotificationsEnabled, false));
			AddText(mail, SettingNames.SmtpServerAddress, "SMTP server:");
			var port = AddText(mail, SettingNames.SmtpServerPort, "Port:", _settings.GetValueOrDefault(SettingNames.SmtpServerPort, 25).ToString(), false);
			_save.Add(() => _settings.Values[SettingNames.SmtpServerPort] = int.TryParse(port.Text, out var value) ? value : 25);
			AddCheck(mail, SettingNames.SmtpSsl, "Use SSL", _settings.GetValueOrDefault(SettingNames.SmtpSsl, false));
			AddCheck(mail, SettingNames.SmtpAuthentication, "The server requires authentication", _settings.GetValueOrDefault(SettingNames.SmtpAuthentication, false));
			AddText(mail, SettingNames.SmtpUserName, "User name:");
			var password = AddText(mail, SettingNames.SmtpPassword, "Password:", DecryptPassword(), false);
			password.UseSystemPasswordChar = true;
			_save.Add(() => _settings.Values[SettingNames.SmtpPassword] = Secrets.Encrypt(password.Text, true));
			AddText(mail, SettingNames.SmtpSender, "Sender:");
			AddText(mail, SettingNames.SmtpRecipients, "Recipients:");
			AddCheck(mail, NotificationsConst.MaxUsageThresholReached, "Notify when a usage threshold is reached", false);
			AddCheck(mail, NotificationsConst.MinAvailableThresholdReached, "Notify when free resources fall below a threshold", false);
			AddCheck(mail, NotificationsConst.VmHangDetected, "Notify when a VM hangs", false);
			AddCheck(mail, NotificationsConst.HostMaintenanceStatusChanged, "Notify when a host enters or leaves maintenance", false);
			AddCheck(mail, NotificationsConst.VmHealthAlertDetected, "Notify of VM health alerts", false);

			var buttonOk = new Button { Text = "OK", Location = new Point(352, 408), Size = new Size(75, 23) };
			var buttonCancel = new Button { Text = "Cancel", Location = new Point(433, 408), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			buttonOk.Click += ButtonOkClick;
			Controls.AddRange(new Control[] { tabs, buttonOk, buttonCancel });
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
		}

		private static FlowLayoutPanel AddPage(TabControl tabs, string text)
		{
			var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(6) };
			var page = new TabPage(text);
			page.Controls.Add(panel);
			tabs.TabPages.Add(page);
			return panel;
		}

		private void AddCheck(Control page, string key, string text, bool value)
		{
			var check = new CheckBox { Text = text, Checked = _settings.GetValueOrDefault(key, value), AutoSize = true, Name = key };
			page.Controls.Add(check);
			_save.Add(() => _settings.Values[key] = check.Checked);
		}

		private TextBox AddText(Control page, string key, string label, string value = null, bool save = true)
		{
			var text = new TextBox { Text = value ?? _settings.GetValueOrDefault(key, string.Empty), Width = 440, Name = key };
			page.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(3, 6, 3, 0) });
			page.Controls.Add(text);
			if (save)
				_save.Add(() => _settings.Values[key] = text.Text.Trim());
			return text;
		}

		private string DecryptPassword()
		{
			try
			{
				return Secrets.Decrypt(_settings.GetValueOrDefault(SettingNames.SmtpPassword, string.Empty), true) ?? string.Empty;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		private void ButtonOkClick(object sender, EventArgs e)
		{
			foreach (var save in _save)
				save();
			_settings.Save();
			DialogResult = DialogResult.OK;
		}
	}
}
