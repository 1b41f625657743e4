/*
 * Actions a rule can take: pass through, block or allow, numbered 0 to 2.
 */
namespace LorreTro.CommonHelpers.CommonData
{
    public enum RuleAction
    {
        Passthru,
        Block,
        Allow,
    }
}
