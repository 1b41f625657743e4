namespace LorreTro.License.Tools
{
  /// <summary>
  /// Why a licence was refused; one value per LicenseException subclass
  /// </summary>
  public enum LicenseExceptionReason
  {
    Invalid,
    ActivationRequired,
    Expired,
    TamperedLicense,
    AlreadyInstalled,
    WrongProduct,
    TrialLicenseViolation,
    LicenseHostLimitExceeded
  }
}
