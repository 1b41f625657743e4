/*
 * Switches the current thread's culture for a scope, to en-US when no culture is given, and puts
 * the previous one back on Restore or Dispose. The previous culture is captured at construction,
 * and restoring happens only if the constructor actually changed it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;

namespace LorreTro.Helpers
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class CultureChanger : IDisposable
    {
        private readonly CultureInfo _oldCultureInfo;
        private readonly bool        _cultureChanged;
        
        public CultureChanger(CultureInfo cultureInfo = null)
        {
            _oldCultureInfo = Thread.CurrentThread.CurrentCulture;

            if (cultureInfo == null)
                cultureInfo = new CultureInfo("en-US");

            // Equal cultures leave _cultureChanged false, so Restore does nothing.
            if (!_oldCultureInfo.Equals(cultureInfo))
            {
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                _cultureChanged = true;
            }
        }

        public void Restore()
        {
            if (_cultureChanged)
                Thread.CurrentThread.CurrentCulture = _oldCultureInfo;
        }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            Restore();
        }
    }
}
