/*
 * Shows one channel as a dial gauge with a numeric readout and alarm bands. The owner sets Value,
 * ValueDecimals, ValueIsValid, ChannelColor, AlarmSettings and ExtendedName, then calls InitBox to
 * set the labels, tint, range and bands, and RefreshValue to move the needle and text.
 * SetGaugeRange sets scaleFactor, which SetGaugeValue and the band code also use. When the range
 * goes beyond ±9999, the dial and readout show values divided by 1000, and a marker signals the
 * scaling.
 */
using Arction.Gauges;
using dct;
using dmslib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for ucValueBoxGauge.xaml
    /// </summary>
    public partial class ucValueBoxGauge : UserControl
    {

        ChannelViewType channel;
        LngDictionary dictionary;
        JobType job;

        /// <summary>
        /// Either 1 or 0.001, chosen by SetGaugeRange; dial range and needle values are multiplied
        /// by it.
        /// </summary>
        private double scaleFactor = 1;

        public ucValueBoxGauge(JobType job,ChannelViewType channel, LngDictionary dictionary)
        {
            this.job = job;
            this.channel = channel;
            this.dictionary = dictionary;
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
            if (ExtendedName)
                tbChannelName2.Text = MainWindow.FindTextShort(channel.unitNameUser) + ": " + channel.channelNameUser;
            else
                tbChannelName2.Text = channel.channelNameUser;
            tbChannelUnit2.Text = channel.channelUnitNameUser;
            // ChannelColor must be a SolidColorBrush here, because its RGB is read directly to
            // tint the dial.
            SolidColorBrush sc = ChannelColor as SolidColorBrush;
            
            // Alpha 112 of 255 makes the tint partly transparent over the dial.
            scMainScale.DialColor1 = (Color.FromArgb(112, sc.Color.R,sc.Color.G,sc.Color.B));
            SetGaugeRange();
            if (AlarmSettings != null)RefreshGaugeAlarmScale();
        }

        public void RefreshValue()
        {
            SetGaugeValue(Value);
            // A value marked invalid stays visible but is dimmed to 40% opacity.
            if (ValueIsValid) tbValue2.Opacity = 1.0;
            else tbValue2.Opacity = 0.4;
        }

        /// <summary>
        /// Decimals are capped at 5 for positive and 4 for negative values. The needle is held
        /// within 3% of the span past either end, e.g. range 0..100 keeps it between -3 and 103, so
        /// 150 shows at 103. Text that does not fit, such as "123456" (6 characters without a
        /// point) or "12345.67" (more than 6 with one), is replaced by dashes.
        /// </summary>
        private void SetGaugeValue(double val)
        {
            int decimals = ValueDecimals;
            if (val > 0 && decimals > 5) decimals = 5;
            if (val < 0 && decimals > 4) decimals = 4;


            double deltaScale = scMainScale.RangeEnd - scMainScale.RangeBegin;
            double rangeMinExcess = scMainScale.RangeBegin - deltaScale * 0.03;
            double rangeMaxExcess = scMainScale.RangeEnd + deltaScale * 0.03;

            double v = val * scaleFactor;

            if (v < rangeMinExcess)
                scMainScale.Value = rangeMinExcess;
            else if (v > rangeMaxExcess)
                scMainScale.Value = rangeMaxExcess;
            else
                scMainScale.Value = v;

            String temp = ConvertDouble.ToDouble(v, decimals).ToString();
            // Commas become dots so the length check and display are the same under any culture.
            temp = temp.Replace(",", ".");

            bool dec = temp.Contains(".");
            if ((dec && temp.Length > 6) || (!dec && temp.Length > 5))
            {
                 tbValue2.Text = "-----";
            }
            else
                tbValue2.Text = temp;
        }

        public void ShowAlarm(bool isOn)
        {
            if (isOn)
                elAlarm.Visibility = Visibility.Visible;
            else
                elAlarm.Visibility = Visibility.Hidden;
        }

        private void tbChannelName2_Loaded(object sender, RoutedEventArgs e)
        {
            CheckNameLength(sender as TextBox, 10);
        }

        private void tbChannelUnit2_Loaded(object sender, RoutedEventArgs e)
        {
            CheckNameLength(sender as TextBox, 9);
        }

        /// <summary>
        /// Lowers the font one point at a time while the text wraps, stopping once FontSize drops
        /// below baseSize - 2, e.g. 10 to 9, 8 and at most 7. Then it drops trailing characters
        /// until no more than two lines remain.
        /// </summary>
        private void CheckNameLength(TextBox tb, int baseSize)
        {
            if (tb == null) return;
            tb.FontSize = baseSize;
            while (tb.LineCount > 1 && tb.FontSize >= baseSize - 2)
                tb.FontSize -= 1;
            while (tb.LineCount > 2)
                tb.Text = tb.Text.Remove(tb.Text.Length - 1, 1);
        }

        public void SetGaugeRange()
        {
            // An empty range is widened to 100 units. This changes the channel object itself, not
            // just the dial.
            if (channel.rangeMin == channel.rangeMax) channel.rangeMax = channel.rangeMin + 100;
            double min = channel.rangeMin;
            double max = channel.rangeMax;
            // For example, max 20000 gives scaleFactor 0.001 and a dial running to 20.
            if(min < -9999 || max > 9999) //scale all values by 0.001
            {
                scaleFactor = 0.001;
                tbX1000.Opacity =1;
            }
            else
            {
                scaleFactor = 1;
                tbX1000.Opacity = 0.05;
            }
            scMainScale.RangeBegin = min*scaleFactor;
            scMainScale.RangeEnd = max*scaleFactor;
            RefreshGaugeAlarmScale();
        }

        /// <summary>
        /// Shows bands only when a limit is enabled and valueMin &lt; valueMax, working in channel
        /// units by dividing the dial range by scaleFactor. Red covers the whole arc, and yellow
        /// spans from the min limit to the max limit, using the arc ends for disabled or
        /// out-of-range limits. Green is inset by 10% of the range, e.g. range 0..100 with limits
        /// 20 and 80 gives yellow 20..80 and green 30..70. Green is hidden when the inset limits
        /// meet or cross.
        /// </summary>
        private void RefreshGaugeAlarmScale()
        {
            if (AlarmSettings == null) return;
            if ((AlarmSettings.minAlarmEnabled ||
                 AlarmSettings.maxAlarmEnabled) &&
                 AlarmSettings.valueMin < AlarmSettings.valueMax)
            {
                double rangeMin = scMainScale.RangeBegin/scaleFactor;
                double rangeMax = scMainScale.RangeEnd / scaleFactor;
                if (rangeMin >= rangeMax) return;

                double angleBegin = scMainScale.AngleBegin;
                double angleEnd = scMainScale.AngleEnd;

                double delta = (rangeMax - rangeMin) * 0.1;

                scRed.Visibility = Visibility.Visible;
                scRed.AngleBegin = angleBegin;
                scRed.AngleEnd = angleEnd;

                scYellow.Visibility = Visibility.Visible;

                if (!AlarmSettings.minAlarmEnabled || AlarmSettings.valueMin > rangeMax)
                    scYellow.AngleBegin = angleBegin;
                else
                {
                    if (AlarmSettings.valueMin < rangeMin)
                        scYellow.AngleBegin = angleBegin;
                    else
                        scYellow.AngleBegin = ValueToAngle(AlarmSettings.valueMin, rangeMin, rangeMax, angleBegin, angleEnd);
                }

                if (!AlarmSettings.maxAlarmEnabled || AlarmSettings.valueMax < rangeMin)
                    scYellow.AngleEnd = angleEnd;
                else
                {
                    if (AlarmSettings.valueMax > rangeMax)
                        scYellow.AngleEnd = angleEnd;
                    else
                        scYellow.AngleEnd = ValueToAngle(AlarmSettings.valueMax, rangeMin, rangeMax, angleBegin, angleEnd);
                }

                double v1 = AlarmSettings.valueMin + delta;
                double v2 = AlarmSettings.valueMax - delta;

                if (v1 < v2)
                {
                    scGreen.Visibility = Visibility.Visible;
                    if (AlarmSettings.minAlarmEnabled && v1 > rangeMin)
                    {
                        scGreen.AngleBegin = ValueToAngle(v1, rangeMin, rangeMax, angleBegin, angleEnd);
                    }
                    else
                        scGreen.AngleBegin = angleBegin;

                    if (AlarmSettings.maxAlarmEnabled && v2 < rangeMax)
                        scGreen.AngleEnd = ValueToAngle(v2, rangeMin, rangeMax, angleBegin, angleEnd);
                    else
                        scGreen.AngleEnd = angleEnd;
                }
                else
                {
                    scGreen.Visibility = Visibility.Hidden;
                }

                scBlack.Visibility = Visibility.Visible;
                
            }
            else
            {
                scGreen.Visibility = Visibility.Hidden;
                scYellow.Visibility = Visibility.Hidden;
                scRed.Visibility = Visibility.Hidden;
                scBlack.Visibility = Visibility.Hidden;

            }
        }

        /// <summary>
        /// Maps a value linearly onto the arc, e.g. range 0..100 with angles -45..225 turns 20 into
        /// 20*270/100 - 45 = 9. Returns 0 for an empty range or a result outside ±360.
        /// </summary>
        private double ValueToAngle(double val, double valMin, double valMax, double angleMin, double angleMax)
        {
            double valT = valMax - valMin;
            if (valT <= 0.0) return 0.0;

            double angleT = angleMax - angleMin;

            double result = ((val - valMin) * angleT) / valT + angleMin;
            if (result < -360.0 || result > 360.0)
                return 0.0;
            return result;
        }
    }
}
