using System;
using System.Threading;

namespace LorreTro.CommonHelpers
{
    /// <summary>
    /// Converts the <see cref="WaitHandle.WaitAll(WaitHandle[], Int32, Boolean)"/> to MTA thread
    /// </summary>
    public class MtaWaitAllWrapper
    {
        #region Private
        private readonly WaitHandle[] waitHandles;
        private readonly int millisecondsTimeout;
        private bool waitResult;
        private Exception error;

        /// <summary>
        /// The timeout is passed to WaitHandle.WaitAll unchanged, so -1 (Timeout.Infinite) waits
        /// with no limit.
        /// </summary>
        private MtaWaitAllWrapper(int millisecondsTimeout, params WaitHandle[] waitHandles)
        {
            if (waitHandles == null)
            {
                throw new ArgumentNullException("waitHandles");
            }

            this.waitHandles = waitHandles;
            this.millisecondsTimeout = millisecondsTimeout;
        }

        private void WaitAll()
        {
            // An empty array is turned down with ArgumentOutOfRangeException instead of being
            // waited on.
            if (waitHandles == null || waitHandles.Length == 0)
            {
                throw new ArgumentOutOfRangeException("waitHandles");
            }

            // WaitHandle.WaitAll with several handles throws NotSupportedException on an STA
            // thread, so the wait is done on a new MTA thread.
            if (waitHandles.Length > 0 && Thread.CurrentThread.GetApartmentState() != ApartmentState.MTA)
            {
                // initialize the thread and execute the WaitAll
                var thread = new Thread(OnWaitAll);
                thread.SetApartmentState(ApartmentState.MTA);
                thread.Start();
                // The calling thread blocks until the helper thread finishes, so the result and
                // error fields are set before they are read.
                thread.Join();
            }
            else
            {
                OnWaitAll();
            }
        }

        private void OnWaitAll()
        {
            try
            {
                waitResult = WaitHandle.WaitAll(waitHandles, millisecondsTimeout, false);
            }
            catch (Exception exp)
            {
                // The exception is stored so it can be thrown again on the caller's thread instead
                // of being lost on the helper thread.
                error = exp;
            }
        }
        #endregion

        /// <summary>
        /// Waits for all of the elements in the specified array to receive a signal, 
        /// using a number of milliseconds to measure the time interval, without exiting
        /// the synchronization domain before the wait.
        /// </summary>
        /// <param name="millisecondsTimeout">The number of milliseconds to wait,</param>
        /// <param name="waitHandles">Handles to wait one</param>
        /// <returns>true when wait succeeded</returns>
        public static bool WaitAll(int millisecondsTimeout, params WaitHandle[] waitHandles)
        {
            var wrapper = new MtaWaitAllWrapper(millisecondsTimeout, waitHandles);
            wrapper.WaitAll();

            if (wrapper.error != null)
            {
                // Throwing the stored exception again replaces its original stack trace with this
                // one.
                throw wrapper.error;
            }
            else
            {
                return wrapper.waitResult;
            }
        }
    }
}
