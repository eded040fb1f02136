/*
 * Mouse handlers for chart annotations and line-series cursors, which choose what to do from the
 * integer Tag of the sender. Tags below 1000 are result cursors with option panels. Tags 1000–1999
 * are user text annotations, 2000–12999 are slope finders with canvas lines and GOTOptions panels,
 * 13000 is the event-style annotation, and higher tags are event annotations kept in
 * eventListWithAnnotations. Hovering over an item thickens or expands it, and leaving it restores
 * everything through UpdateAnnotationAndCursorColors. Dragging an event cursor sets editingEvent
 * in cursor_MovedByMouse. cursor_MouseUp then saves the new time through EventLogger or moves the
 * cursor back, and clears the flag.
 */
using System; // DateTime
using System.Linq;
using System.Windows; // MainWindow : Window
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using LightningChartLib.WPF.Charting; // Axes , XYSeries
using LightningChartLib.WPF.Charting.Cursors;
using System.Windows.Threading;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Markers;
using System.Timers;
using System.Windows.Interop;
using dmslib;

namespace DataViewer
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// A left press does nothing here. Any other button acts according to the annotation's Tag
		/// range.
		/// </summary>
		private void annotation_MouseDown(object sender, System.Windows.Input.MouseEventArgs e)
		{
			RemoveCloseSymbol();
			LightningChartLib.WPF.Charting.Annotations.AnnotationXY annotation = sender as LightningChartLib.WPF.Charting.Annotations.AnnotationXY;
			
			if(e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
			{
			}
			else
			{
				if((int)annotation.Tag < 1000) // annotacje wyliczane
				{
					// ChartViewContextMenuOpening swallows exactly one opening while this flag is
					// set and then clears it.
					lockContextMenuForOneClick = true;	// zaraz przy pierwszej okazji po wejściu w tryb kursorów wyników plikuje się context menu (nie wiem dlaczego) - ta flaga wymusi zablokowanie ContextMenu przy pierwszym kliknięciu w annotację
					Point pointInChart = e.GetPosition(canvas);
					double xx = pointInChart.X;
					double yy = pointInChart.Y;
					// Option panels are canvas children that share the annotation's Tag. The one
					// that matches is moved to the click point in canvas coordinates and shown.
					foreach(var child in canvas.Children)
					{
						if(child is AnnWithCursorOptions)
						{
							AnnWithCursorOptions annWithCursorOptions = child as AnnWithCursorOptions;
							if((int)annWithCursorOptions.Tag == (int)annotation.Tag)
							{
								Canvas.SetTop(annWithCursorOptions, yy);
								Canvas.SetLeft(annWithCursorOptions, xx);
								annWithCursorOptions.Visibility = Visibility.Visible;
							}
						}
					}        	
				}
				else if((int)annotation.Tag >= 1000 && (int)annotation.Tag < 2000) // annotacje dodane
				{

					// Adnotation is a separate window, so the click is converted to screen
					// coordinates for positioning it.
					Point screenPosition = this.PointToScreen(e.GetPosition(this));
					
					Adnotation adnotation = new Adnotation(screenPosition.X, screenPosition.Y);
					
					int mistake; int color;
					
					// The dialog's returned text replaces the annotation text, and font and size
					// are then reapplied for that tag.
					annotation.Text = adnotation.ShowWindow(this, annotation.Text, annotation.Tag, out mistake, out color);
					SetAnnotationFontAndSize((object)annotation.Tag);
				}
				else if((int)annotation.Tag >= 2000 && (int)annotation.Tag < 13000) // slope findery
				{
					lockContextMenuForOneClick = true;	// zaraz przy pierwszej okazji po wejściu w tryb kursorów wyników plikuje się context menu (nie wiem dlaczego) - ta flaga wymusi zablokowanie ContextMenu przy pierwszym kliknięciu w annotację
					Point pointInChart = e.GetPosition(canvas);
					double xx = pointInChart.X;
					double yy = pointInChart.Y;
					// Works the same way as the computed-annotation branch, but with GOTOptions
					// panels for slope finders.
					foreach(var child in canvas.Children)
					{
						if(child is GOTOptions)
						{
							GOTOptions gotOptions = child as GOTOptions;
							if((int)gotOptions.Tag == (int)annotation.Tag)
							{
								Canvas.SetTop(gotOptions, yy);
								Canvas.SetLeft(gotOptions, xx);
								gotOptions.Visibility = Visibility.Visible;
							}
						}
					}        	
				}
			}
		}
		
		private void annotation_MouseOverOn(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// BeginUpdate/EndUpdate batch all of the highlighting below into a single redraw.
			chart.BeginUpdate();
			LightningChartLib.WPF.Charting.Annotations.AnnotationXY annotation = sender as LightningChartLib.WPF.Charting.Annotations.AnnotationXY;
			
			HighlightAnnotation(annotation.Tag);
			
			if((int)annotation.Tag >= 0 && (int)annotation.Tag < 1000)
			{
				// The result cursor with the same Tag as the hovered annotation is drawn at width
				// 4 until mouse-over-off restores the colors.
				foreach(var cursor in chart.ViewXY.LineSeriesCursors)
				{
					if((int)cursor.Tag == (int)annotation.Tag)
					{
						cursor.LineStyle.Width = 4;
					}
				}
			}
			else if((int)annotation.Tag >= 2000 && (int)annotation.Tag < 13000)
			{
				// Slope-finder lines drawn on the canvas carry their finder's Tag and are
				// thickened along with it.
				foreach(var shape in canvas.Children)
				{
					if(shape is System.Windows.Shapes.Line)
					{
						System.Windows.Shapes.Line line = shape as System.Windows.Shapes.Line;
						if((int)line.Tag == (int)annotation.Tag)
						{
							line.StrokeThickness = 4;
						}
					}
					
				}
				
				foreach(var cursor in chart.ViewXY.LineSeriesCursors)
				{
					if((int)cursor.Tag == (int)annotation.Tag)
					{
						ShowOrHideSlopeFinderCursors(cursor, true);
					}
				}
			}
			else if((int)annotation.Tag > 13000 && (int)annotation.Tag < 113000)	// events
			{
				// A tag of exactly 13000 (the style annotation) fails the strict > test, so this
				// branch is skipped for it.
				annotation.ChangeOrder(LightningChartLib.WPF.Charting.OrderChangeAction.ToFront);
				
				if((int)annotation.Tag > 13000 && (int)annotation.Tag < 113000)
				{
					if(eventListWithAnnotations == null) return;
					if(ldData == null) return;
					if(ldData.chartViewSettings == null) return;
					
					// Entries before the hovered one are marked closed. The loop breaks at the
					// match, so entries after it keep their isOpened state.
					for(int i = 0; i < eventListWithAnnotations.Count; i++)
					{
						if(eventListWithAnnotations[i].annotation == annotation)
						{
							// najechałem na annotację zdarzenia, jeśli jej tryb jest "Short" to rozwinie się mała "Long"
							if(eventListWithAnnotations[i].eventData != null)
							{
								// Only the Short (0) and ShortWithList (1) styles are expanded,
								// using text mode 2. The other styles already show full text.
								if(ldData.chartViewSettings.EventAnnotationStyle == 0 || ldData.chartViewSettings.EventAnnotationStyle == 1) // short lub short with list
								{
									SetAnnotationTextAndSize(eventListWithAnnotations[i], 2);
									eventListWithAnnotations[i].isOpened = true;
									eventListWithAnnotations[i].annotation.BorderVisible = true;
								}
							}
							
							break;
						}
						else
						{
							// zamykam też wszystkie ewentualne pozostałe otwarte
							eventListWithAnnotations[i].isOpened = false;
						}
					}
				}
			}
			
			// The close symbol is attached to whatever was hovered, whatever its Tag.
			AddCloseSymbol(sender);
			
			chart.EndUpdate();
		}
		
		private void annotation_MouseOverOff(object sender, System.Windows.Input.MouseEventArgs e)
		{
			LightningChartLib.WPF.Charting.Annotations.AnnotationXY annotation = sender as LightningChartLib.WPF.Charting.Annotations.AnnotationXY;
			// Colors of the whole chart are restored first, which undoes the width-4 cursors set
			// during hover.
			UpdateAnnotationAndCursorColors(chart, ldData);
			RemoveCloseSymbol();
			
			// This covers result cursors, added annotations and slope finders. Tag 13000 itself
			// falls into neither branch.
			if((int)annotation.Tag >= 0 && (int)annotation.Tag < 13000)
			{
				UnhighlightLines(annotation.Tag);
			}
			else if((int)annotation.Tag > 13000 && (int)annotation.Tag < 113000)
			{
				if(ldData == null) return;
				if(ldData.chartViewSettings == null) return;
	
				// skracam eventy z powrotem
				if(ldData.chartViewSettings.EventAnnotationStyle > 1) return;
				if(eventListWithAnnotations == null) return;
				for(int i = 0; i < eventListWithAnnotations.Count; i++)
				{
					eventListWithAnnotations[i].isOpened = false;		// bez warunków - ma być zawsze zamknięty

					if(eventListWithAnnotations[i].annotation == annotation)
					{
						if(eventListWithAnnotations[i].eventData != null)
						{
							bool filterButtonEnabled = false;
							// When the style-mode annotation (Tag 13000) is present, events
							// collapse to text mode 1 instead of mode 0.
							foreach(var ann in chart.ViewXY.Annotations)
							{
								if((int)ann.Tag == 13000)
								{
									filterButtonEnabled = true;
									break;
								}
							}
							
							if(filterButtonEnabled)
								SetAnnotationTextAndSize(eventListWithAnnotations[i], 1);
							else
								SetAnnotationTextAndSize(eventListWithAnnotations[i], 0);
							
							// With color theme 3 the border stays visible.
							if(ldData.colorTheme != 3)
								eventListWithAnnotations[i].annotation.BorderVisible = false;
						}
					}
				}
				
			}
		}
		
		/// <summary>
		/// A close symbol carries the Tag of the item it belongs to, so the same Tag ranges decide
		/// what gets closed.
		/// </summary>
		private void CloseButton_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			dmslib.CloseSymbol closeSymbol = sender as dmslib.CloseSymbol;

			if((int)closeSymbol.Tag > 13000 && (int)closeSymbol.Tag < 113000)
			{
				if(eventListWithAnnotations == null) return;
					
				for(int i = 0; i < eventListWithAnnotations.Count; i++)
				{
					// Every entry is marked closed, not only the matching one.
					EventType current = eventListWithAnnotations[i];
					current.isOpened = false;

					if((int)closeSymbol.Tag == (int)current.annotation.Tag)
					{
						// search for event on event list and remove it from it
						
						if(current.eventData.IsReadOnly)
						{
							// Read-only events are never removed. They only produce an error
							// message.
							MessageBox.Show(dictionary.Translate("CannotEditOrRemoveReadOnlyEvents"), dictionary.Translate("Error"));
						}
						else if(dmslib.MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToRemoveEvent?"), dictionary.Translate("Warning")))
						{
							// The event is removed from the database first and then from the
							// chart's event list.
							RemoveEventFromDatabase(current.eventData);
							RemoveEvent(current);
						}
					}
				}
			}
			else if((int)closeSymbol.Tag == 13000) // oznacza główną annotację od trybów skracania eventów
			{
				// Closing the style annotation resets the event annotations to Short (0) and then
				// refreshes the menu checks, the labels and the colors.
				ldData.chartViewSettings.EventAnnotationStyle = 0;
				RefreshEventAnnStyleCheckBoxes();
				UpdateEventAnnotation();
				UpdateAnnotationAndCursorColors(chart, ldData);	// potrzebne bo zmieniono wygląd annotacji RTMD - nie usuwano wtedy kolorów
			}
			else
			{
				// All other tags are handed to RemoveAnnotiation.
				RemoveAnnotiation(closeSymbol.Tag);
			}
			RemoveCloseSymbol();
		}
		
		private void cursor_MouseOverOn(object sender, System.Windows.Input.MouseEventArgs e)
		{
			LightningChartLib.WPF.Charting.Views.ViewXY.LineSeriesCursor cursor = sender as LightningChartLib.WPF.Charting.Views.ViewXY.LineSeriesCursor;
			HighlightAnnotation(cursor.Tag);
			
			// Result cursors and event cursors are thickened. Slope-finder cursors are shown
			// through ShowOrHideSlopeFinderCursors instead.
			if((int)cursor.Tag >= 0 && (int)cursor.Tag < 1000)
			{
				cursor.LineStyle.Width = 4;
			}
			else if((int)cursor.Tag >= 2000 && (int)cursor.Tag < 13000)
			{
				ShowOrHideSlopeFinderCursors(cursor, true);
			}
			else if((int)cursor.Tag >= 13000 && (int)cursor.Tag < 130000)
			{
				cursor.LineStyle.Width = 4;
			}
		}
		
		private void cursor_MouseOverOff(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Clears any mouse cursor override that was set while hovering, then restores the
			// default colors and widths.
			System.Windows.Input.Mouse.OverrideCursor = null;
			UpdateAnnotationAndCursorColors(chart, ldData);
		}

		private void cursor_MouseUp(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// The guards require the event list and at least one X axis, because the cursor
			// position is converted through that axis.
			if(eventListWithAnnotations == null) return;
			if(chart == null) return;
			if(chart.ViewXY == null) return;
			if(chart.ViewXY.XAxes == null) return;
			if(chart.ViewXY.XAxes.Count == 0) return;
			
			LightningChartLib.WPF.Charting.Views.ViewXY.LineSeriesCursor cursor = sender as LightningChartLib.WPF.Charting.Views.ViewXY.LineSeriesCursor;
			
			// mouse up szukający odpowiedniej ikony zdarzenia powiązanej z kursorem i wysyłający edycję do bazy danych
			foreach(var ev in eventListWithAnnotations)
			{
				if(ev.cursor != null)
				{
					if(ev.cursor == cursor)
					{
						// The cursor's axis value is converted back to a DateTime with the current
						// X-axis offset. If it equals the stored time, the cursor was not moved
						// and nothing is saved or reverted.
						if(ev.eventData.Datetime != AxisValueToDateTime(cursor.ValueAtXAxis, GetXAxisOffset()))
						{
							// The logger is built for the currently selected database's job
							// identifier and IP.
							dmslib.EventLogger eventLogger = new dmslib.EventLogger(databaseList[currentDbIndex].jobList[currentJobIndex].identifier, mainData, databaseList[currentDbIndex].ip);
							dmslib.EventLogger.EventType eventType = ev.eventData;
							
							if(eventType.IsReadOnly)
							{
								MessageBox.Show(dictionary.Translate("CannotEditOrRemoveReadOnlyEvents"), dictionary.Translate("Error"));
								// Read-only events snap back to their stored time.
								ev.cursor.ValueAtXAxis = DateTimeToAxisValue(ev.eventData.Datetime, GetXAxisOffset());
							}
							else
							{
								// On confirmation the new time is written to the database.
								// Otherwise the cursor returns to the stored time. In both cases
								// the label is refreshed afterwards.
								if(dmslib.MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToSaveChanges?"), dictionary.Translate("EditEvent")))
								{
									eventType.Datetime = AxisValueToDateTime(cursor.ValueAtXAxis, GetXAxisOffset());
									eventLogger.UpdateEvent(eventType);
								}
								else
								{
									ev.cursor.ValueAtXAxis = DateTimeToAxisValue(eventType.Datetime, GetXAxisOffset());
								}
								
								UpdateEventAnnotation(cursor);
							}
						}
						// Only the first event bound to this cursor is handled.
						break;
					}
				}
			}
		
			editingEvent = false;
		}
		
		private void cursor_MovedByMouse(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// editingEvent stays true for the whole drag until cursor_MouseUp. Rescaling is turned
			// off so the axes don't move under the cursor.
			editingEvent = true;
			rescalingMode = RescalingMode.None;
			
			LightningChartLib.WPF.Charting.Views.ViewXY.LineSeriesCursor cursor = sender as LightningChartLib.WPF.Charting.Views.ViewXY.LineSeriesCursor;
			
			int index = eventListWithAnnotations.FindIndex(x => x.cursor == cursor);	// znajduje event lista z kursorem tym, którego ruszamy
			
			// If no event uses this cursor (index -1), the cursor is simply moved and its
			// annotation updated.
			if(index != -1)
			{
				if(eventListWithAnnotations[index].eventData.IsReadOnly)
				{
					MessageBox.Show(dictionary.Translate("CannotEditOrRemoveReadOnlyEvents"), dictionary.Translate("Error"));
					// A read-only event's cursor is put back at once and editing ends, so
					// cursor_MouseUp finds no change.
					eventListWithAnnotations[index].cursor.ValueAtXAxis = DateTimeToAxisValue(eventListWithAnnotations[index].eventData.Datetime, GetXAxisOffset());
					editingEvent = false;
					return;
				}
			}
			
			
			UpdateEventAnnotation(cursor);			
			Mouse.UpdateCursor();
		}
		
		private void cursor_PositionChanged(object senderOrig, LightningChartLib.WPF.Charting.Views.ViewXY.PositionChangedEventArgs e)
		{
			LightningChartLib.WPF.Charting.Views.ViewXY.LineSeriesCursor cursor = senderOrig as LightningChartLib.WPF.Charting.Views.ViewXY.LineSeriesCursor;
			
			// Result cursors are clamped to the X range covered by the first and last point of
			// each non-empty series. The checks use e.NewValue, so when several series are out of
			// range, the last one checked decides. For example, with series spanning 0–10 and 0–5
			// and a NewValue of 8, the cursor ends at 5.
			if((int)cursor.Tag >= 0 && (int)cursor.Tag < 1000)
			{
				// the cursor is kept inside the range of the data
				foreach(var series in chart.ViewXY.PointLineSeries)
				{
					if(series.PointCount > 0)
					{
						if(e.NewValue > series.Points[series.PointCount - 1].X)
							cursor.ValueAtXAxis = series.Points[series.PointCount - 1].X;
						else if(e.NewValue < series.Points[0].X)
							cursor.ValueAtXAxis = series.Points[0].X;
					}
				}
				
				// Rendering of this move is cancelled, and the cursor's result is recalculated
				// from the clamped position.
				e.CancelRendering = true;
				UpdateCursorResult(cursor.Tag);
			}
			else if((int)cursor.Tag >= 2000 && (int)cursor.Tag < 13000)
			{
				// The series index comes from the Tag's hundreds. For example, Tag 2345 gives
				// 2345/100 − 20 = 3, and Tag 2000 gives series 0.
				int seriesIndex = (int)cursor.Tag / 100 - 20;
				PointLineSeries series = chart.ViewXY.PointLineSeries[seriesIndex];
				
				if(e.NewValue > series.Points[series.PointCount - 1].X)
					cursor.ValueAtXAxis = series.Points[series.PointCount - 1].X;
				else if(e.NewValue < series.Points[0].X)
					cursor.ValueAtXAxis = series.Points[0].X;
				
				e.CancelRendering = true;
				// Slope-finder cursors are clamped only to their own series, and then the results
				// of that cursor group are updated.
				UpdateCursorsResults(cursor.Tag);
			}
		}
	}
}
