/*
 * User control showing a cross drawn from two lines; it stores the X and Y values it marks and can
 * recolor both lines.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for CrossPointSymbol.xaml
    /// </summary>
    public partial class CrossPointSymbol : UserControl
    {
        public CrossPointSymbol()
        {
            InitializeComponent();
        }

        public double XValue 
        { get; set; }
        public double YValue 
        { get; set; }

        public void SetColor(Brush brush)
        {
            ln1.Stroke = brush;
            ln2.Stroke = brush;
        }

        /// <summary>
        /// Write-only: a positive value shows the rectangle with a negative margin, so 5 extends it
        /// 5 units past each edge of the control; zero or less collapses it and resets the margin.
        /// </summary>
        public int ActivArea
        {
            set
            {
                if (value > 0)
                {
                    rcActivArea.Visibility = Visibility.Visible;
                    rcActivArea.Margin = new Thickness(-1*value);
                }
                else
                {
                    rcActivArea.Visibility = Visibility.Collapsed;
                    rcActivArea.Margin = new Thickness(0);
                }
            }
        }
    }
}
