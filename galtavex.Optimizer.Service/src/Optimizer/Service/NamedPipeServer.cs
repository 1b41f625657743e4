/*
 * Serves one client at a time over a named pipe from a dedicated background thread. The
 * constructor chosen fixes the mode: in InOut mode each line read is passed to the callback and
 * its result is written back, while in Out mode the callback's results are written with no input.
 * Start blocks until the pipe stream exists or its creation has failed, then the thread loops
 * accepting clients, and a null callback result ends the session and disconnects. Stop cancels the
 * token source and joins the thread; each Start replaces _ctsStop and _pipeThread.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using log4net;
using LorreTro.Helpers;

namespace LorreTro.Optimizer.Service
{
    internal class NamedPipeServer
    {
        #region Private Fields

        private CancellationTokenSource _ctsStop;
        private Thread _pipeThread;
        private readonly Func<string, string> _queryInOutProcessing;
        private readonly Func<string> _queryOutProcessing;
        private readonly string _pipeName;
        private readonly bool _isInOut;
        /// <summary>
        /// Set by the BeginWaitForConnection callback, so the wait below wakes on either a client
        /// connecting or cancellation.
        /// </summary>
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Private Methods

        /// <summary>
        /// Stores only the name; each internal constructor sets exactly one callback plus the
        /// _isInOut flag that picks it.
        /// </summary>
        private NamedPipeServer(string pipeName)
        {
            _pipeName = pipeName;
        }

        internal NamedPipeServer(string pipeName, Func<string, string> queryInOutProcessing) : this(pipeName)
        {
            _queryInOutProcessing = queryInOutProcessing;
            _isInOut = true;
        }

        internal NamedPipeServer(string pipeName, Func<string> queryOutProcessing) : this(pipeName)
        {
            _queryOutProcessing = queryOutProcessing;
            _isInOut = false;
        }

        #endregion

        internal void Start(bool keepAlive = true)
        {
            // Written on the pipe thread and read after startChecker.Wait(), which is set on
            // success and also in the outer catch, so Start returns in both cases.
            var pipeServerCreated = false;
            var startChecker = new ManualResetEventSlim();

            _ctsStop = new CancellationTokenSource();

            // Clears any signal left over from an earlier run before a new wait begins.
            _signal.Reset();
            // The loop runs to its end on this thread (AsyncPump), so Stop joins it after the
            // pipe is closed.
            _pipeThread = new Thread(() => AsyncPump.Run(async () => {
                try
                {
                    // With a limit of one instance, creation fails if the pipe name is already
                    // served; the IOException is logged, pipeServerCreated stays false and Start
                    // throws InvalidOperationException.
                    using (
                        var stream = new NamedPipeServerStream(_pipeName,
                            _isInOut ? PipeDirection.InOut : PipeDirection.Out,
                            1,
                            PipeTransmissionMode.Byte,
                            PipeOptions.Asynchronous
                            )
                        ) {
                        pipeServerCreated = true;
                        startChecker.Set();

                        do {
                            var ct = _ctsStop.Token;
                            var asyncResult = stream.BeginWaitForConnection(p => _signal.Set(), null);
                            WaitHandle.WaitAny(new[] { _signal, ct.WaitHandle });
                            // Cancellation only clears keepAlive, so a client whose connection
                            // also completed is still handled before the loop ends.
                            if (ct.IsCancellationRequested)
                                keepAlive = false;
                            // False when the wake came from cancellation with no client, so the
                            // pass is skipped.
                            if (asyncResult.IsCompleted)
                            {
                                stream.EndWaitForConnection(asyncResult);
                                StreamReader reader = null;
                                if (_isInOut)
                                    reader = new StreamReader(stream);
                                var writer = new StreamWriter(stream);
                                while (true)
                                {
                                    try
                                    {
                                        // In Out mode the callback is called again each pass, each
                                        // result written as one line, until it returns null or a
                                        // write fails.
                                        var res = _isInOut ?
                                            _queryInOutProcessing.Invoke(await reader.ReadLineAsync().WithCancellation(ct).ConfigureAwait(false)) :
                                            _queryOutProcessing.Invoke();
                                        if (res != null)
                                        {
                                            await writer.WriteLineAsync(res).WithCancellation(ct).ConfigureAwait(false);
                                            // Pushes the buffered line to the client now instead
                                            // of waiting for the buffer to fill.
                                            writer.Flush();
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A lost client or a cancelled read ends only this
                                        // session; any other exception escapes to the outer catch
                                        // and ends the thread.
                                        if (ex is IOException || ex is OperationCanceledException)
                                        {
                                            break;
                                        }
                                        throw;
                                    }
                                }
                                // Frees the single allowed instance so the next
                                // BeginWaitForConnection can accept a new client.
                                stream.Disconnect();
                                reader = null;
                            }
                        } while (keepAlive);
                    }
                }
                catch (Exception ex)
                {
                    if (ex is IOException)
                        Log.ErrorFormat("{0} error occured: {1}", _pipeThread.Name, ex.Message);
                    else
                        Log.Error(_pipeThread.Name + " error", ex);
                    // Unblocks Start if the stream was never created; setting it again after a
                    // successful start has no effect.
                    startChecker.Set();
                }
            }))
            {
                // The name appears in the error log messages; IsBackground keeps this thread from
                // holding the process open.
                Name = string.Format("Optimizer named pipe server thread for pipe: '{0}'", _pipeName),
                IsBackground = true
            };
            _pipeThread.Start();
            startChecker.Wait();
            if (!pipeServerCreated)
                throw new InvalidOperationException("Can't create pipe server");
        }

        internal void Stop()
        {
            if (_ctsStop != null)
                _ctsStop.Cancel();
            // The null checks let Stop run before any Start; Join returns only after the loop sees
            // cancellation and leaves.
            if (_pipeThread != null && _pipeThread.IsAlive)
                _pipeThread.Join();
        }
    }
}
