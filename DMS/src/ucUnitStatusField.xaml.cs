/*
 * A status tile for one unit. rcStatus shows the OK, warning or error colour, and rcProgress plays
 * a short green pulse each time data arrives while the reader is working. DataReceived only arms
 * the pulse; the owner's timer then calls RefreshBar on every tick to step it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using dmslib;

namespace DMS
{
    /// <summary>
    /// Interaction logic for ucUnitStatusField.xaml
    /// </summary>
    public partial class ucUnitStatusField : UserControl
    {
        /// <summary>
        /// bb marks the shrinking half of the pulse, and rectangleWidth is the current bar width.
        /// </summary>
        bool bb = false;
        double rectangleWidth = 0;
        private bool animationInProgress = false;

        public WorkStates DataReaderStatus { get; set; }

        public int LabelFontSize { set { lblName.FontSize = value; } }
        public string LabelText { get { return lblName.Content.ToString() ; } set { lblName.Content = value; } }
        public ucUnitStatusField()
        {
            InitializeComponent();
        }
        public void SetStatusOK()
        {
            rcStatus.Fill = Brushes.Transparent;
        }
        public void SetStatusWarning()
        {
            rcStatus.Fill = Brushes.Yellow;
        }
        public void SetStatusError()
        {
            rcStatus.Fill = Brushes.Red;
        }
        /// <summary>
        /// A new data event during a running pulse does not restart it. Outside Work, the bar is
        /// set to zero width, so nothing is drawn.
        /// </summary>
        public void DataReceived()
        {
            rcProgress.Fill = Brushes.Green;
            if (DataReaderStatus == WorkStates.Work)
            {
                if (!animationInProgress)
                {
                    animationInProgress = true;
                }
            }
            else
            {
                rcProgress.Height = 16;
                rcProgress.Width = 0;
            }
        }
        /// <summary>
        /// The pulse widens by 10 per tick from 0 to 60 anchored left, switches to right anchoring,
        /// then narrows by 10 back to 0 and ends. That takes 6 growing ticks, 1 switch tick, 6
        /// shrinking ticks and 1 closing tick: 14 ticks, about 280 ms at the 20 ms timer.
        /// </summary>
        public void RefreshBar()
        {
            // Data was received. Green bar animation is running otherwise to whole thing was going to be skipped
            
                // Set progress bar height
            if (!animationInProgress)
                return;
            rcProgress.Height = 16;
                rcProgress.VerticalAlignment = VerticalAlignment.Center;

                try
                {
                    // Set rectangle width and move indicator
                    if (!bb)
                    {
                        if (rectangleWidth < 60)
                        {
                            rectangleWidth += 10;
                        }
                        else
                        {
                            bb = true;
                            // Right anchoring makes the shrinking bar appear to leave at the right
                            // edge.
                            rcProgress.HorizontalAlignment = HorizontalAlignment.Right;
                        }
                    }
                    else
                    {
                        if (rectangleWidth >= 10)
                        {
                            rectangleWidth -= 10;
                        }
                        else
                        {
                            bb = false;
                            rcProgress.HorizontalAlignment = HorizontalAlignment.Left;
                            // Clearing the flag lets the next DataReceived start a new pulse, with
                            // rectangleWidth back at 0.
                            animationInProgress = false;
                            rcProgress.Fill = Brushes.Green;
                        }
                    }
                    if (rectangleWidth > 0)
                        rcProgress.Width = rectangleWidth;
                    else
                        rcProgress.Width = 0;
                }
                catch (ArgumentNullException)
                {
                    animationInProgress = false;
                }
            
        }
    }
}
