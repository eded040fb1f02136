/*
 * Draws a value bar against an AlarmSettingsType. The AlarmSettings setter decides which alarm and
 * warning borders are visible. The CurrentValue setter sizes and colours rcValue from those same
 * settings, so AlarmSettings has to be set first, or CurrentValue changes nothing beyond the
 * zero-width cases.
 */
using dmslib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataViewer {
    /// <summary>
    /// Interaction logic for ucAlarmBar2.xaml
    /// </summary>
    public partial class ucAlarmBar2 : UserControl {
        AlarmSettingsType alarmSettings = null;

        public ucAlarmBar2() {
            WorkAreaBarColor = new SolidColorBrush(Brushes.Green.Color);
            AlarmAreaBarColor = new SolidColorBrush(Brushes.Red.Color);
            WarningAreaBarColor = new SolidColorBrush(Brushes.Orange.Color);
            InitializeComponent();
            }

        public SolidColorBrush WorkAreaBarColor { get; set;}
        public SolidColorBrush AlarmAreaBarColor { get; set;}
        public SolidColorBrush WarningAreaBarColor { get; set;}

        public AlarmSettingsType AlarmSettings {
            set {
                alarmSettings = value;
                // The setter reads fields of value straight away, so value must not be null. If
                // neither side is enabled, the whole gdBars grid collapses. Otherwise each side's
                // alarm and warning borders show or hide together.
                if((alarmSettings.minAlarmEnabled==true) || (alarmSettings.maxAlarmEnabled==true)) {
                    gdBars.Visibility = Visibility.Visible;

                    if(alarmSettings.minAlarmEnabled==true) {
                        bdAlarmMin.Visibility = Visibility.Visible;
                        bdWarningMin.Visibility = Visibility.Visible;
                        }
                    else {
                        bdAlarmMin.Visibility = Visibility.Collapsed;
                        bdWarningMin.Visibility = Visibility.Collapsed;
                        }

                    if(alarmSettings.maxAlarmEnabled==true) {
                        bdAlarmMax.Visibility = Visibility.Visible;
                        bdWarningMax.Visibility = Visibility.Visible;
                        }
                    else {
                        bdAlarmMax.Visibility = Visibility.Collapsed;
                        bdWarningMax.Visibility = Visibility.Collapsed;
                        }
                    }
                else gdBars.Visibility = Visibility.Collapsed;
                }
            }

        public double CurrentValue {
            set {
                // When no explicit width is set (NaN) or the width is zero, the bar is emptied and
                // its colour is left unchanged.
                if(double.IsNaN(this.Width)) {
                    rcValue.Width = 0;
                    return;
                    }
                if(this.Width==0) {
                    rcValue.Width = 0;
                    return;
                    }
                if(alarmSettings!=null) {
                    double minValue = alarmSettings.valueMin;
                    double maxValue = alarmSettings.valueMax;
                    // A range that is empty or reversed leaves the bar as it was.
                    if(maxValue<=minValue) return;
                    // The view extends 10% of the span past each end, and the warning bands lie
                    // 10% inside it. Example: valueMin 0, valueMax 100 gives a view of −10..110
                    // (range 120), warnings below 10 and above 90, and 50 fills (60/120) = half
                    // the width.
                    double off = maxValue-minValue;
                    double minViewValue = minValue-off*0.1;
                    double maxViewValue = maxValue+off*0.1;
                    double viewValueRange = maxViewValue-minViewValue;
                    double tMinOK = minValue+off*0.1;
                    double tMaxOK = maxValue-off*0.1;
                    if(value<minViewValue) rcValue.Width = 0;
                    else if(value>maxViewValue) rcValue.Width = this.ActualWidth;
                    else rcValue.Width = (value-minViewValue)/viewValueRange*this.Width;


                    // Each side is tested only if its alarm is enabled. Outside valueMin..valueMax
                    // means alarm, inside but within the 10% band means warning, anything else is
                    // the work colour.
                    if((alarmSettings.minAlarmEnabled==true && value<minValue)
                        || (alarmSettings.maxAlarmEnabled==true && value>maxValue)
                        ) rcValue.Fill = AlarmAreaBarColor;
                    else if((alarmSettings.minAlarmEnabled==true && value<tMinOK)
                        || (alarmSettings.maxAlarmEnabled==true && value>tMaxOK)
                        ) rcValue.Fill = WarningAreaBarColor;
                    else rcValue.Fill = WorkAreaBarColor;

                    }
                }
            }
        }
    }
