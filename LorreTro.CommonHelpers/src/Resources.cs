namespace LorreTro.CommonHelpers
{
    /// <summary>
    /// Texts of the server list's "Virtualization Software" column.
    /// </summary>
    internal static class Resources
    {
        internal static string CheckResultUnknown
        {
            get { return "Unknown"; }
        }

        internal static string CheckResultHyperV
        {
            get { return "Hyper-V"; }
        }

        internal static string CheckResultCantConnect
        {
            get { return "Can't connect"; }
        }

        internal static string CheckResultPreviousConfig
        {
            get { return "From previous configuration"; }
        }
    }
}
