/*
 * Shows product, version and license details, and lets the user install or remove license files.
 * The constructor checks the license once; on load the labels are filled, and LoadLicense fills
 * the status label and the list, tagging each row with its License object. Selecting a row stores
 * it in _selectedLicenseItem and shows the remove link, which deletes that row's file. Install and
 * remove both reload the list and call ProductInfo.UpdateLicenseHelpers. Closing the dialog while
 * the license check fails also closes the open form named "MainForm".
 */
using LorreTro.License.Tools;
using LorreTro.Manager.Tools.Properties;
using LorreTro.UI;
using log4net;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LorreTro.Manager.Tools
{
	public partial class AboutDialog : Form
	{
		/// <summary>
		/// Row picked in the list, or null when none is selected; its Tag holds the License that
		/// the remove link acts on.
		/// </summary>
		private ListViewItem _selectedLicenseItem;
		/// <summary>
		/// Host count shown as licenses in use; a negative value, such as the default -1, hides the
		/// count label.
		/// </summary>
		private readonly int _totalHostCount;
		public string ProductTitle { get; private set; }

		public AboutDialog(string productTitle, int totalHostCount = -1)
		{
			InitializeComponent();

			_totalHostCount = totalHostCount;
			// A null or empty title falls back to ProductInfo's own product title.
			ProductTitle = string.IsNullOrEmpty(productTitle) ? ProductInfo.GetProductTitle() : productTitle;
			// Runs after InitializeComponent so that a failure can write its message into
			// labelLicenseStatus; an error box is also shown.
			ValidateLicense();
		}

		private void LinkLabel1LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Process.Start(ProductInfo.CompanyUrl);
			}
			catch
			{
				// ignored
			}
		}

		private void AboutDialogLoad(object sender, EventArgs e)
		{
			// Set before the engine suffix below is appended, so the window caption keeps the
			// plain title while labelProductTitle gets the suffix.
			Text = Resources.About + ProductTitle;

			if (ProductInfo.IsManagerPlus())
			{
				var engine = ProductInfo.GetAvEngine();
				if (engine != ProductInfo.AvEngine.Unknown)
					ProductTitle += string.Format(" (Antivirus engine: {0})", engine);
			}

			labelProductTitle.Text = ProductTitle;

			string instanceName = ProductInfo.GetInstanceName();
			if (!string.IsNullOrEmpty(instanceName))
			{
				labelInstance.Text = string.Format("Instance: {0}", instanceName);
				labelInstance.Visible = true;
			}

			pictureBoxAboutImage.Image = ProductInfo.GetAboutImage();
			labelVersion.Text = string.Format(Resources.VersionFormat, ProductInfo.GetVersionString());
			using (new WaitCursor())
			{
				LoadLicense();
			}
			if (!ProductInfo.IsManagerPlus())
				columnExpiredDate.Text = Resources.LicenseExpiration;

		}

		private bool ValidateLicense(bool showMessageBox = true)
		{
			try
			{
				// Only a thrown InvalidOperationException matters here; the returned helper is not
				// kept.
				ProductInfo.GetProductLicenseHelper();
				return true;
			}
			catch (InvalidOperationException ex)
			{
				labelLicenseStatus.Text = ex.Message;

				labelLicenseCount.Visible = false;

				Log.Error(ex.Message);
				if (showMessageBox)
					ProductInfo.MsgBoxErrorDetailsInLog(ex.Message);
				return false;
			}
		}

		private void LoadLicense()
		{
			string status;
			PerHostLicensingHelper.GetLicenseStatus(ProductInfo.GetLicenseManagerDir(),
						ProductInfo.ManagerAndManagerPlus, out status,
						freeVersion: "Free version", fullVersion: "Full version",
						trialVersion: "Free version", invalidLic: "Invalid", needActivateTrial: "Need to activate",
						expired: "Expired", expiredDays: "Expires in {0} days", notActivated: "not activated",
						showLicenseCount: true, trialValidationHandler: ProductInfo.TrialValidation);
			labelLicenseStatus.Text = status;

			var licenseMan = new LicenseManager(ProductInfo.GetLicenseManagerDir(),
				ProductInfo.IsManagerPlus() ? ProductInfo.ManagerPlus : ProductInfo.Manager, 1.2,
				trialValidationHandler: ProductInfo.TrialValidation);
			try
			{
				var ids = ProductInfo.GetProductConstants();

				if (ProductInfo.IsManagerPlus())
				{
					if (_totalHostCount >= 0)
					{
						labelLicenseCount.Text = string.Format("Licenses in use: {0} of {1}",
							_totalHostCount, licenseMan.GetInstanceLicensesCount(true));
						labelLicenseCount.Visible = true;
					}
					else
						labelLicenseCount.Visible = false;
				}

				listView1.Items.Clear();
				int index = 1;
				foreach (var license in licenseMan.GetLicensesSafe())
				{
					var item = new ListViewItem(index.ToString(CultureInfo.InvariantCulture)) { Tag = license };
					// Rows for licenses past their expiration date, or whose product code is not
					// among this product's constants, are drawn in red.
					if (license.ExpiredDate < DateTime.Now || !ids.Contains(license.ProductCode))
						item.ForeColor = Color.Red;
					item.SubItems.Add(license.DateTimeInstalled.ToShortDateString());
					item.SubItems.Add(license.LicenceInstances.ToString(CultureInfo.InvariantCulture));
					// The CPU column is twice the license count, so 3 licenses show 6.
					item.SubItems.Add((license.LicenceInstances * 2).ToString(CultureInfo.InvariantCulture));
					item.SubItems.Add(license.ExpiredDate.ToShortDateString());
					listView1.Items.Add(item);
					index++;
				}
			}
			catch
			{
				// ignored
			}
		}

		private void LinkLabelInstallLicenseLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Checks the text that LoadLicense wrote. Unless the status begins with "Full
			// version", the helper's request flow runs; otherwise a LicenseDialog adds another
			// license, and cancelling it skips the reload below.
			if (!labelLicenseStatus.Text.StartsWith("Full version"))
			{
				PerHostLicensingHelper.RequestLicense(ProductInfo.ProgramDataPath, ProductInfo.GetProductConstants(),
					true, ProductInfo.GetByuProductUrl(), ProductInfo.TrialValidation);
			}
			else
			{
				LicenseDialog licenseDialog = new LicenseDialog(ProductInfo.ProgramDataPath,
															ProductInfo.GetProductConstants())
				{
					Title = "Install new license",
					BuyUrl = ProductInfo.GetByuProductUrl()
				};

				if (licenseDialog.ShowDialog() != DialogResult.OK) return;
			}

			using (new WaitCursor())
			{
				LoadLicense();
				ProductInfo.UpdateLicenseHelpers();
			}
		}

		private void linkLabelRemoveLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LorreTro.License.Tools.License license = _selectedLicenseItem?.Tag as LorreTro.License.Tools.License;
			if (license == null)
				return;
			try
			{
				// Only a license still in force asks for confirmation; an expired one is deleted
				// without asking.
				if (!license.IsExpired())
					if (
						MessageBox.Show("Selected license will be deleted?",
							ProductInfo.GetProductName() + " License Manager", MessageBoxButtons.OKCancel,
							MessageBoxIcon.Question) != DialogResult.OK) return;
				// Thrown so that the catch below logs and reports it in the same way as a failed
				// delete.
				if (string.IsNullOrEmpty(license.LicensePath)) throw new InvalidOperationException("License path is unknown");

				using (new WaitCursor())
				{
					File.Delete(license.LicensePath);
					LoadLicense();
					ProductInfo.UpdateLicenseHelpers();
				}
			}
			catch (Exception ex)
			{
				var errMsg = string.Format("License with id: {0} can't be removed. File path: '{1}'",
					license.LicenseId, string.IsNullOrEmpty(license.LicensePath) ? "<<Unknown>>" : license.LicensePath);
				Log.Error(errMsg, ex);
				ProductInfo.MsgBoxErrorDetailsInLog(errMsg);
			}
			// Runs after both success and failure, and disables OK while the remaining licenses
			// fail validation.
			buttonOk.Enabled = ValidateLicense(false);
		}

		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (listView1.SelectedItems.Count > 0)
			{
				ListViewItem selectedItem = listView1.SelectedItems[0];
				_selectedLicenseItem = selectedItem;
			}
			else
				_selectedLicenseItem = null;
			linkLabelRemoveLicense.Visible = _selectedLicenseItem != null;
		}

		private void AboutDialog_FormClosed(object sender, FormClosedEventArgs e)
		{
			// A failure shows an error box, then asks the "MainForm" form, if open, to close on
			// its own thread through Invoke.
			if (!ValidateLicense(true))
			{
				var form = System.Windows.Forms.Application.OpenForms["MainForm"];
				form?.Invoke(new Action(form.Close));
			}
		}
	}
}
