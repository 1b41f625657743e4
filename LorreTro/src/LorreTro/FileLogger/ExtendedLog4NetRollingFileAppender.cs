/*
 * Extends log4net's rolling file appender to collapse repeated messages. Each filtered event is
 * checked against a queue of messages seen in the current window: a new message is written at once
 * and recorded, while a repeat only raises that record's count. A background thread started by the
 * constructor wakes every output interval, turns each record seen more than once into one "[Count
 * N]" event, clears the queue and writes those events. OnClose signals that thread and waits for
 * its final flush. Whenever a date-rolled file is opened, dated files past the kept number of days
 * are deleted.
 */
using LorreTro.FileLogger.Config;
using log4net.Appender;
using log4net.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;

namespace LorreTro.FileLogger
{
    public class ExtendedLog4NetRollingFileAppender : RollingFileAppender
    {
        #region process time configuration section
        /// <summary>
        /// Boxed so that null means not yet read; the getter fills it once and the setter replaces
        /// it.
        /// </summary>
        private object _outputIntervalSeconds = null;
        public TimeSpan outputIntervalSeconds
        {
            get
            {
                if (_outputIntervalSeconds == null)
                {
                    try
                    {
                        // Reads the fileLogger section's value as seconds, so "30" gives 30
                        // seconds; a missing section or a value that does not parse as a number
                        // throws, and the catch falls back to five minutes.
                        _outputIntervalSeconds = TimeSpan.FromSeconds(Convert.ToDouble(((SectionHandler)ConfigurationManager.GetSection("fileLogger")).outputIntervalSeconds.Value));
                    }
                    catch
                    {
                        _outputIntervalSeconds = TimeSpan.FromMinutes(5);
                    }
                }

                return (TimeSpan)_outputIntervalSeconds;
            }
            set
            {
                _outputIntervalSeconds = value;
            }
        }
        #endregion

        #region service instance

        /// <summary>
        /// Holds one record per distinct message seen since the last flush, each with its hash, how
        /// often it arrived and its latest event; syncObject guards it.
        /// </summary>
        private Queue<ExtLoggingEvent> pendingTasks;
        /// <summary>
        /// The worker sets this after its last pass, so OnClose can stop waiting.
        /// </summary>
        private readonly ManualResetEvent stoppedEvent;
        /// <summary>
        /// OnClose sets this to cut the worker's interval wait short.
        /// </summary>
        private readonly ManualResetEvent stopEvent;
        /// <summary>
        /// OnClose sets this before stopEvent, so the worker's loop ends after the pass it is woken
        /// into.
        /// </summary>
        private bool onClosing;
        /// <summary>
        /// Guards pendingTasks only; the file writer is guarded separately by the lock on the
        /// appender itself.
        /// </summary>
        private object syncObject = new object();

        /// <summary>
        /// The worker starts here, before ActivateOptions. It runs as a background thread, so it
        /// does not keep the process alive; OnClose stops it.
        /// </summary>
        public ExtendedLog4NetRollingFileAppender()
        {
            pendingTasks = new Queue<ExtLoggingEvent>();
            stoppedEvent = new ManualResetEvent(false);
            stopEvent = new ManualResetEvent(false);

            Start();
        }

        #endregion

        #region log appender

        protected override void Append(LoggingEvent[] loggingEvents)
        {
            // Sends each event of a batch through the single-event path, so every one is filtered
            // and deduplicated.
            foreach (var loggingEvent in loggingEvents)
                Append(loggingEvent);
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // Events rejected by the appender's filters are neither written nor counted.
            if (FilterEvent(loggingEvent))
                Enqueue(loggingEvent);
        }

        private void Start()
        {
            if (!onClosing)
            {
                Thread thread = new Thread(LogMessages);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private void LogMessages()
        {
            do
            {
                // Returns early once stopEvent is set. The loop then flushes one last time before
                // it sees onClosing, also when the appender closes before this thread first runs.
                stopEvent.WaitOne(this.outputIntervalSeconds);

                List<LoggingEvent> logEvents;
                // DeQueue always empties the queue but returns true only when some message arrived
                // more than once, so windows without repeats write nothing here.
                if (DeQueue(out logEvents))
                {
                    bool locked = false;
                    try
                    {
                        // Summary events go straight to the base appender so they are not counted
                        // again. Errors are swallowed to keep the thread running.
                        // The appender lock guards the writer. During OnClose the closing thread
                        // already holds it and waits here, so the last flush goes ahead without it.
                        while (!onClosing && !(locked = Monitor.TryEnter(this)))
                            Thread.Yield();
                        base.Append(logEvents.ToArray());
                        logEvents.Clear();
                    }
                    catch
                    { }
                    finally
                    {
                        // Exits only a lock this thread actually took; the flush at closing time
                        // never acquires it.
                        if (locked)
                            Monitor.Exit(this);
                    }
                }
            }
            while (!onClosing);

            // Tells OnClose, which waits on this event, that the final flush is done.
            stoppedEvent.Set();
        }

        #endregion

        #region process queue

        private void Enqueue(LoggingEvent loggingEvent)
        {
            lock (syncObject)
            {
                // The key is the hash of logger name plus rendered text: logger Billing with text
                // "retry" hashes "Billingretry", so the same text from two loggers is counted
                // separately.
                var msgHash = (loggingEvent.LoggerName + loggingEvent.RenderedMessage).GetHashCode();
                var hashedTask = pendingTasks.Where(x => x.Hash == msgHash).FirstOrDefault();
                // On a message's first occurrence in this window, it is written immediately and
                // recorded with count 1, so the flush later reports only its repeats.
                if (hashedTask == null)
                {
                    base.Append(loggingEvent);
                    pendingTasks.Enqueue(new ExtLoggingEvent(msgHash, loggingEvent));
                }
                else
                {
                    // A repeat is not written now; the record keeps the newest event, whose data
                    // the flush summary will carry, and its count grows by one.
                    hashedTask.Value = loggingEvent;
                    hashedTask.MsgCount++;
                }
            }
        }

        private bool DeQueue(out List<LoggingEvent> loggingEvents)
        {
            loggingEvents = new List<LoggingEvent>();

            lock (syncObject)
            {
                // Iterates a copy of the queue; the surrounding lock already keeps Enqueue out.
                foreach (ExtLoggingEvent item in pendingTasks.ToList())
                {
                    // Records with count 1 were fully written by Enqueue and produce nothing here.
                    if (item.MsgCount > 1)
                    {
                        LoggingEventData data = item.Value.GetLoggingEventData();
                        // Example: a message arriving 3 times in one window was written once on
                        // arrival and now appears once more as "[Count 3]  message"; the count
                        // includes that first write.
                        data.Message = string.Format("[Count {0}]  {1}", item.MsgCount, data.Message);

                        // Builds a new event from the copied data, leaving the stored event
                        // unchanged.
                        LoggingEvent newLoggingEvent = new LoggingEvent(data);
                        loggingEvents.Add(newLoggingEvent);
                    }
                }

                // Clearing starts a new window, so the next occurrence of any message is written
                // immediately again.
                pendingTasks.Clear();
            }

            return loggingEvents.Count > 0;
        }

        #endregion

        #region appender methods

        protected override void OnClose()
        {
            // Set before signalling, so the worker, once woken, flushes one last time and then
            // leaves its loop.
            onClosing = true;

            stopEvent.Set();
            // Waits up to twice the output interval for the worker's final flush, which is ten
            // minutes with the five-minute default.
            stoppedEvent.WaitOne(outputIntervalSeconds.Add(outputIntervalSeconds));
            // The wait handles are closed only after the wait, and before the base class closes
            // the file.
            stoppedEvent.Close();
            stopEvent.Close();

            base.OnClose();
        }

        protected override void OpenFile(string fileName, bool append)
        {
            // Cleanup applies only to date rolling; the other rolling styles open the file
            // unchanged.
            if (this.RollingStyle == RollingMode.Date)
            {
                // Runs each time the base appender opens a file, before the file is opened, and
                // passes MaxSizeRollBackups as a number of days.
                CleanupLogs(fileName, this.DatePattern, this.File, this.MaxSizeRollBackups);
            }

            base.OpenFile(fileName, append);
        }
        #endregion

        #region helper methods

        /// <summary>
        /// Formats the date as log4net names the files, so the quoted part stays literal: "yyyy-MM-dd
        /// 'Common.log'" gives "2017-05-04 Common.log".
        /// </summary>
        private static string GetFileName(string datePattern, DateTime applyingDate)
        {
            return applyingDate.ToString(datePattern, System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Builds the names for dates from maxBackUpsInDays to 89 days ago. For example, 14 gives
        /// 76 names. Only files whose names match exactly are deleted, and 0 is treated as 1.
        /// A negative value deletes nothing.
        /// </summary>
        private static void CleanupLogs(string fileName, string datePattern, string fileNamePattern, int maxBackUpsInDays)
        {
            // fileName is the path being opened, and its directory is the one scanned; a missing
            // directory means nothing is deleted.
            string directoryName = System.IO.Path.GetDirectoryName(fileName);
            if (System.IO.Directory.Exists(directoryName))
            {
                List<string> filesToDelete = new List<string>();

                if (maxBackUpsInDays < 0)
                    return;

                if (maxBackUpsInDays == 0)
                    maxBackUpsInDays = 1;

                // With 14, files dated 14 through 89 days back are targeted, so today's file and
                // the 13 days before it are kept; each name joins the last path part of File with
                // the formatted date pattern.
                for (int x = maxBackUpsInDays; x < 90; x++)
                    filesToDelete.Add(System.IO.Path.GetFileName(fileNamePattern) + GetFileName(datePattern, DateTime.Today.AddDays(-x)));

                string[] files = System.IO.Directory.GetFiles(directoryName);
                foreach (string file in files)
                {
                    fileName = System.IO.Path.Combine(directoryName, file);
                    // Matches on the bare file name, using the ordinal, case-sensitive string
                    // equality of List.Contains.
                    if (System.IO.File.Exists(fileName) && filesToDelete.Contains(System.IO.Path.GetFileName(file)))
                        System.IO.File.Delete(fileName);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds one deduplication record in the appender's queue: Enqueue creates it and updates Value
    /// and MsgCount on repeats, and DeQueue reads both to build the summary.
    /// </summary>
    class ExtLoggingEvent
    {
        public int Hash { get; set; }
        public int MsgCount { get; set; }
        public LoggingEvent Value { get; set; }

        /// <summary>
        /// Leaves MsgCount at 0; the appender creates records only through the two-argument
        /// constructor.
        /// </summary>
        public ExtLoggingEvent()
        {
        }

        public ExtLoggingEvent(int hash, LoggingEvent val)
        {
            // Starts at 1 because the event was already written when the record is created.
            this.MsgCount = 1;
            this.Hash = hash;
            this.Value = val;
        }
    }
}
