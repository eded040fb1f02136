/*
 * Runs an indeterminate progress animation. Once the control is loaded, a background thread loops
 * forever. While StartAnimation is true, it marshals one frame at a time to the UI thread, where
 * the green rectangle grows from the left, slides right, shrinks away at the right edge and then
 * starts again. Speed sets the delay between frames and GreenBarSize the bar length, and the loop
 * clamps both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DMS
{
    /// <summary>
    /// Waiting bar class. Shows a green bar that keeps moving across the control while the animation runs.
    /// </summary>
    public partial class WaitingBar : UserControl
    {
        private bool runAnimation = false;
        private int speed = 1000;
        private int step;
        private double barSize;
        private double greenBarSize;

        public WaitingBar()
        {
            InitializeComponent();
        }

        #region Public

        public int Speed { set { speed = value; } get { return speed; } }
        public double GreenBarSize { set { greenBarSize = value; } get { return greenBarSize; } }
        public bool StartAnimation { set { runAnimation = value; } get { return runAnimation; } }
        #endregion

        #region Private

        /// <summary>
        /// Each call advances the bar by one step through Dispatcher.Invoke, which blocks the
        /// background thread until the frame is applied. With a control 200 wide and GreenBarSize
        /// 50, the bar grows for 50 frames, slides for 150 and shrinks for about 50 more.
        /// </summary>
        private void animation()
        {
            if (rcBar == null)
                runAnimation = false;
            rcBar.Dispatcher.Invoke(new Action(() => {
                // initial phase - growing to the right
                if (rcBar.ActualWidth < greenBarSize && rcBar.Margin.Left == 0)
                {
                    rcBar.Width += step;
                }
                // middle phase - moving right
                else if (rcBar.Margin.Left < (barSize - greenBarSize))
                {
                    rcBar.Margin = new Thickness(rcBar.Margin.Left + step, 0, 0, 0);
                }
                // ending phase - shrinking at the right edge
                else if (rcBar.ActualWidth > 0)
                {
                    rcBar.Margin = new Thickness(rcBar.Margin.Left + step, 0, 0, 0);
                    if (rcBar.Width >= step)
                        rcBar.Width -= step;
                }
                else
                {
                    rcBar.Margin = new Thickness(0);
                    rcBar.Width = 0;
                }
                
            }));
     
        }
        #endregion


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            step = 1;
            // The control's Width is read only once here, so later size changes do not move the
            // end point.
            barSize = this.Width;
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                while (true)
                {
                    if (runAnimation)
                        animation();
                    if (greenBarSize > barSize)
                        greenBarSize = barSize;
                    if (speed > 100)
                        speed = 100;
                    if (speed == 0)
                        speed = 1;
                    // Speed is clamped to 1..100 and the delay is 100 / speed milliseconds in
                    // integer division: 100 gives 1 ms, 30 gives 3 ms and 1 gives 100 ms.
                    System.Threading.Thread.Sleep(100 / speed);
                }
            }));
            t.IsBackground = true;
            t.Start();
        }
    }
}
