// Client proxy for the maker's online licence activation service (License.Activate), in the form
// a service reference generates. It talks to the address License.activationUri names and fails
// like any WCF client when no service answers there.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace LorreTro.License.Tools.ActivationServiceReference
{
  [ServiceContract(ConfigurationName = "ActivationServiceReference.IActivationService")]
  public interface IActivationService
  {
    /// <summary>
    /// Returns the activated licence text, or a text starting with "Error"
    /// </summary>
    [OperationContract(Action = "http://tempuri.org/IActivationService/Activate",
      ReplyAction = "http://tempuri.org/IActivationService/ActivateResponse")]
    string Activate(Guid licenseId, long mac);
  }

  public interface IActivationServiceChannel : IActivationService, IClientChannel
  {
  }

  public partial class ActivationServiceClient : ClientBase<IActivationService>, IActivationService
  {
    public ActivationServiceClient(Binding binding, EndpointAddress remoteAddress)
      : base(binding, remoteAddress)
    {
    }

    public string Activate(Guid licenseId, long mac)
    {
      return Channel.Activate(licenseId, mac);
    }
  }
}
