using System;
using System.Reflection;
using System.Runtime.InteropServices;

// Information about this assembly is defined by the following attributes. 
// Change them to the values specific to your project.

[assembly: AssemblyTitle("galtavex.SysPrepUtils")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("e39e2debd9d471c8e74fdcc534b59474bce24dd7")]
[assembly: AssemblyProduct(AssemblyVersion.ProductName)]
[assembly: AssemblyCopyright(AssemblyVersion.Copyright)]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("2.5.17355.1")]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("800faecb-3f7b-4927-bf17-a0ef3fac8dd6")]

// This sets the default COM visibility of types in the assembly to invisible.
// If you need to expose a type to COM, use [ComVisible(true)] on that type.
[assembly: ComVisible(false)]

// Version information for an assembly consists of the following four values:
//      Major Version
//      Minor Version
//      Build Number
//      Revision

[assembly: AssemblyInformationalVersion("2.5.17355.1")]
[assembly: AssemblyFileVersion("2.5.17355.1")]

/// <summary>
/// Holds the values fed to the AssemblyProduct and AssemblyCopyright attributes above. Attribute
/// arguments must be compile-time constants, so these must stay const and cannot become static
/// readonly.
/// </summary>
internal class AssemblyVersion
{
    public const string CompanyName = "galtavex Software, Inc.";
    public const string Company = "galtavex";
    public const string ProductName = "galtavex Common Libraries";
    public const string Copyright = "Copyright © galtavex, 2017. All rights reserved.";
}
