/*
 * Modal dialog for a folder path that is typed or picked with the Windows Forms folder browser. OK
 * succeeds only once the folder exists or can be created, so a caller that gets true has a usable
 * folder path.
 */
using System.IO;
using System.Windows;
using dct;

namespace dmslib
{
    public partial class ChooseFolder : Window
    {
        public ChooseFolder(string path, string title, string description, LngDictionary dictionary)
        {
            InitializeComponent();
            tbPath.Text = path;
            Title = title;
            tbDescription.Text = description;
            btnCancel.Content = dictionary.Translate("Cancel");
        }

        // True with an existing folder chosen (created if needed).
        public bool ShowWindow(ref string selectedPath)
        {
            if (ShowDialog() != true) return false;
            // Read after the dialog has closed; btnOK_Click has already ensured the folder exists.
            selectedPath = tbPath.Text;
            return true;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The browser starts at the typed path and shows the same description. Its choice
            // replaces the text only when the user confirms with OK.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = tbPath.Text, Description = tbDescription.Text })
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) tbPath.Text = dlg.SelectedPath;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // CreateDirectory does nothing for a folder that already exists. If it throws (a bad
            // path or no rights), the dialog stays open and shows no message.
            try { Directory.CreateDirectory(tbPath.Text); }
            catch { return; }
            DialogResult = true;
        }
    }
}
