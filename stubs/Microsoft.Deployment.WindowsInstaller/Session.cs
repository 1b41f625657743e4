// Stands in for the WiX DTF library (Microsoft.Deployment.WindowsInstaller) and for the part of
// Windows Installer that runs a managed custom action (msiexec through the SfxCA shim): the
// session of an install, its properties (an in-memory table: names are case-sensitive, an unset
// property reads as "", setting "" or null removes it), its log (a text writer the host gives, as
// msiexec's /l does; none, no log) and its package database (Database.cs). CustomActionProxy is
// what the shim does: find the [CustomAction] entry by name, call it with the session and turn its
// ActionResult, or an exception it lets out, into the installer's return code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        UserExit,
        Failure,
        Suspend,
        SkipRemainingActions,
        NotExecuted
    }

    public enum InstallMessage
    {
        FatalExit = 0x00000000,
        Error = 0x01000000,
        Warning = 0x02000000,
        User = 0x03000000,
        Info = 0x04000000,
        ActionStart = 0x08000000,
        ActionData = 0x09000000,
        Progress = 0x0A000000
    }

    public enum MessageResult
    {
        Error = -1,
        None = 0,
        OK = 1,
        Cancel = 2
    }

    /// <summary>Marks a method the installer may call as a custom action, under its own name or the given one.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
        public CustomActionAttribute()
        {
        }

        public CustomActionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class Session
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly TextWriter _log;

        /// <summary>
        /// The installer's session: <paramref name="database"/> the package (a read-only one
        /// without tables when none is given), <paramref name="log"/> the install log.
        /// </summary>
        public Session(Database database = null, TextWriter log = null)
        {
            Database = database ?? new Database();
            _log = log;
        }

        public string this[string property]
        {
            get
            {
                lock (_properties)
                    return _properties.TryGetValue(property, out var value) ? value : string.Empty;
            }
            set
            {
                lock (_properties)
                {
                    if (string.IsNullOrEmpty(value))
                        _properties.Remove(property);
                    else
                        _properties[property] = value;
                }
            }
        }

        /// <summary>
        /// What a deferred action is given: the property CustomActionData, which the installer sets
        /// from the property named after the action.
        /// </summary>
        public CustomActionData CustomActionData => new CustomActionData(this["CustomActionData"]);

        public Database Database { get; }

        public void Log(string msg)
        {
            Message(InstallMessage.Info, new Record(0) { [0] = msg });
        }

        public void Log(string format, params object[] args)
        {
            Log(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// Writes the message to the log, as the installer does without a user interface to handle
        /// it (so nothing answers it).
        /// </summary>
        public MessageResult Message(InstallMessage messageType, Record record)
        {
            if (_log == null)
                return MessageResult.None;

            string text = record.FieldCount == 0 || record[0] != null
                ? Convert.ToString(record[0], CultureInfo.InvariantCulture)
                : string.Join(" ", Enumerable.Range(1, record.FieldCount).Select(i => string.Format(CultureInfo.InvariantCulture, "{0}: {1}", i, record[i])));
            if (messageType == InstallMessage.ActionData)
                text = "Action data: " + text;
            lock (_log)
                _log.WriteLine(text);
            return MessageResult.None;
        }
    }

    /// <summary>
    /// The shim between the installer and a custom action assembly: the entry the CustomAction
    /// table names is the public static method whose [CustomAction] name (else its own) matches.
    /// </summary>
    public static class CustomActionProxy
    {
        public const int ErrorSuccess = 0;
        public const int ErrorNoMoreItems = 259;
        public const int ErrorInstallUserExit = 1602;
        public const int ErrorInstallFailure = 1603;
        public const int ErrorInstallSuspend = 1604;
        public const int ErrorFunctionNotCalled = 1626;

        /// <summary>
        /// Runs the custom action <paramref name="entryPoint"/> of <paramref name="assembly"/> in
        /// <paramref name="session"/>; gives the installer's return code.
        /// </summary>
        public static int InvokeCustomAction(Session session, Assembly assembly, string entryPoint)
        {
            MethodInfo method = assembly.GetExportedTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m =>
                {
                    var attribute = m.GetCustomAttribute<CustomActionAttribute>();
                    return attribute != null && (attribute.Name ?? m.Name) == entryPoint;
                });
            if (method == null)
            {
                session.Log("Custom action entry point not found: {0}", entryPoint);
                return ErrorFunctionNotCalled;
            }

            // The installer gives each action a fresh AppDomain; here a thread of its own, so
            // that nothing an action leaves on its thread (e.g. an ambient transaction) reaches
            // the next one.
            ActionResult result = ActionResult.Failure;
            Exception thrown = null;
            var thread = new Thread(() =>
            {
                try
                {
                    result = (ActionResult)method.Invoke(null, new object[] { session });
                }
                catch (TargetInvocationException ex)
                {
                    thrown = ex.InnerException;
                }
            }) { Name = entryPoint };
            thread.Start();
            thread.Join();
            if (thrown != null)
            {
                session.Log("Exception thrown by custom action:");
                session.Log(thrown.ToString());
                return ErrorInstallFailure;
            }

            switch (result)
            {
                case ActionResult.Success: return ErrorSuccess;
                case ActionResult.UserExit: return ErrorInstallUserExit;
                case ActionResult.Suspend: return ErrorInstallSuspend;
                case ActionResult.SkipRemainingActions: return ErrorNoMoreItems;
                case ActionResult.NotExecuted: return ErrorFunctionNotCalled;
                default: return ErrorInstallFailure;
            }
        }
    }
}
