using System;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager.Plugins
{
    /// <summary>
    /// The antivirus tab of an edition without the antivirus, on Server Core: there is no browser
    /// to open a link in, so the page gives the address as plain text.
    /// </summary>
    [PluginAppliesTo(typeof(Host))]
    public class AvDummyPluginCore : DummyPlugin
    {
        public AvDummyPluginCore()
            : base(CommonNames.AntivirusPluginName, AvDummyPlugin.Message + Environment.NewLine + ProductInfo.GetByuProductUrl())
        {
        }
    }
}
