/*
 * Models one firewall rule for a virtual machine: its identity, type, traffic direction, action,
 * protocol, remote endpoints (IP, MAC and VM guid lists), local and remote ports, name,
 * description and target address type. It turns the rule into a size-prefixed, versioned binary
 * record and reads versions 1 to 3 of that record back. GetSerializedSize has to add up exactly
 * the bytes SerializeToBinary writes, and EncodeAddresses serves both. It also builds display
 * strings for the grid-style properties, copies rules through a copy constructor and Clone, and
 * reads a few fields from an XML node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.BasicDataHelper;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// DataContract with IsReference keeps shared Rule instances as references in a serialized
    /// graph. The binary format is separate and is written by SerializeToBinary.
    /// </summary>
    [DataContract(IsReference=true)]
    public class Rule : EncodedObjectHistorical<Rule>, System.ICloneable
    {

        #region consts

        private const string DefaultRuleNameTemplate = "Default {0} rule";
        private const byte CurrentVersion = 3;
        const string PriorityAttributeName = "Priority";
        const string LocalPortsAttributeName = "LocalPorts";
        const string ProtocolAttributeName = "Protocol";
        const string DescriptionAttributeName = "Description";
        const string NameAttributeName = "Name";

        #endregion

        #region common

        #region constructors
        /// <summary>
        /// Starts every list empty and Description empty, so the string and encoding members can
        /// count and iterate without null checks. Name stays null and Id stays Guid.Empty until
        /// set.
        /// </summary>
        public Rule()
        {
            LocalPorts = new List<Port>();
            RemotePorts = new List<Port>();
            RemoteIP = new List<IPAddressEndpoint>();
            RemoteVMs = new List<Guid>();
            RemoteMAC = new List<MACAddressEndpoint>();
            Description = string.Empty;
            TargetAddressType = TargetAddressType.Any;
        }

        /// <summary>
        /// Each list is copied into a new List, so adding or removing entries does not reach the
        /// template, but the entries are copied as List copying does. Clone instead routes entries
        /// through DataHelper. Id is kept, so the copy and the template count as the same rule.
        /// </summary>
        public Rule(Rule templateRule)
        {
            LocalPorts = new List<Port>(templateRule.LocalPorts);
            RemotePorts = new List<Port>(templateRule.RemotePorts);
            RemoteIP = new List<IPAddressEndpoint>(templateRule.RemoteIP);
            RemoteVMs = new List<Guid>(templateRule.RemoteVMs);
            RemoteMAC = new List<MACAddressEndpoint>(templateRule.RemoteMAC);
            Description = templateRule.Description;
            Name = templateRule.Name;
            Protocol = templateRule.Protocol;
            Id = templateRule.Id;
            VMId = templateRule.VMId;
            Direction = templateRule.Direction;
            Action = templateRule.Action;
            TypeOfRule = templateRule.TypeOfRule;
            TargetAddressType = templateRule.TargetAddressType;
        }

        /// <summary>
        /// Gets a fresh Guid and applies to every direction. The action's enum name fills the name
        /// template, giving "Default X rule" where X is that name.
        /// </summary>
        public static Rule GetDefaultRule(Guid vmId, RuleAction action)
        {
            return new Rule(Guid.NewGuid())
            {
                VMId =vmId,
                Action = action,
                TypeOfRule = RuleTypeName.Default,
                Direction = TrafficDirection.Any,
                Name = string.Format(DefaultRuleNameTemplate, action)
            };
        }
        #endregion

        /// <summary>
        /// Chains to the parameterless constructor first, so the lists exist before Id is set.
        /// </summary>
        public Rule(Guid guid): this()
        {
            Id = guid;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public RuleTypeName TypeOfRule { get; set; }

        [DataMember]
        public Guid VMId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public TrafficDirection Direction { get; set; }
        
        [DataMember]
        public RuleAction Action { get; set; }

        [DataMember]
        public List<Port> LocalPorts { get; set; }

        [DataMember]
        public List<Port> RemotePorts { get; set; }

        [DataMember]
        public List<Guid> RemoteVMs { get; set; }

        [DataMember]
        public TargetAddressType TargetAddressType { get; set; }

        [DataMember]
        protected List<IPAddressEndpoint> RemoteIP { get; set; }

        [DataMember]
        protected List<MACAddressEndpoint> RemoteMAC { get; set; }

        [DataMember]
        public Protocol Protocol { get; set; }

        /// <summary>
        /// Narrows to a byte, matching the single protocol byte SerializeToBinary writes.
        /// </summary>
        public byte ProtocolNum
        {
            get
            {
                return (byte)Protocol;
            }
        }

        public string ProtocolString
        {
            get
            {
                // The "g" format gives the enum member name when one matches, and otherwise the
                // number as text.
                return Enum.Format(typeof(Protocol), (int)Protocol, "g");
            }
        }

        public string RemotePortsString
        {
            get
            {
                string portString = string.Empty;
                if (RemotePorts != null)
                {
                    foreach (Port port in RemotePorts)
                    {
                        // Every port gets a trailing ", ". Trim then removes it from both ends:
                        // ports 80 and 443 give "80, 443, ", which becomes "80, 443". An empty or
                        // null list yields an empty string.
                        portString += port.ToString() + ", ";
                    }
                    portString = portString.Trim(new char[] { ',', ' ' });
                }
                return portString;
            }
        }

        public string LocalPortsString
        {
            get
            {
                string portString = string.Empty;
                if (LocalPorts != null)
                {
                    foreach (Port port in LocalPorts)
                    {
                        portString += port.ToString() + ", ";
                    }
                    portString = portString.Trim(new char[] { ',', ' ' });
                }
                return portString;
            }
        }

        /// <summary>
        /// Shows "Any" only when the rule has no IP, MAC or VM endpoints at all. If other endpoint
        /// kinds exist but no IPs, it shows an empty string rather than "Any", so the IP column
        /// stays blank.
        /// </summary>
        public string RemoteIPs
        {
            get
            {
                string IPs = string.Empty;
                // RemoteIP.Count is read directly, so this relies on RemoteIP never being null.
                // The constructors and DecodeAddresses set it that way.
                if (RemoteIP.Count == 0 && (RemoteMAC == null || RemoteMAC.Count == 0) && (RemoteVMs == null || RemoteVMs.Count == 0))
                {
                    IPs = "Any";
                }
                else
                {
                    if (RemoteIP.Count == 0)
                    {
                        return string.Empty;
                    }
                    else
                        IPs = System.String.Join(", ", this.RemoteIPToString());
                }
                return IPs;
            }
        }

        /// <summary>
        /// Builds an array sized to the list and fills it in list order, for String.Join.
        /// </summary>
        private string[] RemoteIPToString()
        {
            string[] result = new string[RemoteIP.Count];
            int i = 0;
            foreach (var item in RemoteIP)
            {
                result[i++] = item.ToString();
            }
            return result;
        }

        private string[] RemoteMACToString()
        {
            string[] result = new string[RemoteMAC.Count];
            int i = 0;
            foreach (var item in RemoteMAC)
            {
                result[i++] = item.ToString();
            }
            return result;
        }

        /// <summary>
        /// Mirrors RemoteIPs for MAC endpoints: "Any" only when all three endpoint lists are empty,
        /// and blank when only other kinds are present.
        /// </summary>
        public string RemoteMACString
        {
            get
            {
                string MACs = string.Empty;
                if (RemoteMAC.Count == 0 && (RemoteIP == null || RemoteIP.Count == 0) && (RemoteVMs == null || RemoteVMs.Count == 0))
                {
                    MACs = "Any";
                }
                else
                {
                    if (RemoteMAC.Count == 0)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        MACs = System.String.Join(", ", this.RemoteMACToString()).TrimEnd( new char[] {',' , ' '});
                    }
                }
                return MACs;
            }
        }

        #endregion

        #region setters
        /// <summary>
        /// Copies the given sequence into a new list owned by the rule, so later changes to the
        /// caller's collection do not affect it. A null argument throws from the List constructor.
        /// </summary>
        public void SetRemoteIP(IEnumerable<IPAddressEndpoint> RemoteIP)
        {
            this.RemoteIP = new List<IPAddressEndpoint>(RemoteIP);
        }

        #endregion

        #region getters
        /// <summary>
        /// Returns the live list, so a caller that changes it changes this rule and its next
        /// serialization.
        /// </summary>
        public List<IPAddressEndpoint> GetRemoteIP()
        {
            return this.RemoteIP;
        }

        public void SetRemoteMAC(IEnumerable<MACAddressEndpoint> RemoteMAC)
        {
            this.RemoteMAC = new List<MACAddressEndpoint>(RemoteMAC);
        }

        public List<MACAddressEndpoint> GetRemoteMAC()
        {
            return this.RemoteMAC;
        }

        #endregion

        #region Binary

        /// <summary>
        /// With a null buffer the length check is skipped. A non-null buffer must have at least
        /// GetSerializedSize bytes after offset. The field order here defines version 3 of the
        /// format and has to match DecodeVer3 and GetSerializedSize. The return value counts the
        /// 4-byte size prefix and the version byte.
        /// </summary>
        public override int SerializeToBinary(byte[] binaryData, int offset)
        {
            int serializedSize = GetSerializedSize();
            if ((binaryData != null) && ((binaryData.Length - offset) < serializedSize))
            {
                throw new ArgumentOutOfRangeException("buffer", "buffer is too small");
            }

            int pos = offset;
            pos += Encode(serializedSize, binaryData, pos);
            pos += Encode(CurrentVersion, binaryData, pos);
            pos += Encode(Id, binaryData, pos);

            // Packs the rule type into the high nibble and Direction into the low one. For
            // example, type 2 and direction 1 give 0x21. Both must fit in four bits. BroadcastIP
            // is stored as plain IP, because broadcast is carried by the trailing
            // TargetAddressType byte.
            byte dirAndType = (byte)((((byte)(TypeOfRule == RuleTypeName.BroadcastIP ? RuleTypeName.IP : TypeOfRule)) << 4) | (byte)Direction);
            pos += Encode(dirAndType, binaryData, pos);

            pos += Encode((byte)Action, binaryData, pos);
            
            pos += Encode((byte)Protocol, binaryData, pos);

            pos += EncodeAddresses(binaryData, pos);

            pos += Encode(LocalPorts, binaryData, pos);
            pos += Encode(RemotePorts, binaryData, pos);
            pos += Encode(Name, binaryData, pos);
            pos += Encode(Description, binaryData, pos);

            pos += Encode((byte)TargetAddressType, binaryData, pos);

            return (pos - offset);
        }

        /// <summary>
        /// Adds up the same fields in the same order as SerializeToBinary. These are the Int32
        /// size, the version byte, the Guid's 16 bytes, then type/direction, action and protocol
        /// (one byte each), then addresses, both port lists, both strings and the target byte. Any
        /// field added there must be added here.
        /// </summary>
        public override int GetSerializedSize()
        {
            return sizeof(Int32) +
                    sizeof(byte) +
                    new Guid().ToByteArray().Length +
                    sizeof(byte) +
                    sizeof(byte) +
                    sizeof(byte) +
                    SizeOfAddresses() +
                    SizeOfPortCollection(LocalPorts) +
                    SizeOfPortCollection(RemotePorts) +
                    SizeOfEncodedString(Name) +
                    SizeOfEncodedString(Description) +
                    sizeof(byte);
        }

        /// <summary>
        /// Returns estimated size of addresses collections.
        /// </summary>
        private int SizeOfAddresses()
        {
            // Runs the real encoder with no buffer, so the size comes from the same code that
            // writes. The two cannot drift apart.
            return EncodeAddresses(null, 0);
        }

        /// <summary>
        /// Encodes addresses to byte array with the specified offset.
        /// </summary>
        protected int EncodeAddresses(byte[] destination, int position)
        {
            int size = 0;

            // A single UInt16 count covers all three lists together, because the decoder reads one
            // count and then identifies each entry by its leading type byte.
            size += Encode((UInt16)(RemoteIP.Count + RemoteVMs.Count + RemoteMAC.Count), destination, position); //overall rule-set counter
            foreach (var i in RemoteIP)
            {
                size += Encode(i, destination, position + size);
            }
            foreach (var i in RemoteVMs)
            {
                // VM entries get an explicit vmGuid type byte here. IP and MAC entries get none,
                // so their own encoding has to begin with the type byte that DecodeAddresses
                // switches on.
                size += Encode((byte) AddressType.vmGuid, destination, position + size);
                size += Encode(i, destination, position + size);
            }
            foreach (var i in RemoteMAC)
            {
                size += Encode(i, destination, position + size);
            }

            return size;
        }

        /// <summary>
        /// Decodes addresses from binary byte array with the specified offset.
        /// </summary>
        protected int DecodeAddresses(byte[] binRule, int offset)
        {
            int size = 0;
            // Replaces all three lists, so endpoints from before the decode never mix with decoded
            // ones. Entries are written grouped as IP, VM, MAC, but any order is accepted on read.
            this.RemoteIP = new List<IPAddressEndpoint>();
            this.RemoteVMs = new List<Guid>();
            this.RemoteMAC = new List<MACAddressEndpoint>();

            UInt16 numbOfRepetitions;
            size = DecodeUInt16(binRule, offset, out numbOfRepetitions); //overall rule-set counter
            for (int i = 0; i < numbOfRepetitions; ++i)
            {
                byte tempByte;
                size += DecodeByte(binRule, offset + size, out tempByte);
                int type = tempByte;
                #region switch
                switch (type)
                {
                    case (int)AddressType.vmGuid:
                        {
                            Guid tempGuid = Guid.Empty;
                            size += DecodeGuid(binRule, offset + size, out tempGuid);
                            this.RemoteVMs.Add(tempGuid);
                            break;
                        }
                    case (int)AddressType.single:
                    case (int)AddressType.mask:
                    case (int)AddressType.range:
                    case (int)AddressType.ipprefix:
                        {
                            IPAddressEndpoint tmp;
                            size += DecodeIPAddressEndpoint(binRule, offset + size, out tmp, (AddressType)type);
                            this.RemoteIP.Add(tmp);
                            break;
                        }
                    case (int)AddressType.mac:
                    case (int)AddressType.macRange:
                        {
                            MACAddressEndpoint tmp;
                            size += DecodeMACAddressEndpoint(binRule, offset + size, out tmp, (AddressType)type);
                            this.RemoteMAC.Add(tmp);
                            break;
                        }
                    default:
                        // An unknown type byte stops the decode with an exception, because its
                        // payload length is unknown and the entries after it could not be located.
                        throw new ArgumentOutOfRangeException(string.Format("Unexpected address type: {0}.", (AddressType)type));
                }
                #endregion
            }
            return size;
        }

        public static Rule Deserialize(byte[] binRule)
        {
            Rule rule;
            // Decodes from offset 0 through the base class, which fills the out parameter.
            EncodedObjectBase<Rule>.Deserialize(binRule, 0, out rule);

            return rule;
        }

        public override int FromByteArray(byte[] binRule, int offset)
        {
            int pos = offset;

            // Requires more than the 4-byte size plus the version byte. The size prefix may not
            // exceed the bytes left, but it is not used to skip ahead: the result counts the bytes
            // actually decoded.
            if((binRule.Length - offset) <= sizeof(Int32) + sizeof(byte))
            {
                throw new ArgumentException("Invalid length", "binRule");
            }

            Int32 size;
            pos += DecodeInt32(binRule, pos, out size);
            if ((binRule.Length - offset) < size)
            {
                throw new ArgumentException("Invalid size", "binRule");
            }

            byte ver;
            pos += DecodeByte(binRule, pos, out ver);
            switch (ver)
            {
                case 1:
                    pos += DecodeVer1(binRule, pos);
                    break;
                case 2:
                    pos += DecodeVer2(binRule, pos);
                    break;
                case CurrentVersion:
                    pos += DecodeVer3(binRule, pos);
                    break;
                default:
                    throw new System.InvalidCastException("Invalid Rule version or format");
            }

            // Records from versions that stored BroadcastIP as a rule type are normalized to IP
            // with a Broadcast target, which matches how SerializeToBinary writes them.
            if (TypeOfRule == RuleTypeName.BroadcastIP)
            {
                TypeOfRule = RuleTypeName.IP;
                TargetAddressType = TargetAddressType.Broadcast;
            }

            return (pos-offset);
        }

        /// <summary>
        /// Version 1 has an Int32 priority after the Id, which is read and discarded. It has no
        /// target byte, so the target is inferred from the rule type.
        /// </summary>
        private int DecodeVer1(byte[] binRule, int offset)
        {
            int pos = offset;

            Guid tempGuid;
            pos += DecodeGuid(binRule, pos, out tempGuid);
            this.Id = tempGuid;

            int dummyPriority;
            pos += DecodeInt32(binRule, pos, out dummyPriority);

            byte byteData;

            pos += DecodeByte(binRule, pos, out byteData);
            TypeOfRule = (RuleTypeName)(byteData >> 4);
            Direction = (TrafficDirection)(byteData & 0xF);

            pos += DecodeByte(binRule, pos, out byteData);
            Action = (RuleAction)byteData;

            pos += DecodeByte(binRule, pos, out byteData);
            Protocol = (Protocol)byteData;

            pos += DecodeAddresses(binRule, pos);

            List<Port> ports;
            pos += DecodePorts(binRule, pos, out ports);
            this.LocalPorts = ports;
            pos += DecodePorts(binRule, pos, out ports);
            this.RemotePorts = ports;

            string tempStr = null;
            pos += DecodeString(binRule, pos, out tempStr);
            this.Name = tempStr;
            pos += DecodeString(binRule, pos, out tempStr);
            this.Description = tempStr;

            this.TargetAddressType = TypeOfRule == RuleTypeName.BroadcastIP ? TargetAddressType.Broadcast : TargetAddressType.Any;
            return pos - offset;
        }

        /// <summary>
        /// Version 2 is version 1 plus a trailing target byte. That byte overrides the target that
        /// DecodeVer1 inferred.
        /// </summary>
        private int DecodeVer2(byte[] binRule, int offset)
        {
            int pos = offset;
            pos += DecodeVer1(binRule, pos);

            byte dummy = 0;
            pos += DecodeByte(binRule, pos, out dummy);
            this.TargetAddressType = (TargetAddressType)dummy;

            return pos - offset;
        }

        /// <summary>
        /// Version 3 is version 1 without the priority field, plus the target byte. The field order
        /// matches SerializeToBinary.
        /// </summary>
        private int DecodeVer3(byte[] binRule, int offset)
        {
            int pos = offset;

            // decode commons
            Guid tempGuid;
            pos += DecodeGuid(binRule, pos, out tempGuid);
            this.Id = tempGuid;

            byte byteData;

            pos += DecodeByte(binRule, pos, out byteData);
            TypeOfRule = (RuleTypeName)(byteData >> 4);
            Direction = (TrafficDirection)(byteData & 0xF);

            pos += DecodeByte(binRule, pos, out byteData);
            Action = (RuleAction)byteData;

            pos += DecodeByte(binRule, pos, out byteData);
            Protocol = (Protocol)byteData;

            pos += DecodeAddresses(binRule, pos);

            List<Port> ports;
            pos += DecodePorts(binRule, pos, out ports);
            this.LocalPorts = ports;
            pos += DecodePorts(binRule, pos, out ports);
            this.RemotePorts = ports;

            string tempStr = null;
            pos += DecodeString(binRule, pos, out tempStr);
            this.Name = tempStr;
            pos += DecodeString(binRule, pos, out tempStr);
            this.Description = tempStr;

            // specific for ver 3:
            byte target;
            pos += DecodeByte(binRule, pos, out target);
            this.TargetAddressType = (TargetAddressType)target;

            return pos - offset;
        }

        #endregion
        #region XML_kill_it

        /// <summary>
        /// Reads only the name, description, protocol and local ports, and leaves the rest at
        /// constructor defaults. A missing attribute makes GetNamedItem return null and the access
        /// throw. Protocol must be decimal text that fits a ushort.
        /// </summary>
        public static Rule GetFromXmlNode(XmlNode sourceNode)
        {
            Rule rule = null;
            if (sourceNode == null)
            {
                throw new ArgumentNullException("sourceNode");
            }
            rule = new Rule();
            rule.Name = sourceNode.Attributes.GetNamedItem(NameAttributeName).InnerText;
            rule.Description = sourceNode.Attributes.GetNamedItem(DescriptionAttributeName).InnerText;
            rule.Protocol = (Protocol)ushort.Parse(sourceNode.Attributes.GetNamedItem(ProtocolAttributeName).InnerText);
            rule.LocalPorts = Port.ParsePorts(sourceNode.Attributes.GetNamedItem(LocalPortsAttributeName).InnerText);
            return rule;
        }

        #endregion

        /// <summary>
        /// Name is null on a rule built with the parameterless constructor until it is assigned.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #region ICloneable Members

        /// <summary>
        /// Builds an independent copy through DataHelper for the lists. string.Copy throws on null,
        /// so Name and Description must be set before cloning.
        /// </summary>
        public object Clone()
        {
            return new Rule()
            {
                Id = this.Id,
                TypeOfRule = this.TypeOfRule,
                Direction = this.Direction,
                Action = this.Action,
                Protocol = this.Protocol,

                RemoteIP = DataHelper.CloneList<IPAddressEndpoint>( this.RemoteIP),
                RemoteMAC = DataHelper.CloneList<MACAddressEndpoint>( this.RemoteMAC),
                RemoteVMs = DataHelper.CloneStructList<Guid>( this.RemoteVMs),
                RemotePorts = DataHelper.CloneList<Port>( this.RemotePorts),
                LocalPorts = DataHelper.CloneList<Port>(this.LocalPorts),
                
                Description = string.Copy(this.Description),
                Name = string.Copy(this.Name),
                TargetAddressType = this.TargetAddressType,
            };
        }

        #endregion
    }
}
