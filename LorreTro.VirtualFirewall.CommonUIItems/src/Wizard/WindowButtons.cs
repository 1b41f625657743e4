/*
 * Names each Back, Next and Cancel combination as a separate sequential value, not as bit flags.
 */
namespace LorreTro.VirtualFirewall.CommonUIItems.Wizard
{
    public enum WindowButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        Cancel = 3,
        BackCancel = 4,
        NextCancel = 5,
        BackNextCancel = 6
    }
}
