// Stand-in for the chart library's axes (LightningChartLib.WPF.Charting.Axes): ranges, value <-> pixel
// conversion over the owning view's graph area, date/time axis values, RangeChanged raised on range changes.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LightningChartLib.WPF.Charting.Views.ViewXY;

namespace LightningChartLib.WPF.Charting.Axes
{
    public class AxisTitleBase
    {
        public bool AllowDragging { get; set; }
        public double Angle { get; set; }
        public BorderOptions Border { get; set; } = new BorderOptions();
        public Color Color { get; set; }
        public double DistanceToAxis { get; set; }
        public WpfFont Font { get; set; } = new WpfFont("Segoe UI");
        public Highlight Highlight { get; set; }
        public TextShadow Shadow { get; set; } = new TextShadow();
        public string Text { get; set; }
        public bool Visible { get; set; } = true;
    }
    public class AxisXTitle : AxisTitleBase { public XAxisTitleAlignmentVertical VerticalAlign { get; set; } public XAxisTitleAlignmentHorizontal HorizontalAlign { get; set; } }
    public class AxisYTitle : AxisTitleBase { public YAxisTitleAlignmentVertical VerticalAlign { get; set; } public YAxisTitleAlignmentHorizontal HorizontalAlign { get; set; } }
    public class ScaleNibs { public Color Color { get; set; } }
    public class BorderOptions { public double Width { get; set; } public Color Color1 { get; set; } public Color Color2 { get; set; } }
    public class GridOptions { public Color Color { get; set; } public LinePattern Pattern { get; set; } public bool Visible { get; set; } = true; }
    public class AxisTickStyle { public Color Color { get; set; } public Alignment Alignment { get; set; } public double LineLength { get; set; } public bool Visible { get; set; } = true; }

    public abstract class AxisBase
    {
        public delegate void RangeChangedEventHandler(object sender, RangeChangedEventArgs e);
        /// <summary>
        /// The event arguments carry nothing in this stub, unlike the library's, which give the new
        /// minimum and maximum; handlers here must read them from the axis.
        /// </summary>
        public event RangeChangedEventHandler RangeChanged;
        public event MouseEventHandler MouseDoubleClick;

        internal ViewXY Owner;
        private double _min, _max = 10;

        public double Minimum { get { return _min; } set { SetRange(value, _max); } }
        public double Maximum { get { return _max; } set { SetRange(_min, value); } }

        public void SetRange(double minimum, double maximum)
        {
            if (minimum == _min && maximum == _max) return;
            _min = minimum; _max = maximum;
            RangeChanged?.Invoke(this, new RangeChangedEventArgs());
        }

        // Horizontal axes map onto the graph area's width, vertical ones onto its height (upwards).
        internal abstract bool IsHorizontal { get; }

        private Rect Area() => Owner != null ? Owner.GetMarginsRect() : Rect.Empty;

        /// <summary>
        /// This maps linearly even when ScaleType is Logarithmic, and CoordToValue does the same,
        /// unlike the library, whose logarithmic axes map through the logarithm of the value.
        /// </summary>
        public float ValueToCoord(double value, bool useDIP = false)
        {
            Rect r = Area();
            if (r.IsEmpty || _max == _min) return 0;
            double f = (value - _min) / (_max - _min);
            return IsHorizontal ? (float)(r.Left + f * r.Width) : (float)(r.Bottom - f * r.Height);
        }

        public bool CoordToValue(float coord, out double value, bool useDIP = false, bool snap = false)
        {
            value = 0;
            Rect r = Area();
            if (r.IsEmpty) return false;
            double f = IsHorizontal ? (r.Width > 0 ? (coord - r.Left) / r.Width : 0) : (r.Height > 0 ? (r.Bottom - coord) / r.Height : 0);
            value = _min + f * (_max - _min);
            return true;
        }

        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public bool PanningEnabled { get; set; } = true;
        public WpfFont LabelsFont { get; set; } = new WpfFont("Segoe UI");
        public Color LabelsColor { get; set; }
        public Color AxisColor { get; set; }
        public double AxisThickness { get; set; }
        public bool LabelsVisible { get; set; } = true;
        public bool AllowScaling { get; set; } = true;
        public bool AllowScrolling { get; set; } = true;
        public bool AllowUserInteraction { get; set; } = true;
        public bool AutoDivSpacing { get; set; } = true;
        public bool AutoFormatLabels { get; set; } = true;
        public bool KeepDivCountOnRangeChange { get; set; }
        public int MajorDivCount { get; set; }
        public int MinorDivCount { get; set; }
        public double MajorDiv { get; set; }
        public double LogBase { get; set; } = 10;
        public double LogZeroClamp { get; set; }
        public ScaleType ScaleType { get; set; }
        public GridOptions MajorGrid { get; set; } = new GridOptions();
        public GridOptions MinorGrid { get; set; } = new GridOptions();
        public AxisTickStyle MajorDivTickStyle { get; set; } = new AxisTickStyle();
        public AxisTickStyle MinorDivTickStyle { get; set; } = new AxisTickStyle();
        public Highlight Highlight { get; set; }
        public AxisValueType ValueType { get; set; }
        public string LabelsTimeFormat { get; set; } = "HH:mm:ss";
        public string LabelsNumberFormat { get; set; }

        // A date/time axis value is the number of seconds from 1 January of DateOriginYear.
        public int DateOriginYear { get; set; } = 1;
        private DateTime Origin => new DateTime(DateOriginYear, 1, 1);
        public DateTime AxisValueToDateTime(double value) => Origin.AddTicks((long)Math.Round(value * TimeSpan.TicksPerSecond));
        public double DateTimeToAxisValue(DateTime dt) => (dt - Origin).Ticks / (double)TimeSpan.TicksPerSecond;
        public string TimeString(double value, string format) => AxisValueToDateTime(value).ToString(format);
    }
    public class Axis : AxisBase { internal override bool IsHorizontal => true; }
    public class AxisX : AxisBase
    {
        public AxisX() { }
        public AxisX(ViewXY owner) { Owner = owner; }
        internal override bool IsHorizontal => true;
        public XAxisScrollMode ScrollMode { get; set; }
        public AxisXTitle Title { get; set; } = new AxisXTitle();
    }
    public class AxisY : AxisBase
    {
        public AxisY() { }
        public AxisY(ViewXY owner) { Owner = owner; }
        internal override bool IsHorizontal => false;
        public AxisYTitle Title { get; set; } = new AxisYTitle();
        public ScaleNibs ScaleNibs { get; set; } = new ScaleNibs();
        public AlignmentHorizontal Alignment { get; set; }
        public double PositionOffset { get; set; }
        public bool PreferEndPointLabelsOverNearbyMajorTick { get; set; }
        public bool ZoomingEnabled { get; set; } = true;
    }
    public class RangeChangedEventArgs : EventArgs { }
    public class XTimeScale { }
    public class YTimeScale { }
}
