/*
 * Reads a numeric range from two text boxes. As the user types, each box turns red when its text
 * does not convert to a number. GetRange reports a range only when both boxes convert and the
 * maximum is strictly larger than the minimum.
 */
using dmslib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataViewer {
    /// <summary>
    /// Interaction logic for ucGaugeRangeField.xaml
    /// </summary>
    public partial class ucGaugeRangeField : UserControl {
        public ucGaugeRangeField() {
            InitializeComponent();
            }

        public bool GetRange(out double rangeMin, out double rangeMax) {
            double dMin, dMax;
            if(dmslib.ConvertDouble.TryConvertToDouble(tbRangeMin.Text, out dMin)==true) {
                if(dmslib.ConvertDouble.TryConvertToDouble(tbRangeMax.Text, out dMax)==true) {
                    // Equal or reversed values are rejected, as are any that fail to convert.
                    if(dMax>dMin) {
                        rangeMin = dMin;
                        rangeMax = dMax;
                        return true;
                        }
                    }
                }
            // In every rejected case the caller still gets usable bounds, 0..100, and false tells
            // it they are the defaults.
            rangeMin = 0;
            rangeMax = 100;
            return false;
            }

        private void tb_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox tb = sender as TextBox;
            double d;
            if(dmslib.ConvertDouble.TryConvertToDouble(tb.Text, out d)==true) tb.Foreground = Brushes.Black;
            else tb.Foreground = Brushes.Red;
            }
        }
    }
