/*
 * Packs a VM's rule list, settings and state into one versioned binary record, which the base
 * class can also turn into Base64 text. The write order is a version byte, then the settings, then
 * the state, then a 32-bit rule count followed by each rule. Reading picks a layout from the
 * version byte: version 1 records have no state, while version 2 matches what is written. Settings
 * and VMState must be set before sizing or writing. The parameterless constructor leaves them
 * null, so either FromByteArray or the three-argument constructor has to fill them first.
 */
using System.Collections.Generic;
using System;


namespace LorreTro.CommonHelpers.CommonData
{
    public class VMSettingsBackup : EncodedObjectBase<VMSettingsBackup>
    {
        public List<Rule> RulesList { get; set; }
        public VMSettings Settings { get; set; }
        public VMState VMState { get; set; }

        /// <summary>
        /// Always written as the first byte. FromByteArray accepts only 1 or 2 and throws
        /// InvalidCastException for any other value.
        /// </summary>
        private byte CurrentVersion = 2;

        public VMSettingsBackup(List<Rule> rulesList, VMSettings settings, VMState vmState)
        {
            this.RulesList = rulesList;
            this.Settings = settings;
            this.VMState = vmState;
        }

        public VMSettingsBackup()
        {
            this.RulesList = new List<Rule>();
            this.Settings = null;
            this.VMState = null;
        }

        /// <summary>
        /// Returns the bytes consumed from offset, counting the version byte. The version helpers
        /// return lengths measured from their own start, so adding them to newOffset keeps a single
        /// running position.
        /// </summary>
        public override int FromByteArray(byte[] binData, int offset)
        {
            int newOffset = offset;
			byte version;
            newOffset += DecodeByte(binData, newOffset, out version); 
			
            switch (version)
			{
				case 1:
                    newOffset += DeserializeVersion1(binData, newOffset);
                    break;
                case 2:
                    newOffset += DeserializeVersion2(binData, newOffset);
                    break;
                default:
                    throw new InvalidCastException("Invalid VM Backup Settings version or format");
            }

            return newOffset - offset;
        }


        private int DeserializeVersion1(byte[] binData, int offset)
        {
            int newOffset = offset;
			
            // setting 
            VMSettings settings;
            newOffset += VMSettings.Deserialize(binData, newOffset, out settings);
            this.Settings = settings;
            // Version 1 records carry no state, so a Normal state is filled in.
            this.VMState = new VMState(VMState.Normal);

            //rules
            List<Rule> rules;
            newOffset += DeserializeRules(binData, newOffset, out rules);
            this.RulesList = rules;

            return newOffset - offset;
        }

        private int DeserializeVersion2(byte[] binData, int offset)
        {
            int newOffset = offset;
            VMSettings settings = null;
            VMState state = null;
			
            // setting 
            newOffset += VMSettings.Deserialize(binData, newOffset, out settings);
            this.Settings = settings;
            newOffset += VMState.Deserialize(binData, newOffset, out state);
            this.VMState = state;
            

            //rules
            List<Rule> rules;
            newOffset += DeserializeRules(binData, newOffset, out rules);
            this.RulesList = rules;

            return newOffset - offset;
        }

        private int SerializeRules(byte[] buffer, int offset)
        {
            int newOffset = offset;

            // Count is an int, so it takes 4 bytes. This must stay in step with the DecodeInt32
            // call in DeserializeRules.
            newOffset += Encode(this.RulesList.Count, buffer, newOffset);

            foreach (Rule rule in RulesList)
            {
                newOffset += rule.SerializeToBinary(buffer, newOffset);
            }

            return newOffset - offset;

        }

        private int DeserializeRules(byte[] binBuffer, int offset, out List<Rule> rules)
        {
            int newOffset = offset;

            rules = new List<Rule>();

            // rules count
            int count;
            newOffset += DecodeInt32(binBuffer, newOffset, out count);
            // Rejects a negative count or one larger than the bytes left. For example, a count of
            // 50 with 10 bytes remaining throws before the loop begins.
            if (count < 0 || count > binBuffer.Length - newOffset)
            {
                throw new ArgumentException(string.Format("Unexpected number of rules in binary data: {0}.", count), "binBuffer");
            }
            for (int i = 0; i < count; i++)
            {
                Rule rule;
                newOffset += Rule.Deserialize(binBuffer, newOffset, out rule);
                rules.Add(rule);
            }

            return newOffset - offset;
        }

        /// <summary>
        /// Sizes the rules by running SerializeRules with a null buffer. The total is 1 version
        /// byte, plus settings, plus state, plus the 4-byte count and the rules, and it must equal
        /// what SerializeToBinary writes.
        /// </summary>
        public override int GetSerializedSize()
        {
            //rules
            int size = this.SerializeRules(null, 0);
            //settings
            size += this.Settings.GetSerializedSize();
            size += this.VMState.GetSerializedSize();
            // version
            size += 1;
            return size;
        }

        public override int SerializeToBinary(byte[] binaryData, int offset)
        {
            int newOffset = offset;
            
			// This order matches DeserializeVersion2 and must change with it.
			newOffset += Encode(CurrentVersion, binaryData, newOffset);
            newOffset += this.Settings.SerializeToBinary(binaryData, newOffset);
            newOffset += this.VMState.SerializeToBinary(binaryData, newOffset);
            newOffset += this.SerializeRules(binaryData, newOffset);
            
            return newOffset - offset;
        }
    }
}
