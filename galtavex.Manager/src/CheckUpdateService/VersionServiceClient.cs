using System.ServiceModel;
using System.Xml;

namespace LorreTro.Manager.CheckUpdateService
{
	/// <summary>
	/// The maker's version service MainForm asks once a day whether a newer version exists. The
	/// answer is an element holding status, isNewVersion and updateUrl.
	/// </summary>
	[ServiceContract(ConfigurationName = "CheckUpdateService.IVersionService")]
	public interface IVersionService
	{
		[OperationContract]
		XmlElement UpdateCheck(string productId, string version);
	}

	/// <summary>
	/// Client of the version service; its endpoint is the one galtavex.Manager.exe.config names
	/// (system.serviceModel/client).
	/// </summary>
	public class VersionServiceClient : ClientBase<IVersionService>, IVersionService
	{
		public XmlElement UpdateCheck(string productId, string version)
		{
			return Channel.UpdateCheck(productId, version);
		}
	}
}
