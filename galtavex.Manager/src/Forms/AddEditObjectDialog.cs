using System;
using System.Drawing;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.WMI;
using LorreTro.WMI.Discovery;

namespace LorreTro.Manager
{
	/// <summary>
	/// Asks for the name of a datacenter, or the name or address of a host or cluster (several may
	/// be given, separated by ';' or ','), with the login and password to reach it. Adding starts
	/// from the credential of the object above (the datacenter).
	/// </summary>
	public class AddEditObjectDialog : Form
	{
		private readonly Label _labelName;
		private readonly TextBox _textName;
		private readonly TextBox _textUser;
		private readonly TextBox _textPassword;
		private Func<string, string> _nameValidator;

		public AddEditObjectDialog(bool edit, Credential credential, DiscoveryObjectType? objectType = null)
		{
			Text = edit ? "Edit" : "Add";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 150);

			_labelName = new Label { Location = new Point(12, 12), Size = new Size(396, 16) };
			_labelName.Text = objectType == DiscoveryObjectType.Cluster ? "Cluster name or IP address:"
				: objectType == DiscoveryObjectType.Host ? "Host name or IP address:" : "Name:";
			_textName = new TextBox { Location = new Point(12, 30), Size = new Size(396, 20), Name = "textName" };
			var labelUser = new Label { Text = "User name:", Location = new Point(12, 62), Size = new Size(100, 16) };
			_textUser = new TextBox { Location = new Point(120, 60), Size = new Size(288, 20), Name = "textUser" };
			var labelPassword = new Label { Text = "Password:", Location = new Point(12, 90), Size = new Size(100, 16) };
			_textPassword = new TextBox { Location = new Point(120, 88), Size = new Size(288, 20), UseSystemPasswordChar = true, Name = "textPassword" };
			var buttonOk = new Button { Text = "OK", Location = new Point(252, 118), Size = new Size(75, 23) };
			var buttonCancel = new Button { Text = "Cancel", Location = new Point(333, 118), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			buttonOk.Click += ButtonOkClick;
			Controls.AddRange(new Control[] { _labelName, _textName, labelUser, _textUser, labelPassword, _textPassword, buttonOk, buttonCancel });
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;

			if (credential != null)
			{
				User = credential.Login;
				Password = credential.SecurePassword?.ToUnsecureString();
			}
		}

		public string LabelName
		{
			get { return _labelName.Text; }
			set { _labelName.Text = value; }
		}

		public string ObjectName
		{
			get { return _textName.Text.Trim(); }
			set { _textName.Text = value; }
		}

		public string User
		{
			get { return _textUser.Text.Trim(); }
			set { _textUser.Text = value; }
		}

		public string Password
		{
			get { return _textPassword.Text; }
			set { _textPassword.Text = value; }
		}

		/// <summary>
		/// Checks the name on OK: the validator gives the error to show, or null when it is valid.
		/// </summary>
		public void SetNameValidator(Func<string, string> validator)
		{
			_nameValidator = validator;
		}

		private void ButtonOkClick(object sender, EventArgs e)
		{
			var error = ObjectName.Length == 0 ? "Enter a name." : _nameValidator?.Invoke(ObjectName);
			if (error != null)
			{
				MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				_textName.Focus();
				return;
			}

			DialogResult = DialogResult.OK;
		}
	}
}
