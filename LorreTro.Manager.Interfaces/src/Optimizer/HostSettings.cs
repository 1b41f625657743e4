using System;
using System.Collections.Generic;
using LorreTro.Virtualization.Performance;

namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// The Optimizer's settings of one host (by its UUID): one entry per kind of setting.
    /// </summary>
    public class HostSettings
    {
        public HostSettings(Guid hostUuid)
        {
            HostUuid = hostUuid;
        }

        public Guid HostUuid { get; }

        public List<IHostSettings> CustomSettings { get; } = new List<IHostSettings>();

        /// <summary>
        /// Takes the entries of the new settings in place of those of the same kind; kinds the new
        /// settings lack are kept.
        /// </summary>
        public void UpdateSettings(HostSettings newSettings)
        {
            foreach (var setting in newSettings.CustomSettings)
            {
                CustomSettings.RemoveAll(s => s.Type == setting.Type);
                CustomSettings.Add(setting);
            }
        }
    }

    /// <summary>
    /// The load (per counter) above which the Optimizer moves VMs off a host.
    /// </summary>
    public class DynamicOptimizationSettings : IHostSettings
    {
        public SettingsType Type => SettingsType.DynamicOptimization;

        public Dictionary<CounterType, float> MaxLoad { get; } = new Dictionary<CounterType, float>();
    }

    /// <summary>
    /// The loads (per counter) at which the monitor raises warning and critical alarms, for the
    /// host and for its VMs. A threshold of 0 raises none.
    /// </summary>
    public class MonitoringSettings : IHostSettings
    {
        public SettingsType Type => SettingsType.Monitoring;

        public Dictionary<CounterType, float> WarningLoad { get; } = new Dictionary<CounterType, float>();

        public Dictionary<CounterType, float> CriticalLoad { get; } = new Dictionary<CounterType, float>();

        public Dictionary<CounterType, float> WarningVmLoad { get; } = new Dictionary<CounterType, float>();

        public Dictionary<CounterType, float> CriticalVmLoad { get; } = new Dictionary<CounterType, float>();
    }
}
