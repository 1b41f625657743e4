namespace LorreTro.HyperVManager.Plugin
{
    partial class ReplicationStatistics
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelReplicationHealthText = new System.Windows.Forms.Label();
            this.labelReplicationLatencyText = new System.Windows.Forms.Label();
            this.labelReplicationMissCountText = new System.Windows.Forms.Label();
            this.labelReplicationSizeText = new System.Windows.Forms.Label();
            this.labelReplicationSuccessCountText = new System.Windows.Forms.Label();
            this.labelStartStatisticTimeText = new System.Windows.Forms.Label();
            this.labelVssSnapshotFailureCountText = new System.Windows.Forms.Label();
            this.labelEndStatisticTimeText = new System.Windows.Forms.Label();
            this.labelMaxReplicationSizeText = new System.Windows.Forms.Label();
            this.labelLastTestFailoverTimeText = new System.Windows.Forms.Label();
            this.labelNetworkFailureCountText = new System.Windows.Forms.Label();
            this.labelMaxReplicationLatencyText = new System.Windows.Forms.Label();
            this.labelPendingReplicationSizeText = new System.Windows.Forms.Label();
            this.labelReplicationFailureCountText = new System.Windows.Forms.Label();
            this.labelVssSnapshotFailureCount = new System.Windows.Forms.Label();
            this.labelEndStatisticTime = new System.Windows.Forms.Label();
            this.labelLastTestFailoverTime = new System.Windows.Forms.Label();
            this.labelMaxReplicationLatency = new System.Windows.Forms.Label();
            this.labelMaxReplicationSize = new System.Windows.Forms.Label();
            this.labelNetworkFailureCount = new System.Windows.Forms.Label();
            this.labelPendingReplicationSize = new System.Windows.Forms.Label();
            this.labelReplicationFailureCount = new System.Windows.Forms.Label();
            this.labelReplicationLatency = new System.Windows.Forms.Label();
            this.labelReplicationHealth = new System.Windows.Forms.Label();
            this.labelReplicationMissCount = new System.Windows.Forms.Label();
            this.labelReplicationSize = new System.Windows.Forms.Label();
            this.labelReplicationSuccessCount = new System.Windows.Forms.Label();
            this.labelStartStatisticTime = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.labelReplicationStateText = new System.Windows.Forms.Label();
            this.labelReplicationState = new System.Windows.Forms.Label();
            this.labelReplicationModeText = new System.Windows.Forms.Label();
            this.labelReplicationMode = new System.Windows.Forms.Label();
            this.labelPrimaryConnectionPointText = new System.Windows.Forms.Label();
            this.labelPrimaryConnectionPoint = new System.Windows.Forms.Label();
            this.labelRecoveryConnectionPointText = new System.Windows.Forms.Label();
            this.labelRecoveryConnectionPoint = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageMain = new System.Windows.Forms.TabPage();
            this.tabPageExtended = new System.Windows.Forms.TabPage();
            this.labelExtNetworkFailureCount = new System.Windows.Forms.Label();
            this.labelExtVssSnapshotFailureCountText = new System.Windows.Forms.Label();
            this.labelExtRecoveryConnectionPoint = new System.Windows.Forms.Label();
            this.labelExtReplicationSize = new System.Windows.Forms.Label();
            this.labelExtPrimaryConnectionPoint = new System.Windows.Forms.Label();
            this.labelExtReplicationMissCount = new System.Windows.Forms.Label();
            this.labelExtReplicationMode = new System.Windows.Forms.Label();
            this.labelExtEndStatisticTimeText = new System.Windows.Forms.Label();
            this.labelExtReplicationState = new System.Windows.Forms.Label();
            this.labelExtReplicationHealth = new System.Windows.Forms.Label();
            this.labelExtStartStatisticTime = new System.Windows.Forms.Label();
            this.labelExtMaxReplicationSizeText = new System.Windows.Forms.Label();
            this.labelExtReplicationSuccessCount = new System.Windows.Forms.Label();
            this.labelExtRecoveryConnectionPointText = new System.Windows.Forms.Label();
            this.labelExtReplicationLatency = new System.Windows.Forms.Label();
            this.labelExtPrimaryConnectionPointText = new System.Windows.Forms.Label();
            this.labelExtLastTestFailoverTimeText = new System.Windows.Forms.Label();
            this.labelExtReplicationModeText = new System.Windows.Forms.Label();
            this.labelExtNetworkFailureCountText = new System.Windows.Forms.Label();
            this.labelExtReplicationStateText = new System.Windows.Forms.Label();
            this.labelExtMaxReplicationSize = new System.Windows.Forms.Label();
            this.labelExtStartStatisticTimeText = new System.Windows.Forms.Label();
            this.labelExtMaxReplicationLatencyText = new System.Windows.Forms.Label();
            this.labelExtReplicationSuccessCountText = new System.Windows.Forms.Label();
            this.labelExtVssSnapshotFailureCount = new System.Windows.Forms.Label();
            this.labelExtEndStatisticTime = new System.Windows.Forms.Label();
            this.labelExtReplicationFailureCount = new System.Windows.Forms.Label();
            this.labelExtMaxReplicationLatency = new System.Windows.Forms.Label();
            this.labelExtLastTestFailoverTime = new System.Windows.Forms.Label();
            this.labelExtPendingReplicationSize = new System.Windows.Forms.Label();
            this.labelExtReplicationHealthText = new System.Windows.Forms.Label();
            this.labelExtReplicationFailureCountText = new System.Windows.Forms.Label();
            this.labelExtReplicationLatencyText = new System.Windows.Forms.Label();
            this.labelExtPendingReplicationSizeText = new System.Windows.Forms.Label();
            this.labelExtReplicationMissCountText = new System.Windows.Forms.Label();
            this.labelExtReplicationSizeText = new System.Windows.Forms.Label();
            this.tabControl.SuspendLayout();
            this.tabPageMain.SuspendLayout();
            this.tabPageExtended.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelReplicationHealthText
            // 
            this.labelReplicationHealthText.AutoSize = true;
            this.labelReplicationHealthText.Location = new System.Drawing.Point(4, 63);
            this.labelReplicationHealthText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationHealthText.Name = "labelReplicationHealthText";
            this.labelReplicationHealthText.Size = new System.Drawing.Size(97, 13);
            this.labelReplicationHealthText.TabIndex = 0;
            this.labelReplicationHealthText.Text = "Replication Health:";
            // 
            // labelReplicationLatencyText
            // 
            this.labelReplicationLatencyText.AutoSize = true;
            this.labelReplicationLatencyText.Location = new System.Drawing.Point(4, 81);
            this.labelReplicationLatencyText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationLatencyText.Name = "labelReplicationLatencyText";
            this.labelReplicationLatencyText.Size = new System.Drawing.Size(100, 13);
            this.labelReplicationLatencyText.TabIndex = 0;
            this.labelReplicationLatencyText.Text = "Replication latency:";
            // 
            // labelReplicationMissCountText
            // 
            this.labelReplicationMissCountText.AutoSize = true;
            this.labelReplicationMissCountText.Location = new System.Drawing.Point(4, 95);
            this.labelReplicationMissCountText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationMissCountText.Name = "labelReplicationMissCountText";
            this.labelReplicationMissCountText.Size = new System.Drawing.Size(116, 13);
            this.labelReplicationMissCountText.TabIndex = 0;
            this.labelReplicationMissCountText.Text = "Replication miss count:";
            // 
            // labelReplicationSizeText
            // 
            this.labelReplicationSizeText.AutoSize = true;
            this.labelReplicationSizeText.Location = new System.Drawing.Point(4, 109);
            this.labelReplicationSizeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationSizeText.Name = "labelReplicationSizeText";
            this.labelReplicationSizeText.Size = new System.Drawing.Size(84, 13);
            this.labelReplicationSizeText.TabIndex = 0;
            this.labelReplicationSizeText.Text = "Replication size:";
            // 
            // labelReplicationSuccessCountText
            // 
            this.labelReplicationSuccessCountText.AutoSize = true;
            this.labelReplicationSuccessCountText.Location = new System.Drawing.Point(4, 123);
            this.labelReplicationSuccessCountText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationSuccessCountText.Name = "labelReplicationSuccessCountText";
            this.labelReplicationSuccessCountText.Size = new System.Drawing.Size(135, 13);
            this.labelReplicationSuccessCountText.TabIndex = 0;
            this.labelReplicationSuccessCountText.Text = "Replication success count:";
            // 
            // labelStartStatisticTimeText
            // 
            this.labelStartStatisticTimeText.AutoSize = true;
            this.labelStartStatisticTimeText.Location = new System.Drawing.Point(4, 238);
            this.labelStartStatisticTimeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStartStatisticTimeText.Name = "labelStartStatisticTimeText";
            this.labelStartStatisticTimeText.Size = new System.Drawing.Size(94, 13);
            this.labelStartStatisticTimeText.TabIndex = 0;
            this.labelStartStatisticTimeText.Text = "Start Statistic time:";
            // 
            // labelVssSnapshotFailureCountText
            // 
            this.labelVssSnapshotFailureCountText.AutoSize = true;
            this.labelVssSnapshotFailureCountText.Location = new System.Drawing.Point(4, 155);
            this.labelVssSnapshotFailureCountText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelVssSnapshotFailureCountText.Name = "labelVssSnapshotFailureCountText";
            this.labelVssSnapshotFailureCountText.Size = new System.Drawing.Size(138, 13);
            this.labelVssSnapshotFailureCountText.TabIndex = 0;
            this.labelVssSnapshotFailureCountText.Text = "VSS snapshot failure count:";
            // 
            // labelEndStatisticTimeText
            // 
            this.labelEndStatisticTimeText.AutoSize = true;
            this.labelEndStatisticTimeText.Location = new System.Drawing.Point(4, 252);
            this.labelEndStatisticTimeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelEndStatisticTimeText.Name = "labelEndStatisticTimeText";
            this.labelEndStatisticTimeText.Size = new System.Drawing.Size(91, 13);
            this.labelEndStatisticTimeText.TabIndex = 0;
            this.labelEndStatisticTimeText.Text = "End Statistic time:";
            // 
            // labelMaxReplicationSizeText
            // 
            this.labelMaxReplicationSizeText.AutoSize = true;
            this.labelMaxReplicationSizeText.Location = new System.Drawing.Point(4, 197);
            this.labelMaxReplicationSizeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelMaxReplicationSizeText.Name = "labelMaxReplicationSizeText";
            this.labelMaxReplicationSizeText.Size = new System.Drawing.Size(107, 13);
            this.labelMaxReplicationSizeText.TabIndex = 0;
            this.labelMaxReplicationSizeText.Text = "Max Replication size:";
            // 
            // labelLastTestFailoverTimeText
            // 
            this.labelLastTestFailoverTimeText.AutoSize = true;
            this.labelLastTestFailoverTimeText.Location = new System.Drawing.Point(4, 169);
            this.labelLastTestFailoverTimeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelLastTestFailoverTimeText.Name = "labelLastTestFailoverTimeText";
            this.labelLastTestFailoverTimeText.Size = new System.Drawing.Size(116, 13);
            this.labelLastTestFailoverTimeText.TabIndex = 0;
            this.labelLastTestFailoverTimeText.Text = "Last Test Failover time:";
            // 
            // labelNetworkFailureCountText
            // 
            this.labelNetworkFailureCountText.AutoSize = true;
            this.labelNetworkFailureCountText.Location = new System.Drawing.Point(4, 210);
            this.labelNetworkFailureCountText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelNetworkFailureCountText.Name = "labelNetworkFailureCountText";
            this.labelNetworkFailureCountText.Size = new System.Drawing.Size(111, 13);
            this.labelNetworkFailureCountText.TabIndex = 0;
            this.labelNetworkFailureCountText.Text = "Network failure count:";
            // 
            // labelMaxReplicationLatencyText
            // 
            this.labelMaxReplicationLatencyText.AutoSize = true;
            this.labelMaxReplicationLatencyText.Location = new System.Drawing.Point(4, 183);
            this.labelMaxReplicationLatencyText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelMaxReplicationLatencyText.Name = "labelMaxReplicationLatencyText";
            this.labelMaxReplicationLatencyText.Size = new System.Drawing.Size(123, 13);
            this.labelMaxReplicationLatencyText.TabIndex = 0;
            this.labelMaxReplicationLatencyText.Text = "Max Replication latency:";
            // 
            // labelPendingReplicationSizeText
            // 
            this.labelPendingReplicationSizeText.AutoSize = true;
            this.labelPendingReplicationSizeText.Location = new System.Drawing.Point(4, 224);
            this.labelPendingReplicationSizeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelPendingReplicationSizeText.Name = "labelPendingReplicationSizeText";
            this.labelPendingReplicationSizeText.Size = new System.Drawing.Size(126, 13);
            this.labelPendingReplicationSizeText.TabIndex = 0;
            this.labelPendingReplicationSizeText.Text = "Pending Replication size:";
            // 
            // labelReplicationFailureCountText
            // 
            this.labelReplicationFailureCountText.AutoSize = true;
            this.labelReplicationFailureCountText.Location = new System.Drawing.Point(4, 136);
            this.labelReplicationFailureCountText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationFailureCountText.Name = "labelReplicationFailureCountText";
            this.labelReplicationFailureCountText.Size = new System.Drawing.Size(124, 13);
            this.labelReplicationFailureCountText.TabIndex = 0;
            this.labelReplicationFailureCountText.Text = "Replication failure count:";
            // 
            // labelVssSnapshotFailureCount
            // 
            this.labelVssSnapshotFailureCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelVssSnapshotFailureCount.Location = new System.Drawing.Point(154, 155);
            this.labelVssSnapshotFailureCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelVssSnapshotFailureCount.Name = "labelVssSnapshotFailureCount";
            this.labelVssSnapshotFailureCount.Size = new System.Drawing.Size(288, 14);
            this.labelVssSnapshotFailureCount.TabIndex = 1;
            // 
            // labelEndStatisticTime
            // 
            this.labelEndStatisticTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelEndStatisticTime.Location = new System.Drawing.Point(154, 252);
            this.labelEndStatisticTime.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelEndStatisticTime.Name = "labelEndStatisticTime";
            this.labelEndStatisticTime.Size = new System.Drawing.Size(288, 14);
            this.labelEndStatisticTime.TabIndex = 1;
            // 
            // labelLastTestFailoverTime
            // 
            this.labelLastTestFailoverTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLastTestFailoverTime.Location = new System.Drawing.Point(154, 169);
            this.labelLastTestFailoverTime.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelLastTestFailoverTime.Name = "labelLastTestFailoverTime";
            this.labelLastTestFailoverTime.Size = new System.Drawing.Size(288, 14);
            this.labelLastTestFailoverTime.TabIndex = 1;
            // 
            // labelMaxReplicationLatency
            // 
            this.labelMaxReplicationLatency.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxReplicationLatency.Location = new System.Drawing.Point(154, 183);
            this.labelMaxReplicationLatency.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelMaxReplicationLatency.Name = "labelMaxReplicationLatency";
            this.labelMaxReplicationLatency.Size = new System.Drawing.Size(288, 14);
            this.labelMaxReplicationLatency.TabIndex = 1;
            // 
            // labelMaxReplicationSize
            // 
            this.labelMaxReplicationSize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxReplicationSize.Location = new System.Drawing.Point(154, 197);
            this.labelMaxReplicationSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelMaxReplicationSize.Name = "labelMaxReplicationSize";
            this.labelMaxReplicationSize.Size = new System.Drawing.Size(288, 14);
            this.labelMaxReplicationSize.TabIndex = 1;
            // 
            // labelNetworkFailureCount
            // 
            this.labelNetworkFailureCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNetworkFailureCount.Location = new System.Drawing.Point(154, 210);
            this.labelNetworkFailureCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelNetworkFailureCount.Name = "labelNetworkFailureCount";
            this.labelNetworkFailureCount.Size = new System.Drawing.Size(288, 14);
            this.labelNetworkFailureCount.TabIndex = 1;
            // 
            // labelPendingReplicationSize
            // 
            this.labelPendingReplicationSize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPendingReplicationSize.Location = new System.Drawing.Point(154, 224);
            this.labelPendingReplicationSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelPendingReplicationSize.Name = "labelPendingReplicationSize";
            this.labelPendingReplicationSize.Size = new System.Drawing.Size(288, 14);
            this.labelPendingReplicationSize.TabIndex = 1;
            // 
            // labelReplicationFailureCount
            // 
            this.labelReplicationFailureCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelReplicationFailureCount.Location = new System.Drawing.Point(154, 136);
            this.labelReplicationFailureCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationFailureCount.Name = "labelReplicationFailureCount";
            this.labelReplicationFailureCount.Size = new System.Drawing.Size(288, 14);
            this.labelReplicationFailureCount.TabIndex = 1;
            // 
            // labelReplicationLatency
            // 
            this.labelReplicationLatency.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelReplicationLatency.Location = new System.Drawing.Point(154, 81);
            this.labelReplicationLatency.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationLatency.Name = "labelReplicationLatency";
            this.labelReplicationLatency.Size = new System.Drawing.Size(288, 14);
            this.labelReplicationLatency.TabIndex = 1;
            // 
            // labelReplicationHealth
            // 
            this.labelReplicationHealth.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelReplicationHealth.Location = new System.Drawing.Point(154, 63);
            this.labelReplicationHealth.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationHealth.Name = "labelReplicationHealth";
            this.labelReplicationHealth.Size = new System.Drawing.Size(288, 14);
            this.labelReplicationHealth.TabIndex = 1;
            // 
            // labelReplicationMissCount
            // 
            this.labelReplicationMissCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelReplicationMissCount.Location = new System.Drawing.Point(154, 95);
            this.labelReplicationMissCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationMissCount.Name = "labelReplicationMissCount";
            this.labelReplicationMissCount.Size = new System.Drawing.Size(288, 14);
            this.labelReplicationMissCount.TabIndex = 1;
            // 
            // labelReplicationSize
            // 
            this.labelReplicationSize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelReplicationSize.Location = new System.Drawing.Point(154, 109);
            this.labelReplicationSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationSize.Name = "labelReplicationSize";
            this.labelReplicationSize.Size = new System.Drawing.Size(288, 14);
            this.labelReplicationSize.TabIndex = 1;
            // 
            // labelReplicationSuccessCount
            // 
            this.labelReplicationSuccessCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelReplicationSuccessCount.Location = new System.Drawing.Point(154, 123);
            this.labelReplicationSuccessCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationSuccessCount.Name = "labelReplicationSuccessCount";
            this.labelReplicationSuccessCount.Size = new System.Drawing.Size(288, 14);
            this.labelReplicationSuccessCount.TabIndex = 1;
            // 
            // labelStartStatisticTime
            // 
            this.labelStartStatisticTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelStartStatisticTime.Location = new System.Drawing.Point(154, 238);
            this.labelStartStatisticTime.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStartStatisticTime.Name = "labelStartStatisticTime";
            this.labelStartStatisticTime.Size = new System.Drawing.Size(288, 14);
            this.labelStartStatisticTime.TabIndex = 1;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(381, 318);
            this.buttonClose.Margin = new System.Windows.Forms.Padding(2);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(76, 23);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.button1_Click);
            // 
            // labelReplicationStateText
            // 
            this.labelReplicationStateText.AutoSize = true;
            this.labelReplicationStateText.Location = new System.Drawing.Point(4, 2);
            this.labelReplicationStateText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationStateText.Name = "labelReplicationStateText";
            this.labelReplicationStateText.Size = new System.Drawing.Size(91, 13);
            this.labelReplicationStateText.TabIndex = 0;
            this.labelReplicationStateText.Text = "Replication State:";
            // 
            // labelReplicationState
            // 
            this.labelReplicationState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelReplicationState.Location = new System.Drawing.Point(154, 2);
            this.labelReplicationState.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationState.Name = "labelReplicationState";
            this.labelReplicationState.Size = new System.Drawing.Size(288, 14);
            this.labelReplicationState.TabIndex = 1;
            // 
            // labelReplicationModeText
            // 
            this.labelReplicationModeText.AutoSize = true;
            this.labelReplicationModeText.Location = new System.Drawing.Point(4, 17);
            this.labelReplicationModeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationModeText.Name = "labelReplicationModeText";
            this.labelReplicationModeText.Size = new System.Drawing.Size(93, 13);
            this.labelReplicationModeText.TabIndex = 0;
            this.labelReplicationModeText.Text = "Replication Mode:";
            // 
            // labelReplicationMode
            // 
            this.labelReplicationMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelReplicationMode.Location = new System.Drawing.Point(154, 16);
            this.labelReplicationMode.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelReplicationMode.Name = "labelReplicationMode";
            this.labelReplicationMode.Size = new System.Drawing.Size(288, 14);
            this.labelReplicationMode.TabIndex = 1;
            // 
            // labelPrimaryConnectionPointText
            // 
            this.labelPrimaryConnectionPointText.AutoSize = true;
            this.labelPrimaryConnectionPointText.Location = new System.Drawing.Point(4, 35);
            this.labelPrimaryConnectionPointText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelPrimaryConnectionPointText.Name = "labelPrimaryConnectionPointText";
            this.labelPrimaryConnectionPointText.Size = new System.Drawing.Size(126, 13);
            this.labelPrimaryConnectionPointText.TabIndex = 0;
            this.labelPrimaryConnectionPointText.Text = "Primary connection point:";
            // 
            // labelPrimaryConnectionPoint
            // 
            this.labelPrimaryConnectionPoint.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPrimaryConnectionPoint.Location = new System.Drawing.Point(154, 34);
            this.labelPrimaryConnectionPoint.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelPrimaryConnectionPoint.Name = "labelPrimaryConnectionPoint";
            this.labelPrimaryConnectionPoint.Size = new System.Drawing.Size(288, 14);
            this.labelPrimaryConnectionPoint.TabIndex = 1;
            // 
            // labelRecoveryConnectionPointText
            // 
            this.labelRecoveryConnectionPointText.AutoSize = true;
            this.labelRecoveryConnectionPointText.Location = new System.Drawing.Point(4, 49);
            this.labelRecoveryConnectionPointText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelRecoveryConnectionPointText.Name = "labelRecoveryConnectionPointText";
            this.labelRecoveryConnectionPointText.Size = new System.Drawing.Size(138, 13);
            this.labelRecoveryConnectionPointText.TabIndex = 0;
            this.labelRecoveryConnectionPointText.Text = "Recovery connection point:";
            // 
            // labelRecoveryConnectionPoint
            // 
            this.labelRecoveryConnectionPoint.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelRecoveryConnectionPoint.Location = new System.Drawing.Point(154, 49);
            this.labelRecoveryConnectionPoint.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelRecoveryConnectionPoint.Name = "labelRecoveryConnectionPoint";
            this.labelRecoveryConnectionPoint.Size = new System.Drawing.Size(288, 14);
            this.labelRecoveryConnectionPoint.TabIndex = 1;
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.tabPageMain);
            this.tabControl.Controls.Add(this.tabPageExtended);
            this.tabControl.Location = new System.Drawing.Point(9, 10);
            this.tabControl.Margin = new System.Windows.Forms.Padding(2);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(452, 303);
            this.tabControl.TabIndex = 3;
            // 
            // tabPageMain
            // 
            this.tabPageMain.Controls.Add(this.labelNetworkFailureCount);
            this.tabPageMain.Controls.Add(this.labelVssSnapshotFailureCountText);
            this.tabPageMain.Controls.Add(this.labelRecoveryConnectionPoint);
            this.tabPageMain.Controls.Add(this.labelReplicationSize);
            this.tabPageMain.Controls.Add(this.labelPrimaryConnectionPoint);
            this.tabPageMain.Controls.Add(this.labelReplicationMissCount);
            this.tabPageMain.Controls.Add(this.labelReplicationMode);
            this.tabPageMain.Controls.Add(this.labelEndStatisticTimeText);
            this.tabPageMain.Controls.Add(this.labelReplicationState);
            this.tabPageMain.Controls.Add(this.labelReplicationHealth);
            this.tabPageMain.Controls.Add(this.labelStartStatisticTime);
            this.tabPageMain.Controls.Add(this.labelMaxReplicationSizeText);
            this.tabPageMain.Controls.Add(this.labelReplicationSuccessCount);
            this.tabPageMain.Controls.Add(this.labelRecoveryConnectionPointText);
            this.tabPageMain.Controls.Add(this.labelReplicationLatency);
            this.tabPageMain.Controls.Add(this.labelPrimaryConnectionPointText);
            this.tabPageMain.Controls.Add(this.labelLastTestFailoverTimeText);
            this.tabPageMain.Controls.Add(this.labelReplicationModeText);
            this.tabPageMain.Controls.Add(this.labelNetworkFailureCountText);
            this.tabPageMain.Controls.Add(this.labelReplicationStateText);
            this.tabPageMain.Controls.Add(this.labelMaxReplicationSize);
            this.tabPageMain.Controls.Add(this.labelStartStatisticTimeText);
            this.tabPageMain.Controls.Add(this.labelMaxReplicationLatencyText);
            this.tabPageMain.Controls.Add(this.labelReplicationSuccessCountText);
            this.tabPageMain.Controls.Add(this.labelVssSnapshotFailureCount);
            this.tabPageMain.Controls.Add(this.labelEndStatisticTime);
            this.tabPageMain.Controls.Add(this.labelReplicationFailureCount);
            this.tabPageMain.Controls.Add(this.labelMaxReplicationLatency);
            this.tabPageMain.Controls.Add(this.labelLastTestFailoverTime);
            this.tabPageMain.Controls.Add(this.labelPendingReplicationSize);
            this.tabPageMain.Controls.Add(this.labelReplicationHealthText);
            this.tabPageMain.Controls.Add(this.labelReplicationFailureCountText);
            this.tabPageMain.Controls.Add(this.labelReplicationLatencyText);
            this.tabPageMain.Controls.Add(this.labelPendingReplicationSizeText);
            this.tabPageMain.Controls.Add(this.labelReplicationMissCountText);
            this.tabPageMain.Controls.Add(this.labelReplicationSizeText);
            this.tabPageMain.Location = new System.Drawing.Point(4, 22);
            this.tabPageMain.Margin = new System.Windows.Forms.Padding(2);
            this.tabPageMain.Name = "tabPageMain";
            this.tabPageMain.Padding = new System.Windows.Forms.Padding(2);
            this.tabPageMain.Size = new System.Drawing.Size(444, 277);
            this.tabPageMain.TabIndex = 0;
            this.tabPageMain.Text = "Main";
            this.tabPageMain.UseVisualStyleBackColor = true;
            // 
            // tabPageExtended
            // 
            this.tabPageExtended.Controls.Add(this.labelExtNetworkFailureCount);
            this.tabPageExtended.Controls.Add(this.labelExtVssSnapshotFailureCountText);
            this.tabPageExtended.Controls.Add(this.labelExtRecoveryConnectionPoint);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationSize);
            this.tabPageExtended.Controls.Add(this.labelExtPrimaryConnectionPoint);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationMissCount);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationMode);
            this.tabPageExtended.Controls.Add(this.labelExtEndStatisticTimeText);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationState);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationHealth);
            this.tabPageExtended.Controls.Add(this.labelExtStartStatisticTime);
            this.tabPageExtended.Controls.Add(this.labelExtMaxReplicationSizeText);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationSuccessCount);
            this.tabPageExtended.Controls.Add(this.labelExtRecoveryConnectionPointText);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationLatency);
            this.tabPageExtended.Controls.Add(this.labelExtPrimaryConnectionPointText);
            this.tabPageExtended.Controls.Add(this.labelExtLastTestFailoverTimeText);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationModeText);
            this.tabPageExtended.Controls.Add(this.labelExtNetworkFailureCountText);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationStateText);
            this.tabPageExtended.Controls.Add(this.labelExtMaxReplicationSize);
            this.tabPageExtended.Controls.Add(this.labelExtStartStatisticTimeText);
            this.tabPageExtended.Controls.Add(this.labelExtMaxReplicationLatencyText);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationSuccessCountText);
            this.tabPageExtended.Controls.Add(this.labelExtVssSnapshotFailureCount);
            this.tabPageExtended.Controls.Add(this.labelExtEndStatisticTime);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationFailureCount);
            this.tabPageExtended.Controls.Add(this.labelExtMaxReplicationLatency);
            this.tabPageExtended.Controls.Add(this.labelExtLastTestFailoverTime);
            this.tabPageExtended.Controls.Add(this.labelExtPendingReplicationSize);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationHealthText);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationFailureCountText);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationLatencyText);
            this.tabPageExtended.Controls.Add(this.labelExtPendingReplicationSizeText);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationMissCountText);
            this.tabPageExtended.Controls.Add(this.labelExtReplicationSizeText);
            this.tabPageExtended.Location = new System.Drawing.Point(4, 22);
            this.tabPageExtended.Margin = new System.Windows.Forms.Padding(2);
            this.tabPageExtended.Name = "tabPageExtended";
            this.tabPageExtended.Padding = new System.Windows.Forms.Padding(2);
            this.tabPageExtended.Size = new System.Drawing.Size(444, 277);
            this.tabPageExtended.TabIndex = 1;
            this.tabPageExtended.Text = "Extended";
            this.tabPageExtended.UseVisualStyleBackColor = true;
            // 
            // labelExtNetworkFailureCount
            // 
            this.labelExtNetworkFailureCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtNetworkFailureCount.Location = new System.Drawing.Point(154, 210);
            this.labelExtNetworkFailureCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtNetworkFailureCount.Name = "labelExtNetworkFailureCount";
            this.labelExtNetworkFailureCount.Size = new System.Drawing.Size(288, 14);
            this.labelExtNetworkFailureCount.TabIndex = 37;
            // 
            // labelExtVssSnapshotFailureCountText
            // 
            this.labelExtVssSnapshotFailureCountText.AutoSize = true;
            this.labelExtVssSnapshotFailureCountText.Location = new System.Drawing.Point(4, 155);
            this.labelExtVssSnapshotFailureCountText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtVssSnapshotFailureCountText.Name = "labelExtVssSnapshotFailureCountText";
            this.labelExtVssSnapshotFailureCountText.Size = new System.Drawing.Size(138, 13);
            this.labelExtVssSnapshotFailureCountText.TabIndex = 16;
            this.labelExtVssSnapshotFailureCountText.Text = "VSS snapshot failure count:";
            // 
            // labelExtRecoveryConnectionPoint
            // 
            this.labelExtRecoveryConnectionPoint.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtRecoveryConnectionPoint.Location = new System.Drawing.Point(154, 49);
            this.labelExtRecoveryConnectionPoint.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtRecoveryConnectionPoint.Name = "labelExtRecoveryConnectionPoint";
            this.labelExtRecoveryConnectionPoint.Size = new System.Drawing.Size(288, 14);
            this.labelExtRecoveryConnectionPoint.TabIndex = 21;
            // 
            // labelExtReplicationSize
            // 
            this.labelExtReplicationSize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtReplicationSize.Location = new System.Drawing.Point(154, 109);
            this.labelExtReplicationSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationSize.Name = "labelExtReplicationSize";
            this.labelExtReplicationSize.Size = new System.Drawing.Size(288, 14);
            this.labelExtReplicationSize.TabIndex = 22;
            // 
            // labelExtPrimaryConnectionPoint
            // 
            this.labelExtPrimaryConnectionPoint.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtPrimaryConnectionPoint.Location = new System.Drawing.Point(154, 35);
            this.labelExtPrimaryConnectionPoint.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtPrimaryConnectionPoint.Name = "labelExtPrimaryConnectionPoint";
            this.labelExtPrimaryConnectionPoint.Size = new System.Drawing.Size(288, 14);
            this.labelExtPrimaryConnectionPoint.TabIndex = 23;
            // 
            // labelExtReplicationMissCount
            // 
            this.labelExtReplicationMissCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtReplicationMissCount.Location = new System.Drawing.Point(154, 95);
            this.labelExtReplicationMissCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationMissCount.Name = "labelExtReplicationMissCount";
            this.labelExtReplicationMissCount.Size = new System.Drawing.Size(288, 14);
            this.labelExtReplicationMissCount.TabIndex = 29;
            // 
            // labelExtReplicationMode
            // 
            this.labelExtReplicationMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtReplicationMode.Location = new System.Drawing.Point(154, 16);
            this.labelExtReplicationMode.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationMode.Name = "labelExtReplicationMode";
            this.labelExtReplicationMode.Size = new System.Drawing.Size(288, 14);
            this.labelExtReplicationMode.TabIndex = 30;
            // 
            // labelExtEndStatisticTimeText
            // 
            this.labelExtEndStatisticTimeText.AutoSize = true;
            this.labelExtEndStatisticTimeText.Location = new System.Drawing.Point(4, 252);
            this.labelExtEndStatisticTimeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtEndStatisticTimeText.Name = "labelExtEndStatisticTimeText";
            this.labelExtEndStatisticTimeText.Size = new System.Drawing.Size(91, 13);
            this.labelExtEndStatisticTimeText.TabIndex = 18;
            this.labelExtEndStatisticTimeText.Text = "End Statistic time:";
            // 
            // labelExtReplicationState
            // 
            this.labelExtReplicationState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtReplicationState.Location = new System.Drawing.Point(154, 2);
            this.labelExtReplicationState.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationState.Name = "labelExtReplicationState";
            this.labelExtReplicationState.Size = new System.Drawing.Size(288, 14);
            this.labelExtReplicationState.TabIndex = 32;
            // 
            // labelExtReplicationHealth
            // 
            this.labelExtReplicationHealth.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtReplicationHealth.Location = new System.Drawing.Point(154, 63);
            this.labelExtReplicationHealth.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationHealth.Name = "labelExtReplicationHealth";
            this.labelExtReplicationHealth.Size = new System.Drawing.Size(288, 14);
            this.labelExtReplicationHealth.TabIndex = 33;
            // 
            // labelExtStartStatisticTime
            // 
            this.labelExtStartStatisticTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtStartStatisticTime.Location = new System.Drawing.Point(154, 238);
            this.labelExtStartStatisticTime.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtStartStatisticTime.Name = "labelExtStartStatisticTime";
            this.labelExtStartStatisticTime.Size = new System.Drawing.Size(288, 14);
            this.labelExtStartStatisticTime.TabIndex = 34;
            // 
            // labelExtMaxReplicationSizeText
            // 
            this.labelExtMaxReplicationSizeText.AutoSize = true;
            this.labelExtMaxReplicationSizeText.Location = new System.Drawing.Point(4, 197);
            this.labelExtMaxReplicationSizeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtMaxReplicationSizeText.Name = "labelExtMaxReplicationSizeText";
            this.labelExtMaxReplicationSizeText.Size = new System.Drawing.Size(107, 13);
            this.labelExtMaxReplicationSizeText.TabIndex = 17;
            this.labelExtMaxReplicationSizeText.Text = "Max Replication size:";
            // 
            // labelExtReplicationSuccessCount
            // 
            this.labelExtReplicationSuccessCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtReplicationSuccessCount.Location = new System.Drawing.Point(154, 123);
            this.labelExtReplicationSuccessCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationSuccessCount.Name = "labelExtReplicationSuccessCount";
            this.labelExtReplicationSuccessCount.Size = new System.Drawing.Size(288, 14);
            this.labelExtReplicationSuccessCount.TabIndex = 35;
            // 
            // labelExtRecoveryConnectionPointText
            // 
            this.labelExtRecoveryConnectionPointText.AutoSize = true;
            this.labelExtRecoveryConnectionPointText.Location = new System.Drawing.Point(4, 49);
            this.labelExtRecoveryConnectionPointText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtRecoveryConnectionPointText.Name = "labelExtRecoveryConnectionPointText";
            this.labelExtRecoveryConnectionPointText.Size = new System.Drawing.Size(138, 13);
            this.labelExtRecoveryConnectionPointText.TabIndex = 19;
            this.labelExtRecoveryConnectionPointText.Text = "Recovery connection point:";
            // 
            // labelExtReplicationLatency
            // 
            this.labelExtReplicationLatency.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtReplicationLatency.Location = new System.Drawing.Point(154, 81);
            this.labelExtReplicationLatency.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationLatency.Name = "labelExtReplicationLatency";
            this.labelExtReplicationLatency.Size = new System.Drawing.Size(288, 14);
            this.labelExtReplicationLatency.TabIndex = 20;
            // 
            // labelExtPrimaryConnectionPointText
            // 
            this.labelExtPrimaryConnectionPointText.AutoSize = true;
            this.labelExtPrimaryConnectionPointText.Location = new System.Drawing.Point(4, 35);
            this.labelExtPrimaryConnectionPointText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtPrimaryConnectionPointText.Name = "labelExtPrimaryConnectionPointText";
            this.labelExtPrimaryConnectionPointText.Size = new System.Drawing.Size(126, 13);
            this.labelExtPrimaryConnectionPointText.TabIndex = 14;
            this.labelExtPrimaryConnectionPointText.Text = "Primary connection point:";
            // 
            // labelExtLastTestFailoverTimeText
            // 
            this.labelExtLastTestFailoverTimeText.AutoSize = true;
            this.labelExtLastTestFailoverTimeText.Location = new System.Drawing.Point(4, 169);
            this.labelExtLastTestFailoverTimeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtLastTestFailoverTimeText.Name = "labelExtLastTestFailoverTimeText";
            this.labelExtLastTestFailoverTimeText.Size = new System.Drawing.Size(116, 13);
            this.labelExtLastTestFailoverTimeText.TabIndex = 13;
            this.labelExtLastTestFailoverTimeText.Text = "Last Test Failover time:";
            // 
            // labelExtReplicationModeText
            // 
            this.labelExtReplicationModeText.AutoSize = true;
            this.labelExtReplicationModeText.Location = new System.Drawing.Point(4, 17);
            this.labelExtReplicationModeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationModeText.Name = "labelExtReplicationModeText";
            this.labelExtReplicationModeText.Size = new System.Drawing.Size(93, 13);
            this.labelExtReplicationModeText.TabIndex = 2;
            this.labelExtReplicationModeText.Text = "Replication Mode:";
            // 
            // labelExtNetworkFailureCountText
            // 
            this.labelExtNetworkFailureCountText.AutoSize = true;
            this.labelExtNetworkFailureCountText.Location = new System.Drawing.Point(4, 210);
            this.labelExtNetworkFailureCountText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtNetworkFailureCountText.Name = "labelExtNetworkFailureCountText";
            this.labelExtNetworkFailureCountText.Size = new System.Drawing.Size(111, 13);
            this.labelExtNetworkFailureCountText.TabIndex = 11;
            this.labelExtNetworkFailureCountText.Text = "Network failure count:";
            // 
            // labelExtReplicationStateText
            // 
            this.labelExtReplicationStateText.AutoSize = true;
            this.labelExtReplicationStateText.Location = new System.Drawing.Point(4, 2);
            this.labelExtReplicationStateText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationStateText.Name = "labelExtReplicationStateText";
            this.labelExtReplicationStateText.Size = new System.Drawing.Size(91, 13);
            this.labelExtReplicationStateText.TabIndex = 10;
            this.labelExtReplicationStateText.Text = "Replication State:";
            // 
            // labelExtMaxReplicationSize
            // 
            this.labelExtMaxReplicationSize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtMaxReplicationSize.Location = new System.Drawing.Point(154, 197);
            this.labelExtMaxReplicationSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtMaxReplicationSize.Name = "labelExtMaxReplicationSize";
            this.labelExtMaxReplicationSize.Size = new System.Drawing.Size(288, 14);
            this.labelExtMaxReplicationSize.TabIndex = 31;
            // 
            // labelExtStartStatisticTimeText
            // 
            this.labelExtStartStatisticTimeText.AutoSize = true;
            this.labelExtStartStatisticTimeText.Location = new System.Drawing.Point(4, 238);
            this.labelExtStartStatisticTimeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtStartStatisticTimeText.Name = "labelExtStartStatisticTimeText";
            this.labelExtStartStatisticTimeText.Size = new System.Drawing.Size(94, 13);
            this.labelExtStartStatisticTimeText.TabIndex = 9;
            this.labelExtStartStatisticTimeText.Text = "Start Statistic time:";
            // 
            // labelExtMaxReplicationLatencyText
            // 
            this.labelExtMaxReplicationLatencyText.AutoSize = true;
            this.labelExtMaxReplicationLatencyText.Location = new System.Drawing.Point(4, 183);
            this.labelExtMaxReplicationLatencyText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtMaxReplicationLatencyText.Name = "labelExtMaxReplicationLatencyText";
            this.labelExtMaxReplicationLatencyText.Size = new System.Drawing.Size(123, 13);
            this.labelExtMaxReplicationLatencyText.TabIndex = 8;
            this.labelExtMaxReplicationLatencyText.Text = "Max Replication latency:";
            // 
            // labelExtReplicationSuccessCountText
            // 
            this.labelExtReplicationSuccessCountText.AutoSize = true;
            this.labelExtReplicationSuccessCountText.Location = new System.Drawing.Point(4, 123);
            this.labelExtReplicationSuccessCountText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationSuccessCountText.Name = "labelExtReplicationSuccessCountText";
            this.labelExtReplicationSuccessCountText.Size = new System.Drawing.Size(135, 13);
            this.labelExtReplicationSuccessCountText.TabIndex = 7;
            this.labelExtReplicationSuccessCountText.Text = "Replication success count:";
            // 
            // labelExtVssSnapshotFailureCount
            // 
            this.labelExtVssSnapshotFailureCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtVssSnapshotFailureCount.Location = new System.Drawing.Point(154, 155);
            this.labelExtVssSnapshotFailureCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtVssSnapshotFailureCount.Name = "labelExtVssSnapshotFailureCount";
            this.labelExtVssSnapshotFailureCount.Size = new System.Drawing.Size(288, 14);
            this.labelExtVssSnapshotFailureCount.TabIndex = 28;
            // 
            // labelExtEndStatisticTime
            // 
            this.labelExtEndStatisticTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtEndStatisticTime.Location = new System.Drawing.Point(154, 252);
            this.labelExtEndStatisticTime.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtEndStatisticTime.Name = "labelExtEndStatisticTime";
            this.labelExtEndStatisticTime.Size = new System.Drawing.Size(288, 14);
            this.labelExtEndStatisticTime.TabIndex = 36;
            // 
            // labelExtReplicationFailureCount
            // 
            this.labelExtReplicationFailureCount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtReplicationFailureCount.Location = new System.Drawing.Point(154, 136);
            this.labelExtReplicationFailureCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationFailureCount.Name = "labelExtReplicationFailureCount";
            this.labelExtReplicationFailureCount.Size = new System.Drawing.Size(288, 14);
            this.labelExtReplicationFailureCount.TabIndex = 27;
            // 
            // labelExtMaxReplicationLatency
            // 
            this.labelExtMaxReplicationLatency.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtMaxReplicationLatency.Location = new System.Drawing.Point(154, 183);
            this.labelExtMaxReplicationLatency.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtMaxReplicationLatency.Name = "labelExtMaxReplicationLatency";
            this.labelExtMaxReplicationLatency.Size = new System.Drawing.Size(288, 14);
            this.labelExtMaxReplicationLatency.TabIndex = 26;
            // 
            // labelExtLastTestFailoverTime
            // 
            this.labelExtLastTestFailoverTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtLastTestFailoverTime.Location = new System.Drawing.Point(154, 169);
            this.labelExtLastTestFailoverTime.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtLastTestFailoverTime.Name = "labelExtLastTestFailoverTime";
            this.labelExtLastTestFailoverTime.Size = new System.Drawing.Size(288, 14);
            this.labelExtLastTestFailoverTime.TabIndex = 25;
            // 
            // labelExtPendingReplicationSize
            // 
            this.labelExtPendingReplicationSize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExtPendingReplicationSize.Location = new System.Drawing.Point(154, 224);
            this.labelExtPendingReplicationSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtPendingReplicationSize.Name = "labelExtPendingReplicationSize";
            this.labelExtPendingReplicationSize.Size = new System.Drawing.Size(288, 14);
            this.labelExtPendingReplicationSize.TabIndex = 24;
            // 
            // labelExtReplicationHealthText
            // 
            this.labelExtReplicationHealthText.AutoSize = true;
            this.labelExtReplicationHealthText.Location = new System.Drawing.Point(4, 63);
            this.labelExtReplicationHealthText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationHealthText.Name = "labelExtReplicationHealthText";
            this.labelExtReplicationHealthText.Size = new System.Drawing.Size(97, 13);
            this.labelExtReplicationHealthText.TabIndex = 6;
            this.labelExtReplicationHealthText.Text = "Replication Health:";
            // 
            // labelExtReplicationFailureCountText
            // 
            this.labelExtReplicationFailureCountText.AutoSize = true;
            this.labelExtReplicationFailureCountText.Location = new System.Drawing.Point(4, 136);
            this.labelExtReplicationFailureCountText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationFailureCountText.Name = "labelExtReplicationFailureCountText";
            this.labelExtReplicationFailureCountText.Size = new System.Drawing.Size(124, 13);
            this.labelExtReplicationFailureCountText.TabIndex = 5;
            this.labelExtReplicationFailureCountText.Text = "Replication failure count:";
            // 
            // labelExtReplicationLatencyText
            // 
            this.labelExtReplicationLatencyText.AutoSize = true;
            this.labelExtReplicationLatencyText.Location = new System.Drawing.Point(4, 81);
            this.labelExtReplicationLatencyText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationLatencyText.Name = "labelExtReplicationLatencyText";
            this.labelExtReplicationLatencyText.Size = new System.Drawing.Size(100, 13);
            this.labelExtReplicationLatencyText.TabIndex = 4;
            this.labelExtReplicationLatencyText.Text = "Replication latency:";
            // 
            // labelExtPendingReplicationSizeText
            // 
            this.labelExtPendingReplicationSizeText.AutoSize = true;
            this.labelExtPendingReplicationSizeText.Location = new System.Drawing.Point(4, 224);
            this.labelExtPendingReplicationSizeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtPendingReplicationSizeText.Name = "labelExtPendingReplicationSizeText";
            this.labelExtPendingReplicationSizeText.Size = new System.Drawing.Size(126, 13);
            this.labelExtPendingReplicationSizeText.TabIndex = 3;
            this.labelExtPendingReplicationSizeText.Text = "Pending Replication size:";
            // 
            // labelExtReplicationMissCountText
            // 
            this.labelExtReplicationMissCountText.AutoSize = true;
            this.labelExtReplicationMissCountText.Location = new System.Drawing.Point(4, 95);
            this.labelExtReplicationMissCountText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationMissCountText.Name = "labelExtReplicationMissCountText";
            this.labelExtReplicationMissCountText.Size = new System.Drawing.Size(116, 13);
            this.labelExtReplicationMissCountText.TabIndex = 12;
            this.labelExtReplicationMissCountText.Text = "Replication miss count:";
            // 
            // labelExtReplicationSizeText
            // 
            this.labelExtReplicationSizeText.AutoSize = true;
            this.labelExtReplicationSizeText.Location = new System.Drawing.Point(4, 109);
            this.labelExtReplicationSizeText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExtReplicationSizeText.Name = "labelExtReplicationSizeText";
            this.labelExtReplicationSizeText.Size = new System.Drawing.Size(84, 13);
            this.labelExtReplicationSizeText.TabIndex = 15;
            this.labelExtReplicationSizeText.Text = "Replication size:";
            // 
            // ReplicationStatistics
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(471, 352);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.buttonClose);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(411, 384);
            this.Name = "ReplicationStatistics";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Replication Statistics for \'{0}\' on \'{1}\'";
            this.Load += new System.EventHandler(this.ReplicationStatistics_Load);
            this.tabControl.ResumeLayout(false);
            this.tabPageMain.ResumeLayout(false);
            this.tabPageMain.PerformLayout();
            this.tabPageExtended.ResumeLayout(false);
            this.tabPageExtended.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labelReplicationHealthText;
        private System.Windows.Forms.Label labelReplicationLatencyText;
        private System.Windows.Forms.Label labelReplicationMissCountText;
        private System.Windows.Forms.Label labelReplicationSizeText;
        private System.Windows.Forms.Label labelReplicationSuccessCountText;
        private System.Windows.Forms.Label labelStartStatisticTimeText;
        private System.Windows.Forms.Label labelVssSnapshotFailureCountText;
        private System.Windows.Forms.Label labelEndStatisticTimeText;
        private System.Windows.Forms.Label labelMaxReplicationSizeText;
        private System.Windows.Forms.Label labelLastTestFailoverTimeText;
        private System.Windows.Forms.Label labelNetworkFailureCountText;
        private System.Windows.Forms.Label labelMaxReplicationLatencyText;
        private System.Windows.Forms.Label labelPendingReplicationSizeText;
        private System.Windows.Forms.Label labelReplicationFailureCountText;
        private System.Windows.Forms.Label labelVssSnapshotFailureCount;
        private System.Windows.Forms.Label labelEndStatisticTime;
        private System.Windows.Forms.Label labelLastTestFailoverTime;
        private System.Windows.Forms.Label labelMaxReplicationLatency;
        private System.Windows.Forms.Label labelMaxReplicationSize;
        private System.Windows.Forms.Label labelNetworkFailureCount;
        private System.Windows.Forms.Label labelPendingReplicationSize;
        private System.Windows.Forms.Label labelReplicationFailureCount;
        private System.Windows.Forms.Label labelReplicationLatency;
        private System.Windows.Forms.Label labelReplicationHealth;
        private System.Windows.Forms.Label labelReplicationMissCount;
        private System.Windows.Forms.Label labelReplicationSize;
        private System.Windows.Forms.Label labelReplicationSuccessCount;
        private System.Windows.Forms.Label labelStartStatisticTime;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Label labelReplicationStateText;
        private System.Windows.Forms.Label labelReplicationState;
        private System.Windows.Forms.Label labelReplicationModeText;
        private System.Windows.Forms.Label labelReplicationMode;
        private System.Windows.Forms.Label labelPrimaryConnectionPointText;
        private System.Windows.Forms.Label labelPrimaryConnectionPoint;
        private System.Windows.Forms.Label labelRecoveryConnectionPointText;
        private System.Windows.Forms.Label labelRecoveryConnectionPoint;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageMain;
        private System.Windows.Forms.TabPage tabPageExtended;
        private System.Windows.Forms.Label labelExtNetworkFailureCount;
        private System.Windows.Forms.Label labelExtVssSnapshotFailureCountText;
        private System.Windows.Forms.Label labelExtRecoveryConnectionPoint;
        private System.Windows.Forms.Label labelExtReplicationSize;
        private System.Windows.Forms.Label labelExtPrimaryConnectionPoint;
        private System.Windows.Forms.Label labelExtReplicationMissCount;
        private System.Windows.Forms.Label labelExtReplicationMode;
        private System.Windows.Forms.Label labelExtEndStatisticTimeText;
        private System.Windows.Forms.Label labelExtReplicationState;
        private System.Windows.Forms.Label labelExtReplicationHealth;
        private System.Windows.Forms.Label labelExtStartStatisticTime;
        private System.Windows.Forms.Label labelExtMaxReplicationSizeText;
        private System.Windows.Forms.Label labelExtReplicationSuccessCount;
        private System.Windows.Forms.Label labelExtRecoveryConnectionPointText;
        private System.Windows.Forms.Label labelExtReplicationLatency;
        private System.Windows.Forms.Label labelExtPrimaryConnectionPointText;
        private System.Windows.Forms.Label labelExtLastTestFailoverTimeText;
        private System.Windows.Forms.Label labelExtReplicationModeText;
        private System.Windows.Forms.Label labelExtNetworkFailureCountText;
        private System.Windows.Forms.Label labelExtReplicationStateText;
        private System.Windows.Forms.Label labelExtMaxReplicationSize;
        private System.Windows.Forms.Label labelExtStartStatisticTimeText;
        private System.Windows.Forms.Label labelExtMaxReplicationLatencyText;
        private System.Windows.Forms.Label labelExtReplicationSuccessCountText;
        private System.Windows.Forms.Label labelExtVssSnapshotFailureCount;
        private System.Windows.Forms.Label labelExtEndStatisticTime;
        private System.Windows.Forms.Label labelExtReplicationFailureCount;
        private System.Windows.Forms.Label labelExtMaxReplicationLatency;
        private System.Windows.Forms.Label labelExtLastTestFailoverTime;
        private System.Windows.Forms.Label labelExtPendingReplicationSize;
        private System.Windows.Forms.Label labelExtReplicationHealthText;
        private System.Windows.Forms.Label labelExtReplicationFailureCountText;
        private System.Windows.Forms.Label labelExtReplicationLatencyText;
        private System.Windows.Forms.Label labelExtPendingReplicationSizeText;
        private System.Windows.Forms.Label labelExtReplicationMissCountText;
        private System.Windows.Forms.Label labelExtReplicationSizeText;
    }
}
