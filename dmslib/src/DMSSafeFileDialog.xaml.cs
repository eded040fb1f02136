/*
 * Shows a modal window where the user picks the path of the CSV export file, while the export
 * options are loaded from the saved settings instead of being asked for. ShowWindow puts the given
 * name, or a default under Documents, into the text box and shows the dialog. It copies the edited
 * path back only when OK confirmed it. Browse fills the box from the standard save dialog. OK
 * accepts only a non-blank path whose folder exists or that has no folder part.
 */
using System;
using System.IO;
using System.Windows;
using dct;

namespace dmslib
{
    /// <summary>
    /// Asks for the export file; the export options are the ones saved in the system settings.
    /// </summary>
    public partial class DMSSafeFileDialog : Window
    {
        MainData mainData;

        public DMSSafeFileDialog(LngDictionary dictionary, MainData mainData)
        {
            InitializeComponent();
            this.mainData = mainData;
            Title = dictionary.Translate("SaveAs");
            btnCancel.Content = dictionary.Translate("Cancel");
        }

        public bool ShowWindow(string title, ref string filename, out DataExportOptionsType options)
        {
            // The saved options are loaded before the dialog opens, so the caller receives them
            // even when it is cancelled.
            options = new DataExportOptionsType(mainData);
            // Example: title "Job1" with an empty filename gives Documents\Job1.csv.
            tbFilepath.Text = string.IsNullOrEmpty(filename)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), title + ".csv") : filename;
            if (ShowDialog() != true) return false;
            filename = tbFilepath.Text;
            return true;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog { FileName = Path.GetFileName(tbFilepath.Text), Filter = "CSV (*.csv)|*.csv|*.*|*.*" };
            // A path the Path methods reject leaves the initial directory unset instead of
            // stopping the browse.
            try { dlg.InitialDirectory = Path.GetDirectoryName(tbFilepath.Text); } catch { }
            if (dlg.ShowDialog(this) == true) tbFilepath.Text = dlg.FileName;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string dir = Path.GetDirectoryName(tbFilepath.Text.Trim());
            // A bare name such as "a.csv" has an empty folder part and is accepted, but
            // "X:\missing\a.csv" keeps the window open.
            if (tbFilepath.Text.Trim() == "" || (dir != "" && !Directory.Exists(dir))) return;
            tbFilepath.Text = tbFilepath.Text.Trim();
            DialogResult = true;
        }
    }
}
