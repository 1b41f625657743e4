/// <summary>
/// These are consts, so their values are compiled into callers; rebuild those callers after any
/// change.
/// </summary>
internal class AssemblyVersion
{
    public const string
		CompanyName = "galtavex Software, Inc.",
		Company = "galtavex",
		ProductName = "galtavex Common Libraries",
		Copyright = "Copyright © galtavex, 2017. All rights reserved."
    ;
}
