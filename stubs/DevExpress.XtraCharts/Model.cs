// Stands in for the DevExpress.XtraCharts chart model: series of points (a DateTime or text
// argument and values), their views, the XY diagram with its axes, visual ranges and constant
// lines, and the legend. Every change redraws the chart that holds it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.XtraCharts
{
    public enum ViewType
    {
        Line,
        Spline,
        Area,
        Bar,
        Point,
        Pie,
        Doughnut
    }

    public enum DashStyle
    {
        Empty,
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot
    }

    /// <summary>Something of a chart whose change redraws it.</summary>
    public abstract class ChartElement
    {
        internal ChartElement Owner { get; set; }

        internal virtual void Changed() => Owner?.Changed();
    }

    /// <summary>A list of chart elements that redraws the chart when it changes.</summary>
    public abstract class ChartElementCollection<T> : ChartElement, IEnumerable<T> where T : ChartElement
    {
        private readonly List<T> _items = new List<T>();

        public int Count => _items.Count;

        public T this[int index] => _items[index];

        public int Add(T item)
        {
            item.Owner = this;
            _items.Add(item);
            Changed();
            return _items.Count - 1;
        }

        public void AddRange(T[] items)
        {
            foreach (var item in items)
            {
                item.Owner = this;
                _items.Add(item);
            }
            Changed();
        }

        public void Clear()
        {
            foreach (var item in _items)
                item.Owner = null;
            _items.Clear();
            Changed();
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>A point: its argument (a DateTime or a text) and its values (the first is drawn).</summary>
    public class SeriesPoint : ChartElement
    {
        public SeriesPoint(DateTime argument, params double[] values)
        {
            DateTimeArgument = argument;
            IsDateTime = true;
            Argument = argument.ToString();
            Values = values ?? new double[0];
        }

        public SeriesPoint(string argument, params double[] values)
        {
            Argument = argument ?? string.Empty;
            Values = values ?? new double[0];
        }

        public string Argument { get; }

        public DateTime DateTimeArgument { get; }

        public double[] Values { get; }

        /// <summary>The point's own colour (a pie slice); empty takes the palette's.</summary>
        public Color Color { get; set; } = Color.Empty;

        internal bool IsDateTime { get; }

        internal double Value => Values.Length > 0 ? Values[0] : 0;
    }

    public class SeriesPointCollection : ChartElementCollection<SeriesPoint>
    {
    }

    public class LineStyle : ChartElement
    {
        private DashStyle _dashStyle = DashStyle.Solid;
        private int _thickness = 1;

        public DashStyle DashStyle
        {
            get => _dashStyle;
            set { _dashStyle = value; Changed(); }
        }

        public int Thickness
        {
            get => _thickness;
            set { _thickness = Math.Max(1, value); Changed(); }
        }
    }

    /// <summary>How a series is drawn; an empty Color takes the palette's colour for the series.</summary>
    public abstract class SeriesViewBase : ChartElement
    {
        private Color _color = Color.Empty;

        public Color Color
        {
            get => _color;
            set { _color = value; Changed(); }
        }

        internal abstract ViewType ViewType { get; }

        internal static SeriesViewBase Create(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.Spline: return new SplineSeriesView();
                case ViewType.Area: return new AreaSeriesView();
                case ViewType.Bar: return new SideBySideBarSeriesView();
                case ViewType.Point: return new PointSeriesView();
                case ViewType.Pie: return new PieSeriesView();
                case ViewType.Doughnut: return new DoughnutSeriesView();
                default: return new LineSeriesView();
            }
        }
    }

    public class LineSeriesView : SeriesViewBase
    {
        public LineSeriesView()
        {
            LineStyle = new LineStyle { Owner = this, Thickness = 2 };
        }

        public LineStyle LineStyle { get; }

        internal override ViewType ViewType => ViewType.Line;
    }

    public class SplineSeriesView : LineSeriesView
    {
        internal override ViewType ViewType => ViewType.Spline;
    }

    public class AreaSeriesView : SeriesViewBase
    {
        internal override ViewType ViewType => ViewType.Area;
    }

    public class SideBySideBarSeriesView : SeriesViewBase
    {
        internal override ViewType ViewType => ViewType.Bar;
    }

    public class PointSeriesView : SeriesViewBase
    {
        internal override ViewType ViewType => ViewType.Point;
    }

    public class PieSeriesView : SeriesViewBase
    {
        internal override ViewType ViewType => ViewType.Pie;
    }

    public class DoughnutSeriesView : PieSeriesView
    {
        internal override ViewType ViewType => ViewType.Doughnut;
    }

    public class Series : ChartElement
    {
        private SeriesViewBase _view;
        private string _name = string.Empty;
        private bool _visible = true;
        private bool _showInLegend = true;

        public Series() : this(string.Empty, ViewType.Line)
        {
        }

        public Series(string name, ViewType viewType)
        {
            _name = name ?? string.Empty;
            Points = new SeriesPointCollection { Owner = this };
            View = SeriesViewBase.Create(viewType);
        }

        public string Name
        {
            get => _name;
            set { _name = value ?? string.Empty; Changed(); }
        }

        public SeriesViewBase View
        {
            get => _view;
            set
            {
                _view = value ?? SeriesViewBase.Create(ViewType.Line);
                _view.Owner = this;
                Changed();
            }
        }

        public SeriesPointCollection Points { get; }

        public bool Visible
        {
            get => _visible;
            set { _visible = value; Changed(); }
        }

        public bool ShowInLegend
        {
            get => _showInLegend;
            set { _showInLegend = value; Changed(); }
        }
    }

    public class SeriesCollection : ChartElementCollection<Series>
    {
    }

    public class ConstantLineTitle : ChartElement
    {
        private bool _visible = true;
        private string _text = string.Empty;

        public bool Visible
        {
            get => _visible;
            set { _visible = value; Changed(); }
        }

        /// <summary>The title; empty shows the line's name.</summary>
        public string Text
        {
            get => _text;
            set { _text = value ?? string.Empty; Changed(); }
        }
    }

    /// <summary>A line across the diagram at a value of its axis (a threshold).</summary>
    public class ConstantLine : ChartElement
    {
        private string _name = string.Empty;
        private object _axisValue;
        private Color _color = Color.Empty;
        private bool _showInLegend = true;

        public ConstantLine()
        {
            LineStyle = new LineStyle { Owner = this };
            Title = new ConstantLineTitle { Owner = this };
        }

        public ConstantLine(string name) : this()
        {
            _name = name ?? string.Empty;
        }

        public ConstantLine(string name, object axisValue) : this(name)
        {
            _axisValue = axisValue;
        }

        public string Name
        {
            get => _name;
            set { _name = value ?? string.Empty; Changed(); }
        }

        public object AxisValue
        {
            get => _axisValue;
            set { _axisValue = value; Changed(); }
        }

        public Color Color
        {
            get => _color;
            set { _color = value; Changed(); }
        }

        public bool ShowInLegend
        {
            get => _showInLegend;
            set { _showInLegend = value; Changed(); }
        }

        public LineStyle LineStyle { get; }

        public ConstantLineTitle Title { get; }
    }

    public class ConstantLineCollection : ChartElementCollection<ConstantLine>
    {
    }

    /// <summary>The range an axis shows: its own (Auto), or the one SetMinMaxValues gives.</summary>
    public class VisualRange : ChartElement
    {
        private bool _auto = true;

        public bool Auto
        {
            get => _auto;
            set { _auto = value; Changed(); }
        }

        public object MinValue { get; private set; }

        public object MaxValue { get; private set; }

        public void SetMinMaxValues(object minValue, object maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            _auto = false;
            Changed();
        }
    }

    public abstract class Axis : ChartElement
    {
        protected Axis()
        {
            VisualRange = new VisualRange { Owner = this };
            ConstantLines = new ConstantLineCollection { Owner = this };
        }

        public VisualRange VisualRange { get; }

        public ConstantLineCollection ConstantLines { get; }
    }

    public class AxisX : Axis
    {
    }

    public class AxisY : Axis
    {
    }

    public abstract class Diagram : ChartElement
    {
    }

    /// <summary>The diagram of line, area, bar and point series: arguments across, values up.</summary>
    public class XYDiagram : Diagram
    {
        public XYDiagram()
        {
            AxisX = new AxisX { Owner = this };
            AxisY = new AxisY { Owner = this };
        }

        public AxisX AxisX { get; }

        public AxisY AxisY { get; }
    }

    /// <summary>The diagram of pie series.</summary>
    public class SimpleDiagram : Diagram
    {
    }

    public class Legend : ChartElement
    {
        private bool _visible = true;

        public bool Visible
        {
            get => _visible;
            set { _visible = value; Changed(); }
        }
    }

    /// <summary>A title drawn centred above the diagram.</summary>
    public class ChartTitle : ChartElement
    {
        private string _text = string.Empty;

        public string Text
        {
            get => _text;
            set { _text = value ?? string.Empty; Changed(); }
        }
    }

    public class ChartTitleCollection : ChartElementCollection<ChartTitle>
    {
    }

    /// <summary>A named list of colours.</summary>
    public class Palette
    {
        public Palette(string name, params PaletteEntry[] entries)
        {
            Name = name;
            Entries = entries;
        }

        public string Name { get; }

        public PaletteEntry[] Entries { get; }
    }

    public class PaletteEntry
    {
        public PaletteEntry(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class PaletteRepository : Dictionary<string, Palette>
    {
    }
}

namespace DevExpress.Charts.Native
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.XtraCharts.Designer.Native
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}
