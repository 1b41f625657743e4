using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LorreTro.HyperVManager.Plugin
{
  partial class NetworkAdapterControl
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
      this.components = new Container();
      this.checkBoxUseAdapter = new CheckBox();
      this.comboBoxSwitch = new ComboBox();
      this.label14 = new Label();
      this.buttonNetworkSettings = new Button();
      this.toolTipConnection = new ToolTip(this.components);
      this.labelInformation = new Label();
      this.SuspendLayout();
      //
      // checkBoxUseAdapter
      //
      this.checkBoxUseAdapter.AutoSize = true;
      this.checkBoxUseAdapter.Checked = true;
      this.checkBoxUseAdapter.CheckState = CheckState.Checked;
      this.checkBoxUseAdapter.Location = new Point(16, 5);
      this.checkBoxUseAdapter.Name = "checkBoxUseAdapter";
      this.checkBoxUseAdapter.Size = new Size(144, 17);
      this.checkBoxUseAdapter.TabIndex = 23;
      this.checkBoxUseAdapter.Text = "Add this network adapter";
      this.checkBoxUseAdapter.UseVisualStyleBackColor = true;
      //
      // comboBoxSwitch
      //
      this.comboBoxSwitch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.comboBoxSwitch.DropDownStyle = ComboBoxStyle.DropDownList;
      this.comboBoxSwitch.FormattingEnabled = true;
      this.comboBoxSwitch.Location = new Point(88, 28);
      this.comboBoxSwitch.Name = "comboBoxSwitch";
      this.comboBoxSwitch.Size = new Size(443, 21);
      this.comboBoxSwitch.TabIndex = 24;
      this.comboBoxSwitch.SelectedIndexChanged += new System.EventHandler(this.comboBoxSwitch_SelectedIndexChanged);
      this.comboBoxSwitch.MouseHover += new System.EventHandler(this.comboBoxSwitch_MouseHover);
      //
      // label14
      //
      this.label14.AutoSize = true;
      this.label14.Location = new Point(18, 31);
      this.label14.Name = "label14";
      this.label14.Size = new Size(64, 13);
      this.label14.TabIndex = 25;
      this.label14.Text = "Connection:";
      this.label14.TextAlign = ContentAlignment.MiddleRight;
      //
      // buttonNetworkSettings
      //
      this.buttonNetworkSettings.Location = new Point(456, 55);
      this.buttonNetworkSettings.Name = "buttonNetworkSettings";
      this.buttonNetworkSettings.Size = new Size(75, 23);
      this.buttonNetworkSettings.TabIndex = 26;
      this.buttonNetworkSettings.Text = "Settings";
      this.buttonNetworkSettings.UseVisualStyleBackColor = true;
      this.buttonNetworkSettings.Click += new System.EventHandler(this.buttonNetworkSettings_Click);
      //
      // labelInformation
      //
      this.labelInformation.AutoSize = true;
      this.labelInformation.Location = new Point(18, 60);
      this.labelInformation.Name = "labelInformation";
      this.labelInformation.Size = new Size(59, 13);
      this.labelInformation.TabIndex = 27;
      this.labelInformation.Text = "Information";
      this.labelInformation.Visible = false;
      //
      // NetworkAdapterControl
      //
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.Controls.Add(this.labelInformation);
      this.Controls.Add(this.buttonNetworkSettings);
      this.Controls.Add(this.comboBoxSwitch);
      this.Controls.Add(this.label14);
      this.Controls.Add(this.checkBoxUseAdapter);
      this.MinimumSize = new Size(350, 60);
      this.Name = "NetworkAdapterControl";
      this.Size = new Size(534, 87);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private CheckBox checkBoxUseAdapter;
    private ComboBox comboBoxSwitch;
    private Label label14;
    private Button buttonNetworkSettings;
    private ToolTip toolTipConnection;
    private Label labelInformation;
  }
}
