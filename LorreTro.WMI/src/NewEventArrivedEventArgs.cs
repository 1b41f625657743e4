using System.Management;

namespace LorreTro.WMI
{
    /// <summary>
    /// Provides data for the <see cref="WmiEvent.NewEventArrived"/> event.
    /// </summary>
    public class NewEventArrivedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewEventArrivedEventArgs"/> class.
        /// </summary>
        /// <param name="scope">The <see cref="ManagementScope"/> that was used to subscribe the event.</param>
        /// <param name="newEvent">The new event.</param>
        public NewEventArrivedEventArgs(ManagementScope scope, ManagementBaseObject newEvent)
        {
            // Both values are stored as given with no null check, so handlers must cope with a
            // null scope or event object.
            Scope = scope;
            // The event object is kept as received and is not copied here.
            NewEvent = newEvent;
        }

        /// <summary>
        /// Management scope
        /// </summary>
        public ManagementScope Scope { get; }

        /// <summary>
        /// New WMI event
        /// </summary>
        public ManagementBaseObject NewEvent { get; }
    }
}
