/*
 * Reads and writes the key/value pair exchange data of one Hyper-V virtual machine through WMI.
 * The constructor records the VM's path and name and fetches the management service and the data
 * item class. KvpExchangeComponent looks up the VM's exchange component once, checks it, and
 * caches it. Writes are staged in a dictionary and sent by the Add, Modify or Remove methods,
 * which serialize each pair, invoke the service method and, when a job is returned, watch it on a
 * second thread until it completes, is canceled or times out. Reads parse XML item arrays from the
 * component or its setting data into dictionaries, and Canceled and OperationFailed report how the
 * last operation ended.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Threading;
using System.Xml;
using System.Runtime.InteropServices;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;
using log4net;

namespace LorreTro.Virtualization
{
    public class KvpItemsClass : IDisposable
    {
        #region Private Fields
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Timeout in milliseconds for waiting on a WMI job, so 30000 is 30 seconds.
        /// </summary>
        private const int defaultWaitJobTimeout = 30000;
        private ManagementScope scope;
        private Guid vmId;
        private string vmName;
        private string vmPath;
        private BackgroundWorker backgroundWorker = null;
        private ManagementObject virtualSystemService = null;
        private ManagementClass kvpExchangeDataItem = null;
        private ManagementObject kvpExchangeComponent = null;
        /// <summary>
        /// Set to true only while ClearKvpExchangeComponent runs, which makes CancellationPending
        /// true for any wait loop in progress.
        /// </summary>
        private bool CancelWaiting = false;
        /// <summary>
        /// The thread that runs JobCompleted for the job currently being waited on. It is null when
        /// no job is being watched.
        /// </summary>
        private Thread jobMonitoringThread = null;
        /// <summary>
        /// Results of the last successful guest reads. ClearKvpExchangeComponent resets them to
        /// null so the next read goes back to WMI.
        /// </summary>
        private Dictionary<string, string> lastGuestExchangeItems;
        private Dictionary<string, string> lastGuestIntrinsicExchangeItems;
        private bool disposed = false;
        #endregion

        #region Public Fields
        /// <summary>
        /// Pairs staged for the next Add, Modify or Remove call. They stay staged after the call
        /// until ClearKvpData is run.
        /// </summary>
        private Dictionary<string, string> KVPData = new Dictionary<string, string>();
        public bool Canceled { get; private set; }
        public bool OperationFailed { get; private set; }
        #endregion


        #region Ctor
        /// <summary>
        /// moVM's "Name" must be a GUID string, or the Guid constructor throws. "ElementName" is
        /// used only in log and exception messages.
        /// </summary>
        public KvpItemsClass(ManagementScope scope, ManagementObject moVM)
        {
            this.scope = scope;

            this.vmId = new Guid(moVM["Name"] as string);
            this.vmName = moVM["ElementName"] as string;
            vmPath = moVM.Path.Path;
            virtualSystemService = VirtCommonHelper.GetServiceObject(scope, "Msvm_VirtualSystemManagementService");
            kvpExchangeDataItem = new ManagementClass(scope, new ManagementPath("Msvm_KvpExchangeDataItem"), null);
        }

        /// <summary>
        /// The worker's CancellationPending is polled by WaitForReady and JobWaiting, so the worker
        /// can stop their waits.
        /// </summary>
        public KvpItemsClass(ManagementScope scope, ManagementObject moVM, BackgroundWorker bw)
            : this(scope, moVM)
        {
            backgroundWorker = bw;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The first read runs an ASSOCIATORS OF query from the VM path over Msvm_SystemDevice and
        /// caches the result. Later reads return the cache until ClearKvpExchangeComponent or
        /// Dispose resets it.
        /// </summary>
        public ManagementObject KvpExchangeComponent
        {
            get
            {
                if (kvpExchangeComponent == null)
                {
                    try
                    {
                        OperationFailed = false;

                        ObjectQuery oq = new ObjectQuery(string.Format(CultureInfo.InvariantCulture,
                                        "ASSOCIATORS OF {{{0}}} " +
                                         "WHERE AssocClass=Msvm_SystemDevice ResultClass=Msvm_KvpExchangeComponent",
                                         vmPath));
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, oq))
                        {
                            using (ManagementObjectCollection queryCollection = searcher.Get())
                            {
                                ushort state, status;
                                foreach (ManagementObject mo in queryCollection)
                                {
                                    // A missing EnabledState defaults to 3, so it fails the check
                                    // below. Only the value 2 is accepted.
                                    state = (mo.Properties["EnabledState"].Value as ushort?) ?? (ushort)3;
                                    if (state != 2)
                                    {
                                        throw new KvpInvalidOperationException(KvpFailReason.KvpNotEnabled,
                                            string.Format(CultureInfo.InvariantCulture, "KvpExchangeComponent not enabled for VM: {0}", vmName));
                                    }

                                    ushort[] os = mo.Properties["OperationalStatus"].Value as ushort[];
                                    if (os == null || os.Length < 1)
                                    {
                                        throw new KvpInvalidOperationException(KvpFailReason.KvpExchangeComponentInvalid,
                                            string.Format(CultureInfo.InvariantCulture, "KvpExchangeComponent invalid property values for VM: {0}", vmName));
                                    }

                                    // Only the first OperationalStatus entry is checked, and it
                                    // must be 2.
                                    status = os[0];
                                    if (status != 2)
                                    {
                                        throw new KvpInvalidOperationException(KvpFailReason.NotOperational,
                                            string.Format(CultureInfo.InvariantCulture, "KvpExchangeComponent is not operational for VM: {0}, {1}",
                                                vmName, KvpInvalidOperationException.GetOperationalStatusMessage((OperationalStatus)status)));
                                    }
                                    // Any result that fails a check throws at once. When several
                                    // results pass, the last one is kept.
                                    kvpExchangeComponent = mo;
                                }
                                // An empty query result leaves the field null and is reported as
                                // not found.
                                if (kvpExchangeComponent == null)
                                {
                                    throw new KvpInvalidOperationException(KvpFailReason.KvpExchangeComponentNotFound,
                                         string.Format(CultureInfo.InvariantCulture, "KvpExchangeComponent not found for VM: {0}", vmName));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A thread abort is rethrown untouched so it never reaches logging.
                        if (ex is ThreadAbortException)
                        {
                            throw;
                        }

                        OperationFailed = true;
                        // WMI and COM errors are only logged verbosely. KVP errors go unlogged,
                        // and anything else is logged as an error. All of them are rethrown to the
                        // caller.
                        if (ex is ManagementException || ex is COMException)
                        {
                            Log.Debug(ex.Message);
                        }
                        else if (!(ex is KvpInvalidOperationException))
                        {
                            Log.Error(ex);
                        }
                        throw;
                    }
                }
                return kvpExchangeComponent;
            }
        }

        /// <summary>
        /// True only when the component is found and its GuestIntrinsicExchangeItems parse to at
        /// least one pair. That read also refreshes lastGuestIntrinsicExchangeItems. Any exception
        /// clears the component state, so the next check looks it up again.
        /// </summary>
        public bool IsReady
        {
            get
            {
                try
                {
                    return (KvpExchangeComponent != null &&
                        GuestIntrinsicExchangeItems.Count > 0);

                }
                catch
                {
                    ClearKvpExchangeComponent();
                }
                return false;
            }
        }

        public void ClearKvpExchangeComponent()
        {
            // Raising the flag before joining stops a JobWaiting loop on another thread at its
            // next poll. The flag is lowered afterwards so later waits are not canceled.
            CancelWaiting = true;
            //Wait until jobMonitoringThread completed; if it hungs (WaitJobMonitoringThread implementation) - abort it
            WaitJobMonitoringThread();
            CancelWaiting = false;

            // The cached guest results are dropped together with the component, because they came
            // from it.
            lastGuestExchangeItems = lastGuestIntrinsicExchangeItems = null;
            if (kvpExchangeComponent != null)
            {
                kvpExchangeComponent.Dispose();
                kvpExchangeComponent = null;
            }
        }

        /// <summary>
        /// Polls IsReady every 100 ms until the time is used up. For example, 1000 gives about ten
        /// checks. A pending cancellation returns false at once, and zero or a negative value makes
        /// a single check.
        /// </summary>
        public bool WaitForReady(int totalMsec)
        {
            if (totalMsec > 0)
            {
                Stopwatch sw = Stopwatch.StartNew();
                while (sw.ElapsedMilliseconds < totalMsec)
                {
                    if (CancellationPending)
                    {
                        return false;
                    }

                    if (IsReady)
                    {
                        return true;
                    }
                    Thread.Sleep(100);
                }
                sw.Stop();
                return false;
            }
            return IsReady;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Each item is one CIM instance in XML. The Name and Data property values become a key and
        /// value: an item with no Name node or an empty name is skipped, and a missing Data node
        /// gives a null value.
        /// </summary>
        internal static Dictionary<string, string> KvpXmlParse(string[] items, string vmName = null)
        {
            Dictionary<string, string> retValue = new Dictionary<string, string>();
            try
            {
                if (items != null)
                {
                    foreach (string item in items)
                    {
                        XmlDocument itemDoc = new XmlDocument();
                        // With no resolver set, LoadXml does not fetch external resources named in
                        // an item.
                        itemDoc.XmlResolver = null;
                        itemDoc.LoadXml(item);
                        XmlNode nameNode = itemDoc.SelectSingleNode("/INSTANCE/PROPERTY[@NAME='Name']/VALUE/text()");
                        if (nameNode != null)
                        {
                            XmlNode dataNode = itemDoc.SelectSingleNode("/INSTANCE/PROPERTY[@NAME='Data']/VALUE/text()");
                            if (!string.IsNullOrEmpty(nameNode.InnerText))
                            {
                                // If a name appears twice, Add throws; the error is logged and
                                // the items read so far are returned.
                                retValue.Add(nameNode.InnerText, dataNode != null ? dataNode.InnerText : null);
                            }
                        }
                    }
                }
                else
                {
                    // This exception for null input is caught by the catch below, which logs it,
                    // so the caller gets an empty dictionary.
                    throw new KvpInvalidOperationException(KvpFailReason.NotOperational,
                        string.Format(CultureInfo.InvariantCulture, "KVP is not working correctly for {0}.", vmName));
                }
            }
            catch (Exception ex)
            {
                // A thread abort passes through. Any other error is logged and the pairs read so
                // far are returned.
                if (ex is ThreadAbortException)
                {
                    throw;
                }
                Log.Error(ex);
            }
            return retValue;
        }

        //=========================================================
        //
        // Monitors the job and checks its exit status
        //
        // objJobResult is expected to be a JobResult holding: 
        //	Path - path of the job being tracked
        //	StopEvent   - System.Threading.ManualResetEvent to signal 
        //		when caller does not need to continue waiting
        //
        //=========================================================
        private void JobCompleted(object objJobResult)
        {
            try
            {
                // The JobResult object is shared with JobWaiting. This thread writes its Name,
                // error fields and outcome, and the waiting thread reads them after joining it.
                JobResult jobResult = objJobResult as JobResult;
                try
                {
                    bool wasCanceled = false;
                    using (ManagementObject forJob = new ManagementObject(scope, new ManagementPath(jobResult.Path), null))
                    {
                        forJob.Get();
                        jobResult.Name = (string)forJob["Name"];
                        // The job is refreshed every 10 ms while its state is 3 or 4. A set
                        // StopEvent ends the loop at once and the job is marked canceled.
                        while ((ushort)forJob["JobState"] == 3 || (ushort)forJob["JobState"] == 4) //Starting, Running
                        {
                            if (!jobResult.StopEvent.WaitOne(10))
                            {
                                forJob.Get();
                            }
                            else
                            {
                                wasCanceled = true; //Stopped acoording to caller's will
                                break;
                            }
                        }
                        if (!wasCanceled)
                        {
                            ushort jobState = (ushort)forJob["JobState"];
                            // Any end state other than 7 is treated as failure, and the job's
                            // error code and description are kept for logging.
                            if (jobState != 7) //Completed
                            {
                                jobResult.ErrorCode = (ushort)forJob["ErrorCode"];
                                jobResult.ErrorDescription = (string)forJob["ErrorDescription"];
                                Log.Debug(string.Format(CultureInfo.InvariantCulture, "Error occured in {0} job. VM Name: {1}. Error: {2}.{3}",
                                    jobResult.Name, vmName, jobResult.ErrorCode,
                                        (string.IsNullOrEmpty(jobResult.ErrorDescription) ? "" :
                                        " Error Description: " + jobResult.ErrorDescription + ".")));
                            }
                            else
                            {
                                jobResult.Completed = true;
                            }
                        }
                        else
                        {
                            jobResult.Canceled = true;
                        }
                    }
                }
                catch (ManagementException ex)
                {
                    Log.Warn(string.Format(CultureInfo.InvariantCulture, "Can not find job {0}. VM Name: {1}. Error: {2}"
                        , jobResult.Path, vmName, ex.Message));
                }
            }
            catch (Exception e)
            {
                // Every other exception ends the thread quietly after logging. An abort from
                // WaitJobMonitoringThread raises ThreadAbortException here, which is not logged.
                if (!(e is ThreadAbortException))
                {
                    Log.Error(e);
                }
            }
        }

        private bool CancellationPending
        {
            get
            {
                // True when ClearKvpExchangeComponent is running or the attached worker was asked
                // to cancel.
                return CancelWaiting ||
                    (backgroundWorker != null && backgroundWorker.CancellationPending);
            }
        }

        /// <summary>
        /// Gives the monitoring thread 100 ms to finish and then aborts it, so callers never wait
        /// longer than that. The field is always cleared, even when no thread was running.
        /// </summary>
        private void WaitJobMonitoringThread()
        {
            if (jobMonitoringThread != null)
            {
                if (!jobMonitoringThread.Join(100))     //Wait completing too long        // join(timeout): join the thread or waiting timeout, if thread hungs ...
                {
                    jobMonitoringThread.Abort();        //... abort it
                }
            }
            jobMonitoringThread = null;
        }

        /// <summary>
        /// Turns the out parameters of a KvpItems call into a result. A started job is watched
        /// until it ends, is canceled or times out, and a call without a job succeeds only when its
        /// ReturnValue is 0.
        /// </summary>
        private bool JobWaiting(string verb, ManagementBaseObject outParams, int timeout)
        {
            bool retValue = false;
            // The event tells JobCompleted to stop polling. It is disposed only after the
            // monitoring thread has been joined or aborted.
            using (ManualResetEvent jobStopEvent = new ManualResetEvent(false))
            {
                // Retrieve job path from the method's out parameters and start monitoring the job
                if ((uint)outParams["ReturnValue"] == (uint)WmiReturnCode.Started)
                {
                    JobResult jobResult = new JobResult((string)outParams["Job"], jobStopEvent);
                    try
                    {
                        jobMonitoringThread = new Thread(this.JobCompleted);
                        jobMonitoringThread.Start(jobResult);

                        Stopwatch sw = Stopwatch.StartNew(); // waiting job completing
                        // Polls in 10 ms joins, so a finished job, a cancellation or the timeout
                        // ends the wait within about 10 ms.
                        while (sw.ElapsedMilliseconds < timeout)
                        {
                            if (jobMonitoringThread.Join(10) || CancellationPending) // was job completed or canceled            // join(timeout): join the thread or waiting timeout
                            {
                                break;
                            }
                        }
                        sw.Stop();
                        //set the cancellation event, this way the JobCompleted thread knows that we do not need letting us know when the job finishes
                        jobStopEvent.Set();

                        // Wait until monitoring thread finish
                        WaitJobMonitoringThread();
                        // A timeout or cancellation overrides any outcome the monitor recorded, as
                        // the existing comment says.
                        if (CancellationPending || sw.ElapsedMilliseconds >= timeout)
                        {
                            jobResult.Canceled = true; // consider as canceled either job completed or operation canceled or wait timeout.
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is ThreadAbortException))
                        {
                            Log.Error(ex);
                        }
                        //set the cancellation event, this way the JobCompleted thread knows that we do not need letting us know when the job finishes
                        jobStopEvent.Set();

                        // Wait until monitoring thread finish
                        WaitJobMonitoringThread();
                    }

                    // Canceled means the call returns false and Canceled is set. Completed means
                    // it returns true. Any other outcome sets OperationFailed and returns false.
                    if (jobResult.Canceled)
                    {
                        Canceled = true;
                    }
                    else if (jobResult.Completed)
                    {
                        retValue = true;
                    }
                    else
                    {
                        OperationFailed = true;
                        Log.Debug(string.Format(CultureInfo.InvariantCulture,
                                "Failed to {0} resources. VM Name: {1}", verb, vmName));
                    }
                }
                else
                {
                    // A nonzero code with no job only logs a warning and returns false, leaving
                    // OperationFailed unset.
                    if ((uint)outParams["ReturnValue"] != 0)
                    {
                        Log.Warn(string.Format(CultureInfo.InvariantCulture,
                                "{0} KvpItems failed with error {1}", verb, outParams["ReturnValue"]));
                    }
                    else
                    {
                        retValue = true;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Sends every staged pair to the management service method named from the verb, for
        /// example "Add" gives "AddKvpItems". The outcome flags are reset first, and an empty
        /// staging dictionary returns true without calling WMI.
        /// </summary>
        private bool InvokeKVP(string verb)
        {
            Canceled = OperationFailed = false;
            string methodName;

            if (KVPData.Count == 0)
            {
                return true;
            }
            try
            {
                methodName = verb + "KvpItems";
                using (ManagementBaseObject inParams = virtualSystemService.GetMethodParameters(methodName))
                {
                    inParams["TargetSystem"] = vmPath;

                    // Copy data colelction into a string array for the Msvm_KvpExchangeComponent class
                    string[] kvpItems = new string[KVPData.Keys.Count];
                    int kvpCOunter = 0;
                    // One data item instance is reused. For each pair its properties are
                    // overwritten and serialized to CIM DTD 2.0 text, so every array entry is a
                    // separate string.
                    using (
                    ManagementObject
                        itemData = kvpExchangeDataItem.CreateInstance())
                    {
                        foreach (string key in KVPData.Keys)
                        {
                            itemData["Name"] = key;
                            itemData["Data"] = KVPData[key];
                            itemData["Source"] = 0; // 0-Intrinsic type, 1-Extrinsic type
                            kvpItems[kvpCOunter++] = itemData.GetText(TextFormat.CimDtd20);
                        }
                    }
                    inParams["DataItems"] = kvpItems;

                    // Invoke the <verb>KvpItems method.
                    // The method invokation returns an async job run by Hyper-V.
                    using (
                    ManagementBaseObject outParams =
                    virtualSystemService.InvokeMethod(methodName, inParams, null))
                    {
                        // Waits up to defaultWaitJobTimeout for the job that the call may return.
                        return JobWaiting(verb, outParams, defaultWaitJobTimeout);
                    }
                }
            }
            catch (ManagementException ex)
            {
                OperationFailed = true;
                Log.Error(string.Format(CultureInfo.InvariantCulture,
                        "InvokeKVP method {0} failed: {1}", verb, ex.Message));
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    throw;
                }
                OperationFailed = true;
                Log.Error(ex);
            }
            return false;
        }

        #endregion

        #region Public Methods
        public void AddKvpData(string key, string value)
        {
            // Dictionary.Add throws when the key is already staged, so a key can be staged only
            // once before ClearKvpData.
            KVPData.Add(key, value);
        }

        public void ClearKvpData()
        {
            KVPData.Clear();
        }

        public bool AddKvpItems()
        {
            // The pairs stay staged after the call. ClearKvpData must be called before staging a
            // new set.
            return InvokeKVP("Add");
        }

        public bool ModifyKvpItems()
        {
            return InvokeKVP("Modify");
        }

        public bool RemoveKvpItems()
        {
            return InvokeKVP("Remove");
        }

        /// <summary>
        /// Returns the cached result of the last guest read, reading once when there is none. If
        /// that read fails, TryGetGuestItems leaves the cache null, so this returns null.
        /// </summary>
        public Dictionary<string, string> LastGuestExchangeItems
        {
            get
            {
                if (lastGuestExchangeItems == null)
                {
                    TryGetGuestItems("GuestExchangeItems");
                }
                return lastGuestExchangeItems;
            }
        }
        /// <summary>
        /// Always reads from WMI and refreshes the cache. Errors from the component lookup or the
        /// read reach the caller.
        /// </summary>
        public Dictionary<string, string> GuestExchangeItems
        {
            get
            {
                return GetGuestItems("GuestExchangeItems");
            }
        }

        public Dictionary<string, string> LastGuestIntrinsicExchangeItems
        {
            get
            {
                if (lastGuestIntrinsicExchangeItems == null)
                {
                    TryGetGuestItems("GuestIntrinsicExchangeItems");
                }
                return lastGuestIntrinsicExchangeItems;
            }
        }
        public Dictionary<string, string> GuestIntrinsicExchangeItems
        {
            get
            {
                return GetGuestItems("GuestIntrinsicExchangeItems");
            }
        }

        /// <summary>
        /// Reads the host-side items from the component's Msvm_KvpExchangeComponentSettingData,
        /// reached through Msvm_ElementSettingData. Only the first setting object is parsed. On any
        /// error it returns null with OperationFailed set.
        /// </summary>
        public Dictionary<string, string> HostItems
        {
            get
            {
                OperationFailed = false;
                try
                {
                    using (ManagementObject mo = KvpExchangeComponent)
                    {
                        ObjectQuery oq = new ObjectQuery(string.Format(CultureInfo.InvariantCulture,
                            "ASSOCIATORS OF {{{0}}} " +
                             "WHERE AssocClass=Msvm_ElementSettingData " +
                               "ResultClass=Msvm_KvpExchangeComponentSettingData",
                               mo.Path.Path));
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, oq))
                        {
                            using (ManagementObjectCollection queryCollection = searcher.Get())
                            {
                                foreach (ManagementObject settings in queryCollection)
                                {
                                    if (settings.Properties["HostExchangeItems"] == null ||
                                        settings.Properties["HostExchangeItems"].Value == null)
                                    {
                                        // A missing or non-array HostExchangeItems becomes a KVP
                                        // exception, so it is logged at debug level in the catch
                                        // below.
                                        throw new KvpInvalidOperationException(KvpFailReason.NotOperational,
                                            string.Format(CultureInfo.InvariantCulture, "Get HostItems: KVP is not working correctly for {0}.", vmName));
                                    }
                                    string[] items = settings.Properties["HostExchangeItems"].Value as string[];
                                    if (items == null)
                                    {
                                        throw new KvpInvalidOperationException(KvpFailReason.NotOperational,
                                            string.Format(CultureInfo.InvariantCulture, "Get HostItems: KVP is not working correctly for {0}.", vmName));
                                    }
                                    return KvpXmlParse(items, vmName);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    OperationFailed = true;
                    // check if we working with an old version of Integartion Components - old version do not support retreiving KVP data
                    if (e is NullReferenceException || e is ManagementException ||
                        e is KvpInvalidOperationException)
                    {
                        Log.Debug(e.Message);
                    }
                    else
                    {
                        Log.Error(e);
                    }
                }
                // Also reached when the query finds no setting data, and then OperationFailed
                // stays false.
                return null;
            }
        }

        /// <summary>
        /// Reads the named string array from the cached component and parses it, throwing a KVP
        /// exception when the property is missing or not a string array.
        /// </summary>
        private Dictionary<string, string> GetGuestItems(string propertyName)
        {
            using (ManagementObject mo = KvpExchangeComponent)
            {
                if (mo.Properties[propertyName] == null || mo.Properties[propertyName].Value == null)
                {
                    throw new KvpInvalidOperationException(KvpFailReason.NotOperational,
                        string.Format(CultureInfo.InvariantCulture, "Get GuestItems: KVP is not working correctly for {0}.", vmName));
                }
                string[] items = mo.Properties[propertyName].Value as string[];
                if (items == null)
                {
                    throw new KvpInvalidOperationException(KvpFailReason.NotOperational,
                        string.Format(CultureInfo.InvariantCulture, "Get GuestItems: KVP is not working correctly for {0}.", vmName));
                }

                Dictionary<string, string> retValue = KvpXmlParse(items, vmName);
                // Only the two known property names update a cache. Any other name is parsed and
                // returned without caching.
                switch (propertyName)
                {
                    case "GuestExchangeItems":
                        lastGuestExchangeItems = retValue;
                        break;
                    case "GuestIntrinsicExchangeItems":
                        lastGuestIntrinsicExchangeItems = retValue;
                        break;
                }
                return retValue;
            }
        }

        /// <summary>
        /// Wraps GetGuestItems for the Last properties: a KVP error is logged at debug level, any
        /// other error is logged as an error, and both set OperationFailed and return an empty
        /// dictionary that is not cached.
        /// </summary>
        private Dictionary<string, string> TryGetGuestItems(string propertyName)
        {
            try
            {
                OperationFailed = false;
                return GetGuestItems(propertyName);
            }
            catch (KvpInvalidOperationException ex)
            {
                Log.Debug(ex.Message);
                OperationFailed = true;
            }
            catch (Exception e)
            {
                OperationFailed = true;
                Log.Error(e);
            }
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Removes the host items whose key equals tagInfo exactly or starts with tagBase, ignoring
        /// case. For example, tagBase "abc" matches "ABC.Name". Each match is staged with an empty
        /// value, sent with Remove and unstaged again.
        /// </summary>
        public bool RemoveOurKVPItems(string tagInfo, string tagBase)
        {
            // When HostItems is null nothing is removed, and Canceled keeps its value from the
            // previous operation.
            Dictionary<string, string> items = HostItems;
            if (items != null)
            {
                foreach (string key in items.Keys)
                {
                    if (key == tagInfo)
                    {
                        AddKvpData(key, string.Empty); //To remove old VFSyncInfo
                    }
                    else if (!string.IsNullOrEmpty(tagBase) && key.IndexOf(tagBase, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        AddKvpData(key, string.Empty);   //To remove old KVP
                    }
                }
                // Any pairs staged before this call are sent in the same removal and cleared with
                // the rest.
                RemoveKvpItems();
                ClearKvpData();
            }
            // Only a canceled or timed-out removal returns false. Other failures show only in
            // OperationFailed.
            return !Canceled;
        }
        #endregion

        #region JobResult class
        /// <summary>
        /// Holds the state of one watched job, written by the monitoring thread and read by
        /// JobWaiting after that thread has ended.
        /// </summary>
        private class JobResult
        {
            protected internal ManualResetEvent StopEvent;
            protected internal string Path;
            protected internal string Name;
            protected internal ushort ErrorCode;
            protected internal string ErrorDescription;
            protected internal bool Completed;
            protected internal bool Canceled;

            public JobResult(string jobPath, ManualResetEvent stopEvent)
            {
                this.Path = jobPath;
                this.StopEvent = stopEvent;
            }
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The WMI objects are released only on an explicit Dispose. The finalizer path only marks
        /// the object as disposed, and a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Free managed resources
                    if (virtualSystemService != null)
                    {
                        virtualSystemService.Dispose();
                        virtualSystemService = null;
                    }

                    if (kvpExchangeDataItem != null)
                    {
                        kvpExchangeDataItem.Dispose();
                        kvpExchangeDataItem = null;
                    }

                    if (kvpExchangeComponent != null)
                    {
                        kvpExchangeComponent.Dispose();
                        kvpExchangeComponent = null;
                    }
                }

                disposed = true;
            }
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~KvpItemsClass()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }
    }
}
