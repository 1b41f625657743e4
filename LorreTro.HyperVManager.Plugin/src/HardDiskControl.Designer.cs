using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LorreTro.UI;

namespace LorreTro.HyperVManager.Plugin
{
  partial class HardDiskControl
  {
    private IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if(disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.labelSizeMaximumSize = new Label();
      this.numericUpDownDiskSize = new NumericUpDownExt();
      this.labelCreateDiskSize = new Label();
      this.textBoxDiskPath = new TextBox();
      this.labelCreateDiskPath = new Label();
      this.textBoxDiskOriginalPath = new TextBox();
      this.label1 = new Label();
      this.checkBoxUseDisk = new CheckBox();
      this.toolTipDiskOriginalPath = new ToolTip();
      this.toolTipDiskPath = new ToolTip();
      this.buttonAdvanced = new Button();
      ((ISupportInitialize)this.numericUpDownDiskSize).BeginInit();
      this.SuspendLayout();
      //
      // labelSizeMaximumSize
      //
      this.labelSizeMaximumSize.AutoSize = true;
      this.labelSizeMaximumSize.Location = new Point(171, 54);
      this.labelSizeMaximumSize.Name = "labelSizeMaximumSize";
      this.labelSizeMaximumSize.Size = new Size(22, 13);
      this.labelSizeMaximumSize.TabIndex = 20;
      this.labelSizeMaximumSize.Text = "GB";
      //
      // numericUpDownDiskSize
      //
      this.numericUpDownDiskSize.Enabled = false;
      this.numericUpDownDiskSize.Location = new Point(113, 51);
      this.numericUpDownDiskSize.Maximum = new decimal(new int[] { 65536, 0, 0, 0 });
      this.numericUpDownDiskSize.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      this.numericUpDownDiskSize.Name = "numericUpDownDiskSize";
      this.numericUpDownDiskSize.ReadOnly = true;
      this.numericUpDownDiskSize.Size = new Size(55, 20);
      this.numericUpDownDiskSize.TabIndex = 17;
      this.numericUpDownDiskSize.Value = new decimal(new int[] { 127, 0, 0, 0 });
      //
      // labelCreateDiskSize
      //
      this.labelCreateDiskSize.AutoSize = true;
      this.labelCreateDiskSize.Location = new Point(13, 54);
      this.labelCreateDiskSize.Name = "labelCreateDiskSize";
      this.labelCreateDiskSize.Size = new Size(54, 13);
      this.labelCreateDiskSize.TabIndex = 19;
      this.labelCreateDiskSize.Text = "Disk Size:";
      //
      // textBoxDiskPath
      //
      this.textBoxDiskPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.textBoxDiskPath.Location = new Point(113, 26);
      this.textBoxDiskPath.Name = "textBoxDiskPath";
      this.textBoxDiskPath.Size = new Size(388, 20);
      this.textBoxDiskPath.TabIndex = 16;
      this.textBoxDiskPath.TextChanged += new System.EventHandler(this.textBoxDiskPath_TextChanged);
      //
      // labelCreateDiskPath
      //
      this.labelCreateDiskPath.AutoSize = true;
      this.labelCreateDiskPath.Location = new Point(13, 29);
      this.labelCreateDiskPath.Name = "labelCreateDiskPath";
      this.labelCreateDiskPath.Size = new Size(56, 13);
      this.labelCreateDiskPath.TabIndex = 18;
      this.labelCreateDiskPath.Text = "Disk Path:";
      //
      // textBoxDiskOriginalPath
      //
      this.textBoxDiskOriginalPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.textBoxDiskOriginalPath.Enabled = false;
      this.textBoxDiskOriginalPath.Location = new Point(113, 82);
      this.textBoxDiskOriginalPath.Name = "textBoxDiskOriginalPath";
      this.textBoxDiskOriginalPath.ReadOnly = true;
      this.textBoxDiskOriginalPath.Size = new Size(388, 20);
      this.textBoxDiskOriginalPath.TabIndex = 21;
      //
      // label1
      //
      this.label1.AutoSize = true;
      this.label1.Location = new Point(13, 85);
      this.label1.Name = "label1";
      this.label1.Size = new Size(94, 13);
      this.label1.TabIndex = 22;
      this.label1.Text = "Original Disk Path:";
      //
      // checkBoxUseDisk
      //
      this.checkBoxUseDisk.AutoSize = true;
      this.checkBoxUseDisk.Checked = true;
      this.checkBoxUseDisk.CheckState = CheckState.Checked;
      this.checkBoxUseDisk.Location = new Point(16, 3);
      this.checkBoxUseDisk.Name = "checkBoxUseDisk";
      this.checkBoxUseDisk.Size = new Size(110, 17);
      this.checkBoxUseDisk.TabIndex = 23;
      this.checkBoxUseDisk.Text = "Add this hard disk";
      this.checkBoxUseDisk.UseVisualStyleBackColor = true;
      //
      // buttonAdvanced
      //
      this.buttonAdvanced.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.buttonAdvanced.Location = new Point(403, 48);
      this.buttonAdvanced.Name = "buttonAdvanced";
      this.buttonAdvanced.Size = new Size(98, 23);
      this.buttonAdvanced.TabIndex = 24;
      this.buttonAdvanced.Text = "Advanced Features...";
      this.buttonAdvanced.UseVisualStyleBackColor = true;
      this.buttonAdvanced.Visible = false;
      this.buttonAdvanced.Click += new System.EventHandler(this.buttonAdvanced_Click);
      //
      // HardDiskControl
      //
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.Controls.Add(this.buttonAdvanced);
      this.Controls.Add(this.checkBoxUseDisk);
      this.Controls.Add(this.textBoxDiskOriginalPath);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.labelSizeMaximumSize);
      this.Controls.Add(this.numericUpDownDiskSize);
      this.Controls.Add(this.labelCreateDiskSize);
      this.Controls.Add(this.textBoxDiskPath);
      this.Controls.Add(this.labelCreateDiskPath);
      this.MinimumSize = new Size(350, 115);
      this.Name = "HardDiskControl";
      this.Size = new Size(504, 115);
      this.MouseMove += new MouseEventHandler(this.HardDiskControl_MouseMove);
      ((ISupportInitialize)this.numericUpDownDiskSize).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private Label labelSizeMaximumSize;
    private NumericUpDownExt numericUpDownDiskSize;
    private Label labelCreateDiskSize;
    private TextBox textBoxDiskPath;
    private Label labelCreateDiskPath;
    private TextBox textBoxDiskOriginalPath;
    private Label label1;
    private CheckBox checkBoxUseDisk;
    private ToolTip toolTipDiskOriginalPath;
    private ToolTip toolTipDiskPath;
    private Button buttonAdvanced;
  }
}
