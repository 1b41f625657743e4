/*
 * Shows a dialog for an unplanned failover of a replica machine. The load handler fills the combo
 * box with a latest-point entry and the manager's recovery points. The click handler finds the
 * primary host among all hosts the manager knows and reads the primary machine's state, then calls
 * the failover with the selected point only if that machine is powered off. A Success return code
 * leads to starting the replica and closing with OK. Any thrown exception is shown and logged, and
 * the form is enabled again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

using log4net;

namespace LorreTro.HyperVManager.Plugin
{
	/// <summary>
	/// Fails over to the replica only if the primary host is reachable and its machine is off, then
	/// starts the replica.
	/// </summary>
	public class UnplannedFailover : Form
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly VMInfo _vmInfo;
		private readonly IHyperVManager _hvManager;
		private readonly VmReplicationInfo _replicaInfo;

		private Label label1;
		private Label label2;
		private Label label3;
		private Label label4;
		private ComboBox comboBoxPoints;
		private Button buttonFailOver;
		private Button buttonCancel;
		private System.ComponentModel.IContainer components = null;

		public UnplannedFailover(VMInfo vmInfo, VmReplicationInfo replicaInfo, IHyperVManager hvManager)
		{
			_vmInfo = vmInfo;
			_hvManager = hvManager;
			_replicaInfo = replicaInfo;
			InitializeComponent();
			// This is set after InitializeComponent so the designer's placeholder title does not
			// replace it.
			Text = String.Format(@"Initiate Failover for '{0}'", _vmInfo.VmName);
		}

		/// <summary>
		/// Sealed so the virtual call made by the constructor's Text assignment cannot reach an
		/// override; the attribute silences the analyzer warning for that call.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public sealed override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}

		private void UnplannedFailover_Load(object sender, EventArgs e)
		{
			// Index 0 is always this string, so SelectedIndex = 0 stays valid even when no
			// recovery points are returned.
			comboBoxPoints.Items.Add(String.Format("Latest Recovery Point - ({0})",_replicaInfo.LastReplicationTime));
			var points = _hvManager.GetReplicationRecoveryPoints(_vmInfo);
			foreach (ReplicationRecoveryPoint p in points)
			{
				comboBoxPoints.Items.Add(p);
			}
			comboBoxPoints.SelectedIndex = 0;
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private async void buttonFailOver_Click(object sender, EventArgs e)
		{
			// This disables the whole form, Cancel included, until the awaits finish; only the
			// catch block enables it again, since success closes the form.
			Enabled = false;
			try
			{
				using (new WaitCursor())
				{
					// The hosts are materialized once, so the search below runs over one fixed
					// sequence.
					var allHosts = _hvManager.Info.GetAllHosts().ToArray();

					// The primary host must be available, have no recorded connection error, and
					// match the configured connection point by FQDN, ignoring case.
					var primaryServer = allHosts.FirstOrDefault(p => p.IsAvailable()
						&& p.LastConnectionError == null
						&& p.FqdnName.Equals(_replicaInfo.Settings.PrimaryConnectionPoint, StringComparison.OrdinalIgnoreCase));

					if (primaryServer == null)
						throw new Exception(String.Format("The primary server '{0}' was not found in the list of the hosts.",_replicaInfo.Settings.PrimaryConnectionPoint));

					// Both checks throw before the failover call, so a missing host or a running
					// primary leaves the replica untouched.
					var primaryVm = _hvManager.GetVmInfo(primaryServer, _vmInfo.VmId);
					if (!primaryVm.State.IsPowerOff())
						throw new Exception("The Primary Virtual Machine at Primary Server site must be turned off before you can use the Unplanned Failover.");

                    // For the first entry the as-cast yields null, so null is passed when the
                    // latest point is chosen.
                    var result = await _hvManager.InitiateFailoverAsync(_vmInfo,comboBoxPoints.SelectedItem as ReplicationRecoveryPoint);
                    // Any return code other than Success skips the start and is reported as an
                    // error, leaving the dialog open.
                    if (result.WmiReturnCode == WmiReturnCode.Success)
                    {
                        // This starts the machine the dialog was opened for, on its own host, not
                        // the primary found above.
                        await _hvManager.StartVmAsync(_vmInfo.Host, _vmInfo.VmId);
                    }
                    else
                        throw new Exception(String.Format("The failover failed with return code '{0}'.", result.WmiReturnCode));
                    DialogResult = DialogResult.OK;
					Close();
				}
			}
			catch (Exception x)
			{
				// The error box is modal; logging and re-enabling follow once it is dismissed, and
				// the combo box selection stays in place for a retry.
				MessageBox.Show(x.Message, ProductInfo.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				Log.Error(x);
				Enabled = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Enter triggers the failover click through AcceptButton and Escape the Cancel button
		/// through CancelButton; the dialog has a fixed size and no maximize box.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.label2 = new Label();
			this.label3 = new Label();
			this.label4 = new Label();
			this.comboBoxPoints = new ComboBox();
			this.buttonFailOver = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new Point(12, 11);
			this.label1.Name = "label1";
			this.label1.Size = new Size(501, 28);
			this.label1.TabIndex = 0;
			this.label1.Text = "Do not proceed with this task unless the primary virtual machine has failed. Because this Replica virtual machine might not have the latest replicated data, data loss may result.";
			// 
			// label2
			// 
			this.label2.Location = new Point(12, 49);
			this.label2.Name = "label2";
			this.label2.Size = new Size(501, 28);
			this.label2.TabIndex = 0;
			this.label2.Text = "If this is a planned failover, click Cancel and use the Planned Failover task on the primary virtual machine.";
			// 
			// label3
			// 
			this.label3.Location = new Point(12, 91);
			this.label3.Name = "label3";
			this.label3.Size = new Size(501, 37);
			this.label3.TabIndex = 0;
			this.label3.Text = "If this is an unplanned failover, you can bring this Replica virtual machine online by specifying a recovery snapshot, and then clicking Fail Over.";
			// 
			// label4
			// 
			this.label4.Location = new Point(12, 129);
			this.label4.Name = "label4";
			this.label4.Size = new Size(269, 22);
			this.label4.TabIndex = 0;
			this.label4.Text = "Specify the recovery point to use:";
			// 
			// comboBoxPoints
			// 
			this.comboBoxPoints.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxPoints.FormattingEnabled = true;
			this.comboBoxPoints.Location = new Point(15, 154);
			this.comboBoxPoints.Name = "comboBoxPoints";
			this.comboBoxPoints.Size = new Size(498, 21);
			this.comboBoxPoints.TabIndex = 1;
			// 
			// buttonFailOver
			// 
			this.buttonFailOver.Location = new Point(357, 184);
			this.buttonFailOver.Name = "buttonFailOver";
			this.buttonFailOver.Size = new Size(75, 23);
			this.buttonFailOver.TabIndex = 2;
			this.buttonFailOver.Text = "Fail Over";
			this.buttonFailOver.UseVisualStyleBackColor = true;
			this.buttonFailOver.Click += new EventHandler(this.buttonFailOver_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(438, 184);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
			// 
			// UnplannedFailover
			// 
			this.AcceptButton = this.buttonFailOver;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(525, 217);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonFailOver);
			this.Controls.Add(this.comboBoxPoints);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "UnplannedFailover";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "UnplannedFailover";
			this.Load += new EventHandler(this.UnplannedFailover_Load);
			this.ResumeLayout(false);
		}
	}
}
