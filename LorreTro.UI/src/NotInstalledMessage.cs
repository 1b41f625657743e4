namespace LorreTro.UI
{
    /// <summary>
    /// Tells that a companion product is not installed and links to where it can be had.
    /// </summary>
    public class NotInstalledMessage : MessageLinkForm
    {
        public NotInstalledMessage(string productName, string url)
            : base(productName, string.Format("{0} is not installed on this computer.", productName))
        {
            SetLink(string.Format("Download {0}", productName), url, true);
        }
    }
}
