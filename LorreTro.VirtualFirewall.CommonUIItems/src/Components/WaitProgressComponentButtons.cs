/*
 * Lists the buttons a wait progress display can offer: none or Stop.
 */
namespace LorreTro.VirtualFirewall.CommonUIItems.Components
{
    public enum WaitProgressComponentButtons
    {
        None = 0,
        Stop = 1
    }
}
