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
        // Names the rules API and the service use; Incoming | Outgoing is Any.
        None = Unknown,
        Invalid = Unknown,
        Incoming = Inbound,
        Outgoing = Outbound,
    }
}
