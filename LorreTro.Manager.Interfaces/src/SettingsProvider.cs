using System;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Tells a notifier whether notifications of a model are switched on in the settings.
    /// </summary>
    public class SettingsProvider<T>
    {
        private readonly Func<T, bool> _isEnabled;

        private SettingsProvider(Func<T, bool> isEnabled)
        {
            _isEnabled = isEnabled;
        }

        public static SettingsProvider<T> Create(Func<T, bool> isEnabled)
        {
            return new SettingsProvider<T>(isEnabled);
        }

        public bool IsEnabled(T model)
        {
            return _isEnabled(model);
        }
    }
}
