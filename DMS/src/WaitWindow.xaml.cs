using System;
using System.Windows;
using System.Threading;

namespace DMS
{
    /// <summary>
    /// Waiting window class. Stays open until the secondary server address is known, then closes itself.
    /// </summary>
    public partial class WaitWindow : Window
    {
        public WaitWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Polls every second until MainWindow.Instance.secondaryServer is non-empty, waits one
        /// more second, then closes the window through the dispatcher.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Thread t = new Thread(new ThreadStart(() => {
                while (string.IsNullOrEmpty(MainWindow.Instance.secondaryServer))
                {
                    Thread.Sleep(1000);
                }
                // extra bonus safety
                Thread.Sleep(1000);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Close();
                }));
            }));
            // Marked as background so a thread still polling does not keep the process alive.
            t.IsBackground = true;
            t.Start();
        }
        
        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
