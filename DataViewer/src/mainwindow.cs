/*
 * Fills the data table grid, lets the user overwrite stored channel values, watches alarm limits
 * on a background thread, and keeps the alarm lines drawn over the chart. Column 0 of dgTable
 * holds the row ID and column 1 the time, and every later column is tied to ldData.channelList by
 * position, so display index n maps to channelList[n - 2] in both the header code and the value
 * writer. Edited values are shown in the grid first and then written to the channel's SQL table
 * through WriteData. The alarm thread reads the digital value boxes and the chart's newest points
 * through Dispatcher.Invoke, then flashes the elements that are out of range and plays a sound.
 * AddOrRefreshAlarmsLines reads the same ldData.alarms list and channel tags to add, move or
 * remove ucHorizontalLine controls on canvasHorizontalLines.
 */
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Views;
using LightningChartLib.WPF.Charting.Views.ViewXY;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DataViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Gives every column the same header style and the right-aligned cell style. Columns 0 and
        /// 1 get the translated "ID" and "Time" headers, and each later column i takes its header
        /// from channelList[i - 2]. The grid must therefore list channels in channelList order, and
        /// a grid with more than channelList.Count + 2 columns throws ArgumentOutOfRangeException
        /// on the first extra column.
        /// </summary>
        private void ChangeDataGridStyle()
        {
            DataGrid dataGrid = this.dgTable;
            List<dmslib.ChannelViewType> channelList = ldData.channelList;
            // The header content is stretched and its text centred, with padding 10 and a black
            // border on the right and bottom only. The right margin of -1 pulls each header one
            // unit into its neighbour, so two adjacent borders overlap instead of standing side by
            // side.
            Style style = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            {
                style.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Stretch));
                style.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Stretch));
                style.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextAlignmentProperty, System.Windows.TextAlignment.Center));
                style.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.PaddingProperty, new System.Windows.Thickness(10)));
                style.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.BorderThicknessProperty, new System.Windows.Thickness(0, 0, 1, 1)));
                style.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.BorderBrushProperty, System.Windows.Media.Brushes.Black));
                style.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.MarginProperty, new System.Windows.Thickness(0, 0, -1, 0)));
            }
            // This cell style has no TargetType, so its setters name DataGridCell and TextBlock
            // properties directly. It right-aligns the content, removes cell borders, keeps a
            // minimum height of 20 and pads the text by 10.
            Style style2 = new Style();
            {
                style2.Setters.Add(new Setter(System.Windows.Controls.DataGridCell.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Stretch));
                style2.Setters.Add(new Setter(System.Windows.Controls.DataGridCell.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Right));
                style2.Setters.Add(new Setter(System.Windows.Controls.DataGridCell.MarginProperty, new System.Windows.Thickness(0, 0, -1, -1)));
                style2.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextAlignmentProperty, System.Windows.TextAlignment.Right));
                style2.Setters.Add(new Setter(System.Windows.Controls.DataGridCell.BorderThicknessProperty, new System.Windows.Thickness(0, 0, 0, 0)));
                style2.Setters.Add(new Setter(System.Windows.Controls.DataGridCell.MinHeightProperty, 20.0));
                style2.Setters.Add(new Setter(System.Windows.Controls.TextBlock.PaddingProperty, new System.Windows.Thickness(10)));
            }
            // Same as style2 except that content and text are centred instead of right-aligned.
            Style style3 = new Style();
            {
                style3.Setters.Add(new Setter(System.Windows.Controls.DataGridCell.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Stretch));
                style3.Setters.Add(new Setter(System.Windows.Controls.DataGridCell.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Center));
                style3.Setters.Add(new Setter(System.Windows.Controls.DataGridCell.MarginProperty, new System.Windows.Thickness(0, 0, -1, -1)));
                style3.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextAlignmentProperty, System.Windows.TextAlignment.Center));
                style3.Setters.Add(new Setter(System.Windows.Controls.DataGridCell.BorderThicknessProperty, new System.Windows.Thickness(0, 0, 0, 0)));
                style3.Setters.Add(new Setter(System.Windows.Controls.DataGridCell.MinHeightProperty, 20.0));
                style3.Setters.Add(new Setter(System.Windows.Controls.TextBlock.PaddingProperty, new System.Windows.Thickness(10)));
            }
            // GetNumberOfUnits counts the units in channelList. When it returns more than 1, each
            // channel header gets FindTextShort of the unit name as a prefix, and with one unit
            // the prefix is left out.
            int numberOfUnits = dmslib.ChannelViewType.GetNumberOfUnits(ldData.channelList);
            for (int i = 0; i < dataGrid.Columns.Count; i++)
            {
                dataGrid.Columns[i].HeaderStyle = style;
                // For a grid with 5 columns: column 0 is "ID", column 1 is "Time", and columns 2,
                // 3 and 4 take their headers from channelList[0], [1] and [2].
                if (i == 0)
                {
                    dataGrid.Columns[i].Header = dictionary.Translate("ID");
                    dataGrid.Columns[i].MinWidth = 40;
                    dataGrid.Columns[i].CellStyle = style2;
                    continue;
                }
                else if (i == 1)
                {
                    dataGrid.Columns[i].Header = dictionary.Translate("Time");
                    dataGrid.Columns[i].MinWidth = 120;
                    dataGrid.Columns[i].CellStyle = style2;
                    continue;
                }
                else
                {
                    // The header runs over two lines because of "\r\n". With several units it
                    // reads "<short unit>: <channel name>" and then " [<unit>]" on the second
                    // line. With one unit the first line holds only the channel name.
                    if (numberOfUnits > 1)
                        dataGrid.Columns[i].Header = FindTextShort(channelList[i - 2].unitNameUser) + ": " + channelList[i - 2].channelNameUser + "\r\n [" + channelList[i - 2].channelUnitNameUser + "]";
                    else
                        dataGrid.Columns[i].Header = channelList[i - 2].channelNameUser + "\r\n [" + channelList[i - 2].channelUnitNameUser + "]";
                    dataGrid.Columns[i].CellStyle = style2;
                }
            }
        }

        /// <summary>
        /// Two times are equal when they match from the year down to the second. Milliseconds,
        /// smaller ticks and Kind are ignored. For example, 12:00:05.100 and 12:00:05.900 compare
        /// equal, while 12:00:05.999 and 12:00:06.000 do not.
        /// </summary>
        private bool CompareDateTime(DateTime dt1, DateTime dt2)
        {
            if (dt1.Year != dt2.Year)
                return false;
            if (dt1.Month != dt2.Month)
                return false;
            if (dt1.Day != dt2.Day)
                return false;
            if (dt1.Hour != dt2.Hour)
                return false;
            if (dt1.Minute != dt2.Minute)
                return false;
            if (dt1.Second != dt2.Second)
                return false;
            return true;
        }

        /// <summary>
        /// When the current job's stopJob equals DateTime.MinValue, the stop picker is set to the
        /// present before RunDataTableView runs. A job with a real stop time keeps the picker as it
        /// is. currentDbIndex and currentJobIndex must be valid indexes into databaseList and its
        /// jobList, or the lookup throws.
        /// </summary>
        private void btnDataTableRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (databaseList[currentDbIndex].jobList[currentJobIndex].stopJob == DateTime.MinValue)
                this.dtpStopTime.Value = DateTime.Now;
            RunDataTableView();
        }

        /// <summary>
        /// Only records and saves the chosen index. The table is not rebuilt here; that happens
        /// only through Apply or Refresh.
        /// </summary>
        private void cbNrOfRecords_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ldData.dataTableViewSettings.nrOfRecordsFilterIndex = cbNrOfRecords.SelectedIndex;
            SaveSettings();
        }

        /// <summary>
        /// Stores the period filter choice in the settings and saves it, without rebuilding the
        /// table.
        /// </summary>
        private void cbFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ldData.dataTableViewSettings.recordPeriodFilterIndex = cbFilter.SelectedIndex;
            SaveSettings();
        }

        private void dtpStartTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void dtpStopTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// The guard calls SaveSettings only when the flag actually changes, so checking the option
        /// that is already active writes nothing.
        /// </summary>
        private void rbFilter2_Checked(object sender, RoutedEventArgs e)
        {
            if (ldData.dataTableViewSettings.extendedFilterEnabled == false)
            {
                ldData.dataTableViewSettings.extendedFilterEnabled = true;
                SaveSettings();
            }
        }

        /// <summary>
        /// This is the counterpart of rbFilter2_Checked: it clears extendedFilterEnabled and saves
        /// only when the flag was set.
        /// </summary>
        private void rbFilter1_Checked(object sender, RoutedEventArgs e)
        {
            if (ldData.dataTableViewSettings.extendedFilterEnabled == true)
            {
                ldData.dataTableViewSettings.extendedFilterEnabled = false;
                SaveSettings();
            }
        }

        private void BtnDataTableViewApply_Click(object sender, RoutedEventArgs e)
        {
            RunDataTableView();
        }

        /// <summary>
        /// A left-button press clears the row selection by setting SelectedIndex to -1. Nothing
        /// happens while dgTable is null or for any other button.
        /// </summary>
        private void DataTableViewMouseDown(MouseButtonEventArgs e)
        {
            if (dgTable != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                    this.dgTable.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Selects every cell or row that the grid's selection mode allows, and does nothing while
        /// dgTable is null.
        /// </summary>
        private void cmDataTableViewSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (dgTable != null)
                this.dgTable.SelectAll();
        }

        /// <summary>
        /// Clears the whole grid selection, and does nothing while dgTable is null.
        /// </summary>
        private void cmDataTableViewUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            if (dgTable != null)
                this.dgTable.UnselectAll();
        }

        /// <summary>
        /// The title text is always copied, even when it stays hidden. Collapsed takes the label
        /// out of the layout instead of leaving an empty gap.
        /// </summary>
        public void UpdateTitle()
        {
            lblTitle2.Content = this.ldData.WindowTitle;
            if (this.ldData.showTitle)
            {
                lblTitle2.Visibility = Visibility.Visible;
            }
            else
            {
                lblTitle2.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// First checks whether any selected cell lies in a channel column, meaning display index 2
        /// or more. A selection made only of ID or Time cells returns before the input dialog
        /// opens. After a confirmed input, each selected channel cell is updated in the grid and
        /// then written to the database, one row at a time.
        /// </summary>
        private void cmDataTableViewSetNewValue_Click(object sender, RoutedEventArgs e)
        {
            bool hasRealColumn = false;
            foreach (System.Windows.Controls.DataGridCellInfo dgci in dgTable.SelectedCells)
            {
                // The display index is used as the channel position, so display index 2 stands for
                // channelList[0]. The same test drives dgTable_SelectedCellsChanged.
                if (dgci.Column.DisplayIndex >= 2)
                {
                    hasRealColumn = true;
                    break;
                }
            }

            if (!hasRealColumn)
                return;

            SetNewValue setNewValue = new SetNewValue();
            double newValue;
            // newValue is used only when ShowWindow returns true. Otherwise the grid and the
            // database are left as they are.
            if (setNewValue.ShowWindow(out newValue))
            {
                // Collects each channel affected once, and each selected row with its channel.
                // minId and maxId stay -1 while no value cell was found.
                List<dmslib.ChannelViewType> tempList = new List<dmslib.ChannelViewType>();
                List<KeyValuePair<dmslib.ChannelViewType, int>> selectedRows = new List<KeyValuePair<dmslib.ChannelViewType, int>>();
                int minId = -1;
                int maxId = -1;
                foreach (System.Windows.Controls.DataGridCellInfo dgci in dgTable.SelectedCells)
                {
                    int columnDisplayIndex = dgci.Column.DisplayIndex;
                    if (columnDisplayIndex >= 2)
                    {
                        System.Data.DataRowView dataRowView = dgci.Item as System.Data.DataRowView;
                        if (dataRowView != null)
                        {
                            System.Data.DataRow dataRow = dataRowView.Row;
                            // Updates only the shown table, formatted by ConvertDouble.ToString
                            // with 10 as its second argument. The stored value is written by
                            // WriteData below.
                            dataRow[columnDisplayIndex] = dmslib.ConvertDouble.ToString(newValue, 10);

                            dmslib.ChannelViewType channelViewType = this.ldData.channelList[columnDisplayIndex - 2];
                            // Column 0 holds the row ID as a string. The parse runs outside the
                            // try below, so a row ID that is not an integer throws out of this
                            // handler after the grid cells before it have already been changed.
                            int idValue = int.Parse((string)dataRowView.Row[0]);//get id of row
                            if (!tempList.Contains(channelViewType))
                                tempList.Add(channelViewType);
                            // Each selected row is remembered with its channel, so only the rows
                            // that were selected are written for that channel.
                            selectedRows.Add(new KeyValuePair<dmslib.ChannelViewType, int>(channelViewType, idValue));
                            // The -1 checks make the first ID found set both bounds. For IDs 7, 3
                            // and 9 this gives minId 3 and maxId 9. Here the bounds only decide
                            // whether anything gets written, because each write passes the row's
                            // own ID as both ends of the range.
                            if (idValue < minId || minId == -1) minId = idValue;
                            if (idValue > maxId || maxId == -1) maxId = idValue;
                        }
                    }
                }

                // All three checks fail together when no value cell had a DataRowView item. In
                // that case nothing is written and the charts are not refreshed.
                if (tempList.Any() && minId != -1 && maxId != -1)
                {
                    try
                    {
                        // Makes one WriteData call per channel and selected row pair, with from
                        // equal to to. So 3 rows selected in 2 channel columns make 6 single-row
                        // updates. The value is narrowed to float for storage, while the grid
                        // shows the double formatted by ConvertDouble.
                        foreach (dmslib.ChannelViewType virtualChannel in tempList)
                        {
                            foreach (KeyValuePair<dmslib.ChannelViewType, int> row in selectedRows)
                                if (row.Key == virtualChannel)
                                    WriteData(virtualChannel, (float)newValue, row.Value, row.Value);
                        }                    
                        // Runs once, and only after every write has succeeded. If a write throws,
                        // the remaining writes and this refresh are skipped.
                        SetVirtualChannels.RefreshChartViews();
                    }
                    catch (Exception ex)
                    {
                        // Writes that finished before the failure stay in the database. The error
                        // is logged and shown to the user, and RunDataTableView runs again to
                        // refill the table.
                        Debug.WriteLine(ex.ToString());
                        MessageBox.Show(ex.Message);
                        RunDataTableView();
                    }
                }

            }
        }

        /// <summary>
        /// Does the same write as WriteData but catches any exception and only sends it to debug
        /// output, so the caller cannot tell whether the update happened. from and to are passed
        /// through unchanged as the row ID range.
        /// </summary>
        public static void ModifyData(dmslib.ChannelViewType channel, float newValue, int from, int to)
        {
            try
            {
                WriteData(channel, newValue, from, to);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The write that ModifyData makes; an exception reaches the caller.
        /// </summary>
        public static void WriteData(dmslib.ChannelViewType channel, float newValue, int from, int to)
        {
            // The table name is built from the channel's identifier and unit connection. The
            // target column is channelName with "_1" appended. The connection string joins the
            // channel's serverIp and the configured SQL instance name as Server=ip\instance, and
            // logs in with the SQL admin name and password, with integrated security turned off.
            string dataTableName = dmslib.DB.GetDataTableName(channel.identifier, channel.unitConnection);
            string server = string.Format(@"Server={0}\{1};User={2};Password={3};Integrated Security=False", channel.serverIp, Instance.mainData.SQLServerName, Instance.mainData.SQLAdminName, Instance.mainData.SQLAdminPassword); 
            // float.ToString follows the current culture, so under a comma-decimal culture 1.5
            // becomes "1,5". The Replace turns it back into "1.5" before it is passed on. from and
            // to go to UpdateInTable as the row ID range.
            dmslib.DB.UpdateInTable(server, Instance.mainData.SQLDatabaseName, dataTableName, channel.channelName + "_1", newValue.ToString().Replace(",", "."), from, to);
        }

        /// <summary>
        /// Runs the same channel-column test as the set-value handler, so the context menu item is
        /// enabled only while at least one selected cell lies at display index 2 or higher.
        /// </summary>
        private void dgTable_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            bool hasRealColumn = false;
            foreach (System.Windows.Controls.DataGridCellInfo dgci in dgTable.SelectedCells)
            {
                if (dgci.Column.DisplayIndex >= 2)
                {
                    hasRealColumn = true;
                    break;
                }
            }

            cmDataTableViewSetNewValue.IsEnabled = hasRealColumn;
        }       

        /// <summary>
        /// Entry 0 is the translated word "default", not a file path. It is followed by the full
        /// path of every file in the "alarms" folder beside the executing assembly, with no filter
        /// on extension. Directory.GetFiles throws DirectoryNotFoundException when that folder does
        /// not exist.
        /// </summary>
        public static List<string> GetAlarmSounds(dct.LngDictionary dictionary)
        {
            List<string> list = new List<string>();
            string localPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            list.Add(dictionary.Translate("default"));

            string[] allfiles = Directory.GetFiles(Path.Combine(localPath, "alarms"));
            foreach(string file in allfiles)
                list.Add(file);
            return list;
        }

        /// <summary>
        /// Starts an endless loop on a new thread and stores the thread in alarmsThread. Each pass
        /// reads the UI through a blocking Dispatcher.Invoke and collects the value boxes, series
        /// and lines that are out of range. When anything is in alarm, the pass plays the alarm
        /// file, flashes the collected elements twice and then pauses. With no alarm, the loop
        /// polls every 100 ms.
        /// </summary>
        private void AlarmSound()
        {
            alarmsThread = new Thread(
                () =>
                {
                    // A single SoundPlayer serves every pass of the loop, so each new
                    // SoundLocation replaces the previous one on the same object.
                    SoundPlayer simpleSound = new SoundPlayer();
                    var alarmSoundList = GetAlarmSounds(this.dictionary);
                    while (true)
                    {
                        // alarmOn means an alarm with sound enabled is active and a sound should
                        // play. anyAlarmOn means any alarm is active and something should flash,
                        // with or without sound.
                        bool alarmOn = false;
                        bool anyAlarmOn = false;
                        
                        // The three lists are rebuilt on every pass, so only elements that are in
                        // alarm right now get flashed. They are filled on the UI thread and read
                        // afterwards by this worker.
                        List<LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries> seriesToHighlight = new List<LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries>();
                        List<ucHorizontalLine> linesToHighlight = new List<ucHorizontalLine>();
                        List<ucValueBox> valueBoxesToHighlight = new List<ucValueBox>();
                        // Invoke waits until the UI thread has run the delegate. Because of that,
                        // the flags and lists are complete before the worker reads them, and all
                        // control and chart access happens on the dispatcher thread.
                        this.Dispatcher.Invoke(
                            new Action(
                                () =>
                                {
                                    if (ldData.alarms != null)
                                    {
                                        alarmOn = false;

                                        #region SetLimits for Digital
                                        // Each value box inside a WrapPanel of spDigitalView is
                                        // matched to an alarm whose tag equals the box's Tag. Only
                                        // valid values are tested, and both comparisons are
                                        // strict. With valueMin 10, a value of 10 raises no alarm,
                                        // while 9.9 does.
                                        if (spDigitalView != null)
                                        {
                                            bool soundEnabled = false;
                                            foreach (var child in spDigitalView.Children)
                                            {
                                                if (child != null)
                                                {
                                                    if (child is WrapPanel)
                                                    {
                                                        WrapPanel wp = child as WrapPanel;
                                                        foreach (var child2 in wp.Children)
                                                        {
                                                            ucValueBox vb = child2 as ucValueBox;
                                                            // Boxes whose Tag has no matching alarm give index
                                                            // -1 and are skipped.
                                                            int index = ldData.alarms.FindIndex(x => x.tag == (string)vb.Tag);
                                                            if (index != -1)
                                                            {
                                                                if (ldData.alarms[index].minAlarmEnabled)
                                                                {
                                                                    if (vb.ValueIsValid)
                                                                    {
                                                                        if (vb.CurrentValue < ldData.alarms[index].valueMin)
                                                                        {                                                                            
                                                                            valueBoxesToHighlight.Add(vb);
                                                                            if(ldData.alarms[index].minSoundEnabled)
                                                                                soundEnabled = true;
                                                                            anyAlarmOn = true;
                                                                        }
                                                                    }
                                                                }
                                                                if (ldData.alarms[index].maxAlarmEnabled)
                                                                {
                                                                    if (vb.ValueIsValid)
                                                                    {
                                                                        if (vb.CurrentValue > ldData.alarms[index].valueMax)
                                                                        {                                                                            
                                                                            valueBoxesToHighlight.Add(vb);
                                                                            if (ldData.alarms[index].maxSoundEnabled)
                                                                                soundEnabled = true;
                                                                            anyAlarmOn = true;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // The digital boxes set soundEnabled, and the sound
                                            // flag is raised from it only after all boxes have
                                            // been checked. A box in alarm whose min or max sound
                                            // is off still flashes, through anyAlarmOn.
                                            if (soundEnabled)
                                                alarmOn = true;
                                        }
                                        #endregion

                                        // The chart check runs only in chart view. The series
                                        // count must equal the channel count so that series i
                                        // belongs to channelList[i]. If the counts differ, the
                                        // whole chart check is skipped for this pass.
                                        if (dataViewerOption == dmslib.Constants.CHARTVIEW)
                                        {
                                            if (chart != null && ldData.alarms.Count > 0)
                                            {
                                                if (chart.ViewXY != null && ldData.channelList != null)
                                                {
                                                    if (chart.ViewXY.PointLineSeries != null)
                                                    {
                                                        if (chart.ViewXY.PointLineSeries.Count == ldData.channelList.Count)
                                                        {
                                                            for (int i = 0; i < chart.ViewXY.PointLineSeries.Count; i++)
                                                            {
                                                                dmslib.ChannelViewType channel = ldData.channelList[i];
                                                                LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries series = chart.ViewXY.PointLineSeries[i];
                                                                
                                                                ucHorizontalLine lineToHighlight = null;

                                                                // An alarm's tag is the channel's unitConnection
                                                                // followed by channelName. The same concatenation is
                                                                // used to link alarms to channels in
                                                                // AddOrRefreshAlarmsLines.
                                                                int index = ldData.alarms.FindIndex(x => x.tag == channel.unitConnection + channel.channelName);
                                                                if (index != -1 && series.PointCount > 0)
                                                                {
                                                                    bool alarmActive = false;
                                                                    if (ldData.alarms[index].minAlarmEnabled)
                                                                    {
                                                                        // Only the newest point of the series is tested,
                                                                        // which is the point at index PointCount - 1. Series
                                                                        // with no points are excluded earlier by the
                                                                        // PointCount > 0 check.
                                                                        if (series.Points[series.PointCount - 1].Y < ldData.alarms[index].valueMin)
                                                                        {                                                                            
                                                                            if (ldData.alarms[index].minSoundEnabled)
                                                                                alarmOn = true;
                                                                            alarmActive = true;

                                                                            // Searches the canvas for the alarm's line tagged
                                                                            // tag + "min". If the max check below also fires,
                                                                            // which needs valueMin above valueMax, its line
                                                                            // replaces this one. So at most one line per series
                                                                            // is flashed.
                                                                            for (int j = 0; j < canvasHorizontalLines.Children.Count; j++)
                                                                            {
                                                                                if (canvasHorizontalLines.Children[j] is ucHorizontalLine)
                                                                                {
                                                                                    ucHorizontalLine line = canvasHorizontalLines.Children[j] as ucHorizontalLine;

                                                                                    if (ldData.alarms[index].tag + "min" == (string)line.Tag)
                                                                                    {
                                                                                        lineToHighlight = line;
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    if (ldData.alarms[index].maxAlarmEnabled)
                                                                    {
                                                                        if (series.Points[series.PointCount - 1].Y > ldData.alarms[index].valueMax)
                                                                        {                                                                            
                                                                            if (ldData.alarms[index].maxSoundEnabled)
                                                                                alarmOn = true;
                                                                            alarmActive = true;

                                                                            for (int j = 0; j < canvasHorizontalLines.Children.Count; j++)
                                                                            {
                                                                                if (canvasHorizontalLines.Children[j] is ucHorizontalLine)
                                                                                {
                                                                                    ucHorizontalLine line = canvasHorizontalLines.Children[j] as ucHorizontalLine;

                                                                                    if (ldData.alarms[index].tag + "max" == (string)line.Tag)
                                                                                    {
                                                                                        lineToHighlight = line;
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    // The series is flashed even when no matching line
                                                                    // exists on the canvas.
                                                                    if (alarmActive)
                                                                    {
                                                                        anyAlarmOn = true;
                                                                        seriesToHighlight.Add(series);
                                                                        if (lineToHighlight != null)
                                                                            linesToHighlight.Add(lineToHighlight);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                ), null);

                        // alarmOn asks for sound and anyAlarmOn asks for flashing. A chart alarm
                        // raises both when its sound is enabled, and a digital alarm raises
                        // alarmOn only through soundEnabled.
                        if (alarmOn || anyAlarmOn)
                        {
                            bool defaultSoundNotAvaiable = false;
                            // File.Exists returns false for a null, empty or missing path. In that
                            // case, while alarmOn is set, the two 100 ms pauses below are replaced
                            // by 3000 Hz beeps of 100 ms.
                            if (!File.Exists(this.ldData.alarmSound))
                                defaultSoundNotAvaiable = true;
                            if (alarmOn)
                            {
                                if (!defaultSoundNotAvaiable)
                                {
                                    // Load reads the file synchronously and Play starts it without
                                    // waiting, so the sound keeps playing through the flashes. Any
                                    // error from loading or playing is ignored.
                                    try
                                    {
                                        string alarmFile = this.ldData.alarmSound;
                                        simpleSound.SoundLocation = alarmFile;
                                        simpleSound.Load();
                                        simpleSound.Play();
                                    }
                                    catch { }
                                }
                            }

                            // First flash on. BeginUpdate and EndUpdate group the series highlight
                            // changes into a single chart update.
                            this.Dispatcher.Invoke(
                                    new Action(
                                        () =>
                                        {
                                            if (chart != null)
                                            {
                                                chart.BeginUpdate();
                                                for (int i = 0; i < seriesToHighlight.Count; i++)
                                                {
                                                    if (seriesToHighlight[i] != null)
                                                        seriesToHighlight[i].SetHighlight();
                                                }
                                                chart.EndUpdate();
                                            }
                                            for (int i = 0; i < linesToHighlight.Count; i++)
                                            {
                                                if (linesToHighlight[i] != null)
                                                    linesToHighlight[i].HighlightLine();
                                            }
                                            for (int i = 0; i < valueBoxesToHighlight.Count; i++)
                                            {
                                                valueBoxesToHighlight[i].ShowAlarm(true);
                                            }
                                        }), null);

                            // Console.Beep blocks for its 100 ms, so this step lasts about 100 ms
                            // whether it beeps or sleeps.
                            if(defaultSoundNotAvaiable && alarmOn)
                                Console.Beep(3000, 100);
                            else
                                Thread.Sleep(100);

                            // First flash off, which reverses every highlight set in the step
                            // before it.
                            this.Dispatcher.Invoke(
                                    new Action(
                                        () =>
                                        {
                                            if (chart != null)
                                            {
                                                chart.BeginUpdate();
                                                for (int i = 0; i < seriesToHighlight.Count; i++)
                                                {
                                                    if (seriesToHighlight[i] != null)
                                                        seriesToHighlight[i].RemoveHighlight();
                                                }
                                                chart.EndUpdate();
                                            }
                                            for (int i = 0; i < linesToHighlight.Count; i++)
                                            {
                                                if (linesToHighlight[i] != null)
                                                    linesToHighlight[i].UnhighlighLine();
                                            }
                                            for (int i = 0; i < valueBoxesToHighlight.Count; i++)
                                            {
                                                valueBoxesToHighlight[i].ShowAlarm(false);
                                            }
                                        }), null);

                            // The elements stay unhighlighted for 50 ms before the second flash.
                            Thread.Sleep(50);

                            // Second flash on, repeating the first with the same collected
                            // elements.
                            this.Dispatcher.Invoke(
                                    new Action(
                                        () =>
                                        {
                                            if (chart != null)
                                            {
                                                chart.BeginUpdate();
                                                for (int i = 0; i < seriesToHighlight.Count; i++)
                                                {
                                                    if (seriesToHighlight[i] != null)
                                                        seriesToHighlight[i].SetHighlight();
                                                }
                                                chart.EndUpdate();
                                            }
                                            for (int i = 0; i < linesToHighlight.Count; i++)
                                            {
                                                if (linesToHighlight[i] != null)
                                                    linesToHighlight[i].HighlightLine();
                                            }
                                            for (int i = 0; i < valueBoxesToHighlight.Count; i++)
                                            {
                                                valueBoxesToHighlight[i].ShowAlarm(true);
                                            }
                                        }), null);

                            // Either a second 100 ms beep or a 100 ms sleep, as before.
                            if (defaultSoundNotAvaiable && alarmOn)
                                Console.Beep(3000, 100);
                            else
                                Thread.Sleep(100);

                            // Second flash off. No highlight is left on when the loop goes on.
                            this.Dispatcher.Invoke(
                                    new Action(
                                        () =>
                                        {
                                            if (chart != null)
                                            {
                                                chart.BeginUpdate();
                                                for (int i = 0; i < seriesToHighlight.Count; i++)
                                                {
                                                    if (seriesToHighlight[i] != null)
                                                        seriesToHighlight[i].RemoveHighlight();
                                                }
                                                chart.EndUpdate();
                                            }
                                            for (int i = 0; i < linesToHighlight.Count; i++)
                                            {
                                                if (linesToHighlight[i] != null)
                                                    linesToHighlight[i].UnhighlighLine();
                                            }
                                            for (int i = 0; i < valueBoxesToHighlight.Count; i++)
                                            {
                                                valueBoxesToHighlight[i].ShowAlarm(false);
                                            }
                                        }), null);

                            // The 2000 ms give the sound time to play before Stop cuts it off, and
                            // 1000 ms more follow. Counting the final 100 ms sleep, one alarm
                            // cycle sleeps 100 + 50 + 100 + 2000 + 1000 + 100 = 3350 ms, plus
                            // dispatch time, so an alarm that stays active repeats about every
                            // 3.35 s.
                            Thread.Sleep(2000);
                            simpleSound.Stop();
                            Thread.Sleep(1000);
                        }

                        // This wait runs on every pass, and it alone sets the polling rate when no
                        // alarm is active.
                        Thread.Sleep(100);
                    }
                }
                );

            // The loop never exits. Because the thread is a background thread, it does not keep
            // the process alive after the window closes.
            alarmsThread.IsBackground = true;
            alarmsThread.Start();
        }

        /// <summary>
        /// Lines are classified only by the ending of their Tag: "min" or "max" means Alarm and
        /// anything else means Limit. Tag must not be null, because ToString is called on it.
        /// </summary>
        private HorizontalLineType GetTypeOfHorizontalLine(ucHorizontalLine line)
        {
            string lineName = line.Tag.ToString();
            if (lineName.EndsWith("min"))
                return HorizontalLineType.Alarm;
            else
            if (lineName.EndsWith("max"))
                return HorizontalLineType.Alarm;
            else
                return HorizontalLineType.Limit;
        }

        /// <summary>
        /// Runs in two phases over canvasHorizontalLines. It first removes alarm lines whose alarm
        /// is gone or disabled, then adds or repositions the lines for enabled alarms on visible
        /// series. It returns early when channelList, chartViewSettings or chart is null.
        /// </summary>
        private void AddOrRefreshAlarmsLines()
        {
            if (ldData.channelList == null)
                return;

            if (this.ldData.chartViewSettings == null)
                return;

            if (chart == null)
                return;

            if (ldData == null)
                return;

            // A missing list is replaced by an empty one. With an empty list the pruning removes
            // every alarm line and no new lines are added.
            if (ldData.alarms == null)
            {
                this.ldData.alarms = new List<dmslib.AlarmSettingsType>();
            }

            // Children are walked from the end so that RemoveAt does not shift the ones still to
            // be checked. Limit lines are never removed here.
            if (canvasHorizontalLines.Children.Count > 0)
            {
                for (int i = canvasHorizontalLines.Children.Count - 1; i >= 0; i--)
                {
                    if (canvasHorizontalLines.Children[i] is ucHorizontalLine)
                    {
                        ucHorizontalLine line = canvasHorizontalLines.Children[i] as ucHorizontalLine;
                        if (GetTypeOfHorizontalLine(line) == HorizontalLineType.Alarm)
                        {
                            // A tag is matched first as an alarm's min line and then as its max
                            // line, so the line "Xmin" belongs to the alarm tagged "X". An alarm
                            // line that matches neither, or whose side is disabled, is removed.
                            int finded = ldData.alarms.FindIndex(x => x.tag + "min" == (string)line.Tag);
                            if (finded != -1)
                            {
                                if (!ldData.alarms[finded].minAlarmEnabled)
                                    canvasHorizontalLines.Children.RemoveAt(i);
                            }
                            else
                            {
                                finded = ldData.alarms.FindIndex(x => x.tag + "max" == (string)line.Tag);
                                if (finded != -1)
                                {
                                    if (!ldData.alarms[finded].maxAlarmEnabled)
                                        canvasHorizontalLines.Children.RemoveAt(i);
                                }
                                else
                                    canvasHorizontalLines.Children.RemoveAt(i);
                            }
                        }
                    }
                }
            }

            foreach (dmslib.AlarmSettingsType alarm in this.ldData.alarms)
            {
                // The alarm is linked to its channel by the same unitConnection plus channelName
                // tag. The index must also be below the series count, because series i is taken to
                // belong to channelList[i].
                int index = this.ldData.channelList.FindIndex(x => x.unitConnection + x.channelName == alarm.tag);
                if (index != -1 && index < chart.ViewXY.PointLineSeries.Count)
                {
                    dmslib.ChannelViewType channel = this.ldData.channelList[index];
                    LightningChartLib.WPF.Charting.SeriesXY.PointLineSeries series = chart.ViewXY.PointLineSeries[index];
                    // The line is measured against the Y axis that the channel's yAxisId selects,
                    // not against the first axis.
                    LightningChartLib.WPF.Charting.Axes.AxisY axisY = chart.ViewXY.YAxes[this.ldData.channelList[index].yAxisId];
                    // Pass 0 handles the min line and pass 1 the max line. Because && binds
                    // tighter than ||, the condition reads (i == 0 and min enabled) or (i == 1 and
                    // max enabled).
                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 0 && alarm.minAlarmEnabled || i == 1 && alarm.maxAlarmEnabled)
                        {
                            string name = "";
                            double value = 0;
                            string text = "";
                            if (i == 0)
                            {
                                name = alarm.tag + "min";
                                value = alarm.valueMin;
                                text = channel.channelNameUser + ". " + this.dictionary.Translate("Min") + ": ";
                            }
                            else
                            {
                                name = alarm.tag + "max";
                                value = alarm.valueMax;
                                text = channel.channelNameUser + ". " + this.dictionary.Translate("Max") + ": ";
                            }

                            bool alarmExist = false;

                            ucHorizontalLine findedUC = null;
                            // Looks for an existing alarm line with the same tag and gives it the
                            // current axisY, so it follows the channel's present axis.
                            foreach (object o in canvasHorizontalLines.Children)
                            {
                                if (o is ucHorizontalLine)
                                {
                                    findedUC = o as ucHorizontalLine;
                                    if (GetTypeOfHorizontalLine(findedUC) == HorizontalLineType.Alarm)
                                    {
                                        if ((string)findedUC.Tag == name)
                                        {
                                            findedUC.axisY = axisY;
                                            alarmExist = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (!alarmExist)
                            {
                                // A new line is created only for a visible series. It gets the
                                // series colour and the tag, and its move, close and position
                                // events are wired to this window's handlers.
                                if (series.Visible)
                                {
                                    findedUC = new ucHorizontalLine(this, this.dictionary, axisY, value);
                                    findedUC.Text = text;
                                    findedUC.SetLineColor = new System.Windows.Media.SolidColorBrush(series.LineStyle.Color);
                                    findedUC.Tag = name;
                                    canvasHorizontalLines.Children.Add(findedUC);
                                    findedUC.lineMoved += this.line_lineMoved;
                                    findedUC.clickCloseButton += this.line_clickCloseButton;
                                    findedUC.positionChanged += this.line_positionChanged;
                                    alarmExist = true;
                                }
                            }
                            else
                            {
                                // An existing line whose series is now hidden is taken off the
                                // canvas.
                                if (!series.Visible)
                                {
                                    canvasHorizontalLines.Children.Remove(findedUC);

                                }
                            }

                            if (alarmExist)
                            {
                                findedUC.Visibility = Visibility.Visible;
                                // The line control spans the width of the plot area and reaches 25
                                // units above it. Layout is applied only when the margins rect has
                                // a positive size, so a chart that has not been measured leaves
                                // the line where it is.
                                Rect rect = ((View2D)chart.ViewXY).GetMarginsRect(true);
                                if (rect.Width > 0 && rect.Height > 0)
                                {
                                    System.Windows.Controls.Canvas.SetTop(findedUC, rect.Top - 25);
                                    System.Windows.Controls.Canvas.SetLeft(findedUC, rect.Left);
                                    findedUC.Height = rect.Height + 25;
                                    findedUC.Width = rect.Width;
                                    // Places the line at the alarm's min or max value on the
                                    // chosen axis, then recolours it to match the series.
                                    findedUC.SetPosition(value, axisY);
                                    findedUC.SetLineColor = new System.Windows.Media.SolidColorBrush(series.LineStyle.Color);
                                    findedUC.SetBorderColor = new System.Windows.Media.SolidColorBrush(series.LineStyle.Color);

                                    // Theme 0 gives white text on black. Any other theme value
                                    // gives black text on white.
                                    if (ldData.colorTheme == 0)
                                    {
                                        findedUC.SetFontColor = System.Windows.Media.Brushes.White;
                                        findedUC.SetTextBackgroundColor = System.Windows.Media.Brushes.Black;
                                    }
                                    else
                                    {
                                        findedUC.SetFontColor = System.Windows.Media.Brushes.Black;
                                        findedUC.SetTextBackgroundColor = System.Windows.Media.Brushes.White;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Labels are refreshed once, after every alarm line has been added or repositioned.
            RefreshHorizontalLineLabels();
        }
    }
}
