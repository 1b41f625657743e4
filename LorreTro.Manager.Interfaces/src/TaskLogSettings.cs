/*
 * Exposes the task log retention period in days, read from roaming settings on every access.
 */
using LorreTro.Helpers.Storage;

namespace LorreTro.Manager.Interfaces
{
    public static class TaskLogSettings
    {
        /// <summary>
        /// This value is passed to GetValueOrDefault as the default for the setting.
        /// </summary>
        private const int DefaultRetentionPeriodInDays = 7;

        public static int RetentionPeriodInDays
            => ApplicationData.Current.RoamingSettings.GetValueOrDefault("TaskLog.RetentionPeriodInDays", DefaultRetentionPeriodInDays);
    }
}
