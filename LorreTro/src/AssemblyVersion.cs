/// <summary>
/// Compile-time constants are copied into every assembly that uses them, so a change needs a
/// rebuild of each one.
/// </summary>
class AssemblyVersion
{
    public const string CompanyName = "galtavex Software, Inc.";
    public const string Company = "galtavex";
    public const string ProductName = "galtavex Common Libraries";
    public const string Copyright = "Copyright © galtavex, 2017. All rights reserved.";
}
