/// <summary>
/// Constants shared by assembly attributes across the common libraries.
/// </summary>
internal class AssemblyVersion
{
    public const string CompanyName = "galtavex Software, Inc.";
    public const string Company = "galtavex";
    public const string ProductName = "galtavex Common Libraries";
    public const string Copyright = @"Copyright © galtavex, 2017. All rights reserved.";
}
