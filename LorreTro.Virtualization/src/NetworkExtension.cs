/*
 * Wraps one virtual switch extension read over WMI. The constructor reads its type, enabled state
 * and descriptive strings once, and keeps the state it read as a baseline. Callers set State, and
 * IsModified compares State with that baseline. ChangeState sends the change to WMI only when
 * State differs from the baseline, then polls the object until it reports the new state or about
 * 20 seconds pass. On success the baseline moves to the new state; on failure it throws and the
 * baseline stays as it was.
 */
using System;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    public class NetworkExtension
    {
        #region Properties

        /// <summary>
        /// Holds the state last read from WMI or last confirmed by ChangeState. IsModified compares
        /// State against this value.
        /// </summary>
        private EnabledState _initialState { get; set; }
         
        public NetworkSwitchExtensionType Type { get; private set; }
        public EnabledState State { get; set; }
        public string Description { get; private set; }
        public string Company { get; private set; }
        public string Version { get; private set; }
        public string Name { get; private set; }
        public string ObjectPath { get; private set; }

        #endregion

        #region Constructors

        internal NetworkExtension(ManagementObject extension)
        {
            // Enum.Parse accepts either a member name or a numeric string. It throws on null input
            // or on text that matches neither.
            Type = (NetworkSwitchExtensionType)Enum.Parse(typeof(NetworkSwitchExtensionType), extension.RetryTryGetPropertyValue<string>("ExtensionType"));
            State = (EnabledState)Enum.Parse(typeof(EnabledState), extension.RetryTryGetPropertyValue<string>("EnabledState"));
            Description = extension.RetryTryGetPropertyValue<string>("Description");
            Company = extension.RetryTryGetPropertyValue<string>("Vendor");
            Version = extension.RetryTryGetPropertyValue<string>("Version");
            Name = extension.RetryTryGetPropertyValue<string>("ElementName");
            // This is set after State so that a newly built object reports IsModified as false.
            _initialState = State;
            // The path is kept so that ChangeState can bind to the same object again, through
            // whatever scope the caller passes.
            ObjectPath = extension.Path.Path;
        }

        #endregion

        #region Public methods

        public bool IsModified
        {
            get { return !State.Equals(_initialState); }
        }

        public void ChangeState(ManagementScope scope)
        {
            // An unchanged state skips both the WMI call and the polling wait.
            if (!IsModified)
                return;

            using (var wmi = WmiHelper.CreateManagementObject(scope, ObjectPath))
            {
                using (var inParams = wmi.RetryGetMethodParameters("RequestStateChange"))
                {
                    inParams["RequestedState"] = (ushort)State;
                    // The method's return value is not inspected. Success is judged only by
                    // polling EnabledState afterwards.
                    wmi.InvokeMethod("RequestStateChange", inParams, null);
                }

                var cts = new CancellationTokenSource();
                var ct = cts.Token;

                // Each pass refreshes the object and compares its state. It then waits 200 ms on
                // the token's wait handle, which returns early once the token is cancelled, so the
                // loop ends either on a match or after cancellation.
                var stateChange = new Task<bool>(() =>
                    {
                        while (true)
                        {
                            wmi.RetryGet();
                            if ((EnabledState) Enum.Parse(typeof (EnabledState), wmi["EnabledState"].ToString()) == State)
                                return true;
                            if (ct.IsCancellationRequested || ct.WaitHandle.WaitOne(200))
                                break;
                        }
                        return false;
                    }, ct);

                // The task is created unstarted, so it must be started explicitly before Wait can
                // observe it.
                stateChange.Start();

                // wait up to 20 seconds
                if (!stateChange.Wait(20000))
                    cts.Cancel();

                // After a timeout, Result blocks until the loop notices the cancellation and
                // returns false, which leads to the exception below.
                if (!stateChange.Result)
                    throw new Exception(
                        string.Format("Failed to {0} the extension '{1}'", (State == EnabledState.Enabled) ? "enable" : "disable", Name));

                // This is reached only after the new state was observed, so IsModified becomes
                // false again.
                _initialState = State;
            }
        }

        #endregion
    }
}
