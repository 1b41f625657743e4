namespace LorreTro.CommonHelpers.CommonData
{
    /// <summary>
    /// Traffic direction a rule applies to.
    /// </summary>
    public enum TrafficDirection
    {
        Unknown,
        Inbound,
        Outbound,
        Any,
    }
}
