internal class AssemblyVersion
{
    public const string CompanyName = "galtavex Software, Inc.";
    public const string Company = "galtavex";
    public const string Manager = "Manager";
    public const string ManagerConsoleAssemblyTitle = "galtavex.Manager";
    private const string ProductSuffix = " for Hyper-V";

    public const string ManagerPlusProductName = "galtavex Manager with Antivirus";
    public const string ManagerPlusProductFolderName = "galtavex Manager for Hyper-V PLUS";
    public const string ManagerProductName = "galtavex Manager";
    /// <summary>
    /// Concatenation gives "galtavex Manager for Hyper-V"; Company is not prepended, since
    /// ManagerProductName already starts with it.
    /// </summary>
    public const string ManagerProductFolderName = ManagerProductName + ProductSuffix;

    public const string AntivirusName = "galtavex Antivirus Agent";
    public const string UpdatingName = "galtavex Update Service";

    /// <summary>
    /// The generic ProductName and ProductFolderName are aliases of the manager variants, so code
    /// that uses the generic names gets the manager strings.
    /// </summary>
    public const string ProductName = ManagerProductName;
    public const string ProductFolderName = ManagerProductFolderName;

    public const string Copyright = "Copyright © " + CompanyName + ", 2018. All rights reserved.";
}
