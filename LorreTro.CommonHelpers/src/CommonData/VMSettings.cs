using System;
using System.Net;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Collections.Generic;
using ArrayComparer = LorreTro.VirtualFirewall.CommonDataTypes.ArrayComparer;

namespace LorreTro.CommonHelpers.CommonData
{
    /// <summary>
    /// Per VM specific settings, set by user. All settings customisable via GUI, are contained in this class.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class VMSettings : EncodedObjectBase<VMSettings>, ICloneable
    {
        public const int RetentionDaysMax = 1000;
        public const int RetentionDaysMin = 0;
        public const int RetentionDaysDefault = 10;

        public const int RecordsCountMax = 10000;
        public const int RecordsCountMin = 0;
        public const int RecordsCountDefault = 1000;

        public const int IDSRetentionDaysMax = 1000;
        public const int IDSRetentionDaysMin = 0;
        public const int IDSRetentionDaysDefault = 10;

        public const int IDSRecordsCountMax = 10000;
        public const int IDSRecordsCountMin = 0;
        public const int IDSRecordsCountDefault = 1000;

        const byte CurrentVersion = 1;
        const int  minimalStructureDataSize = 37;

        /// <summary>
        /// Stores runtime information about state - monitored, stopped, etc.
        /// </summary>
        [DataMember]
        public VMState State { get; set; }

        /// <summary>
        /// How old logs to save when starting sensor?
        /// </summary>
        [DataMember]
        public int LogRetentionDays { get; set; }

        /// <summary>
        /// How many log records to save when starting sensor?
        /// </summary>
        [DataMember]
        public int LogRecordsCount { get; set; }

        /// <summary>
        /// Default is LogLevel.All
        /// </summary>
        [DataMember]
        public LogLevel LogLevel { get; set; }

        /// <summary>
        /// How many bits/sec to allow into VM (Ingress)
        /// </summary>
        [DataMember]
        public UInt64 ReceiveBandwidth { get; set; }
        /// <summary>
        /// How many bits/sec to allow out of VM (Egress)
        /// </summary>
        [DataMember]
        public UInt64 SendBandwidth { get; set; }

        /// <summary>
        /// How old IDS logs to save when starting sensor?
        /// </summary>
        [DataMember]
        public int IDSLogRetentionDays { get; set; }

        /// <summary>
        /// How many IDS log records to save when starting sensor?
        /// </summary>
        [DataMember]
        public int IDSLogRecordsCount { get; set; }

        /// <summary>
        /// Description given to this VM
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// When false, the address list is not serialized and not compared by Equals.
        /// </summary>
        [DataMember]
        public bool IPAddressesDefined { get; set; }

        /// <summary>
        /// List of IP addresses of this VM. It will be used to 
        /// provide reference to IP address in the remote firewall (e.g. in Cisco ASA) 
        /// </summary>
        [DataMember]
        public List<IPAddress> IPAddresses { get; set; }
        
        /// <summary>
        /// Timestamp of the last time when this VMSettings object was modified
        /// </summary>
        [DataMember]
        public DateTime ModificationDate { get; set; }

        /// <summary>
        /// String representation of all IP Addresses - separated by the new line.
        /// To be used in editing UI
        /// </summary>
        public string IPAddressesString 
        {
            // One address per line with no trailing newline. Gives an empty string when the list
            // is null or empty.
            get
            {
                StringBuilder sb = new StringBuilder();
                if (IPAddresses != null)
                {
                    foreach (var IPAddress in IPAddresses)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(Environment.NewLine);
                        }
                        sb.Append(IPAddress.ToString());
                    }
                }
                return sb.ToString();
            }
        }

        public VMSettings()
        {
            LogLevel = LogLevel.All;
            LogRetentionDays = RetentionDaysDefault;
            LogRecordsCount = RecordsCountDefault;

            // Uses the general defaults, which currently equal the IDS default constants (10 days,
            // 1000 records).
            IDSLogRetentionDays = RetentionDaysDefault;
            IDSLogRecordsCount = RecordsCountDefault;

            SendBandwidth = 0;
            ReceiveBandwidth = 0;
            Description = "";

            // IsChecked, IsMonitored and AVCheckEnabled all go through State, so State must not be
            // set to null.
            State = new VMState();

        }

        /// <summary>
        /// A null or empty string gives default settings instead of a decode failure.
        /// </summary>
        public static VMSettings DeserializeOrNew(string encodedString)
        {
            VMSettings ret = null;
            if (string.IsNullOrEmpty(encodedString))
            {
                ret = new VMSettings();
            }
            else
            {
                ret = VMSettings.Deserialize(encodedString);
            }
            return ret;
        }

        /// <summary>
        /// Use to check if it has specified State associated with a VM. 
        /// </summary>
        /// <param name="checkState">For example: << VMState.Stopped >></param>
        public bool IsChecked(VMStates checkState)
        {
            return State.IsChecked(checkState);
        }


        /// <summary>
        /// Stored in State, so it is not part of the binary form and is ignored by Equals.
        /// </summary>
        public bool IsMonitored
        {
            get { return State.IsMonitored; }
            set { State.IsMonitored = value; }
        }

        public bool AVCheckEnabled
        {
            get { return State.AVCheckEnabled; }
            set { State.AVCheckEnabled = value; }
        }

        #region EncodedObjectBase Members

        /// <summary>
        /// Must equal the bytes SerializeToBinary writes. Fixed fields are 1+2+4+4+4+4+8+8 = 35
        /// bytes, plus the encoded description and the 1-byte flag. With no addresses that is 36
        /// plus the description's size. State and ModificationDate are not part of the binary form.
        /// </summary>
        public override int GetSerializedSize()
        {
            // version + logging level + retdays + log entries + received + send
            int structureSize = sizeof(byte) + sizeof(UInt16) + sizeof(int) + sizeof(int)  
                //IDS retdays + log entries + received + send
                + sizeof(int) + sizeof(int) + sizeof(UInt64) + sizeof(UInt64)
                //description encoded sizeof  
                + SizeOfEncodedString(Description)
                //IP address defined flag
                + sizeof(bool)
                //list of IP addresses encoded size
                + (IPAddressesDefined ? EncodeAddresses(null, 0) : 0);


            return structureSize;
        }

        /// <summary>
        /// The write order here must match DeserializeVersion1 field for field. Any change of
        /// layout needs a new CurrentVersion and a matching case in FromByteArray.
        /// </summary>
        public override int SerializeToBinary(byte[] binaryData, int offset)
        {
            int position = offset;
            position += Encode(CurrentVersion /*version */, binaryData, position);

            position += Encode((UInt16)LogLevel ,binaryData, position);
            position += Encode(LogRetentionDays ,binaryData, position);
            position += Encode(LogRecordsCount, binaryData, position);
            position += Encode(ReceiveBandwidth ,binaryData, position);
            position += Encode(SendBandwidth ,binaryData, position);

            position += Encode(IDSLogRetentionDays, binaryData, position);
            position += Encode(IDSLogRecordsCount, binaryData, position);
            position += Encode(Description, binaryData, position);

            position += Encode(IPAddressesDefined, binaryData, position);

            if (IPAddressesDefined)
            {
                // Written as a 32-bit count followed by each address. A null list is written as
                // count 0, so it reads back as an empty list, not null.
                position += EncodeAddresses(binaryData, position);
            }
            
            // The count includes the version byte.
            return position - offset;
        }

        /// <summary>
        /// The returned length includes the version byte. An unknown version throws
        /// InvalidCastException instead of reading a layout it cannot parse.
        /// </summary>
        public override int FromByteArray(byte[] binData, int offset)
        {
            int position = offset;
            //read version
            byte version;
            position += DecodeByte(binData, position, out version);

            switch (version)
            {
                case 1:
                    position += DeserializeVersion1(binData, position);
                    break;
                default:
                    throw new InvalidCastException("Invalid VM Settings version or format");
            }

            return position - offset;
        }


        private int DeserializeVersion1(byte[] binData, int offset)
        {
            // We are reading version 1 structure, minimum size minimalStructureDataSize
            if (binData.Length - offset < minimalStructureDataSize)
            {
                throw new System.ArgumentException("Wrong VM Settings format. Data size is less then required.");
            }

            int position = offset;

            UInt16 logLevel;
            position += DecodeUInt16(binData, position, out logLevel);
            LogLevel = (LogLevel)logLevel;

            int retentionDays;
            position += DecodeInt32(binData, position, out retentionDays );
            LogRetentionDays = retentionDays;

            int recordsCount;
            position += DecodeInt32(binData, position, out recordsCount);
            LogRecordsCount = recordsCount;

            UInt64 receivedBytes;
            position += DecodeUInt64(binData, position, out receivedBytes);
            ReceiveBandwidth = receivedBytes;

            UInt64 sendBytes;
            position += DecodeUInt64(binData, position, out sendBytes );
            SendBandwidth = sendBytes;

            position += DecodeInt32(binData, position, out retentionDays );
            IDSLogRetentionDays = retentionDays;

            position += DecodeInt32(binData, position, out recordsCount);
            IDSLogRecordsCount = recordsCount;

            string description;
            position += DecodeString(binData, position, out description);
            Description = description;

            Boolean ipAddressesDefined;
            position += DecodeBoolean(binData, position, out ipAddressesDefined);
            IPAddressesDefined = ipAddressesDefined;

            // When the flag is false, IPAddresses keeps whatever value it had before reading. A
            // zero or negative count gives an empty list.
            if (IPAddressesDefined)
            {
                Int32 count;
                position += DecodeInt32(binData, position, out count);

                List<IPAddress> addressesList = new List<IPAddress>();
                for (int i = 0; i < count; i++)
                {
                    IPAddress address;
                    position += DecodeIPAddress(binData, position, out address);
                    addressesList.Add(address);
                }
                IPAddresses = addressesList;
            }

            return position - offset;
        }

        protected int EncodeAddresses(byte[] destination, int position)
        {
            int herePosition = 0;

            int count = IPAddresses != null ? IPAddresses.Count : 0;
            // Called with a null destination by GetSerializedSize to get the size it would write.
            // The count and the list must stay in step.
            herePosition += Encode(count, destination, position + herePosition);
            if (IPAddresses != null)
            {
                foreach (var IPAddress in IPAddresses)
                {
                    herePosition += Encode(IPAddress, destination, position + herePosition);
                }
            }
            return herePosition;
        }

        private List<IPAddress> GetClonedIPAddresses()
        {
            List<IPAddress> addresses = null;
            if (IPAddresses != null)
            {
                addresses = new List<IPAddress>();
                foreach (IPAddress address in IPAddresses)
                {
                    addresses.Add( new IPAddress( address.GetAddressBytes()));
                }
            }
            return addresses;
        }

        #endregion

        public object Clone()
        {
            // The copy's ModificationDate keeps its default value. String.Copy throws
            // ArgumentNullException if Description is null. Each address is rebuilt from its
            // bytes, so the copy shares no IPAddress instances.
            VMSettings ret = new VMSettings()
            {
                LogLevel = LogLevel,
                LogRecordsCount = LogRecordsCount,
                LogRetentionDays = LogRetentionDays,
                SendBandwidth = SendBandwidth,
                ReceiveBandwidth = ReceiveBandwidth,

                IDSLogRecordsCount = IDSLogRecordsCount,
                IDSLogRetentionDays = IDSLogRetentionDays,
                Description = String.Copy(Description),

                IPAddressesDefined = IPAddressesDefined,
                IPAddresses = GetClonedIPAddresses(),

                State = (VMState)State.Clone()
            };

            return ret;
        }

        public override bool Equals(object obj)
        {
            bool ret = false;

            if (obj == null || this.GetType() != obj.GetType())
            {
                ret = false;
            }
            else
            {
                VMSettings y = (VMSettings)obj;

                // State and ModificationDate are not compared, so objects that differ only there
                // are equal. A null Description does not equal an empty one. The address lists are
                // compared only when both flags are true.
                ret = (String.Compare(Description, y.Description) == 0)
                    && (IDSLogRecordsCount == y.IDSLogRecordsCount)
                    && (IDSLogRetentionDays == y.IDSLogRetentionDays)
                    && (LogLevel == y.LogLevel)
                    && (LogRecordsCount == y.LogRecordsCount)
                    && (LogRetentionDays == y.LogRetentionDays)
                    && (IPAddressesDefined == y.IPAddressesDefined)
                    && (!(IPAddressesDefined) || (IPAddressesDefined && ArrayComparer.UnorderedEqualUniqueContent<IPAddress>(IPAddresses, y.IPAddresses)))
                    && (ReceiveBandwidth == y.ReceiveBandwidth)
                    && (SendBandwidth == y.SendBandwidth);
            }
            return ret;
        }

        public static bool operator ==(VMSettings x, VMSettings y)
        {
            // Check if both are null references   
            if (Object.ReferenceEquals(x, null))
            {
                //return true if y is also a null reference, false otherwise.   
                return Object.ReferenceEquals(y, null);
            }
            // x is known to be non-null here, and Equals handles a null y.
            return x.Equals(y);
        }

        public static bool operator !=(VMSettings x, VMSettings y)
        {
            return !(x == y);
        }
    }
}
