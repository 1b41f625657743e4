using LorreTro.UI;

namespace LorreTro.Manager
{
    partial class TestClusterForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonRunTests = new System.Windows.Forms.Button();
            this.treeViewTests = new LorreTro.UI.StateTreeView();
            this.labelInfo = new System.Windows.Forms.Label();
            this.buttonOpen = new System.Windows.Forms.Button();
            this.progressBarTestCluster = new System.Windows.Forms.ProgressBar();
            this.linkLabelReport = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(540, 315);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // buttonRunTests
            // 
            this.buttonRunTests.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRunTests.Location = new System.Drawing.Point(459, 315);
            this.buttonRunTests.Name = "buttonRunTests";
            this.buttonRunTests.Size = new System.Drawing.Size(75, 23);
            this.buttonRunTests.TabIndex = 1;
            this.buttonRunTests.Text = "Run Tests";
            this.buttonRunTests.UseVisualStyleBackColor = true;
            this.buttonRunTests.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // treeViewTests
            // 
            this.treeViewTests.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewTests.CheckBoxes = true;
            this.treeViewTests.Enabled = false;
            this.treeViewTests.Location = new System.Drawing.Point(12, 12);
            this.treeViewTests.Name = "treeViewTests";
            this.treeViewTests.Size = new System.Drawing.Size(603, 259);
            this.treeViewTests.TabIndex = 2;
            // 
            // labelInfo
            // 
            this.labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInfo.Location = new System.Drawing.Point(12, 274);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(603, 38);
            this.labelInfo.TabIndex = 3;
            this.labelInfo.Text = "Report file name";
            this.labelInfo.Visible = false;
            // 
            // buttonOpen
            // 
            this.buttonOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOpen.Location = new System.Drawing.Point(378, 315);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(75, 23);
            this.buttonOpen.TabIndex = 4;
            this.buttonOpen.Text = "Open Report";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
            // 
            // progressBarTestCluster
            // 
            this.progressBarTestCluster.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBarTestCluster.Location = new System.Drawing.Point(12, 315);
            this.progressBarTestCluster.Name = "progressBarTestCluster";
            this.progressBarTestCluster.Size = new System.Drawing.Size(360, 23);
            this.progressBarTestCluster.TabIndex = 5;
            this.progressBarTestCluster.Visible = false;
            // 
            // linkLabelReport
            // 
            this.linkLabelReport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabelReport.Location = new System.Drawing.Point(12, 274);
            this.linkLabelReport.Name = "linkLabelReport";
            this.linkLabelReport.Size = new System.Drawing.Size(603, 38);
            this.linkLabelReport.TabIndex = 6;
            this.linkLabelReport.TabStop = true;
            this.linkLabelReport.Text = "Report file name";
            this.linkLabelReport.Visible = false;
            this.linkLabelReport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelReport_LinkClicked);
            // 
            // TestClusterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(627, 350);
            this.Controls.Add(this.linkLabelReport);
            this.Controls.Add(this.progressBarTestCluster);
            this.Controls.Add(this.buttonOpen);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.treeViewTests);
            this.Controls.Add(this.buttonRunTests);
            this.Controls.Add(this.buttonClose);
            this.MinimumSize = new System.Drawing.Size(300,150);
            this.Name = "TestClusterForm";
            this.Text = "Validate Cluster Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TestClusterForm_FormClosing);
            this.Load += new System.EventHandler(this.TestClusterForm_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonRunTests;
        private StateTreeView treeViewTests;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Button buttonOpen;
        private System.Windows.Forms.ProgressBar progressBarTestCluster;
        private System.Windows.Forms.LinkLabel linkLabelReport;
    }
}
