/*
 * Lists four resource kinds, with CPU as the default value zero.
 */
namespace LorreTro.RulesManagement
{
    public enum ResourceType
    {
        CPU,
        RAM,
        HDD,
        NET
    }
}
