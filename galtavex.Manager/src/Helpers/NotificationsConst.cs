namespace LorreTro.Manager.Helpers
{
	/// <summary>
	/// The roaming settings that switch the mail notice of each monitor notification on (the
	/// Options dialog writes them, the notifier's settings provider reads them).
	/// </summary>
	public static class NotificationsConst
	{
		public const string MaxUsageThresholReached = "NotificationMaxUsageThresholReached";
		public const string MinAvailableThresholdReached = "NotificationMinAvailableThresholdReached";
		public const string VmHangDetected = "NotificationVmHangDetected";
		public const string HostMaintenanceStatusChanged = "NotificationHostMaintenanceStatusChanged";
		public const string VmHealthAlertDetected = "NotificationVmHealthAlertDetected";
	}
}
