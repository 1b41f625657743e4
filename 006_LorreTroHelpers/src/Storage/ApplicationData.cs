using System.Xml.Serialization;

namespace LorreTro.Helpers.Storage
{
    public delegate void ApplicationDataSetVersionHandler(int currentVersion, int desiredVersion);

    internal static class Config
    {
        /// <summary>
        /// Only a file name with no directory, so callers supply the folder.
        /// </summary>
        public const string SettingsFileName = @"settings.xml";
    }
}
