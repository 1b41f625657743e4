/*
 * Defines an exception that carries a KVPFailReason, set only from inside this assembly, along
 * with a helper that turns a guest service operational status code into a text explanation.
 */
using System;

namespace LorreTro.CommonHelpers
{
    public class KVPInvalidOperationException : Exception
    {
        /// <summary>
        /// Set once by the constructor and read only through Reason.
        /// </summary>
        private KVPFailReason reason;

        internal KVPInvalidOperationException(KVPFailReason reason, string message)
            : base(message)
        {
            this.reason = reason;
        }

        /// <summary>
        /// A switch maps status codes to text: 3, 7, 12 and 13 each get a fixed sentence, 2 leaves
        /// the empty string, and any other value yields "Unknown". For example, 12 returns the
        /// not-installed-or-not-contacted text, and 5 returns "Unknown".
        /// </summary>
        internal static string GetOperationalStatusMessage(UInt16 operationalStatus)
        {
            string kvpFailReason = string.Empty;

            switch (operationalStatus)
            {                   //Operational Status
                case 3:  // 3 = OK
                    kvpFailReason = "The service is operating normally but the guest service negotiated a compatible communications protocol version";
                    break;
                case 7:  // 7 = Version Mismatch
                    kvpFailReason = "The guest does not support a compatible protocol version";
                    break;
                case 12:  // 12 = No Contact
                    kvpFailReason = "The guest service is not installed or has not yet been contacted";
                    break;
                case 13:  // 13 = Lost Communication
                    kvpFailReason = "The guest service is no longer responding normally";
                    break;
                case 2: //The guest is operational but does not support Hyper-V Data Exchange Services. This can happen when guest integration components are being installed.
                    break;
                default:
                    kvpFailReason = "Unknown";
                    break;
            }

            return kvpFailReason;
        }


        public KVPFailReason Reason 
        {
            get { return reason; }
        }
    }
}
