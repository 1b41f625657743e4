namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represent week number value
    /// </summary>
    public enum WeekNumber
    {
        ///<summary>
        /// First week
        ///</summary>
        First,
        ///<summary>
        /// Second week
        ///</summary>
        Second,
        ///<summary>
        /// Third week
        ///</summary>
        Third,
        ///<summary>
        /// Fourth week
        ///</summary>
        Fourth,
        ///<summary>
        /// Last week
        ///</summary>
        Last
    };
}
