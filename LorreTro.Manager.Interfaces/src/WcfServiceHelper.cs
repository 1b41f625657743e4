using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Calls a WCF service of contract T: one channel per call, closed afterwards (aborted when it
    /// faulted). The binding and address may come from the client section of a configuration
    /// file.
    /// </summary>
    public static class WcfServiceHelper<T>
    {
        /// <summary>
        /// Reads the net.tcp binding configuration <paramref name="bindingName"/> and the address
        /// of the client endpoint <paramref name="endpointName"/> from the configuration file.
        /// </summary>
        /// <exception cref="InvalidOperationException">The file has no such endpoint.</exception>
        public static void GetExternalSettings(string configurationPath, string bindingName, string endpointName,
            out Binding binding, out EndpointAddress endpoint)
        {
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = configurationPath }, ConfigurationUserLevel.None);
            var serviceModel = ServiceModelSectionGroup.GetSectionGroup(configuration);

            var endpointElement = serviceModel?.Client.Endpoints.Cast<ChannelEndpointElement>()
                .FirstOrDefault(e => e.Name == endpointName);
            if (endpointElement == null)
                throw new InvalidOperationException($"Endpoint '{endpointName}' is not configured in '{configurationPath}'");

            var netTcpBinding = new NetTcpBinding();
            var bindingElement = serviceModel.Bindings.NetTcpBinding.Bindings.Cast<NetTcpBindingElement>()
                .FirstOrDefault(b => b.Name == bindingName);
            bindingElement?.ApplyConfiguration(netTcpBinding);

            binding = netTcpBinding;
            endpoint = new EndpointAddress(endpointElement.Address);
        }

        /// <summary>
        /// Calls the service; a failure goes to <paramref name="errorHandler"/> and is rethrown.
        /// </summary>
        public static TResult Use<TResult>(Func<T, TResult> call, Binding binding, EndpointAddress endpoint, Action<Exception> errorHandler = null)
        {
            using (var factory = new ChannelFactory<T>(binding, endpoint))
            {
                var channel = factory.CreateChannel();
                var communicationObject = (ICommunicationObject)channel;
                try
                {
                    var result = call(channel);
                    communicationObject.Close();
                    return result;
                }
                catch (Exception ex)
                {
                    communicationObject.Abort();
                    errorHandler?.Invoke(ex);
                    throw;
                }
            }
        }

        public static void Use(Action<T> call, Binding binding, EndpointAddress endpoint, Action<Exception> errorHandler = null)
        {
            Use(channel =>
            {
                call(channel);
                return true;
            }, binding, endpoint, errorHandler);
        }
    }
}
