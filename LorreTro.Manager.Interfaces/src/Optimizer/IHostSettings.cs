using System;
using System.Reflection;

namespace LorreTro.Manager.Interfaces.Optimizer
{

    public interface IHostSettings
    {
        SettingsType Type { get; }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public enum MonitorNotifyOptions
    {
        /// <summary>
        /// RefreshAll is zero, so an unset MonitorNotifyOptions value means RefreshAll.
        /// </summary>
        RefreshAll = 0,
        RefreshLast,
        AddNew
    }

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public enum SettingsType
    {
        DynamicOptimization,
        Monitoring,

        /// <summary>
        /// The Optimizer's name for the DynamicOptimization settings of a host.
        /// </summary>
        OptimizerHost = DynamicOptimization,
    };
}
