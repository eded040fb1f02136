using System.Windows;
using System.Windows.Controls;

namespace DataViewer
{
    /// <summary>
    /// Options of a growing-over-time annotation: rate per second/minute/hour, snap to line.
    /// </summary>
    public partial class GOTOptions : UserControl
    {
        public GOTOptions()
        {
            InitializeComponent();
        }

        // [0] per second, [1] per minute, [2] per hour.
        public bool[] checkBoxes
        {
            get { return new bool[] { cbSec.IsChecked == true, cbMin.IsChecked == true, cbHour.IsChecked == true }; }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }
    }
}
