using System.Reflection;

#region Assembly Internal Info

[assembly: AssemblyVersion(AssemblyVersion.Version)]
[assembly: AssemblyFileVersion(AssemblyVersion.Version)]

#if DEBUG
[assembly: AssemblyConfiguration("Debug Build")]
#elif BETA
[assembly: AssemblyConfiguration("Beta Build")]
#else
[assembly: AssemblyConfiguration("Release Build")]
#endif

[assembly: AssemblyCompany(AssemblyVersion.Company)]
[assembly: AssemblyProduct(AssemblyVersion.ProductName)]
[assembly: AssemblyCopyright(AssemblyVersion.Copyright)]
[assembly: AssemblyCulture("")]
#endregion

internal class AssemblyVersion
{
    public const string Version       = "2.5.17355.1";
    public const string CompanyName   = "galtavex Software, Inc.";

    public const string Company     = "galtavex";
    public const string ProductName = "galtavex Common Libraries";

    public const string Copyright   = "Copyright © galtavex, 2017. All rights reserved.";
}
