/*
 * Code-behind for the Y-axis settings panel. Its working logic couples the logarithmic-scale
 * checkbox to the auto-scaling checkbox.
 */
using dmslib;
using System.Windows;
using System.Windows.Controls;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for ucAxisYSettings.xaml
    /// </summary>
    public partial class ucAxisYSettings : UserControl
    {
        public ucAxisYSettings()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbScaleRangeMin.TextChanged += tbScaleRangeMin_TextChanged;
            tbScaleRangeMax.TextChanged += tbScaleRangeMax_TextChanged;
        }

        private void tbScaleRangeMin_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void tbScaleRangeMax_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Turning logarithmic scale on forces auto-scaling on and locks it. Turning it off unlocks
        /// auto-scaling but leaves it checked. IsChecked.Value expects a two-state checkbox,
        /// because a null state would throw.
        /// </summary>
        private void cbLogarithmicScale_Click(object sender, RoutedEventArgs e)
        {
            if (cbLogarithmicScale.IsChecked.Value)
            {
                cbAutoScaling.IsChecked = true;
                cbAutoScaling.IsEnabled = false;
            }
            else
            {
                cbAutoScaling.IsEnabled = true;
            }
        }
    }
}
