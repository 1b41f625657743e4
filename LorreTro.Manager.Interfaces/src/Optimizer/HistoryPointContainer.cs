using System;
using LorreTro.Virtualization.Performance;

namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// Values drawn from the history of a counter.
    /// </summary>
    public static class HistoryPointContainer
    {
        /// <summary>
        /// An approximated value as the counter can have it: never below 0, and not above 100
        /// where the counter is a percentage (host processor and memory, VM processor).
        /// </summary>
        public static double ValidatePerfValue(double value, CounterType counterType, bool isVm)
        {
            if (double.IsNaN(value) || value < 0)
                return 0;

            var isPercent = isVm
                ? counterType == CounterType.CPU || counterType == CounterType.CpuGuest
                : counterType == CounterType.CPU || counterType == CounterType.Memory || counterType == CounterType.CpuGuest;
            return isPercent ? Math.Min(value, 100) : value;
        }
    }
}
