/*
 * A Windows service that takes antivirus commands over a named pipe and answers each with the
 * resulting scan state. The pipe watcher started in OnStart hands every message to ProcessQuery as
 * a thread start. ProcessQuery parses the command and picks either a per-VM scanner or a per-host
 * scanner. Scanners are kept in two dictionaries, guarded by locks, from a successful Start until
 * their completion callback removes them. OnStop shuts the watchers, then every stored scanner,
 * then the logger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.Watchers;
using LorreTro.VirtualFirewall;
using LorreTro.VirtualFirewall.Diagnostic;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using System.Net;

namespace vFWAVService
{
    public class AVService : ServiceBase
    {
        /// <summary>
        /// Watchers List
        /// </summary>
        private readonly List<IWatcher> watchers = new List<IWatcher>();
        /// <summary>
        /// List of virtual machines which are currently scanned
        /// </summary>
        private Dictionary<Guid, vFWAntivirus> AVList = new Dictionary<Guid, vFWAntivirus>();
        /// <summary>
        /// List of HyperV Host which are currently scanned
        /// </summary>
        private Dictionary<Guid, vFWHostAntivirus> AVHostList = new Dictionary<Guid, vFWHostAntivirus>();

        private IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public AVService()
        {
            // Sets ServiceName, so the name is in place before the instance is handed to
            // ServiceBase.Run.
            InitializeComponent();
        }

        /// <summary>
        /// Starts different watchers when service is starting
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // Register unhandled error handlers
            vFWAntivirus.SetUnhandledExceptionHandler();

            // Running query watcher
            this.watchers.Add(new PipeWatcher<PipeMessageData>("vFW_AVQuery_570B93A8-2023-4412-8340-6927A5560098", new ParameterizedThreadStart(ProcessQuery)));

            // Starting all watchers
            foreach (IWatcher watcher in this.watchers)
            {
                // Watchers are started only after the list is filled, and ProcessQuery runs as a
                // ParameterizedThreadStart, so several queries can run at once; that is why every
                // dictionary access below is locked.
                watcher.StartWatcher();
            }
        }

        /// <summary>
        /// Callback method for processing AV query
        /// All scans will be processed in the thread created by this method
        /// Creates vFWAntivirus object and pass it parameters to it according to query data
        /// </summary>
        /// <param name="objData">PipeMessageData object processed by query watcher. Contains data about querying process.</param>
        private void ProcessQuery(object objData)
        {
            // Any failure in parsing, lookup or a scanner call lands in the catch, and no response
            // is sent on that path; the early returns below likewise send no response.
            try
            {
                // A null message is dropped silently, without a log entry.
                if (objData == null) return;

                PipeMessageData data = (PipeMessageData)objData;
                if (data == null)
                {
                    Logger.Write("Failed to process AV query, argument data is null.", "Diagnostic", TraceEventType.Error);
                    return;
                }

                bool isHostCmd = false, isOnAccess = false;
                string hostName = Dns.GetHostName();
                HyperVInformation hv = new HyperVInformation(hostName);
                VMInformation vm = null;
                string path = null;
                string quarantinePath = null;

                // Information is "cmd|path|quarantinePath|isHostCmd|isOnAccess"; without a '|' the
                // whole text is the command, both paths stay null and both flags stay false.
                string cmd = data.Information;
                if (cmd.Contains('|'))
                {
                    // StringSplitOptions.None keeps empty fields, so positions stay fixed:
                    // "Start|C:\Data||true|false" gives cmd "Start", path "C:\Data",
                    // quarantinePath "", isHostCmd true and isOnAccess false.
                    string[] cmdData = cmd.Split(new string[] { "|" }, StringSplitOptions.None);
                    if (cmdData.Length > 0) cmd = cmdData[0];
                    if (cmdData.Length > 1) path = cmdData[1];
                    if (cmdData.Length > 2) quarantinePath = cmdData[2];
                    // TryParse leaves the flag false on unparsable text, so a malformed fourth
                    // field routes the request to the VM branch.
                    if (cmdData.Length > 3) bool.TryParse(cmdData[3], out isHostCmd);
                    if (cmdData.Length > 4) bool.TryParse(cmdData[4], out isOnAccess);
                }

                AVState avState;
                // Host scanners are keyed by hv.ComputerId of the local machine, not by data.VMId,
                // which here only appears in log text.
                if (isHostCmd)
                {
                    Guid id = data.VMId;
                    if (hv == null)
                    {
                        Logger.Write(string.Format("Failed to get hyper-V object. HV ID: {0}.", id), "Diagnostic", TraceEventType.Error);
                        return;
                    }

                    vFWHostAntivirus av = null;
                    // An unknown host gets a fresh scanner that is not stored, so Stop, Pause,
                    // Resume or Query on it acts on and reports that throwaway object.
                    lock (AVHostList)
                    if (AVHostList.ContainsKey(hv.ComputerId)) av = AVHostList[hv.ComputerId];
                    else av = new vFWHostAntivirus(hv, OnHostScanCompleteCallback);

                    // The state is read before the command, so Pause applies only to a Running
                    // scan and Resume only to a Paused one; every other combination is ignored.
                    avState = av.GetCurrentState();
                    switch (cmd)
                    {
                        case "Start":
                            // Start runs before registration, so a Start that throws leaves
                            // nothing stored. The ContainsKey recheck covers another query thread
                            // storing a scanner for the same key meanwhile; that scanner is kept
                            // and this one is not stored.
                            av.Start(path, isOnAccess);
                            lock (AVHostList)
                            if (!AVHostList.ContainsKey(hv.ComputerId))
                                AVHostList.Add(hv.ComputerId, av);
                            break;

                        case "Stop":
                            av.Stop(path);
                            break;

                        case "Pause":
                            if (avState == AVState.Running) av.Pause(path);
                            break;

                        case "Resume":
                            if (avState == AVState.Paused) av.Resume(path);
                            break;

                        case "Query":
                            break;

                        default:
                            Logger.Write(string.Format("Unsupported AV Command {0} for HV ID: {1}.", cmd, data.VMId), "Diagnostic", TraceEventType.Error);
                            break;

                    }
                    // Read again after the command, so the reply shows the state the command
                    // produced.
                    avState = av.GetCurrentState();
                }
                else
                {
                    // The VM is looked up by id on this host; if it is not found, the request is
                    // logged and gets no response.
                    vm = VMInformation.GetVMInformation(data.VMId, hv);
                    if (vm == null)
                    {
                        Logger.Write(string.Format("Failed to get virtual machine object. VM ID: {0}.", data.VMId), "Diagnostic", TraceEventType.Error);
                        return;
                    }

                    vFWAntivirus av = null;
                    lock (AVList)
                    if (AVList.ContainsKey(data.VMId)) av = AVList[data.VMId];
                    else av = new vFWAntivirus(vm, OnScanCompleteCallback);

                    avState = av.GetCurrentState();
                    switch (cmd)
                    {
                        case "Start":
                            // VM scans take a quarantine path, while host scans take the on-access
                            // flag instead.
                            av.Start(path, quarantinePath);
                            lock (AVList)
                            if (!AVList.ContainsKey(data.VMId))
                                AVList.Add(data.VMId, av);
                            break;

                        case "Stop":
                            av.Stop(path);
                            break;

                        case "Pause":
                            if (avState == AVState.Running) av.Pause(path);
                            break;

                        case "Resume":
                            if (avState == AVState.Paused) av.Resume(path);
                            break;

                        case "Query":
                            break;

                        default:
                            Logger.Write(string.Format("Unsupported AV Command {0} for VM ID: {1}.", cmd, data.VMId), "Diagnostic", TraceEventType.Error);
                            break;

                    }
                    avState = av.GetCurrentState();
                }

                // The response carries the request's Id and the AVState name as text. It goes to a
                // pipe named by the request Id appended to "vFW_AVResponse_", so each caller reads
                // its own reply.
                PipeMessageData resp = new PipeMessageData(PipeMessageData.TypeOfData.ResponseData);
                resp.Id = data.Id;
                resp.Information = avState.ToString();
                PipeHelper<PipeMessageData>.SendMessage("vFW_AVResponse_" + data.Id, resp);
            }
            catch (Exception e)
            {
                // A ThreadAbortException ends the query thread without going through the exception
                // policy.
                if (e is ThreadAbortException) return;
                ExceptionPolicy.HandleException(e);
            }
        }
        
        /// <summary>
        /// OnStop handler
        /// Stop all watchers being used
        /// </summary>
        protected override void OnStop()
        {
            // Watchers stop first, so no new query can register a scanner while the stored ones
            // are being stopped.
            foreach (IWatcher watcher in this.watchers)
            {
                watcher.StopWatcher();
            }

            // Stopping all scans added to list.
            lock (AVList)
            foreach (KeyValuePair<Guid, vFWAntivirus> pair in AVList)
            {
                // A null path is passed, as no request supplies one at shutdown.
                pair.Value.Stop(null);
            }
            lock (AVHostList)
            foreach (KeyValuePair<Guid, vFWHostAntivirus> pair in AVHostList)
            {
                pair.Value.Stop(null);
            }
            // The logger is shut down last, after every scan has been told to stop.
            Logger.Shutdown();
        }

        /// <summary>
        /// Callback function by the vFWAntivirus class to notify that scan is complete
        /// </summary>
        /// <param name="vmId"></param>
        private void OnScanCompleteCallback(Guid vmId)
        {
            // Removing the entry means the next Start for this VM builds a new scanner. The lock
            // is needed because this callback and ProcessQuery threads touch the same dictionary.
            lock (AVList)
            if (AVList.ContainsKey(vmId))
            {
                AVList.Remove(vmId);
            }
        }

        /// <summary>
        /// Callback function by the vFWHostAntivirus class to notify that host scan is complete
        /// </summary>
        /// <param name="hostId"></param>
        private void OnHostScanCompleteCallback(Guid hostId)
        {
            // The host counterpart of OnScanCompleteCallback; it removes the host scanner under
            // the AVHostList lock.
            lock (AVHostList)
            if (AVHostList.ContainsKey(hostId))
            {
                AVHostList.Remove(hostId);
            }
        }

        /// <summary>
        /// Current implicit dispose method
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on explicit disposal, not when called from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Implicit pregeneration the service name, the one the installer registers
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "galtaVexAntivirus";
        }
    }
}
