// Stands in for DevExpress.Utils and DevExpress.Data (shared enums, the display format of a value
// and the cell appearance options a grid column sets).
using System;
using System.Globalization;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }

    public enum FormatType
    {
        None,
        Numeric,
        DateTime,
        Custom
    }

    public enum HorzAlignment
    {
        Default,
        Near,
        Center,
        Far
    }

    /// <summary>
    /// How a value is turned into its display text: FormatString is a .NET format ("B" for a Guid,
    /// "0\%" for a number), or a composite format holding "{0}".
    /// </summary>
    public class FormatInfo
    {
        public string FormatString { get; set; } = string.Empty;

        public FormatType FormatType { get; set; }

        public string GetDisplayText(object value)
        {
            if (value == null || value is DBNull)
                return string.Empty;
            if (!string.IsNullOrEmpty(FormatString))
            {
                if (FormatString.Contains("{0"))
                    return string.Format(CultureInfo.CurrentCulture, FormatString, value);
                if (value is IFormattable formattable)
                    return formattable.ToString(FormatString, CultureInfo.CurrentCulture);
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class AppearanceOptions
    {
        public bool UseTextOptions { get; set; }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
    }

    public class AppearanceObject
    {
        public AppearanceOptions Options { get; } = new AppearanceOptions();

        public TextOptions TextOptions { get; } = new TextOptions();
    }
}

namespace DevExpress.Utils.Menu
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.Data
{
    /// <summary>
    /// The type of an unbound column's values; anything but Bound makes the grid ask for them
    /// through CustomUnboundColumnData.
    /// </summary>
    public enum UnboundColumnType
    {
        Bound,
        Integer,
        Decimal,
        DateTime,
        String,
        Boolean,
        Object
    }
}
