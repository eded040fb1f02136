/*
 * Drives the digital (value-box) view of the main window and starts the chart view. Dropping a
 * dragged box either toggles its series or reorders ldData.channelList through MoveItemAfter,
 * which then rebuilds the views or moves only the box control. DigitalViewGetData runs an endless
 * background loop that reads each channel's newest row and passes it to RefreshValueBoxes; setting
 * digitalViewIsChanged makes the loop rebuild its connection and reset its read positions.
 * UpdateDigitalView applies labels, colors, alarms and sizes to the existing boxes and then saves
 * the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Views;
using LightningChartLib.WPF.Charting.Views.Axis3D;
using System.Threading;

using System.Xml.Serialization;
using dct;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Instruments;
using LightningChartLib.WPF.Charting.Annotations;
using Microsoft.Win32;

using print;
using System.Management;
using LightningChartLib.WPF.Charting.Series;
using WpfToolkit.Controls.Panels;
using dmslib;
using System.Windows.Controls.Primitives;
using Arction.WPF.Gauges;

using Xceed.Wpf.Toolkit.PropertyGrid.Commands;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Arction.WPF.Gauges.Indicators;
using LightningChartLib.WPF.Charting.Axes.FastLine;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Collections.Concurrent;

namespace DataViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Finishes a drag, which is active only while imageValueBox is visible. A release over the
        /// dragged box's own area toggles its series. That area is widened by half a box width on
        /// each side: a box at X=100 with width 80 accepts X between 60 and 220. Any other release
        /// position picks the box the dragged one should follow.
        /// </summary>
        private void svDigitalView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (imageValueBox == null) return;
            if (imageValueBox.Visibility!=Visibility.Visible) return;
            imageValueBox.Visibility = Visibility.Hidden;

            // The literal "null" means no box comes before the drop point; MoveItemAfter checks
            // for this string and then moves the item to the front.
            string beforeElementTag = "null";
            string beforeElementTag1 = "null";
            Point mousePos = Mouse.GetPosition(gdDigitalViewContent);

            //he press on the same box
            ucValueBox _ucValueBox = null;
            foreach(var obj in spDigitalView.Children)
            {
                if(obj is WrapPanel)
                {
                    WrapPanel wr=obj as WrapPanel;
                    for (int i = 0; i < wr.Children.Count; i++)
                    {
                        ucValueBox valueBox = wr.Children[i] as ucValueBox;
                        // Tag is typed object, so == compares references here rather than string
                        // contents; break leaves only the inner loop.
                        if (valueBox.Tag == imageValueBox.Tag) { _ucValueBox = valueBox; break; }
                    }                   
                }
            }
            if (_ucValueBox != null)
            {
                Point valueBoxPos = _ucValueBox.TranslatePoint(new Point(0, 0), gdDigitalViewContent);
                if (mousePos.X > (valueBoxPos.X - 0.5* _ucValueBox.Width) && mousePos.X < (valueBoxPos.X + 1.5 * _ucValueBox.Width) && mousePos.Y > valueBoxPos.Y && mousePos.Y < valueBoxPos.Y + _ucValueBox.Height)
                {
                    ToggleSerieFromValueBox(_ucValueBox);
                    return;
                }
            }
            //else
            foreach (var obj in spDigitalView.Children)
            {
                if (obj is WrapPanel)
                {
                    WrapPanel wr = obj as WrapPanel;
                    for (int i = 0; i < wr.Children.Count; i++)
                    {
                        // Position relative to the panel container                       
                        ucValueBox valueBox = wr.Children[i] as ucValueBox;
                        Point valueBoxPos = valueBox.TranslatePoint(new Point(0, 0), gdDigitalViewContent);

                        beforeElementTag1 = beforeElementTag;
                        // A box lying below the cursor, or on the cursor's row with its centre to
                        // the right of the cursor, is the first box after the drop point. The
                        // dragged item is therefore placed after the box before it
                        // (beforeElementTag1), or at the front when no box came before.
                        if (valueBoxPos.Y > mousePos.Y || (valueBoxPos.Y + valueBox.Height > mousePos.Y && valueBoxPos.X + valueBox.Width / 2 > mousePos.X))
                        { MoveItemAfter(beforeElementTag1, (string)imageValueBox.Tag); return; }

                        beforeElementTag = (string)valueBox.Tag;
                        // For the last box of a panel, a release below its top and right of its
                        // right edge places the item after that box. A release matching no box
                        // moves nothing.
                        if(i == wr.Children.Count-1)
                        {
                            if (mousePos.Y > valueBoxPos.Y && mousePos.X> valueBoxPos.X+valueBox.Width) { MoveItemAfter(beforeElementTag, (string)imageValueBox.Tag); return; }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Channels are matched by the tag unitConnection + channelName. The moved item is removed
        /// first, and its predecessor is then looked up in the shortened list. Example: moving A
        /// after C in A,B,C,D gives B,C,D; C is at index 1, so A is inserted at 2, giving B,C,A,D.
        /// An unknown or "null" predecessor puts the item at the front.
        /// </summary>
        private void MoveItemAfter(string elementBeforeTag, string elementTag)
        {
            
            List<ChannelViewType> _channelList = ldData.channelList;
            ChannelViewType itemToMove = null;
            int index = _channelList.FindIndex(x => x.unitConnection+x.channelName == elementTag);
            if (index == -1) return;
            itemToMove = _channelList[index];
            _channelList.RemoveAt(index);
            int indexOfElementBefore = -1;
            if (elementBeforeTag == "null") indexOfElementBefore = 0;
            else
            {
                indexOfElementBefore = _channelList.FindIndex(x => (x.unitConnection + x.channelName) == elementBeforeTag);
                if (indexOfElementBefore == -1) indexOfElementBefore = 0; else indexOfElementBefore = indexOfElementBefore + 1;
            }
            // A target index equal to the count means the predecessor was last, so the item is
            // appended.
            if (indexOfElementBefore >= _channelList.Count) _channelList.Add(itemToMove); else _channelList.Insert(indexOfElementBefore, itemToMove);
            // Each channel's orderIndex is rewritten to its new position and passed to
            // SelectingChannels.ChangeIdInChannel together with databaseList.
            for (int i = 0; i < _channelList.Count; i++)
            {                
                _channelList[i].orderIndex = i;
                SelectingChannels.ChangeIdInChannel(_channelList[i], i, databaseList);
            }

            // With labels shown or in chart view, the views are rebuilt from ldData. Otherwise the
            // existing box control is moved in place without a rebuild.
            if (ldData.digitalViewSettings.showLabels || dataViewerOption == Constants.CHARTVIEW) { if (dataViewerOption == Constants.CHARTVIEW) RunChartView(ldData);  RunDigitalView(ldData); }
            else
            {
                ucValueBox valueBoxToMove = null;
                foreach (var obj in spDigitalView.Children)
                {
                    if (obj is WrapPanel)
                    {
                        WrapPanel wr = obj as WrapPanel;
                        for (int i = 0; i < wr.Children.Count; i++)
                        {
                            ucValueBox valueBox = wr.Children[i] as ucValueBox;
                            if ((string)valueBox.Tag == elementTag) { valueBoxToMove = valueBox; break; }
                        }
                        // The control is detached from its panel before reinsertion, because a
                        // UIElement can have only one parent.
                        if (valueBoxToMove != null) wr.Children.Remove(valueBoxToMove);
                    }
                }
                if (valueBoxToMove != null)
                {
                    foreach (var obj in spDigitalView.Children)
                    {
                        if (obj is WrapPanel)
                        {
                            WrapPanel wr = obj as WrapPanel;
                            // Reinsertion uses the first WrapPanel. A "null" predecessor puts the
                            // box at index 0; a predecessor that is not the last child puts it
                            // right after that child; otherwise the box is appended.
                            if (elementBeforeTag == "null") { wr.Children.Insert(0, valueBoxToMove); return; }
                            else
                            {
                                for (int i = 0; i < wr.Children.Count; i++)
                                {
                                    ucValueBox valueBox = wr.Children[i] as ucValueBox;
                                    if (elementBeforeTag == (string)valueBox.Tag)
                                    {
                                        if (i < wr.Children.Count - 1)
                                        {
                                            wr.Children.Insert(i + 1, valueBoxToMove);
                                            return;
                                        }                                       
                                    }
                                }
                                wr.Children.Add(valueBoxToMove);
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Starts the polling thread for the given channels and does nothing for an empty list.
        /// previousIdList keeps one read position per channel in the same order as channels.
        /// </summary>
        private void DigitalViewGetData(List<ChannelViewType> channels)
        {
            if (channels.Count == 0) return;
            string currentServer = "";
            string connectionParameters = "";
            string connectionParametersTmp = "";
           
            digitalViewGetDataThread = new Thread(delegate ()
            {
                List<int> previousIdList = new List<int>(); previousIdList.Clear();

                for (int i = 0; i < channels.Count; i++) previousIdList.Add(0);
                
                while(true)
                {
                    try
                    {

                        int topId = -1;
                        List<List<DB.DataPoint>> data = null;
                        // digitalViewIsChanged is a shared flag cleared here. It zeroes the
                        // positions and derives the connection string from the first channel's
                        // serverIp.
                        if (digitalViewIsChanged)
                        {
                            digitalViewIsChanged = false;
                            previousIdList.Clear();
                            for (int i = 0; i < channels.Count; i++) previousIdList.Add(0);

                            currentServer = "archive";
                            connectionParameters = DB.GetConnectionString(channels[0].serverIp, mainData);
                            connectionParametersTmp = connectionParameters;

                            // A client whose current job has no stop time (stopJob still equals
                            // default DateTime) and whose first channel is on the primary server
                            // records primaryServer as the current server.
                            if (mainData.roleInSystem == RoleInSystem.Client.ToString())
                                if (databaseList[currentDbIndex].jobList[currentJobIndex].stopJob == new DateTime())
                                    if (channels[0].serverIp == primaryServer) currentServer = primaryServer;

                        }
                        // A connection string that differs from the last one used resets all read
                        // positions to zero.
                        if (connectionParameters != connectionParametersTmp)
                        {
                            connectionParametersTmp = connectionParameters;

                            previousIdList.Clear();
                            for (int i = 0; i < channels.Count; i++) previousIdList.Add(0);
                        }
                        // A new DB object is built on every pass from the current connection
                        // string.
                        DB db = new DB(connectionParameters, mainData);
    
                        // ReadTopIds returning false shows the connecting label for about one
                        // second and skips the data read.
                        if (ReadTopIds(db, channels, out List<int> topIdList))
                        {
                            topId = GetTheHighestValue(topIdList);
                            if (topId > 0)
                            {
                                bool topIdWasChanged = false;
                                for(int i=0;i< topIdList.Count;i++)
                                {
                                    // Each start position is one below the channel's top id,
                                    // clamped at 0, so only the newest row is requested. Example:
                                    // top ids [57, 0] give [56, 0].
                                    previousIdList[i] = topIdList[i]-1;
                                    if (previousIdList[i] < 0) previousIdList[i] = 0;
                                }
                                // A failed read adds a one-second pause before the refresh and the
                                // regular wait.
                                if (db.ReadDataAllChannelsIndependent(previousIdList, channels, showModifiedData,topId, out topIdWasChanged, out data))
                                {


                                }
                                else Thread.Sleep(1000);
                            }
                        }
                        else
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                lblConnectingToServer.Visibility = Visibility.Visible;
                            }));
                            Thread.Sleep(1000);
                            Dispatcher.Invoke(new Action(() =>
                            {
                                lblConnectingToServer.Visibility = Visibility.Hidden;
                            }));
                        }
                        // This runs on every pass, even after a failed read. In that case data is
                        // null, and topId is -1 when the top ids could not be read.
                        RefreshValueBoxes(data, previousIdList, topId);
                        Thread.Sleep(500);
                        // In quick job report mode for the digital view, the window closes after
                        // the first refresh.
                        if (quickJobReport && dataViewerOption == Constants.DIGITALVIEW) this.Dispatcher.Invoke(new Action(() => { this.Close();}));
                    }
                    catch { Thread.Sleep(500); }
                }
            });

            // As a background thread, the endless loop does not keep the process running once the
            // foreground threads end.
            digitalViewGetDataThread.IsBackground = true;
            digitalViewGetDataThread.Start();
        }
        /// <summary>
        /// Builds a single-row query for the channels from firstIndexInGroup to lastIndexInGroup
        /// inclusive, using the first channel's table. Example for T1 and T2: select top 1
        /// Id,DateTime,[T1],[T2] from [db].dbo.[table] order by id desc.
        /// </summary>
        private string GetDVQuery(List<ChannelViewType> channels, string databaseName, int firstIndexInGroup, int lastIndexInGroup)
        {
            string sqlCmd = "";
            string channelList = "";
            for (int i = firstIndexInGroup; i <= lastIndexInGroup; i++) channelList = channelList + string.Format(",[{0}]", EscapeIdentifier(channels[i].channelName));
            string dataTableName = DB.GetDataTableName(channels[firstIndexInGroup].identifier, channels[firstIndexInGroup].unitConnection);
            sqlCmd = string.Format("select top 1 Id,DateTime{0} from [{1}].dbo.[{2}] order by id desc", channelList, EscapeIdentifier(databaseName), EscapeIdentifier(dataTableName));
            return sqlCmd;
        }
        /// <summary>
        /// Doubles each closing bracket so a name stays one bracketed identifier in T-SQL, e.g. a]b
        /// becomes a]]b; null is returned unchanged.
        /// </summary>
        private static string EscapeIdentifier(string identifier)
        {
            return identifier == null ? identifier : identifier.Replace("]", "]]");
        }
        /// <summary>
        /// Only sets the flag; boxes pick it up on the next UpdateDigitalView.
        /// </summary>
        public void SetGaugeMode(bool on)
        {
            gaugeMode = on;
        }
        /// <summary>
        /// Does nothing before any view content exists. The window title reads the first channel's
        /// jobName, so channelList must not be empty. The title height is 1.4 times the font size,
        /// e.g. 20 gives 28.
        /// </summary>
        public void UpdateDigitalView(LDData _ldData)
        {
            if (spDigitalView.Children.Count == 0) return;
            List<ChannelViewType > _channelList= _ldData.channelList;
            DigitalViewSettingsType _digitalView = _ldData.digitalViewSettings;
            Title = _ldData.WindowTitle + " - " + _ldData.channelList[0].jobName;
            lblTitle.Content = _ldData.WindowTitle;
            lblTitle.Height = (int)((double)_ldData.titleFontSize * 1.4);
            lblTitle.Foreground = new SolidColorBrush(_ldData.titleColor);
            lblTitle.FontSize = _ldData.titleFontSize;
            

            if (_ldData.showTitle) lblTitle.Visibility = Visibility.Visible;
            else { lblTitle.Visibility = Visibility.Hidden; }
            SetBackgroundStyle();
            if (_digitalView.showLabels)
                lblCurrentDataTime.Visibility = Visibility.Visible;
            else { lblCurrentDataTime.Visibility = Visibility.Hidden; }
            lblCurrentDataTime.FontSize = _digitalView.labelsFontSize;
            lblCurrentDataTime.Foreground = new SolidColorBrush(_digitalView.labelsColor);

            int valueBoxI = 0;
            // StackPanel children hold the time labels and WrapPanel children hold the value
            // boxes.
            foreach (var obj in spDigitalView.Children)
            {
                if (obj is StackPanel)
                {
                    StackPanel sp = obj as StackPanel;
                    int fontSize = _digitalView.labelsFontSize;
                    foreach (var obj2 in sp.Children)
                    {
                        if (obj2 is System.Windows.Controls.Label)
                        {
                            System.Windows.Controls.Label lb = obj2 as System.Windows.Controls.Label;
                            lb.FontSize = fontSize;
                            lb.Foreground = new SolidColorBrush(_digitalView.labelsColor);
                        }
                        // Each following label is 4 points smaller, e.g. 24, 20, 16.
                        fontSize -= 4;
                    }
                    if (_digitalView.showLabels)
                        sp.Visibility = Visibility.Visible;
                    else sp.Visibility = Visibility.Hidden;
                }
                DataExportOptionsType dataExportOptionsType = new DataExportOptionsType(mainData);
                if (obj is WrapPanel)
                {
                    WrapPanel wr = obj as WrapPanel;
                    // In chart view, a DigitalViewStyle above 1 stacks the boxes vertically;
                    // otherwise they run horizontally.
                    if (dataViewerOption == Constants.CHARTVIEW)
                    {
                        if (_ldData.chartViewSettings.DigitalViewStyle > 1) wr.Orientation = System.Windows.Controls.Orientation.Vertical;
                        else wr.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    }
                    for (int i = 0; i < wr.Children.Count; i++)
                    {
                        ucValueBox valueBox = wr.Children[i] as ucValueBox;
                        valueBox.ValueDecimals(dataExportOptionsType.DigitsPrograms);
                        if (dataViewerOption == Constants.CHARTVIEW)
                        {
                            if (ldData.chartViewSettings != null)
                            {
                                if (ldData.chartViewSettings.series != null)
                                {
                                    // In chart view, colors come from the series at the same
                                    // position. valueBoxI counts boxes across all panels, and
                                    // boxes beyond the series count keep their color.
                                    if (valueBoxI < ldData.chartViewSettings.series.Count)
                                    {

                                        valueBox.ChannelColor(new SolidColorBrush(ldData.chartViewSettings.series[valueBoxI].lineColor));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In the digital view, the color comes from the valueBoxes entry whose
                            // tag matches the box, so every box needs such an entry.
                            int indexValBox = _digitalView.valueBoxes.FindIndex(x => x.tag == (string)valueBox.Tag);
                            valueBox.ChannelColor(new SolidColorBrush(System.Windows.Media.Color.FromArgb(_digitalView.valueBoxes[indexValBox].backgroundColor.A, _digitalView.valueBoxes[indexValBox].backgroundColor.R, _digitalView.valueBoxes[indexValBox].backgroundColor.G, _digitalView.valueBoxes[indexValBox].backgroundColor.B)));
                        }
                        if(_ldData.alarms!=null)
                        {
                            int index = _ldData.alarms.FindIndex(x => x.tag == ((string)valueBox.Tag));
                            if(index!= -1)
                            {
                                valueBox.AlarmSettings(_ldData.alarms[index]);
                            }
                        }
                        valueBoxI++;
                        bool differentServers = false;
                        string previousServerIp = "";
                        // Set when some channel's unitConnection differs from the one before it;
                        // comparison is skipped while the earlier value is blank. The result is
                        // the same for every box.
                        foreach (var chl in _ldData.channelList)
                        {
                            if (!string.IsNullOrWhiteSpace(previousServerIp) && chl.unitConnection != previousServerIp) { differentServers = true; break; }
                            previousServerIp = chl.unitConnection;
                        }
                        if (!gaugeMode)
                        {
                            // Sizes below 1 are raised to 1 and written back into the settings
                            // that SaveSettings persists at the end.
                            if (_ldData.digitalViewSettings.boxSize < 1) _ldData.digitalViewSettings.boxSize = 1;

                            valueBox.InitOrRefreshBox(_ldData.digitalViewSettings.boxSize, gaugeMode, _ldData.digitalViewSettings.boxStyle, differentServers);
                        }
                        else
                        {
                            if (_ldData.digitalViewSettings.gaugeSize < 1) _ldData.digitalViewSettings.gaugeSize = 1;

                            valueBox.InitOrRefreshBox(_ldData.digitalViewSettings.gaugeSize, gaugeMode, _ldData.digitalViewSettings.boxStyle, differentServers);
                        }
                    }
                }
            }

            SaveSettings();
        }
        /// <summary>
        /// SoundPlayer.Load reads the file synchronously before Play starts playback
        /// asynchronously.
        /// </summary>
        private void PlaySound(string path)
        {
            System.Media.SoundPlayer player = new System.Media.SoundPlayer();
            player.SoundLocation = path;
            player.Load();
            player.Play();
        }
        /// <summary>
        /// Sets up the chart view for the loaded layout. An invalid event logger status disables
        /// its menu and hides all event categories. Roles other than primary server cannot add
        /// events.
        /// </summary>
        public void RunChartView(LDData _ldData)
        {
            if (_ldData == null) return;
            if (!elStatus.valid) { cmEventLogger.IsEnabled = false; ldData.eventLoggerSettings.HideEvents = true; ldData.eventLoggerSettings.HideInfo = true; ldData.eventLoggerSettings.HideWarnings = true; ldData.eventLoggerSettings.HideAlarms = true; }


            eventList.Clear();
            if (mainData.roleInSystem != RoleInSystem.PrimaryServer.ToString()) cmAddEvent.IsEnabled = false;


            bool showDemoMessage = false;
            // Without a valid license, all channels after the first are removed from
            // ldData.channelList and the demo message is shown once.
            if (!licStatus.valid)
            {
                while (ldData.channelList.Count > 1) { ldData.channelList.RemoveAt(1); showDemoMessage = true; }
                
            }

            if (showDemoMessage) System.Windows.MessageBox.Show(dictionary.Translate("RemovedSomeChannelsBecauseOfDemoMode"), dictionary.Translate("DemoMode"));


            List<ChannelViewType> _channelList = _ldData.channelList;
            if (_channelList == null) return;
            if (_channelList.Count == 0) return;

            chartIsChanged = true;

            // The chart is initialised before UpdateChart and UpdateLegend configure it.
            ChartInit(_channelList);

            UpdateChart(ldData, true);
            UpdateLegend(ldData, chart);
            // The data thread and the alarm sound are started only if no thread exists yet, so
            // repeated calls reuse the running ones.
            if (chartGetDataThread == null) ChartStartGettingData(_channelList);
            if(alarmsThread==null)
            {
                
                AlarmSound();
            }
        }

    }
}
