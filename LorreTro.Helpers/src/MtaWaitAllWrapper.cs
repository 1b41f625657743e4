/*
 * Runs WaitHandle.WaitAll from any thread. WaitAll with several handles isn't supported on an STA
 * thread, so when the caller isn't MTA, the wait runs on a new MTA thread that the caller joins.
 * The result and any exception are stored in fields of the worker instance. The static WaitAll
 * reads them back after the wait, rethrowing the exception if there is one.
 */
using System;
using System.Threading;

namespace LorreTro.Helpers
{
    public class MtaWaitAllWrapper
    {
        private readonly WaitHandle[] _waitHandles;

        private readonly Int32 _millisecondsTimeout;

        private Boolean _waitResult;

        private Exception _error;

        private MtaWaitAllWrapper(Int32 millisecondsTimeout, params WaitHandle[] waitHandles)
        {
            if (waitHandles == null) throw new ArgumentNullException("waitHandles");

            _waitHandles         = waitHandles;
            _millisecondsTimeout = millisecondsTimeout;
        }


        private void WaitAll()
        {
            // An empty handle array returns false without waiting, because _waitResult keeps its
            // default.
            if (_waitHandles == null || _waitHandles.Length == 0) return;

            if ((_waitHandles.Length != 0)
                &&
                (Thread.CurrentThread.GetApartmentState() != ApartmentState.MTA))
            {
                var thread = new Thread(OnWaitAll);
                thread.SetApartmentState(ApartmentState.MTA);
                thread.Start();
                thread.Join();
            }
            else
                OnWaitAll();
        }


        private void OnWaitAll()
        {
            try { _waitResult = WaitHandle.WaitAll(_waitHandles, _millisecondsTimeout, false); } catch (Exception ex) { _error = ex; }
        }


        public static Boolean WaitAll(Int32 millisecondsTimeout, params WaitHandle[] waitHandles)
        {
            var mtaWorker = new MtaWaitAllWrapper(millisecondsTimeout, waitHandles);
            mtaWorker.WaitAll();
            if (mtaWorker._error != null) throw mtaWorker._error;
            return mtaWorker._waitResult;
        }
    }
}
