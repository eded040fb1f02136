// Stand-in for the chart library's views (LightningChartLib.WPF.Charting.Views, .Views.ViewXY): the XY view
// with its axes, series, cursors, annotations, bands and legend boxes, the graph area and zoom-to-fit.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.SeriesXY;

namespace LightningChartLib.WPF.Charting.Views
{
    public class View2D
    {
        internal LightningChart Chart;
        public Thickness Margins { get; set; } = new Thickness(60, 30, 30, 50);

        // The graph area: the chart's size less the margins.
        public Rect GetMarginsRect(bool useDIP = false)
        {
            double w = Chart != null ? Chart.ActualWidth : 0, h = Chart != null ? Chart.ActualHeight : 0;
            return new Rect(Margins.Left, Margins.Top, Math.Max(0, w - Margins.Left - Margins.Right), Math.Max(0, h - Margins.Top - Margins.Bottom));
        }
    }
}

namespace LightningChartLib.WPF.Charting.Views.ViewXY
{
    public class AxisLayout
    {
        /// <summary>
        /// Margins keep whatever value is set, whatever this says, unlike the library, where it
        /// makes the chart fit the graph margins around axes and titles.
        /// </summary>
        public bool AutoAdjustMargins { get; set; } = true;
        public XYAxisGridStrips AxisGridStrips { get; set; }
        public YAxesLayout YAxesLayout { get; set; }
        public YAxisAutoPlacement YAxisAutoPlacement { get; set; }
        public bool YAxisTitleAutoPlacement { get; set; }
    }
    public class ZoomPanOptions
    {
        public bool AltEnabled { get; set; }
        public bool CtrlEnabled { get; set; }
        public bool ShiftEnabled { get; set; }
        public UserInteractiveDeviceButtonAction DevicePrimaryButtonAction { get; set; }
        public UserInteractiveDeviceButtonAction DeviceSecondaryButtonAction { get; set; }
        public bool MultiTouchPanEnabled { get; set; }
        public bool MultiTouchZoomEnabled { get; set; }
        public RectangleZoomMode RectangleZoomMode { get; set; }
        public WheelZooming WheelZooming { get; set; }
        public double ZoomFactor { get; set; } = 2;
        public LineStyle ZoomRectLine { get; set; } = new LineStyle();
    }
    public class ViewXY : LightningChartLib.WPF.Charting.Views.View2D
    {
        private List<AxisX> _xAxes = new List<AxisX> { new AxisX() };
        private List<AxisY> _yAxes = new List<AxisY> { new AxisY() };
        private List<PointLineSeries> _series = new List<PointLineSeries>();

        public ViewXY() { }
        internal ViewXY(LightningChart chart) { Chart = chart; }

        // Items put into the lists directly (e.g. XAxes[0] = new AxisX()) get this view as owner when read.
        public List<AxisX> XAxes { get { foreach (var a in _xAxes) if (a != null) a.Owner = this; return _xAxes; } set { _xAxes = value; } }
        public List<AxisY> YAxes { get { foreach (var a in _yAxes) if (a != null) a.Owner = this; return _yAxes; } set { _yAxes = value; } }
        public List<PointLineSeries> PointLineSeries { get { foreach (var s in _series) if (s != null) s.Owner = this; return _series; } set { _series = value; } }
        public List<LineSeriesCursor> LineSeriesCursors { get; set; } = new List<LineSeriesCursor>();
        public List<AnnotationXY> Annotations { get; set; } = new List<AnnotationXY>();
        public List<Band> Bands { get; set; } = new List<Band>();
        public List<LegendBoxXY> LegendBoxes { get; set; } = new List<LegendBoxXY> { new LegendBoxXY() };
        public AxisLayout AxisLayout { get; set; } = new AxisLayout();
        public delegate void BeforePanningEventHandler(object sender, BeforePanningXYEventArgs e);
        public delegate void BeforeZoomingEventHandler(object sender, BeforeZoomingXYEventArgs e);
        /// <summary>
        /// Nothing in this stub raises BeforePanning or BeforeZooming, unlike the library, which
        /// raises them before a user pan or zoom so handlers can cancel it.
        /// </summary>
        public event BeforePanningEventHandler BeforePanning;
        public event BeforeZoomingEventHandler BeforeZooming;
        public Fill Border { get; set; } = new Fill();
        public Fill GraphBackground { get; set; } = new Fill();
        public ZoomPanOptions ZoomPanOptions { get; set; } = new ZoomPanOptions();

        public bool IsPositionOverGraphArea(int x, int y) => GetMarginsRect().Contains(x, y);

        // Each axis takes the span of the points of the series drawn on it.
        public void ZoomToFit()
        {
            double xMin = double.MaxValue, xMax = double.MinValue;
            var yMin = new Dictionary<int, double>(); var yMax = new Dictionary<int, double>();
            foreach (PointLineSeries s in PointLineSeries)
            {
                if (!s.Visible) continue;
                foreach (SeriesPoint p in s.Points)
                {
                    xMin = Math.Min(xMin, p.X); xMax = Math.Max(xMax, p.X);
                    int k = s.AssignYAxisIndex;
                    yMin[k] = yMin.ContainsKey(k) ? Math.Min(yMin[k], p.Y) : p.Y;
                    yMax[k] = yMax.ContainsKey(k) ? Math.Max(yMax[k], p.Y) : p.Y;
                }
            }
            if (xMin <= xMax) foreach (AxisX a in XAxes) a.SetRange(xMin, xMax);
            foreach (int k in yMin.Keys) if (k >= 0 && k < YAxes.Count) YAxes[k].SetRange(yMin[k], yMax[k]);
        }
    }
    public class TrackPointStyle { public Color Color1 { get; set; } public Color Color2 { get; set; } public Color Color3 { get; set; } public double Width { get; set; } public double Height { get; set; } }
    public class LineSeriesCursor
    {
        private double _value;
        public LineSeriesCursor() { }
        /// <summary>
        /// The owner and axis are dropped, and the mouse and drag events are never raised in this
        /// stub, unlike the library, where the cursor belongs to that axis and reacts to the user.
        /// </summary>
        public LineSeriesCursor(ViewXY owner, AxisX axisX) { }
        public event MouseEventHandler DraggedByUser;
        public Highlight Highlight { get; set; }
        public LineStyle LineStyle { get; set; } = new LineStyle();
        public event MouseEventHandler MouseOverOff;
        public event MouseEventHandler MouseOverOn;
        public event MouseEventHandler MouseUp;
        public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
        public event PositionChangedEventHandler PositionChanged;
        public bool SnapToPoints { get; set; }
        public object Tag { get; set; }
        public TrackPointStyle TrackPoint { get; set; } = new TrackPointStyle();
        public double ValueAtXAxis
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                PositionChanged?.Invoke(this, new PositionChangedEventArgs { NewValue = value });
            }
        }
    }
    public class PositionChangedEventArgs : EventArgs { public bool CancelRendering { get; set; } public double NewValue { get; set; } }
    // A class: WellboreView3D sets Offset.X/.Y in place.
    public class PointIntXY { public int X { get; set; } public int Y { get; set; } }
    public class LegendBoxXY
    {
        public bool AllowDragging { get; set; }
        public LegendBoxLayout Layout { get; set; }
        public event MouseEventHandler MouseDoubleClick;
        public PointIntXY Offset { get; set; } = new PointIntXY();
        public LegendBoxPositionXY Position { get; set; }
        public Color SeriesTitleColor { get; set; }
        public WpfFont SeriesTitleFont { get; set; } = new WpfFont("Segoe UI");
        public TextShadow Shadow { get; set; } = new TextShadow();
        public bool ShowCheckboxes { get; set; }
        public bool ShowIcons { get; set; }
        public bool Visible { get; set; } = true;
    }
    public class ZoomedXYEventArgs : EventArgs { }
    public class BeforeZoomingXYEventArgs : EventArgs { public bool ByWheel { get; set; } public bool Cancel { get; set; } public List<RangeChangeInfo> XRanges { get; set; } = new List<RangeChangeInfo>(); public List<RangeChangeInfo> YRanges { get; set; } = new List<RangeChangeInfo>(); }
    public class BeforePanningXYEventArgs : EventArgs { public bool Cancel { get; set; } public List<RangeChangeInfo> XRanges { get; set; } = new List<RangeChangeInfo>(); public List<RangeChangeInfo> YRanges { get; set; } = new List<RangeChangeInfo>(); }
}
