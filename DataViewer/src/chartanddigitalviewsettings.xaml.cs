/*
 * Edits the display settings held in an LDData object in a tabbed dialog: title and window options
 * always, value box or gauge options when the digital view is shown, and legend, axis, series and
 * annotation options when the chart view is shown. The constructor uses its two flags to decide
 * which tabs are visible, and Window_Loaded fills every visible tab from the stored settings
 * through LoadAll. Each tab edits its own controls and font-size holding fields. A tab's Default
 * button resets only those controls. Its Apply button copies them into allSettings and asks
 * MainWindow.Instance to refresh the chart or the digital view. OK runs the apply step of every
 * visible tab, saves through MainWindow and closes; Cancel saves and closes without copying the
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using dmslib;
using System.Windows.Input;
using System.Windows.Threading;
using Arction.WPF.Gauges;
using dct;
using System.Media;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for ChartAndDigitalViewSettings.xaml
    /// </summary>
    public partial class ChartAndDigitalViewSettings : Window
    {
        private SoundPlayer player = new SoundPlayer();
        /// <summary>
        /// Translator taken from MainWindow.Instance in the constructor; it supplies the tab
        /// headers and the texts of the combo box items.
        /// </summary>
        private LngDictionary dictionary = null;
        /// <summary>
        /// Set from allSettings.chartViewSettings in the constructor. The legend, axis and
        /// annotation code reads and writes through this field, while the window and series code
        /// goes through allSettings.chartViewSettings directly.
        /// </summary>
        private ChartViewSettingsType chartViewSettings;
        private LDData allSettings;
        /// <summary>
        /// The two flags from the constructor decide which tabs exist, which load and apply steps
        /// run in LoadAll and btnOK_Click, and which view each Apply button refreshes.
        /// </summary>
        private bool digitalViewSettingsVisible = false;
        private bool chartViewSettingsVisible = false;
        /// <summary>
        /// Scale factors offered by both the value box size and the gauge size combo boxes. A
        /// stored size below the first entry or above the last, such as 0.5 or 7, is reset to 1
        /// before it is selected.
        /// </summary>
        private double[] valueBoxSizes = { 1, 1.1, 1.2, 1.3, 1.4, 1.5, 2, 3, 4, 5 };
        /// <summary>
        /// A font size picked in a combo box waits in one of these fields, and in
        /// labelsFontSizeTemp below, until the matching tab is applied. Loading sets each field to
        /// the stored size, Default sets it to the default size, and each SelectionChanged handler
        /// overwrites it when a size is selected.
        /// </summary>
        private int titleFontSizeTemp;
        private int legendFontSizeTemp;
        private int xAxisTitleFontSizeTemp;
        private int xAxisLabelsFontSizeTemp;
        private int yAxesTitleFontSizeTemp;
        private int yAxesLabelsFontSizeTemp;
        private int annotationFontSizeTemp;
        /// <summary>
        /// Starts as the constructor argument; TabLabelsApply replaces it with the state of the
        /// gauges radio button.
        /// </summary>
        private bool gaugeMode = false;
        private DigitalViewSettingsType digitalViewSettings;
        private int labelsFontSizeTemp;

        /// <summary>
        /// Only stores the settings and flags and sets tab visibility; the controls are filled
        /// later in Window_Loaded. InitializeComponent must run before any tab item below is
        /// touched.
        /// </summary>
        public ChartAndDigitalViewSettings(LDData allSettings, bool digitalViewSettingsVisible, bool chartViewSettingsVisible, bool gaugeMode)
        {
            dictionary = MainWindow.Instance.dictionary;
            this.allSettings = allSettings;
            chartViewSettings = allSettings.chartViewSettings;
            digitalViewSettings = allSettings.digitalViewSettings;
            this.digitalViewSettingsVisible = digitalViewSettingsVisible;
            this.chartViewSettingsVisible = chartViewSettingsVisible;
            this.gaugeMode = gaugeMode;

            InitializeComponent();

            if (!digitalViewSettingsVisible)
            {
                tiValueBoxes.Visibility = Visibility.Collapsed;
                tiValueBoxesColors.Visibility = Visibility.Collapsed;
            }
            else
            {
                // This header is kept only when the chart tabs are hidden; with both groups
                // visible it is replaced again below by ValueBoxesOrGauges.
                if (gaugeMode) tiValueBoxes.Header = dictionary.Translate("Gauges");
            }

            if (!chartViewSettingsVisible)
            {
                tiLegend.Visibility = Visibility.Collapsed;
                tiXAxis.Visibility = Visibility.Collapsed;
                tiYAxes.Visibility = Visibility.Collapsed;
                tiSeries.Visibility = Visibility.Collapsed;
                tiAnnotation.Visibility = Visibility.Collapsed;
            }
            else
            {
                // With the chart tabs present, the value box colour tab stays hidden even when the
                // digital flag is set.
                tiValueBoxesColors.Visibility = Visibility.Collapsed;
                tiValueBoxes.Header = dictionary.Translate("ValueBoxesOrGauges");
                // DigitalViewStyle 0 means the digital view is off (see LoadTabWindow), so the
                // value boxes tab is greyed out and disabled until TabWindowApply turns the view
                // on.
                if (allSettings.chartViewSettings.DigitalViewStyle == 0)
                {
                    tiValueBoxes.IsEnabled = false;
                    tiValueBoxes.Opacity = 0.5;
                }
                else
                {
                    tiValueBoxes.IsEnabled = true;
                    tiValueBoxes.Opacity = 1;
                }
            }

            // The separator is kept only when both groups of tabs are shown.
            if (!digitalViewSettingsVisible || !chartViewSettingsVisible)
                tiDigitalSettingsSeparator.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Controls are filled only once the window has loaded, after the constructor has set tab
        /// visibility.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadAll();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            player.Stop();
        }

        /// <summary>
        /// Fills every visible tab from allSettings. btnTabWindowApply_Click also calls it, so a
        /// control on another tab that was changed but not applied goes back to its stored value.
        /// </summary>
        private void LoadAll()
        {
            LoadTabTitle();
            LoadTabWindow();

            if (digitalViewSettingsVisible)
            {
                LoadDigitalViewSettings();
            }

            if (chartViewSettingsVisible)
            {
                LoadChartViewSettings();
            }

            // With neither group visible, only the title text and show-title controls remain; the
            // title colour and size controls are hidden.
            if (!digitalViewSettingsVisible && !chartViewSettingsVisible)
            {
                lblTitleFontColor.Visibility = Visibility.Collapsed;
                lblFontSize.Visibility = Visibility.Collapsed;
                rctTitleColor.Visibility = Visibility.Collapsed;
                cbTitleFontSize.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills the labels tab and builds the value box and gauge range rows from
        /// allSettings.channelList. Both row panels are cleared first, so repeated LoadAll calls
        /// don't add duplicate rows.
        /// </summary>
        private void LoadDigitalViewSettings()
        {
            cbShowLabels.IsChecked = digitalViewSettings.showLabels;

            // labelsFontSizeTemp starts as the stored size; the combo box shows the first listed
            // size that is not smaller than it.
            cbLabelsFontSize.ItemsSource = MyGlobals.fontSizes;
            labelsFontSizeTemp = digitalViewSettings.labelsFontSize;
            FindFontIndexAndSelectComboBox(digitalViewSettings.labelsFontSize, MyGlobals.fontSizes, cbLabelsFontSize);

            rctLabelsColor.Fill = new SolidColorBrush(digitalViewSettings.labelsColor);

            //-------------------------------------------------------------------------------
            // add value boxes list
            //-------------------------------------------------------------------------------
            int unitNumber = FindUnitNumber(allSettings.channelList);

            spValueBoxesList.Children.Clear();
            for (int i = 0; i < allSettings.channelList.Count; i++)
            {
                string name1 = "";
                // When the channels span more than one unit (see FindUnitNumber), the label gets
                // the unit name's initials as a prefix: unit "data logger", channel "Temp" and
                // unit name "C" give "D.L. Temp [C]".
                if (unitNumber > 1)
                    name1 = FindTextShort(allSettings.channelList[i].unitNameUser) + " " + allSettings.channelList[i].channelNameUser + " [" + allSettings.channelList[i].channelUnitNameUser + "]";
                else
                    name1 = allSettings.channelList[i].channelNameUser + " [" + allSettings.channelList[i].channelUnitNameUser + "]";

                ucValueBoxSettings ucVS= new ucValueBoxSettings();
                // The tag joins unitConnection and channelName. It is the key that links this row
                // to its entry in digitalViewSettings.valueBoxes, here, in TabValueBoxesApply and
                // in btnTabValueBoxesDefault_Click.
                ucVS.Tag = allSettings.channelList[i].unitConnection + allSettings.channelList[i].channelName;
                ucVS.lblChannelName.Content = name1;
                int index = digitalViewSettings.valueBoxes.FindIndex(x => x.tag == (string)ucVS.Tag);
                // A channel with no value box entry under that tag gets no row. The list can
                // therefore be shorter than channelList, and its rows are matched by tag, not by
                // position.
                if (index != -1)
                {
                    ucVS.gdValueBoxes.DataContext = digitalViewSettings.valueBoxes[index];
                    spValueBoxesList.Children.Add(ucVS);
                }
            }

            // The items are set only on the first load; later LoadAll calls reuse the same list.
            if (cbValueBoxSize.Items.Count == 0)
                cbValueBoxSize.ItemsSource = valueBoxSizes;

            // An out-of-range size is written back to digitalViewSettings as 1 at load time,
            // before any Apply.
            if (digitalViewSettings.boxSize < valueBoxSizes[0] || digitalViewSettings.boxSize > valueBoxSizes[valueBoxSizes.Length - 1])
                digitalViewSettings.boxSize = 1;
            cbValueBoxSize.SelectedItem = (double)digitalViewSettings.boxSize;
            cbValueBoxStyle.SelectedIndex = digitalViewSettings.boxStyle;

            if (cbGaugeSize.Items.Count == 0)
                cbGaugeSize.ItemsSource = valueBoxSizes;

            if (digitalViewSettings.gaugeSize < valueBoxSizes[0] || digitalViewSettings.gaugeSize > valueBoxSizes[valueBoxSizes.Length - 1])
                digitalViewSettings.gaugeSize = 1;
            cbGaugeSize.SelectedItem = (double)digitalViewSettings.gaugeSize;

            // Adds one gauge range row per channel, bound to the channel itself and with none
            // skipped, so row i matches channelList[i] when TabLabelsApply reads the ranges back.
            spGaugeRanges.Children.Clear();
            foreach(ChannelViewType channel in allSettings.channelList)
            {
                ucGaugeRangeField ugrf = new ucGaugeRangeField();
                ugrf.DataContext = channel;
                spGaugeRanges.Children.Add(ugrf);
            }

            // With the chart tabs also shown, both radio buttons stay and the user can switch
            // mode. Otherwise the mode is fixed: the radio buttons are hidden, the current one is
            // still checked so TabLabelsApply keeps the mode, and the panel of the other mode is
            // collapsed.
            if (chartViewSettingsVisible)
            {
                if (gaugeMode)
                    rbGauges.IsChecked = true;
                else
                    rbValueBoxes.IsChecked = true;
            }
            else
            {
                rbValueBoxes.Visibility = Visibility.Collapsed;
                rbGauges.Visibility = Visibility.Collapsed;
                if (gaugeMode)
                {
                    rbGauges.IsChecked = true;
                    gdValueBoxes.Visibility = Visibility.Collapsed;
                }
                else
                {
                    rbValueBoxes.IsChecked = true;
                    gdGauges.Visibility = Visibility.Collapsed;
                    dpGaugeRanges.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Fills the legend, X axis, Y axes, series and annotation tabs. Combo boxes take their
        /// selected index straight from the stored settings, so each item list must keep the order
        /// that those stored indices assume.
        /// </summary>
        private void LoadChartViewSettings()
        {
            //-------------------------------------------------------------------------------
            // Legend
            //-------------------------------------------------------------------------------
            cbShowLegend.IsChecked = chartViewSettings.showLegend;

            rctLegendColor.Fill = new SolidColorBrush(chartViewSettings.legendLabelsColor);

            cbLegendFontSize.ItemsSource = MyGlobals.fontSizes;
            legendFontSizeTemp = chartViewSettings.legendLabelsFontSize;
            FindFontIndexAndSelectComboBox(chartViewSettings.legendLabelsFontSize, MyGlobals.fontSizes, cbLegendFontSize);

            // Items are added once. The translated text is shown, and the stored legendPosition is
            // the item index.
            if (cbLegendPosition.Items.Count == 0)
            {
                foreach (string str in MyGlobals.LegendPositions)
                    cbLegendPosition.Items.Add(dictionary.Translate(str));
            }
            cbLegendPosition.SelectedIndex = chartViewSettings.legendPosition;

            if (cbLegendLayout.Items.Count == 0)
            {
                foreach (string str in MyGlobals.LegendColumnNumbers)
                    cbLegendLayout.Items.Add(dictionary.Translate(str));
            }
            // The layout is stored as a column count but shown as an index: 2 columns selects
            // index 1, and TabLegendApply adds the 1 back.
            cbLegendLayout.SelectedIndex = chartViewSettings.legendNumberOfColumns - 1;

            //-------------------------------------------------------------------------------
            // AxisX
            //-------------------------------------------------------------------------------
            cbShowAxisXName.IsChecked = chartViewSettings.showAxisXName;

            rctAxisXTitleColor.Fill = new SolidColorBrush(chartViewSettings.axisXTitleColor);
            rctAxisXLabelsColor.Fill = new SolidColorBrush(chartViewSettings.axisXLabelsColor);

            cbAxisXTitleFontSize.ItemsSource = MyGlobals.fontSizes;
            xAxisTitleFontSizeTemp = chartViewSettings.axisXTitleFontSize;
            FindFontIndexAndSelectComboBox(chartViewSettings.axisXTitleFontSize, MyGlobals.fontSizes, cbAxisXTitleFontSize);

            cbAxisXLabelsFontSize.ItemsSource = MyGlobals.fontSizes;
            xAxisLabelsFontSizeTemp = chartViewSettings.axisXLabelsFontSize;
            FindFontIndexAndSelectComboBox(chartViewSettings.axisXLabelsFontSize, MyGlobals.fontSizes, cbAxisXLabelsFontSize);

            cbShowXGrid.IsChecked = chartViewSettings.showXGrid;
            cbLogarithmicScale.IsChecked = chartViewSettings.axisX.logarithmicScale;
            cbDurationMode.IsChecked = chartViewSettings.axisX.durationMode;
            if (cbAxisXFormat.Items.Count == 0)
            {
                // Adds one translated item per entry of MyGlobals.axisXFormats.
                // cbAxisXFormat_SelectionChanged treats index 3 as the numeric format, with plain
                // min and max boxes.
                for (int i = 0; i < MyGlobals.axisXFormats.GetLength(0); i++)
                {
                    cbAxisXFormat.Items.Add(dictionary.Translate(MyGlobals.axisXFormats[i]));
                }
            }
            cbAxisXFormat.SelectedIndex = chartViewSettings.axisXFormat;

            cbStartPoint.IsChecked = chartViewSettings.axisX.startPoint;
            // The offset is shown as a whole number; a fractional stored offset is truncated
            // toward zero, so 12.8 shows as 12.
            tbStartPoint.Text = ((int)chartViewSettings.axisX.startPointOffset).ToString();

            // The start point offset can be edited only when both duration mode and start point
            // are checked; cbDurationMode_Click and cbStartPoint_Click apply the same rule.
            if (cbDurationMode.IsChecked.Value && cbStartPoint.IsChecked.Value)
                tbStartPoint.IsEnabled = true;
            else
                tbStartPoint.IsEnabled = false;

            cbAutoScaling.IsChecked = chartViewSettings.axisX.axisXAutoScaling;

            cbShowLast.IsChecked = chartViewSettings.axisX.axisXShowLastEnable;
            tbShowLast.Text = chartViewSettings.axisX.axisXShowLast.ToString();

            // Runs after duration mode, start point and the offset text are set. It compares those
            // controls with the stored axisX values to decide whether auto scaling is locked.
            SetDTPickersAndTBs();

            //-------------------------------------------------------------------------------
            // AxesY
            //-------------------------------------------------------------------------------
            spAxesYScaleRange.Children.Clear();
            // Adds one row per Y axis, in the order of chartViewSettings.axes; TabYAxesApply and
            // btnTabYAxesDefault_Click pair row i with axes[i]. The range and major unit text
            // boxes are filled by hand here and parsed back on apply.
            for (int i = 0; i < chartViewSettings.axes.Count; i++)
            {
                ucAxisYSettings ucAxis = new ucAxisYSettings();
                ucAxis.gdAxisSettings.DataContext = chartViewSettings.axes[i];
                ucAxis.tbScaleRangeMin.Text = chartViewSettings.axes[i].scaleRangeMin.ToString();
                ucAxis.tbScaleRangeMax.Text = chartViewSettings.axes[i].scaleRangeMax.ToString();
                ucAxis.tbMajorUnit.Text = chartViewSettings.axes[i].majorDiv.ToString();
                spAxesYScaleRange.Children.Add(ucAxis);
            }

            // Unlike the other combo boxes, this list is cleared and rebuilt on every load, so the
            // stored index is set only after the three items are added.
            cbAxesYAutoPlacementMode.Items.Clear();
            cbAxesYAutoPlacementMode.Items.Add(dictionary.Translate("AllLeft"));
            cbAxesYAutoPlacementMode.Items.Add(dictionary.Translate("AllRight"));
            cbAxesYAutoPlacementMode.Items.Add(dictionary.Translate("LeftThenRight"));
            cbAxesYAutoPlacementMode.SelectedIndex = chartViewSettings.axesAutoPlacementMode;

            rctAxesYTitleColor.Fill = new SolidColorBrush(chartViewSettings.axesYTitleColor);

            cbAxisYTitleFontSize.ItemsSource = MyGlobals.fontSizes;
            yAxesTitleFontSizeTemp = chartViewSettings.axesYTitleFontSize;
            FindFontIndexAndSelectComboBox(chartViewSettings.axesYTitleFontSize, MyGlobals.fontSizes, cbAxisYTitleFontSize);

            rctAxesYLabelsColor.Fill = new SolidColorBrush(chartViewSettings.axesYLabelsColor);

            cbAxisYLabelsFontSize.ItemsSource = MyGlobals.fontSizes;
            yAxesLabelsFontSizeTemp = chartViewSettings.axesYLabelsFontSize;
            FindFontIndexAndSelectComboBox(chartViewSettings.axesYLabelsFontSize, MyGlobals.fontSizes, cbAxisYLabelsFontSize);

            cbShowYGrid.IsChecked = chartViewSettings.showYGrid;

            //-------------------------------------------------------------------------------
            // Series
            //-------------------------------------------------------------------------------
            int unitNumber = 0;
            // Counts runs of consecutive channels with the same unitConnection, as FindUnitNumber
            // does. Series labels get a unit prefix only when this count is above 1.
            string prevUnitName = "";
            foreach (ChannelViewType channel in allSettings.channelList)
            {
                if (channel.unitConnection != prevUnitName)
                {
                    unitNumber++;
                    prevUnitName = channel.unitConnection;
                }
            }

            spLineSettingsTable.Children.Clear();
            for (int i = 0; i < allSettings.channelList.Count; i++)
            {
                ucLineSettings ucLS = new ucLineSettings();
                // Unlike the value box list, this label uses the full unit name followed by a
                // comma, as in "Unit A, Temp".
                if (unitNumber > 1)
                    ucLS.lblChannelName.Content = allSettings.channelList[i].unitNameUser + ", " + allSettings.channelList[i].channelNameUser;
                else
                    ucLS.lblChannelName.Content = allSettings.channelList[i].channelNameUser;
                // Rows bind to the series list of MainWindow.Instance.ldData, indexed by channel
                // position, so that list needs an entry for each channel. TabSeriesApply writes
                // through allSettings.chartViewSettings.series instead.
                ucLS.gdLineSetting.DataContext = MainWindow.Instance.ldData.chartViewSettings.series[i];
                spLineSettingsTable.Children.Add(ucLS);
            }

            //--------------------------------------------------------------------------------
            // Annotation
            //--------------------------------------------------------------------------------
            cbAnnotationFontSize.ItemsSource = MyGlobals.annotationsFontSizes;
            // Annotations use their own size list, MyGlobals.annotationsFontSizes, here and in
            // btnTabAnnotationDefault_Click.
            annotationFontSizeTemp = chartViewSettings.AnnotationFontSize;
            FindFontIndexAndSelectComboBox(chartViewSettings.AnnotationFontSize, MyGlobals.annotationsFontSizes, cbAnnotationFontSize);
        }

        /// <summary>
        /// Builds a unit's initials: the first character and each character after a space, each
        /// followed by a dot, then upper-cased, so "data logger" gives "D.L.". Two spaces in a row
        /// add " ." because the second space becomes an initial, so "a  b" gives "A. .B."; empty
        /// text gives an empty string.
        /// </summary>
        private string FindTextShort(string text)
        {
            string textShort = "";
            bool addDot = true;
            foreach (char keyPressed in text)
            {
                if (addDot)
                {
                    textShort += keyPressed.ToString() + ".";
                    addDot = false;
                }
                if (keyPressed == ' ')
                {
                    addDot = true;
                    continue;
                }
            }
            textShort = textShort.ToUpper();
            return textShort;
        }

        /// <summary>
        /// Works like FindTextShort without the dots: "data logger" gives "DL".
        /// </summary>
        private string Shortcut(string text)
        {
            string textShort = "";
            bool add = true;
            foreach (char keyPressed in text)
            {
                if (add)
                {
                    textShort += keyPressed.ToString();
                    add = false;
                }
                if (keyPressed == ' ')
                {
                    add = true;
                    continue;
                }
            }
            textShort = textShort.ToUpper();
            return textShort;
        }

        #region EventHandlers Title

        /// <summary>
        /// Fills the title tab; it is loaded whichever groups are visible.
        /// </summary>
        private void LoadTabTitle()
        {
            //-------------------------------------------------------------------------------
            // Title parameters: Title color, Title text, Visible
            //-------------------------------------------------------------------------------
            tbWindowTitle.Text = allSettings.WindowTitle;

            cbTitleFontSize.ItemsSource = MyGlobals.fontSizes;
            titleFontSizeTemp = allSettings.titleFontSize;
            FindFontIndexAndSelectComboBox(allSettings.titleFontSize, MyGlobals.fontSizes, cbTitleFontSize);

            rctTitleColor.Fill = new SolidColorBrush(allSettings.titleColor);
            cbShowTitle.IsChecked = allSettings.showTitle;
        }

        /// <summary>
        /// Keeps at most 100 characters: longer text, typed or pasted, is cut to its first 100 and
        /// the caret moves to the end. Setting Text raises the event again, but the length is then
        /// 100 and nothing more changes.
        /// </summary>
        private void tbWindowTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = tbWindowTitle.Text;

            if (tbWindowTitle.Text.Length > 100)
            {
                tbWindowTitle.Text = tbWindowTitle.Text.Remove(100, text.Length - 100);
                tbWindowTitle.CaretIndex = tbWindowTitle.Text.Length;
            }
        }

        /// <summary>
        /// The colour swatches use the WinForms ColorDialog, whose A, R, G and B channels are
        /// copied into a WPF colour. Cancelling the dialog leaves the swatch as it was. The apply
        /// step reads the swatch Fill back as a SolidColorBrush.
        /// </summary>
        private void rctTitleColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color col = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                SolidColorBrush brush = new SolidColorBrush(col);
                rctTitleColor.Fill = brush;
            }
        }

        /// <summary>
        /// SelectedItem is a boxed int from MyGlobals.fontSizes. While the selection is null, the
        /// held size stays as it was.
        /// </summary>
        private void cbTitleFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedItem != null)
                titleFontSizeTemp = (int)cb.SelectedItem;
        }

        /// <summary>
        /// Resets only the controls; nothing is stored until apply. The title text is left as
        /// typed, and the default colour is taken for the stored colorTheme, not for a theme chosen
        /// on the window tab but not yet applied.
        /// </summary>
        private void btnTabTitleDefault_Click(object sender, RoutedEventArgs e)
        {
            cbShowTitle.IsChecked = MyGlobals.defaultShowTitle;
            rctTitleColor.Fill = new SolidColorBrush(MyGlobals.defaultTitleColor[allSettings.colorTheme]);
            titleFontSizeTemp = MyGlobals.defaultTitleFontSize;
            FindFontIndexAndSelectComboBox(MyGlobals.defaultTitleFontSize, MyGlobals.fontSizes, cbTitleFontSize);
        }

        /// <summary>
        /// Only one view is refreshed: the chart when its tabs are shown, otherwise the digital
        /// view when its tabs are shown. UpdateTitle runs in every case.
        /// </summary>
        private void btnTabTitleApply_Click(object sender, RoutedEventArgs e)
        {
            TabTitleApply();

            if (chartViewSettingsVisible)
                MainWindow.Instance.UpdateChart(allSettings, false);
            else if (digitalViewSettingsVisible)
                MainWindow.Instance.UpdateDigitalView(allSettings);
            
            MainWindow.Instance.UpdateTitle();
        }

        /// <summary>
        /// Copies the title controls into allSettings without checks. The colour cast needs a
        /// SolidColorBrush, which each assignment to rctTitleColor.Fill in this class provides.
        /// </summary>
        private void TabTitleApply()
        {
            allSettings.showTitle = cbShowTitle.IsChecked.Value;
            allSettings.WindowTitle = tbWindowTitle.Text;
            allSettings.titleColor = ((SolidColorBrush)rctTitleColor.Fill).Color;
            allSettings.titleFontSize = titleFontSizeTemp;
        }

        #endregion EventHandlers Title

        #region EventHandlers Window

        /// <summary>
        /// Fills the window tab; the chart-only options are shown only with the chart tabs.
        /// DigitalViewStyle is split into the check box (0 means off) and an alignment index one
        /// lower than the style, so style 2 selects alignment index 1.
        /// </summary>
        private void LoadTabWindow()
        {
            //-------------------------------------------------------------------------------
            // Window settings
            //-------------------------------------------------------------------------------
            cbWindowFrameStyle.SelectedIndex = allSettings.WindowFrameStyle;
            cbColorTheme.SelectedIndex = allSettings.colorTheme;

            if (chartViewSettingsVisible)
            {
                if (allSettings.chartViewSettings.DigitalViewStyle == 0)
                {
                    cbShowDigitalView.IsChecked = false;
                    cbDigitalViewAlignment.SelectedIndex = 0;
                }
                else
                {
                    cbShowDigitalView.IsChecked = true;
                    // A negative style is shown as checked with alignment index 0.
                    if (allSettings.chartViewSettings.DigitalViewStyle > 0)
                        cbDigitalViewAlignment.SelectedIndex = allSettings.chartViewSettings.DigitalViewStyle - 1;
                    else
                        cbDigitalViewAlignment.SelectedIndex = 0;
                }

                cbShowGridStrips.IsChecked = allSettings.chartViewSettings.showGridStrips;
            }
            else
            {
                cbShowDigitalView.Visibility = Visibility.Collapsed;
                cbDigitalViewAlignment.Visibility = Visibility.Collapsed;
                cbShowGridStrips.Visibility = Visibility.Collapsed;
                lblShowDigitalView.Visibility = Visibility.Collapsed;
                lblDigitalViewAlignment.Visibility = Visibility.Collapsed;
                lblShowGridStrips.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stores the frame style and colour theme and restyles the main window before handling the
        /// digital view options. A checked digital view is stored as alignment index + 1, so index
        /// 0 becomes style 1, and unchecked becomes 0. The value boxes tab is then enabled to
        /// match, and the digital view is refreshed when it is on.
        /// </summary>
        private void TabWindowApply()
        {
            allSettings.WindowFrameStyle = cbWindowFrameStyle.SelectedIndex;
            allSettings.colorTheme = cbColorTheme.SelectedIndex;
            MainWindow.Instance.SetBackgroundStyle();
            MainWindow.Instance.ChangeWindowStyle();

            if (chartViewSettingsVisible)
            {
                if (cbShowDigitalView.IsChecked.GetValueOrDefault())
                {
                    allSettings.chartViewSettings.DigitalViewStyle = cbDigitalViewAlignment.SelectedIndex + 1;
                }
                else
                {
                    allSettings.chartViewSettings.DigitalViewStyle = 0;
                }

                MainWindow.Instance.ShowDigitalView(allSettings.chartViewSettings.DigitalViewStyle);
                if (allSettings.chartViewSettings.DigitalViewStyle > 0)
                {
                    MainWindow.Instance.UpdateDigitalView(allSettings);
                    tiValueBoxes.IsEnabled = true;
                    tiValueBoxes.Opacity = 1;
                }
                else
                {
                    tiValueBoxes.IsEnabled = false;
                    tiValueBoxes.Opacity = 0.5;
                }

                allSettings.chartViewSettings.showGridStrips = cbShowGridStrips.IsChecked.Value;
            }
        }

        /// <summary>
        /// LoadAll then refills every tab from allSettings, so the value boxes tab and the other
        /// controls reflect the new digital view style.
        /// </summary>
        private void btnTabWindowApply_Click(object sender, RoutedEventArgs e)
        {
            TabWindowApply();
            LoadAll();
        }

        /// <summary>
        /// Resets the window tab controls; the digital view check box and alignment use the same
        /// 0-means-off encoding as LoadTabWindow.
        /// </summary>
        private void btnTabWindowDefault_Click(object sender, RoutedEventArgs e)
        {
            cbWindowFrameStyle.SelectedIndex = MyGlobals.defaultWindowFrameStyle;
            cbColorTheme.SelectedIndex = MyGlobals.DefaultColorTheme;
            if (chartViewSettingsVisible)
            {
                if (MyGlobals.defaultDigitalViewStyle == 0)
                {
                    cbShowDigitalView.IsChecked = false;
                }
                else
                {
                    cbShowDigitalView.IsChecked = true;
                }

                if (MyGlobals.defaultDigitalViewStyle > 0)
                    cbDigitalViewAlignment.SelectedIndex = MyGlobals.defaultDigitalViewStyle - 1;
                else
                    cbDigitalViewAlignment.SelectedIndex = 0;

                cbShowGridStrips.IsChecked = MyGlobals.defaultShowGritStrips;
            }
        }

        #endregion EventHandlers Window

        #region EventHandlers Labels

        /// <summary>
        /// Uses the same colour picking as the title swatch; TabLabelsApply reads this Fill back.
        /// </summary>
        private void rctLabelsColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color col = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                SolidColorBrush brush = new SolidColorBrush(col);
                rctLabelsColor.Fill = brush;
            }
        }

        /// <summary>
        /// Resets the labels tab controls only. The value box size goes back to 1.0, while the
        /// gauge size, box style and gauge ranges keep their current values.
        /// </summary>
        private void btnTabLabelsDefault_Click(object sender, RoutedEventArgs e)
        {
            cbValueBoxSize.SelectedItem = 1.0;
            cbShowLabels.IsChecked = MyGlobals.defaultShowLabels;
            labelsFontSizeTemp = MyGlobals.defaultLabelsFontSize;
            FindFontIndexAndSelectComboBox(MyGlobals.defaultLabelsFontSize, MyGlobals.fontSizes, cbLabelsFontSize);
            rctLabelsColor.Fill = new SolidColorBrush(MyGlobals.defaultLabelsColor[allSettings.colorTheme]);
        }

        private void cbLabelsFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedItem != null)
                labelsFontSizeTemp = (int)cb.SelectedItem;
        }

        /// <summary>
        /// Compared before applying: a change of the show-labels flag makes MainWindow rebuild the
        /// digital view with RunDigitalView, and any other change only updates it.
        /// </summary>
        private void btnTabLabelsApply_Click(object sender, RoutedEventArgs e)
        {
            bool showLabelChanged = false;
            if (digitalViewSettings.showLabels != cbShowLabels.IsChecked.Value)
                showLabelChanged = true;

            TabLabelsApply();

            if (showLabelChanged)
                MainWindow.Instance.RunDigitalView(allSettings);
            else
                MainWindow.Instance.UpdateDigitalView(allSettings);
        }

        /// <summary>
        /// Copies the labels tab and the mode, storing only the active mode's settings: value box
        /// size and style, or gauge size and ranges. Gauge row i is read for channelList[i],
        /// matching the rows built at load; a row whose GetRange returns false leaves that
        /// channel's stored range. The mode reaches chartViewSettings only when the chart tabs are
        /// shown, but SetGaugeMode is always called.
        /// </summary>
        private void TabLabelsApply()
        {
            gaugeMode = rbGauges.IsChecked.Value;

            if (!gaugeMode)
            {
                digitalViewSettings.boxSize = (double)cbValueBoxSize.SelectedItem;
                digitalViewSettings.boxStyle = cbValueBoxStyle.SelectedIndex;
            }
            else
            {
                digitalViewSettings.gaugeSize = (double)cbGaugeSize.SelectedItem;

                for (int i = 0; i < allSettings.channelList.Count; i++)
                {
                    double rangeMin, rangeMax;
                    ucGaugeRangeField ucGRF = spGaugeRanges.Children[i] as ucGaugeRangeField;
                    if (ucGRF.GetRange(out rangeMin, out rangeMax))
                    {
                        allSettings.channelList[i].rangeMin = rangeMin;
                        allSettings.channelList[i].rangeMax = rangeMax;
                    }
                }

            }

            digitalViewSettings.showLabels = cbShowLabels.IsChecked.Value;
            digitalViewSettings.labelsFontSize = labelsFontSizeTemp;
            digitalViewSettings.labelsColor = ((SolidColorBrush)rctLabelsColor.Fill).Color;
            if (chartViewSettingsVisible)
                chartViewSettings.GaugeMode = gaugeMode;
            MainWindow.Instance.SetGaugeMode(gaugeMode);
        }

        #endregion EventHandlers Digital Labels

        #region EventHandlers ValueBoxesColors

        private void btnTabValueBoxesDefault_Click(object sender, RoutedEventArgs e)
        {
            // Each row finds its channel by its tag (unitConnection + channelName). A null Stroke
            // colour falls back to the global default background.
            foreach (ucValueBoxSettings ucVB in spValueBoxesList.Children)
            {
                ChannelViewType channel = allSettings.channelList.Find(x => x.unitConnection + x.channelName == (string)ucVB.Tag);
                Brush brush = UnitList.GetColorFromParameters(channel.Parameters);
                if (brush != null)
                    ucVB.rctBackgroundColor.Stroke = brush;
                else
                    ucVB.rctBackgroundColor.Stroke = new SolidColorBrush(MyGlobals.defaultValueBoxBackgroundColor);
                ucVB.lblTextColor.Foreground = new SolidColorBrush(MyGlobals.defaultValueBoxTextColor);
            }
        }

        /// <summary>
        /// Stores the row background colours, then refreshes the digital view.
        /// </summary>
        private void btnTabValueBoxesApply_Click(object sender, RoutedEventArgs e)
        {
            TabValueBoxesApply();
            MainWindow.Instance.UpdateDigitalView(allSettings);
        }

        /// <summary>
        /// Each row's colour is its swatch Stroke, which is stored as backgroundColor of the value
        /// box with the same tag; a row with no matching entry is skipped. The Stroke cast needs a
        /// SolidColorBrush.
        /// </summary>
        private void TabValueBoxesApply()
        {
            foreach (object obj in spValueBoxesList.Children)
            {
                ucValueBoxSettings ucVS = obj as ucValueBoxSettings;
                int index = allSettings.digitalViewSettings.valueBoxes.FindIndex(x => x.tag == (string)ucVS.Tag);
                if(index!=-1)
                {
                    allSettings.digitalViewSettings.valueBoxes[index].backgroundColor = ((SolidColorBrush)ucVS.rctBackgroundColor.Stroke).Color;
                }
            }
        }

        /// <summary>
        /// Counts runs of channels with the same unitConnection, in list order, not distinct units:
        /// A, A, B gives 2 and A, B, A gives 3, while an empty list gives 0. A count above 1 makes
        /// the value box labels carry a unit prefix.
        /// </summary>
        private int FindUnitNumber(List<ChannelViewType> channels)
        {
            string prevUnit = "";
            int unitNumber = 0;
            foreach (ChannelViewType cv in channels)
            {
                if (cv.unitConnection != prevUnit)
                    unitNumber++;
                prevUnit = cv.unitConnection;
            }
            return unitNumber;
        }

        #endregion EventHandlers ValueBoxesColors

        #region EventHandlers Legend
        /// <summary>
        /// Uses the same colour picking as the title swatch; TabLegendApply reads this Fill back.
        /// </summary>
        private void rctLegendColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color col = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                SolidColorBrush brush = new SolidColorBrush(col);
                rctLegendColor.Fill = brush;
            }
        }

        /// <summary>
        /// Lets through digits from either key row, Backspace and the main minus key, and blocks a
        /// second minus. Once the text has four or more characters, every key is marked handled.
        /// </summary>
        private void tbLegerndOffset_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if ((tb.Text.Contains("-") && e.Key == Key.OemMinus) || tb.Text.Length > 3)
                e.Handled = true;

            if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) && e.Key != Key.Back && e.Key != Key.OemMinus)
                e.Handled = true;
        }

        /// <summary>
        /// Resets the legend controls only. The default column count becomes an index by
        /// subtracting 1, as at load.
        /// </summary>
        private void btnTabLegendDefault_Click(object sender, RoutedEventArgs e)
        {
            cbShowLegend.IsChecked = MyGlobals.defaultShowLegend;
            rctLegendColor.Fill = new SolidColorBrush(MyGlobals.defaultLegendLabelsColor[allSettings.colorTheme]);
            legendFontSizeTemp = MyGlobals.defaultLegendLabelsFontSize;
            FindFontIndexAndSelectComboBox(MyGlobals.defaultLegendLabelsFontSize, MyGlobals.fontSizes, cbLegendFontSize);

            cbLegendPosition.SelectedIndex = MyGlobals.defaultLegendPosition;
            cbLegendLayout.SelectedIndex = MyGlobals.defaultLegendNumberOfColumn - 1;
        }

        private void cbLegendFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedItem != null)
                legendFontSizeTemp = (int)cb.SelectedItem;
        }

        private void btnTabLegendApply_Click(object sender, RoutedEventArgs e)
        {
            TabLegendApply();
            MainWindow.Instance.UpdateChart(allSettings, false);
        }

        /// <summary>
        /// The layout index is turned back into a column count, so index 1 stores 2 columns.
        /// </summary>
        private void TabLegendApply()
        {
            chartViewSettings.showLegend = cbShowLegend.IsChecked.Value;
            chartViewSettings.legendLabelsColor = ((SolidColorBrush)rctLegendColor.Fill).Color;
            chartViewSettings.legendLabelsFontSize = legendFontSizeTemp;
            chartViewSettings.legendNumberOfColumns = cbLegendLayout.SelectedIndex + 1;
            chartViewSettings.legendPosition = cbLegendPosition.SelectedIndex;
        }

        #endregion EventHandlers Legend

        #region EventHandlers AxisX

        /// <summary>
        /// Index 3 shows the plain min and max number boxes. Other indices hide them and set the
        /// date picker format: in duration mode the custom strings HH:mm, HH:mm:ss and dd HH:mm:ss
        /// for index 0, 1 and higher, otherwise the toolkit ShortTime for 0 and LongTime for the
        /// rest. The shown range is then refreshed by SetDTPickersAndTBs.
        /// </summary>
        private void cbAxisXFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbAxisXFormat.SelectedIndex == 3)
            {
                tbAxisXMinValue.Visibility = Visibility.Visible;
                tbAxisXMaxValue.Visibility = Visibility.Visible;
            }
            else
            {
                tbAxisXMinValue.Visibility = Visibility.Collapsed;
                tbAxisXMaxValue.Visibility = Visibility.Collapsed;
                if (cbDurationMode.IsChecked.Value)
                {
                    dtpRangeMin.Format = WpfToolkit.DateTimeFormat.Custom;
                    dtpRangeMax.Format = WpfToolkit.DateTimeFormat.Custom;
                    if (cbAxisXFormat.SelectedIndex == 0)
                    {
                        dtpRangeMin.FormatString = "HH:mm";
                        dtpRangeMax.FormatString = "HH:mm";
                    }

                    else if (cbAxisXFormat.SelectedIndex == 1)
                    {
                        dtpRangeMin.FormatString = "HH:mm:ss";
                        dtpRangeMax.FormatString = "HH:mm:ss";
                    }
                    else
                    {
                        dtpRangeMin.FormatString = "dd HH:mm:ss";
                        dtpRangeMax.FormatString = "dd HH:mm:ss";
                    }
                }
                else
                {
                    if (cbAxisXFormat.SelectedIndex == 0)
                    {
                        dtpRangeMin.Format = WpfToolkit.DateTimeFormat.ShortTime;
                        dtpRangeMax.Format = WpfToolkit.DateTimeFormat.ShortTime;
                    }

                    else if (cbAxisXFormat.SelectedIndex == 1)
                    {
                        dtpRangeMin.Format = WpfToolkit.DateTimeFormat.LongTime;
                        dtpRangeMax.Format = WpfToolkit.DateTimeFormat.LongTime;
                    }
                    else
                    {
                        dtpRangeMin.Format = WpfToolkit.DateTimeFormat.LongTime;
                        dtpRangeMax.Format = WpfToolkit.DateTimeFormat.LongTime;
                    }
                }
            }
            SetDTPickersAndTBs();
        }

        /// <summary>
        /// Uses the same colour picking as the title swatch; TabXAxisApply reads this Fill back.
        /// </summary>
        private void rctAxisXTitleColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color col = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                SolidColorBrush brush = new SolidColorBrush(col);
                rctAxisXTitleColor.Fill = brush;
            }
        }

        /// <summary>
        /// Uses the same colour picking as the title swatch; TabXAxisApply reads this Fill back.
        /// </summary>
        private void rctAxisXLabelsColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color col = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                SolidColorBrush brush = new SolidColorBrush(col);
                rctAxisXLabelsColor.Fill = brush;
            }
        }

        /// <summary>
        /// The size is held until TabXAxisApply; a null selection keeps the previous size.
        /// </summary>
        private void cbAxisXTitleFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedItem != null)
                xAxisTitleFontSizeTemp = (int)cb.SelectedItem;
        }

        private void cbAxisXLabelsFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedItem != null)
                xAxisLabelsFontSizeTemp = (int)cb.SelectedItem;
        }

        private void dtpRangeMin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            CheckAxisXSettings();
        }

        private void dtpRangeMax_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            CheckAxisXSettings();
        }

        private bool CheckAxisXSettings()
        {
            return true;
        }

        /// <summary>
        /// Logarithmic scale forces duration mode on and locks its check box. Unchecking it only
        /// unlocks duration mode, which stays checked. The range display is then refreshed, because
        /// the duration control may now differ from the stored setting.
        /// </summary>
        private void cbLogarithmicScale_Click(object sender, RoutedEventArgs e)
        {
            if (cbLogarithmicScale.IsChecked.GetValueOrDefault())
            {
                cbDurationMode.IsChecked = true;
                cbDurationMode.IsEnabled = false;
            }
            else
            {
                cbDurationMode.IsEnabled = true;
            }
            SetDTPickersAndTBs();
        }

        /// <summary>
        /// Refreshes the range display and applies again the start point editing rule used at load.
        /// </summary>
        private void cbDurationMode_Click(object sender, RoutedEventArgs e)
        {
            SetDTPickersAndTBs();

            if (cbDurationMode.IsChecked.Value && cbStartPoint.IsChecked.Value)
                tbStartPoint.IsEnabled = true;
            else
                tbStartPoint.IsEnabled = false;
            SetDTPickersAndTBs();
        }

        /// <summary>
        /// Applies the same editing rule. A changed start point also changes whether
        /// SetDTPickersAndTBs locks auto scaling.
        /// </summary>
        private void cbStartPoint_Click(object sender, RoutedEventArgs e)
        {
            if (cbDurationMode.IsChecked.Value && cbStartPoint.IsChecked.Value)
                tbStartPoint.IsEnabled = true;
            else
                tbStartPoint.IsEnabled = false;
            SetDTPickersAndTBs();
        }

        /// <summary>
        /// Shared digit-only filter for the integer boxes. Backspace, Delete and Left are always
        /// passed through; any other key is blocked once the text has 5 characters, which caps the
        /// value at 99999 and keeps it inside the int range. Paste is not filtered here.
        /// </summary>
        private void tbIntBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (e.Key == Key.Back) return;
            if (e.Key == Key.Delete) return;
            if (e.Key == Key.Left) return;
            if (tb.Text.Length >= 5)
                e.Handled = true;

            // A digit leaves e.Handled as it was set above, so the five-character cap still blocks
            // it; any other key is blocked here.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs after each key, so the auto scaling lock follows the typed offset as soon as it
        /// differs from the stored one.
        /// </summary>
        private void tbStartPoint_KeyUp(object sender, KeyEventArgs e)
        {
            SetDTPickersAndTBs();
        }

        /// <summary>
        /// Refreshes the range display. While a duration or start point change is pending,
        /// SetDTPickersAndTBs checks auto scaling again and keeps it disabled.
        /// </summary>
        private void cbAutoScaling_Click(object sender, RoutedEventArgs e)
        {
            SetDTPickersAndTBs();
        }

        /// <summary>
        /// TabXAxisApply refreshes the main window itself, so nothing else is called here.
        /// </summary>
        private void btnTabXAxisApply_Click(object sender, RoutedEventArgs e)
        {
            TabXAxisApply();
        }

        /// <summary>
        /// Resets the X axis display controls; duration mode, logarithmic scale, start point and
        /// the show-last check box keep their current state.
        /// </summary>
        private void btnTabXAxisDefault_Click(object sender, RoutedEventArgs e)
        {
            cbAxisXFormat.SelectedIndex = MyGlobals.defaultAxisXFormat;
            cbShowAxisXName.IsChecked = MyGlobals.defaultShowAxisXName;
            rctAxisXTitleColor.Fill = new SolidColorBrush(MyGlobals.defaultAxisXTitleColor[allSettings.colorTheme]);
            xAxisTitleFontSizeTemp = MyGlobals.defaultAxisXTitleFontSize;
            FindFontIndexAndSelectComboBox(MyGlobals.defaultAxisXTitleFontSize, MyGlobals.fontSizes, cbAxisXTitleFontSize);
            rctAxisXLabelsColor.Fill = new SolidColorBrush(MyGlobals.defaultAxisXLabelsColor[allSettings.colorTheme]);
            xAxisLabelsFontSizeTemp = MyGlobals.defaultAxisXLabelsFontSize;
            FindFontIndexAndSelectComboBox(MyGlobals.defaultAxisXLabelsFontSize, MyGlobals.fontSizes, cbAxisXLabelsFontSize);
            cbAutoScaling.IsChecked = MyGlobals.defaultAxisXAutoScaling;

            tbShowLast.Text = MyGlobals.defaultAxisXShowLast.ToString();
            cbShowXGrid.IsChecked = MyGlobals.defaultShowXGrid;
        }

        private void TabXAxisApply()
        {
            // check ranges
            if (!CheckAxisXSettings())
                return;

            bool updateChart = false;
            // This is compared before the new values are written. If duration mode, start point or
            // start offset changed, the chart view is rebuilt with RunChartView; otherwise the
            // cheaper UpdateChart is enough. An empty start point box, which the key filter allows,
            // counts as offset 0, as in SetDTPickersAndTBs.
            int.TryParse(tbStartPoint.Text, out int startPointOffset);
            if (chartViewSettings.axisX.durationMode != cbDurationMode.IsChecked.Value ||
                chartViewSettings.axisX.startPoint != cbStartPoint.IsChecked.Value ||
                chartViewSettings.axisX.startPointOffset != startPointOffset)
                updateChart = true;
            chartViewSettings.showAxisXName = cbShowAxisXName.IsChecked.Value;
            chartViewSettings.axisXTitleColor = ((SolidColorBrush)rctAxisXTitleColor.Fill).Color;
            chartViewSettings.axisXTitleFontSize = xAxisTitleFontSizeTemp;
            chartViewSettings.axisXLabelsColor = ((SolidColorBrush)rctAxisXLabelsColor.Fill).Color;
            chartViewSettings.axisXLabelsFontSize = xAxisLabelsFontSizeTemp;
            chartViewSettings.axisX.axisXAutoScaling = cbAutoScaling.IsChecked.Value;
            chartViewSettings.showXGrid = cbShowXGrid.IsChecked.Value;
            chartViewSettings.axisX.logarithmicScale = cbLogarithmicScale.IsChecked.Value;
            chartViewSettings.axisX.durationMode = cbDurationMode.IsChecked.Value;
            chartViewSettings.axisXFormat = cbAxisXFormat.SelectedIndex;
            chartViewSettings.axisX.startPoint = cbStartPoint.IsChecked.Value;
            chartViewSettings.axisX.startPointOffset = startPointOffset;
            chartViewSettings.axisX.axisXAutoScaling = cbAutoScaling.IsChecked.Value;
            // The show-last flag is kept only with auto scaling; with auto scaling off it is
            // cleared.
            if (cbAutoScaling.IsChecked.Value)
            {
                if (cbShowLast.IsChecked.Value)
                    chartViewSettings.axisX.axisXShowLastEnable = true;
                else
                    chartViewSettings.axisX.axisXShowLastEnable = false;
            }
            else
            {
                chartViewSettings.axisX.axisXShowLastEnable = false;
            }
            // An empty show-last box keeps the stored count.
            if (int.TryParse(tbShowLast.Text, out int showLast))
                chartViewSettings.axisX.axisXShowLast = showLast;

            if (cbAutoScaling.IsChecked.Value)
            {
            }
            else
            {
                // With auto scaling off, the manual range comes from the number boxes when format
                // 3 shows them, otherwise from the date pickers converted by
                // MainWindow.DateTimeToAxisValue.
                if (tbAxisXMinValue.Visibility == Visibility.Visible)
                {
                    // An empty range box keeps the stored value.
                    if (Int32.TryParse(tbAxisXMinValue.Text, out int rangeMin))
                        chartViewSettings.axisX.scaleRangeMin = rangeMin;
                    if (Int32.TryParse(tbAxisXMaxValue.Text, out int rangeMax))
                        chartViewSettings.axisX.scaleRangeMax = rangeMax;

                }
                else
                {
                    chartViewSettings.axisX.scaleRangeMin = MainWindow.Instance.DateTimeToAxisValue(dtpRangeMin.Value.Value, 0);
                    chartViewSettings.axisX.scaleRangeMax = MainWindow.Instance.DateTimeToAxisValue(dtpRangeMax.Value.Value, 0);
                }
            }
            if (updateChart)
                MainWindow.Instance.RunChartView(allSettings);
            else
                MainWindow.Instance.UpdateChart(allSettings, true);

            // Runs after the write, when the controls equal the stored axisX values, so auto
            // scaling is enabled again and the range is read from the chart's first X axis.
            SetDTPickersAndTBs();
        }

        /// <summary>
        /// Shows the X axis range in both the number boxes and the date pickers, reading it from
        /// the chart's first X axis. If duration mode, start point or offset on screen differ from
        /// the stored axisX settings, auto scaling is instead checked and locked and the shown
        /// range is 0 to 0. An empty or unparsable offset counts as 0.
        /// </summary>
        private void SetDTPickersAndTBs()
        {
            double pointOffset = 0;
            int point = 0;
            if(Int32.TryParse(tbStartPoint.Text, out point))
                pointOffset = point;

            double min = MainWindow.chart.ViewXY.XAxes[0].Minimum;
            double max = MainWindow.chart.ViewXY.XAxes[0].Maximum;
            if(chartViewSettings.axisX.durationMode != cbDurationMode.IsChecked.Value ||
                chartViewSettings.axisX.startPoint != cbStartPoint.IsChecked.Value ||
                pointOffset !=  chartViewSettings.axisX.startPointOffset)
            {
                cbAutoScaling.IsChecked = true;
                cbAutoScaling.IsEnabled = false;
                min = 0;
                max = 0;
            }
            else
                cbAutoScaling.IsEnabled = true;

            
            // A negative minimum is shown as 0, and the number boxes truncate toward zero, so -3.7
            // and 125.9 show as 0 and 125. The pickers get the clamped values before truncation,
            // converted by AxisValueToDateTime.
            if (min < 0)
                min = 0;
            tbAxisXMinValue.Text = ((int)min).ToString();
            tbAxisXMaxValue.Text = ((int)max).ToString();
            dtpRangeMin.Value =  MainWindow.Instance.AxisValueToDateTime(min, 0);
            dtpRangeMax.Value =  MainWindow.Instance.AxisValueToDateTime(max, 0);
        }

        #endregion EventHandlers AxisX

        #region eventHandlers AxesY
        /// <summary>
        /// Uses the same colour picking as the title swatch; TabYAxesApply reads this Fill back.
        /// </summary>
        private void rctAxesYTitleColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color col = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                SolidColorBrush brush = new SolidColorBrush(col);
                rctAxesYTitleColor.Fill = brush;
            }
        }

        private void rctAxesYLabelsColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color col = System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                SolidColorBrush brush = new SolidColorBrush(col);
                rctAxesYLabelsColor.Fill = brush;
            }
        }

        /// <summary>
        /// Resets the Y axes tab controls, including every axis row by position; each row's
        /// logarithmic scale check box is left as it is. Nothing is stored until apply.
        /// </summary>
        private void btnTabYAxesDefault_Click(object sender, RoutedEventArgs e)
        {
            cbAxesYAutoPlacementMode.SelectedIndex = MyGlobals.DefaultAxesAutoPlacementMode;
            rctAxesYTitleColor.Fill = new SolidColorBrush(MyGlobals.defaultAxesYTitleColor[allSettings.colorTheme]);
            yAxesTitleFontSizeTemp = MyGlobals.defaultAxesYTitleFontSize;
            FindFontIndexAndSelectComboBox(MyGlobals.defaultAxesYTitleFontSize, MyGlobals.fontSizes, cbAxisYTitleFontSize);
            rctAxesYLabelsColor.Fill = new SolidColorBrush(MyGlobals.defaultAxesYLabelsColor[allSettings.colorTheme]);
            yAxesLabelsFontSizeTemp = MyGlobals.defaultAxesYLabelsFontSize;
            FindFontIndexAndSelectComboBox(MyGlobals.defaultAxesYLabelsFontSize, MyGlobals.fontSizes, cbAxisYLabelsFontSize);
            for (int i = 0; i < chartViewSettings.axes.Count; i++)
            {
                ucAxisYSettings ucAxis = (ucAxisYSettings)spAxesYScaleRange.Children[i];
                ucAxis.tbScaleRangeMin.Text = MyGlobals.DefaultAxisYScaleRangeMin.ToString();
                ucAxis.tbScaleRangeMax.Text = MyGlobals.DefaultAxisYScaleRangeMax.ToString();
                ucAxis.cbAutoScaling.IsChecked = MyGlobals.DefaultIsAutoScalingEnabled;
                ucAxis.cbMajorUnitManual.IsChecked = MyGlobals.DefaultIsMajorDivManual;
                ucAxis.tbMajorUnit.Text = MyGlobals.DefaultMajorDiv.ToString();
            }
            cbShowYGrid.IsChecked = MyGlobals.defaultShowYGrid;
        }

        private void cbAxisYTitleFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedItem != null)
                yAxesTitleFontSizeTemp = (int)cb.SelectedItem;
        }

        private void cbAxisYLabelsFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedItem != null)
                yAxesLabelsFontSizeTemp = (int)cb.SelectedItem;
        }

        private void btnTabYAxesApply_Click(object sender, RoutedEventArgs e)
        {
            TabYAxesApply();
            MainWindow.Instance.UpdateChart(allSettings, true);
        }

        /// <summary>
        /// Stores placement mode and title and label colours and sizes first, then checks every
        /// axis row before any row is written. The first failing row has its three boxes turned red
        /// and the method returns false; rows checked before it turn black, and no axis values are
        /// stored. Only when all rows pass does the second loop copy them. Parsing uses the current
        /// culture.
        /// </summary>
        private bool TabYAxesApply()
        {
            chartViewSettings.axesAutoPlacementMode = cbAxesYAutoPlacementMode.SelectedIndex;
            chartViewSettings.axesYTitleColor = ((SolidColorBrush)rctAxesYTitleColor.Fill).Color;
            chartViewSettings.axesYTitleFontSize = yAxesTitleFontSizeTemp;
            chartViewSettings.axesYLabelsColor = ((SolidColorBrush)rctAxesYLabelsColor.Fill).Color;
            chartViewSettings.axesYLabelsFontSize = yAxesLabelsFontSizeTemp;
            for (int i = 0; i < chartViewSettings.axes.Count; i++)
            {
                ucAxisYSettings ucAxis = (ucAxisYSettings)spAxesYScaleRange.Children[i];
                try
                {
                    double temp = 0;
                    temp = Double.Parse(ucAxis.tbScaleRangeMin.Text);
                    temp = Double.Parse(ucAxis.tbScaleRangeMax.Text);
                    temp = Double.Parse(ucAxis.tbMajorUnit.Text);
                }
                catch
                {
                    ucAxis.tbScaleRangeMin.Foreground = Brushes.Red;
                    ucAxis.tbScaleRangeMax.Foreground = Brushes.Red;
                    ucAxis.tbMajorUnit.Foreground = Brushes.Red;
                    return false;
                }
                // A row also fails when min is not below max: min 10 with max 5 fails, and so does
                // min 5 with max 5.
                if (Convert.ToDouble(ucAxis.tbScaleRangeMin.Text) >= Convert.ToDouble(ucAxis.tbScaleRangeMax.Text)
                    || String.IsNullOrEmpty(ucAxis.tbScaleRangeMin.Text) || String.IsNullOrEmpty(ucAxis.tbScaleRangeMax.Text)
                    || String.IsNullOrEmpty(ucAxis.tbMajorUnit.Text))
                {
                    ucAxis.tbScaleRangeMin.Foreground = Brushes.Red;
                    ucAxis.tbScaleRangeMax.Foreground = Brushes.Red;
                    ucAxis.tbMajorUnit.Foreground = Brushes.Red;
                    return false;
                }
                else
                {
                    ucAxis.tbScaleRangeMin.Foreground = Brushes.Black;
                    ucAxis.tbScaleRangeMax.Foreground = Brushes.Black;
                    ucAxis.tbMajorUnit.Foreground = Brushes.Black;

                    // showYGrid is copied inside the row loop, so it is stored only when at least
                    // one axis row passes.
                    chartViewSettings.showYGrid = cbShowYGrid.IsChecked.Value;
                }

            }

            // All rows passed. The auto scaling, manual major unit and logarithmic check boxes are
            // copied along with the parsed numbers.
            for (int i = 0; i < chartViewSettings.axes.Count; i++)
            {
                ucAxisYSettings ucAxis = (ucAxisYSettings)spAxesYScaleRange.Children[i];
                chartViewSettings.axes[i].scaleRangeMin = Convert.ToDouble(ucAxis.tbScaleRangeMin.Text);
                chartViewSettings.axes[i].scaleRangeMax = Convert.ToDouble(ucAxis.tbScaleRangeMax.Text);
                chartViewSettings.axes[i].isAutoScalingEnabled = ucAxis.cbAutoScaling.IsChecked.Value;
                chartViewSettings.axes[i].isMajorDivManual = ucAxis.cbMajorUnitManual.IsChecked.Value;
                chartViewSettings.axes[i].majorDiv = Convert.ToDouble(ucAxis.tbMajorUnit.Text);
                chartViewSettings.axes[i].logarithmicScale = ucAxis.cbLogarithmicScale.IsChecked.Value;
            }
            return true;
        }

        #endregion eventHandlers AxesY

        #region EventHandlers Series

        /// <summary>
        /// Resets each row's line colour and thickness. The colour comes from the channel's unit
        /// parameters when they give one, otherwise from the default palette cycled by channel
        /// index, so with N default colours, channel index N reuses colour 0. Rows are read by
        /// channel position, one per channel as built at load.
        /// </summary>
        private void btnTabSeriesDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < allSettings.channelList.Count; i++)
            {
                ucLineSettings ucLS = spLineSettingsTable.Children[i] as ucLineSettings;
                Brush brush = UnitList.GetColorFromParameters(allSettings.channelList[i].Parameters);
                if (brush != null)
                    ucLS.rctLineColor.Fill = brush;
                else
                    ucLS.rctLineColor.Fill = new SolidColorBrush(MyGlobals.defaultLineColors[i % MyGlobals.defaultLineColors.Length]);
                ucLS.tbLineThickness.Text = MyGlobals.DefaultLineThickness.ToString();
            }
        }

        /// <summary>
        /// Refreshes both the chart and the digital view after storing the series.
        /// </summary>
        private void btnTabSeriesApply_Click(object sender, RoutedEventArgs e)
        {
            TabSeriesApply();
            MainWindow.Instance.UpdateChart(allSettings, false);
            MainWindow.Instance.UpdateDigitalView(allSettings);
        }

        /// <summary>
        /// Stops at the shorter of the series list and the rows shown. A thickness that is not a
        /// whole number keeps the series' stored thickness.
        /// </summary>
        private void TabSeriesApply()
        {
            for (int i = 0; i < allSettings.chartViewSettings.series.Count; i++)
            {
                if (i >= spLineSettingsTable.Children.Count)
                    return;

                ucLineSettings ucLS = spLineSettingsTable.Children[i] as ucLineSettings;
                allSettings.chartViewSettings.series[i].lineColor = ((SolidColorBrush)ucLS.rctLineColor.Fill).Color;
                if (int.TryParse(ucLS.tbLineThickness.Text, out int lineThickness))
                    allSettings.chartViewSettings.series[i].lineThickness = lineThickness;
            }
        }

        #endregion EventHandlers Series

        #region EventHandlers Annotation

        /// <summary>
        /// Stores the annotation size and has MainWindow restyle the annotations directly, without
        /// going through UpdateChart.
        /// </summary>
        private void TabAnnotationApply()
        {
            chartViewSettings.AnnotationFontSize = annotationFontSizeTemp;
            MainWindow.Instance.UpdateAnnotationsFontAndSize();
        }

        private void cbAnnotationFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedItem != null)
                annotationFontSizeTemp = (int)cb.SelectedItem;
        }

        private void btnTabAnnotationApply_Click(object sender, RoutedEventArgs e)
        {
            TabAnnotationApply();
        }

        /// <summary>
        /// Resets only the held size and the combo selection; apply stores it.
        /// </summary>
        private void btnTabAnnotationDefault_Click(object sender, RoutedEventArgs e)
        {
            annotationFontSizeTemp = MyGlobals.defaultAnnotationFontSize;
            FindFontIndexAndSelectComboBox(annotationFontSizeTemp, MyGlobals.annotationsFontSizes, cbAnnotationFontSize);
        }

        #endregion EventHandlers Annotation

        #region eventHandlers button

        /// <summary>
        /// Applies every visible tab in a fixed order: title, then labels and value box colours,
        /// then legend, X axis, Y axes, series and annotation. TabXAxisApply already refreshes the
        /// chart, and UpdateChart runs again after the last chart step. Settings are saved and the
        /// window closes only when the Y axes pass.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            TabTitleApply();
            MainWindow.Instance.UpdateTitle();

            if(digitalViewSettingsVisible)
            {
                TabLabelsApply();
                TabValueBoxesApply();
                MainWindow.Instance.UpdateDigitalView(allSettings);
            }

            if (chartViewSettingsVisible)
            {
                TabLegendApply();
                TabXAxisApply();
                // An invalid Y axis row is marked red and the dialog stays open to correct it.
                if (!TabYAxesApply())
                    return;
                TabSeriesApply();
                TabAnnotationApply();
                MainWindow.Instance.UpdateChart(allSettings, false);
            }

            MainWindow.Instance.SaveSettings();
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without copying the controls, but anything a tab's Apply button has already
            // stored stays in allSettings and is saved.
            MainWindow.Instance.SaveSettings();
            Close();
        }

        #endregion eventHandlers button

        /// <summary>
        /// Picks the combo index for a size: the first entry not smaller than fontSize, so with an
        /// ascending list {8, 10, 12, 14}, 11 selects index 2 (12). A size above every entry falls
        /// back to the middle index, Length / 2, so 20 also selects index 2. The combo box is
        /// changed only when it has items, and the index is returned either way.
        /// </summary>
        private int FindFontIndexAndSelectComboBox(int fontSize, int[] fontSizes, ComboBox cb)
        {
            int index = fontSizes.Length / 2;

            for (int i = 0; i < fontSizes.Length; i++)
            {
                if (fontSize <= fontSizes[i])
                {
                    index = i;
                    break;
                }
            }
            if (cb != null)
                if (cb.Items.Count > 0)
                    cb.SelectedIndex = index;

            return index;
        }

        private void cbShowDigitalView_Click(object sender, RoutedEventArgs e)
        {

        }
    }


}
