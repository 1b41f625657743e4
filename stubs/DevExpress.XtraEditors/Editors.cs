// Stands in for the DevExpress.XtraEditors editors the callers use (DateEdit, SpinEdit,
// ComboBoxEdit) and for the editor namespaces they import without using anything from them.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("DevExpress.XtraGrid")]

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// A date and time editor. DateTime holds any value, DateTime.MinValue included; the picker
    /// shows it within the range it can show, and a date picked by the user becomes DateTime.
    /// </summary>
    public class DateEdit : DateTimePicker
    {
        private DateTime _dateTime;
        private bool _setting;

        public DateEdit()
        {
            Format = DateTimePickerFormat.Custom;
            var format = CultureInfo.CurrentCulture.DateTimeFormat;
            CustomFormat = format.ShortDatePattern + " " + format.ShortTimePattern;
            _dateTime = Value;
        }

        public DateTime DateTime
        {
            get => _dateTime;
            set
            {
                _dateTime = value;
                _setting = true;
                try
                {
                    Value = value < MinDate ? MinDate : value > MaxDate ? MaxDate : value;
                }
                finally
                {
                    _setting = false;
                }
            }
        }

        public object EditValue
        {
            get => _dateTime;
            set => DateTime = value is DateTime dateTime ? dateTime : DateTime.MinValue;
        }

        protected override void OnValueChanged(EventArgs eventargs)
        {
            if (!_setting)
                _dateTime = Value;
            base.OnValueChanged(eventargs);
        }
    }

    /// <summary>A numeric editor with up and down buttons.</summary>
    public class SpinEdit : NumericUpDown
    {
        public object EditValue
        {
            get => Value;
            set => Value = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A drop-down list whose EditValue is the selected item.</summary>
    public class ComboBoxEdit : ComboBox
    {
        public object EditValue
        {
            get => SelectedItem;
            set => SelectedItem = value;
        }
    }
}

namespace DevExpress.XtraEditors.ButtonPanel
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.XtraEditors.Filtering
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.XtraEditors.Registrator
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.XtraEditors.ViewInfo
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.XtraBars
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.XtraTab
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}
