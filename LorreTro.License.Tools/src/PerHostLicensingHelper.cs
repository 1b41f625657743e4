using System;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace LorreTro.License.Tools
{
  /// <summary>
  /// Licence status and licence install for products licensed per host (one licence instance a host)
  /// </summary>
  public static class PerHostLicensingHelper
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Checks every licence installed under rootFolder and gives the status text of the licences in force.
    /// The texts are the caller's: fullVersion/trialVersion/freeVersion for the best valid licence (with
    /// expiredDays for a trial, notActivated while its activation is pending and the licence count when
    /// showLicenseCount), freeVersion when no licence is installed, and needActivateTrial, expired or
    /// invalidLic when none of the installed licences passes the check.
    /// </summary>
    /// <returns>The licence in force, or null</returns>
    public static License GetLicenseStatus(string rootFolder, int[] productCodes, out string status,
      string freeVersion, string fullVersion, string trialVersion, string invalidLic, string needActivateTrial,
      string expired, string expiredDays, string notActivated, bool showLicenseCount,
      Action<License> trialValidationHandler)
    {
      LicenseManager licenseManager = new LicenseManager(rootFolder, productCodes, trialValidationHandler: trialValidationHandler);
      License best = null;
      int count = 0, installed = 0;
      bool needActivation = false, isExpired = false;
      foreach (License license in licenseManager.GetLicensesSafe())
      {
        installed++;
        try
        {
          licenseManager.CheckLicense(license);
        }
        catch (Exception ex)
        {
          _log.Error(ex);
          needActivation |= ex is ActivationException;
          isExpired |= ex is ExpiredException;
          continue;
        }
        count += license.LicenceInstances;
        // a full licence goes before a trial or free one, then the one that lasts longer
        if (best == null || (license.IsFullVersion() && !best.IsFullVersion()) ||
            (license.IsFullVersion() == best.IsFullVersion() && license.ExpiredDate > best.ExpiredDate))
          best = license;
      }

      if (best == null)
      {
        if (installed == 0) status = freeVersion;
        else if (needActivation) status = needActivateTrial;
        else if (isExpired) status = expired;
        else status = invalidLic;
        return null;
      }

      status = best.IsTrial() ? trialVersion : best.IsFree() ? freeVersion : fullVersion;
      if (best.IsTrial())
        status += ". " + string.Format(expiredDays, Math.Max(0, (int)Math.Ceiling((best.ExpiredDate - DateTime.Now).TotalDays)));
      if (best.IsActivated() == License.ActivationStatus.NotActivated)
        status += " (" + notActivated + ")";
      if (showLicenseCount)
        status += string.Format(", licenses: {0}", count);
      return best;
    }

    /// <summary>
    /// Asks the user for a licence and installs it under rootFolder through the licence dialog
    /// </summary>
    /// <param name="showBuyLink">If the dialog offers the buy link (buyUrl)</param>
    /// <returns>True if a licence was installed</returns>
    public static bool RequestLicense(string rootFolder, int[] productCodes, bool showBuyLink, string buyUrl,
      Action<License> trialValidationHandler)
    {
      using (LicenseDialog dialog = new LicenseDialog(rootFolder, productCodes, trialValidationHandler)
      {
        Title = "License required",
        BuyUrl = showBuyLink ? buyUrl : null
      })
      {
        return dialog.ShowDialog() == DialogResult.OK;
      }
    }
  }
}
