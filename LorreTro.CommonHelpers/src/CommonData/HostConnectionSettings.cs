/*
 * Holds a host name with an optional user name and password, orders instances by host name
 * ignoring case, and moves them to and from XML attributes. GetFromXmlNode reads a "name"
 * attribute and an optional "Settings" attribute holding a serialized ServerCredentials string.
 * SaveToXMLNode writes the same two attributes.
 */
using System;
using System.Linq;
using System.Xml;
using System.Security;
using SecureStringWrapper = LorreTro.VirtualFirewall.CommonDataTypes.SecureStringWrapper;

namespace LorreTro.CommonHelpers.CommonData
{
    using HostName = System.String;
    using Password = System.String;
    using UserName = System.String;

    public class HostConnectionSettings : IComparable
    {
        private HostName _HostName;
        private UserName _UserName;
        private Password _Password;

        /// <summary>
        /// User name and password stay null here.
        /// </summary>
        public HostConnectionSettings(HostName hostName)
        {
            _HostName = hostName;
        }

        public HostConnectionSettings(HostName hostName, UserName userName, Password password)
            : this(hostName)
        {
            _UserName = userName;
            _Password = password;
        }

        public HostName HostName
        {
            get { return _HostName; }
        }

        public UserName UserName
        {
            get { return _UserName; }
        }

        public Password Password
        {
            get { return _Password; }
        }

        /// <summary>
        /// Builds a new SecureString from the plain Password on every get.
        /// </summary>
        public SecureString PasswordSecure
        {
            get { return SecureStringWrapper.StringToSecureString(Password); }
        }

        #region IComparable Members

        /// <summary>
        /// Casts directly, so an argument of another type throws InvalidCastException; the true
        /// argument makes the comparison ignore case.
        /// </summary>
        public int CompareTo(object obj)
        {
            HostConnectionSettings typedObj = (HostConnectionSettings)obj;
            return string.Compare(_HostName, typedObj._HostName, true);
        }

        #endregion

        public static HostConnectionSettings GetFromXmlNode(XmlNode sourceNode)
        {
            HostConnectionSettings settings = null;
            if (sourceNode == null)
            {
                throw new ArgumentNullException("sourceNode");
            }
            settings = new HostConnectionSettings(sourceNode.Attributes["name"].Value);
            // Credentials come from the "Settings" attribute; without it the user name and
            // password stay null.
            XmlNode credentialsNode = sourceNode.Attributes.GetNamedItem("Settings");
            if (credentialsNode != null)
            {
                ServerCredentials creds = ServerCredentials.Deserialize(credentialsNode.InnerText);
                settings._UserName = creds.UserName;
                settings._Password = creds.Password;
            }
            return settings;
        }

        public static void SaveToXMLNode(HostConnectionSettings settings, XmlNode hostElement)
        {
            // Clears every existing attribute first, so no attribute from an earlier save
            // survives.
            hostElement.Attributes.RemoveAll();
            XmlAttribute hostNameAttribute = hostElement.OwnerDocument.CreateAttribute("name");
            hostNameAttribute.Value = settings.HostName;
            hostElement.Attributes.Append(hostNameAttribute);
           
            // Credentials are written only when a user name is set, so a password without a user
            // name is not saved.
            if (!string.IsNullOrEmpty(settings.UserName))
            {
                ServerCredentials secret = new ServerCredentials(settings.UserName, settings.Password);
                string str = secret.SerializeToString();
                XmlAttribute credentialsAttribute = hostElement.OwnerDocument.CreateAttribute("Settings");
                credentialsAttribute.Value = str;
                hostElement.Attributes.Append(credentialsAttribute);
            }
        }

    }
}
