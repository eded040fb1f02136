/*
 * Animates a bar (rcBar) across the control as a busy indicator. A background thread started on
 * load calls animation while StartAnimation is true. Each tick first grows the bar at the left
 * edge up to GreenBarSize, then slides it right, then narrows it at the far end and finally resets
 * it to start over. The same loop clamps GreenBarSize to the control width and Speed to the range
 * 1 to 100.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for WaitingBar.xaml
    /// </summary>
    public partial class WaitingBar : UserControl
    {
        private bool runAnimation = false;
        private int step;
        private double barSize;
        private int speed = 1000;
        private double greenBarSize;

        public WaitingBar()
        {
            InitializeComponent();
        }

        public int Speed
        {
            get { return speed; }
            set
            {
                speed = value;
            }
        }

        public double GreenBarSize
        {
            get { return greenBarSize; }
            set
            {
                greenBarSize = value;
            }
        }

        public bool StartAnimation
        {
            get { return runAnimation; }
            set {
                runAnimation = value;
            }
        }

        private void animation()
        {
            // With no bar the flag is cleared, but the Dispatcher call below still uses rcBar.
            if (rcBar == null)
                runAnimation = false;

            rcBar.Dispatcher.Invoke(new Action(() =>
                {
                    if (rcBar.ActualWidth < greenBarSize && rcBar.Margin.Left == 0)
                    {
                        rcBar.Width += step;
                    }
                    else if (rcBar.Margin.Left < barSize - greenBarSize)
                    {
                        rcBar.Margin = new Thickness(rcBar.Margin.Left + step, 0, 0, 0);
                    }
                    else if(rcBar.ActualWidth > 0)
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

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            step = 1;
            // barSize takes the control's Width at load time, so later resizing does not change
            // the travel distance.
            barSize = Width;

            Thread thread = new Thread(() =>
            {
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

                    // Integer division sets the tick delay: Speed 100 gives 1 ms, 50 gives 2 ms,
                    // 30 gives 3 ms and 1 gives 100 ms.
                    Thread.Sleep(100 / speed);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
