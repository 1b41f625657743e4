/*
 * Builds readable error text from Win32 codes and exceptions. GetWindowsErrorMessage reads a
 * code's text from the system message table. GetErrorMessage falls back to that only for a
 * COMException with an empty message. GetDetailedErrorMessage extends GetErrorMessage by appending
 * the messages of the inner exception chain.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace LorreTro.Helpers
{
    public static class ErrorHelper
    {
        public static string GetWindowsErrorMessage(int errorCode)
        {
            var lpMsgBuf = IntPtr.Zero;
            var dwFlags = Convert.ToInt32(NativeMethods.FormatMessageFlags.FORMAT_MESSAGE_FROM_SYSTEM |
                                           NativeMethods.FormatMessageFlags.FORMAT_MESSAGE_ALLOCATE_BUFFER |
                                           NativeMethods.FormatMessageFlags.FORMAT_MESSAGE_IGNORE_INSERTS,
                                           CultureInfo.InvariantCulture);

            var lpSource = IntPtr.Zero;
            var lpArguments = IntPtr.Zero;

            // With FORMAT_MESSAGE_ALLOCATE_BUFFER the system allocates the string and writes its
            // pointer into lpMsgBuf; a zero return means no text was produced.
            var lSize = NativeMethods.FormatMessageW(dwFlags, ref lpSource, errorCode, 0, ref lpMsgBuf, 0, ref lpArguments);
            if (lSize == 0)
                throw new Exception("Failed to format message for error code " + errorCode.ToString(CultureInfo.InvariantCulture) + ". ");

            var sb = new StringBuilder();
            sb.AppendFormat("{0} (Error code: {1})", Marshal.PtrToStringUni(lpMsgBuf), errorCode);

            Marshal.FreeHGlobal(lpMsgBuf);

            return sb.ToString();
        }


        public static string GetErrorMessage(Exception ex, string errorPrefix = null)
        {
            // The default survives for a null exception and for an empty message that no COM error
            // code can fill.
            var errorMessage = "Unknown error";

            if (ex != null)
            {
                errorMessage = ex.Message;
                if (string.IsNullOrEmpty(errorMessage))
                {
                    var comException = ex as COMException;
                    if (comException != null)
                        errorMessage = string.IsNullOrEmpty(comException.Message)
                            ? GetWindowsErrorMessage(comException.ErrorCode)
                            : comException.Message;

                    if (string.IsNullOrEmpty(errorMessage))
                        errorMessage = "Unknown error";
                }
            }

            if (string.IsNullOrEmpty(errorPrefix)) return errorMessage;

            // Example: prefix "Load failed: " and message "Access denied" give "Load failed:
            // Access denied".
            return errorPrefix.Trim() + " " + errorMessage;
        }


        public static string GetDetailedErrorMessage(this Exception ex, string errorPrefix = null)
        {
            var errorMessage = GetErrorMessage(ex, errorPrefix);

            for (var innerEx = ex?.InnerException; innerEx != null; innerEx = innerEx.InnerException)
            {
                // Inner messages already contained in the outermost exception's message are
                // skipped, so repeated wrapping doesn't duplicate text. Each appended one follows
                // a period and a space, e.g. "Save failed" plus inner "Disk full" gives "Save
                // failed. Disk full".
                if (!ex.Message.Contains(innerEx.Message))
                {
                    errorMessage = errorMessage.Trim();
                    if (!errorMessage.EndsWith(".")) errorMessage += ".";
                    errorMessage += " ";
                    errorMessage += innerEx.Message;
                }
            }

            return errorMessage;
        }
    }
}
