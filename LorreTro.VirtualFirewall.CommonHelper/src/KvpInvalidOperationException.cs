/*
 * Exception raised when key/value pair access through WMI fails, carrying a KvpFailReason
 * alongside the message. A static helper turns an OperationalStatus into readable text for
 * building such messages.
 */
using System;
using System.Management;
using LorreTro.Virtualization.Enums;

namespace LorreTro.VirtualFirewall.CommonHelper
{
    /// <summary>
    /// An exception that indicates an issue accessing the key/value pairs using the Msvm_KvpExchangeComponent via WMI
    /// </summary>
    public class KvpInvalidOperationException : Exception
    {
        readonly KvpFailReason _reason;

        /// <summary>
        /// Internal, so only code in this assembly can raise it; the reason is exposed read-only
        /// through Reason.
        /// </summary>
        internal KvpInvalidOperationException(KvpFailReason reason, string message) : base (message)
        {
            _reason = reason;
        }


        /// <summary>
        /// Ok maps to an empty string, so callers get no text when nothing is wrong; four other
        /// states get fixed descriptions.
        /// </summary>
        internal static string GetOperationalStatusMessage(OperationalStatus operationalStatus)
        {
            String message = String.Empty;
            switch (operationalStatus)
            {
                case OperationalStatus.Ok:
                    break;
                case OperationalStatus.Degraded:
                    message = "The service is operating normally but the guest service negotiated a compatible communications protocol version";
                    break;
                case OperationalStatus.NonRecoverableError:
                    message = "The guest does not support a compatible protocol version";
                    break;
                case OperationalStatus.NoContact:
                    message = "The guest service is not installed or has not yet been contacted";
                    break;
                case OperationalStatus.LostCommunication:
                    message = "The guest service is no longer responding normally";
                    break;
                default:
                    // Unlisted values fall back to the enumeration's name, or its number if
                    // undefined, so the message is not empty for them.
                    message = operationalStatus.ToString();
                    break;
            }
            return message;
        }

        /// <summary>
        /// Gets a value indicating the reason for the error
        /// </summary>
        public KvpFailReason Reason
        {
            get { return _reason; }
        }
    }
}
