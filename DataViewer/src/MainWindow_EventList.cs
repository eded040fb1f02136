/*
 * Draws event notes on a LightningChart XY view and, in one style, a single list note that sums up
 * all logged events. SetAnnotationsSizeAndStyle gives each event note its text, size, rotation and
 * X position, taking the X from the event's cursor. SetAnnotationPosition then moves notes down
 * until CheckIfCover finds no overlap with notes at or left of them, so it relies on those sizes
 * and X values being set first. UpdateEventAnnotationList keeps one list annotation, found by its
 * tag, only while the style is 1, and stores its clamped screen spot in the chart view settings.
 * The integer annotation style shared by these methods works as follows: 0 and 1 show only the
 * event ID, 2 and 3 show full text, and 3 rotates notes 90 degrees.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

using dmslib;
using dct;
using Xceed.Wpf.Toolkit.PropertyGrid;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Series;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Markers;
using LightningChartLib.WPF.Charting.Views;
using LightningChartLib.WPF.Charting.Highlighting;
using LightningChartLib.WPF.Charting.Editors;
using System.Runtime.InteropServices.ComTypes;
using System.Net.Sockets;

namespace DataViewer
{
    /// <summary>
    /// Event notes and the event list note on the chart
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Keeps at most one event list annotation on the chart, in step with annotationStyle; only
        /// style 1 shows it. The whole body runs between BeginUpdate and EndUpdate, so every return
        /// path must call EndUpdate first.
        /// </summary>
        private void UpdateEventAnnotationList(int annotationStyle)
        {
            if (eventListWithAnnotations == null) return;
            chart.BeginUpdate();
            bool annotationFound = false;
            AnnotationXY ann = null;
            // The list annotation is recognised only by its Tag value 13000, which is set below
            // when it is created, so the two values must stay equal.
            foreach (AnnotationXY annotation in chart.ViewXY.Annotations)
            {
                if ((int)annotation.Tag == 13000)
                { annotationFound = true; ann = annotation; break; }
            }

            // Any style other than 1 removes an existing list note and leaves; nothing is created.
            if (annotationStyle != 1)
            {
                if (annotationFound) 
                    chart.ViewXY.Annotations.Remove(ann);
                chart.EndUpdate(); return;
            }

            int fontSize = ldData.chartViewSettings.AnnotationFontSize;
            System.Windows.Rect chartRect = chart.ViewXY.GetMarginsRect(true);
            // A new note is placed at the saved position when that position lies inside the
            // margins rectangle. Otherwise it falls back to a default spot: 0.5% of the plot width
            // in from the left edge, and 10 px plus one event line plus 4 px below the top.
            if (!annotationFound)
            {  
                ann = new AnnotationXY(chart.ViewXY, chart.ViewXY.XAxes[0], chart.ViewXY.YAxes[0]);
                ann.Style = AnnotationStyle.RectangleArrow;
                ann.BorderLineStyle.Width = 1; ann.Shadow.Visible = false;
                ann.LocationCoordinateSystem = CoordinateSystem.ScreenCoordinates;   
                ann.Anchor.X = 0; ann.Anchor.Y = 0;
                ann.AllowAnchorAdjust = false;

                if (ldData.chartViewSettings.EventListPosition != null)
                {
                    if ((ldData.chartViewSettings.EventListPosition[0] < chartRect.Left) ||
                        (ldData.chartViewSettings.EventListPosition[0] + ann.SizeScreenCoords.Width > chartRect.Right))
                    {
                        ann.LocationScreenCoords.X = (float)(chartRect.Left + 0.005 * (chartRect.Right - chartRect.Left));
                    }
                    else
                        ann.LocationScreenCoords.X = (float)ldData.chartViewSettings.EventListPosition[0];
                    if ((ldData.chartViewSettings.EventListPosition[1] < chartRect.Top) ||
                        (ldData.chartViewSettings.EventListPosition[1] + ann.SizeScreenCoords.Height > chartRect.Bottom))
                    {
                        ann.LocationScreenCoords.Y = (float)(chartRect.Top + 10 + GetEventAnnotationBaseHeight() + 4);
                    }
                    else
                        ann.LocationScreenCoords.Y = (float)ldData.chartViewSettings.EventListPosition[1];
                }
                else
                {
                    ann.LocationScreenCoords.X = (float)(chartRect.Left + 0.005 * (chartRect.Right - chartRect.Left));
                    ann.LocationScreenCoords.Y = (float)(chartRect.Top + 10 + GetEventAnnotationBaseHeight() + 4);
                }
                // These settings fix the note to screen coordinates with a transparent fill and no
                // resize, rotate or target moves, so only the location changes by dragging,
                // through the shared mouse handlers.
                ann.TextStyle.Font = new LightningChartLib.WPF.Charting.WpfFont(System.Drawing.FontFamily.GenericMonospace, ldData.chartViewSettings.AnnotationFontSize, System.Drawing.FontStyle.Regular);
                ann.TextStyle.VerticalAlign = AlignmentVertical.Top;
                ann.TextStyle.HorizAlign = AlignmentHorizontal.Left;
                ann.Sizing = AnnotationXYSizing.ScreenCoordinates;
                ann.Tag = 13000;
                ann.ClipInsideGraph = true;  
                ann.AllowResize = false; ann.AllowRotate = false;
                ann.AllowTargetMove = false;
                ann.Fill.Color = System.Windows.Media.Colors.Transparent;  
                ann.Fill.GradientColor = System.Windows.Media.Colors.Transparent;
                ann.MouseOverOn += annotation_MouseOverOn;
                ann.MouseOverOff += annotation_MouseOverOff;
                ann.MouseDown += annotation_MouseDown;
                chart.ViewXY.Annotations.Add(ann);
            }
            // Clamping runs on every call, not only on creation, so a note still fits after the
            // chart margins shrink. Right and bottom overflow pull it back inside; if it then
            // sticks out left or top, it resets to the default spot.
            if (ann != null)
            {
                if (ldData.chartViewSettings.EventListPosition == null)
                    ldData.chartViewSettings.EventListPosition = new double[2];
                if (ann.LocationScreenCoords.X + ann.SizeScreenCoords.Width > chartRect.Right)
                {
                    ann.LocationScreenCoords.X = chartRect.Right - ann.SizeScreenCoords.Width;
                }
                if (ann.LocationScreenCoords.Y + ann.SizeScreenCoords.Height > chartRect.Bottom)
                {
                    ann.LocationScreenCoords.Y = chartRect.Bottom - ann.SizeScreenCoords.Height;
                }
                if ((ann.LocationScreenCoords.X < chartRect.Left) || ann.LocationScreenCoords.Y < chartRect.Top)
                {
                    ann.LocationScreenCoords.X = (float)(chartRect.Left + 0.005 * (chartRect.Right - chartRect.Left));
                    ann.LocationScreenCoords.Y = (float)(chartRect.Top + 10 + GetEventAnnotationBaseHeight() + 4);
                }
                // Settings are saved only when the clamped spot differs from the stored one, so
                // redraws that do not move the note do not write settings.
                if ((ldData.chartViewSettings.EventListPosition[0] != ann.LocationScreenCoords.X) ||
                    (ldData.chartViewSettings.EventListPosition[1] != ann.LocationScreenCoords.Y))
                {
                    ldData.chartViewSettings.EventListPosition[0] = ann.LocationScreenCoords.X;
                    ldData.chartViewSettings.EventListPosition[1] = ann.LocationScreenCoords.Y;
                    SaveSettings();
                }
                ann.TextStyle.Font = new LightningChartLib.WPF.Charting.WpfFont(
                    System.Drawing.FontFamily.GenericMonospace, fontSize, System.Drawing.FontStyle.Regular);
                // The text is an upper-case translated heading, then one line per event with its
                // timestamp. For example, with NUMBER_OF_EVENTS_LIST_LIMIT at 5 and 8 events, it
                // holds the heading and 5 events, followed by three dot lines.
                string text = "";
                int k = 0;
                if (eventListWithAnnotations.Count > 0)
                {
                    text = dictionary.Translate("EventList").ToUpper() + Environment.NewLine;
                    for (int j = 0; j < eventListWithAnnotations.Count; j++)
                    {
                        EventType ev = eventListWithAnnotations[j];
                        if (j < eventListWithAnnotations.Count - 1) text += GetEventText(ev.eventData, true) + Environment.NewLine;
                        else text += GetEventText(ev.eventData, true);
                        k++;
                        if (k >= NUMBER_OF_EVENTS_LIST_LIMIT)
                        { text += "." + Environment.NewLine + "." + Environment.NewLine + "."; break; }
                    }
                }
                else
                    text = dictionary.Translate("EventList").ToUpper();
                ann.Text = text;
                // The size is estimated from character counts, not measured; 10 px of width is
                // added around the text before the note is brought in front of other annotations.
                SizeFloatXY annSize = GetAnnotationSize(text, fontSize);
                ann.SizeScreenCoords.Height = annSize.Height; ann.SizeScreenCoords.Width = annSize.Width + 10;
                ann.ChangeOrder(OrderChangeAction.BringToFront);
            }
            chart.EndUpdate();
        }

        /// <summary>
        /// Builds the display text for one event, one output line per line of ev.Text, each
        /// prefixed by the event ID and, if asked, a time stamp. With axisXFormat 2 or below, the
        /// time is formatted with the X axis label format, its line breaks turned into spaces.
        /// Otherwise it is the X axis value rounded to a whole number. For example, ID "3", time
        /// "00:01:05" and text "Start" give "3. 00:01:05 Start".
        /// </summary>
        private string GetEventText(EventLogger.EventType ev, bool withTimeStamp)
        {
            StringReader sr = new StringReader(ev.Text);
            string line = "";
            string text = "";
            string time = "";
            if (ldData.chartViewSettings.axisXFormat <= 2)
                time = RealDateTimeToZeroBasedDateTime(ev.Datetime, GetXAxisOffset()).ToString(
                    chart.ViewXY.XAxes[0].LabelsTimeFormat.Replace(Environment.NewLine, " "));
            else
                time = Math.Round(chart.ViewXY.XAxes[0].DateTimeToAxisValue(
                    RealDateTimeToZeroBasedDateTime(ev.Datetime, GetXAxisOffset())), 0).ToString();
            int i = 0;
            while ((line = sr.ReadLine()) != null)
            {
                string annText = "";
                annText = ev.eventID + ". ";
                if (withTimeStamp) annText += time;
                // Details (sender, translated type and translated state) are added only when
                // ShowDetails is on and the event has a type other than None.
                if (!ldData.eventLoggerSettings.ShowDetails || ev.TypeOfEvent == EventLogger.EventType.Types.None)
                    annText += " " + line + Environment.NewLine;
                else
                {
                    string detailsLine = ev.SenderName + ", ";
                    detailsLine += dictionary.Translate(ev.TypeOfEvent.ToString()) + ", ";
                    detailsLine += dictionary.Translate(ev.EventState.ToString());
                    annText += " " + detailsLine + ". " + line + Environment.NewLine;
                }
                text += annText; i++;
            }
            // Removes the last line break so that callers can join events with their own line
            // breaks.
            if (text.EndsWith(Environment.NewLine)) text = text.Remove(text.Length - 2);
            return text;
        }

        /// <summary>
        /// Estimates a text block's screen size as line count times line height and longest line
        /// length times character width. For example, 3 lines with the longest of 20 characters
        /// give 3 line heights by 20 character widths.
        /// </summary>
        private SizeFloatXY GetAnnotationSize(string text, int fontSize)
        {
            SizeFloatXY size=new SizeFloatXY();
            // Empty or null text gets a fixed 50 by 24 size, and a font size of zero or less is
            // treated as 12.
            if (string.IsNullOrEmpty(text)) { size.Width = 50; size.Height = 24; return size; }
            if (fontSize <= 0) fontSize = 12;
            StringReader sr = new StringReader(text);
            string line = "";
            int maxLength = 1;
            int lines = 0;
            while ((line = sr.ReadLine()) != null)
            {
                if (line.Length > maxLength) maxLength = line.Length;
                lines++;
            }
            if (lines == 0) lines = 1;
            size.Height = lines * GetAnnotationBaseHeight(fontSize);
            size.Width = maxLength * GetAnnotationBaseWidth(fontSize);
            return size;
        }

        /// <summary>
        /// Sets text, size, rotation and X position for each event note, using annotationStyle.
        /// Notes flagged isOpened keep their current text and size.
        /// </summary>
        private void SetAnnotationsSizeAndStyle(List<EventType> eventList, float startYCoord, int annotationStyle)
        {
            foreach (EventType ev in eventList)
            {
                if (!ev.isOpened) SetAnnotationTextAndSize(ev, annotationStyle);
                // Style 3 turns notes 90 degrees and moves the anchor to X = 1. All other styles
                // keep them unrotated with the anchor at X = 0.
                if (annotationStyle == 3) { ev.annotation.Anchor.X = 1; ev.annotation.RotateAngle = 90; }
                else { ev.annotation.Anchor.X = 0; ev.annotation.RotateAngle = 0; }
                // The note's X axis value follows its event cursor, so the note stays over the
                // event's spot when the axis scrolls or zooms.
                ev.annotation.LocationAxisValues.X = ev.cursor.ValueAtXAxis;
                double currY = 1;
                if (!chart.ViewXY.YAxes[0].CoordToValue(startYCoord, out currY, true))
                    ev.annotation.LocationAxisValues.Y = currY;
            }
        }

        /// <summary>
        /// Does nothing when the chart has no Y axes. Styles 0 and 1 show only the event ID in a 40
        /// px wide box one event line high. Other styles show the full event text without a time
        /// stamp, sized from its lines.
        /// </summary>
        private void SetAnnotationTextAndSize(EventType ev, int annotationStyle)
        {
            if (chart.ViewXY.YAxes == null) return;
            if (chart.ViewXY.YAxes.Count == 0) return;
            ev.annotation.TextStyle.Font = new LightningChartLib.WPF.Charting.WpfFont(
                System.Drawing.FontFamily.GenericMonospace, ldData.chartViewSettings.AnnotationFontSize, System.Drawing.FontStyle.Regular);
            if (annotationStyle == 0 || annotationStyle == 1)
            {
                ev.annotation.Text = ev.eventData.eventID;
                ev.annotation.SizeScreenCoords.Height = GetEventAnnotationBaseHeight();
                ev.annotation.SizeScreenCoords.Width = 40;
            }
            else
            {
                string text = GetEventText(ev.eventData, false);
                ev.annotation.Text = text;
                StringReader sr = new StringReader(ev.annotation.Text);
                string line = "";
                List<string> lines = new List<string>();
                while ((line = sr.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                // Height counts each line plus a 4 px gap between lines; 3 lines make 3 line
                // heights plus 8 px.
                float height = lines.Count * GetEventAnnotationBaseHeight() + (lines.Count - 1) * 4;
                float width = 1;
                foreach (string l in lines)
                {
                    if (l.Length * GetAnnotationBaseWidth((float)ev.annotation.TextStyle.Font.Size) + 20 > width)
                        width = l.Length * GetAnnotationBaseWidth((float)ev.annotation.TextStyle.Font.Size) + 20;
                }
                // The width grows from one character width in steps of one character width plus 4
                // px until it reaches the text width. For example, with a 7 px character and a
                // 10-character longest line, the text width is 90 and the steps 7, 18, 29 ... stop
                // at 95.
                float currWidth = GetAnnotationBaseWidth((float)ev.annotation.TextStyle.Font.Size);
                while (currWidth < width)  
                    currWidth += GetAnnotationBaseWidth((float)ev.annotation.TextStyle.Font.Size) + 4;
                ev.annotation.SizeScreenCoords.Height = height;
                ev.annotation.SizeScreenCoords.Width = currWidth;
            }
        }

        /// <summary>
        /// Stacks event notes downward so that they do not overlap. Each note starts at
        /// startYCoord, truncated to a whole pixel. From the second note on, it is moved down by
        /// one event line plus 4 px while any other note at or left of its X covers it. Each move
        /// restarts the scan, until nothing covers it or the Y coordinate reaches the chart bottom.
        /// When the list reaches NUMBER_OF_EVENTS_ANN_REORDER_LIMIT, no stacking is done and all
        /// notes share the start height.
        /// </summary>
        private void SetAnnotationPosition(List<EventType> eventList, float startYCoord, int annotationStyle)
        {
            System.Windows.Rect chartRect = chart.ViewXY.GetMarginsRect(true);
            double currY = 1;
            for (int i = 0; i < eventList.Count; i++)
            {   
                float yCoord = (int)startYCoord;
                // If the screen coordinate cannot be turned into an axis value, the note uses axis
                // value 1.
                if (!chart.ViewXY.YAxes[0].CoordToValue(yCoord, out currY, true))
                    currY = 1;
                eventList[i].annotation.LocationAxisValues.Y = currY;
                if (i > 0 && eventList.Count < NUMBER_OF_EVENTS_ANN_REORDER_LIMIT)
                {
                    bool found = true;
                    while (found && yCoord < chartRect.Bottom)
                    {
                        found = false;
                        for (int j = 0; j < eventList.Count; j++)
                        {
                            if (((eventList[j].annotation.LocationAxisValues.X)
                                <= (eventList[i].annotation.LocationAxisValues.X)
                                && (j != i)) ||
                                ((eventList[j].annotation.LocationAxisValues.X ==
                                eventList[i].annotation.LocationAxisValues.X) && (j < i)))
                            {
                                if (CheckIfCover(eventList[j].annotation, 
                                    eventList[i].annotation, annotationStyle))
                                {
                                    found = true;
                                    yCoord = yCoord + GetEventAnnotationBaseHeight() + 4;
                                    // A failed conversion leaves the note's Y unchanged while
                                    // yCoord still grows, so the outer loop ends at the chart
                                    // bottom at the latest.
                                    if (!chart.ViewXY.YAxes[0].CoordToValue(yCoord, out currY, true))
                                    {
                                        break;
                                    }
                                    eventList[i].annotation.LocationAxisValues.Y = currY;
                                    break;
                                }
                            }
                        }
                    }
                }
            }   
        }

        /// <summary>
        /// Two notes overlap when any sample point down the left edge of currentAnn lies within the
        /// rectangle of previousAnn. With no sample points, the notes are treated as not
        /// overlapping.
        /// </summary>
        private bool CheckIfCover(AnnotationXY previousAnn, AnnotationXY currentAnn, int annotationStyle)
        {
            System.Windows.Rect rect = GetAnnRect(previousAnn, annotationStyle);
            PointFloat[] points = GetControlPointsCoords(currentAnn, annotationStyle);
            if (points == null) return false;
            foreach (PointFloat point in points)
            {
                if (CheckIfPointOnRect(rect, point)) return true;
            }
            return false;
        }

        /// <summary>
        /// Includes a 1 px margin on every side, so notes that only touch still count as
        /// overlapping.
        /// </summary>
        private bool CheckIfPointOnRect(System.Windows.Rect rect, PointFloat point)
        {
            if (point.X >= rect.Left-1 && point.X <= rect.Right + 1)
            {
                if (point.Y >= rect.Top-1 && point.Y <= rect.Bottom + 1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns sample points down a vertical line at the note's X screen position. They start
        /// half a text line below the note's top and step by one text line plus 4 px while above
        /// the top plus the note's vertical extent. For example, a 16 px line and a 40 px extent
        /// give points at top + 8 and top + 28. The vertical extent is the note's Width under style
        /// 3, because that note is rotated, and its Height otherwise.
        /// </summary>
        private PointFloat[] GetControlPointsCoords(AnnotationXY ann, int annotationStyle)
        {
            float width = 0;
            float height = 0;
            if (annotationStyle == 3)
            {
                width = (float)ann.SizeScreenCoords.Width;
                height = (float)ann.SizeScreenCoords.Height;
            }
            else
            {
                width = (float)ann.SizeScreenCoords.Height;
                height = (float)ann.SizeScreenCoords.Width;
            }
            float yCoord = 0;
            float endYCoord = 0;
            yCoord = chart.ViewXY.YAxes[0].ValueToCoord(ann.LocationAxisValues.Y, true) + GetAnnotationBaseHeight((float)ann.TextStyle.Font.Size) / 2;
            List<float> yCoordList = new List<float>();
            endYCoord = chart.ViewXY.YAxes[0].ValueToCoord(ann.LocationAxisValues.Y, true) + width;
            while (yCoord < endYCoord)
            {
                yCoordList.Add(yCoord);
                yCoord = yCoord + GetAnnotationBaseHeight((float)ann.TextStyle.Font.Size) + 4;  
            }
            if (yCoordList.Count == 0) return null;
            PointFloat[] points = new PointFloat[yCoordList.Count];
            for (int i = 0; i < yCoordList.Count; i++)
            {
                points[i].X = chart.ViewXY.XAxes[0].ValueToCoord(ann.LocationAxisValues.X, true);
                points[i].Y = yCoordList[i];
            }
            return points;
        }

        /// <summary>
        /// Gives the note's screen rectangle from its axis location, extending right and down. Rect
        /// takes width before height, so under style 3 the note's Height is used horizontally and
        /// its Width vertically, which matches the 90 degree rotation; other styles use them
        /// unswapped.
        /// </summary>
        private System.Windows.Rect GetAnnRect(AnnotationXY ann, int annotationStyle)
        {
            float width = 0;
            float height = 0;
            if (annotationStyle == 3)
            {
                width = (float)ann.SizeScreenCoords.Width;
                height = (float)ann.SizeScreenCoords.Height;
            }
            else
            {
                width = (float)ann.SizeScreenCoords.Height;
                height = (float)ann.SizeScreenCoords.Width;
            }
            System.Windows.Rect rect = new System.Windows.Rect(
                chart.ViewXY.XAxes[0].ValueToCoord(ann.LocationAxisValues.X, true),
                chart.ViewXY.YAxes[0].ValueToCoord(ann.LocationAxisValues.Y, true), height, width);
            return rect;
        }

        /// <summary>
        /// Ticks exactly one annotation style menu item to match the saved style. Any value other
        /// than 0, 1 or 2 ticks the vertical item, and missing settings leave all items unchanged.
        /// </summary>
        private void RefreshEventAnnStyleCheckBoxes()
        {
            if (ldData == null) return;
            if (ldData.chartViewSettings == null) return;
            if (ldData.chartViewSettings.EventAnnotationStyle == 0)
            {
                cmAnnotationStyle_Short.IsChecked = true;
                cmAnnotationStyle_ShortWithList.IsChecked = false;
                cmAnnotationStyle_Horizontal.IsChecked = false;
                cmAnnotationStyle_Vertical.IsChecked = false;
            }
            else if (ldData.chartViewSettings.EventAnnotationStyle == 1)
            {
                cmAnnotationStyle_Short.IsChecked = false;
                cmAnnotationStyle_ShortWithList.IsChecked = true;
                cmAnnotationStyle_Horizontal.IsChecked = false;
                cmAnnotationStyle_Vertical.IsChecked = false;
            }
            else if(ldData.chartViewSettings.EventAnnotationStyle == 2)
            {
                cmAnnotationStyle_Short.IsChecked = false;
                cmAnnotationStyle_ShortWithList.IsChecked = false;
                cmAnnotationStyle_Horizontal.IsChecked = true;
                cmAnnotationStyle_Vertical.IsChecked = false;
            }
            else
            {
                cmAnnotationStyle_Short.IsChecked = false;
                cmAnnotationStyle_ShortWithList.IsChecked = false;
                cmAnnotationStyle_Horizontal.IsChecked = false;
                cmAnnotationStyle_Vertical.IsChecked = true;
            }
        }

    }
}
