/*
 * Modal choice between a new channel selection and loading saved settings. Each button stores its
 * choice and closes the window. ShowWindow returns the stored choice, or Cancel when the window
 * closed any other way.
 */
using System.Windows;
using dct;

namespace dmslib
{
    /// <summary>
    /// Asks for a new channel selection or for saved settings.
    /// </summary>
    public partial class ChooseChannels : Window
    {
        public enum Option { New, LoadSettings, Cancel }

        /// <summary>
        /// The default of Cancel covers closing without pressing New or Load.
        /// </summary>
        Option option = Option.Cancel;

        public ChooseChannels(LngDictionary dictionary)
        {
            InitializeComponent();
            Title = dictionary.Translate("Channels");
            btnNew.Content = dictionary.Translate("NewSelection");
            btnLoad.Content = dictionary.Translate("LoadSettings");
            btnCancel.Content = dictionary.Translate("Cancel");
        }

        // newEnabled, loadEnabled: which choices are offered
        public Option ShowWindow(bool newEnabled, bool loadEnabled, bool c, bool d)
        {
            // A disabled choice cannot be clicked, so the result is one of the enabled choices or
            // Cancel.
            btnNew.IsEnabled = newEnabled;
            btnLoad.IsEnabled = loadEnabled;
            ShowDialog();
            return option;
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            option = Option.New;
            Close();
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            option = Option.LoadSettings;
            Close();
        }
    }
}
