/*
 * Holds an OS name substring as a shared constant string.
 */
namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class CommonStrings
    {
        public const string RequiredOSNameSubstring = "Windows Server 2012";
    }
}
