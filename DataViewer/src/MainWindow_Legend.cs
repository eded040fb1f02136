/*
 * Builds and drives a custom WPF legend for the XY chart and re-fits the chart's axes.
 * UpdateLegend fills one of three wrap panels with one LegendField per line series, and the mouse,
 * checkbox and colour handlers find their series again through each field's Tag. That Tag is the
 * key unitConnection + channelName, and the same key is stored in hiddenSerieList, which outlives
 * legend rebuilds. The code assumes channel i in ldData.channelList matches PointLineSeries[i] and
 * settings series[i]. RescaleAxes reads rescalingMode to choose which axes to fit and sets it to
 * InFunction while it runs.
 */
using System;
using System.Collections.Generic;
using LightningChartLib.WPF.Charting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LightningChartLib.WPF.Charting.Views;
using LightningChartLib.WPF.Charting.Axes;
using System.Windows.Input;
using Point = System.Windows.Point;
using dmslib;
using LightningChartLib.WPF.Charting.SeriesXY;
using MessageBox = System.Windows.MessageBox;
using Color = System.Windows.Media.Color;
using System.Linq;
using System.Drawing;
using MessageBoxButton = System.Windows.MessageBoxButton;
using Forms = System.Windows.Forms;

namespace DataViewer
    {
	public partial class MainWindow : Window
	{
        /// <summary>
        /// Rebuilds the legend from scratch. It first measures the widest label to get one shared
        /// field width, then picks and sizes a panel, then adds one field per PointLineSeries.
        /// Series i is labelled from channelList[i], so the channel list must have at least as many
        /// entries as the chart has line series. A null data object, channel list, settings object
        /// or chart leaves the legend untouched.
        /// </summary>
        private void UpdateLegend(LDData _ldData, LightningChart _chart)
        {
            if (_ldData == null) return;
            ChartViewSettingsType chartViewSettings = _ldData.chartViewSettings;
            List<ChannelViewType> channelList = _ldData.channelList;
            if (channelList == null) return;
            if (chartViewSettings == null) return;
            if (_chart == null) return;

            // fieldWidth ends as the largest estimated label width plus a fixed 45. For example,
            // "Temp [C]" at font size 12 gives 12 * 0.6 * 8 + 45 = 102.6.
            double fieldWidth = 0;
            int unitCount = FindUnitNumber(channelList);
            foreach (ChannelViewType channelView in channelList)
            {
                string channelName = "";
                // With channels from more than one unit, each label is prefixed with the unit's
                // initials so that same-named channels can be told apart.
                if (unitCount > 1)
                    channelName = FindTextShort(channelView.unitNameUser) + " " + channelView.channelNameUser + " [" + channelView.channelUnitNameUser + "]";
                else
                    channelName = channelView.channelNameUser + " [" + channelView.channelUnitNameUser + "]";
                double newFieldWidth = FindTextLength(channelName, (int)chartViewSettings.legendLabelsFontSize) + 45;
                if (newFieldWidth > fieldWidth) fieldWidth = newFieldWidth;
            }
            
            // The plot margins set the insets of the inside legend. Negative insets are clamped to
            // 0, and a negative width falls back to the full chart width.
            Rect marginRect = _chart.ViewXY.GetMarginsRect(true);
            int left = (int)marginRect.Left;
            int right = (int)(chart.ActualWidth - marginRect.Right);
            int width = (int)(chart.ActualWidth - left - right);
            if (left < 0) left = 0;
            if (right < 0) right = 0;
            if (width < 0) width = (int)chart.ActualWidth;

            // All three panels are cleared because only the one chosen below gets fields. The
            // color and visibility handlers then find the live fields by checking which panel has
            // children.
            wpLegendInside.Children.Clear();
            wpLegendOutside1.Children.Clear();
            wpLegendOutside2.Children.Clear();

            wpLegendOutside1.Visibility = Visibility.Collapsed;
            wpLegendOutside2.Visibility = Visibility.Collapsed;

            // DigitalViewStyle above 1 uses the first outside panel, otherwise the second. The
            // choice is kept in wpLegendOutside for the other legend handlers.
            if (_ldData.chartViewSettings.DigitalViewStyle > 1)
                wpLegendOutside = wpLegendOutside1;
            else
                wpLegendOutside = wpLegendOutside2;

            if (!chartViewSettings.showLegend)
            {
                wpLegendOutside.Visibility = Visibility.Collapsed;
                wpLegendInside.Visibility = Visibility.Collapsed;
            }
            else
            {
                WrapPanel wpLegend;
                int cnvWidth;
                // legendPosition values below 3 put the legend outside the chart, sized to the
                // window width less 20. Values of 3 and up put it inside, inset by the plot
                // margins and pushed down by the Y-axis label font size.
                if (chartViewSettings.legendPosition < 3)
                {
                    wpLegendOutside.Visibility = Visibility.Visible;
                    wpLegendInside.Visibility = Visibility.Collapsed;
                    wpLegend = wpLegendOutside;
                    cnvWidth = (int)ActualWidth - 20;
                }
                else
                {
                    wpLegendOutside.Visibility = Visibility.Collapsed;
                    wpLegendInside.Visibility = Visibility.Visible;
                    wpLegend = wpLegendInside;
                    Rect marginRect1 = _chart.ViewXY.GetMarginsRect(true);
                    double bottom = chartViewSettings.axesYLabelsFontSize;
                    wpLegend.Margin = new Thickness(left, bottom, right, 0);
                    cnvWidth = width;
                }

                // 0 and 3 align the legend left, 1 and 4 center it, 2 and 5 align it right. Any
                // other value keeps the panel's current alignment.
                if (chartViewSettings.legendPosition == 0 || chartViewSettings.legendPosition == 3)
                    wpLegend.HorizontalAlignment = HorizontalAlignment.Left;
                else if (chartViewSettings.legendPosition == 1 || chartViewSettings.legendPosition == 4)
                    wpLegend.HorizontalAlignment = HorizontalAlignment.Center;
                else if (chartViewSettings.legendPosition == 2 || chartViewSettings.legendPosition == 5)
                    wpLegend.HorizontalAlignment = HorizontalAlignment.Right;

                double legendWidth;
                // Up to 4 columns, the width is columns * fieldWidth. Above 4, the width is meant
                // to hold every series in one row, capped at the available width.
                if (chartViewSettings.legendNumberOfColumns <= 4)
                {
                    int lWeW = chartViewSettings.legendNumberOfColumns;
                    legendWidth = lWeW * fieldWidth;
                }
                else
                {
                    int serieCount = channelList.Count;
                    legendWidth = serieCount * fieldWidth + 1;
                    if (legendWidth > cnvWidth)
                        legendWidth = cnvWidth;
                }
                // The width is snapped down to a whole number of fields, then reduced one field at
                // a time until it fits. With fieldWidth 100, available width 450 and 6 series: 601
                // is capped to 450, snapped to 400 and kept. With 4 columns and width 350: 400
                // drops to 300.
                legendWidth = legendWidth - (legendWidth % fieldWidth);
                while (legendWidth > cnvWidth)
                    legendWidth = legendWidth - fieldWidth;
                wpLegend.Width = legendWidth;

                // Hidden keys whose channel no longer exists are dropped. The loop runs backwards
                // so RemoveAt does not shift entries that are still to be checked.
                if (hiddenSerieList.Count > 0)
                {
                    for (int i = hiddenSerieList.Count - 1; i >= 0; i--)
                    {
                        if (!channelList.Exists(x => x.unitConnection + x.channelName == hiddenSerieList[i]))
                            hiddenSerieList.RemoveAt(i);
                    }
                }
                for (int i = 0; i < chart.ViewXY.PointLineSeries.Count; i++)
                {
	                LegendField legendField = new LegendField();
	                if (unitCount > 1)
		                legendField.lblSerieName.Content = FindTextShort(channelList[i].unitNameUser) + ": " + channelList[i].channelNameUser + " [" + channelList[i].channelUnitNameUser + "]";
	                else
		                legendField.lblSerieName.Content = channelList[i].channelNameUser + " [" + channelList[i].channelUnitNameUser + "]";

	                // This key matches the hiddenSerieList entries and the value-box Tags, and
	                // every handler uses it to find the channel index.
	                legendField.Tag = channelList[i].unitConnection + channelList[i].channelName;
	                legendField.lblSerieName.Foreground = new SolidColorBrush(chartViewSettings.legendLabelsColor);
	                legendField.lblSerieName.FontSize = chartViewSettings.legendLabelsFontSize;
	                legendField.rctSerieColor.Fill = new SolidColorBrush(chart.ViewXY.PointLineSeries[i].LineStyle.Color);
	                legendField.lblSerieName.MouseEnter += legendField_SerieNameMouseEnter;
	                legendField.lblSerieName.MouseLeave += legendField_SerieNameMouseLeave;
	                legendField.lblSerieName.MouseLeftButtonDown += tbSerieName_MouseLeftButtonDown;
	                // The saved hidden state is applied to both the checkbox and the series. This
	                // happens before the Checked and Unchecked handlers are attached, so setting
	                // IsChecked here does not trigger ShowOrHideSerie.
	                if (hiddenSerieList.Exists(x => x == (string)legendField.Tag))
	                {
		                legendField.cbShowSerie.IsChecked = false;
		                chart.ViewXY.PointLineSeries[i].Visible = false;
	                }
	                else
	                {
		                legendField.cbShowSerie.IsChecked = true;
		                chart.ViewXY.PointLineSeries[i].Visible = true;
	                }
	                legendField.cbShowSerie.Checked += cbShowSerie_Changed;
	                legendField.cbShowSerie.Unchecked += cbShowSerie_Changed;
	                legendField.rctSerieColor.MouseLeftButtonDown += rctSerieColor_MouseLeftButtonDown;
	                legendField.rctSerieColor.TouchDown += rctSerieColor_TouchDown;

	                // Each field is one unit narrower than fieldWidth. N fields therefore always
	                // fit in a panel snapped to N * fieldWidth and do not wrap early.
	                legendField.Width = fieldWidth - 1;
	                wpLegend.Children.Add(legendField);
					// The height follows the label font. For example, size 12 gives 12 * 1.3 + 10
					// = 25.6.
					legendField.Height = chartViewSettings.legendLabelsFontSize * 1.3 + 10;
                }
            }
        }

        /// <summary>
        /// Builds initials from the first character and from every character that follows a space.
        /// Each initial is followed by a period, and the result is uppercased, so "main unit" gives
        /// "M.U.". An empty string gives "". A trailing space adds nothing.
        /// </summary>
        public static string FindTextShort(string text)
        {
	        string initials = "";
	        bool first = true;
	        foreach (var ch in text)
	        {
				if (first)
				{
					initials += ch + ".";
					first = false;
				}
				if (ch == ' ' )
				{
					first = true;
				}
	        }
	        initials = initials.ToUpper();
	        return initials;
        }

        /// <summary>
        /// This is a rough width estimate, not a glyph measurement: 0.6 of the font size per
        /// character. For example, 10 characters at size 12 give 72.
        /// </summary>
        private double FindTextLength(string text, int fontSize)
		{
			return fontSize * 0.6 * text.Length;
		}

		private void rctSerieColor_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
		{
			if (chart == null) return;
			if (ldData.channelList == null) return;
			if (ldData.chartViewSettings == null) return;
		}

		private void rctSerieColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            if (chart == null) return;
            if (ldData.channelList == null) return;
            if (ldData.chartViewSettings == null) return;
		}

        /// <summary>
        /// Finds the legend field whose color swatch is the sender and maps it to its channel by
        /// Tag. It then asks for a color in a Windows Forms dialog. On OK, it paints the swatch,
        /// stores the color in the channel's series settings and redraws with UpdateChart(ldData,
        /// true). It returns after the first matching channel, whether the dialog was confirmed or
        /// cancelled.
        /// </summary>
        private void ChangeSeriesColor(object sender)
        {
            if (wpLegendInside.Children.Count == 0 && wpLegendOutside.Children.Count == 0) return;

            WrapPanel wpLegend;
            // UpdateLegend fills only one panel, so whichever panel has children holds the live
            // fields.
            if (wpLegendInside.Children.Count > 0) 
                wpLegend = wpLegendInside;
            else
                wpLegend = wpLegendOutside;

            foreach (object obj in wpLegend.Children)
            {
	            if (obj is LegendField)
	            {
		            LegendField fld = obj as LegendField;
		            if (fld.rctSerieColor == sender)
		            {
			            for (int i = 0; i < ldData.channelList.Count; i++)
			            {
				            if ((string)fld.Tag == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName)
				            {
					            Forms.ColorDialog cd = new Forms.ColorDialog();
					            if (cd.ShowDialog() == Forms.DialogResult.OK)
					            {
						            // The System.Drawing color from the dialog is copied channel
						            // by channel into a WPF color. The channel index i is reused
						            // as the index into chartViewSettings.series.
						            Color color = Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);

						            var scb = new SolidColorBrush(color);
						            fld.rctSerieColor.Fill = scb;
						            ldData.chartViewSettings.series[i].lineColor = scb.Color;
						            UpdateChart(ldData, true);

					            }

					            return;
				            }
			            }
		            }
	            }
            }
        }

        private void cbShowSerie_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowOrHideSerie(sender);
        }

        private void tbSerieName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowOrHideSerie(sender);
        }

        /// <summary>
        /// The sender can be a name label, a checkbox, or any object whose ToString() equals a
        /// field's key. Labels and key objects flip the checkbox. A checkbox sender has already
        /// been flipped by WPF, so only its state is read. The series visibility, hiddenSerieList,
        /// the chart and the alarm lines are then brought in line with the checkbox.
        /// </summary>
        private void ShowOrHideSerie(object sender)
        {
            if (chart == null) return;
            if (ldData.channelList == null) return;

            if (wpLegendInside.Children.Count == 0 && wpLegendOutside.Children.Count == 0) return;

            WrapPanel wpLegend;
            if (wpLegendInside.Children.Count > 0)
                wpLegend = wpLegendInside;
            else
                wpLegend = wpLegendOutside;

            foreach (object obj in wpLegend.Children)
            {
                if (obj is LegendField)
                {
                    LegendField fld = obj as LegendField;
                    // Matching on sender.ToString() lets a caller pass the key string itself
                    // instead of a legend control.
                    if (fld.lblSerieName == sender || fld.cbShowSerie == sender || (string)fld.Tag == sender.ToString())
                    {
                        for (int i = 0; i < ldData.channelList.Count; i++)
                        {
                            if ((string)fld.Tag == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName)
                            {
                                // Flipping IsChecked here raises Checked or Unchecked, which runs
                                // this method again with the checkbox as sender. The nested call
                                // applies the new state first. The Exists and FindIndex checks
                                // below keep the repeat from adding duplicate keys or removing the
                                // wrong one.
                                if (fld.lblSerieName == sender || (string)fld.Tag == sender.ToString())
                                    fld.cbShowSerie.IsChecked = !fld.cbShowSerie.IsChecked;
                                // The checkbox is two-state, so the nullable IsChecked is cast
                                // straight to bool.
                                chart.ViewXY.PointLineSeries[i].Visible = (bool)fld.cbShowSerie.IsChecked;
                                // A visible series has its key removed from hiddenSerieList, and a
                                // hidden one has it added once. This lets the next UpdateLegend
                                // restore the same state.
                                if ((bool)fld.cbShowSerie.IsChecked)
                                {
                                    int hsi = hiddenSerieList.FindIndex(x => x == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName);
                                    if (hsi != (-1))
                                        hiddenSerieList.RemoveAt(hsi);
                                }
                                else
                                {
                                    if (!hiddenSerieList.Exists(x => x == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName))
                                        hiddenSerieList.Add(ldData.channelList[i].unitConnection + ldData.channelList[i].channelName);
                                }
                                UpdateChart(ldData, false);
                                AddOrRefreshAlarmsLines();
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the series whose key matches the value box's Tag, but only in chart view. The
        /// legend checkbox is not changed here; legend fields read hiddenSerieList again when
        /// UpdateLegend rebuilds them. A sender that is not a ucValueBox makes vb null.
        /// </summary>
        private void ToggleSerieFromValueBox(object sender)
	    {
		    if (dataViewerOption != Constants.CHARTVIEW) return;
		    if (chart == null) return;
		    if (ldData.channelList == null) return;

		    ucValueBox vb = sender as ucValueBox;
		    for (int i = 0; i < ldData.channelList.Count; i++)
		    {
			    if ((string)vb.Tag == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName)
			    {
				    chart.ViewXY.PointLineSeries[i].Visible = !chart.ViewXY.PointLineSeries[i].Visible;
				    if (chart.ViewXY.PointLineSeries[i].Visible)
				    {
					    int hsi = hiddenSerieList.FindIndex(x => x == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName);
					    if (hsi != (-1))
						    hiddenSerieList.RemoveAt(hsi);
				    }
				    else
				    {
					    if (!hiddenSerieList.Exists(x => x == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName))
						    hiddenSerieList.Add(ldData.channelList[i].unitConnection + ldData.channelList[i].channelName);
				    }
				    UpdateChart(ldData, false);
				    AddOrRefreshAlarmsLines();
				    return;
			    }
		    }
	    }

        /// <summary>
        /// Hovering a legend name bolds the label and highlights the matching line series. The bold
        /// is applied before the panel check, so it happens even when no legend fields exist.
        /// </summary>
        private void legendField_SerieNameMouseEnter(object sender, MouseEventArgs e)
        {
            if (chart == null) return;
            if (ldData.channelList == null) return;

            Label lbl = sender as Label;
            lbl.FontWeight = FontWeights.ExtraBold;

            if (wpLegendInside.Children.Count == 0 && wpLegendOutside.Children.Count == 0) return;

            WrapPanel wpLegend;
            if (wpLegendInside.Children.Count > 0)
                wpLegend = wpLegendInside;
            else
                wpLegend = wpLegendOutside;

            foreach (object obj in wpLegend.Children)
            {
                if (obj is LegendField)
                {
                    LegendField fld = obj as LegendField;
                    if (fld.lblSerieName == sender)
                    {
                        for (int i = 0; i < ldData.channelList.Count; i++)
                        {
                            if ((string)fld.Tag == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName)
                            {
                                chart.ViewXY.PointLineSeries[i].SetHighlight();
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This mirrors the mouse-enter handler: it restores normal weight and removes the
        /// highlight from the same series.
        /// </summary>
        private void legendField_SerieNameMouseLeave(object sender, MouseEventArgs e)
        {
            if (chart == null) return;
            if (ldData.channelList == null) return;

            Label lbl = sender as Label;
            lbl.FontWeight = FontWeights.Normal;

            if (wpLegendInside.Children.Count == 0 && wpLegendOutside.Children.Count == 0) return;

            WrapPanel wpLegend;
            if (wpLegendInside.Children.Count > 0)
                wpLegend = wpLegendInside;
            else
                wpLegend = wpLegendOutside;

            foreach (object obj in wpLegend.Children)
            {
                if (obj is LegendField)
                {
                    LegendField fld = obj as LegendField;
                    if (fld.lblSerieName == sender)
                    {
                        for (int i = 0; i < ldData.channelList.Count; i++)
                        {
                            if ((string)fld.Tag == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName)
                            {
                                chart.ViewXY.PointLineSeries[i].RemoveHighlight();
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a stored integer to a title alignment. Values 0 to 6 and 8 to 11 have their own
        /// cases, and any other value, 7 included, gives TopRight_PlotArea.
        /// </summary>
        private ChartTitleAlignment TitlePosition(int i)
        {
            if (i == 0)
                return ChartTitleAlignment.BottomCenter;
            else if (i == 1)
                return ChartTitleAlignment.BottomLeft;
            else if (i == 2)
                return ChartTitleAlignment.BottomRight;
            else if (i == 3)
                return ChartTitleAlignment.MiddleCenter;
            else if (i == 4)
                return ChartTitleAlignment.MiddleLeft;
            else if (i == 5)
                return ChartTitleAlignment.MiddleRight;
            else if (i == 6)
                return ChartTitleAlignment.TopCenter;
            else if (i == 8)
                return ChartTitleAlignment.TopLeft_PlotArea;
            else if (i == 9)
                return ChartTitleAlignment.BottomLeft_PlotArea;
            else if (i == 10)
                return ChartTitleAlignment.MiddleRight_PlotArea;
            else if (i == 11)
                return ChartTitleAlignment.MiddleLeft_PlotArea;
            else
                return ChartTitleAlignment.TopRight_PlotArea;
        }
        /// <summary>
        /// Maps a stored integer to a legend box layout: 0 gives Column, 2 Row, 3 Row_FillUp, and
        /// any other value, 1 included, Column_FillUp.
        /// </summary>
        private LegendBoxLayout LegendLayout(int i)
        {
            if (i == 0)
                return LegendBoxLayout.Column;
            else if (i == 2)
                return LegendBoxLayout.Row;
            else if (i == 3)
                return LegendBoxLayout.Row_FillUp;
            else
                return LegendBoxLayout.Column_FillUp;
        }
        /// <summary>
        /// Maps a stored integer to a legend box position. Values 0 to 4, 6 and 7 have their own
        /// cases, and any other value, 5 included, gives LeftTop_OutsideAxes.
        /// </summary>
        private LegendBoxPosition LegendPosition(int i)
        {
            if (i == 0)
                return LegendBoxPosition.LeftBottom;
            else if (i == 1)
                return LegendBoxPosition.LeftBottom_OutsideAxes;
            else if (i == 2)
                return LegendBoxPosition.LeftTop;
            else if (i == 3)
                return LegendBoxPosition.RightBottom;
            else if (i == 4)
                return LegendBoxPosition.RightBottom_OutsideAxes;
            else if (i == 6)
                return LegendBoxPosition.RightTop;
            else if (i == 7)
                return LegendBoxPosition.RightTop_OutsideAxes;
            else
                return LegendBoxPosition.LeftTop_OutsideAxes;
        }

        /// <summary>
        /// Fits the X axis and every Y axis to the current data, depending on the rescaling mode at
        /// the time of the call. The mode is set to InFunction while this runs. A nested call then
        /// sees InFunction, which matches none of the X or Y branches, so it changes no ranges.
        /// BeginUpdate and EndUpdate group all range changes into one redraw.
        /// </summary>
        void RescaleAxes(bool resizeNow)
        {
            if (rescalingMode == RescalingMode.None) return;

            RescalingMode oldrescalingMode = rescalingMode;
            rescalingMode = RescalingMode.InFunction;

            chart.BeginUpdate();
            try
            {
                double min = 0;
                double max = 0;

                // The X axis is refit in All, OnlyX and XAndSelectedY modes.
                if (oldrescalingMode == RescalingMode.All || oldrescalingMode == RescalingMode.OnlyX || oldrescalingMode == RescalingMode.XAndSelectedY)
                {
                    // x-axis
                    if (ldData.chartViewSettings.axisX.axisXAutoScaling)
                    {
                        if (!ldData.chartViewSettings.axisX.axisXShowLastEnable)
                        {
                            // In duration mode the axis starts at 0. Otherwise it starts at the
                            // first data value.
                            if (ldData.chartViewSettings.axisX.durationMode) 
                                min = 0; 
                            else
                                min = currentAxesState.XMin;
                            double seriesrange = currentAxesState.XMax - min;
                            // The axis grows only when the data reaches within 5% of the current
                            // maximum, or when resizeNow is set, and then gets 20% headroom. With
                            // min 0, data max 100 and axis max 104: 100 > 99, so the new range is
                            // 0 to 120.
                            if (currentAxesState.XMax > chart.ViewXY.XAxes[0].Maximum - seriesrange * 0.05 | resizeNow)
                            {
                                max = currentAxesState.XMax + seriesrange * 0.2;
                                if (max > min)
                                {
                                    chart.ViewXY.XAxes[0].SetRange(min, max);
                                }
                            }
                        }
                        else
                        {
                            // Show-last mode keeps a window of axisXShowLast seconds ending at the
                            // newest data. The conversion goes through DateTime with the axis
                            // offset. If the window would start before the data, it is anchored at
                            // the data start instead. For example, 60 s of window over 30 s of
                            // data gives XMin to XMin + 60 s.
                            min = DateTimeToAxisValue(AxisValueToDateTime(currentAxesState.XMax, GetXAxisOffset()).AddSeconds(ldData.chartViewSettings.axisX.axisXShowLast * (-1)), GetXAxisOffset());
                            if (min < currentAxesState.XMin)
                            {
                                min = currentAxesState.XMin;
                                max = DateTimeToAxisValue(AxisValueToDateTime(min, GetXAxisOffset()).AddSeconds(ldData.chartViewSettings.axisX.axisXShowLast), GetXAxisOffset());
                            }
                            else
                            {
                                max = currentAxesState.XMax;
                            }
                            double seriesrange = currentAxesState.XMax - min;
                            if (max > min)
                            {
                                // The same 5% trigger and 20% headroom apply. Here the headroom is
                                // measured from the window start, not from the data start.
                                if (max > chart.ViewXY.XAxes[0].Maximum - seriesrange * 0.05)
                                {
                                    max = max + seriesrange * 0.2;
                                    chart.ViewXY.XAxes[0].SetRange(min, max);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A manual X range is applied only when its maximum exceeds its minimum.
                        // Otherwise the axis keeps its range.
                        if (ldData.chartViewSettings.axisX.scaleRangeMax > ldData.chartViewSettings.axisX.scaleRangeMin)
                        {
                            min = ldData.chartViewSettings.axisX.scaleRangeMin;
                            max = ldData.chartViewSettings.axisX.scaleRangeMax;
                            chart.ViewXY.XAxes[0].SetRange(min, max);
                        }
                    }

                    // The X axis is held at 10 major divisions whatever range was set.
                    chart.ViewXY.XAxes[0].AutoDivSpacing = false;
                    chart.ViewXY.XAxes[0].KeepDivCountOnRangeChange = true;
                    chart.ViewXY.XAxes[0].MajorDivCount = 10;
                }

                // y-axis  
                if (oldrescalingMode == RescalingMode.All || oldrescalingMode == RescalingMode.OnlyY || oldrescalingMode == RescalingMode.XAndSelectedY)
                {
                    // Y axis i is paired with settings axes[i]. All mode clears each axis's lock
                    // first, so it overrides user locks; the other modes skip locked axes.
                    for (int i = 0; i < chart.ViewXY.YAxes.Count; i++)
                    {
                        if (oldrescalingMode == RescalingMode.All) ldData.chartViewSettings.axes[i].lockRescaling = false;

                        if (!ldData.chartViewSettings.axes[i].lockRescaling)
                        {
                            if (ldData.chartViewSettings.axes[i].isAutoScalingEnabled)
                            {
                                // The axis range becomes the union of the stored min and max of
                                // the visible series bound to this axis. If none is visible, the
                                // axis keeps its previous values in currentAxesState.
                                bool seriesFound = false;
                                for (int serie = 0; serie < ldData.channelList.Count; serie++)
                                {
                                    if (ldData.channelList[serie].yAxisId == i)
                                    {
                                        if (chart.ViewXY.PointLineSeries[serie].Visible)
                                        {
                                            if (!seriesFound)
                                            {
                                                currentAxesState.YAxes[i].Min = currentAxesState.channelsMinMax[serie].Min;
                                                currentAxesState.YAxes[i].Max = currentAxesState.channelsMinMax[serie].Max;
                                                seriesFound = true;
                                            }
                                            else
                                            {
                                                if (currentAxesState.channelsMinMax[serie].Min < currentAxesState.YAxes[i].Min) currentAxesState.YAxes[i].Min = currentAxesState.channelsMinMax[serie].Min;
                                                if (currentAxesState.channelsMinMax[serie].Max > currentAxesState.YAxes[i].Max) currentAxesState.YAxes[i].Max = currentAxesState.channelsMinMax[serie].Max;
                                            }
                                        }
                                    }
                                }
                                var seriesHeight = currentAxesState.YAxes[i].Max - currentAxesState.YAxes[i].Min;
                                // The axis is refit only when resizeNow is set or the data comes
                                // within 0.5% of the axis edges. It then gets 2.5% padding. With
                                // data 0 to 100, the new range is -2.5 to 102.5, which does not
                                // trigger again for the same data. Flat data gives newMax equal to
                                // newMin and is skipped.
                                if (resizeNow || chart.ViewXY.YAxes[i].Minimum > (currentAxesState.YAxes[i].Min - seriesHeight * 0.005) ||
                                    chart.ViewXY.YAxes[i].Maximum < (currentAxesState.YAxes[i].Max + seriesHeight * 0.005))
                                {
                                    var newMin = currentAxesState.YAxes[i].Min - seriesHeight * 0.025;
                                    var newMax = currentAxesState.YAxes[i].Max + seriesHeight * 0.025;

                                    if (newMax > newMin)
                                    {
                                        chart.ViewXY.YAxes[i].SetRange(newMin, newMax);
                                    }
                                }
                            }
                            else
                            {
                                if (ldData.chartViewSettings.axes[i].isMajorDivManual)
                                {
                                    // A non-positive manual division is replaced by 10 in the
                                    // stored settings. The count is the range divided by the
                                    // division, truncated: 0 to 100 with 15 gives 6. A count of 0
                                    // is not applied.
                                    if (ldData.chartViewSettings.axes[i].majorDiv <= 0) ldData.chartViewSettings.axes[i].majorDiv = 10;
                                    chart.ViewXY.YAxes[i].MajorDiv = ldData.chartViewSettings.axes[i].majorDiv;
                                    chart.ViewXY.YAxes[i].AutoDivSpacing = false;
                                    chart.ViewXY.YAxes[i].KeepDivCountOnRangeChange = true;

                                    var r = ldData.chartViewSettings.axes[i].scaleRangeMax - ldData.chartViewSettings.axes[i].scaleRangeMin;
                                    int majorDivCount = (int)(r / ldData.chartViewSettings.axes[i].majorDiv);
                                    if (majorDivCount > 0) chart.ViewXY.YAxes[i].MajorDivCount = majorDivCount;
                                }
                                else
                                {
                                    chart.ViewXY.YAxes[i].MajorDiv = 10;
                                    chart.ViewXY.YAxes[i].KeepDivCountOnRangeChange = true;
                                }
                                // Fixed-range axes always get their stored range, both with manual
                                // divisions and with the default division of 10.
                                chart.ViewXY.YAxes[i].SetRange(ldData.chartViewSettings.axes[i].scaleRangeMin, ldData.chartViewSettings.axes[i].scaleRangeMax);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // EndUpdate runs after the catch, so the update batch is closed and the mode restored
            // even when fitting throws.
            chart.EndUpdate();
            rescalingMode = oldrescalingMode;
        }

        /// <summary>
        /// A double-click over the plot area zooms to fit all data while the mode is InFunction. It
        /// then switches to All and rescales. This reapplies autoscaling and fixed ranges, clears
        /// every Y axis lock, and leaves the mode at All.
        /// </summary>
        private void chart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point point = Mouse.GetPosition(canvas);
            if (!chart.ViewXY.IsPositionOverGraphArea((int)point.X, (int)point.Y)) return;

            chart.BeginUpdate();
            rescalingMode = RescalingMode.InFunction;
            chart.ViewXY.ZoomToFit();
            chart.EndUpdate();
            rescalingMode = RescalingMode.All;
            RescaleAxes(false);
        }
    }
}
