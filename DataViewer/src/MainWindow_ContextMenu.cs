/*
 * Builds the main window's element tree and context menu in code, and handles the menu commands.
 * dataViewerOption decides which view a command acts on: the table view exports its grid as
 * delimited text, while the chart and digital views are captured as bitmaps for export, the
 * clipboard and the job report. The settings, alarms and horizontal lines dialogs edit ldData and
 * are followed by SaveSettings, so changes are stored once a dialog closes. Commands that depend
 * on position read mousePointWhenCmOpened, the point where the menu was opened, and the replay
 * handlers steer the chart redraw through replayEnabled and replayStart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using MessageBox = System.Windows.MessageBox;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Cursors;
using LightningChartLib.WPF.Charting.Views.ViewXY;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Lines;
using LightningChartLib.WPF.Charting.Shapes;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Markers;
using LightningChartLib.WPF.Charting.Colorizers;
using Xceed.Wpf.Toolkit;

using dmslib;
using dct;
using WindowResizeBar;

using Color = System.Windows.Media.Color;
using print;
using Arction.WPF.Gauges;

namespace DataViewer
{
    public partial class MainWindow : Window
    {
        private static int MAX_NUMBER_OF_EVENTS_TO_SHOW = 100;
        private static int NUMBER_OF_EVENTS_ANN_REORDER_LIMIT = 90;
        private static int NUMBER_OF_EVENTS_LIST_LIMIT = 40;

        /// <summary>
        /// One period choice for the table filter, made of hours, minutes and seconds plus the text
        /// shown for it.
        /// </summary>
        private class RecordFilterType
        {
            public int period_sec { get; set; }
            public int period_min { get; set; }
            public int period_hour { get; set; }
            public string description { get; set; }
            /// <summary>
            /// Total length in seconds, e.g. 1 h 30 min 15 s gives 3600 + 1800 + 15 = 5415.
            /// </summary>
            public double value { get { return period_hour * 3600 + period_min * 60 + period_sec; } }
        }

        /// <summary>
        /// Ties one logged event to the annotation and the line cursor that show it on the chart,
        /// plus an isOpened flag for that event.
        /// </summary>
        private class EventType
        {
            public EventLogger.EventType eventData;
            public AnnotationXY annotation;
            public LineSeriesCursor cursor;
            public bool isOpened;
        }

        /// <summary>
        /// In the table view, writes the grid as delimited text to a file chosen in
        /// DMSSafeFileDialog. In every other view, renders a screenshot and hands it to
        /// ExportDialog. A missing grid, view or table ends the table export without any message.
        /// </summary>
        private void cmExport_Click(object sender, RoutedEventArgs e)
        {
            if (dataViewerOption == Constants.DATATABLEVIEW)
            {
                if (dgTable == null)
                    return;

                DataView tableView = dgTable.ItemsSource as DataView;
                if (tableView == null)
                    return;

                DataTable dataTable = tableView.Table;
                if (dataTable == null)
                    return;

                ExportData eData = null;
                DMSSafeFileDialog dlg = new DMSSafeFileDialog(
                    dictionary,
                    mainData);

                string fileNameToSave = "";
                DataExportOptionsType chosenOptions = new DataExportOptionsType();
                // Nothing is exported unless ShowWindow returns true. The file name and the
                // separator, decimal and date options come back through the ref and out
                // parameters.
                if (dlg.ShowWindow("DataTable", ref fileNameToSave, out chosenOptions))
                {
                    eData = new ExportData(
                        mainData,
                        chosenOptions);

                    var columnNameBuilder = new List<string>();
                    // More than one unit switches the headers below to the unit-prefixed form.
                    int numberOfUnits = ChannelViewType.GetNumberOfUnits(ldData.channelList);
                    StringBuilder builder = new StringBuilder();

                    string fn;
                    // The first two table columns are always the index and the date/time; channel
                    // headers are built from ldData.channelList, so the table must have one column
                    // per channel after these two.
                    for (int i = 0; i < 2; i++)   // time and date
                    {
                        columnNameBuilder.Add(dataTable.Columns[i].ColumnName);
                    }
                    foreach (ChannelViewType cv in ldData.channelList)
                    {
                        // With channels from more than one unit, each header is prefixed with the
                        // unit's short name so equal channel names stay distinct.
                        if (numberOfUnits > 1)
                            columnNameBuilder.Add(FindTextShort(cv.unitNameUser) + ": " + cv.channelNameUser + " [" + cv.channelUnitNameUser + "]");
                        else
                            columnNameBuilder.Add(cv.channelNameUser + " [" + cv.channelUnitNameUser + "]");
                    }
                    // The header list becomes the first line of the file, ahead of the data rows.
                    builder.Append(eData.GetChannelNamesString(columnNameBuilder) + Environment.NewLine);

                    // fn is the format used to parse the date/time column of every row.
                    fn = eData.DateTimeFormatDefault();

                    foreach (DataRow row in dataTable.Rows)
                    {
                        for (int i = 0; i < dataTable.Columns.Count; i++)
                        {
                            // Only string cells are written; any other value, such as DBNull,
                            // becomes an empty field so every row keeps the same number of
                            // separators.
                            if (row[i].GetType() == typeof(string))
                            {
                                // Column 0, the index, is copied unchanged.
                                if (i == 0)
                                {
                                    builder.Append(row[i].ToString() + eData.DataSeparator());
                                }
                                else if (i == 1)
                                {
                                    // time and date
                                    string str = row[i].ToString();
                                    DateTime outputTime;

                                    // The date/time is re-parsed with the exporter's default
                                    // format and rewritten in the chosen export format; if the
                                    // text does not match, it is written unchanged.
                                    if (DateTime.TryParseExact(
                                                str,
                                                fn,
                                                CultureInfo.InvariantCulture,
                                                DateTimeStyles.None,
                                                out outputTime))
                                    {
                                        builder.Append(eData.ConvertDateTimeFormat(outputTime) + eData.DataSeparator());
                                    }
                                    else
                                        builder.Append(row[i].ToString() + eData.DataSeparator());
                                }
                                else
                                {
                                    string str1 = row[i].ToString();

                                    // Both '.' and ',' are mapped to the chosen decimal separator,
                                    // so a value that holds a thousands separator would end up
                                    // with two decimal separators.
                                    str1 = str1.Replace(".", eData.DecimalSeparator()).Replace(",", eData.DecimalSeparator());
                                    builder.Append(str1 + eData.DataSeparator());
                                }
                            }
                            else
                                builder.Append(eData.DataSeparator());
                        }

                        // Every cell appends a separator, so each line ends with one separator
                        // before the newline.
                        builder.Append(Environment.NewLine);
                    }

                    // An empty name from the dialog means nothing is written, even though the text
                    // has been built.
                    if (!string.IsNullOrEmpty(fileNameToSave))
                    {
                        // Written as UTF-16 with a byte order mark, so channel and unit names in
                        // any script survive.
                        File.WriteAllText(fileNameToSave, builder.ToString(), System.Text.Encoding.Unicode);
                    }
                }
            }
            else
            {
                // Suggested name: the first channel's job name with '.', '/' and ':' removed, a
                // space, then the window title. For example, job "A1.2/3" gives "A123 " followed
                // by the title. channelList must hold at least one channel.
                var bmp = PrepareScreenShot();
                ExportDialog dlg = new ExportDialog(
                    bmp,
                    dictionary,
                    ldData.channelList[0].jobName.Replace(".", "").Replace("/", "").Replace(":", "") + " " + ldData.WindowTitle);
                dlg.Owner = this;
                dlg.ShowDialog();
            }
        }

        private void cmCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // The clipboard gets the same image as Export, so it follows the current view.
            var bmp = PrepareScreenShot();
            Clipboard.SetImage(bmp);
        }

        /// <summary>
        /// Chart and digital views share bdChartView's size but render the whole window, so the
        /// image is the window's top-left area of that size. The table view renders only dpTable
        /// with a 10 px margin on each dimension. Sizes are taken at 96 dpi, so one
        /// device-independent unit is one pixel.
        /// </summary>
        private RenderTargetBitmap PrepareScreenShot()
        {
            double dpi = 96;
            double dpi1 = 96;
            RenderTargetBitmap bmp = null;

            if (dataViewerOption == Constants.CHARTVIEW)
            {
                // Casting to int drops the fraction, e.g. an ActualWidth of 800.6 gives an
                // 800-pixel-wide bitmap.
                bmp = new RenderTargetBitmap((int)bdChartView.ActualWidth, (int)bdChartView.ActualHeight, dpi, dpi1, PixelFormats.Pbgra32);
                bmp.Render(this);
            }
            else if (dataViewerOption == Constants.DIGITALVIEW)
            {
                bmp = new RenderTargetBitmap((int)bdChartView.ActualWidth, (int)bdChartView.ActualHeight, dpi, dpi1, PixelFormats.Pbgra32);
                bmp.Render(this);
            }
            else
            {
                bmp = new RenderTargetBitmap((int)dpTable.ActualWidth + 10, (int)dpTable.ActualHeight + 10, dpi, dpi1, PixelFormats.Pbgra32);
                // Rendering starts at dpTable's own origin, so the extra 10 px show up as a blank
                // strip on the right and bottom.
                bmp.Render(dpTable);
            }

            return bmp;
        }

        /// <summary>
        /// Opens one settings dialog type for every view. The two flags tell it which view is
        /// active: digital (true, false), chart (true, true), table (false, false).
        /// </summary>
        private void cmSettingsAll_Click(object sender, RoutedEventArgs e)
        {
            if (dataViewerOption == Constants.DIGITALVIEW)
            {
                ChartAndDigitalViewSettings c2 = new ChartAndDigitalViewSettings(ldData, true, false, gaugeMode);
                c2.Owner = this;
                c2.ShowDialog();
            }
            else if (dataViewerOption == Constants.CHARTVIEW)
            {
                if (chart != null)
                {
                    if (chart.ViewXY != null)
                    {
                        if (chart.ViewXY.XAxes != null)
                        {
                            // The settings dialog opens only once the chart has at least one X
                            // axis; settings are still saved afterwards in every case.
                            if (chart.ViewXY.XAxes.Count > 0)
                            {
                                ChartAndDigitalViewSettings c1 = new ChartAndDigitalViewSettings(ldData, true, true, gaugeMode);
                                c1.Owner = this;
                                c1.ShowDialog();
                            }
                        }
                    }
                }
            }
            else
            {
                ChartAndDigitalViewSettings c4 = new ChartAndDigitalViewSettings(ldData, false, false, gaugeMode);
                c4.Owner = this;
                c4.ShowDialog();
            }

            SaveSettings();
        }

        private void cmReplay_Click(object sender, RoutedEventArgs e)
        {
            // The menu entry stays disabled while the replay window is open and is re-enabled by
            // rp_windowClosing.
            cmReplay.IsEnabled = false;
            // The replay window is placed a quarter of the way down and half way across this
            // window.
            Replay r = new Replay(ResizeWindow.GetWindowCoordinates(this).Top + ResizeWindow.GetWindowCoordinates(this).Height / 4.0,
                ResizeWindow.GetWindowCoordinates(this).Left + ResizeWindow.GetWindowCoordinates(this).Width / 2.0);
            // The replay window reports its buttons, speed changes and closing back through these
            // three handlers.
            r.buttonPressed += new Replay.ButtonPressed(rp_buttonPressed);
            r.speedChanged += new Replay.SpeedChanged(rp_speedChanged);
            r.windowClosing += new Replay.WindowClosing(rp_windowClosing);

            r.Owner = this;
            r.Show();
            // replayEnabled stays true until rp_windowClosing clears it.
            replayEnabled = true;
            // Replay starts paused; CONTINUE_READING sets replayStart, while START_READING redraws
            // the chart from the beginning.
            replayStart = false;

            // The chart is rebuilt right away under the new replay flags.
            RunChartView(ldData);
        }

        private void rp_windowClosing()
        {
            cmReplay.IsEnabled = true;
            replayEnabled = false;
        }

        private void rp_speedChanged(int speed)
        {
            // Only stored here; this handler does not redraw the chart.
            replaySpeed = speed;
        }

        /// <summary>
        /// Only START_READING rebuilds the chart. Pause and continue just flip replayStart.
        /// </summary>
        private void rp_buttonPressed(Replay.Buttons btn)
        {
            if (btn == Replay.Buttons.START_READING)
            {
                RunChartView(ldData);
            }
            else if (btn == Replay.Buttons.PAUSE_READING)
            {
                replayStart = false;
            }
            else if (btn == Replay.Buttons.CONTINUE_READING)
            {
                replayStart = true;
            }
        }

        /// <summary>
        /// The job report is written before the window closes. InitializeComponent collapses this
        /// entry unless both job report destination files are set.
        /// </summary>
        private void cmJobReportSaveAndExit_Click(object sender, RoutedEventArgs e)
        {
            JobReportSave();

            Close();
        }

        /// <summary>
        /// Writes the current view as an image to jobReportDestinationPictureFile, and its
        /// extension picks PNG, JPEG or BMP. In the table view it also stores the grid's display
        /// properties in ldData and saves settings first.
        /// </summary>
        private void JobReportSave()
        {
            RenderTargetBitmap bmp;
            // props keeps its default value unless GetProperties returns true, and only then is it
            // copied into ldData.
            ConvertDataGrid.DataGridProperties props = default(ConvertDataGrid.DataGridProperties);

            if (dataViewerOption == Constants.DATATABLEVIEW)
            {
                // Grid properties are only captured and saved when a settings file for the job
                // report is set; the picture is saved either way.
                if (!string.IsNullOrWhiteSpace(jobReportDestinationSettingsFile))
                {
                    if (ConvertDataGrid.GetProperties(
                        dgTable,
                        0,      // dont ask (and save in a file), use the file
                        1,     // show grid-lines
                        ref props))
                    {
                        ldData.dataGridProperties = props;
                        SaveSettings();
                    }
                }
            }


            bmp = PrepareScreenShot();
            ExportDialog.ExportBitmapToFile(bmp, jobReportDestinationPictureFile);
        }

        private void cmAlarms_Click(object sender, RoutedEventArgs e)
        {
            AlarmSettings a = new AlarmSettings(ldData, dictionary);
            a.Owner = this;
            a.ShowDialog();

            // Alarm changes are applied to the chart lines and the digital readouts before being
            // saved, so both views match the stored settings.
            AddOrRefreshAlarmsLines();
            UpdateDigitalView(ldData);
            SaveSettings();
        }

        /// <summary>
        /// Needs a chart with at least one Y axis and loaded data; otherwise the click does
        /// nothing.
        /// </summary>
        private void cmHorizontalLines_Click(object sender, RoutedEventArgs e)
        {
            if (chart == null) return;
            if (chart.ViewXY == null) return;
            if (chart.ViewXY.YAxes == null) return;
            if (chart.ViewXY.YAxes.Count == 0) return;
            if (ldData == null) return;

            // An empty list is created on first use so the dialog always has a list to edit and
            // store into.
            if (ldData.HorizontalLines == null)
                ldData.HorizontalLines = new List<HorizontalLine>();

            var yAxesNamesList = new List<string>();
            // Each Y axis Tag is expected to hold its name as a string; any other Tag type throws
            // on the cast.
            foreach (var yAxes in chart.ViewXY.YAxes)
                yAxesNamesList.Add((string)yAxes.Tag);

            // The dialog edits ldData.HorizontalLines in place. The redraw and save below
            // therefore see the result of OK, or the unchanged list if the dialog closed without
            // OK.
            var hl = new HorizontalLines(
                    ldData.HorizontalLines,
                    yAxesNamesList);
            hl.Owner = this;
            hl.ShowDialog();

            AddRefreshOrRemoveHorizontalLines();
            SaveSettings();
        }

        /// <summary>
        /// Only meaningful in duration mode; the zero point is taken from where the context menu
        /// was opened, not from the current mouse position.
        /// </summary>
        private void cmXAxisSetZero_Click(object sender, RoutedEventArgs e)
        {
            if (!ldData.chartViewSettings.axisX.durationMode)
                return;

            System.Windows.Point p = Mouse.GetPosition(canvas);

            // An exception from the chart lookups, such as when XAxes has no first element, ends
            // up in the empty catch. If it happens before startPoint is set, the settings stay as
            // they were.
            try
            {
                DateTime selectedDateTime = DateTime.Now;
                if (chart.ViewXY.IsPositionOverGraphArea((int)(mousePointWhenCmOpened.X), (int)(mousePointWhenCmOpened.Y)))
                {
                    // CoordToValue turns the stored pixel X into an X axis value and returns false
                    // when it cannot, which leaves the settings untouched.
                    if (chart.ViewXY.XAxes[0].CoordToValue((int)(mousePointWhenCmOpened.X), out double cmCoord, true, true))
                    {
                        // Clicks outside the visible X range are ignored.
                        if (cmCoord < currentAxesState.XMin) return;
                        if (cmCoord > currentAxesState.XMax) return;
                        // The offset is stored relative to the axis minimum and truncated to whole
                        // units, e.g. XMin 100 and a click at 137.8 gives startPointOffset 37.
                        cmCoord -= currentAxesState.XMin;
                        cmCoord = (int)cmCoord;
                        // Reset zero clears only this flag and keeps startPointOffset, so the old
                        // offset stays stored until Set zero is used again.
                        ldData.chartViewSettings.axisX.startPoint = true;
                        ldData.chartViewSettings.axisX.startPointOffset = (double)((int)cmCoord);
                        RunChartView(ldData);
                    }
                }
            }
            catch {}
        }

        private void cmXAxisResetZero_Click(object sender, RoutedEventArgs e)
        {
            // Redraws only when a start point was active, so repeated resets do nothing.
            if (ldData.chartViewSettings.axisX.startPoint)
            {
                ldData.chartViewSettings.axisX.startPoint = false;
                RunChartView(ldData);
            }
        }

        /// <summary>
        /// Enables the X axis submenu only in duration mode, and the reset entry only while a start
        /// point is set.
        /// </summary>
        private void cmXAxis_Loaded(object sender, RoutedEventArgs e)
        {
            // In any other view, the enabled states of these entries are left as they were.
            if (dataViewerOption != Constants.CHARTVIEW) return;
            if (ldData == null) return;
            if (ldData.chartViewSettings == null) return;
            if (ldData.chartViewSettings.axisX == null) return;

            if (ldData.chartViewSettings.axisX.durationMode)
                cmXAxis.IsEnabled = true;
            else
                cmXAxis.IsEnabled = false;

            if (ldData.chartViewSettings.axisX.startPoint)
                cmXAxisResetZero.IsEnabled = true;
            else
                cmXAxisResetZero.IsEnabled = false;
        }

        private void cmSetVirtualChannels_Click(object sender, RoutedEventArgs e)
        {
            // Falls back to the current time when the menu was not opened over the graph area.
            DateTime xAxisDateTime = DateTime.Now;

            // Here the chart, its ViewXY and XAxes[0] must all exist, because this handler has no
            // guard or catch around them.
            if (chart.ViewXY.IsPositionOverGraphArea((int)(mousePointWhenCmOpened.X), (int)(mousePointWhenCmOpened.Y)))
            {
                if (chart.ViewXY.XAxes[0].CoordToValue((int)(mousePointWhenCmOpened.X), out double cmCoord, true, true))
                {
                    // Every conversion in this method uses GetXAxisOffset, so dates and axis
                    // values are compared on one scale when clamping.
                    xAxisDateTime = AxisValueToDateTime(cmCoord, GetXAxisOffset());
                }
            }
            

            // The chosen time is clamped to the visible X axis range before the dialog opens.
            if (DateTimeToAxisValue(xAxisDateTime, GetXAxisOffset()) < chart.ViewXY.XAxes[0].Minimum)
                xAxisDateTime = AxisValueToDateTime(chart.ViewXY.XAxes[0].Minimum, GetXAxisOffset());
            if (DateTimeToAxisValue(xAxisDateTime, GetXAxisOffset()) > chart.ViewXY.XAxes[0].Maximum)
                xAxisDateTime = AxisValueToDateTime(chart.ViewXY.XAxes[0].Maximum, GetXAxisOffset());

            // The dialog uses the currently selected database and job; currentDbIndex and
            // currentJobIndex must be valid indices.
            var sVCh = new SetVirtualChannels(databaseList[currentDbIndex].jobList[currentJobIndex], xAxisDateTime, ldData.channelList);
            sVCh.Owner = this;
            sVCh.ShowDialog();
        }

        /// <summary>
        /// Element fields assigned by InitializeComponent. They stay null until it has run, so
        /// handlers that use them depend on it running first.
        /// </summary>
        internal System.Windows.Controls.Grid gdMainWindow, gdDigitalView, gdDigitalViewContent, gdChartView, gdChart, gdDataTableView, gdDemo;
        internal System.Windows.Controls.Border bdChartView, brdrDgTable;
        internal System.Windows.Controls.Label lblTitle, lblCurrentDataTime, lblTitle2, lblConnectingToServer, lblDemo;
        /// <summary>
        /// wpLegendOutside1 docks above the chart area, wpLegendOutside2 docks below it, and
        /// wpLegendInside sits over the chart inside gdChartView.
        /// </summary>
        internal System.Windows.Controls.WrapPanel wpLegendOutside1, wpLegendOutside2, wpLegendInside;
        internal System.Windows.Controls.ScrollViewer svDigitalView;
        internal System.Windows.Controls.StackPanel spDigitalView, spConnectingToServer;
        /// <summary>
        /// canvasHorizontalLines lies in gdChartView beneath canvas, which holds the filter
        /// rectangle, the value box and the cross-point symbol.
        /// </summary>
        internal System.Windows.Controls.Canvas csRect, canvasHorizontalLines;
        internal System.Windows.Controls.Image imageValueBox;
        internal System.Windows.Controls.DockPanel spChartView, dpDataTableView, dpTable;
        /// <summary>
        /// rctWindowCover has a transparent fill at ZIndex 1, so while it is visible it takes mouse
        /// input over the whole window.
        /// </summary>
        internal System.Windows.Shapes.Rectangle rctFilterRegion, rctWindowCover;
        internal MouseOverValueBox ucTimeAndValueBox;
        internal CrossPointSymbol ucCrossPointTimeAndValue;
        internal Xceed.Wpf.Toolkit.DateTimePicker dtpStartTime, dtpStopTime;
        internal System.Windows.Controls.RadioButton rbFilter2, rbFilter1;
        internal System.Windows.Controls.ComboBox cbNrOfRecords, cbFilter, cbTotalFiltering;
        internal System.Windows.Controls.Button BtnDataTableViewApply, btnDataTableRefresh, btnSearch;
        internal System.Windows.Controls.DataGrid dgTable;
        /// <summary>
        /// Show events, info, warnings, alarms and only active are checkable and all share the
        /// cmShowEvents_Click handler.
        /// </summary>
        internal System.Windows.Controls.MenuItem cmDataTableViewSetNewValue, cmDataTableViewSelectAll, cmDataTableViewUnselectAll, cmDataTableViewCopy, cmView, cmRectangleFunction, cmRectFuncZooming, cmRectFuncFiltering, cmRectFuncShowInDurationMode, cmRectFuncShowInLogMode, cmRectFuncReset, cmChannels, cmSetVirtualChannels, cmEventLogger, cmAddEvent, cmShowEvents, cmShowInfo, cmShowWarnings, cmShowAlarms, cmShowOnlyActive, cmAnnotationStyle, cmAnnotationStyle_Short, cmAnnotationStyle_ShortWithList, cmAnnotationStyle_Horizontal, cmAnnotationStyle_Vertical, cmAnnotation, cmAddAnnotationWithCursor, cmAddGrowingOverTime, cmAddEmptyAnnotation, cmAnnotationRectangle, cmAnnotationRectangleArrow, cmAnnotationRoundedRectangle, cmAnnotationRoundedRectangleArrow, cmAnnotationArrow, cmAnnotationCallout, cmAnnotationRoundedCallout, cmAnnotationEllipse, cmAnnotationEllipseArrow, cmAnnotationTriangle, cmAnnotationTriangleArrow, cmAlarms, cmHorizontalLines, cmXAxis, cmXAxisSetZero, cmXAxisResetZero, cmReplay, cmPrint, cmExport, cmCopyToClipboard, cmSettingsAll;
        internal System.Windows.Controls.ProgressBar pbDataTableViewLoading;
        internal WindowResizeBar.ResizeBar ucResizeBar;
        internal WindowResizeBar.CloseButton ucCloseButton;
        internal System.Windows.Controls.ContextMenu cmMenu;

        /// <summary>
        /// Builds the element tree: the chart/digital border and the table dock panel share the
        /// same grid cell of gdMainWindow, followed by the frame controls and the context menu.
        /// Later children draw above earlier ones unless a ZIndex says otherwise.
        /// jobReportDestinationSettingsFile and jobReportDestinationPictureFile must already hold
        /// their values when this runs, since they decide whether Save and exit is shown.
        /// </summary>
        public void InitializeComponent()
        {
            Loaded += Window_Loaded;
            Closing += Window_Closing;
            Closed += Window_Closed;

            gdMainWindow = new System.Windows.Controls.Grid();
            gdMainWindow.ContextMenuOpening += gdMainWindow_ContextMenuOpening;
            gdMainWindow.MouseDown += gdMainWindow_MouseDown;
            Content = gdMainWindow;

            // chart and digital view
            bdChartView = new System.Windows.Controls.Border();
            var dpChartAndDigitalView = new System.Windows.Controls.DockPanel();
            bdChartView.Child = dpChartAndDigitalView;

            lblTitle = new System.Windows.Controls.Label();
            System.Windows.Controls.DockPanel.SetDock(lblTitle, System.Windows.Controls.Dock.Top);
            dpChartAndDigitalView.Children.Add(lblTitle);

            wpLegendOutside1 = new System.Windows.Controls.WrapPanel();
            System.Windows.Controls.DockPanel.SetDock(wpLegendOutside1, System.Windows.Controls.Dock.Top);
            dpChartAndDigitalView.Children.Add(wpLegendOutside1);

            wpLegendOutside2 = new System.Windows.Controls.WrapPanel();
            System.Windows.Controls.DockPanel.SetDock(wpLegendOutside2, System.Windows.Controls.Dock.Bottom);
            dpChartAndDigitalView.Children.Add(wpLegendOutside2);

            var gdViews = new System.Windows.Controls.Grid();
            dpChartAndDigitalView.Children.Add(gdViews);

            spChartView = new System.Windows.Controls.DockPanel();
            gdViews.Children.Add(spChartView);

            gdDigitalView = new System.Windows.Controls.Grid();
            spChartView.Children.Add(gdDigitalView);

            svDigitalView = new System.Windows.Controls.ScrollViewer();
            svDigitalView.MouseMove += svDigitalView_MouseMove;
            svDigitalView.MouseLeave += svDigitalView_MouseLeave;
            svDigitalView.MouseLeftButtonUp += svDigitalView_MouseLeftButtonUp;
            gdDigitalView.Children.Add(svDigitalView);

            gdDigitalViewContent = new System.Windows.Controls.Grid();
            svDigitalView.Content = gdDigitalViewContent;

            lblCurrentDataTime = new System.Windows.Controls.Label();
            gdDigitalViewContent.Children.Add(lblCurrentDataTime);

            spDigitalView = new System.Windows.Controls.StackPanel();
            gdDigitalViewContent.Children.Add(spDigitalView);

            csRect = new System.Windows.Controls.Canvas();
            gdDigitalViewContent.Children.Add(csRect);

            imageValueBox = new System.Windows.Controls.Image();
            imageValueBox.Visibility = Visibility.Collapsed;
            csRect.Children.Add(imageValueBox);

            gdChartView = new System.Windows.Controls.Grid();
            spChartView.Children.Add(gdChartView);

            gdChart = new System.Windows.Controls.Grid();
            gdChartView.Children.Add(gdChart);

            wpLegendInside = new System.Windows.Controls.WrapPanel();
            gdChartView.Children.Add(wpLegendInside);

            canvasHorizontalLines = new System.Windows.Controls.Canvas();
            gdChartView.Children.Add(canvasHorizontalLines);

            canvas = new System.Windows.Controls.Canvas();
            gdChartView.Children.Add(canvas);

            rctFilterRegion = new System.Windows.Shapes.Rectangle();
            rctFilterRegion.Stroke = Brushes.Red;
            canvas.Children.Add(rctFilterRegion);

            ucTimeAndValueBox = new MouseOverValueBox();
            ucTimeAndValueBox.Visibility = Visibility.Collapsed;
            canvas.Children.Add(ucTimeAndValueBox);

            ucCrossPointTimeAndValue = new CrossPointSymbol();
            ucCrossPointTimeAndValue.Width = ucCrossPointTimeAndValue.Height = 12;
            ucCrossPointTimeAndValue.Visibility = Visibility.Collapsed;
            canvas.Children.Add(ucCrossPointTimeAndValue);

            gdMainWindow.Children.Add(bdChartView);

            // data table view
            dpDataTableView = new System.Windows.Controls.DockPanel();

            var spDataTableViewOptions = new System.Windows.Controls.StackPanel();
            spDataTableViewOptions.Orientation = System.Windows.Controls.Orientation.Horizontal;
            System.Windows.Controls.DockPanel.SetDock(spDataTableViewOptions, System.Windows.Controls.Dock.Top);
            dpDataTableView.Children.Add(spDataTableViewOptions);

            dtpStartTime = new Xceed.Wpf.Toolkit.DateTimePicker();
            spDataTableViewOptions.Children.Add(dtpStartTime);

            dtpStopTime = new Xceed.Wpf.Toolkit.DateTimePicker();
            spDataTableViewOptions.Children.Add(dtpStopTime);

            rbFilter2 = new System.Windows.Controls.RadioButton();
            rbFilter2.Content = "Number of records";
            spDataTableViewOptions.Children.Add(rbFilter2);

            cbNrOfRecords = new System.Windows.Controls.ComboBox();
            spDataTableViewOptions.Children.Add(cbNrOfRecords);

            rbFilter1 = new System.Windows.Controls.RadioButton();
            rbFilter1.Content = "Period";
            spDataTableViewOptions.Children.Add(rbFilter1);

            cbFilter = new System.Windows.Controls.ComboBox();
            cbFilter.DisplayMemberPath = "description";
            spDataTableViewOptions.Children.Add(cbFilter);

            cbTotalFiltering = new System.Windows.Controls.ComboBox();
            cbTotalFiltering.ItemsSource = Enum.GetValues(typeof(TotalFilteringMode));
            cbTotalFiltering.SelectedIndex = 0;
            spDataTableViewOptions.Children.Add(cbTotalFiltering);

            BtnDataTableViewApply = new System.Windows.Controls.Button();
            BtnDataTableViewApply.Content = "Apply";
            BtnDataTableViewApply.Click += BtnDataTableViewApply_Click;
            spDataTableViewOptions.Children.Add(BtnDataTableViewApply);

            btnDataTableRefresh = new System.Windows.Controls.Button();
            btnDataTableRefresh.Content = "Refresh";
            btnDataTableRefresh.Click += btnDataTableRefresh_Click;
            spDataTableViewOptions.Children.Add(btnDataTableRefresh);

            btnSearch = new System.Windows.Controls.Button();

            gdDataTableView = new System.Windows.Controls.Grid();
            dpDataTableView.Children.Add(gdDataTableView);

            dpTable = new System.Windows.Controls.DockPanel();
            gdDataTableView.Children.Add(dpTable);

            lblTitle2 = new System.Windows.Controls.Label();
            System.Windows.Controls.DockPanel.SetDock(lblTitle2, System.Windows.Controls.Dock.Top);
            dpTable.Children.Add(lblTitle2);

            dgTable = new System.Windows.Controls.DataGrid();
            dgTable.Sorting += dgTable_Sorting;
            dgTable.SelectedCellsChanged += dgTable_SelectedCellsChanged;
            brdrDgTable = new System.Windows.Controls.Border();
            brdrDgTable.Child = dgTable;
            brdrDgTable.Visibility = Visibility.Hidden;
            dpTable.Children.Add(brdrDgTable);

            var cmDataTableView = new System.Windows.Controls.ContextMenu();
            dgTable.ContextMenu = cmDataTableView;

            cmDataTableViewSetNewValue = new System.Windows.Controls.MenuItem();
            cmDataTableViewSetNewValue.Header = "Set new value";
            cmDataTableViewSetNewValue.Click += cmDataTableViewSetNewValue_Click;
            cmDataTableView.Items.Add(cmDataTableViewSetNewValue);

            cmDataTableViewSelectAll = new System.Windows.Controls.MenuItem();
            cmDataTableViewSelectAll.Header = "Select all";
            cmDataTableViewSelectAll.Command = ApplicationCommands.SelectAll;
            cmDataTableView.Items.Add(cmDataTableViewSelectAll);

            cmDataTableViewUnselectAll = new System.Windows.Controls.MenuItem();
            cmDataTableViewUnselectAll.Header = "Unselect all";
            cmDataTableViewUnselectAll.Click += cmDataTableViewUnselectAll_Click;
            cmDataTableView.Items.Add(cmDataTableViewUnselectAll);

            cmDataTableViewCopy = new System.Windows.Controls.MenuItem();
            cmDataTableViewCopy.Header = "Copy";
            cmDataTableViewCopy.Command = ApplicationCommands.Copy;
            cmDataTableView.Items.Add(cmDataTableViewCopy);

            pbDataTableViewLoading = new System.Windows.Controls.ProgressBar();
            pbDataTableViewLoading.Visibility = Visibility.Collapsed;
            gdDataTableView.Children.Add(pbDataTableViewLoading);

            spConnectingToServer = new System.Windows.Controls.StackPanel();
            spConnectingToServer.HorizontalAlignment = HorizontalAlignment.Center;
            spConnectingToServer.VerticalAlignment = VerticalAlignment.Center;
            spConnectingToServer.Children.Add(new System.Windows.Controls.Label() { Content = "Connecting to server..." });
            gdDataTableView.Children.Add(spConnectingToServer);

            gdMainWindow.Children.Add(dpDataTableView);

            // window frame
            ucResizeBar = new WindowResizeBar.ResizeBar();
            gdMainWindow.Children.Add(ucResizeBar);

            ucCloseButton = new WindowResizeBar.CloseButton();
            ucCloseButton.HorizontalAlignment = HorizontalAlignment.Right;
            ucCloseButton.VerticalAlignment = VerticalAlignment.Top;
            ucCloseButton.Visibility = Visibility.Collapsed;
            gdMainWindow.Children.Add(ucCloseButton);

            rctWindowCover = new System.Windows.Shapes.Rectangle();
            rctWindowCover.Fill = Brushes.Transparent;
            rctWindowCover.Visibility = Visibility.Collapsed;
            System.Windows.Controls.Panel.SetZIndex(rctWindowCover, 1);
            gdMainWindow.Children.Add(rctWindowCover);

            lblConnectingToServer = new System.Windows.Controls.Label();
            lblConnectingToServer.Content = "Connecting to server...";
            lblConnectingToServer.Visibility = Visibility.Hidden;
            gdMainWindow.Children.Add(lblConnectingToServer);

            gdDemo = new System.Windows.Controls.Grid();
            gdMainWindow.Children.Add(gdDemo);

            lblDemo = new System.Windows.Controls.Label();
            gdDemo.Children.Add(lblDemo);

            // context menu
            cmMenu = new System.Windows.Controls.ContextMenu();
            cmMenu.Opened += cmMenu_Opened;
            gdMainWindow.ContextMenu = cmMenu;

            cmView = new System.Windows.Controls.MenuItem();
            cmView.Header = "View all";
            cmView.Click += cmView_Click;
            cmMenu.Items.Add(cmView);

            cmRectangleFunction = new System.Windows.Controls.MenuItem();
            cmRectangleFunction.Header = "Rectangle function";
            cmMenu.Items.Add(cmRectangleFunction);

            cmRectFuncZooming = new System.Windows.Controls.MenuItem();
            cmRectFuncZooming.Header = "Zooming";
            cmRectFuncZooming.Click += cmRectFuncZooming_Click;
            cmRectangleFunction.Items.Add(cmRectFuncZooming);

            cmRectFuncFiltering = new System.Windows.Controls.MenuItem();
            cmRectFuncFiltering.Header = "Filtering";
            cmRectFuncFiltering.Click += cmRectFuncFiltering_Click;
            cmRectangleFunction.Items.Add(cmRectFuncFiltering);

            cmRectFuncShowInDurationMode = new System.Windows.Controls.MenuItem();
            cmRectFuncShowInDurationMode.Header = "Show in duration mode";
            cmRectFuncShowInDurationMode.Click += cmRectFuncShowInDurationMode_Click;
            cmRectangleFunction.Items.Add(cmRectFuncShowInDurationMode);

            cmRectFuncShowInLogMode = new System.Windows.Controls.MenuItem();
            cmRectFuncShowInLogMode.Header = "Show in log mode";
            cmRectFuncShowInLogMode.Click += cmRectFuncShowInLogMode_Click;
            cmRectangleFunction.Items.Add(cmRectFuncShowInLogMode);

            cmRectFuncReset = new System.Windows.Controls.MenuItem();
            cmRectFuncReset.Header = "Reset";
            cmRectFuncReset.Click += cmRectFuncReset_Click;
            cmRectangleFunction.Items.Add(cmRectFuncReset);

            cmChannels = new System.Windows.Controls.MenuItem();
            cmChannels.Header = "Channels";
            cmChannels.Click += cmChannelSettings_Click;
            cmMenu.Items.Add(cmChannels);

            cmSetVirtualChannels = new System.Windows.Controls.MenuItem();
            cmSetVirtualChannels.Header = "Set virtual channels";
            cmSetVirtualChannels.Click += cmSetVirtualChannels_Click;
            cmMenu.Items.Add(cmSetVirtualChannels);

            cmEventLogger = new System.Windows.Controls.MenuItem();
            cmEventLogger.Header = "Event logger";
            cmEventLogger.Loaded += cmEventLogger_Loaded;
            cmMenu.Items.Add(cmEventLogger);

            cmAddEvent = new System.Windows.Controls.MenuItem();
            cmAddEvent.Header = "Add event";
            cmAddEvent.Click += cmAddEvent_Click;
            cmEventLogger.Items.Add(cmAddEvent);

            cmShowEvents = new System.Windows.Controls.MenuItem();
            cmShowEvents.Header = "Show events";
            cmShowEvents.IsCheckable = true;
            cmShowEvents.Click += cmShowEvents_Click;
            cmEventLogger.Items.Add(cmShowEvents);

            cmShowInfo = new System.Windows.Controls.MenuItem();
            cmShowInfo.Header = "Show info";
            cmShowInfo.IsCheckable = true;
            cmShowInfo.Click += cmShowEvents_Click;
            cmEventLogger.Items.Add(cmShowInfo);

            cmShowWarnings = new System.Windows.Controls.MenuItem();
            cmShowWarnings.Header = "Show warnings";
            cmShowWarnings.IsCheckable = true;
            cmShowWarnings.Click += cmShowEvents_Click;
            cmEventLogger.Items.Add(cmShowWarnings);

            cmShowAlarms = new System.Windows.Controls.MenuItem();
            cmShowAlarms.Header = "Show alarms";
            cmShowAlarms.IsCheckable = true;
            cmShowAlarms.Click += cmShowEvents_Click;
            cmEventLogger.Items.Add(cmShowAlarms);

            cmShowOnlyActive = new System.Windows.Controls.MenuItem();
            cmShowOnlyActive.Header = "Show only active";
            cmShowOnlyActive.IsCheckable = true;
            cmShowOnlyActive.Click += cmShowEvents_Click;
            cmEventLogger.Items.Add(cmShowOnlyActive);

            var cmShowEventList = new System.Windows.Controls.MenuItem();
            cmShowEventList.Header = "Event list";
            cmShowEventList.Click += cmShowEventList_Click;
            cmEventLogger.Items.Add(cmShowEventList);

            cmAnnotationStyle = new System.Windows.Controls.MenuItem();
            cmAnnotationStyle.Header = "Annotation style";
            cmEventLogger.Items.Add(cmAnnotationStyle);

            cmAnnotationStyle_Short = new System.Windows.Controls.MenuItem();
            cmAnnotationStyle_Short.Header = "Short";
            cmAnnotationStyle_Short.Click += cmAnnotationStyle_Short_Click;
            cmAnnotationStyle.Items.Add(cmAnnotationStyle_Short);

            cmAnnotationStyle_ShortWithList = new System.Windows.Controls.MenuItem();
            cmAnnotationStyle_ShortWithList.Header = "Short with list";
            cmAnnotationStyle_ShortWithList.Click += cmAnnotationStyle_ShortWithList_Click;
            cmAnnotationStyle.Items.Add(cmAnnotationStyle_ShortWithList);

            cmAnnotationStyle_Horizontal = new System.Windows.Controls.MenuItem();
            cmAnnotationStyle_Horizontal.Header = "Horizontal";
            cmAnnotationStyle_Horizontal.Click += cmAnnotationStyle_Horizontal_Click;
            cmAnnotationStyle.Items.Add(cmAnnotationStyle_Horizontal);

            cmAnnotationStyle_Vertical = new System.Windows.Controls.MenuItem();
            cmAnnotationStyle_Vertical.Header = "Vertical";
            cmAnnotationStyle_Vertical.Click += cmAnnotationStyle_Vertical_Click;
            cmAnnotationStyle.Items.Add(cmAnnotationStyle_Vertical);

            cmAnnotation = new System.Windows.Controls.MenuItem();
            cmAnnotation.Header = "Annotation";
            cmMenu.Items.Add(cmAnnotation);

            cmAddAnnotationWithCursor = new System.Windows.Controls.MenuItem();
            cmAddAnnotationWithCursor.Header = "Add annotation with cursor";
            cmAddAnnotationWithCursor.Click += cmAddAnnotationWithCursor_Click;
            cmAnnotation.Items.Add(cmAddAnnotationWithCursor);

            cmAddGrowingOverTime = new System.Windows.Controls.MenuItem();
            cmAddGrowingOverTime.Header = "Add growing over time";
            cmAddGrowingOverTime.Loaded += cmAddGrowingOverTime_Loaded;
            cmAnnotation.Items.Add(cmAddGrowingOverTime);

            cmAddEmptyAnnotation = new System.Windows.Controls.MenuItem();
            cmAddEmptyAnnotation.Header = "Add empty annotation";
            cmAnnotation.Items.Add(cmAddEmptyAnnotation);

            cmAnnotationRectangle = new System.Windows.Controls.MenuItem();
            cmAnnotationRectangle.Header = "Rectangle";
            cmAnnotationRectangle.Click += cmAnnotationRectangle_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationRectangle);

            cmAnnotationRectangleArrow = new System.Windows.Controls.MenuItem();
            cmAnnotationRectangleArrow.Header = "Rectangle arrow";
            cmAnnotationRectangleArrow.Click += cmAnnotationRectangleArrow_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationRectangleArrow);

            cmAnnotationRoundedRectangle = new System.Windows.Controls.MenuItem();
            cmAnnotationRoundedRectangle.Header = "Rounded rectangle";
            cmAnnotationRoundedRectangle.Click += cmAnnotationRoundedRectangle_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationRoundedRectangle);

            cmAnnotationRoundedRectangleArrow = new System.Windows.Controls.MenuItem();
            cmAnnotationRoundedRectangleArrow.Header = "Rounded rectangle arrow";
            cmAnnotationRoundedRectangleArrow.Click += cmAnnotationRoundedRectangleArrow_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationRoundedRectangleArrow);

            cmAnnotationArrow = new System.Windows.Controls.MenuItem();
            cmAnnotationArrow.Header = "Arrow";
            cmAnnotationArrow.Click += cmAnnotationArrow_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationArrow);

            cmAnnotationCallout = new System.Windows.Controls.MenuItem();
            cmAnnotationCallout.Header = "Callout";
            cmAnnotationCallout.Click += cmAnnotationCallout_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationCallout);

            cmAnnotationRoundedCallout = new System.Windows.Controls.MenuItem();
            cmAnnotationRoundedCallout.Header = "Rounded callout";
            cmAnnotationRoundedCallout.Click += cmAnnotationRoundedCallout_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationRoundedCallout);

            cmAnnotationEllipse = new System.Windows.Controls.MenuItem();
            cmAnnotationEllipse.Header = "Ellipse";
            cmAnnotationEllipse.Click += cmAnnotationEllipse_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationEllipse);

            cmAnnotationEllipseArrow = new System.Windows.Controls.MenuItem();
            cmAnnotationEllipseArrow.Header = "Ellipse arrow";
            cmAnnotationEllipseArrow.Click += cmAnnotationEllipseArrow_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationEllipseArrow);

            cmAnnotationTriangle = new System.Windows.Controls.MenuItem();
            cmAnnotationTriangle.Header = "Triangle";
            cmAnnotationTriangle.Click += cmAnnotationTriangle_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationTriangle);

            cmAnnotationTriangleArrow = new System.Windows.Controls.MenuItem();
            cmAnnotationTriangleArrow.Header = "Triangle arrow";
            cmAnnotationTriangleArrow.Click += cmAnnotationTriangleArrow_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationTriangleArrow);

            cmAlarms = new System.Windows.Controls.MenuItem();
            cmAlarms.Header = "Alarms";
            cmAlarms.Click += cmAlarms_Click;
            cmMenu.Items.Add(cmAlarms);

            cmHorizontalLines = new System.Windows.Controls.MenuItem();
            cmHorizontalLines.Header = "Horizontal lines";
            cmHorizontalLines.Click += cmHorizontalLines_Click;
            cmMenu.Items.Add(cmHorizontalLines);

            cmXAxis = new System.Windows.Controls.MenuItem();
            cmXAxis.Header = "X axis";
            cmXAxis.Loaded += cmXAxis_Loaded;
            cmMenu.Items.Add(cmXAxis);

            cmXAxisSetZero = new System.Windows.Controls.MenuItem();
            cmXAxisSetZero.Header = "Set zero";
            cmXAxisSetZero.Click += cmXAxisSetZero_Click;
            cmXAxis.Items.Add(cmXAxisSetZero);

            cmXAxisResetZero = new System.Windows.Controls.MenuItem();
            cmXAxisResetZero.Header = "Reset zero";
            cmXAxisResetZero.Click += cmXAxisResetZero_Click;
            cmXAxis.Items.Add(cmXAxisResetZero);

            cmReplay = new System.Windows.Controls.MenuItem();
            cmReplay.Header = "Replay";
            cmReplay.Click += cmReplay_Click;
            cmMenu.Items.Add(cmReplay);

            cmPrint = new System.Windows.Controls.MenuItem();
            cmPrint.Header = "Print";
            cmPrint.Click += cmPrint_Click;
            cmMenu.Items.Add(cmPrint);

            cmExport = new System.Windows.Controls.MenuItem();
            cmExport.Header = "Export";
            cmExport.Click += cmExport_Click;
            cmMenu.Items.Add(cmExport);

            cmCopyToClipboard = new System.Windows.Controls.MenuItem();
            cmCopyToClipboard.Header = "Copy to clipboard";
            cmCopyToClipboard.Click += cmCopyToClipboard_Click;
            cmMenu.Items.Add(cmCopyToClipboard);

            cmSettingsAll = new System.Windows.Controls.MenuItem();
            cmSettingsAll.Header = "Settings";
            cmSettingsAll.Click += cmSettingsAll_Click;
            cmMenu.Items.Add(cmSettingsAll);

            var cmWindowFrame = new System.Windows.Controls.MenuItem();
            cmWindowFrame.Header = "Window frame";
            cmMenu.Items.Add(cmWindowFrame);

            var cmWindowFrame_Standard = new System.Windows.Controls.MenuItem();
            cmWindowFrame_Standard.Header = "Standard";
            cmWindowFrame_Standard.Click += cmWindowFrame_Standard_Click;
            cmWindowFrame.Items.Add(cmWindowFrame_Standard);

            var cmWindowFrame_Frame = new System.Windows.Controls.MenuItem();
            cmWindowFrame_Frame.Header = "Frame";
            cmWindowFrame_Frame.Click += cmWindowFrame_Frame_Click;
            cmWindowFrame.Items.Add(cmWindowFrame_Frame);

            var cmWindowFrame_None = new System.Windows.Controls.MenuItem();
            cmWindowFrame_None.Header = "None";
            cmWindowFrame_None.Click += cmWindowFrame_None_Click;
            cmWindowFrame.Items.Add(cmWindowFrame_None);

            var cmJobReportSaveAndExit = new System.Windows.Controls.MenuItem();
            cmJobReportSaveAndExit.Header = "Save and exit";
            cmJobReportSaveAndExit.Click += cmJobReportSaveAndExit_Click;
            if (string.IsNullOrEmpty(jobReportDestinationSettingsFile) || string.IsNullOrEmpty(jobReportDestinationPictureFile)) cmJobReportSaveAndExit.Visibility = Visibility.Collapsed;
            cmMenu.Items.Add(cmJobReportSaveAndExit);
        }
    }
}
