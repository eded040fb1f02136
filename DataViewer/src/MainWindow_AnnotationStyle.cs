/*
 * Restyles the chart's annotations, line-series cursors and slope-finder canvas lines to match the
 * active color theme, and sizes annotations to the configured annotation font. Integer Tags group
 * the items by range: 0–999, 1000–1999, 2000–12999 (slope-finder items) and 13000 upward, where
 * tag 13000 is a shared annotation for the 13001–112999 group. UpdateAnnotationAndCursorColors
 * sets the theme look for every annotation and cursor, then recolors event annotations by type and
 * state. HighlightAnnotation and UnhighlightLines switch individual items between highlighted and
 * normal looks, and the option and annotation handlers pass their sender's Tag into the result and
 * close-symbol routines.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Views.ViewXY;
using dmslib;

using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Color = System.Windows.Media.Color;
using RadioButton = System.Windows.Controls.RadioButton;
using CheckBox = System.Windows.Controls.CheckBox;


namespace DataViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Resizes and re-fonts the annotations whose Tag is the given object, choosing the branch
        /// by the Tag's numeric range; tags from 13000 to 129999 are left as they are, and any Tag
        /// that is not a boxed int throws on the cast.
        /// </summary>
        public void SetAnnotationFontAndSize(object tag)
        {
            // Falls back to 10 when no settings are loaded; the font built below uses this local
            // value.
            int fontSize = 10;

            if (ldData != null)
            {
                if (ldData.chartViewSettings != null)
                    fontSize = ldData.chartViewSettings.AnnotationFontSize;
            }

            // Visits every annotation on the XY view, from last to first.
            for (int i = chart.ViewXY.Annotations.Count - 1; i >= 0; i--)
            {
                AnnotationXY annotation = chart.ViewXY.Annotations[i];

                // On object operands == compares references, so an annotation matches only when it
                // holds the same boxed Tag instance that was passed in, not merely an equal
                // number.
                if (annotation.Tag == tag)
                {
                    // Tags 0–999; this branch does the same work as the 1000–1999 and 2000–12999
                    // branches.
                    if ((int)annotation.Tag >= 0 && (int)annotation.Tag < 1000)
                    {
                        // Measures the text at the settings' font size and adds 15 to each side of
                        // the box, so text measured at 80×14 gives a 95×29 box.
                        SizeFloatXY size = GetAnnotationSize(annotation.Text, ldData.chartViewSettings.AnnotationFontSize);

                        annotation.SizeScreenCoords.Width = size.Width + 15f;
                        annotation.SizeScreenCoords.Height = size.Height + 15f;

                        // A regular GenericMonospace font at fontSize; the assignment repeated on
                        // the next line leaves the same result.
                        annotation.TextStyle.Font = new WpfFont(System.Drawing.FontFamily.GenericMonospace, Convert.ToInt32(fontSize), System.Drawing.FontStyle.Regular);

                        annotation.TextStyle.Font = new WpfFont(System.Drawing.FontFamily.GenericMonospace, Convert.ToInt32(fontSize), System.Drawing.FontStyle.Regular);
                    }
                    else if ((int)annotation.Tag >= 1000 && (int)annotation.Tag < 2000)
                    {
                        // Same measuring and 15-unit padding as the first branch, applied to tags
                        // 1000–1999.
                        SizeFloatXY size = GetAnnotationSize(annotation.Text, ldData.chartViewSettings.AnnotationFontSize);

                        annotation.SizeScreenCoords.Width = size.Width + 15f;
                        annotation.SizeScreenCoords.Height = size.Height + 15f;

                        annotation.TextStyle.Font = new WpfFont(System.Drawing.FontFamily.GenericMonospace, Convert.ToInt32(fontSize), System.Drawing.FontStyle.Regular);
                    }
                    else if ((int)annotation.Tag >= 2000 && (int)annotation.Tag < 13000)
                    {
                        // Slope-finder annotations (2000–12999) are sized and fonted the same way
                        // as the lower ranges.
                        SizeFloatXY size = GetAnnotationSize(annotation.Text, ldData.chartViewSettings.AnnotationFontSize);

                        annotation.SizeScreenCoords.Width = size.Width + 15f;
                        annotation.SizeScreenCoords.Height = size.Height + 15f;

                        annotation.TextStyle.Font = new WpfFont(System.Drawing.FontFamily.GenericMonospace, Convert.ToInt32(fontSize), System.Drawing.FontStyle.Regular);

                        annotation.TextStyle.Font = new WpfFont(System.Drawing.FontFamily.GenericMonospace, Convert.ToInt32(fontSize), System.Drawing.FontStyle.Regular);
                    }
                    else if ((int)annotation.Tag >= 13000 && (int)annotation.Tag < 130000)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the event annotation first, then runs the per-tag resize once for each
        /// annotation on the view.
        /// </summary>
        public void UpdateAnnotationsFontAndSize()
        {
            UpdateEventAnnotation();

            for (int i = chart.ViewXY.Annotations.Count - 1; i >= 0; i--)
            {
                AnnotationXY annotation = chart.ViewXY.Annotations[i];

                // Passing the annotation's own Tag object makes the reference check in
                // SetAnnotationFontAndSize match this annotation and any other annotation that
                // shares the same boxed instance.
                SetAnnotationFontAndSize(annotation.Tag);
            }
        }

        /// <summary>
        /// Applies the theme in _ldData.colorTheme to every annotation and cursor of _chart, then
        /// recolors event annotations; a theme value outside the four handled ones leaves colors
        /// untouched, though cursor widths and highlight are still reset.
        /// </summary>
        private void UpdateAnnotationAndCursorColors(LightningChart _chart, LDData _ldData)
        {
            // Removes any close symbol before restyling.
            RemoveCloseSymbol();

            ChartViewSettingsType currentViewSettings = _ldData.chartViewSettings;

            // BeginUpdate and EndUpdate bracket all the property changes so the chart redraws once
            // at the end instead of once per change.
            _chart.BeginUpdate();

            // Turns highlighting off and gives each annotation the theme fill and text color; the
            // last assignment to each property is the one that takes effect.
            foreach (AnnotationXY annotation in _chart.ViewXY.Annotations)
            {
                annotation.Highlight = Highlight.Off;

                // Default theme ends with a borderless light-blue fill and black text.
                if (_ldData.colorTheme == (int)ColorTheme.Default)
                {
                    annotation.BorderVisible = false;

                    annotation.Fill.Color = Colors.Red;
                    annotation.Fill.Color = Colors.LightBlue;
                    annotation.Fill.GradientColor = Colors.Red;
                    annotation.Fill.GradientColor = Colors.LightBlue;

                    annotation.TextStyle.Color = Colors.Red;
                    annotation.TextStyle.Color = Colors.Black;
                }
                else if (_ldData.colorTheme == (int)ColorTheme.Light)
                {
                    annotation.BorderVisible = false;

                    annotation.Fill.Color = Colors.Red;
                    annotation.Fill.Color = Colors.LightGray;
                    annotation.Fill.GradientColor = Colors.Red;
                    annotation.Fill.GradientColor = Colors.LightGray;

                    annotation.TextStyle.Color = Colors.Red;
                    annotation.TextStyle.Color = Colors.Black;
                }
                else if (_ldData.colorTheme == (int)ColorTheme.Material)
                {
                    annotation.BorderVisible = false;

                    annotation.Fill.Color = Colors.Red;
                    annotation.Fill.Color = Color.FromRgb(123, 164, 198);
                    annotation.Fill.GradientColor = Colors.Red;
                    annotation.Fill.GradientColor = Color.FromRgb(123, 164, 198);

                    annotation.TextStyle.Color = Colors.Red;
                    annotation.TextStyle.Color = Colors.Black;
                }
                else if (_ldData.colorTheme == (int)ColorTheme.White)
                {
                    // White is the only theme that shows a border, gray, around a white fill.
                    annotation.BorderVisible = true;
                    annotation.BorderLineStyle.Color = Colors.Gray;

                    annotation.Fill.Color = Colors.Red;
                    annotation.Fill.Color = Colors.White;
                    annotation.Fill.GradientColor = Colors.Red;
                    annotation.Fill.GradientColor = Colors.White;

                    annotation.TextStyle.Color = Colors.Red;
                    annotation.TextStyle.Color = Colors.Black;
                }
            }

            // Runs after the theme loop so event annotations override the theme fill; events with
            // any other type and state keep the theme colors.
            if (eventListWithAnnotations != null)
            {
                for (int i = 0; i < eventListWithAnnotations.Count; i++)
                {
                    // Threshold state gives a solid fill in the type's color (orange for Alarm,
                    // red for Alert), while Normal state fades from the type color to green.
                    if (eventListWithAnnotations[i].eventData.TypeOfEvent == EventLogger.EventType.Types.Alarm &&
                       eventListWithAnnotations[i].eventData.EventState == EventLogger.EventType.States.Threshold)
                    {
                        eventListWithAnnotations[i].annotation.Fill.Color = Colors.Orange;
                        eventListWithAnnotations[i].annotation.Fill.GradientColor = Colors.Orange;
                    }
                    else if (eventListWithAnnotations[i].eventData.TypeOfEvent == EventLogger.EventType.Types.Alarm &&
                            eventListWithAnnotations[i].eventData.EventState == EventLogger.EventType.States.Normal)
                    {
                        eventListWithAnnotations[i].annotation.Fill.Color = Colors.Orange;
                        eventListWithAnnotations[i].annotation.Fill.GradientColor = Colors.Green;
                    }
                    else if (eventListWithAnnotations[i].eventData.TypeOfEvent == EventLogger.EventType.Types.Alert &&
                            eventListWithAnnotations[i].eventData.EventState == EventLogger.EventType.States.Threshold)
                    {
                        eventListWithAnnotations[i].annotation.Fill.Color = Colors.Red;
                        eventListWithAnnotations[i].annotation.Fill.GradientColor = Colors.Red;
                    }
                    else if (eventListWithAnnotations[i].eventData.TypeOfEvent == EventLogger.EventType.Types.Alert &&
                            eventListWithAnnotations[i].eventData.EventState == EventLogger.EventType.States.Normal)
                    {
                        eventListWithAnnotations[i].annotation.Fill.Color = Colors.Red;
                        eventListWithAnnotations[i].annotation.Fill.GradientColor = Colors.Green;
                    }
                }
            }

            // Each cursor gets simple highlight, a width chosen by tag range and a theme color.
            foreach (LineSeriesCursor cursor in _chart.ViewXY.LineSeriesCursors)
            {
                cursor.Highlight = Highlight.Simple;

                // The bounds are exclusive: tag 5000 gets width 4 and tag 50000 width 1, but tags
                // exactly 2000 or 13000 fall through to width 2.
                if ((int)cursor.Tag > 2000 && (int)cursor.Tag < 13000)
                    cursor.LineStyle.Width = 4;
                else if ((int)cursor.Tag > 13000 && (int)cursor.Tag < 113000)
                    cursor.LineStyle.Width = 1;
                else
                    cursor.LineStyle.Width = 2;

                // The Default theme colors tags 13001–112999 dark slate and all other
                // non-slope-finder cursors light blue.
                if (_ldData.colorTheme == (int)ColorTheme.Default)
                {
                    // Slope-finder cursors (2001–12999) are made transparent rather than colored,
                    // so their lines on the canvas carry the visible color.
                    if ((int)cursor.Tag > 2000 && (int)cursor.Tag < 13000)
                        ShowOrHideSlopeFinderCursors(cursor, false);
                    else
                    if ((int)cursor.Tag > 13000 && (int)cursor.Tag < 113000)
                    {
                        cursor.LineStyle.Color = Colors.DarkGray;
                        cursor.LineStyle.Color = Color.FromRgb(71, 73, 87);
                    }
                    else
                    {
                        cursor.LineStyle.Color = Colors.Red;
                        cursor.LineStyle.Color = Colors.LightBlue;
                    }

                    // Track points use the same light blue as the ordinary cursors in this theme.
                    cursor.TrackPoint.Color1 = Colors.LightBlue;
                    cursor.TrackPoint.Color2 = Colors.LightBlue;
                    cursor.TrackPoint.Color3 = Colors.LightBlue;

                    // Called once per cursor, so the canvas lines are restyled again for each
                    // cursor in the collection.
                    UpdateSlopeFinderLines(Brushes.White);
                }
                else if (_ldData.colorTheme == (int)ColorTheme.Light)
                {
                    // Light, Material and White take the opposite split from Default: tags up to
                    // 2000 or from 113000 get dark slate (71, 73, 87), while tags 13000–112999
                    // fall to the else branch.
                    if ((int)cursor.Tag > 2000 && (int)cursor.Tag < 13000)
                        ShowOrHideSlopeFinderCursors(cursor, false);
                    else
                    if ((int)cursor.Tag < 13000 || (int)cursor.Tag >= 113000)
                    {
                        // For cursor tag 500 the result is the dark slate color (71, 73, 87).
                        cursor.LineStyle.Color = Colors.DarkGray;
                        cursor.LineStyle.Color = Color.FromRgb(71, 73, 87);
                    }
                    else
                    {
                        // In Light this branch also ends with the same slate, so both groups look
                        // alike.
                        cursor.LineStyle.Color = Colors.Red;
                        cursor.LineStyle.Color = Color.FromRgb(71, 73, 87);
                    }

                    cursor.TrackPoint.Color1 = Color.FromRgb(71, 73, 87);
                    cursor.TrackPoint.Color2 = Color.FromRgb(71, 73, 87);
                    cursor.TrackPoint.Color3 = Color.FromRgb(71, 73, 87);

                    // The slope-finder lines take the same slate brush as the track points.
                    UpdateSlopeFinderLines(new SolidColorBrush(Color.FromRgb(71, 73, 87)));
                }
                else if (_ldData.colorTheme == (int)ColorTheme.Material)
                {
                    if ((int)cursor.Tag > 2000 && (int)cursor.Tag < 13000)
                        ShowOrHideSlopeFinderCursors(cursor, false);
                    else
                    if ((int)cursor.Tag < 13000 || (int)cursor.Tag >= 113000)
                    {
                        cursor.LineStyle.Color = Colors.DarkGray;
                        cursor.LineStyle.Color = Color.FromRgb(71, 73, 87);
                    }
                    else
                    {
                        cursor.LineStyle.Color = Colors.Red;
                        cursor.LineStyle.Color = Color.FromRgb(71, 73, 87);
                    }

                    cursor.TrackPoint.Color1 = Color.FromRgb(71, 73, 87);
                    cursor.TrackPoint.Color2 = Color.FromRgb(71, 73, 87);
                    cursor.TrackPoint.Color3 = Color.FromRgb(71, 73, 87);

                    UpdateSlopeFinderLines(new SolidColorBrush(Color.FromRgb(71, 73, 87)));
                }
                else if (_ldData.colorTheme == (int)ColorTheme.White)
                {
                    // White differs from Light and Material only in its else branch, which ends
                    // gray.
                    if ((int)cursor.Tag > 2000 && (int)cursor.Tag < 13000)
                        ShowOrHideSlopeFinderCursors(cursor, false);
                    else
                    if ((int)cursor.Tag < 13000 || (int)cursor.Tag >= 113000)
                    {
                        cursor.LineStyle.Color = Colors.DarkGray;
                        cursor.LineStyle.Color = Color.FromRgb(71, 73, 87);
                    }
                    else
                    {
                        cursor.LineStyle.Color = Colors.Red;
                        cursor.LineStyle.Color = Colors.Gray;
                    }

                    cursor.TrackPoint.Color1 = Color.FromRgb(71, 73, 87);
                    cursor.TrackPoint.Color2 = Color.FromRgb(71, 73, 87);
                    cursor.TrackPoint.Color3 = Color.FromRgb(71, 73, 87);

                    UpdateSlopeFinderLines(new SolidColorBrush(Color.FromRgb(71, 73, 87)));
                }
            }

            // Releases the batch started by BeginUpdate so the chart renders all changes together.
            _chart.EndUpdate();
        }

        /// <summary>
        /// Hides a cursor by making its line transparent, or shows it in the theme color; with
        /// visible true and an unhandled theme value the color is left as it was.
        /// </summary>
        private void ShowOrHideSlopeFinderCursors(LineSeriesCursor cursor, bool visible)
        {
            // Every handled theme except Default shows the cursor in slate (71, 73, 87); Default
            // shows it gray.
            if (visible)
            {
                if (ldData.colorTheme == (int)ColorTheme.Default)
                {
                    cursor.LineStyle.Color = Colors.Red;
                    cursor.LineStyle.Color = Colors.Gray;
                }
                else if (ldData.colorTheme == (int)ColorTheme.Light)
                {
                    cursor.LineStyle.Color = Colors.Red;
                    cursor.LineStyle.Color = Color.FromRgb(71, 73, 87);
                }
                else if (ldData.colorTheme == (int)ColorTheme.Material)
                {
                    cursor.LineStyle.Color = Colors.Red;
                    cursor.LineStyle.Color = Color.FromRgb(71, 73, 87);
                }
                else if (ldData.colorTheme == (int)ColorTheme.White)
                {
                    cursor.LineStyle.Color = Colors.Red;
                    cursor.LineStyle.Color = Color.FromRgb(71, 73, 87);
                }
            } 
            else
            {
                // Hiding keeps the cursor in the collection and only sets its line to Transparent.
                cursor.LineStyle.Color = Colors.Red;
                cursor.LineStyle.Color = Colors.Transparent;
            }
        }

        /// <summary>
        /// Paints canvas Lines and matching CrossPointSymbols with the given brush for every
        /// slope-finder annotation, reading the theme-independent colors only from the brush
        /// argument.
        /// </summary>
        private void UpdateSlopeFinderLines(Brush color)
        {
            foreach (AnnotationXY annotation in chart.ViewXY.Annotations)
            {
                // Only annotations tagged 2001–12999 trigger the canvas scan.
                if ((int)annotation.Tag > 2000 && (int)annotation.Tag < 13000)
                {
                    object tag = annotation.Tag;

                    // Every Line child is repainted regardless of its own Tag, while
                    // CrossPointSymbols are repainted only when their Tag equals the annotation's.
                    foreach (object o in canvas.Children)
                    {
                        // These are reset for every child, so each child is handled alone and
                        // symbol2 never holds a value.
                        Line line = null; CrossPointSymbol symbol1 = null; CrossPointSymbol symbol2 = null;

                        if (o is Line)
                        {
                            Line l = o as Line;

                            line = l;
                        }

                        if (o is CrossPointSymbol)
                        {
                            CrossPointSymbol cps = o as CrossPointSymbol;

                            if ((int)cps.Tag == (int)tag)
                            {
                                if (symbol1 == null)
                                    symbol1 = cps;
                                else
                                    symbol2 = cps;
                            }
                        }

                        // The two symbol checks below repaint a matching CrossPointSymbol through
                        // its own SetColor.
                        if (line != null)
                            line.Stroke = color;

                        if (symbol1 != null)
                            symbol1.SetColor(color);

                        if (symbol2 != null)
                            symbol2.SetColor(color);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the annotation with the given tag the theme highlight look: a fill fading to white
        /// (or a light blue in Material) with black text.
        /// </summary>
        private void HighlightAnnotation(object tag)
        {
            bool cGOT = false;

            // Tags 13001–112999 form a group that shares the annotation tagged 13000, so
            // highlighting any member also highlights that shared annotation.
            if ((int)tag > 13000 && (int)tag < 113000)
                cGOT = true;

            foreach (AnnotationXY annotation in chart.ViewXY.Annotations)
            {
                // Compares unboxed ints, unlike SetAnnotationFontAndSize, so any annotation with
                // an equal number matches.
                if ((int)annotation.Tag == (int)tag || (cGOT && (int)annotation.Tag == 13000))
                {
                    if (ldData.colorTheme == (int)ColorTheme.Default)
                    {
                        // Default ends with light blue fading to white and black text; the earlier
                        // assignments are overwritten.
                        annotation.Fill.Color = Colors.White;
                        annotation.Fill.Color = Colors.LightBlue;
                        annotation.Fill.GradientColor = Colors.Red;
                        annotation.Fill.GradientColor = Colors.White;

                        annotation.TextStyle.Color = Colors.White;
                        annotation.TextStyle.Color = Colors.Black;
                    }
                    else if (ldData.colorTheme == (int)ColorTheme.Light)
                    {
                        annotation.Fill.Color = Colors.White;
                        annotation.Fill.Color = Colors.LightGray;
                        annotation.Fill.GradientColor = Colors.Red;
                        annotation.Fill.GradientColor = Colors.White;

                        annotation.TextStyle.Color = Colors.White;
                        annotation.TextStyle.Color = Colors.Black;
                    }
                    else if (ldData.colorTheme == (int)ColorTheme.Material)
                    {
                        annotation.Fill.Color = Colors.White;
                        annotation.Fill.Color = Color.FromRgb(123, 164, 198);
                        annotation.Fill.GradientColor = Colors.Red;
                        annotation.Fill.GradientColor = Color.FromRgb(171, 196, 216);

                        annotation.TextStyle.Color = Colors.White;
                        annotation.TextStyle.Color = Colors.Black;
                    }
                    else if (ldData.colorTheme == (int)ColorTheme.White)
                    {
                        annotation.Fill.Color = Colors.White;
                        annotation.Fill.Color = Colors.LightGray;
                        annotation.Fill.GradientColor = Colors.Red;
                        annotation.Fill.GradientColor = Colors.White;

                        annotation.TextStyle.Color = Colors.White;
                        annotation.TextStyle.Color = Colors.Black;
                    }
                }
            }
        }

        /// <summary>
        /// When the pointer leaves a GOTOptions or AnnWithCursorOptions panel, restores normal
        /// widths for the lines that share the panel's Tag; other senders are ignored.
        /// </summary>
        private void AnnOptions_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is GOTOptions)
            {
                GOTOptions options = sender as GOTOptions;

                UnhighlightLines(options.Tag);
            }
            else if (sender is AnnWithCursorOptions)
            {
                AnnWithCursorOptions options = sender as AnnWithCursorOptions;

                UnhighlightLines(options.Tag);
            }
        }

        /// <summary>
        /// Clears the close symbol, then recomputes the cursor result for the radio button's Tag;
        /// the sender must be a RadioButton or rb is null.
        /// </summary>
        private void rbANCO_Changed(object sender, RoutedEventArgs e)
        {
            RemoveCloseSymbol();

            RadioButton rb = sender as RadioButton;

            UpdateCursorResult(rb.Tag);
        }

        /// <summary>
        /// Checkbox counterpart: clears the close symbol and recomputes the results for the
        /// checkbox's Tag through UpdateCursorsResults.
        /// </summary>
        private void cbGOTOption_Changed(object sender, RoutedEventArgs e)
        {
            RemoveCloseSymbol();

            CheckBox cb = sender as CheckBox;

            UpdateCursorsResults(cb.Tag);
        }

        /// <summary>
        /// Undoes highlighting by restoring the default width 2 on the items in the tag's range;
        /// tags in 1000–1999 and from 13000 up change nothing.
        /// </summary>
        private void UnhighlightLines(object tag)
        {
            // For tags 0–999 the cursor with the same Tag is reset, matching the width 2 set in
            // UpdateAnnotationAndCursorColors.
            if ((int)tag >= 0 && (int)tag < 1000)
            {
                foreach (LineSeriesCursor cursor in chart.ViewXY.LineSeriesCursors)
                {
                    if ((int)cursor.Tag == (int)tag)
                    {
                        cursor.LineStyle.Width = 2;
                    }
                }
            }

            // Slope-finder tags 2000–12999 live as Line shapes on the canvas, so their
            // StrokeThickness is reset instead of a cursor width; every Line Tag must be a boxed
            // int for the cast.
            if ((int)tag >= 2000 && (int)tag < 13000)
            {
                foreach (object o in canvas.Children)
                {
                    if (o is Line)
                    {
                        Line line = o as Line;

                        if ((int)line.Tag == (int)tag)
                        {
                            line.StrokeThickness = 2;
                        }
                    }
                }
            }
        }

        private void Annotation_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Releasing the mouse on an annotation adds a close symbol for that annotation; the
        /// restyle and option handlers remove it again.
        /// </summary>
        private void annotation_MouseUp(object sender, MouseEventArgs e)
        {
            AddCloseSymbol(sender);
        }
    }
}
