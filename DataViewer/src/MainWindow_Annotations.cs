/*
 * Creates the chart's annotation kinds and keeps their companion widgets in step with them. Each
 * kind is told apart by its integer Tag range: 0–999 are value readouts with one snapping cursor,
 * 1000–1999 are free text annotations, 2000–12999 are growing-over-time pairs with two cursors,
 * and 13000 up to 112999 are treated as event annotations by the close-symbol code. Cursors, the
 * canvas line, cross-point symbols, options panels and close symbols copy their annotation's tag,
 * which is how UpdateCursorResult, UpdateCursorsResults and RemoveAnnotiation find the whole
 * group. Each add method makes its chart changes between BeginUpdate and EndUpdate, then recolours
 * everything through UpdateAnnotationAndCursorColors.
 */
using dmslib;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Views.ViewXY;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using WindowResizeBar;
using Annotation = LightningChartLib.WPF.Charting.Annotations.AnnotationXY;

namespace DataViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The given tag, or the first one above it that no annotation holds.
        /// </summary>
        private int FreeAnnotationTag(int tag)
        {
            // Each candidate is checked against every annotation, converting each Tag with
            // Convert.ToInt32. For example, with tags 0, 1 and 3 in use, FreeAnnotationTag(0)
            // rejects 0 and 1 and returns 2.
            while (chart.ViewXY.Annotations.Exists(a => Convert.ToInt32(a.Tag) == tag))
                tag++;
            return tag;
        }

        /// <summary>
        /// add a value annotation - a cursor with value readout and an options dialog
        /// </summary>
        private void AddValueAnnotation()
        {
            // The visible X range of the first axis decides below whether any series has data in
            // view, and it also sets the fallback cursor position.
            double xminimum = chart.ViewXY.XAxes[0].Minimum;
            double xmaximum = chart.ViewXY.XAxes[0].Maximum;

            bool drawAnnotation = false;

            // Points[0] and the last point are used as each series' X extent, so points are
            // expected in ascending X. Any single non-empty series lying wholly outside the view
            // cancels the annotation. For example, with a view of 10–20, a series spanning 25–40
            // returns early even if another series is in view.
            foreach (PointLineSeries ps in chart.ViewXY.PointLineSeries)
            {
                if (ps.PointCount == 0)
                    continue;

                drawAnnotation = true;

                if (ps.Points[0].X > xmaximum)
                    return;

                if (ps.Points[ps.PointCount - 1].X < xminimum)
                    return;
            }

            // Reached only when every series is empty, so there is no data to read.
            if (!drawAnnotation)
                return;

            chart.BeginUpdate();
            Annotation annotation = new Annotation(chart.ViewXY, chart.ViewXY.XAxes[0], chart.ViewXY.YAxes[0]);
            annotation.Style = AnnotationStyle.TextOnly;
            annotation.BorderLineStyle.Width = 1;
            annotation.Shadow.Visible = false;
            // The text box sits at a fixed screen point, half the window width across and a
            // quarter of its height down, independent of the data; only the target follows the
            // axes.
            annotation.LocationCoordinateSystem = CoordinateSystem.ScreenCoordinates;
            annotation.LocationScreenCoords = new PointDoubleXY((float)(ResizeWindow.GetWindowCoordinates(this).Width / 2), (float)(ResizeWindow.GetWindowCoordinates(this).Height / 4));
            annotation.Sizing = AnnotationXYSizing.MultiplyByZoomRatioOnZoomOperations;
            annotation.TextStyle.Font = new WpfFont(System.Drawing.FontFamily.GenericMonospace, ldData.chartViewSettings.AnnotationFontSize, System.Drawing.FontStyle.Regular);
            annotation.Text = "";
            annotation.AllowTargetMove = false;

            double xDistance = chart.ViewXY.XAxes[0].Maximum - xminimum;
            double yDistance = chart.ViewXY.YAxes[0].Maximum - chart.ViewXY.YAxes[0].Minimum;

            // The target is the centre of the current axis ranges: X 0–100 and Y −10–10 give a
            // target of (50, 0).
            annotation.TargetAxisValues.X = chart.ViewXY.XAxes[0].Minimum + xDistance / 2;
            annotation.TargetAxisValues.Y = chart.ViewXY.YAxes[0].Maximum - yDistance / 2;

            annotation.MouseDown += annotation_MouseDown;
            annotation.MouseUp += annotation_MouseUp;
            annotation.MouseDoubleClick += Annotation_MouseDoubleClick;
            annotation.MouseOverOn += annotation_MouseOverOn;
            annotation.MouseOverOff += annotation_MouseOverOff;

            // Tag is the lowest value not held by any annotation, so value annotations take tags from
            // 0 upward. The close-symbol and update code treat tags below 1000 as this kind, and
            // the cursor and options panel reuse the same tag to find their annotation.
            annotation.Tag = FreeAnnotationTag(0);
            annotation.ClipInsideGraph = true;

            annotation.AllowResize = false;
            annotation.AllowRotate = false;
            annotation.AllowAnchorAdjust = false;

            chart.ViewXY.Annotations.Add(annotation);

            // The cursor is bound only to the first X axis. Its Tag, set below, is what links it
            // back to this annotation.
            LineSeriesCursor cursor = new LineSeriesCursor(chart.ViewXY, chart.ViewXY.XAxes[0]);
            chart.ViewXY.LineSeriesCursors.Add(cursor);

            System.Windows.Point pos = Mouse.GetPosition(canvas);
            double ValueAtXAxis = -1;
            double ValueAtYAxis = -1;
            float cursorYValue = -1;
            int serieIndex = -1;

            // A result of −1 means no series was found near the mouse position; otherwise
            // ValueAtXAxis gives the X where the cursor should start.
            int theNearestSerie = GetTheNearestSerie((float)pos.X, (float)pos.Y, out cursorYValue, out ValueAtXAxis, out ValueAtYAxis, out serieIndex);

            if (theNearestSerie != -1)
            {
                cursor.ValueAtXAxis = ValueAtXAxis;
            }
            else
            {
                // Fallback: the loop gathers the smallest first X and the largest last X over all
                // non-empty series, and the cursor is then placed at the view centre and clamped
                // into that span.
                double xmin = 0;
                double xmax = 0;
                bool firstAssignmentOfMinAndMaxX = true;
                if (cursor.ValueAtXAxis < xminimum)
                {
                    foreach (PointLineSeries ps in chart.ViewXY.PointLineSeries)
                    {
                        if (ps.PointCount > 0)
                        {
                            if (firstAssignmentOfMinAndMaxX)
                            {
                                xmin = ps.Points[0].X;
                                xmax = ps.Points[ps.PointCount - 1].X;
                                firstAssignmentOfMinAndMaxX = false;
                            }
                            else
                            {
                                if (ps.Points[0].X < xmin)
                                    xmin = ps.Points[0].X;

                                if (ps.Points[ps.PointCount - 1].X > xmax)
                                    xmax = ps.Points[ps.PointCount - 1].X;
                            }
                        }
                    }
                }

                // For example, a view of 0–100 gives 50; if the gathered span is 60–90, the clamps
                // below move the cursor to 60.
                cursor.ValueAtXAxis = chart.ViewXY.XAxes[0].Minimum + xDistance / 2;

                if (cursor.ValueAtXAxis < xmin)
                    cursor.ValueAtXAxis = xmin;

                if (cursor.ValueAtXAxis > xmax)
                    cursor.ValueAtXAxis = xmax;
            }

            // Snapping keeps the readout on real data points. The growing-over-time cursors turn
            // snapping off instead.
            cursor.SnapToPoints = true;

            cursor.Tag = annotation.Tag;
            cursor.MouseOverOn += cursor_MouseOverOn;
            cursor.MouseOverOff += cursor_MouseOverOff;

            // The options panel starts collapsed and is shown by other handlers. Both radio
            // buttons carry the annotation tag, so the shared rbANCO_Changed handler can tell from
            // its sender which readout to change.
            AnnWithCursorOptions annCursorOptions = new AnnWithCursorOptions();
            annCursorOptions.Tag = annotation.Tag;
            annCursorOptions.Height = 110;
            annCursorOptions.Width = 140;
            annCursorOptions.rbAll.Tag = annotation.Tag;
            annCursorOptions.rbSelected.Tag = annotation.Tag;
            annCursorOptions.rbAll.Checked += new RoutedEventHandler(rbANCO_Changed);
            annCursorOptions.rbSelected.Checked += new RoutedEventHandler(rbANCO_Changed);
            annCursorOptions.Visibility = Visibility.Collapsed;

            annCursorOptions.MouseLeave += AnnOptions_MouseLeave;

            canvas.Children.Add(annCursorOptions);

            // The readout text is filled right away, before the PositionChanged handler is
            // attached, so the annotation is not left empty until the first cursor move.
            UpdateCursorResult(cursor.Tag);
            cursor.PositionChanged += cursor_PositionChanged;

            chart.EndUpdate();
            // Colours are applied after EndUpdate, over the full set of annotations and cursors.
            UpdateAnnotationAndCursorColors(chart, ldData);

        }

        /// <summary>
        /// add an empty annotation - The user must right click to add text
        /// </summary>
        /// <param name="annotationStyle"></param>
        private void AddEmptyAnnotation(AnnotationStyle annotationStyle)
        {
            chart.BeginUpdate();
            Annotation annotation = new Annotation(chart.ViewXY, chart.ViewXY.XAxes[0], chart.ViewXY.YAxes[0]);
            annotation.Style = annotationStyle;
            annotation.Shadow.Visible = false;
            double xDistance = chart.ViewXY.XAxes[0].Maximum - chart.ViewXY.XAxes[0].Minimum;
            double yDistance = chart.ViewXY.YAxes[0].Maximum - chart.ViewXY.YAxes[0].Minimum;

            annotation.TargetAxisValues.X = chart.ViewXY.XAxes[0].Minimum + xDistance / 2;
            annotation.TargetAxisValues.Y = chart.ViewXY.YAxes[0].Maximum - yDistance / 2;

            // With relative coordinates, the box keeps an offset of −50 on each axis from its
            // target, so it follows the target when the axes pan or zoom.
            annotation.LocationCoordinateSystem = CoordinateSystem.RelativeCoordinatesToTarget;
            annotation.LocationRelativeOffset.X = -50;
            annotation.LocationRelativeOffset.Y = -50;

            annotation.Sizing = AnnotationXYSizing.MultiplyByZoomRatioOnZoomOperations;

            annotation.TextStyle.Font = new WpfFont(System.Drawing.FontFamily.GenericMonospace, ldData.chartViewSettings.AnnotationFontSize, System.Drawing.FontStyle.Regular);

            annotation.Visible = true;

            annotation.Text = dictionary.Translate("RightClickToAddText");

            annotation.ClipInsideGraph = true;
            // Unlike the value and growing-over-time annotations, this target may be dragged.
            annotation.AllowTargetMove = true;

            annotation.MouseDoubleClick += Annotation_MouseDoubleClick;
            annotation.MouseDown += annotation_MouseDown;
            annotation.MouseOverOn += annotation_MouseOverOn;
            annotation.MouseOverOff += annotation_MouseOverOff;

            chart.ViewXY.Annotations.Add(annotation);
            // The tag is set after Add, so Count already includes this annotation: with three
            // annotations already present, the tag is 1004. This keeps it inside the 1000–1999
            // band that AddCloseSymbol treats as free text.
            annotation.Tag = (chart.ViewXY.Annotations.Count + 1000);
            annotation.BorderLineStyle.Width = 1;
            annotation.AllowResize = false;
            annotation.AllowRotate = false;
            annotation.AllowAnchorAdjust = false;

            // SetAnnotationFontAndSize looks the annotation up by tag, so it must run after the
            // tag has been assigned.
            SetAnnotationFontAndSize(annotation.Tag);

            chart.EndUpdate();
            UpdateAnnotationAndCursorColors(chart, ldData);
        }

        /// <summary>
        /// add a growing over time annotation - 2 cursors, tags and cursor-reading. GOT and Open dialog
        /// </summary>
        /// <param name="serieIndex">The selected serie for "add growing over time", correstpronds to tags over the serie</param>
        private void AddGrowingOverTimeAnn(int serieIndex)
        {
            // This guard keeps the base tag below 13000, where the event range begins. With five
            // annotations and serieIndex 3, the base is 2305 and is allowed; a serieIndex of 110
            // or more always returns.
            if (chart.ViewXY.Annotations.Count + 2000 + serieIndex * 100 >= 13000)
                return;

            // serieIndex indexes PointLineSeries directly, so it must be a valid index into that
            // collection.
            PointLineSeries pls = chart.ViewXY.PointLineSeries[serieIndex];

            double xmin = chart.ViewXY.XAxes[0].Minimum;
            double xmax = chart.ViewXY.XAxes[0].Maximum;
            double xDistance = xmax - xmin;

            // These are the same visibility checks as for value annotations, applied only to the
            // chosen series.
            if (pls.PointCount == 0)
                return;

            if (pls.Points[0].X > xmax)
                return;

            if (pls.Points[pls.PointCount - 1].X < xmin)
                return;

            chart.BeginUpdate();
            Annotation annotation = new Annotation(chart.ViewXY, chart.ViewXY.XAxes[0], chart.ViewXY.YAxes[0]);
            annotation.Style = AnnotationStyle.TextOnly;
            annotation.BorderLineStyle.Width = 1;
            annotation.Shadow.Visible = false;
            annotation.LocationCoordinateSystem = CoordinateSystem.ScreenCoordinates;
            annotation.LocationScreenCoords = new PointDoubleXY((float)(ResizeWindow.GetWindowCoordinates(this).Width / 2), (float)(ResizeWindow.GetWindowCoordinates(this).Height / 4));
            annotation.Sizing = AnnotationXYSizing.MultiplyByZoomRatioOnZoomOperations;
            annotation.TextStyle.Font = new WpfFont(System.Drawing.FontFamily.GenericMonospace, ldData.chartViewSettings.AnnotationFontSize, System.Drawing.FontStyle.Regular);
            annotation.Text = "";
            annotation.AllowTargetMove = false;
            annotation.AllowRotate = false;
            annotation.AllowAnchorAdjust = false;

            annotation.MouseDown += annotation_MouseDown;
            annotation.MouseUp += annotation_MouseUp;
            annotation.MouseDoubleClick += Annotation_MouseDoubleClick;
            annotation.MouseOverOn += annotation_MouseOverOn;
            annotation.MouseOverOff += annotation_MouseOverOff;

            // The series index lands in the hundreds of the base tag. With four annotations and
            // serieIndex 2, the base is 2204, or the next free tag above it if 2204 is taken.
            annotation.Tag = FreeAnnotationTag(chart.ViewXY.Annotations.Count + 2000 + serieIndex * 100);
            annotation.ClipInsideGraph = true;
            annotation.AllowResize = false;
            chart.ViewXY.Annotations.Add(annotation);

            for (int nr = 0; nr < 2; nr++)
            {
                LineSeriesCursor cursor = new LineSeriesCursor(chart.ViewXY, chart.ViewXY.XAxes[0]);
                chart.ViewXY.LineSeriesCursors.Add(cursor);

                if (nr == 0)
                {
                    // The two cursors start at 45% and 55% of the view, since xDistance/20 is 5%;
                    // a view of 0–100 gives 45 and 55. The first is clamped onto the series' X
                    // extent.
                    cursor.ValueAtXAxis = xmin + xDistance / 2 - xDistance / 20;

                    if (cursor.ValueAtXAxis < pls.Points[0].X)
                        cursor.ValueAtXAxis = pls.Points[0].X;

                    if (cursor.ValueAtXAxis > pls.Points[pls.PointCount - 1].X)
                        cursor.ValueAtXAxis = pls.Points[pls.PointCount - 1].X;
                }
                else
                {
                    // The second cursor is pushed 10% inside the series instead of onto its edge.
                    // With the view starting at 0 and the series ending at 40, it goes to 40 −
                    // 40/10 = 36; with the view ending at 100 and the series starting at 70, it
                    // goes to 70 + 3 = 73.
                    cursor.ValueAtXAxis = xmin + xDistance / 2 + xDistance / 20;

                    if (cursor.ValueAtXAxis < pls.Points[0].X)
                        cursor.ValueAtXAxis = pls.Points[0].X + (xmax - pls.Points[0].X) / 10;

                    if (cursor.ValueAtXAxis > pls.Points[pls.PointCount - 1].X)
                        cursor.ValueAtXAxis = pls.Points[pls.PointCount - 1].X - (pls.Points[pls.PointCount - 1].X - xmin) / 10;
                }

                cursor.LineStyle.Width = 2;
                // With snapping off and a zero-sized track point, the cursor moves freely along X
                // and shows no marker on the series.
                cursor.SnapToPoints = false;
                cursor.TrackPoint.Width = 0;
                cursor.TrackPoint.Height = 0;

                cursor.Tag = annotation.Tag;
                cursor.PositionChanged += cursor_PositionChanged;
                cursor.MouseOverOn += cursor_MouseOverOn;
                cursor.MouseOverOff += cursor_MouseOverOff;
            }

            // A red canvas line tied to this annotation by tag. Its end points are not set here.
            Line line = new Line();
            line.Stroke = System.Windows.Media.Brushes.Red;
            line.StrokeThickness = 2;
            line.Tag = annotation.Tag;
            canvas.Children.Add(line);

            // Two cross-point symbols are created, one for each cursor; cps_MouseMove pairs a
            // symbol with a cursor through the symbol's XValue.
            CrossPointSymbol cps = new CrossPointSymbol();
            cps.Tag = annotation.Tag;
            cps.MouseMove += cps_MouseMove;
            cps.MouseLeave += cps_MouseLeave;
            canvas.Children.Add(cps);

            CrossPointSymbol cps1 = new CrossPointSymbol();
            cps1.Tag = annotation.Tag;
            cps1.MouseMove += cps_MouseMove;
            cps1.MouseLeave += cps_MouseLeave;
            canvas.Children.Add(cps1);

            // The seconds, minutes and hours checkboxes send both Checked and Unchecked events to
            // cbGOTOption_Changed, and their tags identify the annotation. The panel starts
            // collapsed.
            GOTOptions gotOptions = new GOTOptions();
            gotOptions.Visibility = Visibility.Collapsed;
            gotOptions.Height = 150;
            gotOptions.Width = 140;
            gotOptions.Tag = annotation.Tag;
            gotOptions.cbSec.Tag = annotation.Tag;
            gotOptions.cbMin.Tag = annotation.Tag;
            gotOptions.cbHour.Tag = annotation.Tag;
            gotOptions.cbSec.Checked += cbGOTOption_Changed;
            gotOptions.cbSec.Unchecked += cbGOTOption_Changed;
            gotOptions.cbMin.Checked += cbGOTOption_Changed;
            gotOptions.cbMin.Unchecked += cbGOTOption_Changed;
            gotOptions.cbHour.Checked += cbGOTOption_Changed;
            gotOptions.cbHour.Unchecked += cbGOTOption_Changed;
            gotOptions.MouseLeave += AnnOptions_MouseLeave;

            canvas.Children.Add(gotOptions);
            // The plural UpdateCursorsResults fills the readout from both cursors of the pair.
            UpdateCursorsResults(annotation.Tag);

            chart.EndUpdate();
            UpdateAnnotationAndCursorColors(chart, ldData);
        }

        /// <summary>
        /// Cross point symbol mouse leave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cps_MouseLeave(object sender, MouseEventArgs e)
        {
            CrossPointSymbol cps = sender as CrossPointSymbol;
            // This resets the value that cps_MouseMove raises to 30 while the symbol is being
            // dragged.
            cps.ActivArea = 0;
        }

        /// <summary>
        /// Cross point symbol mouse move
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cps_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging only happens while the left button is held.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // Scans for the cursor tied to this symbol, testing its Tag and requiring its
                // ValueAtXAxis to equal the symbol's XValue.
                for (int iCursors = 0; iCursors < chart.ViewXY.LineSeriesCursors.Count; iCursors++)
                    if ((object)chart.ViewXY.LineSeriesCursors[iCursors].Tag == (sender as CrossPointSymbol).Tag)
                        if (chart.ViewXY.LineSeriesCursors[iCursors].ValueAtXAxis == (sender as CrossPointSymbol).XValue)
                        {
                            System.Windows.Point pos = Mouse.GetPosition(canvas);
                            // The pointer must be over the graph area, and CoordToValue must
                            // succeed in turning the pixel X into an axis value, before the cursor
                            // is moved.
                            if (chart.ViewXY.IsPositionOverGraphArea((int)pos.X, (int)pos.Y))
                            {
                                double xpos = 0;
                                if (chart.ViewXY.XAxes[0].CoordToValue((int)pos.X, out xpos, true, true))
                                {
                                    CrossPointSymbol cpsTemp = sender as CrossPointSymbol;
                                    cpsTemp.ActivArea = 30;
                                    // If the cursor already sits at xpos, the readouts are
                                    // refreshed directly. Otherwise the cursor is moved, and its
                                    // PositionChanged handler does the refresh.
                                    if (chart.ViewXY.LineSeriesCursors[iCursors].ValueAtXAxis == xpos)
                                        UpdateCursorsResults(chart.ViewXY.LineSeriesCursors[iCursors].Tag);
                                    else
                                        chart.ViewXY.LineSeriesCursors[iCursors].ValueAtXAxis = xpos;
                                    // Stops after the first matching cursor, so the other cursor
                                    // of the pair is not dragged along.
                                    break;
                                }
                            }
                        }
            }
        }

        /// <summary>
        /// Remove close symbol
        /// </summary>
        private void RemoveCloseSymbol()
        {
            // Walks backward so that RemoveAt does not shift elements that have not been checked
            // yet. Every CloseSymbol on the canvas is removed, whatever its tag.
            for (int iTags = canvas.Children.Count - 1; iTags >= 0; iTags--)
            {
                UIElement child = canvas.Children[iTags];
                if (child is CloseSymbol)
                    canvas.Children.RemoveAt(iTags);
            }
        }

        /// <summary>
        /// Add close symbol
        /// </summary>
        /// <param name="sender"></param>
        private void AddCloseSymbol(object sender)
        {
            // The sender must be an Annotation; the tag ranges below choose how the close symbol
            // is positioned.
            Annotation annotation = sender as Annotation;
            PointDoubleXY Location;
            SizeDoubleXY Size = annotation.SizeScreenCoords;
            // Value and growing-over-time annotations use screen coordinates, and the location is
            // treated as the box centre. For a location of (300,100) and a size of 120×40, the
            // symbol goes to top 85, left 340, near the top-right corner.
            if (((int)annotation.Tag >= 0 && (int)annotation.Tag < 1000) || ((int)annotation.Tag >= 2000 && (int)annotation.Tag < 13000))
            {
                CloseSymbol tempCross = new CloseSymbol();
                tempCross.Tag = annotation.Tag;
                tempCross.MouseLeftButtonDown += CloseButton_MouseLeftButtonDown;
                canvas.Children.Add(tempCross);

                Location = annotation.LocationScreenCoords;

                Canvas.SetTop(tempCross, Location.Y - Size.Height / 2 + 5);
                Canvas.SetLeft(tempCross, Location.X + Size.Width / 2 - 20);
            }
            else if ((int)annotation.Tag >= 1000 && (int)annotation.Tag < 2000)
            {
                CloseSymbol tempCross = new CloseSymbol();
                tempCross.Tag = annotation.Tag;
                tempCross.MouseLeftButtonDown += CloseButton_MouseLeftButtonDown;
                canvas.Children.Add(tempCross);

                // Free text boxes sit at an offset from their target, so the target's axis values
                // are first turned into pixels. With the target at (400,200), an offset of −50,−50
                // and a size of 100×30, the result is top 140, left 380.
                Location = annotation.LocationRelativeOffset;
                double yy = chart.ViewXY.YAxes[0].ValueToCoord(annotation.TargetAxisValues.Y, true);
                double xx = chart.ViewXY.XAxes[0].ValueToCoord(annotation.TargetAxisValues.X, true);

                Canvas.SetTop(tempCross, yy + Location.Y - Size.Height / 2 + 5);
                Canvas.SetLeft(tempCross, xx + Location.X + Size.Width / 2 - 20);
            }
            else if ((int)annotation.Tag == 13000)
            {
                CloseSymbol tempCross = new CloseSymbol();
                tempCross.Tag = annotation.Tag;
                tempCross.MouseLeftButtonDown += CloseButton_MouseLeftButtonDown;
                canvas.Children.Add(tempCross);

                Location = annotation.LocationScreenCoords;

                Canvas.SetTop(tempCross, Location.Y + 5);
                Canvas.SetLeft(tempCross, Location.X + Size.Width - 20);
            }
            else if ((int)annotation.Tag >= 13000 && (int)annotation.Tag < 113000)
            {
                if (eventListWithAnnotations != null)
                {
                    // Annotations whose matching event is read-only get no close symbol at all.
                    foreach (EventType et in eventListWithAnnotations)
                    {
                        if ((int)annotation.Tag == (int)et.annotation.Tag)
                        {
                            if (et.eventData.IsReadOnly)
                            {
                                return; //suppress the close symbol for read-only events
                            }
                        }
                    }
                }

                CloseSymbol tempCross = new CloseSymbol();
                tempCross.Tag = annotation.Tag;
                tempCross.MouseLeftButtonDown += CloseButton_MouseLeftButtonDown;
                canvas.Children.Add(tempCross);

                // Position comes from LocationAxisValues. Under the RectangleUp event style the
                // box height, rather than its width, sets how far right the symbol goes.
                double yy = chart.ViewXY.YAxes[0].ValueToCoord(annotation.LocationAxisValues.Y, true) + 2;

                double extra = annotation.SizeScreenCoords.Width;
                if (ldData.chartViewSettings.EventAnnotationStyle == (int)AnnotationStyle.RectangleUp)
                    extra = annotation.SizeScreenCoords.Height;
                double xx = chart.ViewXY.XAxes[0].ValueToCoord(annotation.LocationAxisValues.X, true) + extra - 17;

                Canvas.SetTop(tempCross, yy);
                Canvas.SetLeft(tempCross, xx);
            }
        }

        /// <summary>
        /// Remove all Annotations
        /// </summary>
        public void RemoveAllAnnotatons()
        {
            // Events are removed first, then the remaining annotations by tag. Iterating from the
            // end keeps the index of each not-yet-visited annotation valid if every call removes
            // its annotation.
            RemoveEvents();

            for (int iAnnotations = chart.ViewXY.Annotations.Count - 1; iAnnotations >= 0; iAnnotations--)
            {
                RemoveAnnotiation(chart.ViewXY.Annotations[iAnnotations].Tag);
            }
        }

        /// <summary>
        /// Update value annotation
        /// </summary>
        private void UpdateValueAnnotation()
        {
            for (int iAnnotations = chart.ViewXY.Annotations.Count - 1; iAnnotations >= 0; iAnnotations--)
            {
                // Only tags below 1000, the value-annotation band, get their single-cursor readout
                // refreshed.
                if (Convert.ToInt32(chart.ViewXY.Annotations[iAnnotations].Tag) < 1000)
                    UpdateCursorResult(chart.ViewXY.Annotations[iAnnotations].Tag);
            }
        }
    }
}
