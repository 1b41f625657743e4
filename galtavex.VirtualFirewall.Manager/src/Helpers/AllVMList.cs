/*
 * Keeps an in-memory map from each Hyper-V host object to the list of VM objects last reported for
 * it, and answers lookups by host or by VM id across hosts. Every method takes one static lock, so
 * all instances share a single critical section. UpdateVMList replaces a host's whole list and
 * strips those VM ids from every other host, so a VM that moved appears only under its newest
 * host; the other methods edit one host's list in place or copy lists out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorreTro.VirtualFirewall.Helpers
{
    internal class AllVMList
    {
        /// <summary>
        /// A host key may map to null; every reader skips such entries.
        /// </summary>
        private Dictionary<HyperVInformationEx, List<VMInformationEx>> dictVM
            = new Dictionary<HyperVInformationEx, List<VMInformationEx>>();

        private static object syncAllVMList = new object();

        public void UpdateVMList(HyperVInformationEx hvInfo, List<VMInformationEx> vmList)
        {
            lock (AllVMList.syncAllVMList)
            {
                // Nulling this host first adds the key if it is new and makes the loop skip the
                // host's own list, so passing the list object already stored here does not empty
                // it through RemoveAll.
                this.dictVM[hvInfo] = null;

                foreach (Guid id in vmList.Select(vm => vm.Id))
                {
                    foreach (var hostInfo in this.dictVM.Keys)
                    {
                        if (this.dictVM[hostInfo] != null)
                        {
                            this.dictVM[hostInfo].RemoveAll(vm => vm.Id == id);
                        }
                    }
                }

                this.dictVM[hvInfo] = vmList;
            }
        }

        public void UpdateVMInfo(HyperVInformationEx hvInfo, VMInformationEx vmInfo)
        {
            lock (AllVMList.syncAllVMList)
            {
                List<VMInformationEx> vmList;
                this.dictVM.TryGetValue(hvInfo, out vmList);
                // When the host has no list, vmInfo is not stored and the host's entry ends up
                // present with a null value.
                if (vmList != null)
                {
                    VMInformationEx vm = vmList.FirstOrDefault(it => it.Id == vmInfo.Id);
                    if (vm != null)
                    {
                        vm.UpdateFrom(vmInfo);
                    }
                    else
                    {
                        vmList.Add(vmInfo);
                    }
                }
                this.dictVM[hvInfo] = vmList;
            }
        }

        public void RemoveVM(HyperVInformationEx hvInfo, VMInformationEx vmInfo)
        {
            lock (AllVMList.syncAllVMList)
            {
                List<VMInformationEx> vmList;
                this.dictVM.TryGetValue(hvInfo, out vmList);
                if (vmList != null)
                {
                    vmList.RemoveAll(vm => vm.Id == vmInfo.Id);
                }
            }
        }

        public void RemoveHost(HyperVInformationEx hvInfo)
        {
            lock (AllVMList.syncAllVMList)
            {
                if (this.dictVM.ContainsKey(hvInfo))
                {
                    this.dictVM.Remove(hvInfo);
                }
            }
        }

        public VMInformationEx FindVMById(Guid id)
        {
            lock (AllVMList.syncAllVMList)
            {
                // Returns the first match found while enumerating hosts, or null when no list
                // holds the id.
                VMInformationEx VMInfo = null;
                foreach (var hvInfo in this.dictVM.Keys)
                {
                    var lVMInfo = this.dictVM[hvInfo];
                    if (lVMInfo == null) continue;
                    VMInfo = lVMInfo.FirstOrDefault(vm => vm.Id == id);
                    if (VMInfo != null) break;
                }
                return VMInfo;
            }
        }

        public List<VMInformationEx> GetVMList(HyperVInformationEx hvInfo)
        {
            // A new list lets callers enumerate outside the lock, but its entries are the stored
            // objects, so UpdateFrom changes show through them. An unknown host gives an empty
            // list, not null.
            List<VMInformationEx> vmList = new List<VMInformationEx>();
            lock (AllVMList.syncAllVMList)
            {
                if (this.dictVM.ContainsKey(hvInfo) && this.dictVM[hvInfo] != null)
                {
                    foreach (var vmInfo in this.dictVM[hvInfo])
                    {
                        vmList.Add(vmInfo);
                    }
                }
            }
            return vmList;
        }

        public List<VMInformationEx> GetAllVMList()
        {
            List<VMInformationEx> vmList = new List<VMInformationEx>();
            lock (AllVMList.syncAllVMList)
            {
                foreach (var hostInfo in this.dictVM.Keys)
                {
                    if (this.dictVM[hostInfo] == null) continue;
                    foreach (var vmInfo in this.dictVM[hostInfo])
                    {
                        vmList.Add(vmInfo);
                    }
                }
            }
            return vmList;
        }
    }
}
