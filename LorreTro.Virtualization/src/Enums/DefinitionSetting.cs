/*
 * Selects the default, minimum, maximum or increment of a definition by codes 0–3.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum DefinitionSetting : int
    {
        Default = 0,
        Minimum = 1,
        Maximum = 2,
        Increment = 3
    }
}
