// Stand-in for the chart library's annotations (LightningChartLib.WPF.Charting.Annotations): settings holders.
using System.Windows.Input;
using System.Windows.Media;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Views.ViewXY;

namespace LightningChartLib.WPF.Charting.Annotations
{
    public class AnnotationTextStyle { public Color Color { get; set; } public WpfFont Font { get; set; } = new WpfFont("Segoe UI"); public AlignmentHorizontal HorizAlign { get; set; } public AlignmentVertical VerticalAlign { get; set; } }
    public class AnnotationXY : UserInteractiveObjectInt
    {
        public AnnotationXY() { }
        /// <summary>
        /// The owner and axes are dropped in this stub, unlike the library, where they tie the
        /// annotation to that view and axis pair.
        /// </summary>
        public AnnotationXY(ViewXY owner, AxisX axisX, AxisY axisY) { }
        public bool AllowAnchorAdjust { get; set; }
        public bool AllowResize { get; set; }
        public bool AllowRotate { get; set; }
        public bool AllowTargetMove { get; set; }
        public bool AllowUserInteraction { get; set; } = true;
        public PointDoubleXY Anchor { get; set; } = new PointDoubleXY();
        public LineStyle BorderLineStyle { get; set; } = new LineStyle();
        public bool BorderVisible { get; set; } = true;
        public void ChangeOrder(OrderChangeAction action) { }
        public bool ClipInsideGraph { get; set; }
        public Fill Fill { get; set; } = new Fill();
        public Highlight Highlight { get; set; }
        public PointDoubleXY LocationAxisValues { get; set; } = new PointDoubleXY();
        public CoordinateSystem LocationCoordinateSystem { get; set; }
        public PointDoubleXY LocationRelativeOffset { get; set; } = new PointDoubleXY();
        public PointDoubleXY LocationScreenCoords { get; set; } = new PointDoubleXY();
        /// <summary>
        /// Nothing in this stub raises these mouse events, unlike the library, which raises them on
        /// user mouse actions.
        /// </summary>
        public event MouseEventHandler MouseDoubleClick;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseOverOff;
        public event MouseEventHandler MouseOverOn;
        public event MouseEventHandler MouseUp;
        public double RotateAngle { get; set; }
        public TextShadow Shadow { get; set; } = new TextShadow();
        public SizeDoubleXY SizeScreenCoords { get; set; } = new SizeDoubleXY();
        public AnnotationXYSizing Sizing { get; set; }
        public AnnotationStyle Style { get; set; }
        public PointDoubleXY TargetAxisValues { get; set; } = new PointDoubleXY();
        public string Text { get; set; }
        public AnnotationTextStyle TextStyle { get; set; } = new AnnotationTextStyle();
        public bool Visible { get; set; } = true;
    }
}
