/*
 * Context-menu handlers for the chart view. They store the mouse position when the menu opens and
 * suppress opening while locked, while zoomed, or once after an annotation click. They also choose
 * the mouse-rectangle function with matching check marks, reset the axes, switch the window frame,
 * copy event filters, add or list events at the clicked time, set the event annotation style,
 * create annotations, build the growing-over-time submenu from the series, and print a screenshot.
 */
using System; // EventArgs
using System.Windows; // MainWindow : Window , FrameworkElement
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging; // BitmapSource
using LightningChartLib.WPF.Charting; // ViewXY, Axes
using LightningChartLib.WPF.Charting.Cursors;
using System.Windows.Shapes;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Views;
using LightningChartLib.WPF.Charting.Annotations;
using dmslib;

namespace DataViewer
{
	public partial class MainWindow : Window
	{
		private void cmMenu_Opened(object sender, RoutedEventArgs e)
		{
			// The position is kept in canvas coordinates, because by the time a menu item is
			// clicked the mouse is over the menu. cmAddEvent_Click reads this stored point.
			mousePointWhenCmOpened = Mouse.GetPosition(canvas);
		}
		
		private void ChartViewContextMenuOpening(System.Windows.Controls.ContextMenuEventArgs e)
		{
			// lockContextMenu and zoomedFlag block every opening. The one-shot flag set by
			// annotation clicks blocks a single opening and is then cleared.
			if(lockContextMenu || zoomedFlag)
				e.Handled = true;
			else if(lockContextMenuForOneClick)
			{
				e.Handled = true;
				lockContextMenuForOneClick = false;
			}
		}
		
		private void cmView_Click(object sender, RoutedEventArgs e)
		{
			if(chart == null)
				return;
			
			chart.BeginUpdate();
			
			// During the fit, rescalingMode is InFunction. Afterwards it is set to All and the
			// axes are rescaled, so the fit is followed by a full rescale.
			rescalingMode = RescalingMode.InFunction;			
			chart.ViewXY.ZoomToFit();

			chart.EndUpdate();
			
			rescalingMode = RescalingMode.All;
			RescaleAxes(false);
		}

		private void cmRectFuncZooming_Click(object sender, RoutedEventArgs e)
		{
			defaultRectangleFunction = MouseRectangleFunctions.Zooming;
			RefreshContextMenuRectangleFunc();
		}
		
		private void cmRectFuncFiltering_Click(object sender, RoutedEventArgs e)
		{
			defaultRectangleFunction = MouseRectangleFunctions.Filtering;
			RefreshContextMenuRectangleFunc();
		}
		
		private void cmRectFuncShowInDurationMode_Click(object sender, RoutedEventArgs e)
		{
			defaultRectangleFunction = MouseRectangleFunctions.ShowInDurationMode;
			RefreshContextMenuRectangleFunc();
		}
		
		/// <summary>
		/// The reset turns off log scale and turns on autoscaling for the X axis and every Y-axis
		/// setting, leaves duration mode, restores the default X format, and rebuilds the chart
		/// with RunChartView.
		/// </summary>
		private void cmRectFuncReset_Click(object sender, RoutedEventArgs e)
		{
			ldData.chartViewSettings.axisX.logarithmicScale = false;
			ldData.chartViewSettings.axisX.axisXAutoScaling = true;
			ldData.chartViewSettings.axisX.durationMode = false;
			ldData.chartViewSettings.axisXFormat = MyGlobals.defaultAxisXFormat;
			
			foreach(var axisSetting in ldData.chartViewSettings.axes)
			{
				axisSetting.logarithmicScale = false;
				axisSetting.isAutoScalingEnabled = true;
			}
			
			RunChartView(ldData);
		}
		
		private void cmRectFuncShowInLogMode_Click(object sender, RoutedEventArgs e)
		{
			defaultRectangleFunction = MouseRectangleFunctions.ShowInLogMode;
			RefreshContextMenuRectangleFunc();
		}
		
		/// <summary>
		/// Behaves like a radio group: every MenuItem in the submenu is unchecked, and then only
		/// the item matching defaultRectangleFunction is checked. A value matching none of the four
		/// leaves all items unchecked.
		/// </summary>
		private void RefreshContextMenuRectangleFunc()
		{
			foreach(var item in cmRectangleFunction.Items)
			{
				if(item is MenuItem)
				{
					MenuItem menuItem = item as MenuItem;
					menuItem.IsChecked = false;
				}
			}
			
			if(defaultRectangleFunction == MouseRectangleFunctions.Zooming)
				cmRectFuncZooming.IsChecked = true;
			else if(defaultRectangleFunction == MouseRectangleFunctions.Filtering)
				cmRectFuncFiltering.IsChecked = true;
			else if(defaultRectangleFunction == MouseRectangleFunctions.ShowInDurationMode)
				cmRectFuncShowInDurationMode.IsChecked = true;
			else if(defaultRectangleFunction == MouseRectangleFunctions.ShowInLogMode)
				cmRectFuncShowInLogMode.IsChecked = true;
		}
		
		/// <summary>
		/// Frame styles are stored as 0, 1 and 2 in ldData, and ChangeWindowStyle applies them.
		/// Nothing happens when no data is loaded.
		/// </summary>
		private void cmWindowFrame_Standard_Click(object sender, RoutedEventArgs e)
		{
			if(ldData == null)
				return;
			
			ldData.WindowFrameStyle = 0;
			ChangeWindowStyle();
		}
		
		private void cmWindowFrame_Frame_Click(object sender, RoutedEventArgs e)
		{
			if(ldData == null)
				return;
			
			ldData.WindowFrameStyle = 1;
			ChangeWindowStyle();
		}
		
		private void cmWindowFrame_None_Click(object sender, RoutedEventArgs e)
		{
			if(ldData == null)
				return;
			
			ldData.WindowFrameStyle = 2;
			ChangeWindowStyle();
		}
		
		private void cmChannelSettings_Click(object sender, RoutedEventArgs e)
		{
			GoToSetup();
		}
		
		private void cmShowEvents_Click(object sender, RoutedEventArgs e)
		{
			if(ldData == null)
				return;
			
			// The Hide flags are the inverse of the menu check marks. This handler only copies the
			// settings.
			ldData.eventLoggerSettings.HideEvents = !cmShowEvents.IsChecked;
			ldData.eventLoggerSettings.HideInfo = !cmShowInfo.IsChecked;
			ldData.eventLoggerSettings.HideWarnings = !cmShowWarnings.IsChecked;
			ldData.eventLoggerSettings.HideAlarms = !cmShowAlarms.IsChecked;
			ldData.eventLoggerSettings.ShowOnlyActive = (bool)cmShowOnlyActive.IsChecked;
		}
		
		private void cmAddEvent_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The event time defaults to now. It is replaced by the time under the point where
				// the menu was opened, but only when that point lies over the graph and converts
				// to an X value.
				DateTime start = DateTime.Now;
				
				if(chart.ViewXY.IsPositionOverGraphArea((int)mousePointWhenCmOpened.X, (int)mousePointWhenCmOpened.Y))
				{
					double value;
					if(chart.ViewXY.XAxes[0].CoordToValue((int)mousePointWhenCmOpened.X, out value, true, true))
					{
						start = AxisValueToDateTime(value, GetXAxisOffset());
					}	
				}
				
				// The time is then clamped to the X axis minimum and maximum. For example, a "now"
				// later than the axis maximum becomes the maximum.
				if(DateTimeToAxisValue(start, GetXAxisOffset()) < chart.ViewXY.XAxes[0].Minimum)	// jeśli ten file jest przeładowany (y(-1)) to startDate nie będzie pasował (domyślnym kursorem jest y(0))
			   		start = AxisValueToDateTime(chart.ViewXY.XAxes[0].Minimum, GetXAxisOffset());
				if(DateTimeToAxisValue(start, GetXAxisOffset()) > chart.ViewXY.XAxes[0].Maximum)	// to samo na prawym końcu
			   		start = AxisValueToDateTime(chart.ViewXY.XAxes[0].Maximum, GetXAxisOffset());
				
				// The add-event dialog is created for the currently selected database job. Any
				// exception, including index errors for the current database or job, is swallowed
				// without a message.
				dmslib.EventLogger_AddEvent add = new dmslib.EventLogger_AddEvent(dictionary, mainData, databaseList[currentDbIndex].jobList[currentJobIndex].identifier, start, databaseList[currentDbIndex].ip);
				add.Owner = this;
				
				add.AddEvent();
			}
			catch
			{}
		}
		
		private void cmShowEventList_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The event list dialog is opened modally for the current job, and exceptions are
				// swallowed.
				dmslib.EventLogger_ShowList showList = new dmslib.EventLogger_ShowList(dictionary, mainData, databaseList[currentDbIndex].jobList[currentJobIndex].identifier, databaseList[currentDbIndex].ip);
				showList.Owner = this;
				
				showList.ShowDialog();
			}
			catch
			{}
		}
		
		private void cmAnnotationStyle_Short_Click(object sender, RoutedEventArgs e)
		{
			if(ldData == null)
				return;
			if(ldData.chartViewSettings == null)
				return;
			
			// Style values are 0 Short, 1 ShortWithList, 2 Horizontal and 3 Vertical. Each handler
			// sets the value, refreshes the check boxes and rebuilds the event labels.
			ldData.chartViewSettings.EventAnnotationStyle = 0;
			
			RefreshEventAnnStyleCheckBoxes();
			UpdateEventAnnotation();
		}
		
		private void cmAnnotationStyle_ShortWithList_Click(object sender, RoutedEventArgs e)
		{
			if(ldData == null)
				return;
			if(ldData.chartViewSettings == null)
				return;
			
			ldData.chartViewSettings.EventAnnotationStyle = 1;
			
			RefreshEventAnnStyleCheckBoxes();
			UpdateEventAnnotation();
			UpdateAnnotationAndCursorColors(chart, ldData);	// potrzebne bo zmieniono wygląd annotacji RTMD - nie usuwano wtedy kolorów
		}
		
		private void cmAnnotationStyle_Horizontal_Click(object sender, RoutedEventArgs e)
		{
			if(ldData == null)
				return;
			if(ldData.chartViewSettings == null)
				return;
			
			ldData.chartViewSettings.EventAnnotationStyle = 2;
			
			RefreshEventAnnStyleCheckBoxes();
			UpdateEventAnnotation();
		}
		
		private void cmAnnotationStyle_Vertical_Click(object sender, RoutedEventArgs e)
		{
			if(ldData == null)
				return;
			if(ldData.chartViewSettings == null)
				return;
			
			ldData.chartViewSettings.EventAnnotationStyle = 3;
			
			RefreshEventAnnStyleCheckBoxes();
			UpdateEventAnnotation();
		}
		
		private void cmAddAnnotationWithCursor_Click(object sender, RoutedEventArgs e)
		{
			AddValueAnnotation();
		}
		
		private void cmAnnotationRectangle_Click(object sender, RoutedEventArgs e)
		{
			AddEmptyAnnotation(AnnotationStyle.Rectangle);
		}
		
		private void cmAnnotationRectangleArrow_Click(object sender, RoutedEventArgs e)
		{
			AddEmptyAnnotation(AnnotationStyle.RectangleArrow);
		}
		
		private void cmAnnotationRoundedRectangle_Click(object sender, RoutedEventArgs e)
		{
			AddEmptyAnnotation(AnnotationStyle.RoundedRectangle);
		}
		
		private void cmAnnotationRoundedRectangleArrow_Click(object sender, RoutedEventArgs e)
		{
			AddEmptyAnnotation(AnnotationStyle.RoundedRectangleArrow);
		}
		
		private void cmAnnotationArrow_Click(object sender, RoutedEventArgs e)
		{
			AddEmptyAnnotation(AnnotationStyle.Arrow);
		}
		
		private void cmAnnotationCallout_Click(object sender, RoutedEventArgs e)
		{
			AddEmptyAnnotation(AnnotationStyle.Callout);
		}
		
		private void cmAnnotationRoundedCallout_Click(object sender, RoutedEventArgs e)
		{
			AddEmptyAnnotation(AnnotationStyle.RoundedCallout);
		}
		
		private void cmAnnotationEllipse_Click(object sender, RoutedEventArgs e)
		{
			AddEmptyAnnotation(AnnotationStyle.Ellipse);
		}
		
		private void cmAnnotationEllipseArrow_Click(object sender, RoutedEventArgs e)
		{
			AddEmptyAnnotation(AnnotationStyle.EllipseArrow);
		}
		
		private void cmAnnotationTriangle_Click(object sender, RoutedEventArgs e)
		{
			AddEmptyAnnotation(AnnotationStyle.Triangle);
		}
		
		private void cmAnnotationTriangleArrow_Click(object sender, RoutedEventArgs e)
		{
			AddEmptyAnnotation(AnnotationStyle.TriangleArrow);
		}
		
		private void cmAddGrowingOverTime_Loaded(object sender, RoutedEventArgs e)
		{
			MenuItem cmGrowing = sender as MenuItem;

			// The submenu is rebuilt each time it loads while visible. It gets one item per
			// point-line series, with the series index stored in Tag, and items for hidden series
			// are disabled.
			if(cmGrowing.IsVisible)
			{
				cmAddGrowingOverTime.Items.Clear();
				for(int i = 0; i < chart.ViewXY.PointLineSeries.Count; i++)
				{
					PointLineSeries pointLineSeries = chart.ViewXY.PointLineSeries[i];
					MenuItem menuItem = new MenuItem();
					menuItem.Header = pointLineSeries.Title.Text as String;
					menuItem.Tag = i;
					menuItem.Click += new RoutedEventHandler(cmAddGrowingOverTime_Click);
					if(!pointLineSeries.Visible)
						menuItem.IsEnabled = false;
					
					cmAddGrowingOverTime.Items.Add(menuItem);
				}
			}
		}
		
		private void cmAddGrowingOverTime_Click(object sender, RoutedEventArgs e)
		{
			MenuItem cmGrowing = sender as MenuItem;
			// The series index stored in the item's Tag selects the series for the new
			// growing-over-time annotation.
			AddGrowingOverTimeAnn((int)cmGrowing.Tag);
		}
		
		private void cmPrint_Click(object sender, RoutedEventArgs e)
		{
			// The chart screenshot is wrapped in an Image with uniform stretch and passed to a
			// modal print dialog owned by this window.
			RenderTargetBitmap img = PrepareScreenShot();
			
			Image image = new Image();
			image.Stretch = System.Windows.Media.Stretch.Uniform;
			image.Source = img;
			
			print.PrintDialog1 printDialog = new print.PrintDialog1(image, dictionary);
			printDialog.Owner = this;
			
			printDialog.ShowDialog();
		}
	}
}
