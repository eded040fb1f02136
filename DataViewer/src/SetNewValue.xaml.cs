using System.Windows;
using System.Windows.Media;
using dmslib;

namespace DataViewer
{
    /// <summary>
    /// Asks for one number (new value of a virtual channel or of the selected table cells).
    /// </summary>
    public partial class SetNewValue : Window
    {
        private double value;

        public SetNewValue()
        {
            InitializeComponent();
        }

        public SetNewValue(string channelName) : this()
        {
            lblChannel.Content = channelName;
        }

        // Modal; false when cancelled.
        public bool ShowWindow(out double newValue)
        {
            tbValue.Focus();
            bool ok = ShowDialog() == true;
            newValue = ok ? value : 0;
            return ok;
        }

        private void tbValue_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            tbValue.Foreground = ConvertDouble.TryConvertToDouble(tbValue.Text, out value) ? Brushes.Black : Brushes.Red;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (ConvertDouble.TryConvertToDouble(tbValue.Text, out value))
                DialogResult = true;
            else
                tbValue.Foreground = Brushes.Red;
        }
    }
}
