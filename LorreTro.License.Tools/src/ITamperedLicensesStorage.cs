using System;
using System.Collections.Generic;

namespace LorreTro.License.Tools
{
  /// <summary>
  /// Keeps the licences found tampered (bound to another machine) with the time each was first seen.
  /// LicenseManager lets such a licence run on for <see cref="LicenseManager.TamperedLicensesTimeout"/> days
  /// from that time, and License.Load moves its expiry date to the same point.
  /// </summary>
  public interface ITamperedLicensesStorage
  {
    /// <summary>
    /// Returns licence id -> time the licence was first found tampered (null when nothing is stored)
    /// </summary>
    IDictionary<Guid, DateTime> GetTamperedLicensesInfo();

    /// <summary>
    /// Stores the licence as tampered from now on
    /// </summary>
    void AddTamperedLicense(Guid licenseId);
  }
}
