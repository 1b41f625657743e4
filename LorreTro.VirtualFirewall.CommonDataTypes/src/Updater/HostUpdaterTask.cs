/*
 * An update task tied to one host, built on UpdaterTaskBase: equality and hashing combine the host
 * id with the inherited update type, so tasks for different hosts are never treated as one.
 */
using System;

namespace LorreTro.VirtualFirewall.CommonDataTypes.Updater
{
    public class HostUpdaterTask : UpdaterTaskBase, IEquatable<HostUpdaterTask>
    {
        public Guid HostId { get; set; }

        public HostUpdaterTask(Guid hostId, UpdateType notificationType)
            : base(notificationType)
        {
            HostId = hostId;
        }

        public override bool Equals(object obj)
        {
            bool bResult = false;

            HostUpdaterTask anotherNotification = obj as HostUpdaterTask;

            if (anotherNotification != null)
            {
                // Two tasks with the same update type are distinct when their host ids differ.
                bResult = (HostId == anotherNotification.HostId) && (Type == anotherNotification.Type);
            }

            return bResult;
        }

        /// <summary>
        /// XORs the same two fields that Equals compares, so equal tasks always share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return HostId.GetHashCode() ^ Type.GetHashCode();
        }


        #region IEquatable<HostUpdaterTask> Members

        /// <summary>
        /// Routes through the object overload, so a null argument returns false.
        /// </summary>
        public bool Equals(HostUpdaterTask other)
        {
            return this.Equals((object)other);
        }

        #endregion                                
    }
}
