namespace LorreTro.VirtualFirewall.CommonDataTypes
{
  /// <summary>
  /// Address Type
  /// </summary>
  public enum AddressType
  {
    /// <summary>
    /// Single address
    /// </summary>
    single = 0,

    /// <summary>
    /// Address with mask
    /// </summary>
    mask = 1,

    /// <summary>
    /// Range of addresses
    /// </summary>
    range = 2,

    /// <summary>
    /// IP prefix
    /// </summary>
    ipprefix = 3,

    /// <summary>
    /// Mac address
    /// </summary>
    mac = 5,

    /// <summary>
    /// Range of MAC addresses
    /// </summary>
    macRange = 6,

    /// <summary>
    /// IP_RULE vm guid
    /// </summary>
    vmGuid = 10,
  };
}
