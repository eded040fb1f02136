/*
 * A modal overlay of clickable rectangles, centred on a given screen point, lets the user pick a
 * bottom hole mode; ShowWindow blocks until the window closes and returns the chosen mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using dmslib;

namespace DMS
{
    /// <summary>
    /// Interaction logic for WellboreViewButtons.xaml
    /// </summary>
    public partial class WellboreViewButtons : Window
    {
        /// <summary>
        /// Stays Normal unless a mode button sets it, so closing the window any other way returns
        /// Normal.
        /// </summary>
        private BottomHoleSettings.Mode mode = BottomHoleSettings.Mode.Normal;
        public WellboreViewButtons(double centerX, double centerY)
        {
            InitializeComponent();

            // Height and Width are the sizes set in XAML, so the window's centre lands on
            // (centerX, centerY).
            this.Top = centerY - this.Height / 2;
            this.Left = centerX - this.Width / 2;
        }

        public BottomHoleSettings.Mode ShowWindow()
        {
            this.ShowDialog();
            return mode;
        }


        /// <summary>
        /// A pressed rectangle is shown at 0.2 opacity, and leaving it drops it back to a nearly
        /// invisible 0.01.
        /// </summary>
        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            rec.Opacity = 0.2;
        }

        private void Button_MouseUp(object sender)
        {
            Rectangle rec = sender as Rectangle;
            rec.Opacity = 0.01;
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            rec.Opacity = 0.01;
        }


        /// <summary>
        /// Records the mode before closing, so ShowWindow returns Bhcp.
        /// </summary>
        private void RunBHC_Click(object sender, MouseButtonEventArgs e)
        {
            mode = BottomHoleSettings.Mode.Bhcp;
            this.Close();
        }
        private void RunCementDisplacement_Click(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
