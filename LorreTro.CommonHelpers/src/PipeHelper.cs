/*
 * Named-pipe messaging between processes. PipeHelper<T> serves a pipe name on a dedicated thread
 * and accepts one client at a time. For each client it reads bytes until the client closes its
 * end, XML-deserializes them into T, and hands the result to the callback given to Start. The
 * static SendMessage is the client side: it serializes a T and writes it to the named pipe. A
 * shared stop event connects Close and Dispose to the server loop. Close and Dispose set the
 * event, and the loop's wait sees it and exits. Start must run before Close has anything to stop.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.CommonHelpers
{
    /// <summary>
    /// Well-known pipe names that senders and receivers must agree on. The template constants are
    /// only prefixes to which a process ID is appended.
    /// </summary>
    public class PipeNames{
        public const string SettingsChangedPipeName = "vFW_SettingsChanged_6FF4E633-C422-44C3-B4AA-315DC6119176";
        public const string LogResponsePipeNameTemplate = "vFW_LogResponse_"; //PID will be added
        public const string LogQueryPipeName = "vFW_LogQuery_63274424-7EE7-4be3-B981-684A3F853BA9";
        public const string RulesModificationPipeName = "vFW_RulesModification_24B9E8D3-20A3-4e0d-8BD4-EA25249E1ADC";
        public const string AVQueryPipeName = "vFW_AVQuery_570B93A8-2023-4412-8340-6927A5560098";
        public const string AVResponsePipeNameTemplate = "vFW_AVResponse_";  //PID will be added
    }
    public class PipeHelper<T> : IDisposable
        where T : class
    {
        /// <summary>
        /// 1 MiB is used for both pipe buffers and as the most bytes read per message. A longer
        /// message is cut at this size before deserialization.
        /// </summary>
        private const int BUFFER_SIZE = 1048576;

        public delegate void DataIsReady(T messageData);

        private Thread threadPipe;
        private string _pipeName;
        private DataIsReady _dataReady;
        /// <summary>
        /// Created unsignaled. The server loop waits on it, and Close or Dispose sets it to end
        /// that loop.
        /// </summary>
        private ManualResetEvent stopEvent = new ManualResetEvent(false);
        private bool disposed = false;

        public PipeHelper(string pipeName)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Each call starts a new foreground thread running PipeServer, which keeps the process
        /// alive until it is stopped. The callback runs on that thread, so a slow callback delays
        /// the next client's connection.
        /// </summary>
        public void Start(DataIsReady dataReady)
        {
            _dataReady = dataReady;

            threadPipe = new Thread(PipeServer);
            threadPipe.Start();
        }

        /// <summary>
        /// Signals the loop and gives the thread 1 second to leave. If it hasn't, the thread is
        /// aborted, and any failure of the abort is ignored. Dispose then releases the stop event.
        /// </summary>
        public void Close()
        {
            if (threadPipe != null)
            {
                stopEvent.Set();
                if (!threadPipe.Join(1000))
                {
                    try
                    {
                        threadPipe.Abort();
                    }
                    catch{
                    }
                }
                Dispose();
            }
        }

        /// <summary>
        /// Left empty because completion is observed through AsyncWaitHandle in the server loop
        /// instead.
        /// </summary>
        private void PipeWaitConnectionCallback(IAsyncResult result) { 
        }

        /// <summary>
        /// Each pass of the loop creates a fresh server instance, waits for either a client or the
        /// stop event, reads one message and closes the instance. IOExceptions skip to the next
        /// pass, while other exceptions go to ExceptionPolicy before the loop continues.
        /// </summary>
        public void PipeServer()
        {
            // Mono: the server instances of one name share one listening socket, closed with the
            // last of them, so clients that connect between two instances would be dropped unread.
            // One idle instance keeps it open while the loop runs.
            NamedPipeServerStream keeper = null;
            try
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    keeper = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, BUFFER_SIZE, BUFFER_SIZE);
            }
            catch (IOException)
            {
            }

            while (true)
            {
                try
                {
                    // Mono has neither pipe ACLs nor message mode: the ACL is set on Windows only,
                    // and the pipe is in byte mode everywhere, a message ending where the client
                    // closes its end.
                    PipeSecurity pipeSec = null;
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        pipeSec = new PipeSecurity();

                        //Only administrators and the user under which the code works should have access.

                        //Administrators:
                        SecurityIdentifier sid = new SecurityIdentifier("S-1-5-32-544");
                        pipeSec.SetAccessRule(new PipeAccessRule(sid, PipeAccessRights.ReadWrite, AccessControlType.Allow));

                        //Owner of the current process
                        pipeSec.SetAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.ReadWrite, AccessControlType.Allow));
                    }

                    // -1 allows as many simultaneous instances of this name as the system permits,
                    // so the keeper instance and the per-connection instance can coexist.
                    using (NamedPipeServerStream serverPipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, -1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous, BUFFER_SIZE, BUFFER_SIZE, pipeSec))
                    {
                        try
                        {
                            IAsyncResult asyncWaitResult = serverPipe.BeginWaitForConnection(new AsyncCallback(PipeWaitConnectionCallback), serverPipe);

                            // WaitAny returns the index of the signaled handle. Index 0 means a
                            // client connected, and index 1 means the stop event was set.
                            int waitObjectResult = WaitHandle.WaitAny(new WaitHandle[] { asyncWaitResult.AsyncWaitHandle, stopEvent });

                            // Leaving the loop here still runs the finally block and the using, so
                            // the unconnected instance is closed.
                            if (waitObjectResult == 1) break;

                            try
                            {
                                serverPipe.EndWaitForConnection(asyncWaitResult);
                                asyncWaitResult.AsyncWaitHandle.Close();
                            }
                            catch (ObjectDisposedException)
                            {
                                // A disposed instance means this connection attempt is over, so
                                // the loop starts again with a new instance instead of reading.
                                continue;
                            }

                            // ReadBytes returns once BUFFER_SIZE bytes arrive or the client closes
                            // its end. The bytes read so far make up the whole message.
                            using (BinaryReader reader = new BinaryReader(serverPipe))
                                _dataReady(XmlSerialization.XmlDeserializer<T>(reader.ReadBytes(BUFFER_SIZE)));
                        }
                        finally
                        {
                            serverPipe.Close();
                        }
                    }
                }
                catch (IOException)
                {
                }
                catch (Exception ex)
                {
                    // An abort from Close or Dispose surfaces here. Breaking out avoids reporting
                    // it as an error and lets the keeper be disposed below.
                    if (ex is ThreadAbortException)
                        break;

                    ExceptionPolicy.HandleException(ex);
                }
            } //while

            if (keeper != null) keeper.Dispose();
        } //PipeServer

        public static void SendMessage(string strPipeName, T messageData)
        {
            SendMessage(strPipeName, messageData, 10000);
        }

        /// <summary>
        /// Connects to the pipe on the local machine, waiting up to msTimeout milliseconds, and
        /// writes one serialized message. Failures are logged or passed to ExceptionPolicy, never
        /// rethrown from here, so the caller cannot tell whether the message arrived.
        /// </summary>
        public static void SendMessage(string strPipeName, T messageData, int msTimeout)
        {
            string pipeServer = ".";
            try
            {
                using (NamedPipeClientStream pipeClient =
                        new NamedPipeClientStream(pipeServer, strPipeName,
                        PipeDirection.Out, PipeOptions.None,
                        System.Security.Principal.TokenImpersonationLevel.Impersonation)
                        )
                {
                    // Throws TimeoutException if no server instance is free within msTimeout. For
                    // example, the default overload waits 10000 ms.
                    pipeClient.Connect(msTimeout);

                    byte[] msg = XmlSerialization.XmlSerializeToByteArray<T>(messageData);
                    int len = msg.Length;

                    if (pipeClient.CanWrite)
                    {
                        pipeClient.Write(msg, 0, len);
                    }

                    pipeClient.Flush();
                    // Closing ends the byte stream, which is how the server's ReadBytes learns the
                    // message is complete.
                    pipeClient.Close();
                }
            }
            catch (Exception ex)
            {
                // FileNotFoundException derives from IOException, so it has to be tested first to
                // get its own message. A timeout is logged as an error and a missing pipe as a
                // warning.
                if (ex is FileNotFoundException || ex is TimeoutException)
                {
                    string message = String.Format(CultureInfo.InvariantCulture, 
                        "Unable to open named pipe {0}\\{1}. Error: {2} ", 
                        pipeServer, strPipeName, ex.Message);

                    Logger.Write(message, "Diagnostic", 
                        ex is TimeoutException ? 
                           System.Diagnostics.TraceEventType.Error :
                           System.Diagnostics.TraceEventType.Warning
                        );
                }
                else
                    if (ex is IOException)
                    {
                        Logger.Write( //Actually, AccessDeniedException
                            String.Format(CultureInfo.InvariantCulture,
                            "Unable to write to named pipe {0}\\{1}. Error: {2}",
                            pipeServer, strPipeName, ex.Message),
                                "Diagnostic",
                                System.Diagnostics.TraceEventType.Warning
                            ); ;
                    }
                    else
                    {
                        ExceptionPolicy.HandleException(ex);
                    }
            }
        }

        #region IDispose methods
        /// <summary>
        /// Releases all resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose of the resources.
            Dispose(true);

            // Take this object off the finalization queue to prevent finalization code 
            // for this object from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all managed resources and/or unmanaged resources held by this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls do nothing. Managed cleanup runs only when
            // disposing is true, so the finalizer path just marks the instance disposed.
            if (!disposed)
            {
                if (disposing)
                {
                    // dispose managed resources
                    if (stopEvent != null)
                    {
                        // The server thread is stopped before its stop event is released.
                        if (threadPipe != null && threadPipe.IsAlive)
                        {
                            // Stops a still-running server thread the same way Close does, so
                            // disposing without Close does not leave the loop waiting on a closed
                            // event.
                            stopEvent.Set();
                            if (!threadPipe.Join(1000))
                            {
                                try
                                {
                                    threadPipe.Abort();
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Set to null after closing, so a later disposing pass skips this block.
                        stopEvent.Close();
                        stopEvent = null;
                    }
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~PipeHelper()
        {
            // Runs only if Dispose was never called. It leaves the thread and the event untouched
            // and only marks the instance disposed.
            Dispose(false);
        }
        #endregion

    }
}
