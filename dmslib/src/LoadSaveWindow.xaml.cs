/*
 * The constructor translates the captions and fills the list from the LS folder. Selecting a
 * template copies its name into the text box, so Save and Load can act on the same name. Load
 * stores the template's files in the files field and closes the window. Save and Delete change the
 * folders and call Refresh, and the window stays open for further actions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using dct;

namespace dmslib
{
    /// <summary>
    /// Window templates: one folder each under the LS folder. Load returns the settings files of the chosen
    /// template; Save copies the current settings (LS temp folder) into the template named in the text box.
    /// </summary>
    public partial class LoadSaveWindow : Window
    {
        string lsPath, tempPath;
        LngDictionary dictionary;
        /// <summary>
        /// Starts empty, so closing the window without loading returns an empty list.
        /// </summary>
        List<string> files = new List<string>();

        public LoadSaveWindow(MainData mainData, LngDictionary dictionary)
        {
            InitializeComponent();
            this.dictionary = dictionary;
            lsPath = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder);
            tempPath = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder);
            Title = dictionary.Translate("WindowTemplates");
            btnLoad.Content = dictionary.Translate("Load");
            btnSave.Content = dictionary.Translate("Save");
            btnDelete.Content = dictionary.Translate("Delete");
            btnCancel.Content = dictionary.Translate("Cancel");
            Refresh();
        }

        void Refresh()
        {
            lbTemplates.Items.Clear();
            // A missing LS folder gives an empty list. Only subfolders count as templates, and
            // they are listed by name.
            if (Directory.Exists(lsPath))
                foreach (string dir in Directory.GetDirectories(lsPath).OrderBy(d => d)) lbTemplates.Items.Add(Path.GetFileName(dir));
        }

        // The files of the loaded template, in id order; empty when nothing was loaded.
        public List<string> ShowWindow()
        {
            ShowDialog();
            return files;
        }

        private void lbTemplates_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (lbTemplates.SelectedItem != null) tbName.Text = (string)lbTemplates.SelectedItem;
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (lbTemplates.SelectedItem == null) return;
            files = Serialization.GetFilesOrderById(Path.Combine(lsPath, (string)lbTemplates.SelectedItem)).ToList();
            // Setting DialogResult closes the modal window, so ShowWindow returns the files just
            // read.
            DialogResult = true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string name = tbName.Text.Trim();
            // A blank name, or one with a character not allowed in file names such as '/', makes
            // Save do nothing and show no message.
            if (name == "" || name.IndexOfAny(Path.GetInvalidFileNameChars()) != -1) return;
            string dir = Path.Combine(lsPath, name);
            if (Directory.Exists(dir))
            {
                if (!MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToOverwrite?") + " " + name, dictionary.Translate("Warning"))) return;
                // Only the files in the existing template are deleted, so settings files that are
                // no longer in the temp folder do not remain in the overwritten template.
                // Subfolders are left in place.
                foreach (string f in Directory.GetFiles(dir)) File.Delete(f);
            }
            Directory.CreateDirectory(dir);
            if (Directory.Exists(tempPath))
                foreach (string f in Directory.GetFiles(tempPath)) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);
            Refresh();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbTemplates.SelectedItem == null) return;
            string name = (string)lbTemplates.SelectedItem;
            if (!MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToDelete?") + " " + name, dictionary.Translate("Warning"))) return;
            // The template folder is deleted together with everything inside it.
            Directory.Delete(Path.Combine(lsPath, name), true);
            Refresh();
        }
    }
}
