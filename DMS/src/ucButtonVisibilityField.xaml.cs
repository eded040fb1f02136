/*
 * A checkbox row for one button's visibility setting, labelled with the translated button name and
 * initialised from the settings; Visible reads the checkbox state back.
 */
using System.Windows.Controls;
using System.Windows;
using dmslib;

namespace DMS
{
    public partial class ucButtonVisibilityField : UserControl
    {
        private dmslib.DMSButtonsSettings buttonsSettings = null;
        public ucButtonVisibilityField(dmslib.DMSButtonsSettings buttonsSettings, bool limitedAccess, dct.LngDictionary dictionary)
        {
            this.buttonsSettings = buttonsSettings;
            InitializeComponent();
            this.Name = buttonsSettings.Name;
            cbVisible.Content = dictionary.Translate(buttonsSettings.Name);
            cbVisible.IsChecked = buttonsSettings.Visible;
            // A button hidden for the current access level is shown unchecked and disabled,
            // whatever its stored Visible value.
            if ((limitedAccess && buttonsSettings.HideInLimitedAccess) || (!limitedAccess && buttonsSettings.HideInFullAccess))
            {
                cbVisible.IsChecked = false;
                cbVisible.IsEnabled = false;
            }
        }

        public bool Visible
        {
            set 
            { 
                // Writes are ignored while the checkbox is disabled, so a button locked as hidden
                // stays unchecked.
                if (cbVisible.IsEnabled) cbVisible.IsChecked = value; 
            }
            get { return (bool)cbVisible.IsChecked; }
        }
    }
}
