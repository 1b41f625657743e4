/*
 * Wraps calls to a host's management service so that each call opens its own net.tcp connection,
 * runs one operation, then closes or aborts it. HostManagerClient keeps only the connection
 * settings. CreateClient builds the endpoint and binding from them. The private Use runs an action
 * on the opened client and chooses Close or Abort. The generic Use passes a return value out
 * through it. Each public operation goes through Use, so no connection is held between calls.
 */
using System;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.Updater;
using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;
namespace LorreTro.VirtualFirewall.WCFClientHelper{
    public class LoginFailedException : Exception{
        public LoginFailedException(string userName): base(string.Format("Failed to login user \"{0}\". Wrong user name or password.", userName)){}
    }
    /// <summary>
    /// Provide host management activity
    /// </summary>
    public class HostManagerClient : IDisposable{
        /// <summary>
        /// Open, send and close each wait up to 3 minutes.
        /// </summary>
        protected static TimeSpan ConnectionOperationsTimeout = new TimeSpan(0, 3, 0);
        /// <summary>
        /// Used as the receive timeout, so a connection may sit idle for up to 40 minutes before it
        /// is dropped.
        /// </summary>
        protected static TimeSpan InactivityTimeout = new TimeSpan(0, 40, 0);
        /// <summary>
        /// Connection settings, which was used to establish connection
        /// </summary>
        protected HostConnectionSettings ConnectionSettings;
        #region Ctors
        /// <summary>
        /// WCF client settings for host management activity
        /// </summary>
        /// <param name="settings">Host connection settings</param>
        public HostManagerClient(HostConnectionSettings settings){
            this.ConnectionSettings = settings;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Host name
        /// </summary>
        public string HostName{
            get { return this.ConnectionSettings.HostName; }
        }
        #endregion
        #region Private Functions
        /// <summary>
        /// Create connection for current request
        /// </summary>
        /// <param name="settings">Host connection settings</param>
        /// <returns>Opened client</returns>
        protected HostServiceReference.HostManagementWCFServiceClient CreateClient(HostConnectionSettings settings)
        {
            HostServiceReference.HostManagementWCFServiceClient newclient = null;

            var endpoint = new System.ServiceModel.EndpointAddress(
                string.Format("net.tcp://{0}:8788/HostManagementWCFService",
                              string.IsNullOrEmpty(settings.HostName) ? System.Net.Dns.GetHostName() : settings.HostName));
            // No transport security. Buffered messages are capped at 33554432 bytes (32 MiB), so a
            // larger reply, such as a big QueryConnections byte array, fails to be received.
            var tcpBind = new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None)
                              {
                                  CloseTimeout = ConnectionOperationsTimeout,
                                  OpenTimeout = ConnectionOperationsTimeout,
                                  ReceiveTimeout = InactivityTimeout,
                                  SendTimeout = ConnectionOperationsTimeout,

                                  TransferMode = System.ServiceModel.TransferMode.Buffered,
                                  MaxReceivedMessageSize = 33554432,
                                  MaxBufferSize = 33554432,
                              };
                newclient = new HostServiceReference.HostManagementWCFServiceClient(tcpBind, endpoint);
                // Opened here, so Use's callback always receives a client that is already open.
                newclient.Open();
            
            return newclient;
        }
        /// <summary>
        /// Perform action with connection
        /// </summary>
        /// <param name="proc">Action</param>
        private void Use(Action<HostServiceReference.HostManagementWCFServiceClient> proc){
            HostServiceReference.HostManagementWCFServiceClient dataChannel = null;
            bool success = false;
            try{
                dataChannel = CreateClient(this.ConnectionSettings);
                proc(dataChannel);
                // A faulted channel cannot be closed cleanly, so success stays false and the
                // finally block aborts it. If proc throws, the same abort runs and the exception
                // still reaches the caller.
                if (dataChannel.State != System.ServiceModel.CommunicationState.Faulted){
                    dataChannel.Close();
                    success = true;
                }
            }
            finally{
                if (!success && dataChannel != null){
                    dataChannel.Abort();
                }
            }
        }
        /// <summary>
        /// Perform action with connection and return result
        /// </summary>
        /// <param name="func">Function with result</param>
        protected T1 Use<T1>(Func<HostServiceReference.HostManagementWCFServiceClient, T1> func){
            T1 res = default(T1);
            // The lambda stores the result in res through the closure. Use runs the lambda
            // synchronously, so res is set before it is returned.
            Use(proc => { res = func(proc); });
            return res;
        }
        #endregion
        #region IHostWCFServise Members
        public void InquireUpdate(UpdateType updateType)
        {
            Use(InternalClient => InternalClient.InquireUpdate(updateType));
        }

        public byte[] QueryConnections(ConnectionsTableRequest request, int maxConnections)
        {
            // The method returns whatever byte array the service sends back; this wrapper does not
            // interpret it.
            return Use<byte[]>(InternalClient => InternalClient.QueryConnections(request, maxConnections));
        }

        public HostConnectionSettings GetActualManagementService()
        {
            return Use(InternalClient => InternalClient.GetActualManagementService());
        }
        #endregion
        #region IDisposable Members
        /// <summary>
        /// Nothing to release, because every connection is closed or aborted inside Use.
        /// </summary>
        [Obsolete]
        public void Dispose() {}
        #endregion
    }
}
