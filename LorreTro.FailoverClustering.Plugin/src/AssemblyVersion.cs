using System.Diagnostics.CodeAnalysis;
using System.Reflection;
internal class AssemblyVersion
{
	public const string CompanyName = "galtavex Software, Inc.";
	public const string Company = "galtavex";
	private const string ProductSuffix = " for Hyper-V";
	public const string ManagerPlusProductName = "galtavex Manager for Hyper-V PLUS";
	public const string ManagerProductName = "galtavex Manager for Hyper-V";
	/// <summary>
	/// Matches ManagerProductName; const values are compiled into referencing assemblies, so those
	/// must rebuild after edits.
	/// </summary>
	public const string ProductName = "galtavex Manager for Hyper-V";
	public const string Copyright = "Copyright © galtavex Software, Inc., 2014. All rights reserved.";
}
