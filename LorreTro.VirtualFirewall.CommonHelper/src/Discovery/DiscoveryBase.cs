/*
 * Declares the callback for a finished discovery run; it receives the DiscoveryBase that raised
 * it, so one handler can serve several instances.
 */
using System.Collections.Concurrent;
using System.Management;
using System.Security;
using LorreTro.VirtualFirewall.CommonDataTypes.VirtualizationObjectsData;
using LorreTro.CommonHelpers.Discovery;
using LorreTro.VirtualFirewall.WCFClientHelper;

namespace LorreTro.VirtualFirewall.CommonHelper.Discovery
{
    public delegate void DiscoveryCompleteDelegate(DiscoveryBase invoker);
}
