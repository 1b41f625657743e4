/*
 * Formats each message with the invariant culture and passes it to Logger.Write under one fixed
 * category. The public methods differ only in the TraceEventType severity they pass.
 */
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using System.Management;
using System.Globalization;
using System.Diagnostics;

namespace LorreTro.VirtualFirewall
{
    internal static class Tracer
    {
        const string loggingCategory = "vFWManager";

        /// <summary>
        /// Formatting follows string.Format rules, so a placeholder index with no matching argument
        /// throws FormatException before anything is logged.
        /// </summary>
        public static void TraceVerbose(string format, params object[] args)
        {
            TraceMessage(string.Format(CultureInfo.InvariantCulture, format, args), TraceEventType.Verbose);
        }

        public static void TraceInformation(string format, params object[] args)
        {
            TraceMessage(string.Format(CultureInfo.InvariantCulture, format, args), TraceEventType.Information);
        }

        public static void TraceWarning(string format, params object[] args)
        {
            TraceMessage(string.Format(CultureInfo.InvariantCulture, format, args), TraceEventType.Warning);
        }

        public static void TraceError(string format, params object[] args)
        {
            TraceMessage(string.Format(CultureInfo.InvariantCulture, format, args), TraceEventType.Error);
        }


        private static void TraceMessage(string message, TraceEventType severity)
        {
            Logger.Write(message, loggingCategory, severity);
        }



    }
}
