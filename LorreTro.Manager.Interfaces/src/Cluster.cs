using LorreTro.Helpers;
using LorreTro.WMI;
using LorreTro.WMI.Cluster;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;

namespace LorreTro.Manager.Interfaces
{
    [Serializable]
    public class Cluster
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [NonSerialized]
        private Datacenter _dc;
        private ICollection<Host> _hosts;
        [NonSerialized]
        private object _syncHosts;
        [NonSerialized]
        private bool _initialized;
        [NonSerialized]
        private ClusterVersion _clusterVersion;

        public const string BestPossibleNode = "Best Possible Node";

        public Cluster()
        {
            _hosts = new List<Host>();
            _syncHosts = new object();
        }

        public bool IsAtLeast2012()
        {
            return _clusterVersion >= ClusterVersion.V2012;
        }

        public bool  IsAvailable()
        {
 	        return _initialized;
        }

        public void Initialized(bool initialized)
        {
            _initialized = initialized;
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            _hosts = _hosts?.ToList() ?? new List<Host>();
            if (_syncHosts == null)
                _syncHosts = new object();
        }

        public Guid Id { get; set; }
        public string Address { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public Guid DatacenterId { get; set; }

        public ICollection<Host> Hosts
        {
            get { return _hosts; }
            set { _hosts = value; }
        }

        public void ClearHosts()
        {
            lock (_syncHosts)
            {
                Hosts.Clear();
            }
        }

        public void AddHost(Host host)
        {
            lock (_syncHosts)
            {
                host.Cluster = this;
                host.ClusterId = Id;
                host.Id = host.Id == Guid.Empty ? Guid.NewGuid() : host.Id;
                if (Hosts.FirstOrDefault(p => p.Address == host.Address) == null)
                    Hosts.Add(host);
            }
        }

        public Datacenter Datacenter
        {
            get { return _dc; }
            set { _dc = value; }
        }

        public Credential GetParentCredential()
        {
            return Datacenter?.GetCredential();
        }

        public Credential GetCredential()
        {
            var loginPass = GetLoginPass();
            return loginPass.Key == null ? null : new Credential(loginPass.Key, loginPass.Value, CredentialType.ActiveDirectory);
        }

        public override string ToString()
        {
            return Address;
        }

        public KeyValuePair<string, SecureString> GetLoginPass()
        {
            string login = null;
            string pass = null;

            if (string.IsNullOrEmpty(Login))
            {
                if (!string.IsNullOrEmpty(Datacenter?.Login))
                {
                    login = Datacenter.Login;
                    pass = Datacenter.Password.Decrypt();
                }
            }
            else
            {
                login = Login;
                try
                {
                    pass = Password.Decrypt();
                }
                catch (Exception ex)
                {
                    Log.Debug("Password decryption failed.", ex);
                }
            }
            return new KeyValuePair<string, SecureString>(login, string.IsNullOrEmpty(pass)? new SecureString(): pass.ToSecureString());
        }

        public ManagementScope GetClusterScope()
        {
            var credential = GetCredential();
            return WmiHelper.GetScope(Address, WmiConnectionType.ClusterHmi, credential == null ? null : WmiHelper.CreateConnectionOptions(credential.Login, credential.SecurePassword));
        }
        
        public void SetVersion(ClusterVersion clusterVersion)
        {
            _clusterVersion = clusterVersion;
        }
    }
}
