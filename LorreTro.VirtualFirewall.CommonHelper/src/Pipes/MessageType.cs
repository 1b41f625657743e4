/*
 * Names pipe message kinds; New is 0 and the rest count up by one.
 */
using LorreTro.VirtualFirewall.WCFClientHelper;

namespace LorreTro.VirtualFirewall.CommonHelper.Pipes
{
    public enum MessageType { New = 0, Change, Remove, RefreshData }
}
