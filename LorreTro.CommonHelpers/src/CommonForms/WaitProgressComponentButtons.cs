/*
 * Buttons a wait-progress component can show: none, or Stop.
 */
namespace LorreTro.CommonHelpers.CommonForms
{
    public enum WaitProgressComponentButtons
    {
        None,
        Stop,
    }
}
