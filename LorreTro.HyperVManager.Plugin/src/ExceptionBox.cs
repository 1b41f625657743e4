using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Manager.Tools;
using log4net;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Logs the errors of an operation and shows them to the user under the operation's message.
    /// </summary>
    public static class ExceptionBox
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void ProcessException(IEnumerable<Exception> exceptions, string message)
        {
            var errors = exceptions
                .SelectMany(ex => ex is AggregateException aggregate ? aggregate.Flatten().InnerExceptions : (IEnumerable<Exception>)new[] { ex })
                .ToList();
            if (!errors.Any())
                return;
            foreach (var ex in errors)
                Log.Error(message, ex);
            MessageBox.Show(message + Environment.NewLine + string.Join(Environment.NewLine, errors.Select(ex => ex.GetDetailedErrorMessage())),
                ProductInfo.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows the errors of a task that faulted; a task that ran to its end or was cancelled
        /// shows nothing.
        /// </summary>
        public static void ProcessTaskException(Task task, string message)
        {
            try
            {
                task.Wait();
            }
            catch (AggregateException ex)
            {
                ProcessException(ex.InnerExceptions.Where(e => !(e is OperationCanceledException)), message);
            }
        }
    }
}
