using System;
using System.Management;
using System.Security;
using LorreTro.Helpers;

namespace LorreTro.WMI
{
    /// <summary>
    /// What a credential is for.
    /// </summary>
    public enum CredentialType
    {
        WMI,
        Network,
        UserNamePassword,
        ActiveDirectory
    }

    /// <summary>
    /// A login and password, with the object (host or cluster) they give access to.
    /// </summary>
    public class Credential
    {
        public Credential(string login, SecureString securePassword, CredentialType type)
            : this(null, login, securePassword, type)
        {
        }

        public Credential(string accessObject, string login, SecureString securePassword, CredentialType type)
        {
            AccessObject = accessObject;
            Login = login;
            SecurePassword = securePassword;
            Type = type;
        }

        /// <summary>
        /// The host or cluster the credential is for; null when it is not tied to one.
        /// </summary>
        public string AccessObject { get; }

        public string Login { get; }

        public SecureString SecurePassword { get; }

        public CredentialType Type { get; }

        /// <summary>
        /// The domain of a DOMAIN\user login; null when the login names none.
        /// </summary>
        public string Domain => string.IsNullOrEmpty(Login) ? null : LogonHelper.GetDomainAndUserName(Login).Item1;

        public ConnectionOptions GetConnectionOptions()
        {
            return WmiHelper.CreateConnectionOptions(Login, SecurePassword);
        }
    }
}
