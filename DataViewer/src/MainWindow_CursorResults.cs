/*
 * Keeps chart annotations that are tied to LightningChart line series cursors up to date: their
 * text, their visibility, and the overlay graphics drawn for them. Items that belong together
 * share a Tag. These are annotations and cursors in chart.ViewXY, plus Line, CrossPointSymbol,
 * GOTOptions and AnnWithCursorOptions children of canvas. UpdateCursorResult handles one cursor
 * and lists the value of every included series at its X. UpdateCursorsResults handles a cursor
 * pair on one series and reports endpoint values, the difference, the mean and rates; it then
 * calls UpdateLineWithCrossPoints, which clips a connecting line to the graph margins using the
 * small line-equation helpers. RemoveAnnotiation deletes everything with a tag, and the size
 * helpers derive annotation dimensions from the configured font size and display scaling.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO.Ports;
using System.Drawing;
using System.Windows.Shapes;
using LightningChartLib.WPF.Charting;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;


namespace DataViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Overlay holding the lines, cross point symbols and option controls that the methods
        /// below locate by their integer Tag.
        /// </summary>
        internal System.Windows.Controls.Canvas canvas;
        /// <summary>
        /// Removes every annotation, line series cursor and tagged overlay element that shares the
        /// given tag, so one call tears down a whole cursor result group.
        /// </summary>
        public void RemoveAnnotiation(object tag)
        {
            // BeginUpdate here and EndUpdate at the end batch all removals, so the chart refreshes
            // once instead of once per deleted item.
            chart.BeginUpdate();

            // Each loop walks backwards so RemoveAt only shifts items that have already been
            // checked and no match is skipped.
            for (int i = chart.ViewXY.Annotations.Count - 1; i >= 0; i--)
                if (chart.ViewXY.Annotations[i].Tag == tag)
                    chart.ViewXY.Annotations.RemoveAt(i);

            for (int i = chart.ViewXY.LineSeriesCursors.Count - 1; i >= 0; i--)
                if (chart.ViewXY.LineSeriesCursors[i].Tag == tag)
                    chart.ViewXY.LineSeriesCursors.RemoveAt(i);

            // Only Line, CrossPointSymbol, GOTOptions and AnnWithCursorOptions children are
            // examined; they are matched by unboxed int value, and other child types are left in
            // place.
            for (int i = canvas.Children.Count - 1; i >= 0; i--)
            {
                if (canvas.Children[i] is Line)
                {
                    Line l = canvas.Children[i] as Line;
                    if ((int)l.Tag == (int)tag)
                        canvas.Children.RemoveAt(i);
                }
                else if (canvas.Children[i] is CrossPointSymbol)
                {
                    CrossPointSymbol p = canvas.Children[i] as CrossPointSymbol;
                    if ((int)p.Tag == (int)tag)
                        canvas.Children.RemoveAt(i);
                }
                else if (canvas.Children[i] is GOTOptions)
                {
                    GOTOptions g = canvas.Children[i] as GOTOptions;
                    if ((int)g.Tag == (int)tag)
                        canvas.Children.RemoveAt(i);
                }
                else if (canvas.Children[i] is AnnWithCursorOptions)
                {
                    AnnWithCursorOptions awc = canvas.Children[i] as AnnWithCursorOptions;
                    if ((int)awc.Tag == (int)tag)
                        canvas.Children.RemoveAt(i);
                }
            }
            chart.EndUpdate();
        }

        /// <summary>
        /// Builds the text of a single-cursor annotation: a time header, then one aligned row per
        /// series giving its value at the cursor's X position and the unit from its Y axis title.
        /// </summary>
        private void UpdateCursorResult(object tag)
        {
            int i = -1;
            // Takes the first annotation with this tag; the text is written into that annotation.
            for (int j = 0; j < chart.ViewXY.Annotations.Count; j++)
            {
                if (chart.ViewXY.Annotations[j].Tag == tag)
                {
                    i = j;
                    break;
                }
            }
            int annotationIndex = i;

            i = -1;
            // Takes the first line series cursor with this tag; its ValueAtXAxis is the X position
            // where every series is sampled.
            for (int j = 0; j < chart.ViewXY.LineSeriesCursors.Count; j++)
            {
                if (chart.ViewXY.LineSeriesCursors[j].Tag == tag)
                {
                    i = j;
                    break;
                }
            }
            int cursorIndex = i;

            // This return happens before BeginUpdate, so there is no EndUpdate to pair with it.
            if (annotationIndex == -1)
                return;

            bool snapToNearestChannel = true;
            chart.BeginUpdate();

            // Every exit taken after BeginUpdate calls EndUpdate first, so the chart is never left
            // in update mode.
            if (cursorIndex == -1)
            {
                chart.EndUpdate();
                return;
            }

            LightningChartLib.WPF.Charting.Views.ViewXY.LineSeriesCursor lsc = chart.ViewXY.LineSeriesCursors[cursorIndex];
            LightningChartLib.WPF.Charting.Annotations.AnnotationXY ann = chart.ViewXY.Annotations[annotationIndex];
            StringBuilder sb = new StringBuilder();

            AnnWithCursorOptions optionsControl = null;
            // The AnnWithCursorOptions control with the same tag supplies showAllChannels; without
            // that control nothing is written.
            foreach (var c in canvas.Children)
            {
                if (c is AnnWithCursorOptions)
                {
                    AnnWithCursorOptions c2 = c as AnnWithCursorOptions;
                    if ((int)c2.Tag == (int)tag)
                    {
                        optionsControl = c as AnnWithCursorOptions;
                        break;
                    }
                }
            }
            if (optionsControl == null)
            {
                chart.EndUpdate();
                return;
            }

            //determine maximum size of channel name
            int maxSizeOfChannelName = 0;
            // The widest title among the included series sets the name column width. For example,
            // titles "T1" and "Temp" give width 4.
            foreach (LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries ser in chart.ViewXY.PointLineSeries)
            {
                if (ser.Visible || optionsControl.showAllChannels)
                {
                    if (ser.Title.Text.Length > maxSizeOfChannelName)
                        maxSizeOfChannelName = ser.Title.Text.Length;
                }
            }

            // Each row is the padded name, the value right-aligned in 8 characters, and the Y axis
            // title used as the unit.
            string formatString = "{0} {1,8} {2}";
            bool atLeastOneSeriesIsShown = false;
            // solveAccurate is fixed to true, so only SolveValueAccurate is used below.
            bool solveAccurate = true;
            string s;
            int sizeOfStr = 0;
            double yVal;
            string yAxisFormat;
            string xAxisFormat;

            xAxisFormat = "";
            yAxisFormat = "";
            // yAxisFormat here holds the header line. When GetXAxisFormat yields a format, the
            // cursor X is rendered through the axis' TimeString; otherwise it is shown truncated
            // to an int.
            if (GetXAxisFormat(ldData.chartViewSettings, out xAxisFormat))
            {
                yAxisFormat = dictionary.Translate("Time").ToUpper() + ": " + chart.ViewXY.XAxes[0].TimeString(lsc.ValueAtXAxis, xAxisFormat);
            }
            else
            {
                yAxisFormat = dictionary.Translate("Time").ToUpper() + ": " + ((int)lsc.ValueAtXAxis).ToString();
            }
            sb.AppendLine(yAxisFormat);

            sizeOfStr++;
            int currLineWidth = 0;
            foreach (LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries serie in chart.ViewXY.PointLineSeries)
            {
                if (serie.Visible || optionsControl.showAllChannels)
                {
                    // Each series may sit on a different Y axis, so the unit is looked up per
                    // series through AssignYAxisIndex.
                    LightningChartLib.WPF.Charting.Axes.AxisY yAxis = chart.ViewXY.YAxes[serie.AssignYAxisIndex];

                    sizeOfStr++;
                    // With snapToNearestChannel fixed to true, this hides the title of every
                    // included series.
                    serie.Title.Visible = !snapToNearestChannel;

                    bool solved;
                    if (solveAccurate)
                        solved = SolveValueAccurate(serie, lsc.ValueAtXAxis, out yVal);
                    else
                        solved = SolveValueCoarse(serie, lsc.ValueAtXAxis, out yVal);

                    string xs = "";
                    // Pads the title with spaces up to maxSizeOfChannelName so the value columns
                    // line up. With width 4, "T1" becomes "T1  ".
                    for (int i2 = 0; i2 < maxSizeOfChannelName; i2++)
                    {
                        if (i2 < serie.Title.Text.Length)
                            xs += serie.Title.Text[i2].ToString();
                        else
                            xs += " ";
                    }


                    // A series with no value at this X still gets a row, showing "---" in place of
                    // the number.
                    if (solved)
                    {
                        atLeastOneSeriesIsShown = true;
                        s = String.Format(formatString, xs, dmslib.ConvertDouble.ToString(yVal, 4), yAxis.Title.Text);
                    }
                    else
                    {
                        s = String.Format(formatString, xs, "---", yAxis.Title.Text);
                    }

                    if (s.Length > currLineWidth) currLineWidth = s.Length;
                    sb.AppendLine(s);
                }
            }
            ann.Text = sb.ToString();
            // The annotation is shown only when at least one series produced a value.
            ann.Visible = atLeastOneSeriesIsShown && snapToNearestChannel;

            // Called once the text is final, after every row has been appended.
            SetAnnotationFontAndSize(ann.Tag);

            chart.EndUpdate();
        }

        /// <summary>
        /// Returns the mean Y of the points whose X lies in [xStart, xEnd]. It first skips ahead in
        /// steps of 100 points, then scans point by point.
        /// </summary>
        private double CalculateAverage(double xStart, double xEnd, LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries serie)
        {
            double V=0;
            int nStart = 0, nEnd = 0;
            
            // Coarse search for a start index: nStart becomes the last multiple of 100 whose X is
            // still <= xStart. With X equal to index and xStart 250, it checks 100 and 200 and
            // stops at 300, so nStart = 200. This shortcut relies on points being ordered by X.
            for(int i=0;i<serie.PointCount;)
            {
                i += 100;
                if (i >= serie.PointCount)
                    break;
                if (serie.Points[i].X <= xStart)
                    nStart = i;
                else
                    break;
            }

            int nRecordCounter = 0;
            // The scan stops at the first point past xEnd. Points between nStart and xStart are
            // passed over by the inner check, so only in-range points are summed.
            for (int i = nStart; (i < serie.PointCount) && (serie.Points[i].X <= xEnd); i++)
            {
                if (serie.Points[i].X >= xStart)
                {
                    V += serie.Points[i].Y;
                    nRecordCounter++;
                }
            }

            
            // Sum divided by the count of points in range. For Y values 2, 4 and 6 the result is
            // 4.
            V = V / nRecordCounter;
            return V;
        }

        /// <summary>
        /// Builds the text of a two-cursor annotation for one series: both endpoint values, the
        /// mean, the difference and optional rates per second, minute or hour. It then moves the
        /// connecting line and cross point symbols to match.
        /// </summary>
        private void UpdateCursorsResults(object tag)
        {
            int i;

            i = -1;
            for (int j = 0; j < chart.ViewXY.Annotations.Count; j++)
            {
                // Annotations here are matched by unboxed int tag value.
                if ((int)chart.ViewXY.Annotations[j].Tag == (int)tag)
                {
                    i = j;
                    break;
                }
            }
            if (i == -1)
                return; //execution stops
            LightningChartLib.WPF.Charting.Annotations.AnnotationXY ann = chart.ViewXY.Annotations[i];


            int lsc_l_index = -1;
            int lsc_h_index = -1;
            // The first cursor found with this tag becomes the "l" cursor, and any later match
            // becomes the "h" cursor. If there are more than two, the last one wins the "h" slot.
            for (int j = 0; j < chart.ViewXY.LineSeriesCursors.Count; j++)
            {
                if (chart.ViewXY.LineSeriesCursors[j].Tag == tag)
                {
                    if (lsc_l_index == -1)
                        lsc_l_index = j;
                    else
                        lsc_h_index = j;
                }
            }
            if ((lsc_l_index == -1) || (lsc_h_index == -1))
                return; //execution stops
            // Two cursors at the same X give a zero time span, which every ΔY/ΔX rate below
            // divides by, so nothing is updated in that case.
            if (chart.ViewXY.LineSeriesCursors[lsc_l_index].ValueAtXAxis == chart.ViewXY.LineSeriesCursors[lsc_h_index].ValueAtXAxis)
                return; //execution stops
            LightningChartLib.WPF.Charting.Views.ViewXY.LineSeriesCursor lsc_low, lsc_high;
            // Orders the pair by X so lsc_low is always the left cursor and every difference is
            // computed as high minus low.
            if (chart.ViewXY.LineSeriesCursors[lsc_l_index].ValueAtXAxis > chart.ViewXY.LineSeriesCursors[lsc_h_index].ValueAtXAxis)
            {
                lsc_low = chart.ViewXY.LineSeriesCursors[lsc_h_index];
                lsc_high = chart.ViewXY.LineSeriesCursors[lsc_l_index];
            }
            else
            {
                lsc_low = chart.ViewXY.LineSeriesCursors[lsc_l_index];
                lsc_high = chart.ViewXY.LineSeriesCursors[lsc_h_index];
            }

            StringBuilder sb = new StringBuilder();
            
            int lines = 0;  //total number of lines that annotation contain  
            int maxLengthOfText = 0; //maximum length of line in annotation
            
            // The series index is encoded in the tag: integer division by 100, minus 20. For
            // example, tag 2315 gives 23 - 20 = 3, so PointLineSeries[3] is used.
            int fn = (int)tag / 100 - 20; //compute index of serie
            LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries line = chart.ViewXY.PointLineSeries[fn];

            string s = "";
            // The first annotation line is the series title in upper case.
            s = line.Title.Text.ToUpper();
            maxLengthOfText = s.Length;
            sb.AppendLine(s);
            lines++;

            LightningChartLib.WPF.Charting.Axes.AxisY yAxis = chart.ViewXY.YAxes[line.AssignYAxisIndex];
            LightningChartLib.WPF.Charting.Axes.AxisX xAxis = chart.ViewXY.XAxes[0];

            // find values of points at low and high cursors
            // first we'll try to obtain coordinates of  mouse point
            // and cursors, which can be used as reference in such calculations.
            // if it is not possible then we'll use less precise method - find value of cursor at point
            
            double yValAtL = 0, yValAtH = 0;
            bool successlyCalculatesL = false, successlyCalculatesH = false;

            //step 1 find crosspoints object that under mouse coord (assume that mouse coord is more exact)
            GOTOptions opt = null;
            foreach (var c in canvas.Children)
            {
                if (c is GOTOptions)
                {
                    GOTOptions c2 = c as GOTOptions;
                    if ((int)c2.Tag == (int)tag)
                    {
                        opt = c as GOTOptions;
                        break;
                    }
                }
            }
            // When snapping to the line is switched off and the mouse is over the graph area, the
            // mouse Y is used as the value of the endpoint being dragged.
            if (opt != null && opt.cbSnapToLine.IsChecked == false)
            {
                System.Windows.Point mousePos = System.Windows.Input.Mouse.GetPosition(this.canvas);
                if (chart.ViewXY.IsPositionOverGraphArea((int)mousePos.X, (int)mousePos.Y))
                {
                    CrossPointSymbol cpsLow = null;
                    CrossPointSymbol cpsHigh = null;

                    // Cross point symbols with this tag are matched to a cursor by exact equality
                    // between their stored XValue and the cursor's X.
                    foreach (var c in canvas.Children)
                    {
                        if (c is CrossPointSymbol)
                        {
                            CrossPointSymbol tmp = c as CrossPointSymbol;
                            if ((int)tmp.Tag == (int)tag)
                            {
                                if (tmp.XValue == lsc_low.ValueAtXAxis)
                                    cpsLow = tmp;
                                else if (tmp.XValue == lsc_high.ValueAtXAxis)
                                    cpsHigh = tmp;
                            }
                        }
                    }

                    // Only the low symbol is still at its cursor's X, so the high endpoint is
                    // taken as the one moving: its Y comes from the mouse and the low Y from the
                    // symbol.
                    if (cpsLow != null && cpsHigh == null)
                    {
                        yValAtL = cpsLow.YValue;
                        successlyCalculatesL = true;
                        if (yAxis.CoordToValue((float)mousePos.Y, out yValAtH, true))
                            successlyCalculatesH = true;
                    }
                    else if (cpsLow == null && cpsHigh != null)
                    {
                        yValAtH = cpsHigh.YValue;
                        successlyCalculatesH = true;
                        if (yAxis.CoordToValue((float)mousePos.Y, out yValAtL, true))
                            successlyCalculatesL = true;
                    }
                    else if (cpsLow != null && cpsHigh != null)
                    {

                        // Both symbols match. The mouse X is converted to an axis value and
                        // compared with the low symbol's X to decide which endpoint takes the
                        // mouse Y.
                        double xAxMouse = 0;
                        //find on which point mouse is directed to,
                        if (cpsLow.IsMouseOver || cpsHigh.IsMouseOver)
                        {
                            if (xAxis.CoordToValue((int)mousePos.X, out xAxMouse, true, true))
                            {
                                // Exact comparison: if the mouse X value does not equal the low
                                // symbol's XValue, the high endpoint takes the mouse Y.
                                if (cpsLow.XValue == xAxMouse)
                                {
                                    if (yAxis.CoordToValue((float)mousePos.Y, out yValAtL, true))
                                        successlyCalculatesL = true;
                                    yValAtH = cpsHigh.YValue;
                                    successlyCalculatesH = true;
                                }
                                else
                                {
                                    if (yAxis.CoordToValue((float)mousePos.Y, out yValAtH, true))
                                        successlyCalculatesH = true;
                                    yValAtL = cpsLow.YValue;
                                    successlyCalculatesL = true;
                                }
                            }
                        }

                        // If the mouse-based conversion failed, both endpoints fall back to the Y
                        // values stored in their symbols.
                        if (!successlyCalculatesL || !successlyCalculatesH)
                        {
                            yValAtL = cpsLow.YValue;
                            successlyCalculatesL = true;
                            yValAtH = cpsHigh.YValue;
                            successlyCalculatesH = true;
                        }
                    }
                }
            }
            // Any endpoint still unresolved sends both values to the series solver at the cursor X
            // positions, replacing the mouse and symbol values.
            if (!successlyCalculatesL || !successlyCalculatesH)
            {
                successlyCalculatesL = SolveValueAccurate(line, lsc_low.ValueAtXAxis, out yValAtL);
                successlyCalculatesH = SolveValueAccurate(line, lsc_high.ValueAtXAxis, out yValAtH);
            }

            // calculate text in annotation
            DateTime axisValAtL, axisValAtH;
            // In duration mode the axis converts its own values to DateTime. Otherwise the
            // window's converter is used with the X axis offset.
            if (ldData.chartViewSettings.axisX.durationMode)
            {
                axisValAtL = chart.ViewXY.XAxes[0].AxisValueToDateTime(lsc_low.ValueAtXAxis);
                axisValAtH = chart.ViewXY.XAxes[0].AxisValueToDateTime(lsc_high.ValueAtXAxis);
            }
            else
            {
                axisValAtL = this.AxisValueToDateTime(lsc_low.ValueAtXAxis, GetXAxisOffset());
                axisValAtH = this.AxisValueToDateTime(lsc_high.ValueAtXAxis, GetXAxisOffset());
            }          
            
            // Text is written only when both endpoint values exist and the GOTOptions control with
            // this tag was found; otherwise the annotation is hidden.
            if (successlyCalculatesL && successlyCalculatesH && opt != null)
            {
                string xAxisFormat;
                // With a time format the X values are printed as formatted DateTimes.
                if (GetXAxisFormat(ldData.chartViewSettings, out xAxisFormat))
                {
                    s = string.Format("X1 = {0}, Y1 = {1} {2}", axisValAtL.ToString(xAxisFormat), dmslib.ConvertDouble.ToString(yValAtL, 4), yAxis.Title.Text);
                    if (s.Length > maxLengthOfText) maxLengthOfText = s.Length;
                    sb.AppendLine(s);
                    lines++;

                    s = string.Format("X2 = {0}, Y2 = {1} {2}", axisValAtH.ToString(xAxisFormat), dmslib.ConvertDouble.ToString(yValAtH, 4), yAxis.Title.Text);
                    if (s.Length > maxLengthOfText) maxLengthOfText = s.Length;
                    sb.AppendLine(s);
                    lines++;
                }
                else
                {
                    // Without a format, each DateTime is turned back into an axis value with
                    // offset 0 and printed as an int.
                    s = string.Format("X1 = {0}, Y1 = {1} {2}", (int)DateTimeToAxisValue(axisValAtL, 0), dmslib.ConvertDouble.ToString(yValAtL, 4), yAxis.Title.Text);
                    if (s.Length > maxLengthOfText) maxLengthOfText = s.Length;
                    sb.AppendLine(s);
                    lines++;

                    s = string.Format("X2 = {0}, Y2 = {1} {2}", (int)DateTimeToAxisValue(axisValAtH, 0), dmslib.ConvertDouble.ToString(yValAtH, 4), yAxis.Title.Text);
                    if (s.Length > maxLengthOfText) maxLengthOfText = s.Length;
                    sb.AppendLine(s);
                    lines++;
                }

                // Puts ΔY (high minus low) and the mean Ȳ of the series between the two cursors on
                // one line.
                s = string.Format("{2}Y = {3}, {0} = {1}", "Ȳ", dmslib.ConvertDouble.ToString(CalculateAverage(lsc_low.ValueAtXAxis, lsc_high.ValueAtXAxis, line), 4), "Δ", dmslib.ConvertDouble.ToString(yValAtH - yValAtL, 4));
                if (s.Length > maxLengthOfText) maxLengthOfText = s.Length;
                sb.AppendLine(s);
                lines++;
                
                // checkBoxes[0] adds ΔX in seconds and the slope per second. For example, a 120 s
                // span with ΔY = 6 gives ΔX = 120 and ΔY/ΔX = 0.05.
                if(opt.checkBoxes[0])
                {
                    s = string.Format("{0}X = {1} {2}", "Δ", dmslib.ConvertDouble.ToString((axisValAtH - axisValAtL).TotalSeconds, 4), dictionary.Translate("second(short)"));
                    if (s.Length > maxLengthOfText) maxLengthOfText = s.Length;
                    sb.AppendLine(s);
                    lines++;
                    
                    s = string.Format("{0}Y/{0}X = {1} {2} / {3}", "Δ", dmslib.ConvertDouble.ToString((yValAtH - yValAtL) / (axisValAtH - axisValAtL).TotalSeconds, 4), yAxis.Title.Text, dictionary.Translate("second(short)"));
                    if (s.Length > maxLengthOfText) maxLengthOfText = s.Length;
                    sb.AppendLine(s);
                    lines++;
                }
                // checkBoxes[1] does the same in minutes. The 120 s span above gives ΔX = 2 and a
                // slope of 3 per minute.
                if (opt.checkBoxes[1])
                {
                    s = string.Format("{0}X = {1} {2}", "Δ", dmslib.ConvertDouble.ToString((axisValAtH - axisValAtL).TotalMinutes, 4), dictionary.Translate("minute(short)"), yAxis.Title.Text);
                    if (s.Length > maxLengthOfText) maxLengthOfText = s.Length;
                    sb.AppendLine(s);
                    lines++;

                    s = string.Format("{0}Y/{0}X = {1} {2} / {3}", "Δ", dmslib.ConvertDouble.ToString((yValAtH - yValAtL) / (axisValAtH - axisValAtL).TotalMinutes, 4), yAxis.Title.Text, dictionary.Translate("minute(short)"));
                    if (s.Length > maxLengthOfText) maxLengthOfText = s.Length;
                    sb.AppendLine(s);
                    lines++;
                }
                // checkBoxes[2] does the same in hours. The same span gives ΔX ≈ 0.0333 and a
                // slope of 180 per hour.
                if (opt.checkBoxes[2])
                {
                    s = string.Format("{0}X = {1} {2}", "Δ", dmslib.ConvertDouble.ToString((axisValAtH - axisValAtL).TotalHours, 4), dictionary.Translate("hour(short)"), yAxis.Title.Text);
                    if (s.Length > maxLengthOfText) maxLengthOfText = s.Length;
                    sb.AppendLine(s);
                    lines++;

                    s = string.Format("{0}Y/{0}X = {1} {2} / {3}", "Δ", dmslib.ConvertDouble.ToString((yValAtH - yValAtL) / (axisValAtH - axisValAtL).TotalHours, 4), yAxis.Title.Text, dictionary.Translate("hour(short)"));
                    if (s.Length > maxLengthOfText) maxLengthOfText = s.Length;
                    sb.AppendLine(s);
                    lines++;
                }

                // After the text is set, the line through both endpoints is redrawn, lengthened by
                // 50 percent, using the annotation's tag read as an int.
                ann.Text = sb.ToString();
                ann.Visible = true;

                // update lines
                this.UpdateLineWithCrossPoints((object)(int)((UserInteractiveObjectInt)ann).Tag, yAxis, lsc_low.ValueAtXAxis, yValAtL, lsc_high.ValueAtXAxis, yValAtH, 50);
            }
            else
                ann.Visible = false;

            // Runs in both branches, so the annotation size is refreshed whether it was shown or
            // hidden.
            SetAnnotationFontAndSize(ann.Tag);
        }

        // It updates lines and cross points. Lines will be updated in direction to point's annotation. Furthermore, lines will have "tag" property (tag is number of annotation point),
        // so that you can select few annotations and update assigned lines and cross points. Properties is cursors position, axisY and additionalLengthInPercents is line length enlargement.
        // For example if additionalLengthInPercents is  50% then length of line will be enlarge by  50%  of the original length.
        private void UpdateLineWithCrossPoints(object tag, LightningChartLib.WPF.Charting.Axes.AxisY axisY, double cursorLValueAtX, double cursorLValueAtY, double cursorHValueAtX, double cursorHValueAtY,
            double additionalLengthInPercents)
        {
            // Redraws the line through two value points and places the two cross point symbols.
            // All positions are in canvas pixels derived from the chart's axes.
            if (chart == null) return;

            // Converts both endpoints to pixel coordinates. X uses XAxes[0] and Y uses the series'
            // own axis.
            double xLAxPt = chart.ViewXY.XAxes[0].ValueToCoord(cursorLValueAtX);
            double xHAxPt = chart.ViewXY.XAxes[0].ValueToCoord(cursorHValueAtX);
            double yLAxPt = axisY.ValueToCoord(cursorLValueAtY);
            double yHAxPt = axisY.ValueToCoord(cursorHValueAtY);

            // find line and cross points
            Line l = null;

            CrossPointSymbol lcps = null;
            CrossPointSymbol hcps = null;

            // The last Line with this tag is kept. The first matching symbol becomes lcps and the
            // next one hcps, so each symbol's role depends on its order among the canvas children.
            foreach (var c in canvas.Children)
            {
                if (c is Line)
                {
                    Line l2 = c as Line;
                    if ((int)l2.Tag == (int)tag)
                    {
                        l = l2;
                    }
                }
                if (c is CrossPointSymbol)
                {
                    CrossPointSymbol cps2 = c as CrossPointSymbol;
                    if ((int)cps2.Tag == (int)tag)
                    {
                        if (lcps == null)
                            lcps = cps2;
                        else
                            hcps = cps2;
                    }
                }
            }

            if (l == null)
                return;// if originally there wasn't line then it's impossible to update line

            //if there was line, then update this line in such a way to get a new line, which pass
            //through point (xLAxPt, yLAxPt) and (xHAxPt, yHAxPt) and connect annotation and line
            System.Windows.Rect r = chart.ViewXY.GetMarginsRect();
            // An empty margins rectangle means there is no graph area to clip against, so neither
            // the line nor the symbols are touched.
            if (r.Width > 0 && r.Height > 0)
            {
                // Half of the requested extension is added beyond each end. With 50 percent, mult
                // is 25. For xL = 100 and xH = 300, X1 becomes 100 - 200*0.25 = 50 and X2 becomes
                // 350. The Y values move by the same fraction, keeping both ends on the same
                // straight line.
                double mult = additionalLengthInPercents / 2;
                double initX1 = xLAxPt - (xHAxPt - xLAxPt) * mult / 100.0;
                double initY1 = yLAxPt + (yLAxPt - yHAxPt) * mult / 100.0;

                double initX2 = xHAxPt + (xHAxPt - xLAxPt) * mult / 100.0;
                double initY2 = yHAxPt - (yLAxPt - yHAxPt) * mult / 100.0;

                double A, B;
                // A and B describe the extended line as Y = A*X + B in pixels. Pixel Y grows
                // downward, so Top is smaller than Bottom.
                FindFactorAndOffset(initX1, initY1, initX2, initY2, out A, out B);
                

                // Method update lines in following way:
                // for(from 1 to 2)
                // 1. define X point (X1) and Y point (Y1),
                // 2. if point (initXInd, initYInd) is greater than any boundary of margin then transfer its position to mentioned bound (Left or Right)
                // 3. for X axis   find Y value; if it is inside the TOP/BOTTOM bounds it is taken, else go to the 4. step
                // 4. for Y axis:
                //        if coefficient A is greater than zero then if Y point is SMALLER than TOP then line satisfies to requirements else line doesnt satisfies 
                //        and Y point transfers to TOP bound
                //        if coeff is smaller than zero then if Y point is BIGGER than BOTTOM then line satisfies to reqs else transfers to BOTTOM.
                // 5. if coeff is zero (A=0, Y=B) the line is hidden

                // As a result we have segment of line on canvas, which  satisfies to our requirements.

                bool lineIsVisible = false;

                double newX, newY;
                // Pass 0 clips the left end (initX1, initY1) and pass 1 clips the right end
                // (initX2, initY2). Each clipped end is written back so the line can be drawn from
                // them.
                for (int i = 0; i < 2; i++)
                {
                    double X, Y;
                    if (i == 0)
                    {
                        X = initX1;
                        Y = initY1;
                    }
                    else
                    {
                        X = initX2;
                        Y = initY2;
                    }
                    
                    if (i == 0)
                    {
                        // A left end beyond the left margin is pulled just inside it. A left end
                        // already past the right margin means the whole segment is off the area,
                        // and the line is hidden.
                        if (X < r.Left)
                            X = r.Left + 1;
                        else
                            if (X > r.Right)
                                lineIsVisible = true;
                    }
                    else
                    {
                        // The mirror case for the right end: clamp just inside the right margin,
                        // or hide the line if it lies left of the area.
                        if (X > r.Right)
                            X = r.Right - 1;
                        else
                            if (X < r.Left)
                            lineIsVisible = true;
                    }


                    // If the line's Y at the clamped X falls between Top and Bottom, that point is
                    // the clipped end.
                    if (FindYValue(X, A, B, r.Top, r.Bottom, out newY))
                    {
                        Y = newY;
                    }
                    else
                    {
                        if (i == 0)
                        {
                            // Otherwise the end is moved onto the Top or Bottom bound chosen by
                            // the sign of A. A zero slope (horizontal line) leaves the line
                            // hidden.
                            if (A > 0)
                            {
                                if (Y > r.Top)
                                    lineIsVisible = true;
                                else
                                    Y = r.Top + 1;
                            }
                            else
                            {
                                if (A < 0)
                                {
                                    if (Y < r.Bottom)
                                        lineIsVisible = true;
                                    else
                                        Y = r.Bottom + 1;
                                }
                                else
                                    lineIsVisible = true;
                            }
                        }
                        else
                        {
                            if (A > 0)
                            {
                                if (Y < r.Bottom)
                                    lineIsVisible = true;
                                else
                                    Y = r.Bottom + 1;
                            }
                            else
                            {
                                if (A < 0)
                                {
                                    if (Y > r.Top)
                                        lineIsVisible = true;
                                    else
                                        Y = r.Top + 1;
                                }
                                else
                                    lineIsVisible = true;
                            }
                        }
                        // The X where the line reaches the chosen bound must lie within the left
                        // and right margins; otherwise the line misses the area and is hidden.
                        if (FindXValue(Y, A, B, r.Left, r.Right, out newX))
                            X = newX;
                        else
                            lineIsVisible = true;
                    }
                    // lineIsVisible set to true marks the line for hiding, so the loop stops
                    // without storing this end.
                    if (lineIsVisible)
                        break;
                    if (i == 0)
                    {
                        initX1 = X; 
                        initY1 = Y;
                    }
                    else
                    {
                        initX2 = X;
                        initY2 = Y;
                    }
                }

                // set size and add line to canvas (if line is visible)
                if (!lineIsVisible)
                {
                    // Both clipped ends are applied together, and only when neither pass asked for
                    // hiding.
                    l.X1 = initX1;
                    l.Y1 = initY1;
                    l.X2 = initX2;
                    l.Y2 = initY2;
                    l.Visibility = Visibility.Visible;
                }
                else
                {
                    l.Visibility = Visibility.Hidden;
                }

                // update cross points positions
                const int crossPointsSizeInPx = 12;
                // Each symbol is 12 px square and is placed at the point minus 6 px so its centre
                // sits on the point. For example, a point at (200, 150) puts the symbol's top-left
                // at (194, 144).
                double off = (double)crossPointsSizeInPx;
                if ( lcps != null)
                {
                    lcps.XValue = cursorLValueAtX;
                    lcps.YValue = cursorLValueAtY;
                    // A symbol whose 12 px box would reach past any margin is hidden. Its X and Y
                    // values are still updated so later matching by XValue keeps working.
                    if (xLAxPt - off / 2 < r.Left || xLAxPt + off / 2 > r.Right ||
                        yLAxPt - off / 2 < r.Top || yLAxPt + off / 2 > r.Bottom)
                    {
                        lcps.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        lcps.Visibility = Visibility.Visible;
                        // in order to draw "cross" with desired bound it is necessary to move the symbol. What is bound of the symbol?... to determine it "counts off" margins) 
                        Canvas.SetLeft((System.Windows.UIElement)lcps, xLAxPt - off / 2);
                        Canvas.SetTop((System.Windows.UIElement)lcps, yLAxPt - off / 2);
                    }
                }

                // Same placement rules for the symbol of the high cursor.
                if ( hcps != null)
                {
                    hcps.XValue = cursorHValueAtX;
                    hcps.YValue = cursorHValueAtY;
                    if (xHAxPt - off / 2 < r.Left || xHAxPt + off / 2 > r.Right ||
                        yHAxPt - off / 2 < r.Top || yHAxPt + off / 2 > r.Bottom)
                    {
                        hcps.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        hcps.Visibility = Visibility.Visible;
                        // in order to draw "cross" with desired bound it is necessary to move the symbol. What is bound of the symbol?... to determine it "counts off" margins) 
                        Canvas.SetLeft((System.Windows.UIElement)hcps, xHAxPt - off / 2);
                        Canvas.SetTop((System.Windows.UIElement)hcps, yHAxPt - off / 2);
                    }
                }
            }
        }

        /// <summary>
        /// Slope and intercept of the line through two points. For example, (0, 10) and (10, 30)
        /// give A = 2 and B = 10.
        /// </summary>
        private void FindFactorAndOffset(double X1, double Y1, double X2, double Y2, out double A, out double B)
        {
            A = (Y1 - Y2) / (X1 - X2);
            B = Y1 - A * X1;
        }

        /// <summary>
        /// Solves X = (Y - B) / A and reports whether it lies in [XMin, XMax]. A horizontal line (A
        /// = 0) has no single X, so it returns false with X = 0.
        /// </summary>
        private bool FindXValue(double Y, double A, double B, double XMin, double XMax, out double X)
        {
            if (A == 0)
            {
                X = 0;
                return false;
            }
            else
            {
             
                X = (Y - B) / A;
                if (X >= XMin && X <= XMax)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Evaluates Y = A*X + B and reports whether it lies in [YMin, YMax]. With A = 2, B = 10
        /// and X = 5, Y = 20.
        /// </summary>
        private bool FindYValue(double X, double A, double B, double YMin, double YMax, out double Y)
        {
            Y = A * X + B;
            if (Y >= YMin && Y <= YMax)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Asks the series for its Y at an axis X value. Several points can share one X, so the
        /// solver returns a range whose midpoint is used.
        /// </summary>
        private bool SolveValueAccurate(LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries series, double xValue, out double yValue)
        {
            LightningChartLib.WPF.Charting.Axes.AxisY axy = chart.ViewXY.YAxes[series.AssignYAxisIndex];
            yValue = 0;
            LightningChartLib.WPF.Charting.LineSeriesValueSolveResult sr = series.SolveYValueAtXValue(xValue);
            if (sr.SolveStatus == LightningChartLib.WPF.Charting.LineSeriesSolveStatus.Success)
            {
                // Midpoint of the solved range. For YMin 3 and YMax 5 this gives 4.
                yValue = (sr.YMax + sr.YMin) / 2;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Pixel-based variant: converts X to a whole pixel, solves the series' pixel extent there,
        /// and converts the midpoint back to a value on the series' Y axis.
        /// </summary>
        private bool SolveValueCoarse(LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries series, double xValue, out double yValue)
        {
            LightningChartLib.WPF.Charting.Axes.AxisY axy = chart.ViewXY.YAxes[series.AssignYAxisIndex];
            float xCoord = chart.ViewXY.XAxes[0].ValueToCoord(xValue);
            yValue = 0;
            float yCoord;
            // The X coordinate is rounded to a whole pixel before solving, and the midpoint Y is
            // rounded the same way before conversion.
            LightningChartLib.WPF.Charting.LineSeriesCoordinateSolveResult sr = series.SolveYCoordAtXCoord((float)(int)System.Math.Round(xCoord), false);
            if (sr.SolveStatus == LightningChartLib.WPF.Charting.LineSeriesSolveStatus.Success)
            {
                yCoord = ((float)sr.CoordBottom + sr.CoordTop) / 2;
                if (!axy.CoordToValue((float)(int)System.Math.Round(yCoord), out yValue))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;            
        }
        /// <summary>
        /// Height for event annotations: 1.6 times the font size, never below 18. Font 10 gives 16,
        /// raised to 18; font 14 gives 22.4. It is 22 when no settings are loaded.
        /// </summary>
        private float GetEventAnnotationBaseHeight()
        {
            if (ldData == null) return 22;
            if (ldData.chartViewSettings == null) return 22;
            float v = (((float)ldData.chartViewSettings.AnnotationFontSize) * 1.6f);
            if (v > 18f) return v; else return 18f;
        }
        /// <summary>
        /// Annotation height: 1.6 times the configured font size, multiplied by the device scale
        /// factor. Font 10 at 150 percent scaling gives 24. It is 10 when no settings are loaded.
        /// </summary>
        private float GetAnnotationBaseHeight(float fontSize)
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            double dpiFactor = 1;
            if (source != null)
            {
                // TransformToDevice holds the display scaling; 1 is kept when the window is not
                // attached to a presentation source.
                dpiFactor = source.CompositionTarget.TransformToDevice.M11;
            }

            if (ldData == null) return 10;
            if (ldData.chartViewSettings == null) return 10;
            return ((float)ldData.chartViewSettings.AnnotationFontSize) * 1.6f * (float)dpiFactor;
        }

        /// <summary>
        /// Annotation width unit: 0.88 times the configured font size, multiplied by the device
        /// scale factor. Font 10 at 100 percent gives 8.8. It is 10 when no settings are loaded.
        /// </summary>
        private float GetAnnotationBaseWidth(float fontSize)
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            double dpiFactor = 1;
            if (source != null)
            {
                dpiFactor = source.CompositionTarget.TransformToDevice.M22;
            }

            if (ldData == null) return 10;
            if (ldData.chartViewSettings == null) return 10;
            return ((float)ldData.chartViewSettings.AnnotationFontSize) * 0.88f * (float)dpiFactor;
        }
    }
}
