/*
 * Turns a named action string from the host application into the matching Hyper-V dialog or VM
 * operation, and hands back whatever the dialog produced, or null. The single entry point reads
 * the selected host from the view once, then a switch picks a case by action name; most cases
 * check the host, call the plugin's VMMS service state check, and show a modal form.
 * Context-driven cases unpack a typed Tuple from the context argument to get their inputs and
 * owner window. Errors inside a dialog are logged and shown by that case's own catch; anything
 * else escapes to the outer catch, which reports the whole action as failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using LorreTro.Clustering;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using Timer = System.Windows.Forms.Timer;
using System.Windows.Forms;
using System.Diagnostics;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class HyperVManagerPlugin : EmptyPlugin
    {
        /// <summary>
        /// One logger for the class, named after the declaring type found through reflection, so it
        /// needs no hard-coded type name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);       
        private static readonly object SyncTransferDiskPath = new object();

        /// <summary>
        /// Returns the dialog result for the picker-style actions (a VHD path, a name and notes
        /// tuple, an ISO template, IOPS settings) and null for all other actions, for unknown
        /// names, for cancelled dialogs and after an error. The context argument must match the
        /// type each case casts it to. A mismatched direct cast throws InvalidCastException, which
        /// the outer catch reports as a failed action.
        /// </summary>
        public override async Task<object> ProcessActionAsync(string actionName, object context = null)
        {
            try
            {
                // Read once before the switch for every action, even for cases that never use it;
                // it is null when no host is selected.
                var host = View.GetSelected<Host>();

                switch (actionName)
                {
                    case "CreateVM":
                        {
                            // A missing host or one whose last connection failed ends the action
                            // quietly with null, with no message shown.
                            if (host == null || null != host.LastConnectionError)
                            {
                                return null;
                            }
                            // Cluster hosts older than Windows Server 2012 are stopped here with a
                            // message, before the service check or the wizard runs.
                            if (host.IsCluster() && !host.IsAtLeastWin2012)
                            {
                                ShowMessageBox("This functionality is not implemented now",
                                    ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                return null;
                            }
                            // Awaited before the form is built, so the check finishes (or throws
                            // into the outer catch) before any dialog appears.
                            await this.HyperVManager.CheckVmmsServiceStateAsync(host);
                            // The using block disposes the modal form after it closes; its dialog
                            // result is not read for this action.
                            using (var form = new CreateVm(this, host))
                            {
                                form.ShowDialog();
                            }
                        }
                        break;

                    case "CreateVHD":
                    // Both names open the same dialog and both return the new file path on OK;
                    // only "CreateVHD" also shows a confirmation message with that path.
                    case "ShowCreateVhdDialog":
                        {
                            if (host == null || null != host.LastConnectionError)
                            {
                                return null;
                            }
                            await this.HyperVManager.CheckVmmsServiceStateAsync(host);
                            // Context is cast directly to string, so a null context is passed
                            // through to the form, but any other non-string type throws into the
                            // outer catch.
                            using (var form = new CreateVhd(this.HyperVManager, host, (string)context))
                            {
                                if (form.ShowDialog() == DialogResult.OK)
                                {
                                    if ("CreateVHD" == actionName)
                                    {
                                        ShowMessageBox($"Virtual disk created at '{form.FilePath}'",
                                            ProductInfo.GetProductTitle(), MessageBoxButtons.OK,
                                            MessageBoxIcon.Information);
                                    }
                                    // Returning from inside the using still disposes the form.
                                    // FilePath is read before that, so the caller gets the path.
                                    return form.FilePath;
                                }
                            }
                        }
                        break;

                    case "EditVHD":
                        {
                            if (host == null || null != host.LastConnectionError)
                            {
                                return null;
                            }
                            await this.HyperVManager.CheckVmmsServiceStateAsync(host);
                            using (var form = new EditVhd(this.HyperVManager, host))
                            {
                                form.ShowDialog();
                            }
                        }
                        break;
                        
                    case "RenameObject":
                        {
                            // Expects (dialog caption, current name, current notes, owner window).
                            // A null context gives a null tuple, and the case does nothing.
                            var rename = (Tuple<string, string, string, IWin32Window>) context;
                            if (rename != null)
                            {
                                var text = rename.Item1;
                                var objectName = rename.Item2;
                                var notes = rename.Item3;
                                var parent = rename.Item4;

                                try
                                {
                                    // The object initializer seeds the form before it is shown, so
                                    // the dialog opens with the caption, name and notes already
                                    // filled in.
                                    using (var form = new Rename
                                    {
                                        Text = text,
                                        ObjectName = objectName,
                                        Notes = notes
                                    })
                                    {
                                        // On OK the edited name and notes come back as a new pair.
                                        // On cancel the case falls to the break and returns null,
                                        // which callers can treat as "no change".
                                        if (form.ShowDialog(parent) == DialogResult.OK)
                                        {
                                            return new Tuple<string, string>(form.ObjectName, form.Notes);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // InvalidOperationException is logged as the detailed message
                                    // string only; every other exception is logged with the
                                    // exception object itself. Either way the user sees
                                    // ex.Message. Because the error is handled here, the outer
                                    // "failed" message is not shown as well.
                                    if (ex is InvalidOperationException)
                                        Log.Error(ex.GetDetailedErrorMessage());
                                    else
                                        Log.Error(ex);
                                    ShowMessageBox(ex.Message, ProductInfo.GetProductTitle(), MessageBoxButtons.OK,
                                        MessageBoxIcon.Stop);
                                }

                            }
                        }
                        break;

                    case "SelectIsoTemplate":
                        {
                            // The owner window is the whole context. Without one the picker is
                            // never shown and the action returns null.
                            var owner = (IWin32Window)context;
                            if (owner != null)
                            {
                                try
                                {
                                    using (var form = new SelectIsoTemplate())
                                    {
                                        if (form.ShowDialog(owner) == DialogResult.OK)
                                        {
                                            return form.SelectedTemplate;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (ex is InvalidOperationException)
                                        Log.Error(ex.GetDetailedErrorMessage());
                                    else
                                        Log.Error(ex);
                                    ShowMessageBox(ex.Message, ProductInfo.GetProductTitle(), MessageBoxButtons.OK,
                                        MessageBoxIcon.Stop);
                                }
                            }
                        }
                        break;

                    case "ShowEditVhdDialog":
                        {
                            // Expects (host, path of the VHD, owner window). The host comes from
                            // the context, not from the current selection, so the dialog can work
                            // on a host that is not selected.
                            var context1 = (Tuple<Host, string, IWin32Window>) context;
                            if (context1 != null)
                            {
                                var h = context1.Item1;
                                var vhdPath = context1.Item2;
                                var owner = context1.Item3;
                                using (var form = new EditVhd(this.HyperVManager, h, vhdPath))
                                {
                                    form.ShowDialog(owner);
                                }
                            }
                        }
                        break;

                    case "ShowDiskAdvancedFeaturesDialog":
                        {
                            // Expects (current IOPS settings, whether attaching a VHD is allowed,
                            // owner window). The bool is handed to the form unchanged.
                            var context1 = (Tuple<IOPSSettings, bool, IWin32Window>)context;
                            if (context1 != null)
                            {
                                var iops = context1.Item1;
                                var allowAttachVhd = context1.Item2;
                                var owner = context1.Item3;
                                try
                                {
                                    using (var form = new DiskAdvancedFeatures(iops, allowAttachVhd))
                                    {
                                        if (form.ShowDialog(owner) == DialogResult.OK)
                                        {
                                            // The caller only gets settings back on OK. A
                                            // cancelled dialog returns null, so callers must keep
                                            // their old settings in that case.
                                            return form.GetIopsSettings();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (ex is InvalidOperationException)
                                        Log.Error(ex.GetDetailedErrorMessage());
                                    else
                                        Log.Error(ex);
                                    ShowMessageBox(ex.Message, ProductInfo.GetProductTitle(),
                                        MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                }
                            }
                        }
                        break;

                    case "ShowInspectVhdDialog":
                        {
                            // Same tuple shape as ShowEditVhdDialog, but this opens a read-only
                            // properties view and returns nothing to the caller.
                            var context1 = (Tuple<Host, string, IWin32Window>)context;
                            if (context1 != null)
                            {
                                var theHost = context1.Item1;
                                var vhdPath = context1.Item2;
                                var owner = context1.Item3;
                                try
                                {
                                    using (var form = new VhdProperties(theHost, this.HyperVManager, vhdPath))
                                    {
                                        form.ShowDialog(owner);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (ex is InvalidOperationException)
                                        Log.Error(ex.GetDetailedErrorMessage());
                                    else
                                        Log.Error(ex);
                                    ShowMessageBox(ex.Message, ProductInfo.GetProductTitle(), MessageBoxButtons.OK,
                                        MessageBoxIcon.Stop);
                                }
                            }
                        }
                        break;

                    case "ImportVM":
                        {
                            // The licence check comes before the host check. When it returns true,
                            // the action returns null without opening anything, even if a host is
                            // selected.
                            if (this.HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.ImportVm))
                            {
                                return null;
                            }

                            if (host == null || null != host.LastConnectionError)
                            {
                                return null;
                            }
                            await this.HyperVManager.CheckVmmsServiceStateAsync(host);
                            using (var form = new ImportVm(this.HyperVManager, host))
                            {
                                form.ShowDialog();
                            }
                        }
                        break;

                    case "SANManager":
                        {
                            if (this.HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.SanManager))
                            {
                                return null;
                            }

                            if (host == null || null != host.LastConnectionError)
                            {
                                return null;
                            }
                            await this.HyperVManager.CheckVmmsServiceStateAsync(host);
                            using (var form = new SanManager(host, this.HyperVManager))
                            {
                                form.ShowDialog();
                            }
                        }
                        break;

                    case "RdpConnect":
                        {
                            // Filled from one of two sources. With no context it comes from the
                            // single selected VM; when the context is a Host it comes from that
                            // host.
                            string[] endpoints = null;
                            if (null == context)
                            {
                                var vms = GetSelectedVmInfos();
                                if (vms != null)
                                {
                                    // A selection of zero VMs also fails this test and gets the
                                    // same "Multiple VM selected" message.
                                    if(vms.Count != 1)
                                    {
                                        ShowMessageBox("Multiple VM selected", ProductInfo.GetProductTitle(),
                                            MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                        // This break leaves the switch, so the method returns
                                        // null.
                                        break;
                                    }

                                    using (new WaitCursor())
                                    {
                                        // WaitCursor is disposed at the end of the using block, so
                                        // the busy cursor lasts only while the endpoints are
                                        // looked up.
                                        endpoints = vms.Single().GetRdpEndpoints(this.HyperVManager).ToArray();
                                    }
                                }
                            }
                            else
                            {
                                // A context that is not a Host leaves endpoints null, and the
                                // check below reports "No endpoints found".
                                var host1 = context as Host;
                                if (null != host1)
                                {
                                    using (new WaitCursor())
                                    {
                                        // GetResult waits for the lookup task on the calling
                                        // thread, so the UI is blocked until the host answers; the
                                        // wait cursor covers that time.
                                        endpoints = host1.GetRdpEndpointsAsync().GetResult().ToArray();
                                    }
                                }
                            }

                            // This covers three cases: a null VM list, a context that is not a
                            // host, and a lookup that returned an empty sequence.
                            if (endpoints == null || !endpoints.Any())
                            {
                                ShowMessageBox("Connect via RDP is not available. (No endpoints found.)",
                                    ProductInfo.GetProductTitle(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                break;
                            }

                            using (var form = new ConnectViaRdpForm(endpoints))
                            {
                                // The plugin itself is the owner window, so the RDP dialog stays
                                // modal to the plugin view.
                                form.ShowDialog(this);
                            }
                        }
                        break;

                    case "GuestConsole":
                        {
                            VMInfo vm = View.GetSelected<VMInfo>();
                            // A single selected VM is used on its own; otherwise the case falls
                            // back to the list of selected VMs, and a null list ends the action.
                            var vmInfos = vm == null ? GetSelectedVmInfos() : new[] { vm };
                            if (null == vmInfos)
                            {
                                return null;
                            }
                            // The built-in VM connection is used only when the local OS has a full
                            // GUI and the setting is on; in every other case FreeRDP is used. The
                            // name is computed once here and reused in the error text.
                            var msConsole = HyperVManager.LocalOperatingSystem.IsFullGui && HyperVManager.UseVmConsole;
                            var consoleName = msConsole ? "Microsoft VM connection" : "FreeRDP VM connection";
                            // The try/catch sits inside the per-VM callback, so each VM that fails
                            // gets its own logged and shown message naming that VM.
                            vmInfos.ForEachAsync(theVm =>
                            {
                                try
                                {
                                    theVm.RunGuestConsole(msConsole);
                                }
                                catch (Exception ex)
                                {
                                    var errorString = string.Format("{0} can not be opened for {1}. Error: {2}",
                                        consoleName, theVm.GetVmInformation(), ex.Message);
                                    // A Win32Exception is logged as text only, without the
                                    // exception object; other errors also pass the exception to
                                    // the logger.
                                    if (ex is Win32Exception)
                                        Log.Error(errorString);
                                    else
                                        Log.Error(errorString, ex);
                                    ShowMessageBox(errorString, ProductInfo.GetProductName(), MessageBoxButtons.OK,
                                        MessageBoxIcon.Stop);
                                }
                            });
                        }
                        break;

                    case "ExecVmAction":
                        {
                            // Expects (action, VM). A null context casts to null, the type test
                            // below is false, and nothing runs.
                            var context1 = (Tuple<VmAction, VMInfo>)context;
                            if (context1 is Tuple<VmAction, VMInfo>)
                            {
                                var action = context1.Item1;
                                var vm = context1.Item2;
                                // Each action calls the matching toolbar click handler with the VM
                                // as sender and null event args. Those handlers therefore take
                                // their target VM from the sender, not from the view selection. An
                                // action with no case here is ignored.
                                switch (action)
                                {
                                    case VmAction.Start:
                                        toolStripButtonStart_Click(vm, null);
                                        break;
                                    case VmAction.TurnOff:
                                        toolStripButtonTurnOff_Click(vm, null);
                                        break;
                                    case VmAction.Shutdown:
                                        toolStripButtonShutdown_Click(vm, null);
                                        break;
                                    case VmAction.Save:
                                        toolStripButtonSave_Click(vm, null);
                                        break;
                                    case VmAction.Pause:
                                        toolStripButtonPause_Click(vm, null);
                                        break;
                                    case VmAction.Reset:
                                        toolStripButtonReset_Click(vm, null);
                                        break;
                                    case VmAction.Resume:
                                        toolStripButtonResume_Click(vm, null);
                                        break;
                                    case VmAction.Checkpoint:
                                        toolStripButtonSnapshot_Click(vm, null);
                                        break;
                                    case VmAction.Revert:
                                        toolStripButtonRevert_Click(vm, null);
                                        break;
                                    case VmAction.Rename:
                                        toolStripButtonRenameVM_Click(vm, null);
                                        break;
                                    case VmAction.Delete:
                                        toolStripButtonDeleteVM_Click(vm, null);
                                        break;
                                    case VmAction.DeleteSavedState:
                                        toolStripButtonDeleteSavedState_Click(vm, null);
                                        break;
                                    case VmAction.Edit:
                                        toolStripButtonEditVM_Click(vm, null);
                                        break;
                                    case VmAction.ConnectViaRdp:
                                        toolStripMenuItemConnectViaRdp_Click(vm, null);
                                        break;
                                }
                            }
                        }
                        break;

                    case "VmContextMenu":
                        {
                            // Uses "as" rather than a cast, so a context of any other type is
                            // ignored silently instead of reaching the outer catch.
                            var context1 = context as Tuple<VMInfo, Point>;
                            if (null != context1)
                            {
                                var vm = context1.Item1;
                                var state = new VmCommandState();
                                // Menu item states are worked out for this one VM before the menu
                                // is updated and shown, so only the commands valid for its current
                                // state are offered.
                                UpdateMenuState(state, vm);
                                UpdateMenu(state);
                                // The Tag carries the target VM list for the menu's click
                                // handlers, wrapped in a one-item list to match the multi-select
                                // shape.
                                contextMenuStripVM.Tag = new List<VMInfo> { vm };
                                contextMenuStripVM.Show(context1.Item2);
                            }
                        }
                        // Returns at once; the menu stays open after this method has finished, and
                        // its clicks are handled elsewhere.
                        return null;
                }
            }
            catch (Exception ex)
            {
                // Reached by errors no case caught: failed service checks, wrong context types,
                // form construction errors and failures in the RDP lookup.
                Log.Error(ex);
                ShowMessageBox($"Process action '{actionName}' failed. {ex.Message}",
                    ProductInfo.GetProductName(),
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

            // Reached after every break and after a caught exception: nothing to give back.
            return null;
        }
    }
}
