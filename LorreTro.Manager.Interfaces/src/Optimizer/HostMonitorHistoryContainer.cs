using System;

namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// The kept history of a host's counter: the samples of each period are stored as the
    /// ratios of the polynomial that approximates them (ApproxHelpers), x being the OLE date.
    /// </summary>
    public class HostMonitorHistoryContainer
    {
        /// <summary>
        /// One period of history: where it starts and the ratios of its approximation.
        /// </summary>
        public class ApproxContainer
        {
            public ApproxContainer(DateTime from, double[] ratios)
            {
                From = from;
                Ratios = ratios;
            }

            public DateTime From { get; }

            public double[] Ratios { get; }
        }
    }
}
