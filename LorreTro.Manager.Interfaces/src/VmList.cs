/*
 * Holds the VMs listed for one host, or the exception raised while listing them, and guards every
 * access to the stored list with one lock object. Reads return a fresh copy, cut to LimitCount
 * when it is zero or more; both constructors set it to -1, meaning no limit. The Real members
 * ignore the limit. Sort reorders the stored list in place, so it changes what later reads return.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorreTro.Manager.Interfaces
{
    public class VmList
    {
        private readonly IList<VMInfo> _vmInfoList = new List<VMInfo>();
        private readonly object _syncVmList = new object();

        /// <summary>
        /// The field initializer's empty list is kept, so reads on an error result give empty lists
        /// and a count of 0.
        /// </summary>
        public VmList(Host host, Exception ex)
        {
            Host = host;
            Error = ex;
            LimitCount = -1;
        }

        public VmList(Host host, IList<VMInfo> vmInfoList)
        {
            Host = host;
            _vmInfoList = vmInfoList;
            LimitCount = -1;
        }

        public Host Host { get; }

        public IReadOnlyList<VMInfo> VmInfoList => GetVmInfoList(LimitCount);

        public IReadOnlyList<VMInfo> RealVmInfoList => GetVmInfoList(-1);

        /// <summary>
        /// Example: five stored VMs with a limit of 2 give the first two; with -1 all five are
        /// copied.
        /// </summary>
        private IReadOnlyList<VMInfo> GetVmInfoList(int limitCount)
        {
            lock (_syncVmList)
            {
                if (_vmInfoList == null)
                {
                    return new List<VMInfo>();
                }

                if (limitCount >= 0)
                {
                    return _vmInfoList.Take(limitCount).ToList();
                }

                var res = new List<VMInfo>(_vmInfoList.Count);
                res.AddRange(_vmInfoList);
                return res;
            }
        }

        public Exception Error { get; }

        public int LimitCount { get; set; }

        public int RealVmCount
        {
            get
            {
                lock (_syncVmList)
                {
                    return _vmInfoList?.Count ?? 0;
                }
            }
        }


        public void Sort()
        {
            lock (_syncVmList)
            {
                ((List<VMInfo>)_vmInfoList).Sort(VMInfo.VmSortComparerByName);
            }
        }

        public bool IsEqualList(VmList otherVmList)
        {
            lock (_syncVmList)
            {
                lock (otherVmList._syncVmList)
                {
                    return _vmInfoList.SequenceEqual(otherVmList._vmInfoList, VMInfo.VmEqualComparer);
                }
            }
        }

    }
}
