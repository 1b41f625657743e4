/// <summary>
/// Holds the product version string as a compile-time constant.
/// </summary>
class AssemblyVersion {
    public const string ProductVersion = "3.0.27.21";
}
