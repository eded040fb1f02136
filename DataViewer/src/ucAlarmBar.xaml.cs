/*
 * Draws a single coloured bar for a value against a scale that runs from AlarmMin−OutsideArea to
 * AlarmMax+OutsideArea, plus two marker lines at AlarmMin and AlarmMax. Setting Value or the
 * thresholds only stores them, so RefreshBar must be called afterwards to recolour and resize the
 * bar. Setting GridBackgroundColor also triggers RefreshBar. RefreshBar chooses the fill from the
 * thresholds, then sizes rctProgress and places the markers, either along the width or from the
 * bottom up depending on BarOrientation.
 */
using dmslib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataViewer {
    /// <summary>
    /// Interaction logic for ucAlarmBar.xaml
    /// </summary>
    public partial class ucAlarmBar : UserControl {
        double _value = 0;

        public ucAlarmBar() {
            // The brushes and orientation are set before InitializeComponent, so they already hold
            // defaults when the XAML loads.
            BackgroundColor = new SolidColorBrush(Brushes.Transparent.Color);
            WorkAreaBarColor = new SolidColorBrush(Brushes.Green.Color);
            AlarmAreaBarColor = new SolidColorBrush(Brushes.Red.Color);
            WarningAreaBarColor = new SolidColorBrush(Brushes.Orange.Color);
            BarOrientation = Orientation.Horizontal;
            InitializeComponent();
            }

        public Brush BorderColor {
            set {
                bdAll.BorderBrush = value;
                }
            }
        public Brush GridBackgroundColor {
            set {
                gdBackground.Background = value;
                RefreshBar();
                }
            }

        public bool AlarmEnabled { get; set;}
        public double Warning { get; set;}
        public double AlarmMin { get; set;}
        public double AlarmMax { get; set;}
        public double OutsideArea { get; set;}
        public SolidColorBrush BackgroundColor { get; set;}
        public SolidColorBrush WorkAreaBarColor { get; set;}
        public SolidColorBrush AlarmAreaBarColor { get; set;}
        public SolidColorBrush WarningAreaBarColor { get; set;}
        public Orientation BarOrientation { get; set; }

        public double Value {
            get {
                return _value;
                }
            set {
                _value = value;
                }
            }

        public void RefreshBar() {
            // With alarms disabled the bar is left exactly as it was last drawn.
            if(!AlarmEnabled) return;

            // Equal scale ends would make valueRange zero and the position divide by zero, so
            // nothing is redrawn.
            if((AlarmMin-OutsideArea)==(AlarmMax+OutsideArea)) return;

            // Checked in order: at or below AlarmMin is alarm, within Warning above it is warning,
            // then the same for AlarmMax from above. Example: AlarmMin 10, AlarmMax 90, Warning 5
            // gives 12 → warning, 50 → work, 87 → warning, 95 → alarm.
            if(_value<=AlarmMin) rctProgress.Fill = AlarmAreaBarColor;
            else if(_value<=(AlarmMin+Warning)) rctProgress.Fill = WarningAreaBarColor;
            else if(_value>=AlarmMax) rctProgress.Fill = AlarmAreaBarColor;
            else if(_value>=(AlarmMax-Warning)) rctProgress.Fill = WarningAreaBarColor;
            else rctProgress.Fill = WorkAreaBarColor;


            if(BarOrientation==Orientation.Horizontal) {
                rctProgress.VerticalAlignment = VerticalAlignment.Stretch;
                rctProgress.HorizontalAlignment = HorizontalAlignment.Left;
                // The bar takes the control's full height before the size guards run, so it is set
                // even when the method returns early below.
                rctProgress.Height = this.Height;
                if(this.Height==0) return;
                if(double.IsNaN(this.Height)) return;
                if(this.Width==0) return;
                if(double.IsNaN(this.Width)) return;
                double height = this.Height;
                double width = this.Width;
                double minValue = AlarmMin-OutsideArea;
                double maxValue = AlarmMax+OutsideArea;
                double valueRange = maxValue-minValue;
                // Example: AlarmMin 10, AlarmMax 90, OutsideArea 10 gives a scale of 0..100; with
                // width 200 and Value 50, x = 100. Values off the scale clamp the bar to 0 or to
                // the full width.
                double x = (_value-minValue)/valueRange*width;
                if(x<0) rctProgress.Width = 0;
                else if(x>width) rctProgress.Width = width;
                else rctProgress.Width = x;
                Visibility v = this.Visibility;
                lnWarningMin.Y1 = 0;
                // Marker positions use width minus 3 and are measured from the left edge, like the fill.
                lnWarningMin.X1 = (AlarmMin-minValue)/valueRange*(width-3);
                lnWarningMin.Y2 = height;
                lnWarningMin.X2 = (AlarmMin-minValue)/valueRange*(width-3);
                lnWarningMax.Y1 = 0;
                lnWarningMax.X1 = (AlarmMax-minValue)/valueRange*(width-3);
                lnWarningMax.Y2 = height;
                lnWarningMax.X2 = (AlarmMax-minValue)/valueRange*(width-3);
                }
            else
                {
                // The vertical bar is anchored at the bottom and grows upward in proportion to
                // Value, clamped the same way as the horizontal case.
                rctProgress.VerticalAlignment = VerticalAlignment.Bottom;
                rctProgress.HorizontalAlignment = HorizontalAlignment.Stretch;
                rctProgress.Width = this.Width;
                if(this.Height==0) return;
                if(double.IsNaN(this.Height)) return;
                if(this.Width==0) return;
                if(double.IsNaN(this.Width)) return;
                double height = this.Height;
                double width = this.Width;
                double minValue = AlarmMin-OutsideArea;
                double maxValue = AlarmMax+OutsideArea;
                double valueRange = maxValue-minValue;
                double x = (_value-minValue)/valueRange*height;
                if(x<0) rctProgress.Height = 0;
                else if(x>height) rctProgress.Height = height;
                else rctProgress.Height = x;
                Visibility v = this.Visibility;
                lnWarningMin.X1 = 0;
                // Y is measured from the top, so the fraction is subtracted from height−3. A
                // threshold at the scale minimum sits at height−3 and one at the maximum at 0.
                // Example: height 103, scale 0..100, AlarmMin 10 gives 100 − 10 = 90.
                lnWarningMin.Y1 = height-3-(AlarmMin-minValue)/valueRange*(height-3);
                lnWarningMin.X2 = width;
                lnWarningMin.Y2 = height-3-(AlarmMin-minValue)/valueRange*(height-3);
                lnWarningMax.X1 = 0;
                lnWarningMax.Y1 = height-3-(AlarmMax-minValue)/valueRange*(height-3);
                lnWarningMax.X2 = width;
                lnWarningMax.Y2 = height-3-(AlarmMax-minValue)/valueRange*(height-3);
                }
            }



        }
    }
