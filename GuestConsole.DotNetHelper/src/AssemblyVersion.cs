internal class AssemblyVersion {
    /// <summary>
    /// The company, product and folder names are compile-time constants, so every assembly that
    /// reads them must be rebuilt after an edit here.
    /// </summary>
    public const string CompanyName = "galtavex Software, Inc.";
    public const string Company = "galtavex";
    public const string Manager = "Manager";
    public const string ManagerConsoleAssemblyTitle = "galtavex.Manager";

    const string ProductSuffix = " for Hyper-V";
    public const string ManagerPlusProductName = "galtavexManager with Antivirus";
    public const string ManagerPlusProductFolderName = "galtavex Manager for Hyper-V PLUS";
    public const string ManagerProductName = "galtavex Manager";
    public const string ManagerProductFolderName = "galtavex Manager for Hyper-V";
    public const string AntivirusName = "galtavex Antivirus Agent";
    public const string UpdatingName = "galtavex Update Service";

    /// <summary>
    /// The edition is chosen here. Pointing these two at the PLUS constants renames the product and
    /// its folder together.
    /// </summary>
    public const string ProductName = ManagerProductName;
    public const string ProductFolderName = ManagerProductFolderName;

    public const string Copyright = "Copyright © galtavex Software, Inc., 2015. All rights reserved.";
}
