/*
 * Dialog that asks for a job name; the given name is prefilled and selected, so typing replaces
 * it.
 */
using System.Windows;

namespace dmslib
{
    public partial class JobName : Window
    {
        public JobName(string name)
        {
            InitializeComponent();
            tbName.Text = name;
            tbName.SelectAll();
            tbName.Focus();
        }

        // The new name; "" when cancelled.
        public string ShowWindow()
        {
            return ShowDialog() == true ? tbName.Text.Trim() : "";
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true, so
            // ShowWindow returns the trimmed text.
            DialogResult = true;
        }
    }
}
