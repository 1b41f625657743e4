/*
 * Wraps a WCF communication object so that leaving a using block ends it without letting a failed
 * close escape: a faulted object is aborted, an open one closed, and one whose Close throws is
 * aborted instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace LorreTro.Helpers
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class ServiceClientSafeDisposing<T> : IDisposable where T : ICommunicationObject
    {
        private readonly T _serviceClient;

        public T ServiceClient
        {
            get { return _serviceClient; }
        }

        public ServiceClientSafeDisposing(T serviceClient)
        {
            if (serviceClient == null) throw new ArgumentNullException("serviceClient");
            _serviceClient = serviceClient;
        }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            try
            {
                // Close on a faulted object throws, so it is aborted; a closed object is left
                // alone.
                if (_serviceClient.State == CommunicationState.Faulted)
                    _serviceClient.Abort();
                else if (_serviceClient.State != CommunicationState.Closed)
                    _serviceClient.Close();
            }
            catch (Exception)
            {
                // The exception from Close is swallowed, and Abort ends the object at once.
                _serviceClient.Abort();
            }
        }
    }
}
