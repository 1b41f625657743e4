/*
 * Defines a configuration section with a required path and an optional settings string, and an
 * exception that carries the user role an operation needed.
 */
using System;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class ManagementServiceConfigSection : System.Configuration.ConfigurationSection
    {
        [System.Configuration.ConfigurationProperty("path", IsRequired = true, DefaultValue = "localhost")]
        public string Path
        {
            // The indexer returns the stored value or the DefaultValue; the as cast gives null for
            // anything that is not a string.
            get { return this["path"] as string; }
            set { this["path"] = value; }
        }

        [System.Configuration.ConfigurationProperty("settings", IsRequired = false, DefaultValue = "")]
        public string Settings
        {
            get { return this["settings"] as string; }
            set { this["settings"] = value; }
        }
    }

    /// <summary>
    /// Exception for access denied
    /// </summary>
    public class OperationAccessDeniedException : Exception
    {
        /// <summary>
        /// Property denotes required user role
        /// </summary>
        public UserRole RequiredRole { get; private set; }

        public OperationAccessDeniedException(string message, UserRole requiredRole)
            : base(message)
        {
            RequiredRole = requiredRole;
        }

        /// <summary>
        /// Without a message, the base Exception supplies its default text.
        /// </summary>
        public OperationAccessDeniedException(UserRole requiredRole)
        {
            RequiredRole = requiredRole;
        }
    }
}
