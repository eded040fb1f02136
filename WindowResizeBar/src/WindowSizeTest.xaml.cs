using System;
using System.Windows;
using System.Windows.Controls;

namespace WindowResizeBar
{
    /// <summary>
    /// Interakční logika pro WindowSizeTest.xaml
    /// </summary>
    public partial class WindowSizeTest : Window
    {
        
        double[] sizes = new double[2];

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowSizeTest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Show window at first and read window Width and Height (sizes).
        /// </summary>
        /// <returns>
        /// sizes[0] - Window Height
        /// sizes[1] - Window Width
        /// </returns>
        public double[] ShowWindow()
        {
            this.ShowDialog();
            return sizes;
        }

        /// <summary>
        /// Action after load window.
        /// Window is shortly visible and then is closed. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Opacity and Hidden keep the measuring window from showing while it is maximized.
            this.Opacity = 0.010; // window is not visible
            this.Visibility = Visibility.Hidden;
            this.WindowState = WindowState.Maximized;
            this.UpdateLayout();

            // Sizes are read after switching to Maximized and running a layout pass inside Loaded; sizes[0] is
            // height, sizes[1] is width.
            sizes[0] = this.ActualHeight;
            sizes[1] = this.ActualWidth;

            // Closing here ends ShowDialog, which then returns the filled array.
            this.Close();
        }
    }
}
