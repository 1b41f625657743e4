/*
 * Static helpers that copy lists, returning null for a null source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorreTro.VirtualFirewall.CommonDataTypes.BasicDataHelper
{
    public class DataHelper
    {
        /// <summary>
        /// Each element's own Clone result is cast to T, so a null element, or a Clone that returns
        /// another type, throws.
        /// </summary>
        public static List<T> CloneList<T>(List<T> source) where T : ICloneable
        {
            List<T> result = null;
            if (source != null)
            {
                result = new List<T>();
                result.AddRange(source.Select(o => (T)o.Clone()));
            }
            return result;
        }

        /// <summary>
        /// Struct elements are copied by value, but reference fields inside the structs stay
        /// shared.
        /// </summary>
        public static List<T> CloneStructList<T>(List<T> source) where T : struct
        {
            List<T> result = null;
            if (source != null)
            {
                result = new List<T>();
                result.AddRange(source);
            }
            return result;
        }
    }
}
