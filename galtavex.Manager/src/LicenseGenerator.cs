/*
 * Watches whether a management service can be reached and reports changes in that state to
 * subscribers. Start launches a background loop that probes the service through the IDCInfo at a
 * fixed interval, and Stop cancels it. Both the loop and WcfErrorHandler route exceptions through
 * CheckError, which shares the Available flag and raises ManagementServiceStateChanged only when
 * that flag flips. A successful probe restores availability.
 */
using System;
using System.Threading;
using System.ServiceModel;
using LorreTro.Manager.Interfaces;

namespace LorreTro.Manager
{
    /// <summary>
    /// Carries the new state; Error holds the failure that made the service unavailable and stays
    /// null when it comes back.
    /// </summary>
    public class ManagementServiceStateChangedEventArgs : EventArgs
    {
        public ManagementServiceStateChangedEventArgs(bool available, Exception error = null)
        {
            Available = available;
            Error = error;
        }

        public bool Available { get; private set; }
        public Exception Error { get; private set; }
    }

    public class ManagementServiceCheck
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Bounds how long Stop waits for the check thread to finish before aborting it.
        /// </summary>
        private static readonly TimeSpan ExitWaitTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The pause between probes, so the first probe runs about ten seconds after Start.
        /// </summary>
        private static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(10);

        private readonly IDCInfo _info;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private System.Threading.Thread _checkThread;

        public ManagementServiceCheck(IDCInfo info)
        {
            _info = info;

            // Starting as available means the first failure raises an event, while a first success
            // raises none.
            Available = true;
        }

        public void Start()
        {
            if (!Tools.ProductInfo.IsManagerPlus())
                return;

            _checkThread = new System.Threading.Thread(CheckThread) {Name = "Check Management Service", IsBackground = true};
            _checkThread.Start();
        }

        public void Stop()
        {
            // Cancelling comes before the product check, so the token is cancelled for every
            // product.
            _cts.Cancel();

            if (!Tools.ProductInfo.IsManagerPlus())
                return;

            if (!_checkThread.Join(ExitWaitTimeout))
                _checkThread.Abort();
        }

        public bool Available { get; private set; }

        private async void CheckThread()
        {
            try
            {
                while (true)
                {
                    // Cancelling the token makes the delay throw OperationCanceledException, which
                    // the outer catch swallows to end the loop.
                    await System.Threading.Tasks.Task.Delay(CheckTimeout, _cts.Token).ConfigureAwait(false);
                    try
                    {
                        // The returned count is discarded; the call only proves the service
                        // answers.
                        _info.GetTotalHostCount();

                        if (!Available)
                        {
                            Available = true;

                            ManagementServiceStateChanged?.Invoke(this, new ManagementServiceStateChangedEventArgs(true));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Communication failures mark the service unavailable and the loop keeps
                        // polling; any other exception is rethrown.
                        if (!CheckError(ex))
                            throw;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        public event EventHandler<ManagementServiceStateChangedEventArgs> ManagementServiceStateChanged;

        /// <summary>
        /// Every path ends in a throw. A communication failure, which also updates the state, is
        /// wrapped in an EndpointNotFoundException.
        /// </summary>
        public void WcfErrorHandler(Exception ex)
        {
            if (!Tools.ProductInfo.IsManagerPlus())
                throw ex;

            if (!CheckError(ex))
                throw ex;

            throw new EndpointNotFoundException("Management service communication failed", ex);
        }

        public bool CheckError(Exception ex)
        {
            if (IsCommunicationProblem(ex))
            {
                Log.WarnFormat("Management service communication failed. Error: {0}", ex.Message);

                // Only the change from available to unavailable raises the event; repeated
                // failures are just logged.
                if (Available)
                {
                    Available = false;

                    ManagementServiceStateChanged?.Invoke(this, new ManagementServiceStateChangedEventArgs(false, ex));
                }

                return true;
            }

            Log.ErrorFormat("Unknown communication error: {0}", ex.Message);

            return false;
        }

        public static bool IsCommunicationProblem(Exception ex)
        {
            return ex is EndpointNotFoundException || ex is CommunicationException || ex is TimeoutException;
        }
    }
}
