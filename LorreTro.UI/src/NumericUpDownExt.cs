using System;
using System.Windows.Forms;

namespace LorreTro.UI
{
    /// <summary>
    /// A NumericUpDown that also gives its value as a whole number (the dialogs of the Hyper-V
    /// Manager tab read ports, sizes and counts through IntValue).
    /// </summary>
    public class NumericUpDownExt : NumericUpDown
    {
        /// <summary>
        /// The value without its fraction; setting it sets Value, within Minimum and Maximum as
        /// Value requires.
        /// </summary>
        public int IntValue
        {
            get { return (int)Math.Truncate(Value); }
            set { Value = value; }
        }
    }
}
