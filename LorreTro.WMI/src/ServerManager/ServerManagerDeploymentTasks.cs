/*
 * Wraps the Server Manager deployment-tasks WMI class for one scope. It owns the ManagementClass
 * created in the constructor and releases it through the dispose pattern. GetServerComponentsAsync
 * tags a request with a fresh GUID, invokes the method asynchronously and returns the component
 * objects only when the reported state is Completed. SetGuid packs a Guid into a request-GUID
 * class object as two 64-bit halves. The instance overload of SetGuid uses the wrapper's own
 * scope.
 */
using System;
using System.Management;

namespace LorreTro.WMI.ServerManager
{
    public class ServerManagerDeploymentTasks : IDisposable
    {
        private bool _disposed;
        private readonly ManagementClass _tasks;

        private const string HighHalfProperty = "HighHalf";
        private const string LowHalfProperty = "LowHalf";

        public ServerManagerDeploymentTasks(ManagementScope scope)
        {
            _tasks = scope.CreateManagementClass(ServerManagerClassName.ServerManagerDeploymentTasks);
        }

        public ManagementScope Scope
        {
            get { return _tasks.Scope; }
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose has already released the class object, so the finalizer does not need to
            // run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed makes repeated calls a no-op. The managed class object is released only when
        /// called from Dispose, not from the finalizer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                if (_tasks != null) _tasks.Dispose();
            }

            _disposed = true;
        }

        ~ServerManagerDeploymentTasks()
        {
            Dispose(false);
        }

        public async System.Threading.Tasks.Task<ManagementBaseObject[]> GetServerComponentsAsync(System.Threading.CancellationToken ct = default(System.Threading.CancellationToken))
        {
            using (var parameters = _tasks.GetMethodParameters("GetServerComponentsAsync"))
            {
                parameters["RequestGuid"] = SetGuid(Guid.NewGuid());

                using (var results = await _tasks.InvokeMethodAsync("GetServerComponentsAsync", parameters, ct))
                {
                    using (var enumerationState = (ManagementBaseObject)results.Properties["EnumerationState"].Value)
                    {
                        // The returned EnumerationState carries the request state, and it is
                        // checked before any components are read.
                        var requestState = (ServerManagerRequestState)enumerationState.Properties["RequestState"].Value;
                        if (requestState != ServerManagerRequestState.Completed)
                            throw new InvalidOperationException(String.Format("Could not determine the installed server components - state {0}.", requestState));

                        // Any state other than Completed, including in-progress, throws above
                        // instead of polling, so this line runs only for a completed request.
                        return (ManagementBaseObject[])results.Properties["ServerComponents"].Value;
                    }
                }
            }
        }

        /// <summary>
        /// The caller owns the returned object. GetFeatures disposes it with a using block.
        /// </summary>
        public static ManagementBaseObject SetGuid(ManagementScope scope, Guid guid)
        {
            var instance = scope.CreateManagementClass(ServerManagerClassName.ServerManagerRequestGuid);
            {
                var bytes = guid.ToByteArray();
                ulong highHalf = 0;
                ulong lowHalf = 0;

                // The loop runs i from 7 down to 0 over the 16 GUID bytes and builds both halves
                // at once: highHalf from bytes 0 to 7 and lowHalf from bytes 8 to 15, with the
                // lower index as the less significant byte. For example, bytes[0] = 0x01 with
                // bytes 1 to 7 zero gives highHalf = 1.
                for (int i = bytes.Length / 2 - 1; i >= 0; --i)
                {
                    // The first pass (i = 7) skips the shift, so bytes[7] and bytes[15] end up as
                    // the most significant bytes after seven later shifts.
                    if (i < 7)
                    {
                        highHalf = highHalf << 8;
                        lowHalf = lowHalf << 8;
                    }

                    highHalf = highHalf | bytes[i];
                    lowHalf = lowHalf | bytes[i + 8];
                }

                instance.Properties[HighHalfProperty].Value = highHalf;
                instance.Properties[LowHalfProperty].Value = lowHalf;

                return instance;
            }
        }

        private ManagementBaseObject SetGuid(Guid guid)
        {
            return SetGuid(Scope, guid);
        }
    }
}
