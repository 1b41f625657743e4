/*
 * Disposable contract for watchers that can be started and stopped.
 */
using System;

namespace LorreTro.CommonHelpers.Watchers
{
    public interface IWatcher: IDisposable
    {
        void StartWatcher();
        void StopWatcher();
    }
}
