using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace LorreTro.License.Tools
{
  /// <summary>
  /// Lets the user paste a licence or pick a licence file and installs it under the root folder.
  /// ShowDialog gives OK only when the licence passed the check and was installed.
  /// </summary>
  public partial class LicenseDialog : Form
  {
    private readonly string _rootFolder;
    private readonly int[] _productCodes;
    private readonly Action<License> _trialValidationHandler;

    public LicenseDialog(string rootFolder, int[] productCodes, Action<License> trialValidationHandler = null)
    {
      InitializeComponent();
      _rootFolder = rootFolder;
      _productCodes = productCodes;
      _trialValidationHandler = trialValidationHandler;
    }

    /// <summary>
    /// Gets or sets the dialog caption
    /// </summary>
    public string Title
    {
      get { return Text; }
      set { Text = value; }
    }

    /// <summary>
    /// Gets or sets the page where a licence is bought; the link is hidden while it is empty
    /// </summary>
    public string BuyUrl
    {
      get { return _buyUrl; }
      set
      {
        _buyUrl = value;
        linkLabelBuy.Visible = !string.IsNullOrEmpty(value);
      }
    }
    private string _buyUrl;

    private void ButtonLoadFileClick(object sender, EventArgs e)
    {
      using (OpenFileDialog dialog = new OpenFileDialog { Filter = "License files (*.txt;*.lic)|*.txt;*.lic|All files (*.*)|*.*" })
      {
        if (dialog.ShowDialog(this) == DialogResult.OK)
          textBoxLicense.Text = File.ReadAllText(dialog.FileName).Trim();
      }
    }

    private void LinkLabelBuyLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      try
      {
        Process.Start(BuyUrl);
      }
      catch
      {
        // ignored
      }
    }

    private void ButtonOkClick(object sender, EventArgs e)
    {
      try
      {
        new LicenseManager(_rootFolder, _productCodes, trialValidationHandler: _trialValidationHandler)
          .InstallLicense(textBoxLicense.Text);
        DialogResult = DialogResult.OK;
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, ex is LicenseException ? ex.Message : "License is not valid", Text,
          MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }
}
