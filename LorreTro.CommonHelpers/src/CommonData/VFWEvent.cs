/*
 * Holds one firewall log event and converts it to and from a compact, versioned byte layout.
 * SerializeToBinary writes a version byte and then the fields in a fixed order. FromByteArray
 * reads them back in that same order. GetSerializedSize predicts the byte count so a caller can
 * size the buffer first. EncodeAddresses both writes the address block and, when given no buffer,
 * measures it.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.CommonHelpers.CommonData
{
	/// <summary>
	/// IsReference keeps object identity when the data contract serializer writes a graph that
	/// refers to the same event more than once.
	/// </summary>
	[DataContract(IsReference=true)]
	public class VFWEvent : EncodedObjectBase<VFWEvent>
	{
		/// <summary>
		/// Written as the first byte; FromByteArray accepts only this exact value, so any change to
		/// the layout needs a new number here.
		/// </summary>
		private const byte CurrentVersion = 1;

		[DataMember]
		public Guid VMId { get; set; }
		[DataMember]
		public LogReason Reason { get; set; }
		[DataMember]
		public TrafficDirection Direction { get; set; }
		[DataMember]
		public DateTime Time { get; set; }
		[DataMember]
		public IPAddress SourceAddress { get; set;}
		[DataMember]
		public UInt16 SourcePort { get; set; }
		[DataMember]
		public IPAddress DestAddress { get; set; }
		[DataMember]
		public UInt16 DestPort { get; set; }
		[DataMember]
		private UInt16 ProtocolNum { get; set; }
		[DataMember]
		public UInt64 FilterId { get; set; }
		[DataMember]
		public RuleTypeName RuleType { get; set; }

		/// <summary>
		/// Exposes the private ProtocolNum as an enum, so the value is stored as a 16-bit number in
		/// both the data contract and the binary layout.
		/// </summary>
		public CommonNames.ProtocolName Protocol
		{
			get { return (CommonNames.ProtocolName)this.ProtocolNum; }
			set { this.ProtocolNum = (UInt16)value; }
		}

		/// <summary>
		/// Returns the number of bytes consumed after offset. Each Decode call returns its own
		/// length, so position advances field by field in the order SerializeToBinary writes them.
		/// </summary>
		public override int FromByteArray(byte[] binData, int offset)
		{
			int position = offset;
			byte version = 0;

			position += DecodeByte(binData, position, out version);

			// Checked before any property is assigned, so a wrong version throws and leaves the
			// object unchanged.
			if (version == CurrentVersion)
			{
				UInt16 tmp;
				position += DecodeUInt16(binData, position, out tmp);
				this.Direction = (TrafficDirection)tmp;
				position += DecodeUInt16(binData, position, out tmp);
				this.Reason = (LogReason)tmp;
				// The version local is reused here to hold the one-byte rule type; the version
				// itself was already checked.
				position += DecodeByte(binData, position, out version);
				this.RuleType = (RuleTypeName)version;
				Guid vmid;
				position += DecodeGuid(binData, position, out vmid);
				this.VMId = vmid;
				DateTime dateTime;
				position += DecodeDateTime(binData, position, out dateTime);
				this.Time = dateTime;
				IPAddress iaddr;
				position += DecodeIPAddress(binData, position, out iaddr);
				this.SourceAddress = iaddr;
				position += DecodeUInt16(binData, position, out tmp);
				this.SourcePort = tmp;
				position += DecodeIPAddress(binData, position, out iaddr);
				this.DestAddress = iaddr;
				position += DecodeUInt16(binData, position, out tmp);
				this.DestPort = tmp;
				position += DecodeUInt16(binData, position, out tmp);
				this.Protocol = (CommonNames.ProtocolName)tmp;
			}
			else
			{
				throw new InvalidCastException("Invalid Event version or format");
			}

			return position - offset;
		}

		public override int SerializeToBinary(byte[] binaryData, int offset)
		{
			int position = offset;

			position += Encode(CurrentVersion, binaryData, position);
			position += Encode((UInt16)Direction, binaryData, position);
			position += Encode((UInt16)Reason, binaryData, position);
			position += Encode((byte)RuleType, binaryData, position);
			position += Encode(this.VMId, binaryData, position);
			position += Encode(this.Time, binaryData, position);

			// Writes source address, source port, destination address and destination port,
			// matching the four decode steps in FromByteArray.
			position += EncodeAddresses(binaryData, position);
			position += Encode((UInt16)Protocol, binaryData, position);

			return position - offset;
		}

		public override int GetSerializedSize()
		{
			// The 6 bytes are the version byte, 2 each for Direction and Reason, and 1 for
			// RuleType. The trailing 2 below is Protocol, and Time is counted as 8 bytes.
			int size = 6;
			size += Guid.Empty.ToByteArray().Length; // size of VMId
			size += sizeof(ulong);// size of Time
			size += SizeOfAddresses();

			size += 2;

			return size;
		}

		private int SizeOfAddresses()
		{
			// Runs the same encoder with a null buffer and sums what each Encode call returns, so
			// the size follows the actual address encoding.
			return EncodeAddresses(null, 0);
		}

		protected int EncodeAddresses(byte[] destination, int position)
		{
			int compositeSize = 0;

			compositeSize += Encode(this.SourceAddress, destination, position + compositeSize);
			compositeSize += Encode(this.SourcePort, destination, position + compositeSize);
			compositeSize += Encode(this.DestAddress, destination, position + compositeSize);
			compositeSize += Encode(this.DestPort, destination, position + compositeSize);

			return compositeSize;
		}
	}
}
