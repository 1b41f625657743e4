using System;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// A value of a performance counter at a time, with the number of samples it stands for.
    /// DateTimeStamp is the time as an OLE date, the x of the approximations (ApproxHelpers).
    /// </summary>
    public class PerformanceCounterValue
    {
        public PerformanceCounterValue(DateTime dateTime, double perfValue, int count)
        {
            DateTime = dateTime;
            PerfValue = perfValue;
            Count = count;
        }

        public DateTime DateTime { get; }

        public double DateTimeStamp => DateTime.ToOADate();

        public double PerfValue { get; }

        public int Count { get; }
    }
}
