using System;
using System.Management.Automation;
using System.Management.Automation.Host;

namespace LorreTro.PSAdapter.PsHost
{
    /// <summary>
    /// Host UI without a console: each text written to the host raises WriteHandler (error,
    /// warning, verbose and debug lines with their prefix). Nothing can be read from it.
    /// </summary>
    public class MyHostUserInterface : PSHostUserInterface
    {
        public event EventHandler<WriteHostEventArgs> WriteHandler;

        private void OnWrite(string text) => WriteHandler?.Invoke(this, new WriteHostEventArgs(text));

        public override string ReadLine()
        {
            throw new NotSupportedException("The host cannot read input.");
        }

        public override void Write(string value) => OnWrite(value);

        public override void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value) => OnWrite(value);

        public override void WriteLine(string value) => OnWrite(value + Environment.NewLine);

        public override void WriteErrorLine(string value) => OnWrite("ERROR: " + value + Environment.NewLine);

        public override void WriteDebugLine(string message) => OnWrite("DEBUG: " + message + Environment.NewLine);

        public override void WriteProgress(long sourceId, ProgressRecord record)
        {
        }

        public override void WriteVerboseLine(string message) => OnWrite("VERBOSE: " + message + Environment.NewLine);

        public override void WriteWarningLine(string message) => OnWrite("WARNING: " + message + Environment.NewLine);
    }
}
