// Stands in for DevExpress.XtraEditors.Repository: the editors a grid column draws its cells with.
// Each item paints a cell plainly: a picture centred, a progress bar filled to the value, a button
// (beside the text, or filling the cell when the text editor is hidden) that raises ButtonPressed
// and ButtonClick.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name { get; set; }

        public object Tag { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>True when the item draws the cell itself instead of showing its text.</summary>
        internal virtual bool PaintsCell => false;

        internal virtual void DrawCell(Graphics g, Rectangle bounds, object value, string text, Font font, Color foreColor)
        {
        }
    }

    public class RepositoryItemCollection : Collection<RepositoryItem>
    {
        public void AddRange(RepositoryItem[] items)
        {
            foreach (var item in items)
                Add(item);
        }
    }

    /// <summary>Shows an Image value centred in the cell, shrunk to fit when it is larger.</summary>
    public class RepositoryItemPictureEdit : RepositoryItem
    {
        internal override bool PaintsCell => true;

        internal override void DrawCell(Graphics g, Rectangle bounds, object value, string text, Font font, Color foreColor)
        {
            if (!(value is Image image) || bounds.Width <= 2 || bounds.Height <= 2)
                return;
            float scale = Math.Min(1f, Math.Min((bounds.Width - 2) / (float)image.Width, (bounds.Height - 2) / (float)image.Height));
            int w = Math.Max(1, (int)(image.Width * scale));
            int h = Math.Max(1, (int)(image.Height * scale));
            g.DrawImage(image, new Rectangle(bounds.X + (bounds.Width - w) / 2, bounds.Y + (bounds.Height - h) / 2, w, h));
        }
    }

    /// <summary>
    /// Shows a number between Minimum and Maximum as a bar filled from StartColor to EndColor
    /// (the highlight colour when unset); ShowTitle writes the percentage (or the value, without
    /// PercentView) over it.
    /// </summary>
    public class RepositoryItemProgressBar : RepositoryItem
    {
        public int Minimum { get; set; }

        public int Maximum { get; set; } = 100;

        public bool ShowTitle { get; set; }

        public bool PercentView { get; set; } = true;

        public Color StartColor { get; set; } = Color.Empty;

        public Color EndColor { get; set; } = Color.Empty;

        internal override bool PaintsCell => true;

        internal override void DrawCell(Graphics g, Rectangle bounds, object value, string text, Font font, Color foreColor)
        {
            var frame = Rectangle.Inflate(bounds, -2, -3);
            if (frame.Width <= 2 || frame.Height <= 2)
                return;
            double number = 0;
            if (value != null && !(value is DBNull))
            {
                try
                {
                    number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    number = Minimum;
                }
            }
            double range = Maximum - Minimum;
            double fraction = range <= 0 ? 0 : Math.Max(0, Math.Min(1, (number - Minimum) / range));

            using (var back = new SolidBrush(SystemColors.Window))
                g.FillRectangle(back, frame);
            int filled = (int)Math.Round((frame.Width - 1) * fraction);
            if (filled > 0)
            {
                var bar = new Rectangle(frame.X + 1, frame.Y + 1, filled, frame.Height - 1);
                Color start = StartColor.IsEmpty ? SystemColors.Highlight : StartColor;
                Color end = EndColor.IsEmpty ? start : EndColor;
                using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(
                           new Rectangle(frame.X, frame.Y, frame.Width, frame.Height), start, end, 0f))
                    g.FillRectangle(brush, bar);
            }
            g.DrawRectangle(SystemPens.ControlDark, frame);

            if (ShowTitle)
            {
                string title = PercentView
                    ? ((int)Math.Round(fraction * 100)).ToString(CultureInfo.CurrentCulture) + "%"
                    : number.ToString(CultureInfo.CurrentCulture);
                // The bar has its own background, so the title keeps the text colour on a selected row too.
                TextRenderer.DrawText(g, title, font, frame, SystemColors.ControlText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            }
        }
    }

    /// <summary>
    /// A text with buttons at its right; with TextEditStyle HideTextEditor the buttons fill the
    /// cell. Pressing a button raises ButtonPressed, releasing it over the button ButtonClick.
    /// </summary>
    public class RepositoryItemButtonEdit : RepositoryItem
    {
        public RepositoryItemButtonEdit()
        {
            Buttons.Add(new EditorButton());
        }

        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();

        public TextEditStyles TextEditStyle { get; set; } = TextEditStyles.Standard;

        public event ButtonPressedEventHandler ButtonClick;

        public event ButtonPressedEventHandler ButtonPressed;

        internal override bool PaintsCell => true;

        internal void RaiseButtonPressed(EditorButton button)
        {
            ButtonPressed?.Invoke(this, new ButtonPressedEventArgs(button));
        }

        internal void RaiseButtonClick(EditorButton button)
        {
            ButtonClick?.Invoke(this, new ButtonPressedEventArgs(button));
        }

        /// <summary>The visible buttons and where they stand in a cell of the given bounds.</summary>
        internal IList<KeyValuePair<EditorButton, Rectangle>> LayoutButtons(Rectangle bounds, Font font)
        {
            var result = new List<KeyValuePair<EditorButton, Rectangle>>();
            var visible = Buttons.Where(b => b.Visible).ToList();
            if (visible.Count == 0)
                return result;
            var inner = Rectangle.Inflate(bounds, -1, -1);
            if (TextEditStyle == TextEditStyles.HideTextEditor)
            {
                int width = inner.Width / visible.Count;
                for (int i = 0; i < visible.Count; i++)
                {
                    int w = i == visible.Count - 1 ? inner.Width - width * i : width;
                    result.Add(new KeyValuePair<EditorButton, Rectangle>(visible[i], new Rectangle(inner.X + width * i, inner.Y, w, inner.Height)));
                }
                return result;
            }
            int right = inner.Right;
            for (int i = visible.Count - 1; i >= 0; i--)
            {
                int w = Math.Max(22, TextRenderer.MeasureText(visible[i].DisplayCaption, font).Width + 10);
                w = Math.Min(w, right - inner.X);
                if (w <= 0)
                    break;
                result.Insert(0, new KeyValuePair<EditorButton, Rectangle>(visible[i], new Rectangle(right - w, inner.Y, w, inner.Height)));
                right -= w;
            }
            return result;
        }

        internal override void DrawCell(Graphics g, Rectangle bounds, object value, string text, Font font, Color foreColor)
        {
            var buttons = LayoutButtons(bounds, font);
            if (TextEditStyle != TextEditStyles.HideTextEditor)
            {
                int textRight = buttons.Count > 0 ? buttons[0].Value.X : bounds.Right;
                var textBounds = new Rectangle(bounds.X + 2, bounds.Y, Math.Max(0, textRight - bounds.X - 4), bounds.Height);
                TextRenderer.DrawText(g, text ?? string.Empty, font, textBounds, foreColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            }
            foreach (var pair in buttons)
            {
                ControlPaint.DrawButton(g, pair.Value, ButtonState.Normal);
                TextRenderer.DrawText(g, pair.Key.DisplayCaption, font, pair.Value, SystemColors.ControlText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
