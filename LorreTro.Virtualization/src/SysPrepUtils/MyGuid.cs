using System;

namespace LorreTro.Virtualization.SysPrepUtils
{
    /// <summary>
    ///  Defines a GUID-like layout with conversions between
    ///  integer values and GUIDs.
    /// </summary>
    internal struct MyGuid
    {
        public const int Length = 16;

        public int Data1;
        public short Data2;
        public short Data3;
        public byte[] Data4;

        /// <summary>
        /// The fields follow the Guid.ToByteArray layout: Data1 from bytes 0-3, Data2 from 4-5,
        /// Data3 from 6-7 and Data4 from 8-15, so ToGuid rebuilds the same Guid.
        /// </summary>
        public MyGuid(Guid g)
        {
            byte[] b = g.ToByteArray();
            Data1 = BitConverter.ToInt32(b, 0);
            Data2 = BitConverter.ToInt16(b, 4);
            Data3 = BitConverter.ToInt16(b, 6);
            Data4 = new byte[8];
            Buffer.BlockCopy(b, 8, Data4, 0, 8);
        }

        /// <summary>
        /// g1 is used unless it is Guid.Empty, in which case g2 is used.
        /// </summary>
        public MyGuid(Guid g1, Guid g2)
            : this((Guid.Empty != g1) ? g1 : g2)
        {
        }

        public MyGuid(long value)
            : this(ToGuid((ulong)value))
        {
        }

        public MyGuid(ulong value)
            : this(ToGuid(value))
        {
        }

        /// <summary>
        /// The int is cast to uint, not widened to long. So -1 becomes 0xFFFFFFFF in the first four
        /// bytes, and ToInt64 later yields 4294967295, not -1.
        /// </summary>
        public MyGuid(int value)
            : this(ToGuid((uint)value))
        {
        }

        public MyGuid(uint value)
            : this(ToGuid(value))
        {
        }

        #region Serialization functions

        public static Guid ToGuid(long value)
        {
            return ToGuid((ulong)value);
        }

        public static Guid ToGuid(ulong value)
        {
            // The value's bytes fill the first 8 in BitConverter order and bytes 8 to 15 stay
            // zero. For example, 1 gives 00000001-0000-0000-0000-000000000000.
            byte[] custom = new byte[MyGuid.Length];
            Array.Copy(BitConverter.GetBytes(value), custom, 8);
            return new Guid(custom);
        }

        public static Guid ToGuid(int value)
        {
            return ToGuid((uint)value);
        }

        public static Guid ToGuid(uint value)
        {
            byte[] custom = new byte[MyGuid.Length];
            Array.Copy(BitConverter.GetBytes(value), custom, 4);
            return new Guid(custom);
        }

        /// <summary>
        /// default(MyGuid) has a null Data4, which makes the Guid constructor throw.
        /// </summary>
        public Guid ToGuid()
        {
            return new Guid(Data1, Data2, Data3, Data4);
        }

        public long ToInt64()
        {
            return ToInt64(ToGuid());
        }

        /// <summary>
        /// Reads only the first 8 bytes, so it inverts ToGuid(long) but drops bytes 8 to 15 of any
        /// other Guid.
        /// </summary>
        public static long ToInt64(Guid guid)
        {
            byte[] data = guid.ToByteArray();
            return BitConverter.ToInt64(data, 0);
        }

        public ulong ToUInt64()
        {
            return ToUInt64(ToGuid());
        }

        public static ulong ToUInt64(Guid guid)
        {
            byte[] data = guid.ToByteArray();
            return BitConverter.ToUInt64(data, 0);
        }

        #endregion Serialization functions

        #region GUID representation

        public override string ToString()
        {
            return ToGuid().ToString();
        }

        public string ToString(string format)
        {
            return ToGuid().ToString(format);
        }
        #endregion Guid representation
    }
}
