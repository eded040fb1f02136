/*
 * An input row for a virtual channel. The Save button parses the typed text and raises Save with
 * the channel and the value as a float, or turns the text red if it does not parse. IsToSave lets
 * another thread read the same input through the Dispatcher.
 */
using dmslib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for ucVirtualChannelField.xaml
    /// </summary>
    public partial class ucVirtualChannelField : UserControl
    {
        public delegate void SaveEvent(ChannelViewType channel, float newValue);
        public event SaveEvent Save;

        public ChannelViewType Channel { get; set; }

        public ucVirtualChannelField(ChannelViewType channel)
        {
            Channel = channel;
            InitializeComponent();

            tbChannelName.Text = channel.channelNameUser;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            double newValue;
            // Only text that parses raises Save, and the double is narrowed to float before it is
            // sent.
            if (ConvertDouble.TryConvertToDouble(tbNewValue.Text, out newValue))
            {
                tbNewValue.Foreground = System.Windows.Media.Brushes.Black;
                if (Save != null)
                    Save(Channel, (float)newValue);
            }
            else
            {
                tbNewValue.Foreground = System.Windows.Media.Brushes.Red;
            }
        }

        /// <summary>
        /// Returns true with the parsed value only when the Save button is enabled and the text
        /// parses, and otherwise leaves newValue at 0. Invoke blocks until the UI thread has copied
        /// the control state, so this can be called from a worker thread.
        /// </summary>
        public bool IsToSave(out float newValue)
        {
            bool buttonEnabled = false;  
            string tbNewValueText = "-";
            
            this.Dispatcher.Invoke(new Action(() =>
                {
                    buttonEnabled = btnSave.IsEnabled;
                    tbNewValueText = tbNewValue.Text;
                }));

            newValue = 0;
            if (!buttonEnabled)
                return false;
            
            double temp;
            if (ConvertDouble.TryConvertToDouble(tbNewValueText, out temp))
            {
                newValue = (float)temp;
                return true;
            }
            return false;   
        }
    }
}
