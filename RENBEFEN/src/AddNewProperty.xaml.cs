/*
 * Shows a modal name prompt; ShowWindow blocks until the window closes and returns the typed name
 * only if the save button closed it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENBEFEN
{
    /// <summary>
    /// Interaction logic for AddNewProperty.xaml
    /// </summary>
    public partial class AddNewProperty : Window
    {
        /// <summary>
        /// Only the save button sets this, so closing the window any other way gives an empty
        /// result.
        /// </summary>
        bool buttonOkPressed = false;
        public AddNewProperty()
        {
            InitializeComponent();
        }
        public string ShowWindow()
        {
            this.ShowDialog();
            if (buttonOkPressed) return tbName.Text;
            else return "";
        }

        private void btnSaveAndExit_Click(object sender, RoutedEventArgs e)
        {
            buttonOkPressed = true;
            Close();
        }

        private void tbName_KeyDown(object sender, KeyEventArgs e)
        {
            if (tbName.Text.Length >= 100) e.Handled = true;
        }
    }
}
