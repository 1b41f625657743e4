/// <summary>
/// Holds the product version string as a compile-time constant.
/// </summary>
internal class AssemblyVersion
{
    public const string ProductVersion = "3.0.27.21";
}
