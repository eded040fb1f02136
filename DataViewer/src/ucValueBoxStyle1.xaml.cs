/*
 * A tile that shows one channel's current value with its name, unit, colored border and an alarm
 * bar. The owner sets the properties, then calls InitBox once to fill the labels and configure the
 * alarm bar from AlarmSettings. After that, the owner calls RefreshValue whenever Value changes to
 * redraw the number and the bar. Text channels can show translated text-list entries instead of
 * numbers. Long names and units are shrunk or cut to fit two lines when their text boxes load.
 */
using dct;
using dmslib;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for ucValueBoxStyle1.xaml
    /// </summary>
    public partial class ucValueBoxStyle1 : UserControl
    {
        private ChannelViewType channel;
        private LngDictionary dictionary;
        private JobType job;
        private bool isText = false;

        public ucValueBoxStyle1(JobType job, ChannelViewType channel, LngDictionary dictionary, bool isText)
        {
            this.job = job;
            this.channel = channel;
            this.dictionary = dictionary;
            this.isText = isText;
            
            // These defaults are set before InitializeComponent, and callers can override them
            // through the properties before calling InitBox.
            ValueDecimals = 2;
            ChannelColor = Brushes.LightGray;
            
            InitializeComponent();
        }

        public double Value { get; set; }
        public int ValueDecimals { get; set; }
        public bool ValueIsValid { get; set; }
        public Brush ChannelColor { get; set; }
        public AlarmSettingsType AlarmSettings { get; set; }
        public bool ExtendedName { get; set; }

        public void InitBox()
        {
            // With ExtendedName, the label is prefixed by the unit name as shortened by
            // MainWindow.FindTextShort, followed by a colon.
            if (ExtendedName)
                tbChannelName.Text = MainWindow.FindTextShort(channel.unitNameUser) + ": " + channel.channelNameUser;
            else
                tbChannelName.Text = channel.channelNameUser;

            tbUnit.Text = channel.channelUnitNameUser;

            bdBox.BorderBrush = ChannelColor;

            // Without AlarmSettings, the alarm bar keeps whatever visibility and limits it has
            // from XAML.
            if (AlarmSettings != null)
            {
                if (AlarmSettings.minAlarmEnabled || AlarmSettings.maxAlarmEnabled)
                {
                    ucAlarmBar.Visibility = Visibility.Visible;
                    ucAlarmBar.AlarmEnabled = true;
                }
                else
                {
                    ucAlarmBar.Visibility = Visibility.Hidden;
                    ucAlarmBar.AlarmEnabled = false;
                }

                // The warning band is 10% and the outside area 20% of the alarm span. For example,
                // min 0 and max 50 give Warning 5 and OutsideArea 10.
                ucAlarmBar.Warning = (AlarmSettings.valueMax -  AlarmSettings.valueMin) * 0.1;
                ucAlarmBar.OutsideArea = (AlarmSettings.valueMax - AlarmSettings.valueMin) * 0.2;
                ucAlarmBar.AlarmMin = AlarmSettings.valueMin;
                ucAlarmBar.AlarmMax = AlarmSettings.valueMax;
                ucAlarmBar.RefreshBar();
            }
        }

        public void ShowAlarm(bool isOn)
        {
            if (isOn)
                rcAlarm.Visibility = Visibility.Visible;
            else
                rcAlarm.Visibility = Visibility.Hidden;
        }

        public void RefreshValue()
        {
            // Without a channel, the value is always shown as a plain number rounded to
            // ValueDecimals.
            if (channel != null)
                tbValue1.Text = GetText(isText, channel.channelUnitName, (double)Value);
            else
                tbValue1.Text = ConvertDouble.ToDouble(Value, ValueDecimals).ToString();

            ucAlarmBar.Value = (double)Value;
            // The bar's Value is always updated, but the bar is redrawn only when at least one
            // alarm limit is enabled.
            if (AlarmSettings != null && (AlarmSettings.minAlarmEnabled || AlarmSettings.maxAlarmEnabled))
            {
                ucAlarmBar.RefreshBar();
            }

            // Invalid values stay on screen but are dimmed to 20% opacity.
            if (ValueIsValid)
                tbValue1.Opacity = 1;
            else
                tbValue1.Opacity = 0.2;
        }

        private string GetText(bool isText, string unit, double value)
        {
            // A value of 3.7 on a text channel looks up "TextList_" + unit + "_3", because the int
            // cast truncates toward zero. If Translate returns the key unchanged, no entry exists
            // and the number is shown instead.
            if(isText)
            {
                string textListItem = "TextList_" + unit + "_" + ((int)value).ToString();
                string txt = dictionary.Translate(textListItem);
                if (txt != textListItem)
                    return txt;
            }
            return ConvertDouble.ToDouble(value, ValueDecimals).ToString();
        }

        private void tbChannelName_Loaded(object sender, RoutedEventArgs e)
        {
            CheckNameLength(sender as TextBox, baseSize: 12);
        }

        private void tbUnit_Loaded(object sender, RoutedEventArgs e)
        {
            CheckNameLength(sender as TextBox, baseSize: 11);
        }

        private void CheckNameLength(TextBox tb, int baseSize)
        {
            if (tb == null)
                return;

            tb.FontSize = baseSize;

            // Shrinks the font one point at a time while the text wraps, down to at most baseSize
            // - 3. For example, 12 can drop to 9.
            while (tb.LineCount > 1 && tb.FontSize >= baseSize - 2)
                tb.FontSize--;
            
            // If the text still takes more than two lines, characters are dropped from its end one
            // at a time until it fits.
            while (tb.LineCount > 2)
                tb.Text = tb.Text.Remove(tb.Text.Length - 1, 1);
        }
    }
}
