/*
 * A message record whose public fields XmlSerializer writes as XML attributes. TypeOfData tags the
 * payload kind, and QueryResult lists processing states.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace LorreTro.CommonHelpers
{
    public class PipeMessageData
    {
        /// <summary>
        /// Values run Log=0 through VMState=6, and the names below are aliases. AVQuery, AVResponse
        /// and ResponseData all equal AV (3), and RulesModificatioin equals VMState (6), so a
        /// receiver cannot tell aliases apart.
        /// </summary>
        public enum TypeOfData
        {
            Log,
            RulesModification,
            CheckAgent,
            AV,
            GlobalSettings,
            VMSettings,
            VMState,
            // Names the senders and the service use for the same messages.
            MsgUpdateRules = RulesModification,
            UpdateVMRules = RulesModification,
            RulesModificatioin = VMState,
            UpdateMachineRules = VMState,
            VMSettingsChanged = VMSettings,
            GeneralSettings = GlobalSettings,
            AVQuery = AV,
            AVResponse = AV,
            ResponseData = AV
        };

        public enum QueryResult
        {
            Added,
            Processing,
            Success,
            Error
        }
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when
        /// deserializing.
        /// </summary>
        public PipeMessageData()
        {

        }

        public PipeMessageData(TypeOfData DataType)
        {
            this.DataType = DataType;
        }

        [XmlAttribute]
        public Guid Id;

        [XmlAttribute]
        public Guid VMId;

        [XmlAttribute]
        public String Information;

        [XmlAttribute]
        public TypeOfData DataType;

        /// <summary>
        /// In the XML this field is named LogRecordsCount, not Count.
        /// </summary>
        [XmlAttribute("LogRecordsCount")]
        public int Count;

        [XmlAttribute]
        public String LogRecordData;

        [XmlAttribute]
        public String ErrorInformation;

    }
}
