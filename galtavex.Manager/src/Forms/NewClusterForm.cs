using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.PSAdapter;
using LorreTro.UI;
using log4net;

namespace LorreTro.Manager
{
	/// <summary>
	/// Creates a failover cluster of the given nodes (New-Cluster) and adds it to the datacenter.
	/// </summary>
	public class NewClusterForm : Form
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(NewClusterForm));

		private readonly IHyperVManager _hvManager;
		private readonly Datacenter _datacenter;
		private readonly TextBox _textName;
		private readonly TextBox _textNodes;
		private readonly TextBox _textAddress;
		private readonly CheckBox _checkNoStorage;
		private readonly Button _buttonCreate;

		public NewClusterForm(Form owner, IHyperVManager hvManager, Datacenter datacenter)
		{
			_hvManager = hvManager;
			_datacenter = datacenter;
			Owner = owner;
			Text = "New Cluster";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 200);

			_textName = AddRow("Cluster name:", 12);
			_textNodes = AddRow("Nodes (separated by ','):", 44);
			_textAddress = AddRow("Static IP address:", 76);
			_checkNoStorage = new CheckBox { Text = "Do not add eligible storage", Location = new Point(160, 106), Size = new Size(248, 20) };
			_buttonCreate = new Button { Text = "Create", Location = new Point(252, 166), Size = new Size(75, 23) };
			var buttonCancel = new Button { Text = "Cancel", Location = new Point(333, 166), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			_buttonCreate.Click += ButtonCreateClick;
			Controls.AddRange(new Control[] { _checkNoStorage, _buttonCreate, buttonCancel });
			AcceptButton = _buttonCreate;
			CancelButton = buttonCancel;
		}

		private TextBox AddRow(string label, int top)
		{
			var textBox = new TextBox { Location = new Point(160, top), Size = new Size(248, 20) };
			Controls.Add(new Label { Text = label, Location = new Point(12, top + 2), Size = new Size(146, 16) });
			Controls.Add(textBox);
			return textBox;
		}

		private async void ButtonCreateClick(object sender, EventArgs e)
		{
			var name = _textName.Text.Trim();
			var nodes = _textNodes.Text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).Where(n => n.Length > 0).ToArray();
			if (name.Length == 0 || nodes.Length == 0)
			{
				MessageBox.Show(this, "Enter the cluster name and its nodes.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			_buttonCreate.Enabled = false;
			try
			{
				using (new WaitCursor())
				using (var helper = new ClusterHelper())
				{
					var address = _textAddress.Text.Trim();
					await helper.NewCluster(name, nodes, null, _checkNoStorage.Checked, address.Length == 0 ? null : address);

					var cluster = new Cluster { Address = name, Login = _datacenter.Login, Password = _datacenter.Password, DatacenterId = _datacenter.Id };
					var identity = await _hvManager.CheckClusterNameAsync(cluster);
					cluster.Address = identity.Item1 ?? name;
					cluster.Id = identity.Item2 == Guid.Empty ? Guid.NewGuid() : identity.Item2;
					_hvManager.Info.AddCluster(cluster);
				}
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				Log.Error("New cluster failed", ex);
				MessageBox.Show(this, ErrorHelper.GetErrorMessage(ex, "New cluster failed:"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				_buttonCreate.Enabled = true;
			}
		}
	}
}
