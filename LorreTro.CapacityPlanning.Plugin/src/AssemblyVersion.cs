/// <summary>
/// Assembly version.
/// </summary>
class AssemblyVersion
{
    /// <summary>
    /// The company name.
    /// </summary>
    public const string CompanyName = "galtavex Software, Inc.";

    /// <summary>
    /// The company.
    /// </summary>
    public const string Company = "galtavex";

    /// <summary>
    /// The Manager Assembly Title.
    /// </summary>
    public const string Manager = "Manager";

    /// <summary>
    /// The manager console assembly title.
    /// </summary>
    public const string ManagerConsoleAssemblyTitle = "galtavex.Manager";

    /// <summary>
    /// The product name suffix.
    /// </summary>
    private const string ProductSuffix = " for Hyper-V";

    /// <summary>
    /// The manager plus product name.
    /// </summary>
    public const string ManagerPlusProductName = "galtavex Manager with Antivirus";

    /// <summary>
    /// The manager plus product folder name.
    /// </summary>
    public const string ManagerPlusProductFolderName = "galtavex Manager for Hyper-V PLUS";

    /// <summary>
    /// The manager product name.
    /// </summary>
    public const string ManagerProductName = "galtavex Manager";

    /// <summary>
    /// The manager product folder name.
    /// </summary>
    public const string ManagerProductFolderName = "galtavex Manager for Hyper-V";

    /// <summary>
    /// The antivirus name.
    /// </summary>
    public const string AntivirusName = "galtavex Antivirus Agent";

    /// <summary>
    /// The updating name.
    /// </summary>
    public const string UpdatingName = "galtavex Update Service";

    /// <summary>
    /// Actual products name for upgrade
    /// </summary>
    public const string ProductName = ManagerProductName;

    /// <summary>
    /// Products for folders name
    /// </summary>
    public const string ProductFolderName = ManagerProductFolderName;

    /// <summary>
    /// The copyright.
    /// </summary>
    public const string Copyright = "Copyright © " + CompanyName + ", 2018. All rights reserved.";
}
