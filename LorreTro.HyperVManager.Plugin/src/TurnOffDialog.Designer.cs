namespace LorreTro.HyperVManager.Plugin
{
    partial class TurnOffDialog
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
            this.labelConfirmationText = new System.Windows.Forms.Label();
            this.buttonTurnOff = new System.Windows.Forms.Button();
            this.buttonDontTurnOff = new System.Windows.Forms.Button();
            this.checkBoxDontAsk = new System.Windows.Forms.CheckBox();
            this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // labelConfirmationText
            // 
            this.labelConfirmationText.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelConfirmationText.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelConfirmationText.Location = new System.Drawing.Point(56, 9);
            this.labelConfirmationText.Name = "labelConfirmationText";
            this.labelConfirmationText.Size = new System.Drawing.Size(323, 76);
            this.labelConfirmationText.TabIndex = 0;
            this.labelConfirmationText.Text = "Are you sure you want to turn off the selected virtual machine(s)? This is equivalent to power off a computer, so data loss is possible.";
            // 
            // buttonTurnOff
            // 
            this.buttonTurnOff.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonTurnOff.Location = new System.Drawing.Point(176, 88);
            this.buttonTurnOff.Name = "buttonTurnOff";
            this.buttonTurnOff.Size = new System.Drawing.Size(92, 23);
            this.buttonTurnOff.TabIndex = 2;
            this.buttonTurnOff.Text = "&Turn Off";
            this.buttonTurnOff.UseVisualStyleBackColor = true;
            // 
            // buttonDontTurnOff
            // 
            this.buttonDontTurnOff.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonDontTurnOff.Location = new System.Drawing.Point(287, 88);
            this.buttonDontTurnOff.Name = "buttonDontTurnOff";
            this.buttonDontTurnOff.Size = new System.Drawing.Size(92, 23);
            this.buttonDontTurnOff.TabIndex = 1;
            this.buttonDontTurnOff.Text = "Do&n't Turn Off";
            this.buttonDontTurnOff.UseVisualStyleBackColor = true;
            // 
            // checkBoxDontAsk
            // 
            this.checkBoxDontAsk.AutoSize = true;
            this.checkBoxDontAsk.Location = new System.Drawing.Point(12, 94);
            this.checkBoxDontAsk.Name = "checkBoxDontAsk";
            this.checkBoxDontAsk.Size = new System.Drawing.Size(157, 17);
            this.checkBoxDontAsk.TabIndex = 3;
            this.checkBoxDontAsk.Text = "Please do not ask me again";
            this.checkBoxDontAsk.UseVisualStyleBackColor = true;
            // 
            // pictureBoxIcon
            // 
            this.pictureBoxIcon.Location = new System.Drawing.Point(12, 9);
            this.pictureBoxIcon.Name = "pictureBoxIcon";
            this.pictureBoxIcon.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxIcon.TabIndex = 4;
            this.pictureBoxIcon.TabStop = false;
            // 
            // TurnOffDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonDontTurnOff;
            this.ClientSize = new System.Drawing.Size(391, 122);
            this.Controls.Add(this.pictureBoxIcon);
            this.Controls.Add(this.checkBoxDontAsk);
            this.Controls.Add(this.buttonDontTurnOff);
            this.Controls.Add(this.buttonTurnOff);
            this.Controls.Add(this.labelConfirmationText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "TurnOffDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Turn Off selected virtual machine(s)";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TurnOffDialog_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelConfirmationText;
        private System.Windows.Forms.Button buttonTurnOff;
        private System.Windows.Forms.Button buttonDontTurnOff;
        private System.Windows.Forms.CheckBox checkBoxDontAsk;
        private System.Windows.Forms.PictureBox pictureBoxIcon;
    }
}
