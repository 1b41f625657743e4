/*
 * Buffers everything written to it in memory. GetText returns the collected text, and Flush
 * empties the buffer, so the installer can show only the latest attempt's messages in an error
 * box.
 */
using System.Diagnostics;
using System.Text;

namespace LorreTro.RulesManagement.Install
{
    internal sealed class SetupDiagTraceListener: TraceListener
    {
        private readonly StringBuilder stringBuilder;

        public SetupDiagTraceListener()
        {
            stringBuilder = new StringBuilder();
        }

        public override void Write(string message)
        {
            stringBuilder.Append(message);
        }

        public override void WriteLine(string message)
        {
            stringBuilder.AppendLine(message);
        }

        public override void Flush()
        {
            base.Flush();

            stringBuilder.Length = 0;
        }

        public string GetText()
        {
            return stringBuilder.ToString();
        }
    }
}
