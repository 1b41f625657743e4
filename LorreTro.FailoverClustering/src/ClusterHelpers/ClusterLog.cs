using System;
using log4net;

namespace LorreTro.FailoverClustering.ClusterHelpers
{
    /// <summary>
    /// The log of the cluster notifications.
    /// </summary>
    internal static class ClusterLog
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ClusterLog));

        public static void LogWarning(string message)
        {
            Log.Warn(message);
        }

        public static void LogException(Exception exception, string message)
        {
            Log.Error(message, exception);
        }
    }
}
