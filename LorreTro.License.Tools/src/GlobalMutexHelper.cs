using System;
using System.Threading;

namespace LorreTro.License.Tools
{
  /// <summary>
  /// Holds a named system-wide mutex for the life of a using block, so the service and the consoles
  /// do not touch the same licence data files at once.
  /// </summary>
  public sealed class GlobalMutexHelper : IDisposable
  {
    private readonly Mutex _mutex;
    private bool _hasHandle;

    /// <summary>
    /// Waits for the mutex
    /// </summary>
    /// <exception cref="TimeoutException">If the mutex was not got within timeout</exception>
    public GlobalMutexHelper(string name, TimeSpan timeout)
    {
      _mutex = new Mutex(false, name);
      try
      {
        _hasHandle = _mutex.WaitOne(timeout, false);
      }
      catch (AbandonedMutexException)
      {
        _hasHandle = true; // the previous owner died; the mutex is ours now
      }
      if (!_hasHandle)
      {
        _mutex.Dispose();
        throw new TimeoutException(string.Format("Timeout waiting for mutex {0}", name));
      }
    }

    public void Dispose()
    {
      if (_hasHandle)
      {
        _hasHandle = false;
        _mutex.ReleaseMutex();
        _mutex.Dispose();
      }
    }
  }
}
