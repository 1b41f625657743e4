/*
 * Names three template kinds, valued 0 to 2, with VmTemplate the default.
 */
using System.Reflection;

namespace LorreTro.Manager.Interfaces
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public enum TemplateType
    {
        VmTemplate,
        VhdTemplate,
        IsoTemplate
    }
}
