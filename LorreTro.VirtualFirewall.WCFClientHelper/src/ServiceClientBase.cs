/*
 * Serves as the base for per-call WCF clients. Each Use opens a fresh proxy from the subclass's
 * CreateClient, runs the given action, then closes it, or aborts it if the channel faulted or any
 * step threw.
 */
using System;
using System.ServiceModel;
using LorreTro.VirtualFirewall.CommonDataTypes;

namespace LorreTro.VirtualFirewall.WCFClientHelper {
	public abstract class ServiceClientBase<T> where T : ICommunicationObject {
		protected HostConnectionSettings ConnectionSettings;

		protected abstract T CreateClient(HostConnectionSettings settings);

		public string HostName {
			get { return ConnectionSettings.HostName;  }
		}

		public void InitConnectionForced() {
            // The empty action opens and closes one connection, so connection errors reach the
            // caller without any service call being made.
            Use((InternalClient) => { });            
        } 

		protected void Use(Action<T> proc) {
			T internalClient = default(T);
			bool success = false;

			try {
				internalClient = CreateClient(ConnectionSettings);
				proc(internalClient);

				if (internalClient.State != CommunicationState.Faulted) {
					internalClient.Close();
					success = true;
				}
			} finally {
				if (!success) {
					if (internalClient != null) {
						internalClient.Abort();
					}
				}
			}
		}

		protected T1 Use<T1>(Func<T, T1> func) {
           T1 result = default(T1);
           Use((proc) => { result = func(proc); });
           return result;
		}
	}
}
