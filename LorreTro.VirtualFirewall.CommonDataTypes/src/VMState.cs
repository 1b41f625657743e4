using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [DataContractAttribute( IsReference = true )]
    public class VMState : EncodedObjectBase<VMState>, ICloneable
    {
        /// <summary>
        /// Written first so readers can choose a layout. Only version 1 is accepted when reading.
        /// </summary>
        private const byte CurrentVersion = 1;
        
        /// <summary>
        /// Bit set of VMStates values. Other bits pass through untouched.
        /// </summary>
        [DataMemberAttribute]
        private int _vmState;


        /// <summary>
        /// VM state constructor
        /// </summary>
        /// <param name="vmState">Initializing VM state</param>
        public VMState( int vmState )
        {
            _vmState = vmState;
        }

        /// <summary>
        /// VM state constructor. Sets all flags to false.
        /// </summary>
        public VMState()
        {
            // UnknownState is 0, so no flags are set.
            _vmState = (int)VMStates.UnknownState;
        }

        /// <summary>
        /// Checks does the VM State is set
        /// </summary>
        /// <param name="checkState">VMStates to check</param>
        /// <returns>true if VMStates is set</returns>
        public bool IsChecked( VMStates checkState )
        {
            return ( IsChecked( _vmState, checkState ) );
        }

        /// <summary>
        /// Checks does the VM State is set
        /// </summary>
        /// <param name="state">State to check</param>
        /// <param name="checkState">VM state to check</param>
        /// <returns>true if VM state is set</returns>
        public static bool IsChecked( int state, VMStates checkState )
        {
            // Nonzero test on the masked bits. Passing UnknownState (0) always gives false.
            return ( state & (int)checkState ) != 0;
        }

        /// <summary>
        /// Is monitored
        /// </summary>
        public bool IsMonitored
        {
            get
            {
                return IsChecked( _vmState, VMStates.MonitoringState );
            }
            set
            {
                // Sets or clears only the monitoring bit. The antivirus bit and any other bits are
                // kept.
                if ( value ) 
                    _vmState |= (int)VMStates.MonitoringState;
                else 
                    _vmState &= ~(int)VMStates.MonitoringState;
            }
        }

        /// <summary>
        /// Antivirus enabled state
        /// </summary>
        public bool AVCheckEnabled
        {
            get
            {
                return IsChecked( _vmState, VMStates.AVCheckState );
            }
            set
            {
                // Sets or clears only the antivirus bit. Other bits are kept.
                if ( value ) 
                    _vmState |= (int)VMStates.AVCheckState;
                else 
                    _vmState &= ~(int)VMStates.AVCheckState;
            }
        }

        /// <summary>
        /// Gets or sets VM State
        /// </summary>
        public int State
        {
            get
            {
                return _vmState;
            }
            set
            {
                _vmState = value;
            }
        }

        /// <summary>
        /// Gets serialized object size.
        /// </summary>
        public override int GetSerializedSize()
        {
            // One version byte plus a 4-byte state value: 1 + 4 = 5 bytes.
            return sizeof( byte ) + sizeof( int );
        }

        /// <summary>
        /// Serialize object to the buffer.
        /// </summary>
        /// <param name="binaryData">Buffer to serialize</param>
        /// <param name="offset">Offset where to serialize object in the buffer</param>
        /// <returns>Number of bytes written to the buffer.</returns>
        public override int SerializeToBinary( byte[] binaryData, int offset )
        {
            int objectEnd = offset;
            objectEnd += EncodedObjectBase<VMState>.Encode( CurrentVersion, binaryData, objectEnd );
            objectEnd += EncodedObjectBase<VMState>.Encode( _vmState, binaryData, objectEnd );
            // Returns the bytes written, 5 for version 1.
            return objectEnd - offset;
        }

        public override int FromByteArray( byte[] binData, int offset )
        {
            int objectEnd = offset;
            byte version;
            objectEnd += EncodedObjectBase<VMState>.DecodeByte( binData, objectEnd, out version );
            // An unknown version throws instead of guessing the layout. A new layout needs a new
            // case here.
            switch ( version )
            {
                case 1:
                    objectEnd += DeserializeVersion1( binData, objectEnd );
                    break;
                default:
                    throw new System.InvalidCastException( "Invalid VMState version or format" );
            }
            return objectEnd - offset;
        }

        /// <summary>
        /// Version 1 body: a single 32-bit state value.
        /// </summary>
        private int DeserializeVersion1( byte[] binData, int offset )
        {
            int objectEnd = offset;
            int vmState;
            objectEnd += EncodedObjectBase<VMState>.DecodeInt32( binData, objectEnd, out vmState );
            _vmState = vmState;
            return objectEnd - offset;
        }

        #region Implementation of ICloneable

        public object Clone()
        {
            // The state is a value type, so the copy shares nothing with the original.
            return new VMState( this._vmState );
        }

        #endregion
    }
}
