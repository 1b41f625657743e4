/*
 * Defines a family of license errors that share one abstract base holding a
 * LicenseExceptionReason. Each concrete subclass passes one fixed reason to the base from all
 * three of its constructors. Callers can therefore catch LicenseException and branch on Reason
 * instead of testing the runtime type. The parameterless constructors supply a default user-facing
 * message. The other two constructors let the thrower replace that message and, optionally, wrap
 * the exception that caused the failure.
 */
using System;

namespace LorreTro.License.Tools
{
	/// <summary>
	/// Abstract, so it is only thrown through a subclass that chooses the reason.
	/// </summary>
	public abstract class LicenseException : Exception
	{
		/// <summary>
		/// Passes no message, so Message falls back to the default text of Exception; none of the
		/// subclasses here use this overload.
		/// </summary>
		protected LicenseException (LicenseExceptionReason reason)
		{
			Reason = reason;
		}

		protected LicenseException (string message, LicenseExceptionReason reason)
			: base (message)
		{
			Reason = reason;
		}

		/// <summary>
		/// Keeps the causing exception reachable through InnerException while still tagging the
		/// error with a reason.
		/// </summary>
		protected LicenseException (string message, Exception innerException, LicenseExceptionReason reason)
			: base (message, innerException)
		{
			Reason = reason;
		}

		/// <summary>
		/// Set by every base constructor; the protected setter would let a subclass change it after
		/// construction, which none of the subclasses here do.
		/// </summary>
		public LicenseExceptionReason Reason { get; protected set; }
	}

	/// <summary>
	/// Reason is Invalid whichever constructor is used.
	/// </summary>
	public class InvalidLicenseException : LicenseException
	{
		public InvalidLicenseException ()
			: base ("License is either invalid or corrupted.", LicenseExceptionReason.Invalid)
		{
		}

		public InvalidLicenseException (string message)
			: base (message, LicenseExceptionReason.Invalid)
		{
		}

		public InvalidLicenseException (string message, Exception innerException)
			: base (message, innerException, LicenseExceptionReason.Invalid)
		{
		}
	}

	public class ActivationException : LicenseException
	{
		/// <summary>
		/// The two concatenated literals form one message that "\r\n" splits into two lines when
		/// displayed.
		/// </summary>
		public ActivationException ()
			: base ("Activation period for the license you are using is over. You must activate license to continue using the product." +
				"\r\nMake sure you have an internet access, otherwise you can send activation.dat file from the program directory to support E-mail.",
				LicenseExceptionReason.ActivationRequired)
		{
		}

		public ActivationException (string message)
			: base (message, LicenseExceptionReason.ActivationRequired)
		{
		}

		public ActivationException (string message, Exception innerException)
			: base (message, innerException, LicenseExceptionReason.ActivationRequired)
		{
		}
	}

	/// <summary>
	/// Reason is Expired for all three constructors.
	/// </summary>
	public class ExpiredException : LicenseException
	{
		public ExpiredException ()
			: base ("License has expired", LicenseExceptionReason.Expired)
		{
		}

		public ExpiredException (string message)
			: base (message, LicenseExceptionReason.Expired)
		{
		}

		public ExpiredException (string message, Exception innerException)
			: base (message, innerException, LicenseExceptionReason.Expired)
		{
		}
	}

	/// <summary>
	/// Its default message covers two causes, a tampered license and one activated for another
	/// machine, under the single TamperedLicense reason.
	/// </summary>
	public class TamperedLicenseException : LicenseException
	{
		public TamperedLicenseException ()
			: base ("Invalid license. License is either tampered or activated for another machine.", LicenseExceptionReason.TamperedLicense)
		{
		}

		public TamperedLicenseException (string message)
			: base (message, LicenseExceptionReason.TamperedLicense)
		{
		}

		public TamperedLicenseException (string message, Exception innerException)
			: base (message, innerException, LicenseExceptionReason.TamperedLicense)
		{
		}
	}

	/// <summary>
	/// Reason is AlreadyInstalled for all three constructors.
	/// </summary>
	public class LicenseAlreadyInstalledException : LicenseException
	{
		public LicenseAlreadyInstalledException ()
			: base ("License is already installed.", LicenseExceptionReason.AlreadyInstalled)
		{
		}

		public LicenseAlreadyInstalledException (string message)
			: base (message, LicenseExceptionReason.AlreadyInstalled)
		{
		}

		public LicenseAlreadyInstalledException (string message, Exception innerException)
			: base (message, innerException, LicenseExceptionReason.AlreadyInstalled)
		{
		}
	}

	/// <summary>
	/// Reason is WrongProduct; the default message refers to a bad product code.
	/// </summary>
	public class WrongProductLicenseException : LicenseException
	{
		public WrongProductLicenseException ()
			: base ("Invalid license. Bad product code.", LicenseExceptionReason.WrongProduct)
		{
		}

		public WrongProductLicenseException (string message)
			: base (message, LicenseExceptionReason.WrongProduct)
		{
		}

		public WrongProductLicenseException (string message, Exception innerException)
			: base (message, innerException, LicenseExceptionReason.WrongProduct)
		{
		}
	}

	/// <summary>
	/// Reason is TrialLicenseViolation for all three constructors.
	/// </summary>
	public class TrialLicenseExcepionViolation : LicenseException
	{
		public TrialLicenseExcepionViolation ()
			: base ("Trial license usage violation.", LicenseExceptionReason.TrialLicenseViolation)
		{
		}

		public TrialLicenseExcepionViolation (string message)
			: base (message, LicenseExceptionReason.TrialLicenseViolation)
		{
		}

		public TrialLicenseExcepionViolation (string message, Exception innerException)
			: base (message, innerException, LicenseExceptionReason.TrialLicenseViolation)
		{
		}
	}

	/// <summary>
	/// Reason is LicenseHostLimitExceeded; the default message concerns the number of managed
	/// hosts.
	/// </summary>
	public class HostLimitExceededLicenseException : LicenseException
	{
		public HostLimitExceededLicenseException ()
			: base ("The number of managed hosts exceeded license limit.", LicenseExceptionReason.LicenseHostLimitExceeded)
		{
		}

		public HostLimitExceededLicenseException (string message)
			: base (message, LicenseExceptionReason.LicenseHostLimitExceeded)
		{
		}

		public HostLimitExceededLicenseException (string message, Exception innerException)
			: base (message, innerException, LicenseExceptionReason.LicenseHostLimitExceeded)
		{
		}
	}
}
