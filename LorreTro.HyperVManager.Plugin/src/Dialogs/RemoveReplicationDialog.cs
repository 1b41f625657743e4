using System.Windows.Forms;
using LorreTro.Virtualization.Replication;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Which replication relationship of a VM is removed.
    /// </summary>
    public enum SelectedExtendedReplicaType
    {
        Main,
        Extended,
        All
    }

    /// <summary>
    /// Asks which relationship of a VM with an extended replica is removed: the main one, the
    /// extended one, or both.
    /// </summary>
    public class RemoveReplicationDialog : Form
    {
        private Label labelText;
        private RadioButton radioButtonMain;
        private RadioButton radioButtonExtended;
        private RadioButton radioButtonAll;
        private Button buttonOk;
        private Button buttonCancel;

        public RemoveReplicationDialog(VmReplicationInfo replicationInfo)
        {
            InitializeComponent();
            radioButtonExtended.Text = string.Format("The extended replication (to {0})", replicationInfo.ExtendedReplica?.Settings.RecoveryConnectionPoint);
        }

        public SelectedExtendedReplicaType SelectedType =>
            radioButtonAll.Checked ? SelectedExtendedReplicaType.All
            : radioButtonExtended.Checked ? SelectedExtendedReplicaType.Extended
            : SelectedExtendedReplicaType.Main;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelText = new Label { Location = new System.Drawing.Point(12, 9), Size = new System.Drawing.Size(360, 20), Name = "labelText", Text = "Remove:" };
            this.radioButtonMain = new RadioButton { Location = new System.Drawing.Point(12, 32), Size = new System.Drawing.Size(360, 20), Name = "radioButtonMain", Text = "The replication", Checked = true, TabIndex = 0 };
            this.radioButtonExtended = new RadioButton { Location = new System.Drawing.Point(12, 56), Size = new System.Drawing.Size(360, 20), Name = "radioButtonExtended", TabIndex = 1 };
            this.radioButtonAll = new RadioButton { Location = new System.Drawing.Point(12, 80), Size = new System.Drawing.Size(360, 20), Name = "radioButtonAll", Text = "Both", TabIndex = 2 };
            this.buttonOk = new Button { Location = new System.Drawing.Point(216, 112), Size = new System.Drawing.Size(75, 23), Name = "buttonOk", Text = "Remove", DialogResult = DialogResult.OK, TabIndex = 3 };
            this.buttonCancel = new Button { Location = new System.Drawing.Point(297, 112), Size = new System.Drawing.Size(75, 23), Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, TabIndex = 4 };
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 147);
            this.Controls.AddRange(new Control[] { this.labelText, this.radioButtonMain, this.radioButtonExtended, this.radioButtonAll, this.buttonOk, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemoveReplicationDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Remove Replication";
        }

        #endregion
    }
}
