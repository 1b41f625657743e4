/*
 * Holds a virtual machine's state as bit flags from VMStates packed in one int. The monitoring and
 * antivirus-check bits are exposed as boolean properties. The object writes itself as a versioned
 * binary record through the Encode and Decode helpers of EncodedObjectBase, and the same int is
 * its only DataContract member.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LorreTro.CommonHelpers.CommonData {
    [DataContract(IsReference = true)]
    public class VMState : EncodedObjectBase<VMState>, ICloneable {

        /// <summary>
        /// Written as the first byte of each record; FromByteArray accepts only version 1.
        /// </summary>
        const Byte CurrentVersion = 1;

        /// <summary>
        /// A VM with no flag set: not monitored, no antivirus check.
        /// </summary>
        public const int Normal = (int)VMStates.UnknownState;

        [DataMember]
        private int
            _vmState;

        public VMState(int vmState)
        {
            _vmState = vmState;
        }

        public VMState()
        {
            _vmState = 0;
        }

        public bool IsChecked(VMStates checkState)
        {
            return IsChecked(_vmState, checkState);
        }

        /// <summary>
        /// True when any bit of checkState is set in state, so a mask combining several flags
        /// passes if just one of them is on.
        /// </summary>
        public static bool IsChecked(int state, VMStates checkState)
        {
            return (state & (int)checkState) != 0;
        }

        public bool IsMonitored
        {
            get
            {
                return IsChecked(_vmState, VMStates.MonitoringState);
            }
            set
            {
                // Setting or clearing touches only the monitoring bit; every other flag in
                // _vmState keeps its value.
                if (value)
                {
                    _vmState |= (int) VMStates.MonitoringState;
                }
                else
                {
                    _vmState &= ~((int)VMStates.MonitoringState);
                }
            }
        }

        public bool AVCheckEnabled
        {
            get
            {
                return IsChecked(_vmState, VMStates.AVCheckState);
            }
            set
            {
                if (value)
                {
                    _vmState |= (int) VMStates.AVCheckState;
                }
                else
                {
                    _vmState &= ~((int)VMStates.AVCheckState);
                }
            }
        }

        #region Serializing

        public override int GetSerializedSize()
        {
            // One version byte plus the four-byte flag int, 5 bytes in all, matching what
            // SerializeToBinary writes.
            return 1 + 4;
        }

        public override int SerializeToBinary(Byte[] binaryData, int offset)
        {
            int curOffset = offset;

            curOffset += Encode(CurrentVersion, binaryData, curOffset);
            curOffset += Encode(_vmState, binaryData, curOffset);
            // Returns the bytes written, 5, so a caller can move its own offset past this record.
            return (curOffset - offset);
        }

        public override int FromByteArray(byte[] binData, int offset)
        {
            int curOffset = offset;

            byte version = 0;
            curOffset += DecodeByte(binData, curOffset, out version);

            switch (version)
            {
                case 1:
                    curOffset += DeserializeVersion1(binData, curOffset);
                    break;
                default:
                    // Any version byte other than 1 throws, and _vmState is left unchanged.
                    throw new InvalidCastException("Invalid VMState version or format");
            }

            return (curOffset - offset);
        }

        private int DeserializeVersion1(byte[] binData, int offset)
        {
            int curOffset = offset;

            int vmState;
            curOffset += DecodeInt32(binData, curOffset, out vmState);
            _vmState = vmState;

            return (curOffset - offset);
        }

        #endregion //Serializing

        public object Clone()
        {
            // A new instance with the same flag value; later changes to either copy do not affect
            // the other.
            return new VMState(_vmState);
        }

    }

}
