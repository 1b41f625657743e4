using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyCompany("galtavex Software, Inc.")]
[assembly: AssemblyProduct("galtavex Manager")]
[assembly: AssemblyCopyright("Copyright © galtavex Software, Inc., 2018. All rights reserved.")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]

class AssemblyVersion
{
	public const string CompanyName = "galtavex Software, Inc.";
	public const string Company = "galtavex";
	public const string Manager = "Manager";
	public const string ManagerConsoleAssemblyTitle = "galtavex.Manager";

	const string ProductSuffix = " for Hyper-V";

	public const string ManagerPlusProductName = "galtavex Manager with Antivirus";
	/// <summary>
	/// A constant may refer to one declared later, so this gives "galtavex Manager for Hyper-V
	/// PLUS".
	/// </summary>
	public const string ManagerPlusProductFolderName = ManagerProductFolderName + " PLUS";

	public const string ManagerProductName = Company + " " + Manager;
	public const string ManagerProductFolderName = ManagerProductName + ProductSuffix;//"galtavex Manager for Hyper-V"

	public const string AntivirusName = Company + " Antivirus Agent"; // "galtavex Antivirus Agent";
	public const string UpdatingName = Company + " Update Service";


	/// <summary>
	/// This builds the same value as ManagerProductName.
	/// </summary>
	public const string ProductName = Company + " " + Manager; //"galtavex Manager"
	public const string ProductFolderName = ProductName + ProductSuffix; //"galtavex Manager for Hyper-V"

	/// <summary>
	/// Same text as the AssemblyCopyright attribute above, so change both together.
	/// </summary>
	public const string Copyright = "Copyright © galtavex Software, Inc., 2018. All rights reserved.";
}
