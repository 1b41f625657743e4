using System.ServiceModel;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.VirtualizationObjectsData;
using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;
using LorreTro.VirtualFirewall.WCFClientHelper.ManagementServiceReference;

namespace LorreTro.VirtualFirewall.WCFClientHelper
{
}
