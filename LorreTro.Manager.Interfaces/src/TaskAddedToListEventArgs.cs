/*
 * Event arguments that carry the background task just added to a list, exposed read-only as
 * BackTask.
 */
using System;

namespace LorreTro.Manager.Interfaces
{
    public class TaskAddedToListEventArgs : EventArgs
    {
        public TaskAddedToListEventArgs(BackgroundTask task)
        {
            BackTask = task;
        }

        public BackgroundTask BackTask { get; }
    }
}
