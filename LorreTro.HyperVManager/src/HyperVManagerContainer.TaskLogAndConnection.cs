using System;
using System.Data.Entity;
// ReSharper disable once CheckNamespace

namespace LorreTro.HyperVManager
{
#pragma warning disable 1591 // Xml-comments
    /// <summary>
    /// Fixed names of a virtual machine's settings sections, kept together so every use shares the
    /// same spelling, including spaces and capitalisation.
    /// </summary>
    public class TaskLogSet
    {
        public Guid Id { get; set; }
        public string HostFqdn { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Stored as a plain integer, and no named values for it are defined here.
        /// </summary>
        public int GeneralStatus { get; set; }
        public string XmlData { get; set; }
    }
#pragma warning restore 1591 // Xml-comments
    /// <summary>
    /// Database connection settings
    /// </summary>
    public interface IDatabaseConnection
    {
        /// <summary>
        /// Provider name
        /// </summary>
        string Provider { get; }
        /// <summary>
        /// SQL Server instance name
        /// </summary>
        string SqlServer { get; }
        /// <summary>
        /// Authentication Configuration
        /// </summary>
        bool IsWindowsAuthentication { get; }
        /// <summary>
        /// Username for authentication when is using SQL Server user not Windows Authentication
        /// </summary>
        string Username { get; }
        /// <summary>
        /// Password for authentication when is using SQL Server user not Windows Authentication
        /// </summary>
        string Password { get; }
    }
}
