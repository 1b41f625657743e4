using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using LorreTro.CommonHelpers;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.VirtualFirewall
{
    /// <summary>
    /// The steps the machine scan (vFWAntivirus) and the host scan (vFWHostAntivirus) take alike,
    /// over the events, state and log buffer each of them keeps.
    /// </summary>
    static class ScanSteps
    {
        /// <summary>
        /// Between files: a stop ends the scan (false); a pause holds it until resumed or stopped.
        /// </summary>
        public static bool Proceed(ref AVState state, EventWaitHandle stop, EventWaitHandle pause, EventWaitHandle paused, EventWaitHandle resume, EventWaitHandle resumed)
        {
            if (stop.WaitOne(0)) return false;
            if (pause.WaitOne(0))
            {
                state = AVState.Paused;
                paused.Set();
                if (WaitHandle.WaitAny(new WaitHandle[] { stop, resume }) == 0) return false;
                state = AVState.Running;
                resumed.Set();
            }
            return true;
        }

        public static void WriteLog(StringBuilder log, string text)
        {
            lock (log)
            {
                log.AppendLine(text);
            }
        }

        /// <summary>
        /// Sends the message and every line logged since to the manager service, as one antivirus
        /// log record of the machine or host with the id; source names it in the diagnostic log.
        /// </summary>
        public static void OutputAllLogs(StringBuilder log, string source, Guid id, string message, string details)
        {
            string record;
            lock (log)
            {
                record = ((message + " " + details).Trim() + Environment.NewLine + log).TrimEnd();
                log.Clear();
            }
            Logger.Write(string.Format("{0} {1}", source, record), "Diagnostic", TraceEventType.Information);
            PipeMessageData data = new PipeMessageData(PipeMessageData.TypeOfData.AVResponse);
            data.VMId = id;
            data.LogRecordData = record;
            PipeHelper<PipeMessageData>.SendMessage(PipeNames.AVResponsePipeNameTemplate, data);
        }
    }
}
