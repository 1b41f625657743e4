// Stands in for DevExpress.XtraCharts.ChartControl: draws its series with GDI+. Pie and doughnut
// series fill the chart with one slice a point; the others share an XY diagram whose arguments
// (DateTime or text) run across and values up, with grid lines, constant lines and a legend.
// Titles stand centred above; a named palette gives the series (or a pie's points) their colours.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraCharts
{
    public class ChartControl : Control, ISupportInitialize
    {
        private static readonly Color[] DefaultColors =
        {
            Color.FromArgb(0x4F, 0x81, 0xBD), Color.FromArgb(0xC0, 0x50, 0x4D), Color.FromArgb(0x9B, 0xBB, 0x59),
            Color.FromArgb(0xF7, 0x96, 0x46), Color.FromArgb(0x80, 0x64, 0xA2), Color.FromArgb(0x4B, 0xAC, 0xC6),
            Color.FromArgb(0x7F, 0x7F, 0x7F), Color.FromArgb(0xD9, 0xB2, 0x2B)
        };

        private sealed class Root : ChartElement
        {
            private readonly ChartControl _chart;

            public Root(ChartControl chart)
            {
                _chart = chart;
            }

            internal override void Changed() => _chart.OnModelChanged();
        }

        private readonly Root _root;
        private readonly XYDiagram _xyDiagram;
        private readonly SimpleDiagram _simpleDiagram;
        private int _initCount;
        private string _paletteName;

        public ChartControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            _root = new Root(this);
            Series = new SeriesCollection { Owner = _root };
            Legend = new Legend { Owner = _root };
            Titles = new ChartTitleCollection { Owner = _root };
            _xyDiagram = new XYDiagram { Owner = _root };
            _simpleDiagram = new SimpleDiagram { Owner = _root };
            Size = new Size(300, 200);
        }

        public SeriesCollection Series { get; }

        /// <summary>The diagram of the series: a SimpleDiagram when the first series is a pie, else the XYDiagram.</summary>
        public Diagram Diagram => IsPie ? (Diagram)_simpleDiagram : _xyDiagram;

        public Legend Legend { get; }

        public ChartTitleCollection Titles { get; }

        /// <summary>The palettes by name; PaletteName picks the one the series (or a pie's points) take their colours from in turn.</summary>
        public PaletteRepository PaletteRepository { get; } = new PaletteRepository();

        public string PaletteName
        {
            get => _paletteName;
            set { _paletteName = value; OnModelChanged(); }
        }

        private Color PaletteColor(int index) =>
            _paletteName != null && PaletteRepository.TryGetValue(_paletteName, out var palette) && palette.Entries.Length > 0
                ? palette.Entries[index % palette.Entries.Length].Color
                : DefaultColors[index % DefaultColors.Length];

        public void BeginInit() => _initCount++;

        public void EndInit()
        {
            if (_initCount > 0 && --_initCount == 0)
                OnModelChanged();
        }

        private bool IsPie => Series.Count > 0 && Series[0].View is PieSeriesView;

        private void OnModelChanged()
        {
            if (_initCount > 0 || IsDisposed)
                return;
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(new MethodInvoker(Invalidate));
            else
                Invalidate();
        }

        private Color SeriesColor(Series series, int index) =>
            series.View.Color.IsEmpty ? PaletteColor(index) : series.View.Color;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var bounds = Rectangle.Inflate(ClientRectangle, -6, -6);
            foreach (var title in Titles)
            {
                var size = g.MeasureString(title.Text, Font);
                g.DrawString(title.Text, Font, Brushes.Black, bounds.X + (bounds.Width - size.Width) / 2, bounds.Y);
                bounds = new Rectangle(bounds.X, bounds.Y + (int)Math.Ceiling(size.Height) + 2, bounds.Width, bounds.Height - (int)Math.Ceiling(size.Height) - 2);
            }
            if (bounds.Width < 20 || bounds.Height < 20)
                return;
            if (IsPie)
                DrawPies(g, bounds);
            else
                DrawXY(g, bounds);
        }

        private void DrawPies(Graphics g, Rectangle bounds)
        {
            var pies = Series.Where(s => s.Visible && s.View is PieSeriesView).ToList();
            var legend = new List<KeyValuePair<string, Color>>();
            if (pies.Count > 0)
                for (int i = 0; i < pies[0].Points.Count; i++)
                {
                    var point = pies[0].Points[i];
                    legend.Add(new KeyValuePair<string, Color>(point.Argument, point.Color.IsEmpty ? PaletteColor(i) : point.Color));
                }
            var area = DrawLegend(g, bounds, legend);
            if (pies.Count == 0)
                return;
            int width = area.Width / pies.Count;
            for (int p = 0; p < pies.Count; p++)
            {
                var cell = new Rectangle(area.X + width * p, area.Y, width, area.Height);
                int size = Math.Min(cell.Width, cell.Height) - 8;
                if (size < 8)
                    continue;
                var pie = new Rectangle(cell.X + (cell.Width - size) / 2, cell.Y + (cell.Height - size) / 2, size, size);
                var points = pies[p].Points.ToList();
                double total = points.Sum(pt => Math.Max(0, pt.Value));
                if (total <= 0)
                {
                    using (var pen = new Pen(Color.LightGray))
                        g.DrawEllipse(pen, pie);
                }
                else
                {
                    float start = -90f;
                    for (int i = 0; i < points.Count; i++)
                    {
                        float sweep = (float)(Math.Max(0, points[i].Value) / total * 360.0);
                        if (sweep <= 0)
                            continue;
                        var color = points[i].Color.IsEmpty ? PaletteColor(i) : points[i].Color;
                        using (var brush = new SolidBrush(color))
                            g.FillPie(brush, pie, start, sweep);
                        g.DrawPie(Pens.White, pie, start, sweep);
                        double middle = (start + sweep / 2) * Math.PI / 180;
                        string label = (points[i].Value / total).ToString("P0", CultureInfo.CurrentCulture);
                        var labelSize = g.MeasureString(label, Font);
                        var center = new PointF(pie.X + pie.Width / 2f + (float)(Math.Cos(middle) * size * 0.32),
                                                pie.Y + pie.Height / 2f + (float)(Math.Sin(middle) * size * 0.32));
                        g.DrawString(label, Font, Brushes.White, center.X - labelSize.Width / 2, center.Y - labelSize.Height / 2);
                        start += sweep;
                    }
                }
                if (pies[p].View is DoughnutSeriesView)
                {
                    var hole = Rectangle.Inflate(pie, -size / 4, -size / 4);
                    using (var brush = new SolidBrush(BackColor))
                        g.FillEllipse(brush, hole);
                }
            }
        }

        /// <summary>Draws the legend at the right and gives back the room left for the diagram.</summary>
        private Rectangle DrawLegend(Graphics g, Rectangle bounds, List<KeyValuePair<string, Color>> entries)
        {
            entries = entries.Where(en => !string.IsNullOrEmpty(en.Key)).ToList();
            if (!Legend.Visible || entries.Count == 0)
                return bounds;
            float textWidth = entries.Max(en => g.MeasureString(en.Key, Font).Width);
            int width = (int)Math.Ceiling(textWidth) + 24;
            if (width > bounds.Width / 2)
                return bounds;
            int lineHeight = Font.Height + 2;
            var box = new Rectangle(bounds.Right - width, bounds.Y, width, lineHeight * entries.Count + 6);
            g.DrawRectangle(Pens.LightGray, box);
            for (int i = 0; i < entries.Count; i++)
            {
                int y = box.Y + 3 + i * lineHeight;
                using (var brush = new SolidBrush(entries[i].Value))
                    g.FillRectangle(brush, box.X + 4, y + (lineHeight - 10) / 2, 10, 10);
                g.DrawString(entries[i].Key, Font, Brushes.Black, box.X + 18, y);
            }
            return new Rectangle(bounds.X, bounds.Y, bounds.Width - width - 6, bounds.Height);
        }

        private void DrawXY(Graphics g, Rectangle bounds)
        {
            var diagram = _xyDiagram;
            var series = Series.Where(s => s.Visible && !(s.View is PieSeriesView)).ToList();
            var allPoints = series.SelectMany(s => s.Points).ToList();
            bool timeAxis = allPoints.Count > 0 && allPoints.All(p => p.IsDateTime);
            var categories = timeAxis ? new List<string>() : allPoints.Select(p => p.Argument).Distinct().ToList();

            var legend = new List<KeyValuePair<string, Color>>();
            for (int i = 0; i < Series.Count; i++)
                if (Series[i].Visible && Series[i].ShowInLegend)
                    legend.Add(new KeyValuePair<string, Color>(Series[i].Name, SeriesColor(Series[i], i)));
            foreach (var line in diagram.AxisY.ConstantLines.Concat(diagram.AxisX.ConstantLines))
                if (line.ShowInLegend)
                    legend.Add(new KeyValuePair<string, Color>(line.Name, LineColor(line)));
            var area = DrawLegend(g, bounds, legend);

            // The value range: the one set on the axis, else the values and the constant lines, from 0.
            double min, max;
            var yRange = diagram.AxisY.VisualRange;
            if (!yRange.Auto && TryNumber(yRange.MinValue, out min) && TryNumber(yRange.MaxValue, out max) && max > min)
            {
            }
            else
            {
                var values = allPoints.Select(p => p.Value).ToList();
                foreach (var line in diagram.AxisY.ConstantLines)
                    if (TryNumber(line.AxisValue, out double v))
                        values.Add(v);
                min = Math.Min(0, values.Count > 0 ? values.Min() : 0);
                max = values.Count > 0 ? values.Max() : 1;
                if (max <= min)
                    max = min + 1;
                max += (max - min) * 0.05;
            }

            // The argument range.
            double argMin = 0, argMax = 1;
            if (timeAxis)
            {
                argMin = allPoints.Min(p => p.DateTimeArgument.Ticks);
                argMax = allPoints.Max(p => p.DateTimeArgument.Ticks);
                if (argMax <= argMin)
                {
                    argMin -= TimeSpan.TicksPerMinute;
                    argMax += TimeSpan.TicksPerMinute;
                }
            }

            var yTicks = NiceTicks(min, max, 5);
            float labelWidth = yTicks.Select(t => g.MeasureString(FormatValue(t), Font).Width).DefaultIfEmpty(20).Max();
            var plot = new Rectangle(area.X + (int)labelWidth + 6, area.Y + 4, area.Width - (int)labelWidth - 12, area.Height - Font.Height - 10);
            if (plot.Width < 10 || plot.Height < 10)
                return;

            Func<double, float> yOf = v => plot.Bottom - (float)((v - min) / (max - min) * plot.Height);
            Func<SeriesPoint, float> xOf;
            if (timeAxis)
                xOf = p => plot.X + (float)((p.DateTimeArgument.Ticks - argMin) / (argMax - argMin) * plot.Width);
            else
            {
                float step = categories.Count > 0 ? plot.Width / (float)categories.Count : plot.Width;
                xOf = p => plot.X + step * (categories.IndexOf(p.Argument) + 0.5f);
            }

            // Grid lines and value labels.
            using (var gridPen = new Pen(Color.FromArgb(230, 230, 230)))
                foreach (double tick in yTicks)
                {
                    float y = yOf(tick);
                    if (y < plot.Top - 1 || y > plot.Bottom + 1)
                        continue;
                    g.DrawLine(gridPen, plot.Left, y, plot.Right, y);
                    string text = FormatValue(tick);
                    var size = g.MeasureString(text, Font);
                    g.DrawString(text, Font, Brushes.DimGray, plot.Left - size.Width - 3, y - size.Height / 2);
                }
            g.DrawRectangle(Pens.Gray, plot);

            // Argument labels.
            if (timeAxis)
            {
                var span = TimeSpan.FromTicks((long)(argMax - argMin));
                string format = span.TotalDays <= 1 ? "t" : span.TotalDays <= 7 ? "g" : "d";
                for (int i = 0; i <= 4; i++)
                {
                    var time = new DateTime((long)(argMin + (argMax - argMin) * i / 4));
                    string text = time.ToString(format, CultureInfo.CurrentCulture);
                    var size = g.MeasureString(text, Font);
                    float x = plot.X + plot.Width * i / 4f - size.Width / 2;
                    x = Math.Max(area.X, Math.Min(x, area.Right - size.Width));
                    g.DrawString(text, Font, Brushes.DimGray, x, plot.Bottom + 3);
                }
            }
            else
                foreach (string category in categories)
                {
                    var size = g.MeasureString(category, Font);
                    float x = plot.X + plot.Width / (float)categories.Count * (categories.IndexOf(category) + 0.5f) - size.Width / 2;
                    g.DrawString(category, Font, Brushes.DimGray, x, plot.Bottom + 3);
                }

            var clip = g.Clip;
            g.SetClip(Rectangle.Inflate(plot, 1, 1));
            int bars = series.Count(s => s.View is SideBySideBarSeriesView);
            int bar = 0;
            for (int i = 0; i < Series.Count; i++)
            {
                var s = Series[i];
                if (!series.Contains(s) || s.Points.Count == 0)
                    continue;
                var color = SeriesColor(s, i);
                var points = s.Points.OrderBy(p => timeAxis ? p.DateTimeArgument.Ticks : categories.IndexOf(p.Argument))
                    .Select(p => new PointF(xOf(p), yOf(p.Value))).ToArray();
                float baseline = yOf(Math.Max(min, Math.Min(0, max)));
                switch (s.View)
                {
                    case AreaSeriesView _:
                        if (points.Length > 1)
                        {
                            var polygon = new List<PointF> { new PointF(points[0].X, baseline) };
                            polygon.AddRange(points);
                            polygon.Add(new PointF(points[points.Length - 1].X, baseline));
                            using (var brush = new SolidBrush(Color.FromArgb(110, color)))
                                g.FillPolygon(brush, polygon.ToArray());
                        }
                        DrawPolyline(g, points, color, 1, DashStyle.Solid);
                        break;
                    case SideBySideBarSeriesView _:
                        float slot = (timeAxis ? plot.Width / (float)Math.Max(1, points.Length) : plot.Width / (float)Math.Max(1, categories.Count)) * 0.7f;
                        float width = slot / Math.Max(1, bars);
                        using (var brush = new SolidBrush(color))
                            foreach (var p in points)
                            {
                                float x = p.X - slot / 2 + width * bar;
                                g.FillRectangle(brush, x, Math.Min(p.Y, baseline), Math.Max(1, width - 1), Math.Abs(baseline - p.Y));
                            }
                        bar++;
                        break;
                    case PointSeriesView _:
                        using (var brush = new SolidBrush(color))
                            foreach (var p in points)
                                g.FillEllipse(brush, p.X - 3, p.Y - 3, 6, 6);
                        break;
                    default:
                        var line = s.View as LineSeriesView;
                        DrawPolyline(g, points, color, line?.LineStyle.Thickness ?? 2, line?.LineStyle.DashStyle ?? DashStyle.Solid);
                        break;
                }
            }

            foreach (var constantLine in diagram.AxisY.ConstantLines)
            {
                if (!TryNumber(constantLine.AxisValue, out double value))
                    continue;
                float y = yOf(value);
                using (var pen = MakePen(LineColor(constantLine), constantLine.LineStyle.Thickness, constantLine.LineStyle.DashStyle))
                    g.DrawLine(pen, plot.Left, y, plot.Right, y);
                if (constantLine.Title.Visible)
                {
                    string title = string.IsNullOrEmpty(constantLine.Title.Text) ? constantLine.Name : constantLine.Title.Text;
                    var size = g.MeasureString(title, Font);
                    using (var brush = new SolidBrush(LineColor(constantLine)))
                        g.DrawString(title, Font, brush, plot.Right - size.Width - 2, y - size.Height);
                }
            }
            foreach (var constantLine in diagram.AxisX.ConstantLines)
            {
                float x;
                if (timeAxis && constantLine.AxisValue is DateTime time)
                    x = plot.X + (float)((time.Ticks - argMin) / (argMax - argMin) * plot.Width);
                else if (!timeAxis && constantLine.AxisValue != null && categories.Contains(constantLine.AxisValue.ToString()))
                    x = plot.X + plot.Width / (float)categories.Count * (categories.IndexOf(constantLine.AxisValue.ToString()) + 0.5f);
                else
                    continue;
                using (var pen = MakePen(LineColor(constantLine), constantLine.LineStyle.Thickness, constantLine.LineStyle.DashStyle))
                    g.DrawLine(pen, x, plot.Top, x, plot.Bottom);
            }
            g.Clip = clip;
        }

        private static Color LineColor(ConstantLine line) => line.Color.IsEmpty ? Color.Black : line.Color;

        private static void DrawPolyline(Graphics g, PointF[] points, Color color, int thickness, DashStyle dashStyle)
        {
            if (points.Length == 0)
                return;
            if (points.Length == 1)
            {
                using (var brush = new SolidBrush(color))
                    g.FillEllipse(brush, points[0].X - 2.5f, points[0].Y - 2.5f, 5, 5);
                return;
            }
            using (var pen = MakePen(color, thickness, dashStyle))
                g.DrawLines(pen, points);
        }

        private static Pen MakePen(Color color, int thickness, DashStyle dashStyle)
        {
            var pen = new Pen(color, Math.Max(1, thickness));
            switch (dashStyle)
            {
                case DashStyle.Dash: pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash; break;
                case DashStyle.Dot: pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot; break;
                case DashStyle.DashDot: pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot; break;
                case DashStyle.DashDotDot: pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot; break;
            }
            return pen;
        }

        private static bool TryNumber(object value, out double number)
        {
            number = 0;
            if (value == null)
                return false;
            try
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return !double.IsNaN(number) && !double.IsInfinity(number);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return false;
            }
        }

        private static string FormatValue(double value) => value.ToString("0.##", CultureInfo.CurrentCulture);

        /// <summary>About count round steps from min to max.</summary>
        private static List<double> NiceTicks(double min, double max, int count)
        {
            double raw = (max - min) / count;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double residual = raw / magnitude;
            double step = (residual > 5 ? 10 : residual > 2 ? 5 : residual > 1 ? 2 : 1) * magnitude;
            var ticks = new List<double>();
            for (double t = Math.Ceiling(min / step) * step; t <= max + step * 1e-9; t += step)
                ticks.Add(Math.Abs(t) < step * 1e-9 ? 0 : t);
            return ticks;
        }
    }
}
