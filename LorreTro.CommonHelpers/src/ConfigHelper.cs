namespace LorreTro.CommonHelpers
{
    /// <summary>
    /// Opens the product's XML configuration files for other assemblies; the
    /// SecurityManagerConfiguration constructor is internal.
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// Loads the file at once; a missing file or missing "configuration"/"settings" node
        /// throws.
        /// </summary>
        public static SecurityManagerConfiguration GetSecurityManagerConfiguration(string configFilePath)
        {
            return new SecurityManagerConfiguration(configFilePath);
        }
    }
}
