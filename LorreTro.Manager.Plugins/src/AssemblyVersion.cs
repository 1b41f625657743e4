using System.Reflection;

class AssemblyVersion
{
    public const string CompanyName = "galtavex Software, Inc.";
    public const string Company = "galtavex";
    public const string Manager = "Manager";
    public const string ManagerConsoleAssemblyTitle = "galtavex.Manager";

    // PRODUCT constants
    private const string ProductSuffix = " for Hyper-V";
    public const string ManagerPlusProductName = "galtavex Manager with Antivirus";
    public const string ManagerPlusProductFolderName = "galtavex Manager for Hyper-V PLUS";
    public const string ManagerProductName = "galtavex Manager";
    /// <summary>
    /// Constant concatenation, so this is "galtavex Manager for Hyper-V"; changing
    /// ManagerProductName also changes the folder name.
    /// </summary>
    public const string ManagerProductFolderName = ManagerProductName + ProductSuffix;
    public const string AntivirusName = "galtavex Antivirus Agent";
    public const string UpdatingName = "galtavex Update Service";

    /// <summary>
    /// These alias the non-PLUS Manager constants, so the suffixed folder name is what
    /// ProductFolderName exposes.
    /// </summary>
    public const string ProductName = ManagerProductName;
    public const string ProductFolderName = ManagerProductFolderName;
    /// <summary>
    /// As a const, this value is copied into referencing assemblies when they are built.
    /// </summary>
    public const string Copyright = "Copyright © " + CompanyName + ", 2018. All rights reserved.";
}
