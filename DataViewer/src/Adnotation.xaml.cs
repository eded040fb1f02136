/*
 * Modal dialog for entering annotation text, opened at a given screen position. ShowWindow fills
 * the text box and stores the owner and tag, then blocks in ShowDialog until a button closes the
 * window. Afterwards it reports the text box's line count and longest line through its out
 * parameters. The close button also asks MainWindow to remove the annotation identified by the
 * tag.
 */
using Arction.Wpf.Charting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for Adnotation.xaml
    /// </summary>
    public partial class Adnotation : System.Windows.Window
    {
        string text;
        System.Windows.Window owner;
        object tag;

        public Adnotation(double x, double y)
        {
            InitializeComponent();
            Left = x;
            Top = y;
        }

        public string ShowWindow(System.Windows.Window owner , string text, object tag, out int lineLength, out int numberOfLines)
        {
            tbText.Text = text;
            this.text = text;
            
            this.Owner = owner;
            this.owner = owner;
            this.tag = tag;
            // This blocks until Close is called. The tag must already be stored, because
            // btnClose_Click reads it while the dialog is open.
            ShowDialog();

            numberOfLines = tbText.LineCount;
            lineLength = 0;
            // For lines of 3, 7 and 5 characters, lineLength ends as 7 and numberOfLines as 3.
            for (int i = 0; i < tbText.LineCount; i++)
            {
                if (tbText.GetLineLength(i) > lineLength)
                    lineLength = tbText.GetLineLength(i);
            }

            return text;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            text = tbText.Text;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.RemoveAnnotiation(tag);
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
        }
    }
}
