using System;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Threading.Tasks;

namespace LorreTro.PSAdapter
{
    public static class PowerShellExtensions
    {
        /// <summary>
        /// Runs the PowerShell's commands asynchronously. Cancelling the token stops them
        /// (OperationCanceledException). A run that ends with an error, or writes one to the error
        /// stream, throws PowerShellException with PowerShell's message; a command's own exception
        /// (CmdletInvocationException) is passed on as it is.
        /// </summary>
        public static async Task<PSDataCollection<PSObject>> InvokeTaskAsync(this PowerShell ps, CancellationToken ct = default(CancellationToken))
        {
            // The streams keep the records of earlier runs; only those of this run count.
            int errorsBefore = ps.Streams.Error.Count;
            PSDataCollection<PSObject> result;
            using (ct.Register(ps.Stop))
            {
                try
                {
                    result = await Task.Factory.FromAsync(ps.BeginInvoke(), ps.EndInvoke).ConfigureAwait(false);
                }
                catch (PipelineStoppedException) when (ct.IsCancellationRequested)
                {
                    throw new OperationCanceledException(ct);
                }
                catch (RuntimeException e) when (!(e is CmdletInvocationException))
                {
                    throw new PowerShellException(e.Message, e);
                }
            }

            ct.ThrowIfCancellationRequested();
            if (ps.Streams.Error.Count > errorsBefore)
            {
                var error = ps.Streams.Error[errorsBefore];
                throw new PowerShellException(error.ToString(), error.Exception);
            }

            return result;
        }

        /// <summary>
        /// The exception of the first error record the pipeline wrote, or null when it wrote none.
        /// </summary>
        public static Exception GetException(this Pipeline pipeline)
        {
            var item = pipeline.Error.NonBlockingRead().FirstOrDefault();
            return ((item as PSObject)?.BaseObject as ErrorRecord ?? item as ErrorRecord)?.Exception;
        }
    }
}
