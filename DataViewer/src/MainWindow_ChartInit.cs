/*
 * Builds and refreshes a LightningChart time-series view for a list of channels, and handles the
 * mouse and axis events that rescale it or show values under the pointer. ChartInit fills missing
 * chart settings with defaults, and it creates and wires the chart control only the first time. On
 * every call it reconciles saved per-series and per-axis settings with the current channels, then
 * rebuilds one Y axis per distinct unit name and one line series per channel. The axis handlers
 * share the rescalingMode field: each sets it around a call to RescaleAxes and sets it again
 * afterwards. chart_MouseMove reads the series and axes built here to place a floating time/value
 * box and a marker on the nearest data point.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Security;
using System.Security.Permissions;
using System.Windows.Threading;

using dmslib;
using dct;

using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Series;
using LightningChartLib.WPF.Charting.Tools;
using LightningChartLib.WPF.Charting.Views;
using LightningChartLib.WPF.Charting.Views.ViewXY;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Annotations;

using System.Windows.Markup;

namespace DataViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Called with the channels to plot; the chart control is created only while the chart
        /// field is null, but series and Y axes are rebuilt on every call.
        /// </summary>
        void ChartInit(List<dmslib.ChannelViewType> channels)
        {
            bool newChart = false;
            if (chart == null)
            {
                newChart = true;
            }

            // A settings object whose legend font size is still 0 has never been filled in. Such a
            // settings object is treated like a brand-new one, so the defaults are written over
            // it.
            dmslib.ChartViewSettingsType chartViewSettings = null;
            bool newChartViewSettings = false;
            if (ldData.chartViewSettings == null)
            {
                ldData.chartViewSettings = new dmslib.ChartViewSettingsType();
                newChartViewSettings = true;
            }
            else
            {
                if (ldData.chartViewSettings.legendLabelsFontSize == 0) { newChartViewSettings = true; }
            }
            chartViewSettings = ldData.chartViewSettings;

            if (ldData.chartViewSettings.HiddenSerieList == null) ldData.chartViewSettings.HiddenSerieList = new List<string>();
            // This is the same list instance as in the settings, not a copy, so series hidden
            // through hiddenSerieList are saved with the chart settings.
            hiddenSerieList = ldData.chartViewSettings.HiddenSerieList;


            if (newChart)
            {
                // Defaults are applied only when the chart is first created, so settings edited at
                // runtime are not reset by later calls with new channels.
                if (newChartViewSettings)
                {
                    // Loops over every colour theme but writes into the same settings object, so
                    // only the last theme's colours remain; it runs down to theme 0, the default
                    // theme that ldData.colorTheme is reset to after the loop.
                    for (ldData.colorTheme = (int)ColorThemeEnum.NumberOfModes - 1; ldData.colorTheme >= 0; ldData.colorTheme--)
                    {
                        chartViewSettings.DigitalViewStyle = MyGlobals.defaultDigitalViewStyle;
                        chartViewSettings.axesStyle = MyGlobals.DefaultAxesStyle;
                        chartViewSettings.axesAutoPlacementMode = MyGlobals.DefaultAxesAutoPlacementMode;
                        chartViewSettings.axisXFormat = MyGlobals.defaultAxisXFormat;
                        chartViewSettings.axisXTitleFontSize = MyGlobals.defaultAxisXTitleFontSize;
                        chartViewSettings.axisXLabelsFontSize = MyGlobals.defaultAxisXLabelsFontSize;
                        chartViewSettings.axesYTitleFontSize = MyGlobals.defaultAxesYTitleFontSize;
                        chartViewSettings.axesYLabelsFontSize = MyGlobals.defaultAxesYLabelsFontSize;
                        chartViewSettings.legendLabelsFontSize = MyGlobals.defaultLegendLabelsFontSize;
                        chartViewSettings.legendNumberOfColumns = MyGlobals.defaultLegendNumberOfColumn;
                        chartViewSettings.legendPosition = MyGlobals.defaultLegendPosition;
                        chartViewSettings.showLegend = MyGlobals.defaultShowLegend;
                        chartViewSettings.ShowEvents = MyGlobals.defaultShowEvents;
                        chartViewSettings.EventAnnotationStyle = MyGlobals.defaultEventAnnotationStyle;
                        chartViewSettings.showAxisXName = MyGlobals.defaultShowAxisXName;
                        chartViewSettings.showXGrid = MyGlobals.defaultShowXGrid;
                        chartViewSettings.showYGrid = MyGlobals.defaultShowYGrid;
                        // On the WhiteBackground theme, grids and grid strips are switched off and
                        // override the values set just above. Every other theme keeps the default
                        // grid flags.
                        if (ldData.colorTheme != (int)ColorThemeEnum.WhiteBackground)
                        {
                            chartViewSettings.showXGrid = MyGlobals.defaultShowXGrid;
                            chartViewSettings.showYGrid = MyGlobals.defaultShowYGrid;
                            chartViewSettings.showGridStrips = MyGlobals.defaultShowGritStrips;
                        }
                        else
                        {
                            chartViewSettings.showXGrid = false;
                            chartViewSettings.showYGrid = false;
                            chartViewSettings.showGridStrips = false;
                        };
                        chartViewSettings.showValueAtMouseCoords = true;
                        // The default colour tables are indexed by colour theme, so each one needs
                        // an entry for every theme up to NumberOfModes - 1.
                        chartViewSettings.axisXTitleColor = (SerializedColor)(MyGlobals.defaultAxisXTitleColor[ldData.colorTheme]);
                        chartViewSettings.axisXLabelsColor = (SerializedColor)(MyGlobals.defaultAxisXLabelsColor[ldData.colorTheme]);
                        chartViewSettings.axesYTitleColor = (SerializedColor)(MyGlobals.defaultAxesYTitleColor[ldData.colorTheme]);
                        chartViewSettings.axesYLabelsColor = (SerializedColor)(MyGlobals.defaultAxesYLabelsColor[ldData.colorTheme]);
                        chartViewSettings.legendLabelsColor = (SerializedColor)(MyGlobals.defaultLegendLabelsColor[ldData.colorTheme]);
                    }
                    ldData.showTitle = MyGlobals.defaultShowTitle;
                    ldData.titleFontSize = MyGlobals.defaultTitleFontSize;
                    // The theme loop leaves colorTheme at -1, so it must be set again here before
                    // anything indexes the colour tables with it.
                    ldData.colorTheme = MyGlobals.DefaultColorTheme;

                    chartViewSettings.axisX = new dmslib.AxisSettingsType2();
                    chartViewSettings.axisX.axisXAutoScaling = MyGlobals.defaultAxisXAutoScaling;
                    chartViewSettings.axisX.axisXShowLast = MyGlobals.defaultAxisXShowLast;
                    chartViewSettings.AnnotationFontSize = MyGlobals.defaultAnnotationFontSize;
                }

                // Covers settings that were loaded with values but without an annotation font
                // size, where the field is still 0.
                if (chartViewSettings.AnnotationFontSize == 0) chartViewSettings.AnnotationFontSize = MyGlobals.defaultAnnotationFontSize;

                RefreshEventAnnStyleCheckBoxes();

                chart = new LightningChart();
                // The stored render option is an integer cast straight to the renderer device
                // enum, so its value must match a member of that enum.
                chart.ChartRenderOptions.DeviceType = (RendererDeviceType)mainData.ChartRenderOption;

                // The chart starts disabled; it is not enabled anywhere in the code shown here.
                chart.IsEnabled = false;
                chart.Loaded += new RoutedEventHandler(chart_Loaded);
                chart.MouseUp += new System.Windows.Input.MouseButtonEventHandler(Chart_MouseButtonUp);
                chart.MouseDown += new System.Windows.Input.MouseButtonEventHandler(Chart_MouseButtonDown);

                // BeginInit/EndInit group all the property and handler setup below, so the control
                // is not laid out half-configured.
                chart.BeginInit();
                chart.Name = "chart";
                chart.HorizontalAlignment = HorizontalAlignment.Stretch;
                chart.VerticalAlignment = VerticalAlignment.Stretch;
                chart.SnapsToDevicePixels = true;

                #region Title settings

                chart.Title.Font = new WpfFont("Arial");
                chart.Title.Font.Italic = false;
                chart.Title.Font.Bold = true;
                chart.Title.Shadow.Style = TextShadowStyle.None;

                #endregion

                #region LegendBoxXY settings

                // The legend is built hidden and is positioned 25 px below the top-left corner.
                // Its checkboxes let series be toggled, and a double-click on it goes to
                // LegendBox_MouseClick.
                LegendBoxXY legendBox = new LegendBoxXY();
                legendBox.SeriesTitleFont = new WpfFont("Arial");
                legendBox.SeriesTitleFont.Italic = false;
                legendBox.SeriesTitleFont.Bold = true;
                legendBox.MouseDoubleClick += new System.Windows.Input.MouseEventHandler(LegendBox_MouseClick);
                legendBox.ShowCheckboxes = true;
                legendBox.ShowIcons = true;
                legendBox.AllowDragging = true;
                legendBox.Layout = LegendBoxLayout.Vertical;
                legendBox.Position = LegendBoxPositionXY.TopLeft;
                legendBox.Offset.X = 0;
                legendBox.Offset.Y = 25;
                legendBox.Shadow.Visible = false;
                legendBox.Visible = false;

                chart.ViewXY.LegendBoxes.Add(legendBox);


                #endregion

                #region X Axis Settings

                chart.ViewXY.XAxes[0].AxisThickness = 1;
                chart.ViewXY.XAxes[0].Title.Font = new WpfFont("Arial");
                chart.ViewXY.XAxes[0].LabelsFont = new WpfFont("Arial");

                chart.ViewXY.XAxes[0].Title.Font.Italic = false;
                chart.ViewXY.XAxes[0].Title.Font.Bold = false;
                chart.ViewXY.XAxes[0].Title.Shadow.Style = TextShadowStyle.None;

                chart.ViewXY.XAxes[0].AllowScaling = true;
                chart.ViewXY.XAxes[0].AllowScrolling = true;
                // X values are DateTime values counted from the 1970 origin, so conversions in
                // both directions (DateTimeToAxisValue, AxisValueToDateTime) depend on this
                // origin.
                chart.ViewXY.XAxes[0].ValueType = AxisValueType.DateTime;
                chart.ViewXY.XAxes[0].DateOriginYear = 1970;
                // Automatic label formatting is off, so the labels use the format taken from the
                // chart settings.
                chart.ViewXY.XAxes[0].AutoFormatLabels = false;
                chart.ViewXY.XAxes[0].MajorGrid.Pattern = LinePattern.Dot;
                chart.ViewXY.XAxes[0].Title.AllowDragging = false;
                chart.ViewXY.XAxes[0].Title.Highlight = Highlight.None;

                chart.ViewXY.XAxes[0].RangeChanged += new AxisBase.RangeChangedEventHandler(axisX_RangeChanged);
                chart.ViewXY.XAxes[0].MouseDoubleClick += new System.Windows.Input.MouseEventHandler(axisX_MouseDoubleClick);

                #endregion

                #region defaultRangeSetting

                // A pending job time range is used only when both ends are set. It switches the X
                // axis to a fixed manual range, and the fields are then cleared so the range is
                // applied once and not again on the next call.
                if (JobStart != default(DateTime) && JobEnd != default(DateTime))
                {
                    ldData.chartViewSettings.axisX.axisXAutoScaling = false;
                    ldData.chartViewSettings.axisX.axisXShowLastEnable = false;
                    ldData.chartViewSettings.axisX.startPoint = false;
                    ldData.chartViewSettings.axisX.durationMode = false;
                    ldData.chartViewSettings.axisX.logarithmicScale = false;

                    // The conversion uses the X axis that was just set to DateTime with the 1970
                    // origin, so this block has to come after that setup.
                    ldData.chartViewSettings.axisX.scaleRangeMin = chart.ViewXY.XAxes[0].DateTimeToAxisValue(JobStart);
                    ldData.chartViewSettings.axisX.scaleRangeMax = chart.ViewXY.XAxes[0].DateTimeToAxisValue(JobEnd);

                    JobStart = default(DateTime);
                    JobEnd = default(DateTime);
                }


                #endregion

                #region Zoom and pan options

                chart.ViewXY.ZoomPanOptions.MultiTouchPanEnabled = true;
                chart.ViewXY.ZoomPanOptions.MultiTouchZoomEnabled = true;

                                chart.ViewXY.ZoomPanOptions.AltEnabled = true;
                                chart.ViewXY.ZoomPanOptions.CtrlEnabled = true;
                                chart.ViewXY.ZoomPanOptions.ShiftEnabled = true;


                // The primary button pans, the secondary button draws a zoom rectangle, and the
                // wheel zooms both axes. Alt, Ctrl and Shift are allowed during these gestures.
                chart.ViewXY.ZoomPanOptions.DevicePrimaryButtonAction = UserInteractiveDeviceButtonAction.Pan;
                chart.ViewXY.ZoomPanOptions.DeviceSecondaryButtonAction = UserInteractiveDeviceButtonAction.Zoom;
                chart.ViewXY.ZoomPanOptions.WheelZooming = WheelZooming.HorizontalAndVertical;
                chart.ViewXY.ZoomPanOptions.RectangleZoomMode = RectangleZoomMode.HorizontalAndVertical;
                // A zoom factor of 0.5 sets how strongly each zoom step rescales the view.
                chart.ViewXY.ZoomPanOptions.ZoomFactor = 0.5;

                #endregion

                chart.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(chart_MouseDoubleClick);

                chart.ViewXY.BeforeZooming += new LightningChartLib.WPF.Charting.Views.ViewXY.ViewXY.BeforeZoomingEventHandler(ViewXY_BeforeZooming);

                chart.ViewXY.BeforePanning += new LightningChartLib.WPF.Charting.Views.ViewXY.ViewXY.BeforePanningEventHandler(ViewXY_BeforePanning);


                chart.SizeChanged += new SizeChangedEventHandler(chart_SizeChanged);



                ucCrossPointTimeAndValue.Tag = 100000;

                chart.MouseMove += new System.Windows.Input.MouseEventHandler(chart_MouseMove);

                // Every handler is attached before EndInit and before the control is added to
                // gdChart, so none of its events are missed.
                chart.EndInit();

                gdChart.Children.Add(chart);
            }

            // Annotations from the previous channel set are removed before the settings and series
            // are rebuilt.
            RemoveAllAnnotatons();


            if (chartViewSettings.series == null) chartViewSettings.series = new List<LineViewSettingsType>();

            // Saved line settings are kept only for channels still in the list; the tag joins
            // unitConnection and channelName. For example, "COM1" and "Temp" give the tag
            // "COM1Temp".
            List<LineViewSettingsType> settLoaded = new List<LineViewSettingsType>();
            foreach (LineViewSettingsType sett in chartViewSettings.series)
            {
                if (channels.Exists(x => x.unitConnection + x.channelName == sett.tag)) settLoaded.Add(new LineViewSettingsType { tag = sett.tag, lineColor = sett.lineColor, lineThickness = sett.lineThickness });
            }

            // The series settings are rebuilt in channel order, so entry i always belongs to
            // channels[i].
            chartViewSettings.series.Clear();

            for (int i = 0; i < channels.Count; i++)
            {
                int foundit = settLoaded.FindIndex(x => x.tag == channels[i].unitConnection + channels[i].channelName);
                if (foundit != -1)
                {
                    chartViewSettings.series.Add(settLoaded[foundit]);
                    continue;
                }

                // A channel with no saved setting takes the colour from its parameters. Failing
                // that, it takes a palette colour picked by its index modulo the palette length,
                // so with 8 palette colours channel 9 gets colour 1.
                Brush color = UnitList.GetColorFromParameters(channels[i].Parameters);
                if (color == null)
                    chartViewSettings.series.Add(new LineViewSettingsType
                    {
                        tag = (channels[i].unitConnection + channels[i].channelName),
                        lineColor = (SerializedColor)MyGlobals.defaultLineColors[i % MyGlobals.defaultLineColors.Length],
                        lineThickness = MyGlobals.DefaultLineThickness
                    });
                else
                    chartViewSettings.series.Add(new LineViewSettingsType
                    {
                        tag = (channels[i].unitConnection + channels[i].channelName),
                        lineColor = (SerializedColor)(Color)color.GetValue(SolidColorBrush.ColorProperty),
                        lineThickness = MyGlobals.DefaultLineThickness
                    });
            }


            // BeginUpdate/EndUpdate batch the clearing and rebuilding of axes and series into one
            // redraw.
            chart.BeginUpdate();

            if (chart.ViewXY.Annotations != null) RemoveAllAnnotatons();

            if (chart.ViewXY.LineSeriesCursors != null) chart.ViewXY.LineSeriesCursors.Clear();
            if (currentAxesState != null) currentAxesState = null;
            // The axis state is replaced on every call. Its per-channel and per-axis lists are
            // then filled in the same order as the channels and the Y axes.
            currentAxesState = new CurrentAxeStateType();


            chart.ViewXY.YAxes.Clear();

            if (chartViewSettings.axes == null) chartViewSettings.axes = new List<AxisSettingsType>();

            // One axis entry is made per distinct channelUnitNameUser, in order of first
            // appearance. Saved scaling is reused when an axis of that name exists, and defaults
            // are used otherwise.
            List<AxisSettingsType> setoftheaxes = new List<AxisSettingsType>();
            currentAxesState.channelsMinMax = new List<MinMaxDoubleType>();
            foreach (dmslib.ChannelViewType channel in channels)
            {
                currentAxesState.channelsMinMax.Add(new MinMaxDoubleType());
                if (!setoftheaxes.Exists(x => x.name == channel.channelUnitNameUser))
                {
                    int foundit = chartViewSettings.axes.FindIndex(x => x.name == channel.channelUnitNameUser);
                    if (foundit == -1)
                        setoftheaxes.Add(
                            new AxisSettingsType
                            {
                                name = channel.channelUnitNameUser,
                                isAutoScalingEnabled = MyGlobals.DefaultIsAutoScalingEnabled,
                                scaleRangeMin = MyGlobals.DefaultAxisYScaleRangeMin,
                                scaleRangeMax = MyGlobals.DefaultAxisYScaleRangeMax,
                                isMajorDivManual = MyGlobals.DefaultIsMajorDivManual,
                                majorDiv = MyGlobals.DefaultMajorDiv,
                                logarithmicScale = false
                            }
                        );
                    else
                        setoftheaxes.Add(
                            new AxisSettingsType
                            {
                                name = chartViewSettings.axes[foundit].name,
                                isAutoScalingEnabled = chartViewSettings.axes[foundit].isAutoScalingEnabled,
                                scaleRangeMin = chartViewSettings.axes[foundit].scaleRangeMin,
                                scaleRangeMax = chartViewSettings.axes[foundit].scaleRangeMax,
                                isMajorDivManual = chartViewSettings.axes[foundit].isMajorDivManual,
                                majorDiv = chartViewSettings.axes[foundit].majorDiv,
                                logarithmicScale = chartViewSettings.axes[foundit].logarithmicScale,
                            }
                        );
                }
                // yAxisId is the position of the channel's unit in the new axis list. For example,
                // channel units V, A, V give axes [V, A] and ids 0, 1, 0.
                channel.yAxisId = setoftheaxes.FindIndex(x => x.name == channel.channelUnitNameUser);
            } // foreach (dmslib.ChannelViewType channel in channels)

            // The saved axis list is replaced by copies of the new entries, so units no longer
            // present are dropped. The copies do not carry lockRescaling over.
            chartViewSettings.axes.Clear();
            foreach (AxisSettingsType asT in setoftheaxes)
            {
                chartViewSettings.axes.Add(new AxisSettingsType
                {
                    name = asT.name,
                    isAutoScalingEnabled = asT.isAutoScalingEnabled,
                    scaleRangeMin = asT.scaleRangeMin,
                    scaleRangeMax = asT.scaleRangeMax,
                    isMajorDivManual = asT.isMajorDivManual,
                    majorDiv = asT.majorDiv,
                    logarithmicScale = asT.logarithmicScale,
                });
            }

            // Y axes are added in the same order as chartViewSettings.axes. This keeps YAxes[i]
            // matched to axes[i], which the series creation and the axis handlers rely on through
            // the Tag name.
            for (int i = 0; i < chartViewSettings.axes.Count; i++)
            {
                LightningChartLib.WPF.Charting.Axes.AxisY axisY = new LightningChartLib.WPF.Charting.Axes.AxisY(chart.ViewXY);
                axisY.Tag = chartViewSettings.axes[i].name;
                axisY.AxisThickness = 0x01;
                axisY.Title.Font = new WpfFont("Arial");
                axisY.Title.Shadow.Style = TextShadowStyle.None;
                axisY.LabelsFont = new WpfFont("Arial");
                axisY.Title.Font.Italic = false;
                axisY.Title.Font.Bold = false;
                axisY.RangeChanged += new AxisBase.RangeChangedEventHandler(axisY_RangeChanged);
                axisY.MouseDoubleClick += new System.Windows.Input.MouseEventHandler(axisY_MouseDoubleClick);
                chart.ViewXY.YAxes.Add(axisY);
                // Each Y axis gets a state entry starting at Min = -1 and Max = -1.
                currentAxesState.YAxes.Add(new CurrentYAxisType { Min = -1, Max = -1 });
                axisY.MajorGrid.Pattern = LinePattern.Solid;
                axisY.Title.AllowDragging = false;

                axisY.Title.Font.Bold = false;
                axisY.Title.Highlight = Highlight.None;
                axisY.Title.VerticalAlign = YAxisTitleAlignmentVertical.Bottom;
                axisY.Title.Angle = 90;
                axisY.Title.DistanceToAxis = 10;
                axisY.Highlight = Highlight.Simple;
                axisY.PreferEndPointLabelsOverNearbyMajorTick = true;
            } //for (int i = 0; i < chartViewSettings.axes.Count; i++)


            chart.ViewXY.PointLineSeries.Clear();

            // The unit count decides whether series titles are prefixed with the unit's short
            // name.
            int numberOfUnits = FindUnitNumber(channels);

            foreach (dmslib.ChannelViewType channel in channels)
            {
                // The Y axis is found by unit name in the axis list built above, so it always
                // exists and its index equals the channel's yAxisId.
                int foundit = chartViewSettings.axes.FindIndex(x => x.name == channel.channelUnitNameUser);
                PointLineSeries psl = new PointLineSeries(chart.ViewXY, chart.ViewXY.XAxes[0], chart.ViewXY.YAxes[foundit]);

                // With more than one unit, a title reads "<short unit name>: <channel name>"; with
                // a single unit it is just the channel name.
                if (numberOfUnits > 1)
                    psl.Title.Text = FindTextShort(channel.unitNameUser) + ": " + channel.channelNameUser;
                else
                    psl.Title.Text = channel.channelNameUser;
                // Users cannot interact with the series directly; hover values come from
                // chart_MouseMove.
                psl.AllowUserInteraction = false;
                psl.Highlight = Highlight.Simple;
                chart.ViewXY.PointLineSeries.Add(psl);
            } //foreach (dmslib.ChannelViewType channel in channels)




            chart.EndUpdate();

            // Runs after EndUpdate, with the digital view style from the settings.
            ShowDigitalView(ldData.chartViewSettings.DigitalViewStyle);
        } // void ChartInit()
        /// <summary>
        /// Rescales only the X axis by setting the mode to OnlyX during RescaleAxes. Afterwards the
        /// mode returns to None if it was None; any other mode becomes XAndSelectedY.
        /// </summary>
        void axisX_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (rescalingMode == RescalingMode.None)
            {
                rescalingMode = RescalingMode.OnlyX;
                RescaleAxes(true);
                rescalingMode = RescalingMode.None;
            }
            else
            {
                rescalingMode = RescalingMode.OnlyX;
                RescaleAxes(true);
                rescalingMode = RescalingMode.XAndSelectedY;
            }
        }

        /// <summary>
        /// Any change to the X range, whether by the user or by code, clears the rescaling mode to
        /// None and then refreshes what depends on the visible range.
        /// </summary>
        void axisX_RangeChanged(object sender, LightningChartLib.WPF.Charting.Axes.RangeChangedEventArgs e)
        {


            rescalingMode = RescalingMode.None;
            ChartVisibleChanged();

        }

        /// <summary>
        /// Ignored while the mode is InFunction. Otherwise it clears lockRescaling on the settings
        /// entry whose name matches the axis Tag, then rescales Y only.
        /// </summary>
        void axisY_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (rescalingMode == RescalingMode.InFunction) return;
            if (ldData.chartViewSettings == null) return;
            if (ldData.chartViewSettings.axes == null) return;

            // The Tag is the unit name set when the axis was built; this is how an axis object is
            // mapped back to its settings entry.
            LightningChartLib.WPF.Charting.Axes.AxisY axis = sender as LightningChartLib.WPF.Charting.Axes.AxisY;
            int foundit = ldData.chartViewSettings.axes.FindIndex(x => x.name == (string)axis.Tag);
            if (foundit != -1) { ldData.chartViewSettings.axes[foundit].lockRescaling = false; }
            if (rescalingMode == RescalingMode.None)
            {
                rescalingMode = RescalingMode.OnlyY;
                RescaleAxes(true);
                rescalingMode = RescalingMode.None;
            }
            else
            {
                rescalingMode = RescalingMode.OnlyY;
                RescaleAxes(true);
                rescalingMode = RescalingMode.XAndSelectedY;
            }
        }
        /// <summary>
        /// A Y range change marks that axis's settings as lockRescaling = true and rescales Y only.
        /// It is ignored while the mode is InFunction.
        /// </summary>
        void axisY_RangeChanged(object sender, LightningChartLib.WPF.Charting.Axes.RangeChangedEventArgs e)
        {
            LightningChartLib.WPF.Charting.Axes.AxisBase axis = sender as LightningChartLib.WPF.Charting.Axes.AxisBase;
            if (rescalingMode == RescalingMode.InFunction) return;
            if (ldData.chartViewSettings == null) return;
            if (ldData.chartViewSettings.axes == null) return;
            int foundit = ldData.chartViewSettings.axes.FindIndex(x => x.name == (string)axis.Tag);
            if (foundit != -1)
            {
                ldData.chartViewSettings.axes[foundit].lockRescaling = true;
                if (rescalingMode == RescalingMode.None)
                {
                    rescalingMode = RescalingMode.OnlyY;
                    RescaleAxes(true);
                    rescalingMode = RescalingMode.None;
                }
                else
                {
                    rescalingMode = RescalingMode.OnlyY;
                    RescaleAxes(true);
                    rescalingMode = RescalingMode.XAndSelectedY;
                }
            } // if(foundit!=-1)
            // Runs even when no settings entry matches the axis name.
            ChartVisibleChanged();
        }



        /// <summary>
        /// Shows the time, value and unit of the nearest data point under the pointer. The display
        /// stays off while either mouse button is held, so it does not appear during panning or
        /// zooming.
        /// </summary>
        void chart_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (chart == null) return;
            if (!ldData.chartViewSettings.showValueAtMouseCoords) return;
            if (Mouse.RightButton == MouseButtonState.Pressed) return;
            if (Mouse.LeftButton == MouseButtonState.Pressed) return;
            // The position is taken relative to canvas, which is also where the box and the marker
            // are placed.
            System.Windows.Point point = Mouse.GetPosition(canvas);

            if (chart.ViewXY.IsPositionOverGraphArea((int)point.X, (int)point.Y))
            {
                System.Windows.Rect rectGraphArea = chart.ViewXY.GetMarginsRect(true);
                float distance = -1;


                double valueX = -1;
                double valueY = -1;
                int index = -1;
                // Returns the index of the nearest series or -1, along with the distance and that
                // point's X and Y values.
                int job = GetTheNearestSerie((float)point.X, (float)point.Y, out distance, out valueX, out valueY, out index);
                if (job != -1)
                {
                    // The nearest point counts only within 1/50 of the chart height; on a 600 px
                    // tall chart, that is 12 px.
                    if (distance > (chart.ActualHeight / 50)) job = -1;
                }

                if ((job != -1) && (chart.ViewXY.PointLineSeries[job].Visible))
                {

                    // The box normally sits 15 px right of the pointer. It flips to the left when
                    // it would pass the graph area's right edge: with X = 900, width 120 and right
                    // edge 1000, 1035 > 1000, so left = 780.
                    if (point.X + 15 + ucTimeAndValueBox.ActualWidth < rectGraphArea.Right)
                    {
                        Canvas.SetLeft(ucTimeAndValueBox, point.X + 15);
                    }
                    else
                    {
                        Canvas.SetLeft(ucTimeAndValueBox, point.X - ucTimeAndValueBox.ActualWidth);
                    }

                    // The same rule applies vertically: 15 px below the pointer, or above it when
                    // it would pass the graph area's bottom edge.
                    if (point.Y + 15 + ucTimeAndValueBox.ActualHeight < rectGraphArea.Bottom)
                    {
                        Canvas.SetTop(ucTimeAndValueBox, point.Y + 15);
                    }
                    else
                    {
                        Canvas.SetTop(ucTimeAndValueBox, point.Y - ucTimeAndValueBox.ActualHeight);
                    }

                    string format = "";
                    // When a format is available, the X value is shown as a DateTime; otherwise it
                    // is shown as the X value truncated to an integer.
                    if (GetXAxisFormat(ldData.chartViewSettings, out format))
                        ucTimeAndValueBox.lblTime.Content = chart.ViewXY.XAxes[0].AxisValueToDateTime(valueX).ToString(format, CultureInfo.InvariantCulture);
                    else ucTimeAndValueBox.lblTime.Content = (int)valueX;



                    ucTimeAndValueBox.lblValue.Content = ConvertDouble.ToString(valueY, 4);
                    // The unit is the title of the series' Y axis with square brackets removed, so
                    // "[V]" is shown as "V".
                    ucTimeAndValueBox.lblUnit.Content = chart.ViewXY.YAxes[chart.ViewXY.PointLineSeries[job].AssignYAxisIndex].Title.Text.Replace("[", "").Replace("]", "");
                    ucTimeAndValueBox.Visibility = System.Windows.Visibility.Visible;

                    // The 12 px marker is centred on the data point's own coordinates, not on the
                    // pointer, by subtracting half its size.
                    double size = 12;
                    Canvas.SetLeft(ucCrossPointTimeAndValue, chart.ViewXY.XAxes[0].ValueToCoord(valueX, true) - size / 2);
                    Canvas.SetTop(ucCrossPointTimeAndValue, chart.ViewXY.YAxes[chart.ViewXY.PointLineSeries[job].AssignYAxisIndex].ValueToCoord(valueY, true) - size / 2);

                    // Only the LCD_ChromeBlack theme gets a black box with white text; every other
                    // theme gets white with black text.
                    if (ldData.colorTheme == (int)ColorThemeEnum.LCD_ChromeBlack)
                    {
                        ucTimeAndValueBox.Background = Brushes.Black;
                        ucTimeAndValueBox.SetForeground(Brushes.White);

                    }
                    else
                    {
                        ucTimeAndValueBox.Background = Brushes.White;
                        ucTimeAndValueBox.SetForeground(Brushes.Black);
                    }


                    // The marker takes the colour of the series it points at.
                    ucCrossPointTimeAndValue.SetColor(new SolidColorBrush(chart.ViewXY.PointLineSeries[job].LineStyle.Color));


                    ucCrossPointTimeAndValue.Visibility = System.Windows.Visibility.Visible;

                }
                else
                {
                    //if I do not need to visualize the values
                    ucTimeAndValueBox.Visibility = System.Windows.Visibility.Collapsed;
                    ucCrossPointTimeAndValue.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                //if I do not need to visualize the values
                ucTimeAndValueBox.Visibility = System.Windows.Visibility.Collapsed;
                ucCrossPointTimeAndValue.Visibility = System.Windows.Visibility.Collapsed;
            }
        }


    }
}
