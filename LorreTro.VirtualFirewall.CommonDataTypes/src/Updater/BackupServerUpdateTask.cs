/*
 * An update task tied to one server name. Two tasks count as the same when their update types
 * match and their server names match ignoring case, whatever their Id, attempts or state.
 */
using System;

namespace LorreTro.VirtualFirewall.CommonDataTypes.Updater
{
    public class BackupServerUpdateTask : UpdaterTaskBase, IEquatable<BackupServerUpdateTask>
    {
        public string ServerName { get; set; }

        public BackupServerUpdateTask(String serverName, UpdateType updateType):
            base(updateType)
        {
            // The base constructor already assigned an Id; this replaces it with another new one.
            Id = Guid.NewGuid();
            ServerName = serverName;
        }

        public override bool Equals(object obj)
        {
            bool bResult = false;

            BackupServerUpdateTask anotherNotification = obj as BackupServerUpdateTask;

            if (anotherNotification != null)
            {
                bResult = (Type == anotherNotification.Type && String.Compare(ServerName, anotherNotification.ServerName, true) == 0);
            }

            return bResult;
        }

        /// <summary>
        /// Hashes the server name case-insensitively, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return ServerName == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(ServerName);
        }


        #region IEquatable<BackupServerUpdateTask> Members

        public bool Equals(BackupServerUpdateTask other)
        {
            // Routes through the override, so typed and untyped comparisons give the same answer.
            return this.Equals((object)other);
        }

        #endregion                                
    }
}
