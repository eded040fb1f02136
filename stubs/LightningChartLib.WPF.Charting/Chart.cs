// Stand-in for the third-party WPF chart library (LightningChart, assembly LightningChartLib.WPF.Charting):
// the chart control and its settings, value types and enums. A plain stand-in that draws nothing: it holds
// what the code sets, gives back what it reads and raises the events its own methods cause.
using System;
using System.Windows.Controls;
using System.Windows.Media;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Views.ViewXY;

namespace LightningChartLib.WPF.Charting
{
    public class LightningChart : Control, IDisposable
    {
        public LightningChart() { ViewXY = new ViewXY(this); }
        public ViewXY ViewXY { get; set; }
        public ChartTitle Title { get; set; } = new ChartTitle();
        public Fill ChartBackground { get; set; } = new Fill();
        public ChartRenderOptions ChartRenderOptions { get; set; } = new ChartRenderOptions();
        public ColorTheme ColorTheme { get; set; }
        /// <summary>
        /// BeginUpdate and EndUpdate do nothing in this stub, unlike the library, where they hold
        /// back redrawing between the two calls.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public void Dispose() { }
        /// <summary>
        /// The key is ignored in this stub, unlike the library, which takes it as the deployment
        /// license key.
        /// </summary>
        public static void SetDeploymentKey(string key) { }
    }
    public class Fill { public Color Color { get; set; } public Color GradientColor { get; set; } public GradientFill GradientFill { get; set; } }
    public enum GradientFill { Solid, Linear }
    public class ChartRenderOptions { public RendererDeviceType DeviceType { get; set; } }
    // DMS lists every value by index and DataViewer/WellboreView3D cast the index back: declaration order matters.
    public enum RendererDeviceType { Auto, HardwareOnlyD11, SoftwareOnlyD11, HardwareWithSoftwareFallback }
    public enum ColorTheme { Default, Grey, White, Light, Material, BlackOnWhite }
    public class TextShadow { public TextShadowStyle Style { get; set; } public bool Visible { get; set; } }
    // Names the code uses in two spellings share one value.
    public enum TextShadowStyle { None, Off = None }
    public enum Highlight { None, Off = None, Simple }
    public class ChartTitle
    {
        public bool AllowDragging { get; set; }
        public bool AllowUserInteraction { get; set; }
        public Color Color { get; set; }
        public WpfFont Font { get; set; } = new WpfFont("Segoe UI");
        public Highlight Highlight { get; set; }
        public TextShadow Shadow { get; set; } = new TextShadow();
        public string Text { get; set; }
        public bool Visible { get; set; } = true;
    }
    public class WpfFont
    {
        public WpfFont(string familyName) { FamilyName = familyName; Size = 10; }
        public WpfFont(System.Drawing.FontFamily family, double size, System.Drawing.FontStyle style)
        {
            FamilyName = family?.Name; Size = size;
            Bold = (style & System.Drawing.FontStyle.Bold) != 0; Italic = (style & System.Drawing.FontStyle.Italic) != 0;
        }
        public string FamilyName { get; set; }
        public double Size { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
    }
    public class PointDoubleXY { public PointDoubleXY() { } public PointDoubleXY(double x, double y) { X = x; Y = y; } public double X { get; set; } public double Y { get; set; } }
    public struct PointFloat { public float X { get; set; } public float Y { get; set; } }
    public class SizeFloatXY { public float Width { get; set; } public float Height { get; set; } }
    public class SizeDoubleXY { public double Width { get; set; } public double Height { get; set; } }
    // A struct: WellboreView3D assigns sp[i].X on array elements.
    public struct SeriesPoint { public double X { get; set; } public double Y { get; set; } public object Tag { get; set; } }
    public class LineStyle { public Color Color { get; set; } public double Width { get; set; } = 1; public LinePattern Pattern { get; set; } }
    public enum AnnotationStyle { Arrow, Callout, Ellipse, EllipseArrow, Rectangle, RectangleArrow, RectangleUp, RoundedCallout, RoundedRectangle, RoundedRectangleArrow, TextOnly, Triangle, TriangleArrow }
    public enum LegendBoxLayout { Auto, Column, Column_FillUp, Horizontal, Row, Row_FillUp, Vertical }
    public enum LegendBoxPosition { LeftBottom, LeftBottom_OutsideAxes, LeftTop, LeftTop_OutsideAxes, RightBottom, RightBottom_OutsideAxes, RightTop, RightTop_OutsideAxes }
    public enum LegendBoxPositionXY { TopLeft, BottomLeft, BottomRight, Manual }
    public enum ChartTitleAlignment { BottomCenter, BottomLeft, BottomLeft_PlotArea, BottomRight, MiddleCenter, MiddleLeft, MiddleLeft_PlotArea, MiddleRight, MiddleRight_PlotArea, TopCenter, TopLeft_PlotArea, TopRight_PlotArea }
    public class LineSeriesCoordinateSolveResult { public float CoordBottom { get; set; } public float CoordTop { get; set; } public LineSeriesSolveStatus SolveStatus { get; set; } }
    public class LineSeriesValueSolveResult { public double YMax { get; set; } public double YMin { get; set; } public LineSeriesSolveStatus SolveStatus { get; set; } }
    public enum LineSeriesSolveStatus { OK, Success = OK, Failed }
    public enum OrderChangeAction { BringToFront, ToFront = BringToFront }
    public class UserInteractiveObjectInt { public object Tag { get; set; } }
    public class RangeChangeInfo { public AxisBase Axis { get; set; } public double NewMin { get; set; } public double NewMax { get; set; } public double OldMin { get; set; } public double OldMax { get; set; } }
    public class Legend { }
    public enum LinePattern { Solid, Dot, DashDot }
    public enum ScaleType { Linear, Logarithmic }
    public enum YAxisTitleAlignmentVertical { Top, Center, Bottom }
    public enum YAxisTitleAlignmentHorizontal { Left, Right }
    public enum XAxisTitleAlignmentVertical { Above, Below }
    public enum XAxisTitleAlignmentHorizontal { Left, Center, Right }
    public enum XAxisScrollMode { None, Scrolling }
    public enum WheelZooming { Off, Horizontal, Vertical, HorizontalAndVertical, Both = HorizontalAndVertical }
    public enum RectangleZoomMode { None, Horizontal, Vertical, HorizontalAndVertical }
    public enum UserInteractiveDeviceButtonAction { None, Pan, Zoom }
    public enum CoordinateSystem { ScreenCoordinates, RelativeCoordinatesToTarget }
    public enum AnnotationXYSizing { Automatic, ScreenCoordinates, MultiplyByZoomRatioOnZoomOperations }
    public enum AxisValueType { Number, Time, DateTime, DateTimeTicks }
    public enum AlignmentHorizontal { Left, Center, Right }
    public enum AlignmentVertical { Top, Center, Bottom }
    public enum YAxisAutoPlacement { Off, Gap, LeftOfDynamicMargin, LeftOfGraph, RightOfDynamicMargin, RightOfGraph }
    public enum YAxesLayout { Layered, Stacked }
    public enum Alignment { Near, Center, Outside }
    public enum XYAxisGridStrips { None, X, Y, Both }
}
