using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager.Plugins
{
    /// <summary>
    /// The antivirus tab of an edition without the antivirus, on a computer with the full GUI: the
    /// page links to where the edition with the antivirus is had.
    /// </summary>
    [PluginAppliesTo(typeof(Host))]
    public class AvDummyPlugin : DummyPlugin
    {
        internal static string Message
        {
            get { return string.Format("{0} is available in {1}.", CommonNames.AntivirusPluginName, ProductInfo.GetManagerPlusProductName()); }
        }

        public AvDummyPlugin() : base(CommonNames.AntivirusPluginName, Message)
        {
            var linkProduct = new LinkLabel
            {
                Dock = DockStyle.Bottom,
                Height = 40,
                Name = "linkProduct",
                Text = ProductInfo.GetByuProductUrl(),
                TextAlign = System.Drawing.ContentAlignment.TopCenter
            };
            linkProduct.LinkClicked += (sender, e) => ProductInfo.ShellExecute(ProductInfo.GetByuProductUrl());
            Controls.Add(linkProduct);
        }
    }
}
