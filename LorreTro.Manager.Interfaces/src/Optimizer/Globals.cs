using System;

namespace LorreTro.Manager.Interfaces.Optimizer
{
    public static class Globals
    {
        /// <summary>
        /// The least time between two alarms of the same counter when the options set none.
        /// </summary>
        public static readonly TimeSpan AlarmFrequencyDefault = TimeSpan.FromMinutes(10);
    }
}
