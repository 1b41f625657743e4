/*
 * Process-wide flag, false until set, readable and writable from anywhere.
 */
namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public static class CommonSettings
    {
        public static bool IsManagementService { get; set; } 
    }
}
