/*
 * A value tile like ucValueBoxStyle1 with a second layout. InitBox fills name, unit and border and
 * hands the whole AlarmSettings object to the alarm bar. RefreshValue updates the displayed value,
 * passes it to the bar and refits the value text on every call. Text channels can show translated
 * text-list entries instead of numbers.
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
    /// Interaction logic for ucValueBoxStyle2.xaml
    /// </summary>
    public partial class ucValueBoxStyle2 : UserControl
    {
        private ChannelViewType channel;
        private LngDictionary dictionary;
        private JobType job;
        private bool isText = false;

        public ucValueBoxStyle2(JobType job, ChannelViewType channel, LngDictionary dictionary, bool isText)
        {
            this.job = job;
            this.channel = channel;
            this.dictionary = dictionary;
            this.isText = isText;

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
            // MainWindow.FindTextShort.
            if (ExtendedName)
                tbChannelName3.Text = MainWindow.FindTextShort(channel.unitNameUser) + ": " + channel.channelNameUser;
            else
                tbChannelName3.Text = channel.channelNameUser;

            tbChannelUnit3.Text = channel.channelUnitNameUser;

            // Channel border

            if (ChannelColor is SolidColorBrush && (((SolidColorBrush)ChannelColor).Color).A == 255 && (((SolidColorBrush)ChannelColor).Color).R == 255 && (((SolidColorBrush)ChannelColor).Color).G == 255 && (((SolidColorBrush)ChannelColor).Color).B == 255)
            {
                // An opaque pure white channel color (A, R, G and B all 255) becomes a transparent
                // border. The 1-pixel border still takes space but does not show. Any other brush,
                // including non-solid ones, is drawn as given.
                bdChannelBorder.BorderThickness = new Thickness(1);
                bdChannelBorder.BorderBrush = Brushes.Transparent;
            }
            else
            {
                bdChannelBorder.BorderThickness = new Thickness(1);
                bdChannelBorder.BorderBrush = ChannelColor;
            }

            // Alarm bar

            if (AlarmSettings != null)
            {
                // The bar receives the whole settings object here, rather than the derived warning
                // and limit values that ucValueBoxStyle1 computes.
                ucAlarmBar2.AlarmSettings = AlarmSettings;

                if (AlarmSettings.minAlarmEnabled || AlarmSettings.maxAlarmEnabled)
                    ucAlarmBar2.Visibility = Visibility.Visible;
                else
                    ucAlarmBar2.Visibility = Visibility.Hidden;

                // Gives the bar the value known at init time, and RefreshValue updates it
                // afterwards.
                ucAlarmBar2.CurrentValue = Value;
            }
        }

        public void ShowAlarm(bool isOn)
        {
            if (isOn)
                rcAlarm3_1.Visibility = Visibility.Visible;
            else
                rcAlarm3_1.Visibility = Visibility.Hidden;
        }

        private string GetText(bool isText, string unit, double value)
        {
            if (isText)
            {
                // A value of 2 on a text channel looks up "TextList_" + unit + "_2". If Translate
                // returns that key itself, the number rounded to ValueDecimals is shown.
                string textListItem = "TextList_" + unit + "_" + ((int)value).ToString();
                string txt = dictionary.Translate(textListItem);
                if (txt != textListItem)
                    return txt;
            }
            return ConvertDouble.ToDouble(value, ValueDecimals).ToString();
        }

        public void RefreshValue()
        {
            // Without a channel, no text lookup happens and the plain rounded number is shown.
            if (channel != null)
                tbValue3.Text = GetText(isText, channel.channelUnitName, (double)Value);
            else
                tbValue3.Text = ConvertDouble.ToDouble(Value, ValueDecimals).ToString();

            // CurrentValue is set even when no AlarmSettings were given.
            ucAlarmBar2.CurrentValue = (double)Value;

            // The value text is refitted on every refresh because its length changes, while name
            // and unit are fitted only when loaded.
            CheckNameLength(tbValue3, baseSize: 13);

            // Invalid values stay on screen but are dimmed to 20% opacity.
            if (ValueIsValid)
                tbValue3.Opacity = 1;
            else
                tbValue3.Opacity = 0.2;
        }

        private void tbChannelName3_Loaded(object sender, RoutedEventArgs e)
        {
            CheckNameLength(sender as TextBox, baseSize: 11);
        }

        private void tbValue3_Loaded(object sender, RoutedEventArgs e)
        {
            CheckNameLength(sender as TextBox, baseSize: 13);
        }

        private void tbChannelUnit3_Loaded(object sender, RoutedEventArgs e)
        {
            CheckNameLength(sender as TextBox, baseSize: 10);
        }

        private void CheckNameLength(TextBox tb, int baseSize)
        {
            if (tb == null)
                return;

            tb.FontSize = baseSize;

            // With baseSize 13, the font can shrink to 10 while the text still wraps past one
            // line.
            while (tb.LineCount > 1 && tb.FontSize >= baseSize - 2)
                tb.FontSize--;

            // Anything beyond two lines is cut from the end one character at a time.
            while (tb.LineCount > 2)
                tb.Text = tb.Text.Remove(tb.Text.Length - 1, 1);
        }
    }
}
