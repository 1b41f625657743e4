/*
 * Event data that hands the Host whose state changed to event handlers.
 */
namespace LorreTro.Manager.Interfaces
{
    using System;

    public class HostStateChangedEventArgs : EventArgs
    {
        public HostStateChangedEventArgs(Host host)
        {
            this.Host = host;
        }

        public Host Host { get; }
    }
}
