/*
 * Log levels as int values: Filtered 0, Allowed 1, All 2, NoLog 3.
 */
namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public enum LogLevel : int
    {
        Filtered = 0,
        Allowed,
        All,
        NoLog
    }
}
