class AssemblyVersion
{
    public const string CompanyName = "galtavex Software, Inc.";
    public const string Company = "galtavex";
    public const string Manager = "Manager";
    public const string ManagerConsoleAssemblyTitle = "galtavex.Manager";
    private const string ProductSuffix = " for Hyper-V";

    public const string ManagerPlusProductName = "galtavex Manager with Antivirus";
    public const string ManagerPlusProductFolderName = "galtavex Manager for Hyper-V PLUS";


    /// <summary>
    /// Built by concatenation: ManagerProductName is Company + " Manager", and the folder name
    /// appends " for Hyper-V".
    /// </summary>
    public const string ManagerProductName = Company + " " + Manager;
    public const string ManagerProductFolderName = Company + " " + Manager + " for Hyper-V";
    public const string AntivirusName = "galtavex Antivirus Agent";
    public const string UpdatingName = "galtavex Update Service";

    /// <summary>
    /// ProductName and ProductFolderName select the plain Manager edition, not the PLUS one.
    /// </summary>
    public const string ProductName = ManagerProductName; 
    public const string ProductFolderName = ManagerProductFolderName;
    public const string Copyright = "Copyright © " + CompanyName + ", 2018. All rights reserved.";
}
