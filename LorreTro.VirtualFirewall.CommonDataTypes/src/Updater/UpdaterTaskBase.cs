/*
 * Base record for updater tasks, tracking update type, attempts and state. Equality looks at the
 * update type alone, so two tasks of the same type are equal whatever their Id, attempts or state.
 */
using System;

namespace LorreTro.VirtualFirewall.CommonDataTypes.Updater
{
    public class UpdaterTaskBase : IEquatable<UpdaterTaskBase>
    {
        public Guid Id { get; set; }

        public UpdateType Type { get; set; }

        public DateTime LastAttempt { get; set; }

        public Int32 AttemptCount { get; set; }

        public UpdaterTaskState CurrentState { get; set; }

        public bool IsActiveNotification { get; set; }

        /// <summary>
        /// A new task starts Pending and active, with no attempts and LastAttempt at
        /// DateTime.MinValue.
        /// </summary>
        public UpdaterTaskBase(UpdateType type)
        {
            Type = type;
            Id = Guid.NewGuid();
            LastAttempt = DateTime.MinValue;
            AttemptCount = 0;
            CurrentState = UpdaterTaskState.Pending;

            IsActiveNotification = true;
        }

        public override bool Equals(object obj)
        {
            bool bResult = false;

            UpdaterTaskBase anotherNotification = obj as UpdaterTaskBase;

            if (anotherNotification != null)
            {
                bResult = (Type == anotherNotification.Type);
            }

            return bResult;
        }

        /// <summary>
        /// The hash code derives from Type alone, so tasks that Equals treats as one share it.
        /// </summary>
        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }


        #region IEquatable<UpdaterTaskBase> Members

        /// <summary>
        /// Equals(object) is virtual, so for a subclass this call reaches the subclass override.
        /// </summary>
        public bool Equals(UpdaterTaskBase other)
        {
            return this.Equals((object)other);
        }

        #endregion                                
    }
}
