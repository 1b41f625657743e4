using System;
using System.Linq;

namespace LorreTro.Manager.Plugins
{
    /// <summary>
    /// The kinds of tree object (Datacenter, Cluster, Host, VMInfo) a plug-in's tab is shown for.
    /// A plug-in without it is shown for every object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class PluginAppliesToAttribute : Attribute
    {
        public PluginAppliesToAttribute(params Type[] types)
        {
            Types = types;
        }

        public Type[] Types { get; private set; }

        /// <summary>
        /// Whether the plug-in's tab is shown while the given object is selected in the tree.
        /// </summary>
        public static bool AppliesTo(IPlugin plugin, object selectedObject)
        {
            var attribute = (PluginAppliesToAttribute)GetCustomAttribute(plugin.GetType(), typeof(PluginAppliesToAttribute));
            return attribute == null || attribute.Types.Any(type => type.IsInstanceOfType(selectedObject));
        }
    }
}
