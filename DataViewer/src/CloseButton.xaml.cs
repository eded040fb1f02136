/*
 * Small window opened at given screen coordinates that removes one annotation from the main
 * window, identified by the tag it was created with.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for CloseButton.xaml
    /// </summary>
    public partial class CloseButton : Window
    {
        private object tag;

        public CloseButton(object tag, double x, double y)
        {
            InitializeComponent();

            this.tag = tag;
            this.Left = x;
            this.Top = y;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.RemoveAnnotiation(tag);
            Close();
        }

        /// <summary>
        /// Pressing the grid closes the window without removing the annotation.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
