using System;
using System.Diagnostics;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling
{
    /// <summary>
    /// Exception policy of the firewall line: a handled exception is logged with its stack trace
    /// in the "Diagnostic" category at Error level.
    /// </summary>
    public static class ExceptionPolicy
    {
        /// <summary>
        /// Returns whether the caller should rethrow; the policy logs only, so never.
        /// </summary>
        public static bool HandleException(Exception exceptionToHandle)
        {
            Logger.Write(exceptionToHandle.ToString(), "Diagnostic", TraceEventType.Error);
            return false;
        }
    }
}
