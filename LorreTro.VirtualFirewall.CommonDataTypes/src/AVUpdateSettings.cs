/*
 * Holds the update interval and proxy settings and converts them to and from an XML string whose
 * root element is AVSettings. ToXml writes each property as a child element, with booleans as "1"
 * or "0", and FromXml reads the same eight elements back. The two methods round-trip only while
 * their element names stay in step.
 */
using System.Xml.Linq;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class AVUpdateSettings
    {
        #region defaults

        public const int DefaultUpdateInterval = 120;

        #endregion defaults

        public int UpdateInterval { get; set; }

        public bool UseProxy { get; set; }
        public string ProxyUrl { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyDomain { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public bool ProxyRequiresAuthorization { get; set; }

        /// <summary>
        /// A new instance starts with the default interval, and the proxy fields keep their type
        /// defaults.
        /// </summary>
        public AVUpdateSettings()
        {
            this.UpdateInterval = AVUpdateSettings.DefaultUpdateInterval;
        }

        public static AVUpdateSettings FromXml(string avSettings)
        {
            // A null string yields default settings instead of an error.
            if (avSettings == null)
            {
                return new AVUpdateSettings()
                {
                    UpdateInterval = DefaultUpdateInterval
                };
            }

            // Parsing needs every child element to be present: a missing one makes Element return
            // null and Value throw, and non-numeric interval or port text makes int.Parse throw.
            XDocument avSettingsDoc = XDocument.Parse(avSettings);
            XElement avSettingsElement = avSettingsDoc.Element("AVSettings");

            // A flag is true only when its text is exactly "1", so "true" reads as false.
            return new AVUpdateSettings()
            {
                UpdateInterval = int.Parse(avSettingsElement.Element("UpdateInterval").Value),

                UseProxy = avSettingsElement.Element("UseProxy").Value == "1",
                ProxyUrl = avSettingsElement.Element("ProxyUrl").Value,
                ProxyPort = int.Parse(avSettingsElement.Element("ProxyPort").Value),
                ProxyDomain = avSettingsElement.Element("ProxyDomain").Value,
                ProxyUser = avSettingsElement.Element("ProxyUser").Value,
                ProxyPassword = avSettingsElement.Element("ProxyPassword").Value,
                ProxyRequiresAuthorization = avSettingsElement.Element("ProxyRequiresAuthorization").Value == "1",
            };
        }

        public string ToXml()
        {
            // A null string property is written as an empty element, so after FromXml it comes
            // back as an empty string rather than null.
            var avSettingsDocument = new XDocument(
                    new XElement("AVSettings",
                        new XElement("UpdateInterval", this.UpdateInterval),
                        new XElement("UseProxy", this.UseProxy ? "1" : "0"),
                        new XElement("ProxyUrl", this.ProxyUrl),
                        new XElement("ProxyPort", this.ProxyPort),
                        new XElement("ProxyDomain", this.ProxyDomain),
                        new XElement("ProxyUser", this.ProxyUser),
                        new XElement("ProxyPassword", this.ProxyPassword),
                        new XElement("ProxyRequiresAuthorization", this.ProxyRequiresAuthorization ? "1" : "0")
                    )
                );

            return avSettingsDocument.ToString();
        }
    }
}
