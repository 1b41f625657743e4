using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Antivirus action type
    /// </summary>
    [DataContract]
    public enum AVActionType
    {
        ///<summary>
        /// Start on demand scan
        ///</summary>
        [EnumMember]
        Start,

        ///<summary>
        /// Start on demand full scan
        ///</summary>
        [EnumMember]
        StartFull,

        ///<summary>
        /// Stop scan
        ///</summary>
        [EnumMember]
        Stop,

        ///<summary>
        /// Pause scan
        ///</summary>
        [EnumMember]
        Pause,

        ///<summary>
        /// Resume scan
        ///</summary>
        [EnumMember]
        Resume,

        ///<summary>
        /// Query scan state
        ///</summary>
        [EnumMember]
        QueryState,

        /// <summary>
        /// Update virus definitions
        /// </summary>
        [EnumMember]
        UpdateDefinitions
    };
}
