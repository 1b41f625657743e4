namespace LorreTro.WMI
{
    /// <summary>
    /// Win32_OperatingSystem.ProductType.
    /// </summary>
    public enum ProductType : byte
    {
        Unknown = 0,
        Workstation = 1,
        DomainController = 2,
        Server = 3
    }
}
