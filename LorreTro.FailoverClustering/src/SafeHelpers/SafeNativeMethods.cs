using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace LorreTro.FailoverClustering.SafeHelpers
{
    /// <summary>
    /// The failover cluster API (clusapi.dll) as Windows has it, for the moves of clusters older
    /// than Windows Server 2012, which have no MSCluster_ResourceGroup.MoveToNewNodeParams. Only
    /// called on such clusters; elsewhere (and on a machine without the DLL) nothing loads it.
    /// </summary>
    internal static class SafeNativeMethods
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_IO_PENDING = 997;

        [DllImport("clusapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeHCluster OpenClusterEx(string lpszClusterName, uint desiredAccess, out uint grantedAccess);

        [DllImport("clusapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseCluster(IntPtr hCluster);

        [DllImport("clusapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeHClusterNode OpenClusterNode(SafeHCluster hCluster, string lpszNodeName);

        [DllImport("clusapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseClusterNode(IntPtr hNode);

        [DllImport("clusapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeHClusterGroup OpenClusterGroup(SafeHCluster hCluster, string lpszGroupName);

        [DllImport("clusapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseClusterGroup(IntPtr hGroup);

        [DllImport("clusapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeHClusterResource OpenClusterResource(SafeHCluster hCluster, string lpszResourceName);

        [DllImport("clusapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseClusterResource(IntPtr hResource);

        /// <summary>
        /// ERROR_SUCCESS, ERROR_IO_PENDING (the move goes on in the background) or an error.
        /// </summary>
        [DllImport("clusapi.dll", SetLastError = true)]
        public static extern uint MoveClusterGroup(SafeHClusterGroup hGroup, SafeHClusterNode hDestinationNode);

        [DllImport("clusapi.dll", SetLastError = true)]
        public static extern uint ClusterResourceControl(SafeHClusterResource hResource, SafeHClusterNode hHostNode, uint dwControlCode,
            IntPtr lpInBuffer, uint cbInBufferSize, IntPtr lpOutBuffer, uint cbOutBufferSize, out uint lpBytesReturned);

        public static class ClusterMacros
        {
            /// <summary>
            /// The size rounded up to a whole number of 4-byte words (ALIGN_CLUSPROP).
            /// </summary>
            public static int AlignClusProp(int count)
            {
                return (count + 3) & ~3;
            }
        }

        /// <summary>
        /// Native memory holding a value passed to the cluster API, freed on Dispose.
        /// </summary>
        public sealed class UnmanagedBuffer : IDisposable
        {
            private UnmanagedBuffer(IntPtr pointer, int size)
            {
                Pointer = pointer;
                Size = size;
            }

            public IntPtr Pointer { get; private set; }
            public int Size { get; }

            /// <summary>
            /// The text as a zero-terminated UTF-16 string.
            /// </summary>
            public static UnmanagedBuffer Create(string text)
            {
                return new UnmanagedBuffer(Marshal.StringToHGlobalUni(text), (text.Length + 1) * 2);
            }

            public void Dispose()
            {
                if (Pointer == IntPtr.Zero)
                    return;
                Marshal.FreeHGlobal(Pointer);
                Pointer = IntPtr.Zero;
            }
        }
    }

    internal sealed class SafeHCluster : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeHCluster() : base(true)
        {
        }

        protected override bool ReleaseHandle() => SafeNativeMethods.CloseCluster(handle);
    }

    /// <summary>
    /// A node of a cluster; the one made with new stands for no node (the cluster chooses).
    /// </summary>
    internal sealed class SafeHClusterNode : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeHClusterNode() : base(true)
        {
        }

        protected override bool ReleaseHandle() => SafeNativeMethods.CloseClusterNode(handle);
    }

    internal sealed class SafeHClusterGroup : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeHClusterGroup() : base(true)
        {
        }

        protected override bool ReleaseHandle() => SafeNativeMethods.CloseClusterGroup(handle);
    }

    internal sealed class SafeHClusterResource : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeHClusterResource() : base(true)
        {
        }

        protected override bool ReleaseHandle() => SafeNativeMethods.CloseClusterResource(handle);
    }
}
