/*
 * Shows a dialog that builds and starts a test machine from a replica's recovery point. The load
 * handler fills the combo box with a latest-point entry followed by the manager's recovery points,
 * and the click handler sends the selection back to the manager. On success the new machine is
 * started and the dialog closes with OK. Any exception is shown, logged and re-enables the form
 * for another try.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Replication;

using log4net;


namespace LorreTro.HyperVManager.Plugin
{
	/// <summary>
	/// Builds a test machine from the chosen recovery point and starts it.
	/// </summary>
	public class TestFailover : Form
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly VMInfo _vmInfo;
		private readonly IHyperVManager _hvManager;
		private readonly VmReplicationInfo _replicaInfo;

		private Button buttonCancel;
		private Button buttonFailOver;
		private ComboBox comboBoxPoints;
		private Label label4;
		private Label label1;
		private System.ComponentModel.IContainer components = null;

		public TestFailover(VMInfo vmInfo, VmReplicationInfo replicaInfo, IHyperVManager hvManager)
		{
			_vmInfo = vmInfo;
			_hvManager = hvManager;
			_replicaInfo = replicaInfo;
			InitializeComponent();
			// This runs after InitializeComponent, which sets Text to the form name; in the
			// reverse order that placeholder would replace this title.
			Text = String.Format(@"Test Failover for '{0}'", _vmInfo.VmName);
		}

		/// <summary>
		/// Sealed, so the assignment in the constructor cannot reach a subclass override.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public sealed override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void TestFailover_Load(object sender, EventArgs e)
		{
			// Index 0 is always this string, so SelectedIndex = 0 stays valid even when no
			// recovery points are returned.
			comboBoxPoints.Items.Add(String.Format("Latest Recovery Point - ({0})",_replicaInfo.LastReplicationTime));
			var points = _hvManager.GetReplicationRecoveryPoints(_vmInfo);
			foreach (ReplicationRecoveryPoint p in points)
				comboBoxPoints.Items.Add(p);
			comboBoxPoints.SelectedIndex = 0;
		}

		private async void buttonFailOver_Click(object sender, EventArgs e)
		{
			// Blocks a second click while the await runs. It is re-enabled only on failure,
			// because success closes the form.
			Enabled = false;
			try
			{
				// The WaitCursor is disposed when this block exits, whether through Close or
				// through an exception thrown inside it.
				using (new WaitCursor())
				{
					// For the first entry the as-cast yields null, so null is passed when the
					// latest point is chosen.
					var test = await _hvManager.TestReplicaSystemAsync(_vmInfo,comboBoxPoints.SelectedItem as ReplicationRecoveryPoint);
					if (test != null)
					{
						// A null result skips the start and is reported as an error, leaving the dialog open.
						await _hvManager.StartVmAsync(test.Host, test.VmId);
					}
					else
						throw new Exception("The test failover failed.");
					DialogResult = DialogResult.OK;
					Close();
				}
			}
			catch (Exception x)
			{
				// MessageBox.Show is modal, so logging and re-enabling happen only after the user
				// dismisses the error box.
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
		/// Layout is suspended while the controls are built and resumed once at the end;
		/// AcceptButton and CancelButton below map Enter to the test click and Escape to Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonCancel = new Button();
			this.buttonFailOver = new Button();
			this.comboBoxPoints = new ComboBox();
			this.label4 = new Label();
			this.label1 = new Label();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(438, 104);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
			// 
			// buttonFailOver
			// 
			this.buttonFailOver.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.buttonFailOver.Location = new Point(351, 104);
			this.buttonFailOver.Name = "buttonFailOver";
			this.buttonFailOver.Size = new Size(81, 23);
			this.buttonFailOver.TabIndex = 6;
			this.buttonFailOver.Text = "Test Failover";
			this.buttonFailOver.UseVisualStyleBackColor = true;
			this.buttonFailOver.Click += new EventHandler(this.buttonFailOver_Click);
			// 
			// comboBoxPoints
			// 
			this.comboBoxPoints.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.comboBoxPoints.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxPoints.FormattingEnabled = true;
			this.comboBoxPoints.Location = new Point(15, 74);
			this.comboBoxPoints.Name = "comboBoxPoints";
			this.comboBoxPoints.Size = new Size(498, 21);
			this.comboBoxPoints.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.label4.Location = new Point(12, 49);
			this.label4.Name = "label4";
			this.label4.Size = new Size(501, 22);
			this.label4.TabIndex = 4;
			this.label4.Text = "Use this recovery point to create the virtual machine to test failover:";
			// 
			// label1
			// 
			this.label1.Location = new Point(12, 11);
			this.label1.Name = "label1";
			this.label1.Size = new Size(501, 31);
			this.label1.TabIndex = 4;
			this.label1.Text = "You can create a separate virtual machine to verify that a recovery point is able to start successfully, and that the virtual machine is running correctly.";
			// 
			// TestFailover
			// 
			this.AcceptButton = this.buttonFailOver;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(525, 137);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonFailOver);
			this.Controls.Add(this.comboBoxPoints);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label4);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "TestFailover";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "TestFailover";
			this.Load += new EventHandler(this.TestFailover_Load);
			this.ResumeLayout(false);
		}
	}
}
