/*
 * Modal dialog for entering a report name, which is cut to at most 30 characters as it is typed.
 * ShowWindow blocks until the window closes, whichever way that happens, and returns the text then
 * in the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace JobReport
{
    /// <summary>
    /// Interaction logic for ReportName.xaml
    /// </summary>
    public partial class ReportName : Window
    {
        public ReportName()
        {
            InitializeComponent();
        }

        private void tbReportName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Max. 30 characters
            if (tbReportName.Text.Length > 30)
                tbReportName.Text = tbReportName.Text.Remove(30);
        }

        public string ShowWindow()
        {
            ShowDialog();

            return tbReportName.Text;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
