/*
 * Carries the host name, host id and credentials needed to reach a host management service, and
 * converts them to and from a ManagementServiceConfigSection. Constructors chain into the
 * (hostName, hostId) form and then add credentials. The two static lookups read a
 * "managementService" config section through GetFromXmlNode; if the section is absent, they fall
 * back to the local host's DNS name with no credentials. SaveToXMLNode is the reverse of
 * GetFromXmlNode.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Reflection;
using System.Configuration;
using System.Security;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represent connection parameters for remote host manugement service instance
    /// </summary>
    [DataContract(IsReference = true)]
    public class HostConnectionSettings : IComparable
    {
        /// <summary>
        /// These four marked fields form the data contract. Properties expose them with protected
        /// setters, except HostId, which can be set publicly.
        /// </summary>
        [DataMember]
        private Guid _HostId;
        [DataMember]
        private string _HostName;
        [DataMember]
        private string _UserName;
        [DataMember]
        private string _Password;
        /// <summary>
        /// This field has no DataMember attribute, so data contract serialization leaves it out and
        /// a deserialized instance reads false.
        /// </summary>
        private bool _IsCustomUser;

        public HostConnectionSettings(string hostName)
            : this(hostName, Guid.Empty)
        {
        }

        public HostConnectionSettings(string hostName, Guid hostId)
        {
            _HostName = hostName;
            _HostId = hostId;
        }

        public HostConnectionSettings(
            string hostName,
            string userName,
            string password)
            : this(hostName, Guid.Empty, userName, password)
        { }
        public HostConnectionSettings(
            string hostName,
            string userName,
            SecureString password)
            : this(hostName,
            Guid.Empty,
            userName, password, false)
        { }

        public HostConnectionSettings(
            string hostName,
            Guid hostId,
            string userName,
            string password)
            : this(hostName, hostId)
        {
            _UserName = userName;
            _Password = password;
        }
        
        /// <summary>
        /// A null password leaves _Password null. Otherwise the SecureString is converted once,
        /// here, into a plain string and stored in that form.
        /// </summary>
        public HostConnectionSettings(
            string hostName,
            Guid hostId,
            string userName, SecureString password, bool isCustomUser = false)
            : this(hostName, hostId)
        {
            _UserName = userName;
            _IsCustomUser = isCustomUser;
            if (password != null)
                _Password = SecureStringWrapper.SecureStringToString(password);
        }
        
        /// <summary>
        /// A null credentials object gives empty strings for both user name and password.
        /// SaveToXMLNode then writes no Settings, because the user name is empty.
        /// </summary>
        public HostConnectionSettings(string hostName, Guid hostId, ServerCredentials credentials)
            : this(hostName, hostId,
            credentials != null ? credentials.UserName : string.Empty,
            credentials != null ? credentials.Password : string.Empty)
        {
        }

        public string HostName
        {
            get { return _HostName; }
            protected set { _HostName = value; }
        }

        public string UserName
        {
            get { return _UserName; }
            protected set { _UserName = value; }
        }

        public string Password
        {
            get { return _Password; }
            protected set { _Password = value; }
        }

        public bool IsCustomUser
        {
            get { return _IsCustomUser; }
            protected set { _IsCustomUser = value; }
        }

        /// <summary>
        /// Host ID
        /// </summary>
        public Guid HostId
        {
            get
            {
                return _HostId;
            }
            set
            {
                _HostId = value;
            }
        }

        /// <summary>
        /// Converts the stored plain password back through SecureStringWrapper on every read;
        /// nothing is cached.
        /// </summary>
        public SecureString PasswordSecure
        {
            get { return SecureStringWrapper.StringToSecureString(Password); }
        }

        #region IComparable Members

        /// <summary>
        /// Orders settings by host name alone and ignores case, so "HostA" and "hosta" compare as 0
        /// whatever their ids or users. obj is cast directly, so any other type throws
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            HostConnectionSettings hostSettingsObj = (HostConnectionSettings)obj;

            return string.Compare(this._HostName, hostSettingsObj._HostName, true);
        }

        #endregion

        #region Tools

        /// <summary>
        /// Gets host management connection settings from xmlNode
        /// </summary>
        /// <returns>Returns instance of HostConnectionSettings.</returns>
        public static HostConnectionSettings GetFromXmlNode(ManagementServiceConfigSection sourceNode)
        {
            HostConnectionSettings retVal = null;
            if (sourceNode == null)
                throw new ArgumentNullException("sourceNode");
            // The config Path becomes the host name, while the host id stays Guid.Empty and
            // IsCustomUser stays false.
            retVal = new HostConnectionSettings(sourceNode.Path);
            // An empty or null Settings string means no stored credentials, so user name and
            // password stay null.
            if (!string.IsNullOrEmpty(sourceNode.Settings))
            {

                ServerCredentials credentials = ServerCredentials.Deserialize(sourceNode.Settings);
                retVal._UserName = credentials.UserName;
                retVal._Password = credentials.Password;
            }
            return retVal;
        }

        /// <summary>
        /// Save HostConnection Settings to XMLNode
        /// </summary>
        public static ManagementServiceConfigSection SaveToXMLNode(HostConnectionSettings sourceSettings)
        {
            ManagementServiceConfigSection retVal = new ManagementServiceConfigSection();
            retVal.Path = sourceSettings.HostName;
            // Only a non-empty user name causes the user name and password to be serialized into
            // Settings; otherwise Settings is left unset.
            if (!string.IsNullOrEmpty(sourceSettings.UserName))
            {                
                ServerCredentials connectionCredentials = new ServerCredentials(sourceSettings.UserName,
                    sourceSettings.Password, false);
                retVal.Settings =connectionCredentials.SerializeToString();
            }
            return retVal;
        }

        public static HostConnectionSettings GetManagementHostConnectionSettings()
        {
            HostConnectionSettings retVal = null;

            // Reads the section named "managementService" from the running application's own
            // configuration.
            ManagementServiceConfigSection section = (ManagementServiceConfigSection)
                ConfigurationManager.GetSection("managementService");


            if (section != null)
                retVal = GetFromXmlNode(section);
            else
            {
                // Without that section, the local machine is the target: "Localhost" is resolved
                // through DNS to its host name, with no credentials and an empty host id.
                retVal = new HostConnectionSettings(Dns.GetHostEntry("Localhost").HostName);
            }
            return retVal;
        }

        public static HostConnectionSettings GetManagementHostConnectionSettingsFromHostService()
        {
            HostConnectionSettings retVal = null;

            // Opens the configuration of a host management service executable expected in the same
            // directory as this assembly, instead of the caller's own configuration, and then
            // applies the same fallback as GetManagementHostConnectionSettings.
            var hostServicePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "galtavex.VirtualFirewall.HostManagementService.exe");
            var hostServiceConfig = ConfigurationManager.OpenExeConfiguration(hostServicePath);

            var section = (ManagementServiceConfigSection)hostServiceConfig.GetSection("managementService");

            if (section != null)
                retVal = GetFromXmlNode(section);
            else
            {
                retVal = new HostConnectionSettings(Dns.GetHostEntry("Localhost").HostName);
            }
            return retVal;
        }


        #endregion
    }
}
