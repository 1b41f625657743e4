using System;
using System.Collections;

namespace LorreTro.WMI.WmiManagement
{
    /// <summary>
    /// Holds information about WMI method arguments
    /// </summary>
    [Serializable]
    public class WmiMethodInfo
    {
        /// <summary>
        /// Input arguments
        /// </summary>
        public ArrayList InParameters;
        /// <summary>
        /// Value indicating if the method is void
        /// </summary>
        public bool IsVoid;
        /// <summary>
        /// Output arguments
        /// </summary>
        public ArrayList OutParameters;
    }
}
