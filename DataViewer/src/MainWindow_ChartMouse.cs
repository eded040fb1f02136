/*
 * Handles mouse and zoom events on the LightningChart view of the main window, turning a dragged
 * rectangle into one of four actions: a normal zoom, a filter selection, or a switch of the X axis
 * to duration or logarithmic mode. ViewXY_BeforeZooming picks the action from the held key and
 * records state in shared fields (rectangleFunction, filterRegionIsReady, rectangleRangesX/Y,
 * zoomedFlag). It then calls WindowAndChart_MouseRightButtonUp, which opens the DataFiltering
 * window when a filter region is ready. Chart_MouseButtonDown stores the press position so that
 * Chart_MouseButtonUp opens the context menu only for a right click without movement or zoom.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Diagnostics;
using System.Collections.Generic;

using dmslib;
using dct;

using LightningChartLib.WPF;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Series3D;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Tools;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Views.View3D;
using LightningChartLib.WPF.Charting.Views.ViewXY;
using Legend = LightningChartLib.WPF.Charting.Legend;
using LineSeries = LightningChartLib.WPF.Charting.SeriesXY.LineSeries;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for the main window.
    /// </summary>
    public partial class MainWindow : Window
    {
        // for nuclear chart
        private enum MouseRectangleFunctions
        {
            /// <summary>
            /// Chosen for each rectangle drag in ViewXY_BeforeZooming, starting from
            /// defaultRectangleFunction and overridden by the Z, F, D or L key held at that moment.
            /// </summary>
            Zooming,
            Filtering,
            ShowInDurationMode,
            ShowInLogMode
        }

        /// <summary>
        /// Finds closest Y-channel to given X and Y coords.
        /// </summary>
        private int GetTheNearestSerie(float coordX, float coordY, out float difference, 
                                       out double theNearestPointValueX, out double theNearestPointValueY,
                                       out int index)
        {
            // number of serie
            int index1 = -1;
            // khabarhaii baraie bazgardondan
            difference = -1;
            // These stay -1, and the method returns -1, when no visible series can be solved at
            // the given X.
            theNearestPointValueX = -1;
            theNearestPointValueY = -1;
            index = -1;


            // For each visible series, the series value at the mouse X is turned back into a
            // screen Y, and the series whose curve lies vertically closest to the mouse wins.
            for (int i = 0; i < chart.ViewXY.PointLineSeries.Count; i++)
            {
                if (chart.ViewXY.PointLineSeries[i].Visible)
                {
                    float coordY1 = -1;

                    double coordX1 = -1;

                    


                    // The pixel X is converted to an X-axis value; if the conversion fails, this
                    // series is skipped.
                    if (chart.ViewXY.XAxes[0].CoordToValue((int)coordX, out coordX1))
                    {
                        LineSeriesValueSolveResult coordsY = chart.ViewXY.PointLineSeries[i].SolveYValueAtXValue(coordX1);

                        if (coordsY.SolveStatus == LineSeriesSolveStatus.OK)
                        {
                            // The midpoint of the solved Y range is mapped to pixels on the
                            // series' own Y axis; for example, YMin 2 and YMax 4 give the pixel of
                            // value 3.
                            coordY1 = chart.ViewXY.YAxes[chart.ViewXY.PointLineSeries[i].AssignYAxisIndex].ValueToCoord((coordsY.YMax + coordsY.YMin) / 2);

                            float diff = GetDefference(coordY, coordY1);

                            // The -1 sentinel makes the first solvable series always win; because
                            // the test is strict, a later series with an equal distance does not
                            // replace an earlier one.
                            if (difference == -1 || diff < difference)
                            {
                                difference = diff;
                                index1 = i;

                                // The nearest data point is searched at the curve's pixel
                                // position, not at the mouse Y, and the out values are overwritten
                                // only while this series is the best so far.
                                chart.ViewXY.PointLineSeries[i].SolveNearestDataPointByCoord((int)coordX, (int)coordY1,
                                                                                     out theNearestPointValueX,
                                                                                     out theNearestPointValueY,
                                                                                     out index);
                            }
                        }
                    }
                }
            }
            return index1;
        }

        /// <summary>
        /// Absolute pixel distance, e.g. 10 and 25 give 15 in either order.
        /// </summary>
        private float GetDefference(float Y0, float Y1)
        {
            if (Y0 > Y1)
                return Y0 - Y1;
            else
                return Y1 - Y0;
        }


        private void chart_Initialized(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// The ready message, with this process id appended, is sent over the named pipe only when
        /// a settings file path is set; the legend is refreshed in every case.
        /// </summary>
        private void chart_Loaded(object sender, RoutedEventArgs e)
        {
            Process currentProcess = Process.GetCurrentProcess();

            if(!String.IsNullOrEmpty(currentSettingsFilepath))
            {
                NamedPipe_SendToDMS(Constants.NP_CHARTVIEW_LOADED + currentProcess.Id);
            }

            UpdateLegend(ldData, chart);
        }

        /// <summary>
        /// Any pan drops the pending rescaling mode; with axesStyle 1 the pan is cancelled.
        /// </summary>
        private void ViewXY_BeforePanning(object sender, BeforePanningXYEventArgs e)
        {
            rescalingMode = RescalingMode.None;

            // panning is disabled, if nuclear chart is active
            if (ldData.chartViewSettings.axesStyle == 1)
                e.Cancel = true;
        }

        /// <summary>
        /// Runs before the chart applies a zoom or rectangle drag: it first rejects ranges that are
        /// too small, then carries out the action chosen by the held key, and finally hands over to
        /// the right-button-up logic.
        /// </summary>
        private void ViewXY_BeforeZooming(object sender, BeforeZoomingXYEventArgs e)
        {
            // faghat dar soorati ke elefe shetabe paely rabar ba negah dashtan bashad amal morede nazar ra anjam 
            // midahd

            if (!Keyboard.IsKeyDown(Key.LeftCtrl))
                rescalingMode = RescalingMode.None;

            // ya range mosavie sefr ast ya kuchektar az 1% bazei beshakl mostatil yek hesab terakomi
            foreach (RangeChangeInfo rangeY in e.YRanges)
            {
                // A zero-width Y range would give a degenerate axis, so the whole zoom is
                // cancelled.
                if (rangeY.NewMin == rangeY.NewMax)
                {
                    e.Cancel = true;
                    return;
                }

                AxisY curAxisY = null;

                // The event's axis is matched to a chart Y axis by Tag; if no Tag matches, the
                // size check is skipped for that range.
                foreach (AxisY axisScanner in chart.ViewXY.YAxes)
                {
                    if (axisScanner.Tag == rangeY.Axis.Tag)
                    {
                        curAxisY = axisScanner;
                        break;
                    }
                }

                if (curAxisY != null)
                {
                    // Screen Y grows downward, so the pixel span is made positive whichever end
                    // maps higher.
                    double curValuesCoord = curAxisY.ValueToCoord(rangeY.NewMin) - curAxisY.ValueToCoord(rangeY.NewMax);

                    if (curValuesCoord < 0)
                        curValuesCoord = curAxisY.ValueToCoord(rangeY.NewMax) - curAxisY.ValueToCoord(rangeY.NewMin);

                    double allValuesCoords = curAxisY.ValueToCoord(rangeY.OldMin) - curAxisY.ValueToCoord(rangeY.OldMax);

                    if (allValuesCoords < 0)
                        allValuesCoords = curAxisY.ValueToCoord(rangeY.OldMax) - curAxisY.ValueToCoord(rangeY.OldMin);

                    // Zoom is refused when the new pixel span is below EVENTS_ANN_START_POS times
                    // the old span.
                    if (curValuesCoord < EVENTS_ANN_START_POS * allValuesCoords)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            foreach (RangeChangeInfo rangeX in e.XRanges)
            {
                if (rangeX.NewMin == rangeX.NewMax)
                {
                    e.Cancel = true;
                    return;
                }

                // Only X axis 0 is used; its span is taken as NewMax minus NewMin in pixels,
                // without an absolute value.
                double curValuesCoord = chart.ViewXY.XAxes[0].ValueToCoord(rangeX.NewMax) -
                                        chart.ViewXY.XAxes[0].ValueToCoord(rangeX.NewMin);

                double allValuesCoords = chart.ViewXY.XAxes[0].ValueToCoord(rangeX.OldMax) -
                                         chart.ViewXY.XAxes[0].ValueToCoord(rangeX.OldMin);

                if (curValuesCoord < EVENTS_ANN_START_POS * allValuesCoords)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // zooming is disabled, if nuclear chart is active
            if (ldData.chartViewSettings.axesStyle == 1)
                e.Cancel = true;            

            // When several keys are held, the last test wins, so L beats D, D beats F, and F beats
            // Z.
            rectangleFunction = defaultRectangleFunction;

            // choose what to do with rectangle
            if (Keyboard.IsKeyDown(Key.Z))
                rectangleFunction = MouseRectangleFunctions.Zooming;
            if (Keyboard.IsKeyDown(Key.F))
                rectangleFunction = MouseRectangleFunctions.Filtering;
            if (Keyboard.IsKeyDown(Key.D))
                rectangleFunction = MouseRectangleFunctions.ShowInDurationMode;
            if (Keyboard.IsKeyDown(Key.L))
                rectangleFunction = MouseRectangleFunctions.ShowInLogMode;

            // The zoom proceeds with the chart's own handling; nothing extra is needed here.
            if (rectangleFunction == MouseRectangleFunctions.Zooming)
            {

            }
            else if (rectangleFunction == MouseRectangleFunctions.Filtering)
            {
                // not for mouse wheel
                if (e.ByWheel)
                    return;

                // searching at least one channel is shown

                int upperIndex = 0;
                // Looks through the Y ranges until one gives a rectangle with positive top, left,
                // height and width in pixels.
                bool found = false;

                double y = -1;
                double x = -1;

                double dY = -1;
                double dX = -1;                

                while (!found && upperIndex < e.YRanges.Count)
                {
                    y = chart.ViewXY.YAxes[upperIndex].ValueToCoord(e.YRanges[upperIndex].OldMax);
                    x = chart.ViewXY.XAxes[0].ValueToCoord(e.XRanges[0].NewMin);

                    dY = chart.ViewXY.YAxes[upperIndex].ValueToCoord(e.YRanges[upperIndex].OldMin) -
                        chart.ViewXY.YAxes[upperIndex].ValueToCoord(e.YRanges[upperIndex].OldMax);
                    dX = chart.ViewXY.XAxes[0].ValueToCoord(e.XRanges[0].NewMax) -
                            chart.ViewXY.XAxes[0].ValueToCoord(e.XRanges[0].NewMin);

                    // The rectangle is accepted only if all four pixel values are positive.
                    if (y > 0 && x > 0 && dY > 0 && dX > 0)
                        found = true;

                    upperIndex++;
                }

                // set filter region params                
                if (found)
                {
                    // Only the rectangle is stored here; the DataFiltering window is opened later
                    // by WindowAndChart_MouseRightButtonUp, called at the end of this method.
                    filterRegionIsReady = true;

                    Canvas.SetTop(rctFilterRegion, y);
                    Canvas.SetLeft(rctFilterRegion, x);
                    rctFilterRegion.Height = dY;
                    rctFilterRegion.Width = dX;

                    rectangleRangesX = e.XRanges;
                    rectangleRangesY = e.YRanges;
                }

                // The chart's own zoom is cancelled so the view keeps its range while filtering.
                e.Cancel = true;

            }
            else if (rectangleFunction == MouseRectangleFunctions.ShowInDurationMode)
            {
                // not for mouse wheel
                if (e.ByWheel)
                    return;

                // The X axis is rebuilt so that the rectangle's left edge becomes zero.
                ldData.chartViewSettings.axisX.durationMode = true;

                // scaleRangeMax
                double durationTime  = 1;
                
                // Example: XMin 10, NewMin 15 and NewMax 40 give offset 5 and duration 25; with
                // NewMin 5 instead, the offset is 0 and the duration is 40 - 10 = 30.
                if (e.XRanges[0].NewMin > currentAxesState.XMin)
                {
                    ldData.chartViewSettings.axisX.startPointOffset = e.XRanges[0].NewMin - currentAxesState.XMin;
                    durationTime = e.XRanges[0].NewMax - e.XRanges[0].NewMin;
                }
                else
                {
                    ldData.chartViewSettings.axisX.startPointOffset = 0;
                    durationTime = e.XRanges[0].NewMax - currentAxesState.XMin;
                }

                ldData.chartViewSettings.axisX.startPoint = true;
                ldData.chartViewSettings.axisX.axisXAutoScaling = false;


                ldData.chartViewSettings.axisX.scaleRangeMin = 0;
                // The new X scale runs from 0 to the selected duration, with auto scaling off.
                ldData.chartViewSettings.axisX.scaleRangeMax = durationTime;

                // run additionl actions
                RunChartView(ldData);
            }
            else if (rectangleFunction == MouseRectangleFunctions.ShowInLogMode)
            {
                // not for mouse wheel
                if (e.ByWheel)
                    return;

                // to avoid any problems with log scale
                if (e.XRanges[0].NewMin < 0 || e.XRanges[0].NewMax < 0)
                    return;

                // Same offset and duration logic as duration mode, plus logarithmic scale on the X
                // axis and on every axis in the settings.
                ldData.chartViewSettings.axisX.durationMode = true;

                // scaleRangeMax
                double durationTime = 1;

                if (e.XRanges[0].NewMin > currentAxesState.XMin)
                {
                    ldData.chartViewSettings.axisX.startPointOffset = e.XRanges[0].NewMin - currentAxesState.XMin;
                    durationTime = e.XRanges[0].NewMax - e.XRanges[0].NewMin;
                }
                else
                {
                    ldData.chartViewSettings.axisX.startPointOffset = 0;
                    durationTime = e.XRanges[0].NewMax - currentAxesState.XMin;
                }

                ldData.chartViewSettings.axisX.startPoint = true;
                ldData.chartViewSettings.axisX.axisXAutoScaling = false;


                ldData.chartViewSettings.axisX.scaleRangeMin = 0;
                ldData.chartViewSettings.axisX.scaleRangeMax = durationTime;

                // for lightning chart
                ldData.chartViewSettings.axisX.logarithmicScale = true;

                // for log axes
                foreach(AxisSettingsType axis in ldData.chartViewSettings.axes)
                    axis.logarithmicScale = true;

                // run additionl actions
                RunChartView(ldData);
            }

            // Marks that a zoom gesture took place, so the matching right-button release does not
            // open the context menu.
            zoomedFlag = true;
            
            // Opens the filter dialog if a filter region was just prepared; otherwise clears
            // filterRegionIsReady.
            WindowAndChart_MouseRightButtonUp();
          
        }

        private void ViewXY_Zoomed(object sender, ZoomedXYEventArgs e) 
        {
            

            
        }

        /// <summary>
        /// The context menu opens only for a right button released at exactly the press position
        /// and with no zoom since the press.
        /// </summary>
        private void Chart_MouseButtonUp(object sender, MouseButtonEventArgs e) 
        {
            Point curMouse = Mouse.GetPosition(chart);

            if (e.ChangedButton == MouseButton.Right && rightClickMousePosition.X == curMouse.X &&
                rightClickMousePosition.Y == curMouse.Y && zoomedFlag == false)
             {
                WindowAndChart_MouseRightButtonUp();

                cmMenu.PlacementTarget = chart;
                cmMenu.Placement = PlacementMode.MousePoint;
                cmMenu.IsOpen = true;
             }

        }

        private void Chart_MouseButtonDown(object sender, MouseButtonEventArgs e) 
        {

            // The position is recorded for every button, but Chart_MouseButtonUp compares against
            // it only for the right button.
            rightClickMousePosition = Mouse.GetPosition(chart);

            if (e.ChangedButton == MouseButton.Right)
            {
                WindowAndChart_MouseRightButtonDown();
            }
        }

        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            WindowAndChart_MouseRightButtonUp();
        }

        private void Window_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowAndChart_MouseRightButtonDown();
        }

        /// <summary>
        /// Resets state at the start of each right-button gesture so that earlier zooms don't
        /// suppress the menu.
        /// </summary>
        private void WindowAndChart_MouseRightButtonDown()
        {
            rescalingMode = RescalingMode.None;
            zoomedFlag = false;
        }

        private void WindowAndChart_MouseRightButtonUp()
        {
            // Can run before the chart exists, so a null chart means nothing to do.
            if (chart == null) return;

            // check if there are more than one points in any channel
            bool isOk = false;

            // Filtering needs at least one visible series with more than one point; otherwise the
            // method leaves all state untouched.
            for (int i = 0; i < chart.ViewXY.PointLineSeries.Count; i++)
            {
                if (chart.ViewXY.PointLineSeries[i].Visible &&
                    chart.ViewXY.PointLineSeries[i].PointCount > 1)
                {
                    isOk = true;
                }
            }

            if (!isOk)
                return;
            

            // The filter window opens only for a prepared Filtering rectangle while the chart has
            // no bands; in any other case the pending region is discarded.
            if (filterRegionIsReady && rectangleFunction == MouseRectangleFunctions.Filtering &&
                chart.ViewXY.Bands.Count == 0)
            {
                // Stays set while the DataFiltering window is open and is cleared in df_Closed.
                lockContextMenu = true;                                          

                DataFiltering df = new DataFiltering(chart, rectangleRangesX, rectangleRangesY, ldData.channelList,
                                                     dictionary, mainData);
                df.Owner = this;
                // df_Closed restores the window and clears the filter state when the dialog
                // closes.
                df.Closed += df_Closed;
                df.Show();
            }
            else
                filterRegionIsReady = false;
        }

        /// <summary>
        /// Briefly making the window topmost brings it forward; the 100 ms Sleep blocks the UI
        /// thread before Topmost is turned off again.
        /// </summary>
        private void df_Closed(object sender, EventArgs e)
        {
            Topmost = true;                                                  

            // try to prevent zooming, built in Lightning Chart
            rescalingMode = RescalingMode.None;

            lockContextMenu = false;
            filterRegionIsReady = false;

            // try to fix bug with situation when chartview goes behind chartlist and don't leave from it any more
            Thread.Sleep(100);
            Topmost = false;                    


        }

        /// <summary>
        /// finds actual number of differen unit conections.
        /// </summary>
        private int FindUnitNumber(List<ChannelViewType> channels)
        {
            // Counts changes of unitConnection between consecutive channels, so order matters: A,
            // A, B, A gives 3, an empty list gives 0, and a first channel whose value is empty is
            // not counted.
            string oldStr = "";
            int unitNumber = 0;

            foreach (ChannelViewType channel in channels)
            {
                if (channel.unitConnection != oldStr)
                   unitNumber++;

                oldStr = channel.unitConnection;
            }

            return unitNumber;
        }
    }

}
