/*
 * Edits one hard disk entry for a virtual machine: a path, a size in GB set at construction, a
 * read-only original path and an include check box. The host reads SizeGb, Checked, DiskPath,
 * DiskPathModified and DiskOriginalPath back. The advanced button edits IOPS settings on an
 * AddDiskSettings placed in Tag, and tells the dialog whether the generation delegate reports
 * Generation 2.
 */
using System;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization.Enums;

namespace LorreTro.HyperVManager.Plugin
{
  public partial class HardDiskControl : UserControl
  {
    public delegate VirtualSystemSubType GenerationDelegate();

    private readonly GenerationDelegate _generationDelegate;
    private bool _isToolTipDiskOriginalPathShown;

    public HardDiskControl(string diskPath, int sizeGb, string diskOriginalPath, bool showAdvanced, GenerationDelegate generationDelegate)
    {
      // ReSharper disable DoNotCallOverridableMethodsInConstructor
      InitializeComponent();
      // ReSharper restore DoNotCallOverridableMethodsInConstructor
      textBoxDiskPath.Text = diskPath;
      // Assigning the text above raises TextChanged, which sets this flag, so it is cleared
      // afterwards; it becomes true only on later edits.
      DiskPathModified = false;
      toolTipDiskPath.SetToolTip(textBoxDiskPath, diskPath);
      // The designer limits the value to 1 through 65536, so a size outside that range throws.
      numericUpDownDiskSize.Value = sizeGb;
      textBoxDiskOriginalPath.Text = diskOriginalPath;
      if(showAdvanced)
        buttonAdvanced.Visible = true;
      _generationDelegate = generationDelegate;
    }

    public int SizeGb => numericUpDownDiskSize.IntValue;

    public bool Checked => checkBoxUseDisk.Checked;

    public bool DiskPathModified { get; private set; }

    public string DiskPath
    {
      get { return textBoxDiskPath.Text; }
      set
      {
        textBoxDiskPath.Text = value;
        // Cleared after the assignment for the same reason as in the constructor.
        DiskPathModified = false;
      }
    }

    public string DiskOriginalPath => textBoxDiskOriginalPath.Text;

    private void buttonAdvanced_Click(object sender, EventArgs e)
    {
      // Without an AddDiskSettings in Tag, the click does nothing.
      var settings = Tag as AddDiskSettings;

      // ReSharper disable once UseNullPropagation
      if(settings != null)
      {
        using(var dlg = new DiskAdvancedFeatures(settings.DiskInfo.IopsSettings, _generationDelegate() == VirtualSystemSubType.Generation2))
        {
          if(dlg.ShowDialog(this) == DialogResult.OK)
            settings.DiskInfo.IopsSettings = dlg.GetIopsSettings();
        }
      }
    }

    private void textBoxDiskPath_TextChanged(object sender, EventArgs e)
    {
      DiskPathModified = true;
      toolTipDiskPath.SetToolTip(textBoxDiskPath, textBoxDiskPath.Text);
    }

    private void HardDiskControl_MouseMove(object sender, MouseEventArgs e)
    {
      if(textBoxDiskOriginalPath == GetChildAtPoint(e.Location))
      {
        // The flag keeps the tooltip from being shown again on every move while the pointer stays
        // over the box.
        if(!_isToolTipDiskOriginalPathShown)
        {
          toolTipDiskOriginalPath.Show(DiskOriginalPath, this, e.Location);
          _isToolTipDiskOriginalPathShown = true;
        }
      }
      else
      {
        toolTipDiskOriginalPath.Hide(textBoxDiskOriginalPath);
        _isToolTipDiskOriginalPathShown = false;
      }
    }
  }
}
