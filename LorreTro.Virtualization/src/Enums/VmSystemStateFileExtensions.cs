/*
 * Internal list of state file extensions, numbered 0–4 by declaration order.
 */
namespace LorreTro.Virtualization.Enums
{
    internal enum VmSystemStateFileExtensions : int
    {
        Bin,
        Vsv,
        Xml,
        Vmcx,
        Vmrs
    }
}
