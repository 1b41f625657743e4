using System;
using System.Collections.Generic;
using LorreTro.CommonHelpers.CommonData;
using WindowsFilteringPlatform;

namespace LorreTro.VirtualFirewall
{
    /// <summary>
    /// The filter half: the firewall's provider, the engine session and one WFP filter per rule and
    /// direction of a machine, carrying the rule's binary form for the firewall's own use.
    /// </summary>
    unsafe internal partial class FilterManager
    {
        private static readonly Guid ProviderKey = new Guid("6F1D5A2C-3B47-4E8A-9C0D-71E2B4F85A93");

        // Traffic from a machine enters the virtual switch; traffic to it leaves the switch.
        private static readonly Guid FWPM_LAYER_INGRESS_VSWITCH_ETHERNET = new Guid("7D98577A-9A87-41EC-9718-7CF589C9F32D");
        private static readonly Guid FWPM_LAYER_EGRESS_VSWITCH_ETHERNET = new Guid("86C872B0-76FA-4B79-93A4-0750530AE292");

        public bool RegisterProvider()
        {
            void* engineHandle = null;
            uint result = NativeMethods.FwpmEngineOpen0(ServerName, Fwpuclnt.RPC_C_AUTHN_WINNT, null, new FWPM_SESSION0(), &engineHandle);
            if (result == Fwpuclnt.ERROR_SUCCESS)
            {
                FWPM_PROVIDER0 provider = new FWPM_PROVIDER0
                {
                    providerKey = ProviderKey,
                    name = "Virtual Firewall",
                    description = "Virtual Firewall filters of Hyper-V virtual machines",
                    flags = Fwpuclnt.FWPM_PROVIDER_FLAG_PERSISTENT
                };
                result = NativeMethods.FwpmProviderAdd0(engineHandle, provider, null);
                NativeMethods.FwpmEngineClose0(engineHandle);
            }

            // A provider left by an earlier install is kept.
            if (result != Fwpuclnt.ERROR_SUCCESS && result != Fwpuclnt.FWP_E_ALREADY_EXISTS)
            {
                TraceError(string.Format("RegisterProvider failed: 0x{0:X8}", result));
                return false;
            }
            return true;
        }

        public bool UnregisterProvider()
        {
            void* engineHandle = null;
            uint result = NativeMethods.FwpmEngineOpen0(ServerName, Fwpuclnt.RPC_C_AUTHN_WINNT, null, new FWPM_SESSION0(), &engineHandle);
            if (result == Fwpuclnt.ERROR_SUCCESS)
            {
                Guid key = ProviderKey;
                result = NativeMethods.FwpmProviderDeleteByKey0(engineHandle, &key);
                NativeMethods.FwpmEngineClose0(engineHandle);
            }

            if (result != Fwpuclnt.ERROR_SUCCESS && result != Fwpuclnt.FWP_E_PROVIDER_NOT_FOUND)
            {
                TraceError(string.Format("UnregisterProvider failed: 0x{0:X8}", result));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the session the filters are added in; in a dynamic one they go when it closes.
        /// </summary>
        private bool InitWPFEngine(bool dynamicSession)
        {
            CloseWFPEngine();

            FWPM_SESSION0 session = new FWPM_SESSION0 { flags = dynamicSession ? Fwpuclnt.FWPM_SESSION_FLAG_DYNAMIC : 0 };
            void* engineHandle = null;
            uint result = NativeMethods.FwpmEngineOpen0(ServerName, Fwpuclnt.RPC_C_AUTHN_WINNT, null, session, &engineHandle);
            if (result != Fwpuclnt.ERROR_SUCCESS)
            {
                TraceError(string.Format("FwpmEngineOpen0 failed: 0x{0:X8}", result));
                return false;
            }
            m_FWPEngineHandle = engineHandle;
            return true;
        }

        private void ClearFilters()
        {
            foreach (Guid vmId in GetAllVMFilters().Keys)
            {
                RemoveVMFilters(vmId);
            }
        }

        private void RemoveVMFilters(Guid vmId)
        {
            foreach (ulong filterId in GetFiltersIDs(vmId))
            {
                NativeMethods.FwpmFilterDeleteById0(m_FWPEngineHandle, filterId);
            }
            RemoveFiltersFromList(vmId);
        }

        /// <summary>
        /// Replaces the machine's filters by those of the given rules; the first rule weighs most.
        /// </summary>
        public bool UpdateVMPolicy(Guid vmId, List<Rule> rules)
        {
            RemoveVMFilters(vmId);

            bool success = true;
            ulong weight = (ulong)rules.Count;
            foreach (Rule rule in rules)
            {
                byte[] ruleData = new byte[rule.GetSerializedSize()];
                rule.SerializeToBinary(ruleData, 0);

                foreach (Guid layerKey in GetLayers(rule.Direction))
                {
                    FWPM_FILTER0 filter = new FWPM_FILTER0
                    {
                        name = rule.Name,
                        description = rule.Description,
                        layerKey = layerKey,
                        weight = weight,
                        actionType = rule.Action == RuleAction.Block ? Fwpuclnt.FWP_ACTION_BLOCK : Fwpuclnt.FWP_ACTION_PERMIT,
                        providerData = ruleData
                    };
                    ulong filterId;
                    uint result = NativeMethods.FwpmFilterAdd0(m_FWPEngineHandle, filter, null, &filterId);
                    if (result == Fwpuclnt.ERROR_SUCCESS)
                    {
                        AddFilterToList(vmId, filterId);
                    }
                    else
                    {
                        TraceError(string.Format("FwpmFilterAdd0 failed for rule {0}: 0x{1:X8}", rule.Id, result));
                        success = false;
                    }
                }
                weight--;
            }
            return success;
        }

        private static IEnumerable<Guid> GetLayers(TrafficDirection direction)
        {
            if (direction == TrafficDirection.Inbound || direction == TrafficDirection.Any)
            {
                yield return FWPM_LAYER_EGRESS_VSWITCH_ETHERNET;
            }
            if (direction == TrafficDirection.Outbound || direction == TrafficDirection.Any)
            {
                yield return FWPM_LAYER_INGRESS_VSWITCH_ETHERNET;
            }
        }

        private void TraceError(string message)
        {
            fixed (char* pszMessage = message)
            {
                TraceError((ushort*)pszMessage);
            }
        }
    }
}
