/*
 * Event arguments for a signal sent to the optimizer. They carry a signal type and an optional
 * object, which is null when the caller leaves it out.
 */
using System;

namespace LorreTro.Manager.Interfaces
{
    public class SignalToOptimizerEventArgs : EventArgs
    {
        public SignalToOptimizerEventArgs(SignalToOptimizerType type, object customObject = null)
        {
            SignalType = type;
            CustomObject = customObject;
        }

        public SignalToOptimizerType SignalType { get; }
        public object CustomObject { get; }
    }
}
