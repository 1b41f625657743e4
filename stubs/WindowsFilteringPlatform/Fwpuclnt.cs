// Stands in for the Windows Filtering Platform management API (fwpuclnt.dll, the Fwpm*0 functions
// of the Base Filtering Engine) that the virtual firewall engine (LorreTro.VirtualFirewall) calls.
// This machine has no WFP: the stand-in is one in-memory engine for the process, this machine's,
// whatever server is named. It keeps the open sessions, the providers and the filters; a filter
// gets the next run-time id, and the filters of a dynamic session go when that session closes.
// Calls return the Win32 / FWP_E codes the real functions return. No packet is filtered and nothing
// outlives the process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsFilteringPlatform
{
    public class FWPM_SESSION0
    {
        public uint flags;
    }

    public class FWPM_PROVIDER0
    {
        public Guid providerKey;
        public string name;
        public string description;
        public uint flags;
    }

    public class FWPM_FILTER0
    {
        public string name;
        public string description;
        public Guid layerKey;
        public ulong weight;
        public uint actionType;
        /// <summary>Data for the provider's own use (FWP_BYTE_BLOB).</summary>
        public byte[] providerData;
        public ulong filterId;
    }

    public static unsafe class Fwpuclnt
    {
        public const uint RPC_C_AUTHN_WINNT = 10;
        public const uint FWPM_SESSION_FLAG_DYNAMIC = 0x00000001;
        public const uint FWPM_PROVIDER_FLAG_PERSISTENT = 0x00000001;
        public const uint FWP_ACTION_BLOCK = 0x00001001;
        public const uint FWP_ACTION_PERMIT = 0x00001002;

        public const uint ERROR_SUCCESS = 0;
        public const uint ERROR_INVALID_HANDLE = 6;
        public const uint FWP_E_FILTER_NOT_FOUND = 0x80320003;
        public const uint FWP_E_PROVIDER_NOT_FOUND = 0x80320005;
        public const uint FWP_E_ALREADY_EXISTS = 0x80320009;

        private static readonly object sync = new object();
        // Open sessions: handle -> dynamic.
        private static readonly Dictionary<long, bool> sessions = new Dictionary<long, bool>();
        private static readonly Dictionary<Guid, FWPM_PROVIDER0> providers = new Dictionary<Guid, FWPM_PROVIDER0>();
        // Filters by id, with the session that added them.
        private static readonly Dictionary<ulong, KeyValuePair<long, FWPM_FILTER0>> filters = new Dictionary<ulong, KeyValuePair<long, FWPM_FILTER0>>();
        private static long lastHandle;
        private static ulong lastFilterId;

        public static uint FwpmEngineOpen0(ushort* serverName, uint authnService, void* authIdentity, FWPM_SESSION0 session, void** engineHandle)
        {
            lock (sync)
            {
                long handle = ++lastHandle;
                sessions[handle] = session != null && (session.flags & FWPM_SESSION_FLAG_DYNAMIC) != 0;
                *engineHandle = (void*)handle;
                return ERROR_SUCCESS;
            }
        }

        public static uint FwpmEngineClose0(void* engineHandle)
        {
            lock (sync)
            {
                long handle = (long)engineHandle;
                bool dynamic;
                if (!sessions.TryGetValue(handle, out dynamic))
                    return ERROR_INVALID_HANDLE;
                sessions.Remove(handle);
                if (dynamic)
                {
                    foreach (ulong id in filters.Where(f => f.Value.Key == handle).Select(f => f.Key).ToList())
                        filters.Remove(id);
                }
                return ERROR_SUCCESS;
            }
        }

        public static uint FwpmProviderAdd0(void* engineHandle, FWPM_PROVIDER0 provider, void* sd)
        {
            lock (sync)
            {
                if (!sessions.ContainsKey((long)engineHandle))
                    return ERROR_INVALID_HANDLE;
                if (providers.ContainsKey(provider.providerKey))
                    return FWP_E_ALREADY_EXISTS;
                providers.Add(provider.providerKey, provider);
                return ERROR_SUCCESS;
            }
        }

        public static uint FwpmProviderDeleteByKey0(void* engineHandle, Guid* key)
        {
            lock (sync)
            {
                if (!sessions.ContainsKey((long)engineHandle))
                    return ERROR_INVALID_HANDLE;
                return providers.Remove(*key) ? ERROR_SUCCESS : FWP_E_PROVIDER_NOT_FOUND;
            }
        }

        public static uint FwpmFilterAdd0(void* engineHandle, FWPM_FILTER0 filter, void* sd, ulong* id)
        {
            lock (sync)
            {
                long handle = (long)engineHandle;
                if (!sessions.ContainsKey(handle))
                    return ERROR_INVALID_HANDLE;
                filter.filterId = ++lastFilterId;
                filters.Add(filter.filterId, new KeyValuePair<long, FWPM_FILTER0>(handle, filter));
                if (id != null)
                    *id = filter.filterId;
                return ERROR_SUCCESS;
            }
        }

        public static uint FwpmFilterDeleteById0(void* engineHandle, ulong id)
        {
            lock (sync)
            {
                if (!sessions.ContainsKey((long)engineHandle))
                    return ERROR_INVALID_HANDLE;
                return filters.Remove(id) ? ERROR_SUCCESS : FWP_E_FILTER_NOT_FOUND;
            }
        }
    }
}
