/*
 * Sends messages to and queries a callback service over net.tcp without keeping a connection
 * between calls. Each public method hands one proxy operation to Use. Use opens a fresh
 * APCallBackClientClient for the configured host, runs the operation, then closes the channel, or
 * aborts it if something threw or the channel ended up faulted. The generic Use overload records
 * the operation's return value, so query methods follow the same open, close or abort path.
 */
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;
using LorreTro.VirtualFirewall.WCFClientHelper.AntivirusClientCallbackServiceReference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace LorreTro.VirtualFirewall.WCFClientHelper
{
    /// <summary>
    /// Connection class to ActiveProtection service
    /// </summary>
    public class ActiveProtectionClient : IDisposable
    {
        protected HostConnectionSettings ConnectionSettings;


        public ActiveProtectionClient(HostConnectionSettings settings)
        {
            ConnectionSettings = settings;
        }


        /// <summary>
        /// Host name
        /// </summary>
        public string HostName
        {
            get
            {
                return ConnectionSettings.HostName;
            }
        }


        protected APCallBackClientClient CreateClient(HostConnectionSettings settings)
        {
            EndpointAddress myEndpoint = new EndpointAddress(new Uri(string.Format("net.tcp://{0}:8741/LorreTro.ActiveProtection.Callback",
                settings.HostName)));

            // Binding settings are read from the configuration entry with this name, and only the
            // address is supplied in code.
            APCallBackClientClient operationClient = new APCallBackClientClient("NetTcpBinding_IAPCallBackClient", myEndpoint);

            operationClient.Open();

            return operationClient;
        }

        private void Use(Action<APCallBackClientClient> proc)
        {

            APCallBackClientClient operationClient = null;

            // success becomes true only after a clean Close. Any exception from opening, from the
            // operation or from Close itself still reaches the caller, but the finally block
            // aborts the channel first.
            bool success = false;

            try
            {
                operationClient = CreateClient(ConnectionSettings);

                proc(operationClient);

                // A faulted channel is not closed and is left to Abort in the finally block.
                if (operationClient.State != CommunicationState.Faulted)
                {
                    operationClient.Close();
                    success = true;
                }
            }
            finally
            {
                if (!success && operationClient != null)
                    operationClient.Abort();
            }
        }
        private T Use<T>(Func<APCallBackClientClient, T> func)
        {
            T val = default(T);
            // The lambda stores the result in the captured local; if func throws, the exception
            // propagates and val is never returned.
            Use((proc) => { val = func(proc); });
            return val;
        }


        
        public void NotifyEventMessage(QuarantineStorageRecord ev)
        {
            Use((InternalClient) => { InternalClient.NotifyEventMessage(ev); });
        }

        public void UpdateEventMessage(QuarantineStorageRecord record)
        {
            Use((InternalClient) => { InternalClient.UpdateEventMessage(record); });
        }


        public void NotifyInstallComplete(string host, Guid vmId, bool success)
        {
            Use((InternalClient) => { InternalClient.NotifyInstallComplete(host, vmId, success); });
        }


        public void NotifyAPStatus(APStatusRecord status)
        {
            Use((InternalClient) => { InternalClient.NotifyAPStatus(status); });
        }


        public void AddAVEvent(List<AVLogRecord> records)
        {
            // The proxy takes an array, so the list is converted inside the lambda. A null list
            // therefore throws after the channel is opened, and the channel is aborted.
            Use((InternalClient) => { InternalClient.AddAVEvent(records.ToArray()); });
        }


        public List<VMRebootScheduler> GetRebootSchedulers(List<Guid> vms)
        {
            return Use((InternalClient) => { return InternalClient.GetRebootSchedulers(vms.ToArray()).ToList();    });
        }


        public void UpdateRebootScheduler(VMRebootScheduler reboot)
        {
            Use((InternalClient) => { InternalClient.UpdateRebootSchedulers(reboot); });
        }


        public UpdatePolicyDeferredWork GetPolicy()
        {
            return Use((InternalClient) => { return InternalClient.GetPolicy(); });
        }

        protected static TimeSpan ConnectionOperationsTimeout = new TimeSpan(0, 3, 0);

        protected static TimeSpan InactivityTimeout = new TimeSpan(0, 40, 0);
        
        #region IDisposable Members

        /// <summary>
        /// There is nothing to release, because every channel is closed or aborted within Use.
        /// </summary>
        public void Dispose()
        { }

        #endregion
    }
}
