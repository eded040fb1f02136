/*
 * Lets the user edit the Y values of one chart series at a time inside an X range picked with a
 * draggable band, keeps every edit as a step in a per-channel history, and can write the result
 * back to SQL Server tables. Window_Loaded copies each usable series' Y values into allData as
 * history step 0 and builds one radio button per series in the same order, so one index names the
 * same channel in all three lists. CheckAndSetRange uses FindPointIndex to turn the band into the
 * selected channel's startIndex and endIndex. The filter methods build new arrays over that index
 * range, which Execute appends to the history and LoadValues draws. The arrow buttons move through
 * the history, and btnOK_Click or Window_Closing decides whether the shown steps are saved or
 * reverted to step 0.
 */
using dct;
using dmslib;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.SeriesXY;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using db = dmslib.DB;

namespace DataViewer
{
    public partial class DataFiltering : Window
    {
        /// <summary>
        /// Last band edges that gave a valid range, restored when a drag makes the range too
        /// narrow; -1 means no valid range has been recorded yet.
        /// </summary>
        double valueBeginTemp = -1;
        double valueEndTemp = -1;

        LightningChart chart;
        /// <summary>
        /// Band edges in ascending order, refreshed by CheckAndSetRange whichever direction the
        /// band was dragged.
        /// </summary>
        double valueBegin;
        double valueEnd;
        List<RangeChangeInfo> yRanges;
        /// <summary>
        /// One entry per chart series at the same index; listOfPoints holds the edit history of Y
        /// arrays and selectedPoints the index of the step shown, where 0 is the data as loaded.
        /// </summary>
        List<ChannelFilterType> allData = new List<ChannelFilterType>();
        List<ChannelViewType> channelsInfo;
        LngDictionary dictionary;
        /// <summary>
        /// Index of the series being edited; it addresses chart.ViewXY.PointLineSeries, allData and
        /// spChannelList.Children alike.
        /// </summary>
        int selectedChannel = 0;
        /// <summary>
        /// Set when the OK path has chosen to save or to close with no edits, so Window_Closing
        /// skips its revert prompt.
        /// </summary>
        bool btnOkPressed = false;
        LightningChartLib.WPF.Charting.SeriesXY.Band band = null;
        MainData mainData = null;

        public DataFiltering(LightningChart chart, List<RangeChangeInfo> xRanges, List<RangeChangeInfo> yRanges,
            List<ChannelViewType> channelsInfo, LngDictionary dictionary, MainData mainData)
        {
            this.mainData = mainData;
            this.chart = chart;
            // Only the first X range is used; valueBegin and valueEnd are replaced by
            // CheckAndSetRange once the window loads.
            valueBegin = xRanges[0].NewMin;
            valueEnd = xRanges[0].NewMax;
            this.yRanges = yRanges;
            this.channelsInfo = channelsInfo;
            this.dictionary = dictionary;

            InitializeComponent();

            // The band starts over the current X view on the first X and Y axes, and its drag and
            // resize events re-run CheckAndSetRange.
            band = new LightningChartLib.WPF.Charting.SeriesXY.Band(chart.ViewXY, chart.ViewXY.XAxes[0], chart.ViewXY.YAxes[0]);
            band.ValueBegin = xRanges[0].NewMin;
            band.ValueEnd = xRanges[0].NewMax;
            band.BorderColor = System.Windows.Media.Colors.Red;
            band.AllowMoveByUser = true;
            band.BorderWidth = 2;
            band.Behind = true;
            band.ResizedByUser += Band_ResizedByUser;
            band.DraggedByUser += Band_DraggedByUser;
            chart.ViewXY.Bands.Add(band);

            tcManualEdit.IsEnabled = true;
            tcAverageFilters.IsEnabled = true;
        }

        private void Band_DraggedByUser(object sender, EventArgs e)
        {
            CheckAndSetRange();
        }

        private void Band_ResizedByUser(object sender, BandResizedByUserEventArgs e)
        {
            CheckAndSetRange();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Marks whether the first usable series has been found; that one becomes the selected
            // channel and stays solid, while later usable series are drawn dash-dot.
            bool first = false;
            for (int i = 0; i < chart.ViewXY.PointLineSeries.Count; i++)
            {
                ChannelFilterType newItem = new ChannelFilterType();
                LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries item = chart.ViewXY.PointLineSeries[i];
                // channelsInfo is read with the series index, so it is expected to hold an entry
                // for each series in the same order.
                newItem.additionalInfo = channelsInfo[i];
                System.Windows.Controls.RadioButton rbChannelName = new System.Windows.Controls.RadioButton()
                {
                    Content = item.Title.Text,
                    Margin = new Thickness(3)
                };
                // Only a visible series with at least two points gets an editable history; the
                // others get a disabled radio button but still an allData entry, so the indices
                // stay aligned.
                if (item.Visible && item.PointCount > 1)
                {
                    if (!first)
                    {
                        // IsChecked is set before the Checked handler is attached, so rb_Checked
                        // does not run for this first selection and selectedChannel is set
                        // directly instead.
                        rbChannelName.IsChecked = true;
                        first = true;
                        selectedChannel = i;
                    }
                    else
                    {
                        chart.BeginUpdate();
                        item.LineStyle.Pattern = LinePattern.DashDot;
                        chart.EndUpdate();
                    }
                    newItem.isEnabled = true;
                    // Step 0 of the history is a copy of the current Y values, so reverting and
                    // the arrow buttons can return to the data as it was loaded.
                    newItem.listOfPoints = new List<double[]>();
                    double[] arrayOfYPoints = new double[item.PointCount];
                    for (int n = 0; n < item.PointCount; n++)
                        arrayOfYPoints[n] = item.Points[n].Y;
                    newItem.listOfPoints.Add(arrayOfYPoints);

                    rbChannelName.IsEnabled = true;
                    rbChannelName.Checked += rb_Checked;
                }
                else
                {
                    newItem.isEnabled = false;
                    rbChannelName.IsEnabled = false;
                }
                newItem.selectedPoints = 0;
                
                // Children are added in series order, which rb_Checked relies on to map a radio
                // button back to its channel index.
                spChannelList.Children.Add(rbChannelName);
                allData.Add(newItem);
            }
            // Computes the index range for the selected channel from the band's starting position.
            CheckAndSetRange();
        }
        /// <summary>
        /// savingInProgress is true while SaveChangesInDatabase runs; cancelSaving is read by its
        /// loops and stops them at the next row or channel.
        /// </summary>
        bool savingInProgress = false;
        bool cancelSaving = false;
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing during a save asks whether to abandon it; agreeing sets cancelSaving and
            // lets the close continue, declining keeps the window open.
            if (savingInProgress)
            {
                if (MyMessageBox.ShowWindow(this, dictionary.Translate("CancelAndExit"), dictionary.Translate("SavingInDatabase")))
                {
                    cancelSaving = true;
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }
            try
            {
                bool cancelClose = false;
                // Once OK has been accepted no revert prompt is shown; otherwise anyChangesDone
                // ends false when some usable channel shows a step other than 0, and that case
                // raises the prompt.
                if (!btnOkPressed)
                {
                    bool anyChangesDone = true;
                    for (int ch = 0; ch < chart.ViewXY.PointLineSeries.Count; ch++)
                    {
                        if (chart.ViewXY.PointLineSeries[ch].Visible && chart.ViewXY.PointLineSeries[ch].PointCount > 1)
                        {
                            if (allData[ch].selectedPoints != 0)
                            {
                                anyChangesDone = false;
                                break;
                            }
                        }
                    }
                    if (!anyChangesDone)
                    {
                        if (MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToCancelAllChangesAndExit?"), dictionary.Translate("CancelAndExit")))
                        {
                            // Each edited channel is set back to step 0 and reloaded;
                            // selectedChannel is reassigned first because LoadValues always writes
                            // into the selected series.
                            for (int ch = 0; ch < allData.Count; ch++)
                            {
                                selectedChannel = ch;
                                if (allData[selectedChannel].selectedPoints != 0)
                                {
                                    allData[selectedChannel].selectedPoints = 0;
                                    LoadValues(allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints]);
                                }
                            }
                        }
                        else
                        {
                            cancelClose = true;
                        }
                    }
                }

                if (cancelClose)
                {
                    e.Cancel = true;
                }
                else
                {
                    // On an actual close every series gets its solid line back and all bands are
                    // removed from the chart, not only the one this window added.
                    chart.BeginUpdate();
                    for (int i = 0; i < chart.ViewXY.PointLineSeries.Count; i++)
                    {
                        chart.ViewXY.PointLineSeries[i].LineStyle.Pattern = LinePattern.Solid;
                    }
                    chart.ViewXY.Bands.Clear();
                    chart.EndUpdate();
                }
            }
            catch (Exception ex)
            {
                MyLog.Write(mainData, "Data filtering. Close window: " + ex.Message);
            }
        }

        #region [Band]

        /// <summary>
        /// Recomputes the edit range the same way the band's drag and resize handlers do.
        /// </summary>
        private void band_Changed(object sender, EventArgs e)
        {
            CheckAndSetRange();
        }

        /// <summary>
        /// Only the two execute buttons are toggled here; the arrow buttons are handled by
        /// EnableDisableArrowButtons.
        /// </summary>
        private void EnableModifying()
        {
            btnExecuteManualEdit.IsEnabled = true;
            btnExecuteAverageFilters.IsEnabled = true;
        }

        private void DisableModifying()
        {
            btnExecuteManualEdit.IsEnabled = false;
            btnExecuteAverageFilters.IsEnabled = false;
        }

        /// <summary>
        /// Clamps the band to the selected series' X data, converts it to point indices and stores
        /// them as the channel's startIndex and endIndex, enabling the execute buttons only when at
        /// least four points fall inside. If the new band is too narrow, the last valid band from
        /// valueBeginTemp and valueEndTemp is put back.
        /// </summary>
        private void CheckAndSetRange()
        {
            ChannelFilterType channelInfo = allData[selectedChannel];
            LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries serie = chart.ViewXY.PointLineSeries[selectedChannel];
            if(serie.PointCount <= 1 || channelInfo.listOfPoints == null)
            {
                DisableModifying();
                return;
            }

            // The user can drag one edge past the other, so the edges are ordered here before any
            // comparison.
            if (band.ValueBegin < band.ValueEnd)
            {
                valueBegin = band.ValueBegin;
                valueEnd = band.ValueEnd;
            }
            else
            {
                valueEnd = band.ValueBegin;
                valueBegin = band.ValueEnd;
            }

            // The upper limit is the X of the last index of the shown history array, which is the
            // series' last point while both have the same length.
            if (valueBegin < serie.Points[0].X || valueEnd > serie.Points[allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints].Count() - 1].X)
            {
                // The band is rewritten, with ordered edges, only when an edge lies outside the
                // data; an in-range band keeps the orientation the user left it in.
                if (valueBegin < serie.Points[0].X)
                    band.ValueBegin = serie.Points[0].X;
                else
                    band.ValueBegin = valueBegin;

                if (valueEnd > serie.Points[(allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints]).Count() - 1].X)
                    band.ValueEnd = serie.Points[allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints].Count() - 1].X;
                else
                    band.ValueEnd = valueEnd;
            }
            
            // The start is the first point after valueBegin and the end the last point at or
            // before valueEnd, so both lie inside the band. Example with X = 0,1,2,3,4,5 and a
            // band from 0.5 to 4.5: start is 1 and end is 4, so indices 1 to 4 are edited.
            int lcStartIndex = FindPointIndex(serie, valueBegin, false);
            int lcEndIndex = FindPointIndex(serie, valueEnd, true);

            if (lcEndIndex > (allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints]).Count())
            {
                lcEndIndex = (allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints]).Count() - 1;
            }

            // Requires endIndex - startIndex of at least 3, that is four or more points; indices 1
            // and 4 pass, 1 and 3 do not.
            if (lcStartIndex < (lcEndIndex - 2))
            {
                channelInfo.startIndex = lcStartIndex;
                channelInfo.endIndex = lcEndIndex;

                EnableModifying();

                // The band edges, possibly clamped above, are remembered as the last valid
                // selection.
                valueBeginTemp = band.ValueBegin;
                valueEndTemp = band.ValueEnd;
            }
            else
            {
                // If the band range is too narrow, restore the previous valid band values.
                if (valueBeginTemp != -1)
                {
                    // Restores the edges and recomputes the indices from them; with no earlier
                    // valid band nothing is restored and the stored indices stay as they were.
                    valueBegin = valueBeginTemp;
                    band.ValueBegin = valueBeginTemp;
                    valueEnd = valueEndTemp;
                    band.ValueEnd = valueEndTemp;
                    // recalculate filterIndexMin and filterIndexMax
                    lcStartIndex = FindPointIndex(serie, valueBegin, false);
                    lcEndIndex = FindPointIndex(serie, valueEnd, true);
                    channelInfo.startIndex = lcStartIndex;
                    channelInfo.endIndex = lcEndIndex;
                }
            }

            // Sets the final button state from whichever indices are now in effect, including
            // restored ones.
            if (lcStartIndex < (lcEndIndex - 2) && lcEndIndex > 0)
                EnableModifying();
            else
                DisableModifying();
        }

        /// <summary>
        /// Maps the sender to its channel by position among the radio buttons, draws the new
        /// channel solid and all others dash-dot, then recalculates the index range and arrow
        /// buttons for that channel's own history.
        /// </summary>
        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            for (int ch = 0; ch < spChannelList.Children.Count; ch++)
            {
                if (sender == spChannelList.Children[ch])
                {
                    selectedChannel = ch;
                    break;
                }
            }
            for (int ch = 0; ch < chart.ViewXY.PointLineSeries.Count; ch++)
            {
                chart.BeginUpdate();
                if (ch == selectedChannel)
                    chart.ViewXY.PointLineSeries[ch].LineStyle.Pattern = LinePattern.Solid;
                else
                    chart.ViewXY.PointLineSeries[ch].LineStyle.Pattern = LinePattern.DashDot;
                chart.EndUpdate();
            }
            CheckAndSetRange();
            EnableDisableArrowButtons();
        }

        /// <summary>
        /// Binary search over X values, which must be distinct and ascending. Values at or before
        /// the first X give 0 and values at or after the last X give the last index. Otherwise the
        /// loop keeps X[start] &lt;= value &lt; X[end] until the two are adjacent, then returns
        /// start for takeLower and end otherwise. Example: X = 0..5 and value 2.5 end with start 2
        /// and end 3. A value equal to an inner X[k] ends with start k, so the non-lower result is
        /// k + 1.
        /// </summary>
        private int FindPointIndex(LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries series, double value, bool takeLower)
        {
            int start = 0;
            int end = series.PointCount - 1;

            if (value <= series.Points[0].X) // value is lower than first point in list
                return 0;
            if (value >= series.Points[series.PointCount - 1].X) // value is higher than last point in list
                return series.PointCount - 1;

            while (end - start > 1)
            {
                // The halves are taken from different ends: with start 0 and end 5 the probe is
                // index 3, but a move of start only reaches 2, which keeps the invariant because
                // X[2] <= X[3] <= value.
                if (value >= series.Points[start].X && value < series.Points[end - ((end - start) / 2)].X)
                {
                    end = end - ((end - start) / 2);
                }
                else
                {
                    start = start + ((end - start) / 2);
                }
            }

            if (takeLower)
                return start;
            else
                return end;
        }

        #region [Manual Edit]

        private void btnExecuteManualEdit_Click(object sender, RoutedEventArgs e)
        {
            ExecuteManualEdit();
        }

        /// <summary>
        /// Return pressed in the manual-edit tab applies the same edit as the execute button.
        /// </summary>
        private void tcManualEdit_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ExecuteManualEdit();
        }

        /// <summary>
        /// Works on the step currently shown, so an edit made after moving back in history starts
        /// from that older step. The first checked radio button in the order below picks the
        /// operation; if its text does not parse, nothing changes, and Linear needs both boxes to
        /// parse.
        /// </summary>
        private void ExecuteManualEdit()
        {
            double[] points = allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints];
            int filterIndexMin = allData[selectedChannel].startIndex;
            int filterIndexMax = allData[selectedChannel].endIndex;
            double constValue;
            double offsetValue;
            double gainValue;
            double minValue;
            double maxValue;
            double linearStartValue;
            double linearEndValue;

            if (rbConstantValue.IsChecked ?? false)
            {
                if (ConvertToDouble(tbSetConstantValue.Text, out constValue))
                    Execute(SetToConstant(points, constValue, filterIndexMin, filterIndexMax));
            }
            else if (rbOffset.IsChecked ?? false)
            {
                if (ConvertToDouble(tbOffsetValue.Text, out offsetValue))
                    Execute(AddOffset(points, offsetValue, filterIndexMin, filterIndexMax));
            }
            else if (rbGain.IsChecked ?? false)
            {
                if (ConvertToDouble(tbGainValue.Text, out gainValue))
                    Execute(SetGain(points, gainValue, filterIndexMin, filterIndexMax));
            }
            else if (rbMin.IsChecked ?? false)
            {
                if (ConvertToDouble(tbFilterMinValue.Text, out minValue))
                    Execute(SetMin(points, minValue, filterIndexMin, filterIndexMax));
            }
            else if (rbMax.IsChecked ?? false)
            {
                if (ConvertToDouble(tbFilterMaxValue.Text, out maxValue))
                    Execute(SetMax(points, maxValue, filterIndexMin, filterIndexMax));
            }
            else if (rbLinear.IsChecked ?? false)
            {
                if (ConvertToDouble(tbLinearStartValue.Text, out linearStartValue))
                    if (ConvertToDouble(tbLinearEndValue.Text, out linearEndValue))
                        Execute(SetLinear(points, linearStartValue, linearEndValue, filterIndexMin, filterIndexMax));
            }
        }

        /// <summary>
        /// Each edit returns a new array of the same length, copying points outside the inclusive
        /// startIndex..endIndex range unchanged; the input array is not written, since it stays in
        /// the history.
        /// </summary>
        private double[] SetToConstant(double[] points, double value, int startIndex, int endIndex)
        {
            double[] temp = new double[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                if (i < startIndex || i > endIndex)
                    temp[i] = points[i];
                else
                    temp[i] = value;
            }
            return temp;
        }

        private double[] AddOffset(double[] points, double value, int startIndex, int endIndex)
        {
            double[] temp = new double[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                if (i < startIndex || i > endIndex)
                    temp[i] = points[i];
                else
                    temp[i] = points[i] + value;
            }
            return temp;
        }

        private double[] SetGain(double[] points, double value, int startIndex, int endIndex)
        {
            double[] temp = new double[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                if (i < startIndex || i > endIndex)
                    temp[i] = points[i];
                else
                    temp[i] = points[i] * value;
            }
            return temp;
        }

        /// <summary>
        /// Raises values below minValue to minValue; with minValue 0, -3 becomes 0 and 5 stays 5.
        /// </summary>
        private double[] SetMin(double[] points, double minValue, int startIndex, int endIndex)
        {
            double[] temp = new double[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                if (i < startIndex || i > endIndex)
                    temp[i] = points[i];
                else
                {
                    if (points[i] < minValue)
                        temp[i] = minValue;
                    else
                        temp[i] = points[i];
                }
            }
            return temp;
        }

        /// <summary>
        /// Lowers values above maxValue to it; with maxValue 10, 12 becomes 10 and 7 stays 7.
        /// </summary>
        private double[] SetMax(double[] points, double maxValue, int startIndex, int endIndex)
        {
            double[] temp = new double[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                if (i < startIndex || i > endIndex)
                    temp[i] = points[i];
                else
                {
                    if (points[i] > maxValue)
                        temp[i] = maxValue;
                    else
                        temp[i] = points[i];
                }
            }
            return temp;
        }

        /// <summary>
        /// Replaces the range with a straight line from startValue to endValue. Example: startValue
        /// 0, endValue 6 and indices 2 to 5 give step 2 and values 0, 2, 4, 6. The last index is
        /// assigned endValue directly, so rounding gathered by the running sum does not shift the
        /// end point.
        /// </summary>
        private double[] SetLinear(double[] points, double startValue, double endValue, int startIndex, int endIndex)
        {
            double[] temp = new double[points.Length];
            double step = (endValue - startValue) / (endIndex - startIndex);
            for (int i = 0; i < points.Length; i++)
            {
                if (i < startIndex || i > endIndex)
                    temp[i] = points[i];
                else
                {
                    if (i == startIndex)
                        temp[i] = startValue;
                    else if (i == endIndex)
                        temp[i] = endValue;
                    else
                        temp[i] = temp[i - 1] + step;
                }
            }

            return temp;
        }

        /// <summary>
        /// Commas are turned into dots and the text is parsed with the en-GB culture, where the dot
        /// is the decimal separator, so "1,5" and "1.5" both give 1.5. On failure TryParse leaves
        /// value at 0 and the callers skip the edit.
        /// </summary>
        private bool ConvertToDouble(string textValue, out double value)
        {
            if (textValue.Contains(","))
                textValue = textValue.Replace(",", ".");

            NumberStyles styles = NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowTrailingSign |
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowThousands |
                NumberStyles.AllowExponent;
            CultureInfo culture = CultureInfo.CreateSpecificCulture("en-GB");

            if (double.TryParse(textValue, styles, culture, out value))
                return true;
            else
                return false;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as System.Windows.Controls.TextBox;
            // Backspace, Delete and Left return before the length check, so they work even at the
            // limit.
            if (e.Key == Key.Back)
                return;
            if (e.Key == Key.Delete)
                return;
            if (e.Key == Key.Left)
                return;
            // Handled is never set back to false later, so at 15 characters every other key is
            // blocked.
            if (tb.Text.Length >= 15)
                e.Handled = true;

            //enable D0-D9, NumPad0-NumPad9, OemPeriod, OemComma, OemMinus, Subtract, Decimal
            if (!((e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                e.Key == Key.OemPeriod || e.Key == Key.OemComma || e.Key == Key.OemMinus || e.Key == Key.Subtract ||
                e.Key == Key.Decimal))
            {
                e.Handled = true;
            }
        }
        #endregion [Manual Edit]

        #region [Average Filters]
        private void cbSubsetSize_Loaded(object sender, RoutedEventArgs e)
        {
            // Only odd sizes are offered, so a centered window has the same number of points on
            // each side; 3 is preselected.
            int[] subsetSize = new int[] { 3, 5, 7, 9, 11, 13, 15, 25, 35, 55 };
            cbSubsetSize.ItemsSource = subsetSize;
            cbSubsetSize.SelectedIndex = 0;
        }

        private void btnExecuteAverageFilters_Click(object sender, RoutedEventArgs e)
        {
            ExecuteAverageFilters();
        }

        private void ExecuteAverageFilters()
        {
            double[] points = allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints];
            int filterIndexMin = allData[selectedChannel].startIndex;
            int filterIndexMax = allData[selectedChannel].endIndex;

            if (rbAverage.IsChecked ?? false)
                Execute(Average(points, filterIndexMin, filterIndexMax));
            else if (rbMovingAverage.IsChecked ?? false)
            {
                // The items are boxed ints from the array set in cbSubsetSize_Loaded, so the cast
                // unboxes them directly.
                int subsetSize = (int)cbSubsetSize.SelectedItem;
                Execute(MovingAverage(points, subsetSize, filterIndexMin, filterIndexMax));
            }
        }

        /// <summary>
        /// Replaces every point of the range with the range's mean; 2, 4 and 9 all become 5.
        /// </summary>
        private double[] Average(double[] points, int startIndex, int endIndex)
        {
            double[] temp = new double[points.Length];
            double sum = 0;
            double average = 0;

            // The mean of startIndex..endIndex inclusive, written to the same points.
            for (int i = startIndex; i <= endIndex; i++)
                sum += points[i];
            average = sum / (endIndex - startIndex + 1);

            for (int i = 0; i < points.Length; i++)
            {
                if (i < startIndex || i > endIndex)
                    temp[i] = points[i];
                else
                    temp[i] = average;
            }

            return temp;
        }

        private double[] MovingAverage(double[] points, int subsetSize, int startIndex, int endIndex)
        {
            // Centered moving average; the window shrinks near the edges of the selected range.
            double[] temp = new double[points.Length];
            double sum = 0;
            int numOfPoints = 0;

            // Neighbours are read from the input array, not from temp, so already smoothed values
            // do not feed later ones.
            for (int i = 0; i < points.Length; i++)
            {
                if (i < startIndex || i > endIndex)
                    temp[i] = points[i];
                else
                {
                    sum = points[i];
                    numOfPoints = 1;
                    // k is half the subset size rounded down; the window grows one pair at a time
                    // and stops at the first pair that would leave the range. With size 5 and
                    // range 10..20, point 10 keeps its own value, point 11 becomes the mean of
                    // 10..12 and point 12 the mean of 10..14.
                    for (int k = subsetSize / 2, j = 1; j <= k; j++)
                    {
                        if (i - j >= startIndex && i + j <= endIndex)
                        {
                            sum += points[i - j];
                            sum += points[i + j];
                            numOfPoints += 2;
                        }
                        else
                        {
                            break;
                        }
                    }
                    temp[i] = sum / numOfPoints;
                }
            }

            return temp;
        }
        #endregion [Average Filters]

        #endregion [Band]

        #region [Arrow buttons]
        /// <summary>
        /// Jumps to history step 0, the data as loaded, without discarding later steps.
        /// </summary>
        private void btnLeftLeft_Click(object sender, RoutedEventArgs e)
        {
            allData[selectedChannel].selectedPoints = 0;
            LoadValues(allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints]);

            EnableDisableArrowButtons();
        }

        /// <summary>
        /// Steps back one edit, staying at 0 if already there.
        /// </summary>
        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            if (allData[selectedChannel].selectedPoints > 0)
                allData[selectedChannel].selectedPoints--;
            LoadValues(allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints]);

            EnableDisableArrowButtons();
        }

        /// <summary>
        /// Steps forward one edit, stopping at the newest step.
        /// </summary>
        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            if (allData[selectedChannel].selectedPoints < allData[selectedChannel].listOfPoints.Count - 1)
                allData[selectedChannel].selectedPoints++;
            LoadValues(allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints]);

            EnableDisableArrowButtons();
        }

        /// <summary>
        /// Jumps to the newest step.
        /// </summary>
        private void btnRightRight_Click(object sender, RoutedEventArgs e)
        {
            allData[selectedChannel].selectedPoints = allData[selectedChannel].listOfPoints.Count - 1;
            LoadValues(allData[selectedChannel].listOfPoints[allData[selectedChannel].selectedPoints]);

            EnableDisableArrowButtons();
        }

        /// <summary>
        /// Left buttons are enabled only above step 0 and right buttons only below the last step;
        /// with a single step all four are disabled.
        /// </summary>
        private void EnableDisableArrowButtons()
        {
            int numOfSteps = allData[selectedChannel].listOfPoints.Count;
            int currentStep = allData[selectedChannel].selectedPoints;

            // If any arrow button does not exist yet, the method beeps and returns without
            // changing them.
            if (btnLeftLeft == null || btnLeft == null || btnRight == null || btnRightRight == null)
            {
                System.Console.Beep();
                return;
            }

            if (numOfSteps > 1)
            {
                if (currentStep > 0)
                {
                    btnLeft.IsEnabled = true;
                    btnLeftLeft.IsEnabled = true;
                }
                else
                {
                    btnLeft.IsEnabled = false;
                    btnLeftLeft.IsEnabled = false;
                }
                if (currentStep < numOfSteps - 1)
                {
                    btnRight.IsEnabled = true;
                    btnRightRight.IsEnabled = true;
                }
                else
                {
                    btnRight.IsEnabled = false;
                    btnRightRight.IsEnabled = false;
                }
            }
            else
            {
                btnLeft.IsEnabled = false;
                btnLeftLeft.IsEnabled = false;
                btnRight.IsEnabled = false;
                btnRightRight.IsEnabled = false;
            }
        }
        #endregion [Arrow buttons]

        /// <summary>
        /// Drops every step after the shown one before appending, so editing after going back
        /// discards the later steps. Example: steps [original, A, B] with A shown become [original,
        /// A, C], and C is shown.
        /// </summary>
        private void Execute(double[] newPoints)
        {
            for (int i = allData[selectedChannel].listOfPoints.Count - 1; i > allData[selectedChannel].selectedPoints; i--)
                allData[selectedChannel].listOfPoints.RemoveAt(i);
            allData[selectedChannel].listOfPoints.Add(newPoints);
            allData[selectedChannel].selectedPoints = allData[selectedChannel].listOfPoints.Count - 1;
            LoadValues(newPoints);
        }

        /// <summary>
        /// Writes the array into the selected series' points by index, skipping entries past the
        /// series' point count.
        /// </summary>
        private void LoadValues(double[] newPoints)
        {
            LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries serie = chart.ViewXY.PointLineSeries[selectedChannel];
            for (int i = 0; i < newPoints.Length; i++)
            {
                if (i < serie.PointCount)
                    serie.Points[i].Y = newPoints[i];
            }

            // The color passes through black and red and is set back to its old value inside one
            // update block, so the series keeps its color.
            chart.BeginUpdate();
            System.Windows.Media.Color tempColor = serie.LineStyle.Color;
            serie.LineStyle.Color = System.Windows.Media.Colors.Black;
            serie.LineStyle.Color = System.Windows.Media.Colors.Red;
            serie.LineStyle.Color = tempColor;
            chart.EndUpdate();

            EnableDisableArrowButtons();
        }

        #region [Save and exit]

        /// <summary>
        /// Closes at once when no usable channel is on a step other than 0. Otherwise it asks
        /// before saving; agreeing starts SaveChangesInDatabase, which returns at its first await,
        /// so the window stays open while saving. Declining closes with btnOkPressed false, which
        /// makes Window_Closing offer to revert.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool anyChangesDone = true;
                for (int ch = 0; ch < chart.ViewXY.PointLineSeries.Count; ch++)
                {
                    if (chart.ViewXY.PointLineSeries[ch].Visible && chart.ViewXY.PointLineSeries[ch].PointCount > 1)
                    {
                        if (allData[ch].selectedPoints != 0)
                        {
                            anyChangesDone = false;
                            break;
                        }
                    }
                }
                if (anyChangesDone)
                {
                    btnOkPressed = true;
                    Close();
                    return;
                }

                if (MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToAddModifiedDataToDatabaseAndExit?") + Environment.NewLine +
                    dictionary.Translate("OriginalDataWillBePreserved"), dictionary.Translate("SaveAndExit")))
                {
                    SaveChangesInDatabase();
                    btnOkPressed = true;
                }
                else
                {
                    btnOkPressed = false;
                    Close();
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region [Save Data to Database]
        /// <summary>
        /// Runs on the UI thread and hands the row updates for each edited channel to a task,
        /// awaiting it before moving to the next channel. done stays true unless a database update
        /// throws.
        /// </summary>
        private async void SaveChangesInDatabase()
        {
            savingInProgress = true;
            bool done = true;

            for (int ch = 0; ch < channelsInfo.Count; ch++)
            {
                if (cancelSaving)
                {
                    break;
                }

                // Channels on step 0 are not written.
                if (allData[ch].selectedPoints > 0)
                {
                    string value;
                    ChannelFilterType channelInfo = allData[ch];
                    string tableName = db.GetDataTableName(channelInfo.additionalInfo.identifier, channelInfo.additionalInfo.unitConnection);
                    LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries serie = chart.ViewXY.PointLineSeries[ch];

                    // The server is the channel's serverIp, with the instance name and SQL login
                    // taken from MainWindow.Instance.mainData rather than from the mainData passed
                    // to this window.
                    string connectionParameters = string.Format("Server={0}\\{1};User={2};Password={3};Integrated Security=False",
                        channelInfo.additionalInfo.serverIp, MainWindow.Instance.mainData.SQLServerName, MainWindow.Instance.mainData.SQLAdminName, MainWindow.Instance.mainData.SQLAdminPassword);
     
                    List<int> ids = new List<int>();
                    List<float> values = new List<float>();

                    // Row ids come from each point's Tag, which must hold a boxed int; values come
                    // from the series, which LoadValues filled with the shown history step, and
                    // are narrowed to float.
                    for (int i = 0; i < allData[ch].listOfPoints[allData[ch].selectedPoints].Length; i++)
                    {
                        ids.Add((int)serie.Points[i].Tag);
                        values.Add((float)serie.Points[i].Y);
                    }

                    // The progress bar spans one unit per row, and gdAll is disabled while the
                    // task runs and enabled again after it finishes.
                    pbProgress.Value = 0;
                    pbProgress.Minimum = 0;
                    pbProgress.Maximum = ids.Count;
                    pbProgress.Visibility = Visibility.Visible;
                    gdAll.IsEnabled = false;

                    int progress = 0;
                    Task task1 = new Task(() =>
                    {
                        int lastUpdate = DateTime.Now.Second;
                        for (int i = 0; i < ids.Count; i++)
                        {
                            if (cancelSaving)
                                return;

                            // Each value goes through UnitConverter.CalculateValue with the
                            // channel's A1, B1, A0 and B0 before being written; ToString uses the
                            // current culture, so a comma decimal separator is replaced with a
                            // dot.
                            double correctedValue = UnitConverter.CalculateValue(values[i], channelsInfo[ch].A1, channelsInfo[ch].B1, channelsInfo[ch].A0, channelsInfo[ch].B0);
                            value = correctedValue.ToString().Replace(",", ".");

                            try

                            {
                                // The column is the channel name with "_1" appended, and the row
                                // is picked by the point's id.
                                db.UpdateInTable(connectionParameters, MainWindow.Instance.mainData.SQLDatabaseName, tableName, channelInfo.additionalInfo.channelName + "_1", value, ids[i]);
                            }
                            catch
                            {
                                // The first failed update ends this channel's task; later channels
                                // are still processed, and the error message appears after the
                                // loop.
                                done = false;
                                return;
                            }
                            progress++;
                            // The bar is refreshed only when the wall-clock second changes, and
                            // through the Dispatcher because this loop runs off the UI thread.
                            if (DateTime.Now.Second != lastUpdate)//slowdown bar update
                            {
                                pbProgress.Dispatcher.Invoke(() => { pbProgress.Value = progress; });
                                lastUpdate = DateTime.Now.Second;
                            }
                        }
                    });
                    task1.Start();

                    // After the await, execution is back on the UI thread, where the progress bar
                    // and gdAll can be changed.
                    await task1;

                    pbProgress.Visibility = Visibility.Hidden;
                    gdAll.IsEnabled = true;

                    SetVirtualChannels.RefreshChartViews();
                    
                }

            }
            // A cancelled save leaves the task early without clearing done, so it shows no error.
            savingInProgress = false;
            if (!done)
            {
                MessageBox.Show(dictionary.Translate("SavingDataInDatabaseError!") + Environment.NewLine +
                    dictionary.Translate("DataInDatabaseMayBeCorrupted"));
            }
        }
        #endregion [Save Data to Database]

        /// <summary>
        /// Goes through Window_Closing, which offers to revert any edited channel.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion [Save and exit]

    }
}
