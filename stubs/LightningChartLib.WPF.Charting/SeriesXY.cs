// Stand-in for the chart library's XY series (LightningChartLib.WPF.Charting.SeriesXY): point-line series
// that keep their points and solve values/pixels on them, and bands.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Views.ViewXY;

namespace LightningChartLib.WPF.Charting.SeriesXY
{
    public class SeriesTitle { public string Text { get; set; } public bool Visible { get; set; } = true; }
    public class PointLineSeries
    {
        internal ViewXY Owner;
        private AxisX _axisX;
        private SeriesPoint[] _points = new SeriesPoint[0];

        public PointLineSeries() { }
        public PointLineSeries(ViewXY owner, AxisX axisX, AxisY axisY)
        {
            Owner = owner; _axisX = axisX;
            if (owner != null && axisY != null) AssignYAxisIndex = Math.Max(0, owner.YAxes.IndexOf(axisY));
        }
        /// <summary>
        /// The invalidate flag is ignored and nothing is redrawn, unlike the library, which
        /// refreshes the chart when it is true.
        /// </summary>
        public void AddPoints(SeriesPoint[] points, bool invalidate)
        {
            if (points == null || points.Length == 0) return;
            SeriesPoint[] all = new SeriesPoint[_points.Length + points.Length];
            _points.CopyTo(all, 0);
            points.CopyTo(all, _points.Length);
            _points = all;
        }
        public bool AllowUserInteraction { get; set; } = true;
        public int AssignYAxisIndex { get; set; }
        public void Clear() { _points = new SeriesPoint[0]; }
        public Highlight Highlight { get; set; }
        public LineStyle LineStyle { get; set; } = new LineStyle();
        public int PointCount => _points.Length;
        public SeriesPoint[] Points { get { return _points; } set { _points = value ?? new SeriesPoint[0]; } }
        public void RemoveHighlight() { }
        public void SetHighlight() { }
        public SeriesTitle Title { get; set; } = new SeriesTitle();
        public bool Visible { get; set; } = true;

        private AxisX XAxis => _axisX ?? (Owner != null && Owner.XAxes.Count > 0 ? Owner.XAxes[0] : null);
        private AxisY YAxis => Owner != null && AssignYAxisIndex >= 0 && AssignYAxisIndex < Owner.YAxes.Count ? Owner.YAxes[AssignYAxisIndex] : null;

        // Nearest point by pixel distance.
        public bool SolveNearestDataPointByCoord(int x, int y, out double xValue, out double yValue, out int index)
        {
            xValue = yValue = 0; index = -1;
            AxisX ax = XAxis; AxisY ay = YAxis;
            if (ax == null || ay == null || _points.Length == 0) return false;
            double best = double.MaxValue;
            for (int i = 0; i < _points.Length; i++)
            {
                double dx = ax.ValueToCoord(_points[i].X) - x, dy = ay.ValueToCoord(_points[i].Y) - y, d = dx * dx + dy * dy;
                if (d < best) { best = d; index = i; }
            }
            xValue = _points[index].X; yValue = _points[index].Y;
            return true;
        }

        public LineSeriesCoordinateSolveResult SolveYCoordAtXCoord(float x, bool useDIP = false)
        {
            var result = new LineSeriesCoordinateSolveResult { SolveStatus = LineSeriesSolveStatus.Failed };
            AxisX ax = XAxis; AxisY ay = YAxis;
            if (ax == null || ay == null || !ax.CoordToValue(x, out double xValue, useDIP)) return result;
            LineSeriesValueSolveResult v = SolveYValueAtXValue(xValue);
            if (v.SolveStatus != LineSeriesSolveStatus.Success) return result;
            result.CoordTop = ay.ValueToCoord(v.YMax, useDIP);
            result.CoordBottom = ay.ValueToCoord(v.YMin, useDIP);
            result.SolveStatus = LineSeriesSolveStatus.Success;
            return result;
        }

        // Y at an X value: the line between the two points around it, or the spread of points lying exactly at it.
        public LineSeriesValueSolveResult SolveYValueAtXValue(double x)
        {
            var result = new LineSeriesValueSolveResult { SolveStatus = LineSeriesSolveStatus.Failed };
            double min = double.MaxValue, max = double.MinValue;
            for (int i = 0; i < _points.Length; i++)
            {
                SeriesPoint p = _points[i];
                if (p.X == x) { min = Math.Min(min, p.Y); max = Math.Max(max, p.Y); }
                else if (i + 1 < _points.Length && ((p.X < x && x < _points[i + 1].X) || (p.X > x && x > _points[i + 1].X)))
                {
                    SeriesPoint q = _points[i + 1];
                    double y = p.Y + (q.Y - p.Y) * (x - p.X) / (q.X - p.X);
                    min = Math.Min(min, y); max = Math.Max(max, y);
                }
            }
            if (min > max) return result;
            result.YMin = min; result.YMax = max; result.SolveStatus = LineSeriesSolveStatus.Success;
            return result;
        }
    }
    public class LineSeries { }
    public class Band
    {
        /// <summary>
        /// The owner and axes are dropped, and DraggedByUser and ResizedByUser are never raised in
        /// this stub, unlike the library, which ties the band to its axis and raises them when the
        /// user moves or resizes it.
        /// </summary>
        public Band(ViewXY owner, AxisX axisX, AxisY axisY) { }
        public bool AllowMoveByUser { get; set; }
        public bool Behind { get; set; }
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public event EventHandler DraggedByUser;
        public delegate void ResizedByUserEventHandler(object sender, BandResizedByUserEventArgs e);
        public event ResizedByUserEventHandler ResizedByUser;
        public double ValueBegin { get; set; }
        public double ValueEnd { get; set; }
    }
    public class BandResizedByUserEventArgs : EventArgs { }
}
