/*
 * Groups one head FancyDictionary with a list of leaf FancyDictionary entries.
 */
using System.Collections.Generic;

namespace LorreTro.SysPrepUtils.ConfigHelpers
{
    internal struct AggregateList
    {
        public FancyDictionary Head;
        /// <summary>
        /// Null in default instances until assigned.
        /// </summary>
        public List<FancyDictionary> Leaves;
    }
}
