/*
 * UpdateChart takes an LDData settings object and applies it to the window and its LightningChart.
 * It sets the title label, the colour theme, the X axis label format and scale, a style for each Y
 * axis depending on whether a visible series uses it, series lines and backgrounds. All chart
 * changes run between BeginUpdate and EndUpdate; after that come an optional rescale, the legend,
 * the alarm and horizontal lines, and SaveSettings. GetXAxisFormat returns the same X label
 * formats as a string. The two ChartVisibleChanged methods share previousChartRefresh, so together
 * they refresh cursors, events and lines at most once every 200 ms. CalculateAxesPosition lays out
 * Y axes on both sides of the graph in 80-pixel steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using dmslib;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Events;
using LightningChartLib.WPF.Charting.Markers;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Titles;
using LightningChartLib.WPF.Charting.Views;

namespace DataViewer {
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        //***********************************************************
        #region Public Methods
        //***********************************************************
        //aggiorna la legenda, gli assi,le label di asse x e assi y
        //applica lo stile e il tema scelti dall'utente
        public void UpdateChart(LDData allSettings, bool rescaleAxes = false) {
            // Fill handles to the chart objects aswell as channelList and utli variables
            //*******************************************
            //*******************************************
            Title = allSettings.WindowTitle + " - " + allSettings.channelList[0].jobName;
            // The window title set just above reads channelList[0], so the settings must carry at
            // least one channel or the indexer throws before any chart work starts.
            List<ChannelViewType> channelList = allSettings.channelList;

            ChartViewSettingsType chartSettings = allSettings.chartViewSettings;

            //TITOLO
            lblTitle.Content = allSettings.WindowTitle;
            // The label height follows the font size, truncated to an int: a title font size of 20
            // gives a height of 28.
            lblTitle.Height = (int)(allSettings.titleFontSize * 1.4);
            lblTitle.Foreground = new SolidColorBrush(allSettings.titleColor);
            lblTitle.FontSize = allSettings.titleFontSize;
            // Hidden rather than Collapsed keeps the label's layout space in WPF, so the chart
            // below does not move when the title is toggled.
            if (allSettings.showTitle == true)
                lblTitle.Visibility = Visibility.Visible;
            else
                lblTitle.Visibility = Visibility.Hidden;


            // Opens a batch of chart property changes; it is closed by EndUpdate further down, and
            // every chart setting in between belongs to that batch. The WPF label above is not
            // part of the chart, so it is set before.
            chart.BeginUpdate();

            //MARGINS
            if (chartSettings.showAxisXName == true)
                chart.Margin = new Thickness(5, 5, 5, -3);
            else
                chart.Margin = new Thickness(5, 5, 5, 5);

            //non avevo voglia di cambiare la gestione dei cursori
            canvas.Margin = chart.Margin;

            //LEGENDA
            chart.ViewXY.LegendBoxes[0].SeriesTitleColor = chartSettings.legendLabelsColor;

            //******************************
            #region Colori del grafico              (child item)

            int tempTheme = allSettings.colorTheme;

            //******************************
            #region bordo esterno

            chart.ViewXY.Border.Color = MyGlobals.defaultdGrapfBorderColor[allSettings.colorTheme];
            #endregion
            //***************************************
            #region 3D grey
            if (tempTheme == 0)
                chart.ColorTheme = ColorTheme.Grey;
            #endregion
            //***************************************
            #region 3D white
            else if (tempTheme == 2)
                chart.ColorTheme = ColorTheme.White;
            #endregion
            //***************************************
            #region 2D clear
            else
                chart.ColorTheme = ColorTheme.Light;

            #endregion
            //***************************************
            #region 3D dark
            if (tempTheme == 3) {
                // Theme 3 is the only theme that gets a one-pixel border on bdChartView; for
                // ColorTheme, themes 1, 3 and any value other than 0 and 2 fall to Light.
                bdChartView.BorderThickness = new Thickness(1);
            }
            else {
                // Every other theme resets the thickness to zero, so switching away from theme 3
                // removes the border again.
                bdChartView.BorderThickness = new Thickness(0);

            }
            #endregion


            #endregion
            //******************************
            #region TITOLO DEL GRAFICO

            //trucco perche a volte non mi refresha il titolo e falle vedere il colore giusto
            chart.Title.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
            // The colour is set twice, first to a fixed ARGB value and then to the setting, so the
            // second assignment is a change of value even when the setting equals the previous
            // colour; the same double assignment recurs for the axis, grid and background colours
            // below.
            chart.Title.Color = allSettings.titleColor;
            chart.Title.Font.Size = allSettings.titleFontSize;
            // Visibility is taken from showTitle but then forced to false on the next line, so the
            // chart's built-in title is never shown and the title text appears only through
            // lblTitle.
            chart.Title.Visible = allSettings.showTitle;
            chart.Title.Visible = false;
            // Highlighting follows AllowDragging: a draggable title gets the simple highlight, a
            // fixed one gets none.
            if (chart.Title.AllowDragging == true)
                chart.Title.Highlight = Highlight.Simple;
            else
                chart.Title.Highlight = Highlight.Off;
            // Title here is the window's Title set at the top, so it combines WindowTitle with the
            // first channel's job name.
            chart.Title.Text = Title;


            #endregion
            //Settings zoom box
            chart.ViewXY.ZoomPanOptions.ZoomRectLine.Color = MyGlobals.defaultZoomRectColor[allSettings.colorTheme];

            //***********************************************************
            #region SETTINGS PER L'ASSE X - DATETIME AXIS

            #region FORMAT
            if (chartSettings.axisXFormat == 0) {
                // Format 0 shows times without seconds: the current culture's first short time
                // pattern, or a fixed 24-hour "HH:mm" in duration mode so elapsed time does not
                // depend on the culture.
                chart.ViewXY.XAxes[0].ValueType = AxisValueType.DateTimeTicks;

                if (chartSettings.axisX.durationMode)
                    chart.ViewXY.XAxes[0].LabelsTimeFormat = "HH:mm";
                else
                    chart.ViewXY.XAxes[0].LabelsTimeFormat = DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns('t')[0];
            }
            else if (chartSettings.axisXFormat == 1) {
                // Format 1 is the same, but with seconds: the culture's first long time pattern,
                // or "HH:mm:ss".
                chart.ViewXY.XAxes[0].ValueType = AxisValueType.DateTimeTicks;

                if (chartSettings.axisX.durationMode)
                    chart.ViewXY.XAxes[0].LabelsTimeFormat = "HH:mm:ss";
                else
                    chart.ViewXY.XAxes[0].LabelsTimeFormat = DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns('T')[0];
            }
            else if (chartSettings.axisXFormat == 2) {
                // Format 2 shows date and time: in duration mode the day part comes from "dd",
                // otherwise the culture's first general date/time pattern is used.
                chart.ViewXY.XAxes[0].ValueType = AxisValueType.DateTimeTicks;

                if (chartSettings.axisX.durationMode)
                    chart.ViewXY.XAxes[0].LabelsTimeFormat = "dd, HH:mm:ss";
                else {
                    chart.ViewXY.XAxes[0].LabelsTimeFormat = DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns('G')[0];
                    // Each space becomes a line break, so the date and the time stack on separate
                    // label lines; for example "dd/MM/yyyy HH:mm:ss" turns into a date line and a
                    // time line.
                    if (chart.ViewXY.XAxes[0].LabelsTimeFormat.Contains(" "))
                        chart.ViewXY.XAxes[0].LabelsTimeFormat = chart.ViewXY.XAxes[0].LabelsTimeFormat.Replace(" ", Environment.NewLine);
                }
            }
            else {
                // Any format value other than 0, 1 or 2 switches the axis to plain numbers shown
                // as whole numbers.
                chart.ViewXY.XAxes[0].ValueType = AxisValueType.Number;

                chart.ViewXY.XAxes[0].LabelsNumberFormat = "0";
            }
            #endregion
            //******************************
            #region TITOLO            (child item)

            chart.ViewXY.XAxes[0].Title.Font.Size = chartSettings.axisXTitleFontSize;
            //trucco
            chart.ViewXY.XAxes[0].Title.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
            chart.ViewXY.XAxes[0].Title.Color = chartSettings.axisXTitleColor;
            chart.ViewXY.XAxes[0].LabelsFont.Size = chartSettings.axisXLabelsFontSize;


            // The axis line, its labels and both tick styles all take axisXLabelsColor.
            chart.ViewXY.XAxes[0].AxisColor = chartSettings.axisXLabelsColor;
            chart.ViewXY.XAxes[0].LabelsColor = chartSettings.axisXLabelsColor;
            chart.ViewXY.XAxes[0].MajorDivTickStyle.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
            chart.ViewXY.XAxes[0].MajorDivTickStyle.Color = chartSettings.axisXLabelsColor;
            chart.ViewXY.XAxes[0].MinorDivTickStyle.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
            chart.ViewXY.XAxes[0].MinorDivTickStyle.Color = chartSettings.axisXLabelsColor;
            chart.ViewXY.XAxes[0].MajorGrid.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
            // Grid colours come from a theme table indexed by colorTheme, so colorTheme must be a
            // valid index into the MyGlobals colour arrays.
            chart.ViewXY.XAxes[0].MajorGrid.Color = MyGlobals.defaultGridsColor[allSettings.colorTheme];

            chart.ViewXY.XAxes[0].MinorGrid.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
            chart.ViewXY.XAxes[0].MinorGrid.Color = MyGlobals.defaultGridsColor[allSettings.colorTheme];

            chart.ViewXY.XAxes[0].MajorGrid.Visible = chartSettings.showXGrid;
            // The X axis never shows its minor grid; only the major grid follows showXGrid.
            chart.ViewXY.XAxes[0].MinorGrid.Visible = false;

            // The title matches the format chosen above: empty for numeric axes (format above 2),
            // the translated "dateAndTime" for format 2 and the translated "time" otherwise.
            if (chartSettings.axisXFormat > 2)
                chart.ViewXY.XAxes[0].Title.Text = "";
            else if (chartSettings.axisXFormat == 2)
                chart.ViewXY.XAxes[0].Title.Text = dictionary.Translate("dateAndTime");
            else
                chart.ViewXY.XAxes[0].Title.Text = dictionary.Translate("time");

            // The name is hidden when showAxisXName is off, which also matches the larger bottom
            // margin chosen for that case.
            chart.ViewXY.XAxes[0].Title.Visible = chartSettings.showAxisXName;
            #endregion
            //******************************
            #region LOGARITMICA,     SENSE


            chart.ViewXY.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.Gap;
            // The placement mode set on the line above is replaced later by the user's choice of
            // auto placement; here only the title auto placement stays in effect.
            chart.ViewXY.AxisLayout.YAxisTitleAutoPlacement = true;
            // The switch to a logarithmic scale happens only when the axis is not already
            // logarithmic, so calling UpdateChart again does not reapply these settings.
            if (chartSettings.axisX.logarithmicScale == true) {
                if (chart.ViewXY.XAxes[0].ScaleType != ScaleType.Logarithmic) {
                    // Scrolling is turned off while the axis is logarithmic; it uses base 10 and a
                    // LogZeroClamp of 0.01.
                    chart.ViewXY.XAxes[0].ScrollMode = XAxisScrollMode.None;
                    chart.ViewXY.XAxes[0].ScaleType = ScaleType.Logarithmic;
                    chart.ViewXY.XAxes[0].LogBase = 10;
                    chart.ViewXY.XAxes[0].LogZeroClamp = 0.01;
                }
            }
            else {
                // Going back to linear restores the Scrolling mode that the logarithmic branch
                // turned off.
                if (chart.ViewXY.XAxes[0].ScaleType == ScaleType.Logarithmic) {
                    chart.ViewXY.XAxes[0].ScaleType = ScaleType.Linear;
                    chart.ViewXY.XAxes[0].ScrollMode = XAxisScrollMode.Scrolling;
                }
            }
            #endregion
            //******************************
            #endregion //assex
            //***********************************************************
            #region ASSI Y

            for (int i = 0; i < chart.ViewXY.YAxes.Count; i++) {
                // Settings are matched to chart axes by position, so chartSettings.axes must have
                // at least as many entries as chart.ViewXY.YAxes.
                AxisY axis = chart.ViewXY.YAxes[i];// axis corrente
                //controllo se c'e' almeno una serie attiva per ogni asse
                bool activeSeries = false;
                // Looks for a visible PointLineSeries assigned to this axis and stops at the first
                // one; each series' AssignYAxisIndex must be a valid index into YAxes.
                for (int j = 0; j < chart.ViewXY.PointLineSeries.Count; j++) {
                    if (chart.ViewXY.YAxes[chart.ViewXY.PointLineSeries[j].AssignYAxisIndex] == axis) {
                        if (chart.ViewXY.PointLineSeries[j].Visible == true) {
                            activeSeries = true;
                            break;
                        }
                    }
                }
                // The axis name goes into Tag so that the axis can later be found by name.
                axis.Tag = chartSettings.axes[i].name;

                axis.Title.Font.Size = chartSettings.axesYTitleFontSize;
                axis.LabelsFont.Size = chartSettings.axesYLabelsFontSize;
                // The title wraps the name in brackets: an axis named "pressure" shows "[ pressure
                // ]", rotated 90 degrees and aligned to the top.
                axis.Title.Text = "[ " + chartSettings.axes[i].name + " ]";
                axis.Title.VerticalAlign = YAxisTitleAlignmentVertical.Top;
                axis.Title.Angle = 90;
                // The scale type is applied whether or not the axis is active, so a hidden axis
                // keeps its linear or logarithmic setting.
                if (chartSettings.axes[i].logarithmicScale == true) {
                    axis.ScaleType = ScaleType.Logarithmic;
                    axis.LogZeroClamp = 0.01;
                    axis.MinorGrid.Visible = true;
                }
                else {
                    axis.ScaleType = ScaleType.Linear;
                }
                // An axis with at least one visible series gets labels, title, colours, grid and
                // interaction.
                if (activeSeries == true) {
                    axis.LabelsVisible = true;
                    axis.Title.Visible = true;

                    //TITOLO DELL ASSE            (child item)

                    //trucco
                    axis.Title.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                    // The title border uses two fixed colours, red and blue, with a width of 2,
                    // whatever the theme.
                    axis.Title.Color = chartSettings.axesYTitleColor;
                    axis.Title.Border.Width = 2;
                    axis.Title.Border.Color1 = System.Windows.Media.Colors.Red;
                    axis.Title.Border.Color2 = System.Windows.Media.Colors.Blue;
                    axis.LabelsColor = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                    axis.LabelsColor = chartSettings.axesYLabelsColor;
                    axis.AxisColor = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                    axis.AxisColor = chartSettings.axesYLabelsColor;
                    axis.MinorDivTickStyle.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                    axis.MinorDivTickStyle.Color = chartSettings.axesYLabelsColor;
                    axis.MajorDivTickStyle.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                    axis.MajorDivTickStyle.Color = chartSettings.axesYLabelsColor;

                    // Automatic spacing is off, so the axis always gets 10 major divisions, each
                    // split into 10 minor ones.
                    axis.AutoDivSpacing = false;
                    axis.MajorDivCount = 10;
                    axis.MajorGrid.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                    axis.MajorGrid.Color = MyGlobals.defaultGridsColor[allSettings.colorTheme];

                    axis.MinorGrid.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                    axis.MinorGrid.Color = MyGlobals.defaultGridsColor[allSettings.colorTheme];
                    axis.MinorDivCount = 10;
                    // Only the major grid follows showYGrid; the minor grid is hidden in both
                    // branches, which overrides the visibility set in the logarithmic branch
                    // above.
                    axis.MajorGrid.Visible = chartSettings.showYGrid;
                    axis.MinorGrid.Visible = false;
                    axis.MajorDivTickStyle.LineLength = 8;
                    axis.MinorDivTickStyle.LineLength = 6;

                    // Users can scroll and zoom an active axis, but cannot scale it.
                    axis.AllowUserInteraction = true;
                    axis.AllowScaling = false;
                    axis.AllowScrolling = true;
                    axis.ZoomingEnabled = true;


                }
                else {
                    // An axis with no visible series stays in the collection but draws nothing:
                    // labels and title are hidden, the colour is transparent and the ticks have
                    // zero length.
                    axis.LabelsVisible = false;
                    axis.Title.Visible = false;
                    axis.AxisColor = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                    axis.AxisColor = System.Windows.Media.Colors.Transparent;

                    axis.MajorGrid.Visible = false;
                    axis.MinorGrid.Visible = false;
                    axis.MajorDivTickStyle.LineLength = 0;
                    axis.MinorDivTickStyle.LineLength = 0;
                    axis.AllowUserInteraction = false;
                    axis.AllowScaling = false;
                    // The offset and title distance are reset to zero, which also clears any
                    // position given to this axis by CalculateAxesPosition.
                    axis.PositionOffset = 0;
                    axis.Title.DistanceToAxis = 0;
                }
            }
            #endregion // child assi y
            //******************************
            #region STILE DEGLI ASSI
            //stile forza tutti gli assi nella stessa posizione
            if (chartSettings.axesStyle == 0)
                chart.ViewXY.AxisLayout.YAxesLayout = YAxesLayout.Layered;
            else
                chart.ViewXY.AxisLayout.YAxesLayout = YAxesLayout.Stacked;

            #endregion // child stile assi
            //******************************
            #region AUTOPOSIZIONAMENTO ASSI Y         (child item)

            if (chartSettings.axesAutoPlacementMode == 3)
                chart.ViewXY.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.RightOfDynamicMargin;
            else if (chartSettings.axesAutoPlacementMode == 2)
                chart.ViewXY.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.LeftOfDynamicMargin;
            else if (chartSettings.axesAutoPlacementMode == 1)
                chart.ViewXY.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.LeftOfGraph;
            else
                chart.ViewXY.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.RightOfGraph;
            // Lets the chart size its margins around the Y axes placed by the mode chosen above.
            chart.ViewXY.AxisLayout.AutoAdjustMargins = true;

            #endregion // child posizionamento asse y
            //******************************

            //***********************************************************
            #region STILE SERIE


            for (int i = 0; i < chart.ViewXY.PointLineSeries.Count; i++) {
                // Series settings are matched by position, so chartSettings.series needs an entry
                // for every PointLineSeries.
                chart.ViewXY.PointLineSeries[i].LineStyle.Color = chartSettings.series[i].lineColor;
                chart.ViewXY.PointLineSeries[i].LineStyle.Width = chartSettings.series[i].lineThickness;
            }
            #endregion

            //***********************************************************
            //***********************************************************
            //***********************************************************
            //GRID STRIPS
            if (chartSettings.showGridStrips)
                chart.ViewXY.AxisLayout.AxisGridStrips = XYAxisGridStrips.Both;
            else
                chart.ViewXY.AxisLayout.AxisGridStrips = XYAxisGridStrips.None;

            //***********************************************************
            //***********************************************************

            #region COLOR THEME

            //******************************
            #region bordo esterno

            chart.ViewXY.Border.Color = MyGlobals.defaultdGrapfBorderColor[allSettings.colorTheme];

            #endregion
            //******************************
            #region colori 3d  - fade

            if (allSettings.colorTheme == 1) {
                // Theme 1 fills the graph with a gradient from white to a mid grey (152, 152,
                // 152).
                chart.ViewXY.GraphBackground.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                chart.ViewXY.GraphBackground.Color = System.Windows.Media.Colors.White;
                chart.ViewXY.GraphBackground.GradientColor = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                chart.ViewXY.GraphBackground.GradientColor = Color.FromArgb(0xFF, 152, 152, 152);
            }
            #endregion
            //******************************
            #region colori 3d  - Dark

            if (allSettings.colorTheme == 3) {
                // Theme 3 uses white for both ends of the gradient, so its graph background is
                // flat white.
                chart.ViewXY.GraphBackground.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                chart.ViewXY.GraphBackground.Color = System.Windows.Media.Colors.White;
                chart.ViewXY.GraphBackground.GradientColor = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
                chart.ViewXY.GraphBackground.GradientColor = System.Windows.Media.Colors.White;
            }
            #endregion
            //******************************
            #endregion //



            //***********************************************************

            //LEGENDA
            chart.ViewXY.LegendBoxes[0].Visible = false;


            // Both the WPF background and the chart background are set to fully transparent (alpha
            // 0) after the fixed value.
            chart.Background = new SolidColorBrush(Color.FromArgb(0x01, 0x01, 0x02, 0x03));
            chart.Background = new SolidColorBrush(Color.FromArgb(0x00, 0x00, 0x00, 0x00));



            chart.ChartBackground.Color = Color.FromArgb(0x01, 0x01, 0x02, 0x03);
            chart.ChartBackground.Color = Color.FromArgb(0x00, 0x00, 0x00, 0x00);
            // A solid fill makes the transparent colour apply to the whole background with no
            // gradient.
            chart.ChartBackground.GradientFill = GradientFill.Solid;

            // Runs after the backgrounds above have been made transparent.
            SetBackgroundStyle();


            //***********************************************************
            //LAVORO CON GLI ANNOTATION E CURSORI
            UpdateAnnotationAndCursorColors(chart, allSettings);
            //***********************************************************

            //***********************************************************
            //***********************************************************
            //SCALO GLI ASSI
            if (rescaleAxes) {
                // rescalingMode is InFunction only while ZoomToFit runs and goes back to All
                // before RescaleAxes is called.
                rescalingMode = RescalingMode.InFunction;
                chart.ViewXY.ZoomToFit();
                rescalingMode = RescalingMode.All;

                RescaleAxes(false);
            }

            // Closes the batch opened by BeginUpdate; the steps below run after the chart changes
            // have been applied.
            chart.EndUpdate();

            // The legend is rebuilt from the settings after the batch is closed; the chart's own
            // legend box was hidden above.
            UpdateLegend(allSettings, chart);

            // Alarm and horizontal lines are refreshed here too, so a settings change updates them
            // without waiting for a scroll.
            AddOrRefreshAlarmsLines();
            AddRefreshOrRemoveHorizontalLines();




            // Every call persists the settings, including calls with unchanged values.
            SaveSettings();
        }
        //***********************************************************
        private bool GetXAxisFormat(ChartViewSettingsType chartSettings, out string format) {

            // Maps formats 0 to 2 in the same way as UpdateChart and returns true with the
            // pattern; any other value gives an empty string and false, which matches the numeric
            // axis case.
            if (chartSettings.axisXFormat == 0) {
                if (chartSettings.axisX.durationMode)
                    format = "HH:mm";
                else
                    format = DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns('t')[0];
                return true;
            }
            if (chartSettings.axisXFormat == 1) {
                if (chartSettings.axisX.durationMode)
                    format = "HH:mm:ss";
                else
                    format = DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns('T')[0];
                return true;
            }
            if (chartSettings.axisXFormat == 2) {

                // In duration mode this pattern has no comma after the day, unlike the one set on
                // the axis in UpdateChart.
                if (chartSettings.axisX.durationMode)
                    format = "dd HH:mm:ss";
                else {
                    format = DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns('G')[0];
                    if (format.Contains(" "))
                        format = format.Replace(" ", Environment.NewLine);
                }
                return true;
            }
            else {
                // The out parameter must be assigned on every path, so the numeric case returns an
                // empty string along with false.
                format = "";
                return false;

            }


        }

        //***********************************************************
        //aggiorna grafico in base alla posizione della barra di scorrimento
        private void ChartVisibleChanged()
        {
            // Refreshes only when more than 200 ms have passed since the last refresh; calls
            // within that window are dropped rather than delayed, so the last move of a quick
            // scroll is only picked up by a later call.
            if ((DateTime.Now - previousChartRefresh).TotalMilliseconds > 200)
            {
                //CURSORI
                foreach (AnnotationXY annotation in chart.ViewXY.Annotations)
                {
                    // Annotations tagged from 2000 to 12999 are treated as cursors; the cast
                    // requires every annotation's Tag to be a boxed int, or it throws
                    // InvalidCastException.
                    if ((int)annotation.Tag >= 2000 && (int)annotation.Tag < 13000)
                        UpdateCursorsResults(annotation.Tag);
                }
                //EVENTS ANNOTATIONS
                UpdateEventAnnotation();
                AddOrRefreshAlarmsLines();
                AddRefreshOrRemoveHorizontalLines();

                // The time is taken after the work is done, so the 200 ms window counts from the
                // end of this refresh.
                previousChartRefresh = DateTime.Now;
            }
        }
        /// <summary>
        /// Has the same body as ChartVisibleChanged and uses the same previousChartRefresh, so a
        /// refresh through either method holds back both for 200 ms.
        /// </summary>
        private void ChartVisibleChanged2()
        {
            if ((DateTime.Now - previousChartRefresh).TotalMilliseconds > 200)
            {
                //CURSORI
                foreach (AnnotationXY annotation in chart.ViewXY.Annotations)
                {
                    if ((int)annotation.Tag >= 2000 && (int)annotation.Tag < 13000)
                        UpdateCursorsResults(annotation.Tag);
                }
                //EVENTS ANNOTATIONS
                UpdateEventAnnotation();
                AddOrRefreshAlarmsLines();
                AddRefreshOrRemoveHorizontalLines();

                previousChartRefresh = DateTime.Now;
            }
        }

        private void CalculateAxesPosition(LDData allSettings)
        {
            ChartViewSettingsType chartSettings = allSettings.chartViewSettings;
            double marginSx = 0;
            double marginDx = 0;
            // Axes are 80 pixels apart: the first three go into a left margin of 240, and the rest
            // share a right margin of (count - 3) * 80. With 5 axes the right margin is 160; with
            // 2 it comes to -80.
            int axisDist = 80;
            marginSx = 3 * axisDist;
            marginDx = (chart.ViewXY.YAxes.Count - 3) * axisDist;


            for (int i = 0; i < chart.ViewXY.YAxes.Count; i++)
            {
                AxisY axis = chart.ViewXY.YAxes[i];

                if (i < 3)
                {
                    axis.Alignment = AlignmentHorizontal.Left;
                    // The first three axes are placed at decreasing offsets toward the plot: axis
                    // 0 at -160, axis 1 at -80 and axis 2 at 0.
                    axis.PositionOffset = (2 - i) * axisDist * -1;
                }
                else
                {
                    axis.Alignment = AlignmentHorizontal.Left;
                    // Axes from index 3 on are also left-aligned but are pushed across by the
                    // window width: with 5 axes and an ActualWidth of 1000, axis 3 lands at 1000 -
                    // 160 - 240 - 20 = 580 and axis 4 at 660.
                    axis.PositionOffset = (i - 3) * axisDist + (int)ActualWidth - (int)marginDx - (int)marginSx - 20;
                    // Right-hand axes draw their tick marks on the near side.
                    axis.MinorDivTickStyle.Alignment = Alignment.Near;
                    axis.MajorDivTickStyle.Alignment = Alignment.Near;
                }

            }
            // The margins match the offsets above, so the plot area sits between the left and
            // right groups of axes.
            chart.ViewXY.Margins = new Thickness(marginSx, 0, marginDx, 0);

            // Repeats the layered or stacked choice from UpdateChart, so the layout matches
            // axesStyle after repositioning.
            if (chartSettings.axesStyle == 0)
                chart.ViewXY.AxisLayout.YAxesLayout = YAxesLayout.Layered;
            else
                chart.ViewXY.AxisLayout.YAxesLayout = YAxesLayout.Stacked;

        }


        //***********************************************************
        private void LegendBox_MouseClick(object sender, MouseEventArgs e)
        {
            chart.BeginUpdate();

            // Each click switches the first legend box between horizontal and vertical; any other
            // layout becomes horizontal. The change is batched between BeginUpdate and EndUpdate.
            if (chart.ViewXY.LegendBoxes[0].Layout == LegendBoxLayout.Horizontal)
                chart.ViewXY.LegendBoxes[0].Layout = LegendBoxLayout.Vertical;
            else
                chart.ViewXY.LegendBoxes[0].Layout = LegendBoxLayout.Horizontal;


            chart.EndUpdate();
        }


        //********************************************
        //***********************************************************
        #endregion
    }//FINE CLASSE
}//FINE NAMESPACE
