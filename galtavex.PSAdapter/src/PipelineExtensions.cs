/*
 * Turns a runspace pipeline's event-driven invocation into an awaitable Task that can be cancelled
 * by token. The task is settled by the pipeline's state-change events, and cancelling the token
 * stops a running pipeline.
 */
using System;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Threading.Tasks;

namespace LorreTro.PSAdapter
{
    public static class PipelineExtensions
    {
        /// <summary>
        /// Invoke a PowerShell pipeline async.
        /// </summary>
        /// <param name="pipeline">PowerShell pipeline to invoke.</param>
        /// <param name="ct">Token that stops the running pipeline when cancelled.</param>
        /// <returns>The PowerShell pipleine.</returns>
        public static Task<Pipeline> InvokeTaskAsync(this Pipeline pipeline, CancellationToken ct = default (CancellationToken)) 
        {
            var completionSource = new TaskCompletionSource<Pipeline>();

            // The handler is attached before InvokeAsync so no state change is missed. Completed
            // and Failed both return the pipeline, so a failed run does not fault the task and
            // callers must check its errors. Stopped cancels the task.
            pipeline.StateChanged += (sender, args) =>
            {
                switch (args.PipelineStateInfo.State)
                {
                    case PipelineState.Completed:
                        completionSource.TrySetResult(pipeline);
                        break;
                    case PipelineState.Failed:
                        completionSource.TrySetResult(pipeline);
                        break;
                    case PipelineState.Stopped:
                        completionSource.TrySetCanceled();
                        break;
                }
            };

            // A default token cannot be cancelled, so no callback is needed. Otherwise only a
            // running pipeline is stopped, which then reaches the Stopped case above.
            if (ct != default(CancellationToken))
            {
                ct.Register(() =>
                {
                    try
                    {
                        if (pipeline.PipelineStateInfo.State == PipelineState.Running)
                            pipeline.Stop();
                    }
                    catch (Exception)
                    {
                        // catch some unpredictable race condition exceptions
                    }
                });
            }

            try
            {
                pipeline.InvokeAsync();
            }
            catch (Exception ex)
            {
                // A synchronous failure to start becomes a faulted task rather than escaping the
                // call.
                completionSource.TrySetException(ex);
            }

            return completionSource.Task;
        }
    }
}
