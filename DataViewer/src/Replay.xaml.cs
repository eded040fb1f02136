using System.Windows;

namespace DataViewer
{
    /// <summary>
    /// Modeless replay control of the chart view: start from the beginning, pause, continue, speed (records per step).
    /// </summary>
    public partial class Replay : Window
    {
        public enum Buttons { START_READING, PAUSE_READING, CONTINUE_READING }
        public delegate void ButtonPressed(Buttons btn);
        public delegate void SpeedChanged(int speed);
        public delegate void WindowClosing();
        public event ButtonPressed buttonPressed;
        public event SpeedChanged speedChanged;
        public event WindowClosing windowClosing;

        public Replay(double top, double left)
        {
            InitializeComponent();
            Top = top;
            Left = left;
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (buttonPressed != null) buttonPressed(Buttons.START_READING);
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            if (buttonPressed != null) buttonPressed(Buttons.PAUSE_READING);
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            if (buttonPressed != null) buttonPressed(Buttons.CONTINUE_READING);
        }

        private void slSpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (speedChanged != null) speedChanged((int)e.NewValue);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (windowClosing != null) windowClosing();
        }
    }
}
