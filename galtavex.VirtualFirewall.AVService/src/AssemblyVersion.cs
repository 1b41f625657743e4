/*
 * Holds the product version as a compile-time constant string.
 */
using System.Resources;
using System.Reflection;
using System.Runtime.CompilerServices;

internal class AssemblyVersion
{
    public const string ProductVersion = "3.0.27.21";
}
