using System;
using LorreTro.Virtualization.Performance;

namespace LorreTro.Monitor.Plugin
{
    /// <summary>
    /// A VM's figures of one sample, with the time of the sample they came in.
    /// </summary>
    internal class VmMonitorDataContainer
    {
        public VmMonitorDataContainer(DateTime time, VmMonitorData data)
        {
            Time = time;
            Data = data;
        }

        public DateTime Time { get; }

        public VmMonitorData Data { get; }
    }
}
