/*
 * Carries a progress percentage and an optional status text, both fixed at construction, to
 * progress event handlers.
 */
using System;

namespace LorreTro.Helpers {
    public class ProgressChangedEventArgs : EventArgs {
        public readonly int PercentCompleted;

        public readonly string Status;

        public ProgressChangedEventArgs(int percentCompleted, string status = null) {
            this.PercentCompleted = percentCompleted;
            this.Status = status;
        }
    }
}
