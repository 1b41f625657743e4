using System;

namespace LorreTro.PSAdapter
{
    /// <summary>
    /// A PowerShell run that failed: the message is PowerShell's (or the caller's, with PowerShell's
    /// error as the inner exception).
    /// </summary>
    [Serializable]
    public class PowerShellException : Exception
    {
        public PowerShellException(string message) : base(message)
        {
        }

        public PowerShellException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
