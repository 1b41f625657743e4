namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Defines Event Levels Values
    /// </summary>
    public enum EventLevels
    {
        /// <summary>
        /// Lower numbers are more severe, so comparisons by value order severity with Critical
        /// first; numbering starts at 1, leaving 0 unused.
        /// </summary>
        Critical = 1,
        Error = 2,
        Warning = 3,
        Information = 4,

        /// <summary>
        /// No alert at all (e.g. a counter trend that stays below its thresholds).
        /// </summary>
        Normal = 5
    }
}
