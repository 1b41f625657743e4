/*
 * Runs a named-pipe message channel for objects of type T on the local machine. A background
 * thread accepts one client at a time, reads one XML-serialized message per connection and passes
 * the deserialized object to the callback given to Start. Static SendMessage methods serialize a T
 * and write it to such a pipe. The shared stop event ends the server loop: Close and Dispose set
 * it, and the loop waits on it together with each pending connection.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace LorreTro.VirtualFirewall.CommonHelper.Pipes
{
    /// <summary>
    /// T must be a reference type.
    /// </summary>
    public class PipeHelper<T> : IDisposable where T : class
    {
        /// <summary>
        /// 1 MiB is used for the pipe's input and output buffers and as the maximum number of bytes
        /// read for one message.
        /// </summary>
        private const int BUFFER_SIZE = 1048576;

        /// <summary>
        /// Receives each message after it has been deserialized, and runs on the server thread.
        /// </summary>
        public delegate void DataIsReady(T messageData);

        private Thread threadPipe;

        private string _pipeName;

        /// <summary>
        /// Starts unsignaled; once set, the server loop leaves at its next wait for a connection.
        /// </summary>
        private ManualResetEvent stopEvent = new ManualResetEvent(false);

        private DataIsReady _dataReady;

        /// <summary>
        /// This method initiates a local Pipe Server.
        /// Note that we are using a constant "." as a pipe server name according to the MSDN at
        /// http://msdn.microsoft.com/en-us/library/system.io.pipes.namedpipeclientstream.namedpipeclientstream%28v=vs.100%29.aspx
        /// </summary>
        /// <param name="pipeName">Pipe name</param>
        public PipeHelper(string pipeName)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Listens the Pipe
        /// </summary>
        /// <param name="dataReady">On pipe message callback</param>
        public void Start(DataIsReady dataReady)
        {
            // Stored before the thread starts, so the loop already has the callback when the first
            // message arrives.
            _dataReady = dataReady;
            threadPipe = new Thread(PipeServer);
            threadPipe.Start();
        }

        public void Close()
        {
            if (threadPipe != null)
            {
                // Stop named pipe server thread
                stopEvent.Set();
                // Gives the loop one second to notice the stop signal before the thread is
                // aborted; any exception from Abort is swallowed.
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
                // Dispose sets the stop event again and may wait another second for the thread.
                Dispose();
            }
        }
        
        /// <summary>
        /// Left empty because completion is detected through the result's AsyncWaitHandle in the
        /// server loop.
        /// </summary>
        private void PipeWaitConnectionCallback(IAsyncResult result)
        {
        }

        public void PipeServer()
        {
            // Server Loop
            while (true)
            {
                try
                {
                    var pipeSecurity = new PipeSecurity();
                    // The well-known SID for the built-in Administrators group.
                    var users = new SecurityIdentifier("S-1-5-32-544");
                    // Current User + Adminstrators only
                    pipeSecurity.SetAccessRule(new PipeAccessRule(users, PipeAccessRights.ReadWrite, AccessControlType.Allow));
                    // Adds the account running this process, so only Administrators and this user
                    // can read and write the pipe.
                    pipeSecurity.SetAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.ReadWrite, AccessControlType.Allow));

                    // Listen the named pipe
                    using (var pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Message, PipeOptions.Asynchronous, BUFFER_SIZE, BUFFER_SIZE, pipeSecurity, HandleInheritability.None))
                    {
                        // The finally block closes the pipe on every path out of this try,
                        // including break and continue.
                        try
                        {
                            // Async connect to client
                            var result = pipeServer.BeginWaitForConnection(PipeWaitConnectionCallback, pipeServer);

                            // WaitAny returns the lowest index among signaled handles: 0 for a new
                            // connection, 1 for the stop event. If both are signaled, the
                            // connection is handled first.
                            uint index = (uint)WaitHandle.WaitAny(new WaitHandle[] { result.AsyncWaitHandle, stopEvent });
                            if (index == 1)
                            {
                                // Stop Event
                                break;
                            }

                            try
                            {
                                // If the pipe was disposed during the wait, the loop moves to the
                                // next iteration and creates a fresh pipe.
                                pipeServer.EndWaitForConnection(result);
                                result.AsyncWaitHandle.Close();
                            }
                            catch (ObjectDisposedException)
                            {
                                // skip iteration
                                continue;
                            }

                            // Reads until the client closes its end or 1 MiB has been read, then
                            // deserializes the bytes. Disposing the reader also disposes the pipe.
                            using (var br = new BinaryReader(pipeServer))
                            {
                                // Call callback function
                                _dataReady(XmlSerialization.XmlDeserializer<T>(br.ReadBytes(BUFFER_SIZE)));
                            }
                        }
                        finally
                        {
                            pipeServer.Close();
                        }
                    }
                }
                catch (IOException)
                {
                    // Pipe reading exceptions should be ignored
                }
                catch (ThreadAbortException)
                {
                    // Thread continious should be stopped
                    break;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and the loop continues, creating a new pipe
                    // instance.
                    Logger.LogException(ex);
                }
            }
        }

        public static void SendMessage(string strPipeName, T messageData)
        {
            // Uses a 10,000 ms connect timeout.
            SendMessage(strPipeName, messageData, 10000);
        }
        
        public static void SendMessage(string strPipeName, T messageData, int msTimeout)
        {
            // "." names the local machine.
            string strPipeServer = ".";
            try
            {
                // The client only writes. Impersonation level lets the server impersonate the
                // sender.
                using (var pipeClient = new NamedPipeClientStream(strPipeServer, strPipeName, PipeDirection.Out, PipeOptions.None, TokenImpersonationLevel.Impersonation))
                {
                    // Throws TimeoutException if no server instance accepts within msTimeout
                    // milliseconds.
                    pipeClient.Connect(msTimeout);
                    pipeClient.ReadMode = PipeTransmissionMode.Message;

                    var messageBytes = XmlSerialization.XmlSerializeToByteArray(messageData);
                    int sentLen = messageBytes.Length;
                    if (pipeClient.CanWrite)
                    {
                        pipeClient.Write(messageBytes, 0, sentLen);
                    }
                    pipeClient.Flush();
                    pipeClient.Close();
                }
            }
            catch (Exception ex)
            {
                // A missing pipe or a connect timeout is logged as "unable to open", other I/O
                // errors as "unable to write", and anything else as an exception. No exception
                // leaves this method.
                if ((ex is FileNotFoundException) || (ex is TimeoutException))
                {
                    Logger.WriteWarning(String.Format(CultureInfo.InvariantCulture, "Unable to open named pipe {0}\\{1}. Error: {2} ", strPipeServer, strPipeName, ex.Message));
                }
                else if (ex is IOException)
                {
                    Logger.WriteWarning(String.Format(CultureInfo.InvariantCulture, "Unable to write to named pipe {0}\\{1}. Error: {2}", strPipeServer, strPipeName, ex.Message));
                }
                else
                {
                    Logger.LogException(ex);
                }
            }
        }
        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        bool disposed;

        /// <summary>
        /// Implementation of IDispose interface
        /// </summary>
        public void Dispose()
        {
            // The finalizer is suppressed because managed cleanup has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implementation of IDispose interface
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (stopEvent != null)
                    {
                        // Signal the server loop to leave before the event is released.
                        stopEvent.Set();
                        // Skips the join when Dispose runs on the server thread itself, for
                        // example from the callback, because a thread joining itself would block
                        // forever.
                        if (threadPipe != null && threadPipe != Thread.CurrentThread)
                        {
                            threadPipe.Join(1000);
                        }
                        // The event is closed only once the server thread has ended, so a loop
                        // that is still running never waits on a closed handle.
                        if (threadPipe == null || !threadPipe.IsAlive)
                        {
                            stopEvent.Close();
                            stopEvent = null;
                        }
                    }
                }
                // indicate that the instance has been disposed.
                disposed = true;
            }
        }

        /// <summary>
        /// Implementation of IDispose interface
        /// </summary>
        ~PipeHelper()
        {
            // Passing false leaves the managed event and thread untouched during finalization.
            Dispose(false);
        }
    }
}
