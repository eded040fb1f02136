/*
 * Pulls recorded channel data from a database and shows it two ways: as live or replayed chart
 * series, and as a filtered, read-only data table. For the chart, one background thread loops
 * forever. It reads each channel's newest record id, fetches records past the per-channel progress
 * held in startIds, and adds them to the chart series on the UI thread, keeping the axis ranges in
 * currentAxesState. The flags chartIsChanged, replayEnabled and replayStart are read on every
 * pass, and setting chartIsChanged starts the chart over from an empty state. For the table,
 * CreateDataTable picks record ids by time window and filter, reads them in batches of ten on a
 * task and adds rows through the dispatcher, and RunDataTableView waits for that task before
 * signalling over a named pipe. Helper methods convert between DateTime and X-axis values using a
 * duration-mode offset, build SQL text, and sort table columns numerically.
 */
using dct;
using dmslib;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Tools;
using LightningChartLib.WPF.Charting.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml.Serialization;
using static dmslib.Constants;
using static dmslib.FilterRecordTypeEnum;
using static dmslib.FunctionKeySettingsType;
using static dmslib.SpecialEventAnnotationType;
using static DataViewer.MyChartGrid;
using static DataViewer.MyGlobals;
using Point = System.Windows.Point;

namespace DataViewer
{
    public partial class MainWindow : Window
    {
        private void ChartStartGettingData(List<ChannelViewType> channels)
        {
            // An empty list returns at once, which keeps the later uses of channels[0] in range.
            if (channels.Count == 0) return;
            AxisX timeAxis = new AxisX();
            timeAxis.DateOriginYear = chart.ViewXY.XAxes[0].DateOriginYear;
            string currentServer = "", connectionParameters = "", connectionParametersTmp = "";
            chartGetDataThread = new Thread(() => {
                bool chartLoaded = false;
                // The chart's IsLoaded may only be read on the UI thread, so the worker polls it
                // through the dispatcher every 10 ms until the chart is ready.
                while (!chartLoaded)
                {
                    this.Dispatcher.Invoke(() => {
                        chartLoaded = chart.IsLoaded;
                    });
                    Thread.Sleep(10);
                }
                // startIds has one entry per channel, in the same order as channels and as the
                // chart's PointLineSeries; the highest entry is read back as lastId, the record id
                // the chart has reached.
                List<int> startIds = new List<int>();
                startIds.Clear();
                for (int i = 0; i < channels.Count; i++)
                {
                    startIds.Add(0);
                }
                // Set once every channel has reported an id; it lets a later pass that finds a
                // channel at -1 clear the chart exactly once.
                bool thehighestIdwasMinusOne = false;
                // False after a chart change, so the first idle pass refreshes events, alarm lines
                // and horizontal lines whatever the current second is.
                bool breakLoop = false;
                // The loop has no exit; the thread is a background thread, so it ends with the
                // process, or when a quick job report closes the window.
                while (true)
                {
                    try
                    {
                        int lastId = -1;
                        int thehighestId = -1;


                        // chartIsChanged is consumed here: the flag is reset first, then the
                        // series and ranges are cleared and the connection string is rebuilt from
                        // the first channel's server.
                        if (chartIsChanged)
                        {
                            chartIsChanged = false;
                            breakLoop = false;
                            rescalingMode = RescalingMode.All;
                            ClearChartAndData(channels, startIds);

                            currentServer = "archive";
                            connectionParameters = DB.GetConnectionString(channels[0].serverIp, mainData);
                            // Keeping the copy equal to the new string stops the check below from
                            // clearing the freshly reset chart a second time.
                            connectionParametersTmp = connectionParameters;
                            if (mainData.roleInSystem == RoleInSystem.Client.ToString())
                            {
                                if (databaseList[currentDbIndex].jobList[currentJobIndex].stopJob == default(DateTime))// indicator that job is ongoing
                                {
                                    if (channels[0].serverIp == primaryServer) //switch to  primary server (ip)
                                    {
                                        currentServer = primaryServer;
                                    }
                                }
                            }
                        }
                        // Plotted data is thrown away whenever the connection string differs from
                        // the one the current data came from.
                        if (connectionParameters != connectionParametersTmp)
                        {
                            connectionParametersTmp = connectionParameters;
                            ClearChartAndData(channels, startIds);
                        }

                        DB db = new DB(connectionParameters, mainData);
                        // When the top ids can't be read, the else branch shows the connecting
                        // label for a second and the pass goes on with thehighestId and lastId
                        // both at -1.
                        if (ReadTopIds(db, channels, out List<int> topIds))
                        {
                            // The newest record id over all channels; -1 when every channel
                            // reports -1 or the list is empty.
                            thehighestId = GetTheHighestValue(topIds);

                            // A highest id of -1 means no channel has records, so everything
                            // plotted is cleared.
                            if (thehighestId == -1)
                            {
                                ClearChartAndData(channels, startIds);
                            }
                            else
                            {
                                // The flag stays true only when no channel reports -1. Once every
                                // channel has reported an id, a later pass where any channel is at
                                // -1 clears the chart and resets the memory, so the clear isn't
                                // repeated until all channels report again.
                                bool zeroOrMinusOne = true;
                                foreach (int i in topIds)
                                {
                                    if (i == -1)
                                    {
                                        zeroOrMinusOne = false;
                                        break;
                                    }
                                }
                                if (zeroOrMinusOne) thehighestIdwasMinusOne = true;
                                else
                                    if (thehighestIdwasMinusOne)
                                {
                                    ClearChartAndData(channels, startIds);
                                    thehighestIdwasMinusOne = false;
                                }
                            }
                            // lastId is how far the chart has read: the highest start id over all
                            // channels.
                            lastId = GetTheHighestValue(startIds);


                            // recordCount is passed to the read as lastId plus a step; the default
                            // of 100 is not used, because no read happens when thehighestId is 0
                            // or less.
                            int recordCount = 100;
                            List<List<DB.DataPoint>> data = null;
                            if (thehighestId > 0)
                            {
                                if (!replayEnabled)
                                {
                                    // Live mode steps by a twentieth of the newest id, at least
                                    // 1000. For example, thehighestId 50000 gives a step of 2500,
                                    // so recordCount is lastId + 2500; thehighestId 8000 gives
                                    // 400, which is raised to 1000.
                                    int x = thehighestId / 20;
                                    if (x < 1000)
                                        x = 1000;
                                    recordCount = lastId + x;
                                }
                                else
                                {
                                    // While a replay runs, the step is replaySpeed with a floor of
                                    // 10 (speed 4 gives lastId + 10, speed 50 gives lastId + 50).
                                    // While a replay is paused, lastId itself is passed.
                                    if (replayStart)
                                    {
                                        if (replaySpeed < 10)
                                            recordCount = lastId + 10;
                                        else
                                            recordCount = lastId + replaySpeed;
                                    }
                                    else
                                        recordCount = lastId;
                                }

                                bool dataRead = false;
                                // A failed read waits a second before the next pass; a successful
                                // read that returned nothing (dataRead false) leaves the chart
                                // untouched.
                                if (db.ReadDataAllChannelsIndependent(startIds, channels, showModifiedData, recordCount, out dataRead, out data))
                                {

                                    if (dataRead)
                                    {
                                        // All series and axis-state changes run synchronously on
                                        // the UI thread. An exception thrown here comes back
                                        // through Invoke to the catch at the end of the loop,
                                        // which then skips EndUpdate.
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            if (chart == null) return;
                                            if (chart.ViewXY == null) return;
                                            if (chart.ViewXY.PointLineSeries == null) return;
                                            // BeginUpdate and EndUpdate batch every point and axis
                                            // change of this pass into one redraw.
                                            chart.BeginUpdate();


                                            bool setZoomToFitFirstPoints = false;

                                            int chartSeriesCount = chart.ViewXY.PointLineSeries.Count;
                                            // data[seriesId] is indexed by series, so data must
                                            // hold at least one list per series, in channel order.
                                            for (int seriesId = 0; seriesId < chartSeriesCount; seriesId++)
                                            {
                                                if (data[seriesId].Count > 0)
                                                {
                                                    SeriesPoint[] seriesPointList = new SeriesPoint[data[seriesId].Count];
                                                    for (int j = 0; j < data[seriesId].Count; j++)
                                                    {
                                                        // For a channel that is not yet initiated, its first
                                                        // point sets the duration-mode offset to that
                                                        // point's raw axis value. Because X is computed
                                                        // after this, with the offset subtracted, the first
                                                        // point lands at 0 in duration mode, or at minus
                                                        // startPointOffset when a start point is set. For
                                                        // example, a raw value of 1000 gives offset 1000 and
                                                        // X 0.
                                                        if (!currentAxesState.channelsMinMax[seriesId].Initiated)
                                                        {
                                                            ldData.chartViewSettings.axisX.durationModeOffset = chart.ViewXY.XAxes[0].DateTimeToAxisValue(data[seriesId][j].dateTime);
                                                        }

                                                        seriesPointList[j].Tag = data[seriesId][j].recordId;
                                                        seriesPointList[j].X = DateTimeToAxisValue(data[seriesId][j].dateTime, GetXAxisOffset());
                                                        seriesPointList[j].Y = data[seriesId][j].value;

                                                        // The first point of a channel seeds the X range as
                                                        // [X, X+1], so the range has a width, and seeds the
                                                        // channel's range and its Y axis range to Y. It also
                                                        // asks for a zoom-to-fit after the batch.
                                                        if (!currentAxesState.channelsMinMax[seriesId].Initiated)
                                                        {
                                                            currentAxesState.XMin = seriesPointList[j].X;
                                                            currentAxesState.XMax = seriesPointList[j].X + 1;

                                                            currentAxesState.channelsMinMax[seriesId].Min = seriesPointList[j].Y;
                                                            currentAxesState.channelsMinMax[seriesId].Max = seriesPointList[j].Y;

                                                            currentAxesState.YAxes[channels[seriesId].yAxisId].Min = seriesPointList[j].Y;
                                                            currentAxesState.YAxes[channels[seriesId].yAxisId].Max = seriesPointList[j].Y;


                                                            setZoomToFitFirstPoints = true;
                                                        }
                                                        else
                                                        {
                                                            // Later points only push XMax and the channel's own
                                                            // min and max outward; XMin and the Y axis ranges
                                                            // are not changed here.
                                                            if (seriesPointList[j].X > currentAxesState.XMax)
                                                                currentAxesState.XMax = seriesPointList[j].X;

                                                            if (seriesPointList[j].Y < currentAxesState.channelsMinMax[seriesId].Min)
                                                                currentAxesState.channelsMinMax[seriesId].Min = seriesPointList[j].Y;
                                                            if (seriesPointList[j].Y > currentAxesState.channelsMinMax[seriesId].Max)
                                                                currentAxesState.channelsMinMax[seriesId].Max = seriesPointList[j].Y;
                                                        }

                                                        // Initiated is set after the first point, so only a
                                                        // channel's first point after a clear seeds the
                                                        // ranges.
                                                        if (!currentAxesState.channelsMinMax[seriesId].Initiated)
                                                        {
                                                            currentAxesState.channelsMinMax[seriesId].Initiated = true;
                                                        }


                                                    }
                                                    chart.ViewXY.PointLineSeries[seriesId].AddPoints(seriesPointList, false);
                                                }
                                            }

                                            // After the first points of a channel arrive, the view
                                            // is zoomed to fit with the mode set to InFunction,
                                            // then set back to All for a forced rescale.
                                            if (setZoomToFitFirstPoints)
                                            {
                                                rescalingMode = RescalingMode.InFunction;
                                                chart.ViewXY.ZoomToFit();
                                                rescalingMode = RescalingMode.All;
                                                RescaleAxes(true);
                                            }

                                            // Recomputed after the read, so any progress the read
                                            // recorded in startIds is counted in lastId.
                                            lastId = GetTheHighestValue(startIds);
                                            // Unless the chart is at the newest id or one behind
                                            // it, the axes are fully rescaled. For example, with
                                            // lastId 500, thehighestId 700 means it is still
                                            // catching up and forces a full rescale, while 499 or
                                            // 500 takes the lighter RescaleAxes(false).
                                            if (thehighestId < lastId - 1 || thehighestId > lastId)
                                            {
                                                rescalingMode = RescalingMode.All;
                                                RescaleAxes(true);
                                            }
                                            else
                                            {
                                                RescaleAxes(false);
                                            }
                                            chart.IsEnabled = true;
                                            chart.EndUpdate();
                                        }));
                                    }
                                }
                                else
                                {
                                    Thread.Sleep(1000);
                                }
                            }

                            // With a digital view style, the value boxes are refreshed on every
                            // pass; otherwise they are refreshed only once the chart has caught
                            // up. data may be null here, which RefreshValueBoxes shows as invalid
                            // values.
                            if (ldData.chartViewSettings.DigitalViewStyle > 0)
                            {
                                RefreshValueBoxes(data, startIds, thehighestId);
                            }
                            else
                            {
                                if (thehighestId == lastId)
                                    RefreshValueBoxes(data, startIds, thehighestId);
                            }

                        }
                        else
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                lblConnectingToServer.Visibility = Visibility.Visible;
                            }));
                            Thread.Sleep(1000);
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                lblConnectingToServer.Visibility = Visibility.Collapsed;
                            }));
                        }




                        // In live mode, when the chart has caught up or there is no data, the pass
                        // idles for 500 ms, and events are refreshed on even seconds (or on the
                        // first idle pass after a change). Alarm and horizontal lines are left
                        // alone while the left mouse button is down. While still catching up, the
                        // pass waits only 1 ms.
                        if (!replayEnabled)
                        {
                            if (thehighestId == lastId || thehighestId == -1)
                            {
                                DateTime dt = DateTime.Now;

                                if (dt.Second % 2 == 0 || !breakLoop)
                                {
                                    ShowOrHideEvents();
                                    breakLoop = true;
                                    if (Mouse.LeftButton != MouseButtonState.Pressed)
                                    {
                                        AddOrRefreshAlarmsLines();
                                        AddRefreshOrRemoveHorizontalLines();
                                    }
                                }
                                Thread.Sleep(500);
                            }
                            else
                                Thread.Sleep(1);
                        }
                        else
                        {
                            // A paused replay refreshes events once, then blocks in 100 ms steps
                            // until the replay resumes or is turned off.
                            if (replayEnabled && !replayStart)
                                ShowOrHideEvents();

                            while (replayEnabled && !replayStart)
                            {
                                Thread.Sleep(100);
                            }
                            Thread.Sleep(100);
                        }

                        // quickjobreport poistetaan ikkuna heti kun saavutetaan loppu
                        if (quickJobReport)
                        {
                            // The check also holds after a failed top-id read, because both values
                            // are then still -1.
                            if (thehighestId == lastId)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    Close();
                                }));
                            }
                        }



                    }
                    catch
                    {
                        // Any exception in the pass is swallowed; the loop retries after 500 ms
                        // with startIds and the axis state as they were.
                        Thread.Sleep(500);
                    }
                } // while
            });
            // A background thread does not keep the process alive after the window's process ends.
            chartGetDataThread.IsBackground = true;
            chartGetDataThread.Start();
        }

        /// <summary>
        /// Called from the worker thread; it only queues RefreshEvents or RemoveEvents on the UI
        /// thread with BeginInvoke, so it does not wait for them to run.
        /// </summary>
        private void ShowOrHideEvents()
        {
            // While an event is being edited, the shown events are left exactly as they are.
            if (editingEvent)
                return;

            if (ldData == null)
                return;
            if (ldData.chartViewSettings == null)
                return;

            if (chart == null)
                return;
            // Exceptions thrown while reading the settings or the job list, for example an index
            // out of range, are swallowed, and no event change is queued.
            try
            {
                if (ldData.eventLoggerSettings.ShowEvents)
                {
                    EventLogger el = new EventLogger(databaseList[currentDbIndex].jobList[currentJobIndex].identifier, mainData, databaseList[currentDbIndex].ip);
                    this.Dispatcher.BeginInvoke((System.Action)(() =>
                    {
                        RefreshEvents();
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke((System.Action)(() =>
                    {
                        RemoveEvents();
                    }));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread. channelIndex counts value boxes across every
        /// WrapPanel in the order they appear, so the boxes must be laid out in the same order as
        /// the channels in data and startIds.
        /// </summary>
        private void RefreshValueBoxes(List<List<DB.DataPoint>> data, List<int> startIds, int theHighestId)
        {
            int channelIndex = 0;
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (spDigitalView != null)
                {
                    foreach (var item in spDigitalView.Children)
                    {
                        if (item != null)
                        {
                            if (item is WrapPanel)
                            {
                                WrapPanel wrapPanel = item as WrapPanel;
                                foreach (var piXbox in wrapPanel.Children)
                                {
                                    ucValueBox valueBox = piXbox as ucValueBox;
                                    // With no data, or no records in any channel, every box is
                                    // marked invalid and keeps its shown value.
                                    if (data == null || theHighestId == -1)
                                    {
                                        valueBox.ValueIsValid = false;
                                    }
                                    else
                                    {
                                        if (channelIndex < data.Count)
                                        {
                                            if (!replayEnabled)
                                            {
                                                // In live mode, a channel's value is stale when its
                                                // start id is -1 or more than one behind the newest
                                                // id. For example, with thehighestId 500, a start id
                                                // of 499 is valid and 498 is invalid. During a
                                                // replay, values are always marked valid.
                                                if (startIds[channelIndex] == -1 || startIds[channelIndex] < theHighestId - 1)
                                                    valueBox.ValueIsValid = false;
                                                else
                                                    valueBox.ValueIsValid = true;
                                            }
                                            else
                                            {
                                                valueBox.ValueIsValid = true;
                                            }
                                            // Each box shows the last value of this batch; a
                                            // channel with an empty batch keeps its previous
                                            // value.
                                            if (data[channelIndex].Count > 0)
                                            {
                                                valueBox.SetValue(data[channelIndex].Last().value);
                                            }
                                        }
                                    }
                                    // The index advances for every box, even past the end of data,
                                    // so every box after the last channel is skipped by the range
                                    // check above.
                                    channelIndex++;
                                }
                            }
                        }
                    }
                }
            }));

        }

        /// <summary>
        /// Returns the maximum, with -1 as the floor: an empty list, or one holding only -1 or
        /// lower values, returns -1. For example, [0, 37, 12] returns 37.
        /// </summary>
        private int GetTheHighestValue(List<int> ids)
        {
            int theHighestValue = -1;
            for (int i = 0; i < ids.Count; i++)
            {
                if (ids[i] > theHighestValue)
                    theHighestValue = ids[i];
            }
            return theHighestValue;
        }

        /// <summary>
        /// Series are cleared synchronously on the UI thread. The per-channel state is then reset
        /// on the calling thread, so the next points seen for each channel seed the ranges again.
        /// </summary>
        private void ClearChartAndData(List<ChannelViewType> channels, List<int> startIds)
        {
            chart.Dispatcher.Invoke(new Action(() =>
            {
                if (chart != null)
                {
                    if (chart.ViewXY != null)
                    {
                        if (chart.ViewXY.PointLineSeries != null)
                        {
                            foreach (var item in chart.ViewXY.PointLineSeries)
                            {
                                if (item != null)
                                    item.Clear();
                            }
                        }
                    }
                }
            }));




            // Start ids go back to 0, and every range goes to -1 with Initiated false, which makes
            // the chart loop treat each channel's next point as its first.
            startIds.Clear();
            for (int i = 0; i < channels.Count; i++)
            {
                startIds.Add(0);
                currentAxesState.YAxes[channels[i].yAxisId].Min = -1;
                currentAxesState.YAxes[channels[i].yAxisId].Max = -1;
                currentAxesState.channelsMinMax[i].Min = -1;
                currentAxesState.channelsMinMax[i].Max = -1;
                currentAxesState.channelsMinMax[i].Initiated = false;
            }

            // Every annotated event is removed from the chart; the event log keeps them.
            if (eventListWithAnnotations != null)
            {
                // A copy is iterated, so RemoveEvent may change eventListWithAnnotations without
                // breaking the loop.
                foreach (var item in eventListWithAnnotations.ToList())
                {
                    RemoveEvent(item);
                }
            }
        }

        /// <summary>
        /// A default JobEnd means no end time is set, so the top ids are read without a time limit;
        /// otherwise the read is limited by JobEnd.
        /// </summary>
        private bool ReadTopIds(DB db, List<ChannelViewType> channels, out List<int> topIds)
        {
            if (JobEnd == default(DateTime))
                return db.TryReadTopIdsAllChannels(channels, out topIds);
            else
                return db.TryReadTopIdsAllChannels(channels, JobEnd, out topIds);
        }

        /// <summary>
        /// The offset is 0 unless duration mode is on; then it is durationModeOffset, plus
        /// startPointOffset when a start point is set. For example, 1000 and 30 give 1030.
        /// </summary>
        public double GetXAxisOffset()
        {
            double offset = 0;
            if (ldData.chartViewSettings.axisX.durationMode)
            {
                offset += ldData.chartViewSettings.axisX.durationModeOffset;
                if (ldData.chartViewSettings.axisX.startPoint)
                    offset += ldData.chartViewSettings.axisX.startPointOffset;
            }
            return offset;
        }

        /// <summary>
        /// The inverse of DateTimeToAxisValue for the same offset: the offset is added back before
        /// the axis converts the value to a time.
        /// </summary>
        public DateTime AxisValueToDateTime(double axisValue, double offset)
        {
            return chart.ViewXY.XAxes[0].AxisValueToDateTime(axisValue + offset);
        }

        /// <summary>
        /// Chart X values are axis values with the offset subtracted. With offset 1000, a time
        /// whose raw axis value is 1250 is plotted at 250.
        /// </summary>
        public double DateTimeToAxisValue(DateTime dateTime, double offset)
        {
            return chart.ViewXY.XAxes[0].DateTimeToAxisValue(dateTime) - offset;
        }

        /// <summary>
        /// Moves a real time back by the offset in axis units, giving the time that matches its
        /// plotted position; ZeroBasedDateTimeToRealDateTime undoes it with the same offset.
        /// </summary>
        public DateTime RealDateTimeToZeroBasedDateTime(DateTime realDateTime, double offset)
        {
            return chart.ViewXY.XAxes[0].AxisValueToDateTime(chart.ViewXY.XAxes[0].DateTimeToAxisValue(realDateTime) - offset);
        }

        public DateTime ZeroBasedDateTimeToRealDateTime(DateTime zeroBasedDateTime, double offset)
        {
            return chart.ViewXY.XAxes[0].AxisValueToDateTime(chart.ViewXY.XAxes[0].DateTimeToAxisValue(zeroBasedDateTime) + offset);
        }



        /// <summary>
        /// Builds a query for the first count rows after startDt from the first channel's data
        /// table, with a raw column and a "_1" column for each channel in the group. A "]" in a
        /// name is doubled so it stays inside the bracketed identifier; for example, channel a]b
        /// gives [a]]b],[a]]b_1].
        /// </summary>
        private string GetCVQuery(List<ChannelViewType> channels, int firstIndexInGroup, int lastIndexInGroup, DateTime startDt, int count)
        {
            string returnStr = "";
            string colNames = "";
            for (int i = firstIndexInGroup; i <= lastIndexInGroup; i++)
                colNames += string.Format(",[{0}],[{1}]", channels[i].channelName.Replace("]", "]]"), (channels[i].channelName + "_1").Replace("]", "]]"));
            string dtName = DB.GetDataTableName(channels[firstIndexInGroup].identifier, channels[firstIndexInGroup].unitConnection);
            returnStr = string.Format("select top {0} Id,DateTime{1} from [{2}] where DateTime > '{3}' order by Id", count, colNames, dtName.Replace("]", "]]"), DateTimeFunction.ConvertToSqlFormat(startDt));
            return returnStr;
        }

        /// <summary>
        /// Builds a query that reads the Id and DateTime of the row with the highest Id in the
        /// first channel's data table.
        /// </summary>
        private string GetCVQueryTop1(List<ChannelViewType> channels, int firstIndexInGroup)
        {
            string returnStr = "";
            string dtName = DB.GetDataTableName(channels[firstIndexInGroup].identifier, channels[firstIndexInGroup].unitConnection);
            returnStr = string.Format("select top 1 Id,DateTime from [{0}] order by Id desc", dtName.Replace("]", "]]"));
            return returnStr;
        }

        /// <summary>
        /// The controls are initialised and their change handlers attached only on the first run,
        /// when they are still unset. Values are assigned before the handler is attached, so the
        /// initial assignment does not fire the handlers, and later runs don't attach them twice.
        /// </summary>
        private void RunDataTableView()
        {
            if (ldData.channelList.Count == 0)
                return;

            SetBackgroundStyle();
            UpdateTitle();

            if (ldData.dataTableViewSettings == null)
            {
                ldData.dataTableViewSettings = new DataTableViewSettings();
                // New settings start from the default filter indexes, which the combo boxes below
                // check against their item counts.
                ldData.dataTableViewSettings.recordPeriodFilterIndex = defaultRecordPeriodFilterIndex;
                ldData.dataTableViewSettings.nrOfRecordsFilterIndex = defaultNrOfRecordsFilterIndex;
            }
            if (dtpStartTime.Value == null)
            {
                dtpStartTime.Value = databaseList[currentDbIndex].jobList[currentJobIndex].startJob;
                dtpStartTime.ValueChanged += dtpStartTime_ValueChanged;
            }
            if (dtpStopTime.Value == null)
            {
                // A default stop time marks a job that is still running, so the window ends at the
                // current time.
                if (databaseList[currentDbIndex].jobList[currentJobIndex].stopJob != default(DateTime))
                    dtpStopTime.Value = databaseList[currentDbIndex].jobList[currentJobIndex].stopJob;
                else
                    dtpStopTime.Value = DateTime.Now;
                dtpStopTime.ValueChanged += dtpStopTime_ValueChanged;
            }


            if (rbFilter1.IsChecked == false && rbFilter2.IsChecked == false)
            {
                if (ldData.dataTableViewSettings.extendedFilterEnabled)
                    rbFilter2.IsChecked = true;
                else
                    rbFilter1.IsChecked = true;

                rbFilter1.Checked += rbFilter1_Checked;
                rbFilter2.Checked += rbFilter2_Checked;
            }

            if (cbFilter.SelectedIndex == -1)
            {
                // A stored index past the end of the list falls back to item 8 when there are more
                // than eight items, and to item 0 otherwise.
                if (ldData.dataTableViewSettings.recordPeriodFilterIndex < cbFilter.Items.Count)
                    cbFilter.SelectedIndex = ldData.dataTableViewSettings.recordPeriodFilterIndex;
                else
                {
                    if (cbFilter.Items.Count > 8)
                        cbFilter.SelectedIndex = 8;
                    else
                        cbFilter.SelectedIndex = 0;
                }
                cbFilter.SelectionChanged += cbFilter_SelectionChanged;
            }
            if (cbNrOfRecords.SelectedIndex == -1)
            {
                if (ldData.dataTableViewSettings.nrOfRecordsFilterIndex < cbNrOfRecords.Items.Count)
                    cbNrOfRecords.SelectedIndex = ldData.dataTableViewSettings.nrOfRecordsFilterIndex;
                else
                    cbNrOfRecords.SelectedIndex = 0;
                cbNrOfRecords.SelectionChanged += cbNrOfRecords_SelectionChanged;
            }

            Title = dictionary.Translate("WindowTitleDataTableView") + " - " + databaseList[currentDbIndex].jobList[currentJobIndex].name;


            // CreateDataTable sets createTable synchronously before returning, so the task below
            // always waits on this run's table task.
            CreateDataTable(ldData.channelList, showModifiedData);

            // Waits until the table task has finished, either normally or with an exception. It
            // then sends the loaded message with this process's id over the named pipe when a
            // settings file path is set, and closes the window for a quick job report.
            Task data = new Task(() => {
                while (!createTable.IsCompleted)
                {
                    Thread.Sleep(10);
                }
                System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess();

                if (!string.IsNullOrEmpty(currentSettingsFilepath))
                {
                    NamedPipe_SendToDMS(Constants.NP_DATATABLEVIEW_LOADED + p.Id.ToString());
                }
                if(quickJobReport)
                {
                    Thread.Sleep(100);
                    this.Dispatcher.Invoke(() => {
                        this.Close();
                    });                 
                }
            });
            data.Start();
        }

        private void CreateDataTable(List<ChannelViewType> channelList, bool modifiedData)
        {
            if (channelList.Count == 0)
                return;

            // The table reads from the current database's ip, not from each channel's server.
            string connectionParameters = DB.GetConnectionString(databaseList[currentDbIndex].ip, mainData);
            DB db = new DB(connectionParameters, mainData);

            DataTable table = new DataTable();

            DataGrid dg = dgTable;
            dg.CanUserAddRows = false;
            dg.CanUserDeleteRows = false;
            dg.CanUserResizeRows = false;
            dg.CanUserReorderColumns = false;
            dg.IsReadOnly = true;
            dg.RowHeaderWidth = 0;
            dg.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;


            // Columns are ID, Time and channel1..channelN, in channel order; CreateDataTable's
            // rows fill them by position.
            table.Columns.Add("ID");
            table.Columns.Add("Time");

            for (int i = 0; i < channelList.Count; i++)
            {
                table.Columns.Add("channel" + (i + 1).ToString());
            }
            string dtName = DB.GetDataTableName(channelList[0].identifier, channelList[0].unitConnection);

            List<int> idList = new List<int>();
            RecordFilterType recFilter = cbFilter.SelectedItem as RecordFilterType;
            // Ids are read only when the stop time is after the start time; otherwise idList stays
            // empty and the user sees the "no Data" message.
            if (dtpStopTime.Value.Value > dtpStartTime.Value.Value)
            {
                // With the first filter, all zero period fields read every id in the window, and
                // any non-zero field reads ids for that period. With the second filter, the count
                // chosen by nrOfRecordsFilterIndex in NumbersOfRecords is read.
                if (rbFilter1.IsChecked == true)
                {
                    if (recFilter.period_sec == 0 && recFilter.period_min == 0 && recFilter.period_hour == 0)
                        idList = db.ReadFilteredIds(dtName, (DateTime)dtpStartTime.Value, (DateTime)dtpStopTime.Value);
                    else
                        idList = db.ReadFilteredIds(dtName, (DateTime)dtpStartTime.Value, (DateTime)dtpStopTime.Value, recFilter.period_hour, recFilter.period_min, recFilter.period_sec);
                }
                else
                    idList = db.ReadFilteredIds(dtName, (DateTime)dtpStartTime.Value, (DateTime)dtpStopTime.Value, NumbersOfRecords[ldData.dataTableViewSettings.nrOfRecordsFilterIndex]);
            }



            DateTime previousDateTime = default(DateTime);
            DataExportOptionsType de = new DataExportOptionsType(mainData);
            // The radio and combo state is copied here, because the table task below runs off the
            // UI thread and can't read these controls.
            bool rbFilter1IsChecked = (bool)rbFilter1.IsChecked;
            TotalFilteringMode totalFilteringMode = (TotalFilteringMode)cbTotalFiltering.SelectedIndex;

            createTable = new Task(() => {
                // Records are read in batches of ten ids, from idList[i] through the ninth id
                // after it, or through the last id for the final batch.
                for (int i = 0; i < idList.Count; i += 10)
                {
                    List<string> colNames = new List<string>();
                    colNames.Add("Id");
                    colNames.Add("DateTime");
                    for (int j = 0; j < channelList.Count; j++)
                    {
                        colNames.Add(channelList[j].channelName);
                        if (modifiedData)
                            colNames.Add(channelList[j].channelName + "_1");
                    }
                    List<List<string>> data;
                    // For example, with 25 ids: i=0 reads ids 0–9, i=10 reads 10–19, and i=20
                    // fails the check (30 > 24) and reads 20–24.
                    if (i + 10 <= idList.Count - 1)
                        db.ReadDataInclId(dtName, colNames, idList[i], idList[i + 9], 0, 3, out data);
                    else
                        db.ReadDataInclId(dtName, colNames, idList[i], idList[idList.Count - 1], 0, 3, out data);

                    if (data != null)
                    {
                        for (int j = 0; j < data.Count; j++)
                        {
                            // The second read column is the record time. A value that can't be
                            // parsed throws, which ends the task with the table unbound and the
                            // window still waiting.
                            DateTime dt = DateTime.Parse(data[j][1]);


                            if (rbFilter1IsChecked)
                            {

                                TimeFilteringData timeFilteringData = new TimeFilteringData();
                                timeFilteringData.recFilter = recFilter;
                                timeFilteringData.previousDateTime = previousDateTime;
                                timeFilteringData.dt1 = dt;

                                double timeDifference = GetTimeDifferenceForFilter(totalFilteringMode, timeFilteringData);

                                // datarow added always for first
                                if (!(i == 0 && j == 0))
                                {
                                    // A row that is too close to the previous kept row is skipped.
                                    // previousDateTime is not updated for skipped rows, so the gap
                                    // is always measured from the last row that was kept.
                                    if (timeDifference < recFilter.value) continue;
                                }
                            }

                            // The row holds ID, then Time, then one cell per channel. In the read
                            // data, channel k's raw value is at 2+2k and its "_1" value at 3+2k
                            // (at 2+k when only raw values are read).
                            int stride = modifiedData ? 2 : 1;
                            string[] arr = new string[channelList.Count + 2];

                            // The record id and the time, formatted with the export time format,
                            // fill the first two cells.
                            arr[0] = data[j][0];
                            arr[1] = dt.ToString(de.timeformat);

                            for (int k = 0; k < channelList.Count; k++)
                            {
                                // A channel with a decimal count of 0 or more is formatted to that
                                // many places when its text parses as a number, and copied
                                // unchanged when it doesn't. A negative count copies the raw text.
                                if (channelList[k].decimalCount >= 0)
                                    if (modifiedData)
                                    {
                                        double modifiedValue;
                                        // With modified data, only the "_1" value at 3+2k is
                                        // shown; for example, channel k=1 takes data[j][5], and
                                        // its raw value at 4 is not used.
                                        if (dmslib.ConvertDouble.TryConvertToDouble(data[j][2 + k * 2 + 1], out modifiedValue))
                                            arr[2 + k] = modifiedValue.ToString(res + channelList[k].decimalCount);
                                        else
                                            arr[2 + k] = data[j][2 + k * 2 + 1];
                                    }
                                    else
                                    {
                                        double value;
                                        if (dmslib.ConvertDouble.TryConvertToDouble(data[j][2 + k * stride], out value))
                                            arr[2 + k] = value.ToString(res + channelList[k].decimalCount);
                                        else
                                            arr[2 + k] = data[j][2 + k * stride];

                                    }
                                else
                                    arr[2 + k] = data[j][2 + k * stride];
                            }
                            // Each row is built off the UI thread and added to the table through
                            // the dispatcher, one Invoke per row.
                            DataRow dr = table.NewRow();
                            dr.ItemArray = arr;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                table.Rows.Add(dr);
                            }));

                            previousDateTime = dt;
                        }
                    }
                }


                // The table is bound to the grid only after every batch is done; an empty id list
                // shows a message instead, and both paths re-enable search and hide the connecting
                // panel.
                if (idList.Count > 0)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        dgTable.ItemsSource = table.DefaultView;
                        dgTable.Items.Refresh();
                        btnSearch.IsEnabled = true;
                        brdrDgTable.Visibility = Visibility.Visible;
                        spConnectingToServer.Visibility = Visibility.Hidden;

                        ChangeDataGridStyle();
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show("no Data");
                        btnSearch.IsEnabled = true;
                        brdrDgTable.Visibility = Visibility.Visible;
                        spConnectingToServer.Visibility = Visibility.Hidden;
                    }));
                }
                this.Dispatcher.Invoke(new Action(() =>
                {
                if (dgTable.Columns.Count > 1)
                {
                    dgTable.Columns[0].ClipboardContentBinding = new System.Windows.Data.Binding("1");
                }
                }));
            });
            createTable.Start();
        }// createTable

        public void SortByValue(DataGrid dataGrid, int columnId, ListSortDirection direction)
        {
            // Rows are sorted in a list and copied into a clone of the table's schema, and the
            // grid is rebound to the clone's view, so the original table is not reordered.
            DataTable dt = ((DataView)dataGrid.ItemsSource).Table;
            DataTable dt2 = dt.Clone();

            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow row in dt.Rows)
            {
                rows.Add(row);
            }


            rows.Sort(
                new System.Comparison<DataRow>(
                    (DataRow r, DataRow r2) =>
                    {
                        double d = -1;
                        double d2 = -1;
                        // A row where either cell is DBNull, or either cell doesn't parse as a
                        // number, compares as equal. List.Sort is not stable, so such rows may end
                        // up in any order.
                        if (r[columnId] is DBNull)
                            return 0;
                        else if (r2[columnId] is DBNull)
                            return 0;
                        else if (ConvertDouble.TryConvertToDouble(r[columnId].ToString(), out d) && ConvertDouble.TryConvertToDouble((string)r2[columnId], out d2))
                        {
                            // For example, the values 10, 2 and 7 give 2, 7, 10 when ascending and
                            // 10, 7, 2 when descending.
                            if (direction == ListSortDirection.Ascending)
                                return d.CompareTo(d2);
                            else
                                return d2.CompareTo(d);
                        }
                        else
                            return 0;
                    }
                    ));


            foreach (DataRow row in rows)
            {
                dt2.Rows.Add(row.ItemArray);
            }

            // Setting ItemsSource to null first makes the grid drop its old rows before the sorted
            // view is bound.
            dataGrid.ItemsSource = null;
            dataGrid.ItemsSource = dt2.DefaultView;

            // The column's arrow is set after rebinding, and the grid style is applied again to
            // the new rows.
            dgTable.Columns[columnId].SortDirection = direction;
            dataGrid.Items.Refresh();
            ChangeDataGridStyle();
        }

        //This event will be raised whenever you clicked on a column header before it gets sorted.
        private void dgTable_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // The Time column, matched by its translated header, keeps the grid's own sorting;
            // every other column is sorted numerically here.
            if ((string)e.Column.Header != dictionary.Translate("Time"))
            {
                // The direction flips on each click, and a column with no direction yet starts
                // descending.
                if (e.Column.SortDirection == ListSortDirection.Descending)
                {
                    e.Column.SortDirection = ListSortDirection.Ascending;
                }
                else
                {
                    e.Column.SortDirection = ListSortDirection.Descending;
                }

                for (int i = 0; i < dgTable.Columns.Count; i++)
                {
                    if (e.Column == dgTable.Columns[i])
                    {
                        SortByValue(dgTable, i, e.Column.SortDirection.Value);
                        break;
                    }
                }

                // Marking the event handled stops the grid from running its own text sort over the
                // numeric sort.
                e.Handled = true;

            }
        }
    }
}
