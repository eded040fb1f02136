/*
 * Lets the user pick colors for a value box: clicking a color rectangle opens the Windows Forms
 * color dialog and applies the chosen color.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for ucValueBoxSettings.xaml
    /// </summary>
    public partial class ucValueBoxSettings : UserControl
    {
        public ucValueBoxSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The ARGB of the chosen color is copied into a WPF brush. The background rectangle gets
        /// it as its stroke, and any other sender colors the label's text.
        /// </summary>
        private void Rectangle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog cD = new System.Windows.Forms.ColorDialog();
            if (cD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color newColor = System.Windows.Media.Color.FromArgb(cD.Color.A, cD.Color.R, cD.Color.G, cD.Color.B);
                System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(newColor);
                if(sender == rctBackgroundColor)
                    rctBackgroundColor.Stroke = brush;
                else
                    lblTextColor.Foreground = brush;
            }

        }

    }
}
