/*
 * Runs actions through Global.DefaultDispatcher when it is set, and otherwise hands them to
 * Worker.Start. Sync calls go through Invoke or run inline. Other operation types go to a caller's
 * queue if one is given, run inline when already on the dispatcher thread, or are posted with
 * BeginInvoke. A Queue<Action> filled this way can later be drained in a single dispatcher call by
 * the queue overload. FindSystem32Application resolves a program in the system32 folder under
 * windir.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LorreTro.FailoverClustering.Enums;

namespace LorreTro.FailoverClustering.Helpers {
    public static class UiHelper {
        internal static void ExecuteOnDispatcher(Queue<Action> functions)
        {
            // The lambda ignores its argument and drains the captured queue in FIFO order until it
            // is empty, which includes any actions enqueued while it runs.
            Action<Queue<Action>> uiActions = (queuedFunction) => {
                while (functions.Count > 0)
                {
                    functions.Dequeue()();
                }
            };
            if (Global.DefaultDispatcher != null) {
                Global.DefaultDispatcher.BeginInvoke(uiActions, functions);
                return;
            }
            Worker.Start((stackTrace) => uiActions(functions));
        }

        public static void ExecuteOnDispatcher(Action function, OperationType operationType)
        {
            ExecuteOnDispatcher(function, operationType, null);
        }

        internal static void ExecuteOnDispatcher(Action function, OperationType operationType, Queue<Action> actionQueue) {
            // A null action returns at once, with nothing queued, posted or run.
            if (function == null) {
                return;
            }

            switch (operationType) {
                case OperationType.Sync:
                    if (Global.DefaultDispatcher != null) {
                        Global.DefaultDispatcher.Invoke(function);
                        return;
                    }
                    function();
                    break;
                default:
                    // A supplied queue takes precedence over the dispatcher: the action is only
                    // stored, and runs when that queue is drained, e.g. by
                    // ExecuteOnDispatcher(Queue<Action>).
                    if (actionQueue != null) {
                        actionQueue.Enqueue(function);
                        return;
                    }
                    if (Global.DefaultDispatcher != null) {
                        // On the dispatcher thread the action runs inline at once instead of being
                        // posted behind pending dispatcher work.
                        if (Global.DefaultDispatcher.Thread == Thread.CurrentThread) {
                            function();
                            return;
                        }
                        Global.DefaultDispatcher.BeginInvoke(function);
                        return;
                    }
                    Worker.Start((stackTrace) => function());
                    break;
            }
        }

        internal static void ExecuteOnDispatcher<T>(Action<T> function, OperationType operationType, T parameter) {
            ExecuteOnDispatcher(function, operationType, null, parameter);
        }

        /// <summary>
        /// Follows the same routing as the Action overload, passing the parameter to Invoke,
        /// BeginInvoke or the direct call.
        /// </summary>
        private static void ExecuteOnDispatcher<T>(Action<T> function, OperationType operationType,
                                                   Queue<Action<T>> actionQueue, T parameter) {
            switch (operationType) {
                case OperationType.Sync:
                    if (Global.DefaultDispatcher != null) {
                        Global.DefaultDispatcher.Invoke(function, parameter);
                        return;
                    }
                    function(parameter);
                    break;
                default:
                    if (actionQueue != null) {
                        actionQueue.Enqueue(function);
                        return;
                    }
                    if (Global.DefaultDispatcher != null) {
                        if (Global.DefaultDispatcher.Thread == Thread.CurrentThread) {
                            function(parameter);
                            return;
                        }
                        Global.DefaultDispatcher.BeginInvoke(function, parameter);
                        return;
                    }
                    Worker.Start((stackTrace) => function(parameter));
                    break;
            }
        }

        /// <summary>
        /// Example: windir C:\Windows and application tool.exe give C:\Windows\system32\tool.exe;
        /// null comes back when windir is unset or the file does not exist.
        /// </summary>
        internal static string FindSystem32Application(string application) {
            var windir = Environment.GetEnvironmentVariable("windir");
            if (windir == null) {
                return null;
            }
            var file = Path.Combine(windir, Path.Combine("system32", application));
            return File.Exists(file) ? file : null;
        }
    }
}
