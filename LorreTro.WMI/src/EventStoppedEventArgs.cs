using System;

namespace LorreTro.WMI
{
    /// <summary>
    /// Provides data for <see cref="WmiEvent.EventStopped"/> event.
    /// </summary>
    public class EventStoppedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventStoppedEventArgs"/> class.
        /// </summary>
        /// <param name="stopReason">The reason why event is stopped.</param>
        public EventStoppedEventArgs(Exception stopReason)
        {
            // Stored without validation; a null stop reason is accepted and passed through to
            // handlers unchanged.
            StopReason = stopReason;
        }

        /// <summary>
        /// Reason why event is stopped
        /// </summary>
        public Exception StopReason { get; }
    }
}
