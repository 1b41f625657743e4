// Stands in for DevExpress.XtraEditors.Controls: the buttons of a button editor and the arguments of
// their press and click events.
using System;
using System.Collections.ObjectModel;

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines
    {
        Ellipsis,
        Glyph
    }

    public enum TextEditStyles
    {
        Standard,
        DisableTextEditor,
        HideTextEditor
    }

    /// <summary>
    /// One button of a button editor. A Glyph button shows its Caption; an Ellipsis button shows
    /// "..." unless it has a Caption.
    /// </summary>
    public class EditorButton
    {
        public EditorButton()
        {
        }

        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public EditorButton(ButtonPredefines kind, string caption)
        {
            Kind = kind;
            Caption = caption;
        }

        public ButtonPredefines Kind { get; set; } = ButtonPredefines.Ellipsis;

        public string Caption { get; set; } = string.Empty;

        public bool Visible { get; set; } = true;

        public object Tag { get; set; }

        internal string DisplayCaption =>
            string.IsNullOrEmpty(Caption) && Kind == ButtonPredefines.Ellipsis ? "..." : Caption ?? string.Empty;
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons)
        {
            foreach (var button in buttons)
                Add(button);
        }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button)
        {
            Button = button;
        }

        public EditorButton Button { get; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
}
