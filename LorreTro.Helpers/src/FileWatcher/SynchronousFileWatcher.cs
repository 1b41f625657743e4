/*
 * Holds the enumeration of watcher argument kinds and the two handler delegates for this
 * namespace's watcher events, both in the usual sender-and-arguments event form.
 */
using System.Collections.Concurrent;
using log4net;

namespace LorreTro.Helpers.FileWatcher
{
    public enum ArgumentType
    {
        FileSystem,
        Renamed,
        Error,
        StandardEvent,        
        PathAvailability,
    }

    #region Delegates

    public delegate void WatcherExEventHandler(object sender, WatcherExEventArgs e);
    public delegate void PathAvailabilityHandler(object sender, PathAvailablitiyEventArgs e);
    #endregion
}
