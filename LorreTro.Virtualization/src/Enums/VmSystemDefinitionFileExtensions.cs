/*
 * Definition file extensions numbered 0–2 by order, so reordering the members changes their
 * values.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum VmSystemDefinitionFileExtensions : int
    {
        Vmcx,
        Xml,
        Exp
    }
}
