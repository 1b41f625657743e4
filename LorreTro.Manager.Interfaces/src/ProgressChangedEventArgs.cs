/*
 * Carries a progress report as event data: a completion percentage and an optional status text,
 * both fixed once constructed.
 */
using System;
using System.ServiceModel;
// ReSharper disable InconsistentNaming

namespace LorreTro.Manager.Interfaces
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public readonly int PercentCompleted;
        public readonly string Status;

        /// <summary>
        /// Status stays null when the caller passes only a percentage.
        /// </summary>
        public ProgressChangedEventArgs(int percentCompleted, string status = null)
        {
            PercentCompleted = percentCompleted;
            Status = status;
        }
    }
}
