using System;
using System.IO;
using System.Runtime.InteropServices;
using LorreTro.VirtualFirewall;

namespace Anti
{
    /// <summary>
    /// The engine object the scanners hold (72 bytes of native memory, made by
    /// UnsafeNativeMethods): at offset 4 the function through which it hands its log lines to its
    /// owner (an AddLogStringDelegate), at offset 16 the SAVI engine it drives.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 72)]
    public unsafe struct CAntivir
    {
        [FieldOffset(4)]
        public IntPtr LogCallback;

        [FieldOffset(16)]
        public IntPtr Savi;

        /// <summary>
        /// Sweeps one stream; each threat found is logged through the callback. Returns the number
        /// of threats.
        /// </summary>
        public static int SweepStream(CAntivir* self, string name, Stream stream)
        {
            var savi = (SAVI.Savi)GCHandle.FromIntPtr(self->Savi).Target;
            var results = savi.SweepStream(name, stream);
            foreach (var result in results)
            {
                Log(self, string.Format("Threat {0} found in {1}.", result.VirusName, name) + Environment.NewLine);
            }
            return results.Count;
        }

        private static void Log(CAntivir* self, string text)
        {
            if (self->LogCallback == IntPtr.Zero) return;
            var callback = Marshal.GetDelegateForFunctionPointer<AddLogStringDelegate>(self->LogCallback);
            fixed (char* chars = text)
            {
                callback(chars);
            }
        }
    }
}

namespace LorreTro.VirtualFirewall
{
    /// <summary>
    /// The native operators new and delete, and the engine object's constructor and destructor.
    /// </summary>
    internal static unsafe class UnsafeNativeMethods
    {
        internal static void* @new(uint size)
        {
            return (void*)Marshal.AllocHGlobal((int)size);
        }

        internal static void delete(void* pointer)
        {
            Marshal.FreeHGlobal((IntPtr)pointer);
        }

        /// <summary>Loads the SAVI engine into the object; throws when its virus data does not load.</summary>
        internal static Anti.CAntivir* ConstructAntivir(Anti.CAntivir* item)
        {
            *item = default(Anti.CAntivir);
            var savi = new SAVI.Savi();
            int hr = savi.Initialise();
            if (hr != SAVI.Savi.SOPHOS_S_OK)
            {
                throw new COMException("SAVI could not be initialised.", hr);
            }
            item->Savi = GCHandle.ToIntPtr(GCHandle.Alloc(savi));
            return item;
        }

        internal static void DestructAntivir(Anti.CAntivir* item)
        {
            if (item->Savi == IntPtr.Zero) return;
            var handle = GCHandle.FromIntPtr(item->Savi);
            ((SAVI.Savi)handle.Target).Terminate();
            handle.Free();
            item->Savi = IntPtr.Zero;
        }
    }
}
