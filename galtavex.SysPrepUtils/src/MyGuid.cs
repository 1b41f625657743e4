using System;

namespace LorreTro.SysPrepUtils
{
    internal struct MyGuid
    {
        public const int Length = 16;

        public int Data1;
        public short Data2;
        public short Data3;
        public byte[] Data4;


        public MyGuid(Guid g)
        {
            // Guid byte order puts Data1, Data2 and Data3 little-endian, so they read back
            // unchanged with BitConverter on little-endian hosts.
            byte[] bytes = g.ToByteArray();
            Data1 = BitConverter.ToInt32(bytes, 0);
            Data2 = BitConverter.ToInt16(bytes, 4);
            Data3 = BitConverter.ToInt16(bytes, 6);
            Data4 = new byte[8];
            Buffer.BlockCopy(bytes, 8, Data4, 0, 8);
        }

        /// <summary>
        /// Uses g2 only when g1 is Guid.Empty.
        /// </summary>
        public MyGuid(Guid g1, Guid g2)
            : this(Guid.Empty != g1 ? g1 : g2)
        {
        }

        /// <summary>
        /// The cast keeps the bit pattern, so -1 maps to the same Guid as ulong.MaxValue.
        /// </summary>
        public MyGuid(long value)
            : this(ToGuid((ulong)value))
        {
        }

        public MyGuid(ulong value)
            : this(ToGuid(value))
        {
        }

        public MyGuid(int value)
            : this(ToGuid((uint)value))
        {
        }

        public MyGuid(uint value)
            : this(ToGuid(value))
        {
        }

       
        public static Guid ToGuid(long value)
        {
            return ToGuid((ulong)value);
        }

        public static Guid ToGuid(ulong value)
        {
            var bytes = new byte[Length];
            // The value fills the first 8 bytes and the rest stay zero; for example, 1 gives
            // 00000001-0000-0000-0000-000000000000 on little-endian hosts.
            Array.Copy(BitConverter.GetBytes(value), bytes, 8);
            return new Guid(bytes);
        }

        public static Guid ToGuid(int value)
        {
            return ToGuid((uint) value);
        }

        public static Guid ToGuid(uint value)
        {
            var bytes = new byte[Length];
            // Only the first 4 bytes are set, so the value lands entirely in Data1.
            Array.Copy(BitConverter.GetBytes(value), bytes, 4);
            return new Guid(bytes);
        }

        public Guid ToGuid()
        {
            return new Guid(Data1, Data2, Data3, Data4);
        }

        public long ToInt64()
        {
            return ToInt64(ToGuid());
        }

        public static long ToInt64(Guid guid)
        {
            // Reads only the first 8 bytes; the last 8 are ignored, so distinct Guids can map to
            // the same number.
            return BitConverter.ToInt64(guid.ToByteArray(), 0);
        }

        public ulong ToUInt64()
        {
            return ToUInt64(ToGuid());
        }

        public static ulong ToUInt64(Guid guid)
        {
            return BitConverter.ToUInt64(guid.ToByteArray(), 0);
        }
        
        public override string ToString()
        {
            return ToGuid().ToString();
        }

        public string ToString(string format)
        {
            return ToGuid().ToString(format);
        }
    }
}
