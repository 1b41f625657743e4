/*
 * A dummy plugin, marked as applying to Host, that passes its name to the base constructor.
 */
using System;
using LorreTro.Manager.Interfaces;

namespace LorreTro.Manager.Plugins
{
    [PluginAppliesTo(typeof(Host))]
    public class HostDummyPlugin : DummyPlugin
    {
        public HostDummyPlugin(String name) : base(name) { }
    }
}
