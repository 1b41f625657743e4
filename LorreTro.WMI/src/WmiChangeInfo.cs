namespace LorreTro.WMI
{
    using System.Management;

    /// <summary>
    /// Providing access to changed WMI object.
    /// </summary>
    public class WmiChangeInfo : System.IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WmiChangeInfo"/> class.
        /// </summary>
        /// <param name="newEvent">
        /// WMI ChangedEvent.
        /// </param>
        public WmiChangeInfo(ManagementBaseObject newEvent)
        {
            // The event is disposed when the constructor returns, so the caller must not use it
            // afterwards. This instance owns TargetInstance.
            using (newEvent)
            {
                this.Operation = newEvent.GetWmiOperation();
                // A null TargetInstance stays null, which the null-conditional in Dispose allows
                // for. Any other non-ManagementBaseObject value throws InvalidCastException.
                this.TargetInstance = (ManagementBaseObject)newEvent["TargetInstance"];
            }
        }

        /// <summary>
        /// Gets the Operation reason.
        /// </summary>
        public WmiOperation Operation { get; }

        /// <summary>
        /// Gets the changed WMI Object.
        /// </summary>
        public ManagementBaseObject TargetInstance { get; }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.TargetInstance?.Dispose();
            }
        }

        /// <summary>
        /// Use C# destructor syntax for finalization code.
        /// This destructor will run only if the Dispose method 
        /// does not get called.
        /// </summary>
        ~WmiChangeInfo()
        {
            // The finalizer passes false, which releases nothing. Only an explicit Dispose
            // disposes TargetInstance.
            this.Dispose(false);
        }
    }
}
