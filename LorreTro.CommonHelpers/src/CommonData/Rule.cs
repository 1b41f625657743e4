/*
 * Holds one traffic rule (priority, direction, action, protocol, local and remote ports, and
 * remote endpoints given as IP endpoints, VM ids or MAC endpoints), converts it to and from a
 * versioned binary layout, and builds it from XML attributes. SerializeToBinary first asks
 * GetSerializedSize for the byte count, then writes the fields in a fixed order, and FromByteArray
 * reads them back in that same order. A new field must therefore be added to all three methods
 * together. The three remote address lists share one counted block written by EncodeAddresses and
 * read by DecodeAddresses, and sizing reuses that encoder with a null buffer so measuring and
 * writing stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Port = LorreTro.VirtualFirewall.CommonDataTypes.Port;

namespace LorreTro.CommonHelpers.CommonData
{
    /// <summary>
    /// IsReference makes the data contract serializer keep object identity, so a Rule reached twice
    /// in one object graph is written once and referenced after that.
    /// </summary>
    [DataContract(IsReference = true)]
	public class Rule : EncodedObjectBase<Rule>
    {
        /// <summary>
        /// Written as the second field of every encoding; FromByteArray accepts only the literal
        /// value 1, so changing this needs a matching decoder branch.
        /// </summary>
        private byte CurrentVersion = 1;
        /// <summary>
        /// XML attribute names read by GetFromXmlNode; every one except Priority must be present on
        /// the node.
        /// </summary>
        private const string PriorityAttributeName = "Priority";
        private const string LocalPortsAttributeName = "LocalPorts";
        private const string ProtocolAttributeName = "Protocol";
        private const string DescriptionAttributeName = "Description";
        private const string NameAttributeName = "Name";

        /// <summary>
        /// Starts every list empty and Description empty so encoding and display meet no null list;
        /// Id stays Guid.Empty and Name stays null until set.
        /// </summary>
        public Rule()
        {
            LocalPorts = new List<Port>();
            RemotePorts = new List<Port>();
            RemoteIP = new List<IPAddressEndpoint>();
            RemoteVMs = new List<Guid>();
            RemoteMAC = new List<MACAddressEndpoint>();
            Description = string.Empty;
        }

        /// <summary>
        /// Copies into new lists, so adding or removing entries on the copy leaves the template
        /// unchanged, though the entries themselves are shared rather than cloned. Id is copied
        /// too, so the copy carries the template's identity.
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
            Priority = templateRule.Priority;
            Protocol = templateRule.Protocol;
            Id = templateRule.Id;
            VMId = templateRule.VMId;
            Direction = templateRule.Direction;
            Action = templateRule.Action;
            TypeOfRule = templateRule.TypeOfRule;
        }

        /// <summary>
        /// Builds a rule with a fresh id, of the Default type, matching either direction and
        /// carrying the given action; its port and address lists are empty.
        /// </summary>
        public static Rule GetDefaultRule(Guid vmId, RuleAction action)
        {
            return new Rule(Guid.NewGuid()) { VMId = vmId, Action = action, TypeOfRule = RuleTypeName.Default, Direction = TrafficDirection.Any, Name = "Default blocking rule" };
        }

		public Rule(Guid guid) : this()
		{
			this.Id = guid;
		}

        #region Properties

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public Guid Id { get; protected set; }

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

        /// <summary>
        /// Reached from outside only through SetRemoteIP and GetRemoteIP, yet still serialized by
        /// the data contract because it carries DataMember.
        /// </summary>
        [DataMember]
        protected List<IPAddressEndpoint> RemoteIP { get; set; }

        [DataMember]
        protected List<MACAddressEndpoint> RemoteMAC { get; set; }

        [DataMember]
        public CommonNames.ProtocolName Protocol { get; set; }

        /// <summary>
        /// Keeps only the low byte of the protocol value, the same width the binary encoding
        /// writes.
        /// </summary>
        public byte ProtocolNum
        {
            get
            {
                return (byte)Protocol;
            }
        }

        /// <summary>
        /// Format "g" yields the enum member name when the value is defined and the decimal number
        /// otherwise.
        /// </summary>
        public string ProtocolString
        {
            get
            {
                return Enum.Format(typeof(CommonNames.ProtocolName), (int)Protocol, "g");
            }
        }

        /// <summary>
        /// Formats ports to a string, separating entries with a comma and a space.
        /// </summary>
        public string RemotePortsString
        {
            get
            {
                string result = string.Empty;
                if (RemotePorts != null)
                {
                    foreach (Port currPort in RemotePorts)
                    {
                        result += currPort.ToString() + ", ";
                    }
                    // Each port is followed by ", " and the trailing separator is trimmed: ports
                    // 80 and 443 give "80, 443, " and then "80, 443"; a null or empty list gives
                    // an empty string.
                    result = result.Trim(',', ' ');
                }
                return result;
            }
        }

        /// <summary>
        /// Formats ports to a string, separating entries with a comma and a space.
        /// </summary>
        public string LocalPortsString
        {
            get
            {
                string result = string.Empty;
                if (LocalPorts != null)
                {
                    foreach (Port currPort in LocalPorts)
                    {
                        result += currPort.ToString() + ", ";
                    }
                    // Same trimming as RemotePortsString, applied to the local ports.
                    result = result.Trim(',', ' ');
                }
                return result;
            }
        }

        /// <summary>
        /// Formats IP addresses to a string, separating entries with a comma and a space.
        /// </summary>
        public string RemoteIPs
        {
            get
            {
                string result = string.Empty;

                // Returns "Any" only when all three remote lists are empty; when MACs or VMs exist
                // but no IPs it returns an empty string, so "Any" never appears beside real
                // addresses.
                if (RemoteIP.Count == 0 && (RemoteMAC == null || RemoteMAC.Count == 0) && (RemoteVMs == null || RemoteVMs.Count == 0))
                {
                    result = "Any";
                }
                else if(RemoteIP.Count == 0)
                {
                    result = string.Empty;
                }
                else
                {
                    result = string.Join(", ", RemoteIPToString());
                }
                return result;
            }
        }

        /// <summary>
        /// Converts each IP endpoint with its own ToString, in list order, for RemoteIPs to join.
        /// </summary>
        private string[] RemoteIPToString()
        {
            string[] res = new string[RemoteIP.Count];
            int i = 0;
            foreach (IPAddressEndpoint pref in RemoteIP)
            {
                res[i++] = pref.ToString();
            }
            return res;
        }
        private string[] RemoteMACToString()
        {
            string[] res = new string[RemoteMAC.Count];
            int i = 0;
            foreach (MACAddressEndpoint pref in RemoteMAC)
            {
                res[i++] = pref.ToString();
            }
            return res;
        }
        public string RemoteMACString
        {
            get
            {
                string result = string.Empty;

                // Same three-way choice as RemoteIPs, seen from the MAC list.
                if (RemoteMAC.Count == 0 && (RemoteIP == null || RemoteIP.Count == 0) && (RemoteVMs == null || RemoteVMs.Count == 0))
                {
                    result = "Any";
                }
                else if (RemoteMAC.Count == 0)
                {
                    result = string.Empty;
                }
                else
                {
                    result = string.Join(", ", RemoteMACToString()).TrimEnd(',', ' ');
                }
                return result;
            }
        }


		#endregion
		#region Public methods
		/// <summary>
		/// Stores a copy of the given sequence, so later changes to the caller's collection do not
		/// reach the rule; a null argument throws from the List constructor.
		/// </summary>
		public void SetRemoteIP(IEnumerable<IPAddressEndpoint> RemoteIP)
        {
            this.RemoteIP = new List<IPAddressEndpoint>(RemoteIP);
		}

		/// <summary>
		/// Returns the live list, not a copy, so changes the caller makes go straight into the rule
		/// and into its next encoding.
		/// </summary>
		public List<IPAddressEndpoint> GetRemoteIP()
		{
            return RemoteIP;
		}
        public void SetRemoteMAC(IEnumerable<MACAddressEndpoint> RemoteMAC)
        {
            this.RemoteMAC = new List<MACAddressEndpoint>(RemoteMAC);
        }

        public List<MACAddressEndpoint> GetRemoteMAC()
        {
            return RemoteMAC;
        }

		#endregion

		#region Binary Encoding/Decoding methods

		public override int SerializeToBinary(byte[] binaryData, int offset)
		{
			// The size is computed before writing so that a short buffer is rejected before any
			// byte changes; a null buffer skips the check and runs the encoders with no
			// destination.
			int requiredSize = GetSerializedSize();
			if (binaryData != null)
			{
				if (((binaryData.Length - offset) < requiredSize))
				{
					throw new ArgumentOutOfRangeException("buffer", "buffer is too small");
				}
			}

			int currOffset = offset;
			// Total length
			currOffset += Encode(requiredSize, binaryData, currOffset);
            currOffset += Encode(CurrentVersion, binaryData, currOffset);
			currOffset += Encode(this.Id, binaryData, currOffset);
			currOffset += Encode(this.Priority, binaryData, currOffset);

			// Packs the rule type into the high nibble and the direction into the low one: type 2
			// and direction 3 give (2 << 4) | 3 = 0x23. Both values must stay within 0 to 15, or
			// they overlap and decode differently.
			byte ruleFlags = (byte)(((byte)this.TypeOfRule << 4) | ((byte)this.Direction));
			currOffset += Encode(ruleFlags, binaryData, currOffset);
			currOffset += Encode((byte)this.Action, binaryData, currOffset);
			currOffset += Encode((byte)this.Protocol, binaryData, currOffset);
			// Addresses come before ports here, and FromByteArray reads them at this same
			// position.
			currOffset += this.EncodeAddresses(binaryData, currOffset);
			currOffset += Encode(LocalPorts, binaryData, currOffset);
			currOffset += Encode(this.RemotePorts, binaryData, currOffset);
			currOffset += Encode(this.Name, binaryData, currOffset);
			currOffset += Encode(this.Description, binaryData, currOffset);

			// return the number of bytes written, accounting for the starting offset
			return currOffset - offset;
		}

		public override int GetSerializedSize()
		{
			// Four bytes for the total-length prefix plus one for the version byte; the prefix
			// counts itself, so the value written equals the full encoded size.
			int size = sizeof(int) + sizeof(byte);
			// id
			size += Guid.Empty.ToByteArray().Length;
            size += sizeof(int); // priority

			// flags (rule type, direction)
			size += sizeof(byte);

			// flags (action)
			size += sizeof(byte);

			// flags (protocol)
			size += sizeof(byte);

			// addresses
			size += this.SizeOfAddresses();

			size += SizeOfPortCollection(this.LocalPorts);
			size += SizeOfPortCollection(this.RemotePorts);
			size += SizeOfEncodedString(this.Name);
			size += SizeOfEncodedString(this.Description);

			return size;
		}

		/// <summary>
		/// Runs the address encoder with a null buffer so it only counts bytes, which keeps sizing
		/// and writing on one code path.
		/// </summary>
		private int SizeOfAddresses()
		{
			return this.EncodeAddresses(null, 0);
		}

		/// <summary>
		/// Writes a 16-bit total count of all three address kinds, then every IP endpoint, then
		/// every VM id as a vmGuid type byte plus the Guid, then every MAC endpoint, and returns
		/// the bytes written. DecodeAddresses reads a type byte before each entry, so the endpoint
		/// encoders must also start each entry with one.
		/// </summary>
		protected int EncodeAddresses(byte[] destination, int position)
		{
			int byteswritten = 0;
            // The count is cast to 16 bits, so the combined number of addresses must stay below
            // 65536 for the count to match the entries written.
            byteswritten += Encode((UInt16)(RemoteIP.Count + RemoteVMs.Count + RemoteMAC.Count), destination, position);
            foreach (IPAddressEndpoint pref in RemoteIP)
			{
				byteswritten += Encode(pref, destination, position + byteswritten);
			}
            foreach (Guid vmId in RemoteVMs)
            {
                byteswritten += Encode((byte)AddressType.vmGuid, destination, position + byteswritten);
                byteswritten += Encode(vmId, destination, position + byteswritten);
            }
            foreach (MACAddressEndpoint pref in RemoteMAC)
            {
                byteswritten += Encode(pref, destination, position + byteswritten);
            }

			return byteswritten;
		}

		/// <summary>
		/// Replaces all three address lists, then reads the count and, for each entry, a type byte
		/// that picks the decoder; entries land in their list in stream order. An unknown type byte
		/// throws ArgumentOutOfRangeException and leaves the lists partly filled.
		/// </summary>
		protected int DecodeAddresses(byte[] binRule, int offset)
		{
			int byteswritten = 0;
            RemoteIP = new List<IPAddressEndpoint>();
            RemoteVMs = new List<Guid>();
            RemoteMAC = new List<MACAddressEndpoint>();
            UInt16 addrCount;
			byteswritten = DecodeUInt16(binRule, offset, out addrCount);

			for (int i = 0; i < addrCount; i++)
			{
				byte addrType;
				byteswritten += DecodeByte(binRule, offset + byteswritten, out addrType);
				AddressType type = (AddressType)addrType;
				switch (type)
				{
                    case AddressType.single:
                    case AddressType.mask:
                    case AddressType.range:
                    case AddressType.ipprefix:
                        IPAddressEndpoint ipEp;
                        byteswritten += DecodeIPAddressEndpoint(binRule, offset + byteswritten, out ipEp, type);
                        this.RemoteIP.Add(ipEp);
                        break;
                    
				    case AddressType.vmGuid:
                        Guid guid = Guid.Empty;
                        byteswritten += DecodeGuid(binRule, offset + byteswritten, out guid);
                        this.RemoteVMs.Add(guid);
                        break;

                    case AddressType.mac:
                    case AddressType.macRange:
                        MACAddressEndpoint macEp;
                        byteswritten += DecodeMACAddressEndpoint(binRule, offset + byteswritten, out macEp, type);
                        this.RemoteMAC.Add(macEp);
                        break;
					default:
                        throw new ArgumentOutOfRangeException(string.Format("Unexpected address type: {0}.", type));
				}
			}
			return byteswritten;
		}

		/// <summary>
		/// Use this method to deserialize a whole object from a byte array
		/// </summary>
		/// <param name="binRule"></param>
		/// <returns>The deserialized rule.</returns>
		public static Rule Deserialize(byte[] binRule)
		{
            Rule result;
            // Decodes from offset 0 through the base class helper, which fills result through its
            // out parameter.
            Deserialize(binRule, 0, out result);
			return result;
		}

		public override int FromByteArray(byte[] binRule, int offset)
		{
			int currOffset = offset;
			// Requires more than the 5 bytes of length prefix and version before anything is read;
			// the declared length is checked against the remaining bytes only once the version is
			// known.
			if (binRule.Length - offset <= sizeof(int) + sizeof(byte))
			{
				throw new ArgumentException("Invalid length", "binRule");
			}

			// First 4 bytes represent the length
			int length = 0;
			currOffset += DecodeInt32(binRule, currOffset, out length);

            byte version = 0;
            currOffset += DecodeByte(binRule, currOffset, out version);

            // Only version 1 is understood; any other version byte throws InvalidCastException.
            if (version == 1)
            {
                if (binRule.Length - offset < length)
                {
                    throw new ArgumentException("Invalid size", "binRule");
                }

                Guid id;
                currOffset += DecodeGuid(binRule, currOffset, out id);
                this.Id = id;

                int priority = 0;
                currOffset += DecodeInt32(binRule, currOffset, out priority);
                this.Priority = priority;

                // now parse some flags
                byte flags;
                currOffset += DecodeByte(binRule, currOffset, out flags);
                // Reverses the nibble packing of SerializeToBinary: 0x23 gives type (0x20 >> 4) =
                // 2 and direction 0x03 = 3.
                this.TypeOfRule = (RuleTypeName)((byte)((byte)(flags & 0xf0) >> 4));
                this.Direction = (TrafficDirection)((byte)(flags & 0x0f));

                // Now get action and protocol
                currOffset += DecodeByte(binRule, currOffset, out flags);
                this.Action = (RuleAction)flags;
                currOffset += DecodeByte(binRule, currOffset, out flags);
                this.Protocol = (CommonNames.ProtocolName)flags;

                // get addresses
                currOffset += this.DecodeAddresses(binRule, currOffset);
                
                // Get ports
                List<Port> ports;
                // Local ports come before remote ports, matching the write order.
                currOffset += DecodePorts(binRule, currOffset, out ports);
                this.LocalPorts = ports;
                currOffset += DecodePorts(binRule, currOffset, out ports);
                this.RemotePorts = ports;

                string name;
                currOffset += DecodeString(binRule, currOffset, out name);
                this.Name = name;
                string description;
                currOffset += DecodeString(binRule, currOffset, out description);
                this.Description = description;
            }
            else
            {
                throw new InvalidCastException("Invalid Rule version or format");
            }

			// Returns the bytes consumed from offset, the same count SerializeToBinary reports for
			// what it wrote.
			return currOffset - offset;
		}

		#endregion

        #region Xml parsing methods

        public static Rule GetFromXmlNode(XmlNode sourceNode)
        {
            Rule rule = null;

            if (sourceNode == null) { throw new ArgumentNullException("sourceNode"); }

            // Only name, description, protocol, local ports and priority come from XML; Id stays
            // Guid.Empty and every remote list stays empty.
            rule = new Rule();
            // GetNamedItem returns null for a missing attribute, so a node without Name,
            // Description, Protocol or LocalPorts throws NullReferenceException here; Priority
            // alone is optional and stays 0.
            rule.Name = sourceNode.Attributes.GetNamedItem(NameAttributeName).InnerText;
            rule.Description = sourceNode.Attributes.GetNamedItem(DescriptionAttributeName).InnerText;
            // Protocol is parsed as an unsigned 16-bit number and cast to the enum; the binary
            // encoding later keeps only its low byte.
            rule.Protocol = (CommonNames.ProtocolName)UInt16.Parse(sourceNode.Attributes.GetNamedItem(ProtocolAttributeName).InnerText);
            rule.LocalPorts = Port.ParsePorts(sourceNode.Attributes.GetNamedItem(LocalPortsAttributeName).InnerText);
            XmlNode prioritynode = sourceNode.Attributes.GetNamedItem(PriorityAttributeName);
            if (prioritynode != null)
            {
                rule.Priority = int.Parse(prioritynode.InnerText);
            }

            return rule;
        }

        #endregion

        /// <summary>
        /// Returns Name, which is null for a rule that never had one set.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
