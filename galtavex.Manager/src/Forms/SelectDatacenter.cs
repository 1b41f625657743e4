using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;

namespace LorreTro.Manager
{
	/// <summary>
	/// Lets the user pick one of the given datacenters.
	/// </summary>
	public class SelectDatacenter : Form
	{
		private readonly ListBox _list;

		public SelectDatacenter(IEnumerable<Datacenter> datacenters)
		{
			Text = "Select Datacenter";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 250);

			_list = new ListBox { Location = new Point(12, 12), Size = new Size(276, 196), Name = "listDatacenters" };
			_list.Items.AddRange(datacenters.OrderBy(dc => dc.Name).Cast<object>().ToArray());
			if (_list.Items.Count > 0)
				_list.SelectedIndex = 0;
			var buttonOk = new Button { Text = "OK", Location = new Point(132, 218), Size = new Size(75, 23), DialogResult = DialogResult.OK };
			var buttonCancel = new Button { Text = "Cancel", Location = new Point(213, 218), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			_list.DoubleClick += (s, e) => { if (SelectedDatacenter != null) DialogResult = DialogResult.OK; };
			Controls.AddRange(new Control[] { _list, buttonOk, buttonCancel });
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
		}

		public Datacenter SelectedDatacenter
		{
			get { return (Datacenter)_list.SelectedItem; }
			set { _list.SelectedItem = value; }
		}

		/// <summary>Another name of SelectedDatacenter.</summary>
		public Datacenter Item => SelectedDatacenter;
	}
}
