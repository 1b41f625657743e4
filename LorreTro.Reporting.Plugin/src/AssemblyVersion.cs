/// <summary>
/// Const values are copied into every assembly that references them at compile time, so changing
/// one means rebuilding those consumers as well.
/// </summary>
internal class AssemblyVersion
{
    public const string CompanyName = "galtavex Software, Inc.";
    public const string Company = "galtavex";
    public const string Manager = "Manager";
    public const string ManagerConsoleAssemblyTitle = "galtavex.Manager";
    const string ProductSuffix = " for Hyper-V";
    public const string ManagerPlusProductName = "galtavex Manager with Antivirus";
    public const string ManagerPlusProductFolderName = "galtavex Manager for Hyper-V PLUS";
    public const string ManagerProductName = "galtavex Manager";
    public const string ManagerProductFolderName = "galtavex Manager for Hyper-V";
    public const string AntivirusName = "galtavex Antivirus Agent";
    public const string UpdatingName = "galtavex Update Service";
    /// <summary>
    /// These hold the same text as the Manager product name and folder name, so edit both pairs
    /// together to keep labels consistent.
    /// </summary>
    public const string ProductName = "galtavex Manager";
    public const string ProductFolderName = "galtavex Manager for Hyper-V";
    public const string Copyright = "Copyright © galtavex Software, Inc., 2018. All rights reserved.";
}
