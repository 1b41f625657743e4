/*
 * Defines a configuration section that holds a flat list of host names, read through the
 * System.Configuration API. The collection is the section's default property and its element name
 * is "host", so entries sit directly in the section as host elements. Each entry has a required
 * name attribute, which is also its key.
 */
using System.Configuration;

namespace LorreTro.VirtualFirewall.Helpers
{
    #region Configuration of Monitored Hosts

    public sealed class MonitoredHostsConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public MonitoredHostCollection MonitoredHosts
        {
            get
            {
                return (MonitoredHostCollection)this[""];
            }
        }
    }

    public sealed class MonitoredHostCollection
        : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new MonitoredHostElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The name attribute is the key that identifies each entry in the collection.
            return ((MonitoredHostElement)element).Name;
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // BasicMap lets entries be written as plain host elements, without add, remove or
            // clear tags.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "host"; }
        }
    }

    public sealed class MonitoredHostElement
        : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get
            {
                return (string)base["name"]; ;
            }
            set
            {
                base["name"] = value;
            }
        }
    }
    #endregion
}
