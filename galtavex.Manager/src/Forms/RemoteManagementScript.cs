using System;
using System.Drawing;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;

namespace LorreTro.Manager
{
	/// <summary>
	/// Shows the commands that let this console manage a Hyper-V host remotely: the ones to run on
	/// the host (PowerShell remoting, the WMI and remote management firewall rules) and the one to run
	/// here (the host among the WinRM client's trusted hosts).
	/// </summary>
	public class RemoteManagementScript : Form
	{
		private readonly TextBox _textScript;

		public RemoteManagementScript(Host host)
		{
			Text = string.Format("Enable Remote Management of '{0}'", host);
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(640, 320);

			_textScript = new TextBox
			{
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Both,
				WordWrap = false,
				Font = new Font(FontFamily.GenericMonospace, 9f),
				Location = new Point(12, 12),
				Size = new Size(616, 266),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
				Text = GetScript(host.Address)
			};
			var buttonCopy = new Button { Text = "Copy", Location = new Point(472, 288), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var buttonClose = new Button { Text = "Close", Location = new Point(553, 288), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
			buttonCopy.Click += (s, e) => Clipboard.SetText(_textScript.Text);
			Controls.AddRange(new Control[] { _textScript, buttonCopy, buttonClose });
			CancelButton = buttonClose;
		}

		internal static string GetScript(string hostAddress)
		{
			var nl = Environment.NewLine;
			return "# On the Hyper-V host, in an elevated PowerShell:" + nl +
				"Enable-PSRemoting -Force" + nl +
				"Set-NetFirewallRule -DisplayGroup 'Windows Management Instrumentation (WMI)' -Enabled True" + nl +
				"Set-NetFirewallRule -DisplayGroup 'Windows Remote Management' -Enabled True" + nl +
				"Set-NetFirewallRule -DisplayGroup 'Remote Service Management' -Enabled True" + nl + nl +
				"# On this computer, in an elevated PowerShell:" + nl +
				string.Format("Set-Item WSMan:\\localhost\\Client\\TrustedHosts -Value '{0}' -Concatenate -Force", hostAddress) + nl;
		}
	}
}
