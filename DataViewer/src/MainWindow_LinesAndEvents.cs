/*
 * Keeps two kinds of chart overlay in step with the loaded data: draggable horizontal limit lines
 * drawn on a canvas over the chart, and event markers drawn as an annotation-and-cursor pair on
 * the chart's X axis. Limit lines live in ldData.HorizontalLines and are matched to their
 * ucHorizontalLine controls by a shared string Tag; alarm lines are matched by the alarm tag plus
 * "max" or "min". Every line edit, move or close writes to ldData first and then calls
 * AddRefreshOrRemoveHorizontalLines, which rebuilds positions and colours and then spreads out
 * overlapping labels. Events flow from the event logger into eventList, are filtered against the
 * settings and the visible X range, and are then diffed against eventListWithAnnotations so that
 * markers are only added or removed where something changed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using dmslib;
using MessageBox = dmslib.MyMessageBox;
using LightningChartLib.WPF.Charting.Views.ViewXY;
using LightningChartLib.WPF.Charting.Views.ViewPolar;
using LightningChartLib.WPF.Charting.Emfs;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Views.ViewRectangular;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Annotations;
using Microsoft.Win32;
using System.IO;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Polar = LightningChartLib.WPF.Charting.Views.ViewPolar;
using YTimeScale = LightningChartLib.WPF.Charting.Axes.YTimeScale;
using XTimeScale = LightningChartLib.WPF.Charting.Axes.XTimeScale;
using dct;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32.SafeHandles;
using Cursors = System.Windows.Input.Cursors;
using DateFormat = dct.DateFormat;
using LightningChartLib.WPF.Charting.Shapes;
using WindowsFormsColor = System.Drawing.Color;
using Font = System.Drawing.Font;
using ByteArraySerializeHelper = dct.ByteArraySerializeHelper;
using Xceed.Wpf.Toolkit;
using Axis = LightningChartLib.WPF.Charting.Axes.Axis;
using System.Windows.Automation;
using System.Windows.Controls.Ribbon;
using LightningChartLib.WPF.Charting.Legends;
using LightningChartLib.WPF.Charting.EmfDialogs;
using LightningChartLib.WPF.Charting.Views.ViewPie;
using LightningChartLib.WPF.Charting.PieSeries;
using System.Windows.Shapes;
using System.Windows.Controls.Ribbon.Primitives;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reconciles ldData.HorizontalLines with the ucHorizontalLine controls on
        /// canvasHorizontalLines. It deletes controls whose tag no longer exists in the data,
        /// creates controls for entries whose Y axis exists, and drops entries whose Y axis is
        /// gone. It then places and colours every surviving line and finally rearranges overlapping
        /// labels.
        /// </summary>
        private void AddRefreshOrRemoveHorizontalLines()
        {
            if (ldData == null) return;
            if (ldData.HorizontalLines == null) return;
            if (chart == null) return;
            if (chart.ViewXY == null) return;
            if (chart.ViewXY.YAxes == null) return;
            if (chart.ViewXY.YAxes.Count == 0) return;

            // Pixel rectangle of the plot area; every line is sized and placed to this rectangle.
            // It is read once up front so all lines in the pass use the same geometry.
            Rect chartMargins = chart.ViewXY.GetMarginsRect(true);
            if (chartMargins.Width <= 0 ||
                chartMargins.Height <= 0)
                return; // window is minimized

            // remove horizontal line objects that are not in horizontal lines list anymore
            if (canvasHorizontalLines.Children.Count > 0)
            {
                // Iterates backwards so that RemoveAt(i) does not shift the indexes still to be
                // visited. Only Limit-type lines are checked here; other ucHorizontalLine controls
                // on the same canvas are left alone.
                for(int i = canvasHorizontalLines.Children.Count - 1; i >= 0; i--)
                {
                    UIElement el = canvasHorizontalLines.Children[i];
                    if (el is ucHorizontalLine)
                    {
                        ucHorizontalLine line = el as ucHorizontalLine;
                        if(GetTypeOfHorizontalLine(line) == HorizontalLineType.Limit)
                        {
                            string tag = (string)line.Tag;
                            if (!ldData.HorizontalLines.Exists(x => x.Tag == tag))
                            {
                                // line is not found - remove it from canvas object
                                canvasHorizontalLines.Children.RemoveAt(i);
                            }
                        }
                    }
                }
            }

            // Walks the data list backwards because an entry whose axis has vanished is removed
            // with RemoveAt(i) inside the loop.
            for (int i = (ldData.HorizontalLines.Count - 1); i >= 0; i--)
            {
                AxisY chartYAxis = null;
                // search for the YAxis with correct mpYAxisTag string
                foreach (AxisY axis in chart.ViewXY.YAxes)
                {
                    // A line belongs to the Y axis whose Tag string equals the line's AxisUnit. If
                    // no axis matches, chartYAxis stays null and the line is treated as orphaned
                    // further down.
                    if ((string)axis.Tag == ldData.HorizontalLines[i].AxisUnit)
                    {
                        chartYAxis = axis;
                        break;
                    }
                }

                ucHorizontalLine currentLine = null;
                // find ucHorizontalLine corresponding to current horizontalLine value if it exists
                foreach (object obj in canvasHorizontalLines.Children)
                {
                    if(obj is ucHorizontalLine)
                    {
                        ucHorizontalLine ucLine = obj as ucHorizontalLine;
                        if(GetTypeOfHorizontalLine(ucLine) == HorizontalLineType.Limit)
                        {
                            if((string)ucLine.Tag == ldData.HorizontalLines[i].Tag)
                            {
                                currentLine = ucLine;
                                break;
                            }
                        }
                    }
                }

                // add line to ui if yaxis is found and line not
                if (currentLine == null && chartYAxis != null)
                {
                    // The new control is created at the stored Y value on the matched axis and is
                    // then given a fresh tag. Both the control and the data entry get this tag, so
                    // later lookups by tag find them as a pair.
                    ucHorizontalLine newLine = new ucHorizontalLine(this, dictionary, chartYAxis, ldData.HorizontalLines[i].YValue);
                    string axisUnit = ldData.HorizontalLines[i].AxisUnit;
                    int num = 0;
                    string newTag = axisUnit + "00";
                    // The lambda reads newTag each time, so the loop keeps trying until a free tag
                    // is found. For axis unit "bar" the candidates are "bar00", then "bar 1"
                    // through "bar 9", then "bar10", "bar11" and so on. The space keeps one-digit
                    // suffixes the same length as two-digit ones.
                    while (ldData.HorizontalLines.Exists(x => x.Tag == newTag))
                    {
                        num++;
                        if (num < 10)
                            newTag = axisUnit + " " + num.ToString();
                        else
                            newTag = axisUnit + num.ToString();
                    }
                    newLine.Tag = newTag;
                    ldData.HorizontalLines[i].Tag = newTag;
                    canvasHorizontalLines.Children.Add(newLine);
                    // These handlers are wired only once, when the control is created. Existing
                    // controls found by tag keep their original subscriptions.
                    newLine.lineMoved += ucHL_lineMoved;
                    newLine.clickCloseButton += ucHL_clickCloseButton;
                    newLine.positionChanged += line_positionChanged;
                    currentLine = newLine;
                }
                // remove line from ui, because yaxis is not found
                else if (currentLine != null && chartYAxis == null)
                {
                    // The axis for this line has disappeared, so the line is dropped from both the
                    // canvas and the data. After this, the block below is skipped because
                    // chartYAxis is null, so index i is not read again.
                    canvasHorizontalLines.Children.Remove(currentLine);
                    ldData.HorizontalLines.RemoveAt(i);
                }

                if (chartYAxis != null && currentLine != null)
                {
                    // Position, text and colours are reapplied on every refresh, so a change of
                    // theme or axis scale shows up without recreating the control. Theme 0 uses
                    // white lines on a black label background; any other theme uses the inverse.
                    currentLine.SetPosition(ldData.HorizontalLines[i].YValue, chartYAxis);
                    currentLine.Text = ldData.HorizontalLines[i].Text;
                    if (ldData.colorTheme == 0)
                    {
                        currentLine.SetLineColor = Brushes.White;
                        currentLine.SetBorderColor = Brushes.White;
                        currentLine.SetFontColor = Brushes.White;
                        currentLine.SetTextBackgroundColor = Brushes.Black;
                    }
                    else
                    {
                        currentLine.SetLineColor = Brushes.Black;
                        currentLine.SetBorderColor = Brushes.Black;
                        currentLine.SetFontColor = Brushes.Black;
                        currentLine.SetTextBackgroundColor = Brushes.White;
                    }

                    /// check if window is minimized
                    if (chartMargins.Width > 0 &&
                        chartMargins.Height > 0)
                    {
                        // Each line control spans the full plot width. It also starts 25 pixels
                        // above the plot area, and its height is increased by the same 25, so the
                        // label has room above the topmost position.
                        Canvas.SetTop(currentLine, chartMargins.Top - 25);
                        Canvas.SetLeft(currentLine, chartMargins.Left);
                        currentLine.Height = chartMargins.Height + 25;
                        currentLine.Width = chartMargins.Width;
                    }
                }
            }
            // Label layout needs the final positions set above, so it must run last.
            RefreshHorizontalLineLabels();
        }

        /// <summary>
        /// Re-stacks the labels of all horizontal lines so that nearby labels do not cover one
        /// another. Lines are processed in order of position, and each label is either kept in
        /// place, moved below its own line, or shifted sideways past the previous label.
        /// </summary>
        private void RefreshHorizontalLineLabels()
        {
            List<ucHorizontalLine> lines = new List<ucHorizontalLine>();
            if (canvasHorizontalLines != null)
            {
                foreach(var child in canvasHorizontalLines.Children)
                {
                    if (child is ucHorizontalLine)
                    {
                        ucHorizontalLine line = child as ucHorizontalLine;
                        lines.Add(line);
                        // Label widths and heights are not known until the control has been laid
                        // out. If any line has zero width, layout is postponed: the method hooks
                        // that line's Loaded event and exits, and MainWindow_Loaded calls it again
                        // once the control is ready.
                        if (line.ActualWidth == 0)
                        {
                            lines.Last().Loaded += MainWindow_Loaded;
                            return;
                        }
                    }
                }
            }

            if (lines.Count > 1)
            {
                {
                    // sort lines by current position
                    lines.Sort((x, y) => x.CurrentPosition.CompareTo(y.CurrentPosition));
                    canvasHorizontalLines.Children.Clear();

                    // The first line's label always stays at its default place.
                    lines[0].SetLabelOffset(0);
                    canvasHorizontalLines.Children.Add(lines[0]);
                    for(int i = 1; i < lines.Count; i++)
                    {
                        canvasHorizontalLines.Children.Add(lines[i]);

                        bool found = false;
                        int num = 0;
                        // Looks back over every earlier line. There is a clash when this label's
                        // bottom is less than 20 pixels past an earlier label's bottom, and that
                        // earlier label's right margin is smaller than this label's width. For
                        // example, bottoms of 100 and 110 with an earlier margin of 0 and a width
                        // of 60 count as a clash.
                        for(int j = 1; j <= i; j++)
                        {
                            if (lines[i].GetLabelBottomCoord() < lines[i - j].GetLabelBottomCoord() + 20 &&
                                lines[i - j].bdLabel.Margin.Right < lines[i].bdLabel.ActualWidth)
                            {
                                found = true;
                                num = j;
                                break;
                            }
                        }
                        if (found)
                        {
                            // On a clash there are two ways out. The label moves below its own
                            // line if this is the last line, or if the gap to the next line is
                            // taller than the label. Otherwise the label is pushed sideways: its
                            // offset is the previous label's right margin plus that label's width
                            // plus 2. For example, a margin of 0 and a width of 80 give an offset
                            // of 82.
                            if (i == lines.Count - 1)
                            {
                                lines[i].MoveLabelBelowLine();
                                lines[i].SetLabelOffset(0);
                            }
                            else
                            {
                                if (lines[i + 1].CurrentPosition - lines[i].CurrentPosition > lines[i].bdLabel.ActualHeight)
                                {
                                    lines[i].MoveLabelBelowLine();
                                    lines[i].SetLabelOffset(0);
                                }
                                else
                                {
                                    lines[i].SetLabelOffset(lines[i - 1].bdLabel.Margin.Right +
                                        lines[i - 1].bdLabel.ActualWidth + 2);
                                }
                            }
                        }
                        else
                        {
                            lines[i].SetLabelOffset(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-shot continuation for the deferred layout in RefreshHorizontalLineLabels. The
        /// handler detaches itself before rerunning the layout, so each Loaded event triggers at
        /// most one more pass.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ucHorizontalLine line = sender as ucHorizontalLine;
            line.Loaded -= MainWindow_Loaded;
            RefreshHorizontalLineLabels();
        }

        /// <summary>
        /// Handles a limit line being dragged. Setting rescalingMode to None keeps the chart from
        /// applying its rescaling mode after the user edit. The new value is written to the
        /// matching data entry by tag, and the full refresh then repositions every line from the
        /// data.
        /// </summary>
        private void ucHL_lineMoved(ucHorizontalLine sender, double newValue)
        {
            if (ldData == null) return;
            if (ldData.HorizontalLines == null) return;
            rescalingMode = RescalingMode.None;
            int foundIndex = ldData.HorizontalLines.FindIndex(x => x.Tag == (string)sender.Tag);
            if (foundIndex != -1)
            {
                ldData.HorizontalLines[foundIndex].YValue = newValue;
            }
            AddRefreshOrRemoveHorizontalLines();
        }

        /// <summary>
        /// Asks for confirmation before deleting a limit line. Only the data entry is removed here;
        /// the refresh that follows removes the canvas control, because its tag is no longer in the
        /// list.
        /// </summary>
        private void ucHL_clickCloseButton(ucHorizontalLine sender)
        {
            if (ldData == null) return;
            if (ldData.HorizontalLines == null) return;
            int foundIndex = ldData.HorizontalLines.FindIndex(x => x.Tag == (string)sender.Tag);
            if (foundIndex != -1)
            {
                if (MessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToRemoveLine?"), dictionary.Translate("Warning")))
                {
                    ldData.HorizontalLines.RemoveAt(foundIndex);
                    AddRefreshOrRemoveHorizontalLines();
                }
            }
        }

        /// <summary>
        /// Close button on an alarm line. The line's tag is the alarm tag with "max" or "min"
        /// appended. The "max" match is tried first, and only the matched bound is disabled, so the
        /// other bound of the same alarm keeps its line.
        /// </summary>
        private void line_clickCloseButton(ucHorizontalLine sender)
        {
            int foundIndex = ldData.alarms.FindIndex(x => (x.tag + "max") == (string)sender.Tag);
            if (foundIndex != -1)
            {
                if (MessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToDisableAlarm?"), dictionary.Translate("Warning")))
                {
                    ldData.alarms[foundIndex].maxAlarmEnabled = false;
                    AddOrRefreshAlarmsLines();
                    UpdateDigitalView(ldData);
                }
            }
            else
            {
                foundIndex = ldData.alarms.FindIndex(x => (x.tag + "min") == (string)sender.Tag);
                if (foundIndex != -1)
                {
                    if (MessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToDisableAlarm?"), dictionary.Translate("Warning")))
                    {
                        ldData.alarms[foundIndex].minAlarmEnabled = false;
                        AddOrRefreshAlarmsLines();
                        UpdateDigitalView(ldData);
                    }
                }
            }
        }

        /// <summary>
        /// Dragging an alarm line writes the new value into the matching bound, using the same
        /// "max"-then-"min" tag lookup as the close handler. The digital view is refreshed right
        /// away, while the line itself is left where the user dropped it.
        /// </summary>
        private void line_lineMoved(ucHorizontalLine sender, double newValue)
        {
            int foundIndex = ldData.alarms.FindIndex(x => (x.tag + "max") == (string)sender.Tag);
            if (foundIndex != -1)
            {
                ldData.alarms[foundIndex].valueMax = newValue;
                UpdateDigitalView(ldData);
            }
            else
            {
                foundIndex = ldData.alarms.FindIndex(x => (x.tag + "min") == (string)sender.Tag);
                if (foundIndex != -1)
                {
                    ldData.alarms[foundIndex].valueMin = newValue;
                    UpdateDigitalView(ldData);
                }
            }
        }

        private void line_positionChanged(ucHorizontalLine sender, double newValue)
        {
        }

        /// <summary>
        /// Turns a Windows Forms cursor into a WPF cursor by wrapping its native handle. Passing
        /// false for ownsHandle means the SafeFileHandle will not release the handle, which remains
        /// owned by the Windows Forms cursor. Any failure yields null, so callers must handle a
        /// null cursor.
        /// </summary>
        private Cursor ConvertFromWinForms(System.Windows.Forms.Cursor winFormsCursor)
        {
            try
            {
                var handle = winFormsCursor.Handle;
                var handleSafe = new SafeFileHandle(handle, false);
                return CursorInteropHelper.Create(handleSafe);
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Syncs the event-logger context menu checkmarks with the saved settings. The Show items
        /// are the negation of the stored Hide flags, while ShowOnlyActive maps straight across.
        /// </summary>
        private void cmEventLogger_Loaded(object sender, RoutedEventArgs e)
        {
            cmShowEvents.IsChecked = !ldData.eventLoggerSettings.HideEvents;
            cmShowInfo.IsChecked = !ldData.eventLoggerSettings.HideInfo;
            cmShowWarnings.IsChecked = !ldData.eventLoggerSettings.HideWarnings;
            cmShowAlarms.IsChecked = !ldData.eventLoggerSettings.HideAlarms;
            cmShowOnlyActive.IsChecked = ldData.eventLoggerSettings.ShowOnlyActive;
        }

        /// <summary>
        /// Incrementally pulls events for the current database and job into eventList and then
        /// redraws the markers. Any exception, such as an invalid database or job index or a logger
        /// failure, is swallowed and leaves the markers unchanged.
        /// </summary>
        private void RefreshEvents()
        {
            try
            {
                EventLogger eventLogger = new EventLogger(databaseList[currentDbIndex].jobList[currentJobIndex].identifier, mainData, databaseList[currentDbIndex].ip);
                List<EventLogger.EventType> events = null;

                // An empty list means nothing has been read yet, so the stored timestamp is reset
                // to DateTime's default value. This makes the next read ask for events from the
                // earliest possible time.
                if (eventList.Count == 0)
                {
                    previousReadEventsTimeStamp = default(DateTime);
                }

                // The read is given the latest modification time seen so far. The loop below
                // advances that time to the newest ModificationDateTimeUTC in the batch, for use
                // on the next call.
                if (eventLogger.TryGetSavedEvents(out events, previousReadEventsTimeStamp, false))
                {
                    if (events.Count > 0)
                    {
                        // keep track of latest event modification time
                        foreach(var ev in events)
                        {
                            if (ev.ModificationDateTimeUTC > previousReadEventsTimeStamp)
                                previousReadEventsTimeStamp = ev.ModificationDateTimeUTC;

                            // Merges the batch into eventList by databaseID. An ID larger than the
                            // last entry's ID is appended straight away; otherwise an entry with
                            // the same ID is replaced in place, and an unknown ID is appended.
                            if (eventList.Count == 0 || ev.databaseID > eventList.Last().databaseID)
                            {
                                eventList.Add(ev);
                            }
                            else
                            {
                                int num = eventList.FindIndex(x => x.databaseID == ev.databaseID);
                                if(num != -1)
                                    eventList[num] = ev;
                                else
                                    eventList.Add(ev);
                            }
                        }
                        // IDs are reassigned over the whole merged list, because entries may have
                        // been replaced or appended out of order.
                        EventLogger.AssignEventIDs(eventList);
                    }
                    RefreshEvents(FilterEvents(eventList));
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Chooses the events to draw: not hidden by the settings, not deleted, and inside the
        /// current X-axis range. At most MAX_NUMBER_OF_EVENTS_TO_SHOW are returned, in the same
        /// relative order as the input. An empty input gives an empty list.
        /// </summary>
        private List<EventLogger.EventType> FilterEvents(List<EventLogger.EventType> events)
        {
            int num = MAX_NUMBER_OF_EVENTS_TO_SHOW;
            int numberOfFilteredEvents = 0;
            List<EventLogger.EventType> currentEvents = new List<EventLogger.EventType>();

            if (events.Count > 0)
            {
                {
                    List<EventLogger.EventType> activeEvents = new List<EventLogger.EventType>();
                    if (ldData.eventLoggerSettings.ShowOnlyActive)
                    {
                        // sort eventList by databaseID
                        eventList.Sort((x, y) => x.databaseID.CompareTo(y.databaseID));
                        activeEvents = EventLogger.GetActiveEvents(events);
                    }
                    else
                        activeEvents = events;

                    for (int i = (activeEvents.Count - 1); i >= 0; i--)
                    {
                        bool eventIsValid = true;
                        // The event time is converted with the same X-axis offset as the cursors,
                        // so it can be compared directly with the axis Minimum and Maximum.
                        double evAxisValue = DateTimeToAxisValue(activeEvents[i].Datetime, GetXAxisOffset());
                        if (ldData.eventLoggerSettings.IsHidden(activeEvents[i]))
                            eventIsValid = false;
                        else if (activeEvents[i].Deleted)
                            eventIsValid = false;
                        else if (evAxisValue < chart.ViewXY.XAxes[0].Minimum ||
                            (evAxisValue) > chart.ViewXY.XAxes[0].Maximum)
                            eventIsValid = false;

                        if (eventIsValid)
                        {
                            // The loop runs from the end, and every kept event is inserted at the
                            // front, so currentEvents ends up in the original order.
                            if (currentEvents.Count == 0)
                                currentEvents.Add(activeEvents[i]);
                            else
                                currentEvents.Insert(0, activeEvents[i]);
                            numberOfFilteredEvents++;
                        }
                    }

                    // Thins the list by removing every second entry, starting at index 1, until it
                    // fits. With a limit of 3, [a b c d e f] becomes [a c d e f], then [a c e f],
                    // then [a c e]. The first entry always survives.
                    while (currentEvents.Count > MAX_NUMBER_OF_EVENTS_TO_SHOW)
                    {
                        int j = 1;
                        while (j < currentEvents.Count && currentEvents.Count > MAX_NUMBER_OF_EVENTS_TO_SHOW)
                        {
                            currentEvents.RemoveAt(j);
                            j = j + 1;
                        }
                    }
                }
            }
            return currentEvents;
        }

        /// <summary>
        /// Diffs the wanted events against the markers already on the chart, removing stale markers
        /// and adding missing ones. The chart updates are wrapped in BeginUpdate and EndUpdate so
        /// all the changes are applied as one batch.
        /// </summary>
        private void RefreshEvents(List<EventLogger.EventType> currentEvents)
        {
            if (eventListWithAnnotations == null) return;
            if (currentEvents == null) return;
            if (chart == null) return;

            currentEvents.Sort((x, y) => x.Datetime.CompareTo(y.Datetime));

            chart.BeginUpdate();
            bool wereRemoved = false;
            if (eventListWithAnnotations.Count > 0)
            {
                // goes through old events only
                for (int i = eventListWithAnnotations.Count - 1; i >= 0; i--)
                {
                    if (eventListWithAnnotations[i].eventData != null)
                    {
                        // An existing marker stays only if an event with the same databaseID, time
                        // and text is still wanted and is not deleted. An edit to an event's time
                        // or text therefore removes the old marker. The new-events pass below then
                        // adds it back with the new data.
                        int num = currentEvents.FindIndex(x => x.databaseID == eventListWithAnnotations[i].eventData.databaseID
                        && x.Datetime == eventListWithAnnotations[i].eventData.Datetime && x.Text == eventListWithAnnotations[i].eventData.Text);
                        if (num != -1)
                        {
                            if (currentEvents[num].Deleted)
                            {
                                RemoveEvent(eventListWithAnnotations[i]);
                                wereRemoved = true;
                            }
                        }
                        // An empty wanted list or no match means the marker is stale. The loop
                        // runs backwards because RemoveEvent removes the entry from
                        // eventListWithAnnotations.
                        if ((currentEvents.Count == 0 || num == -1))
                        {
                            RemoveEvent(eventListWithAnnotations[i]);
                            wereRemoved = true;
                        }
                    }
                }
            }

            // goes through new events only
            foreach (var annotationEvent in currentEvents)
            {
                // Events are matched here by databaseID alone, so an event that still has a marker
                // is never drawn twice. wereRemoved is set for additions too, so the flag means
                // that any marker changed.
                if (!annotationEvent.Deleted)
                {
                    bool found = false;
                    foreach (var eventWithAnnotation in eventListWithAnnotations)
                    {
                        if (eventWithAnnotation.eventData.databaseID == annotationEvent.databaseID)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        AddEvent(eventListWithAnnotations, annotationEvent);
                        wereRemoved = true;
                    }
                }
            }

            // Markers are sorted by time, and each tag (annotation and its cursor) is then
            // recomputed as 13001 plus databaseID.
            eventListWithAnnotations.Sort((x, y) => x.eventData.Datetime.CompareTo(y.eventData.Datetime));

            for(int i = 0; i < eventListWithAnnotations.Count; i++)
            {
                // Tags are rebuilt from databaseID, even though AddEvent first assigned them from
                // eventNumber. After this loop, an annotation and its cursor always share the same
                // tag, 13001 plus the databaseID.
                eventListWithAnnotations[i].annotation.Tag = 13001 + eventListWithAnnotations[i].eventData.databaseID;
                eventListWithAnnotations[i].cursor.Tag = eventListWithAnnotations[i].annotation.Tag;
            }

            // After any change, positions and colours are recalculated at once. Otherwise
            // positions are recalculated only if more than 200 ms have passed since
            // previousChartRefresh, which limits relayout when nothing changed.
            if (wereRemoved)
            {
                UpdateEventAnnotation();
                UpdateAnnotationAndCursorColors(chart, ldData);
            }
            else
            {
                TimeSpan diff = DateTime.Now - previousChartRefresh;
                if (diff.TotalMilliseconds > 200)
                {
                    UpdateEventAnnotation();
                }
            }
            chart.EndUpdate();
        }
        
        /// <summary>
        /// Creates the visual pair for one event: a rectangular annotation for the label and a
        /// vertical line cursor at the event time. Both go into the chart's collections, and the
        /// pair is appended to the list that was passed in. The exact label position is left to
        /// UpdateEventAnnotation.
        /// </summary>
        private void AddEvent(List<EventType> eventList, EventLogger.EventType newEvent)
        {
            if (chart == null) return;
            if (chart.ViewXY == null) return;
            if (chart.ViewXY.LineSeriesCursors == null) return;
            if (chart.ViewXY.Annotations == null) return;
            // Events whose tag would reach 113000 are skipped. This keeps event tags in the range
            // 13001 to 112999, above the value 13000 that RemoveEvents looks for.
            if (newEvent.eventNumber + 13001 >= 113000) return;
            AxisX chartXAxis = chart.ViewXY.XAxes[0];
            EventType newAnEvent = new EventType();
            newAnEvent.eventData = newEvent;
            AnnotationXY newAnnotation = new AnnotationXY(chart.ViewXY, chart.ViewXY.XAxes[0], chart.ViewXY.YAxes[0]);
            newAnnotation.Style = AnnotationStyle.Rectangle;
            newAnnotation.BorderLineStyle.Width = 1.0;
            newAnnotation.Shadow.Visible = false;
            // The anchor is set relative to the target at 0,0 and cannot be adjusted. Sizing is in
            // screen pixels, so the label's size does not change with axis zoom.
            newAnnotation.LocationCoordinateSystem = CoordinateSystem.RelativeCoordinatesToTarget;
            double minMaxXDiff = (chart.ViewXY.XAxes[0].Maximum - chart.ViewXY.XAxes[0].Minimum);
            double minMaxYDiff = ((AxisY)chart.ViewXY.YAxes[0]).Maximum - ((AxisY)chart.ViewXY.YAxes[0]).Minimum;

            // puts events labels to the top of the screen
            newAnnotation.Anchor.X = 0.0;
            newAnnotation.Anchor.Y = 0.0;
            newAnnotation.AllowAnchorAdjust = false;
            newAnnotation.Sizing = AnnotationXYSizing.ScreenCoordinates;
            // The label uses a monospace font at the size stored in the chart view settings.
            float annotationFontSize = ldData.chartViewSettings.AnnotationFontSize;
            newAnnotation.TextStyle.Font = new LightningChartLib.WPF.Charting.WpfFont(System.Drawing.FontFamily.GenericMonospace, annotationFontSize, System.Drawing.FontStyle.Regular);
            newAnnotation.TextStyle.HorizAlign = AlignmentHorizontal.Center;
            newAnnotation.TextStyle.VerticalAlign = AlignmentVertical.Center;
            newAnnotation.Visible = true; // jeigu nori galima paslept
            newAnnotation.AllowTargetMove = false; // jeigu nori galima pajudint ir rodyt where the data comes from
            newAnnotation.Tag = 13001 + newEvent.eventNumber;
            newAnnotation.BorderVisible = true;
            newAnnotation.BorderLineStyle.Color = Colors.Gray;
            newAnnotation.BorderLineStyle.Width = 1.0;
            newAnnotation.AllowResize = false;
            newAnnotation.AllowRotate = false;
            newAnnotation.AllowUserInteraction = false;
            newAnnotation.MouseOverOn += new System.Windows.Input.MouseEventHandler(this.annotation_MouseOverOn);
            newAnnotation.MouseDown += new System.Windows.Input.MouseEventHandler(this.annotation_MouseDown);
            newAnnotation.MouseOverOff += new System.Windows.Input.MouseEventHandler(this.annotation_MouseOverOff);


            LineSeriesCursor newCursor = new LineSeriesCursor(chart.ViewXY, chart.ViewXY.XAxes[0]);
            // Places the vertical line at the event time, converted with the current X-axis
            // offset. The same conversion is used by the range check in FilterEvents.
            newCursor.ValueAtXAxis = DateTimeToAxisValue(newEvent.Datetime, GetXAxisOffset());
            newCursor.Tag = newAnnotation.Tag;
            newCursor.LineStyle.Width = 1.0;
            // Snapping is off and the track point has zero size, so the cursor draws only as a
            // plain vertical line at the event time.
            newCursor.SnapToPoints = false;
            newCursor.TrackPoint.Width = 0.0;
            newCursor.TrackPoint.Height = 0.0;
            // Cursor drag and hover events are hooked here. The cursor shares its tag with the
            // annotation, so handlers can find the label that belongs to a cursor.
            newCursor.DraggedByUser += new System.Windows.Input.MouseEventHandler(this.cursor_MovedByMouse);
            newCursor.MouseUp += new System.Windows.Input.MouseEventHandler(this.cursor_MouseUp);
            newCursor.MouseOverOn += new System.Windows.Input.MouseEventHandler(this.cursor_MouseOverOn);
            newCursor.MouseOverOff += new System.Windows.Input.MouseEventHandler(this.cursor_MouseOverOff);
            newCursor.Highlight = Highlight.Simple;

            newAnEvent.annotation = newAnnotation;
            newAnEvent.cursor = newCursor;
            chart.ViewXY.Annotations.Add(newAnEvent.annotation);
            chart.ViewXY.LineSeriesCursors.Add(newAnEvent.cursor);

            eventList.Add(newAnEvent);
        }

        /// <summary>
        /// Clears every event marker inside one chart update. It then removes the first annotation
        /// tagged 13000, a tag that event markers never use.
        /// </summary>
        private void RemoveEvents()
        {
            if (eventListWithAnnotations == null) return;
            if (eventListWithAnnotations.Count == 0) return;
            chart.BeginUpdate();
            for (int i = (eventListWithAnnotations.Count - 1); i >= 0; i--)
            {
                RemoveEvent(eventListWithAnnotations[i]);
            }
            chart.EndUpdate();
            if (chart.ViewXY.Annotations == null) return;
            if (chart.ViewXY.Annotations.Count == 0) return;
            for (int i = (chart.ViewXY.Annotations.Count - 1); i >= 0; i--)
            {
                // The cast assumes every annotation's Tag holds a boxed int.
                if ((int)chart.ViewXY.Annotations[i].Tag == 13000)
                {
                    chart.ViewXY.Annotations.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes one marker pair from the chart and from eventListWithAnnotations. If either
        /// chart collection is missing or empty, the call does nothing at all, so the list entry
        /// also stays.
        /// </summary>
        private void RemoveEvent(EventType eventToRemove)
        {
            if (eventListWithAnnotations == null) return;
            if (chart == null) return;
            if (chart.ViewXY.LineSeriesCursors == null) return;
            if (chart.ViewXY.LineSeriesCursors.Count == 0) return;
            if (chart.ViewXY.Annotations == null) return;
            if (chart.ViewXY.Annotations.Count == 0) return;

            chart.ViewXY.LineSeriesCursors.Remove(eventToRemove.cursor);
            chart.ViewXY.Annotations.Remove(eventToRemove.annotation);
            eventListWithAnnotations.Remove(eventToRemove);
        }

        /// <summary>
        /// Deletes an event from the database through a fresh EventLogger for the current database
        /// and job. Read-only events are left alone, and exceptions are swallowed. The markers are
        /// not touched here; they change on the next read.
        /// </summary>
        private void RemoveEventFromDatabase(EventLogger.EventType ev)
        {
            if (ev.IsReadOnly)
            {
            }
            else
            {
                try
                {
                    EventLogger eventLogger = new EventLogger(databaseList[currentDbIndex].jobList[currentJobIndex].identifier, mainData, databaseList[currentDbIndex].ip);
                    eventLogger.DeleteEvent(ev);
                }
                catch
                {
                }
            }
        }
        
        /// <summary>
        /// Re-lays out all event labels without moving any of them to a cursor.
        /// </summary>
        private void UpdateEventAnnotation()
        {
            UpdateEventAnnotation(null);
        }

        /// <summary>
        /// Lays out the event labels. When a cursor is given, the label paired with that cursor is
        /// first moved to the cursor's X value, so a dragged cursor takes its label with it.
        /// </summary>
        private void UpdateEventAnnotation(LineSeriesCursor cursor)
        {
            if (eventListWithAnnotations == null) return;
            if (chart == null) return;
            if (chart.ViewXY == null) return;
            if (chart.ViewXY.YAxes == null) return;
            if (chart.ViewXY.YAxes.Count == 0) return;
            if (chart.ViewXY.XAxes == null) return;
            if (chart.ViewXY.XAxes.Count == 0) return;
            if (ldData == null) return;
            if (ldData.chartViewSettings == null) return;
            chart.BeginUpdate();
            foreach (EventType ev in eventListWithAnnotations)
            {
                if (ev.annotation == null) return;
                if(cursor != null)
                {
                    if (ev.cursor == cursor)
                        ev.annotation.LocationAxisValues.X = cursor.ValueAtXAxis;
                }
            }

            double yDistanceMinMax = ((AxisY)chart.ViewXY.YAxes[0]).Maximum - ((AxisY)chart.ViewXY.YAxes[0]).Minimum;
            // Labels are placed 10 pixels below the top of the plot area. Size and style must be
            // applied before positions are computed, since the position step uses the label sizes
            // for the chosen annotation style.
            float yAnchor = (float)chart.ViewXY.GetMarginsRect(true).Top + 10;
            SetAnnotationsSizeAndStyle(eventListWithAnnotations, yAnchor, ldData.chartViewSettings.EventAnnotationStyle);
            SetAnnotationPosition(eventListWithAnnotations, yAnchor, ldData.chartViewSettings.EventAnnotationStyle);
            UpdateEventAnnotationList(ldData.chartViewSettings.EventAnnotationStyle);
            chart.EndUpdate();
        }
        
    }
}
